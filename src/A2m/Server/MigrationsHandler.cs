/*
 * Turns each migration result the server sends into a MigrationResult and raises it; only the
 * trailKey type carries extra data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Results of account migrations that the server reports after login.
	public class MigrationsHandler : Handler
	{
		public delegate void OnMigrationNotificationUpdateDelegate(MigrationResult result);
		public event OnMigrationNotificationUpdateDelegate OnMigrationNotificationUpdate;

		public MigrationsHandler(GameClient client) : base(client)
		{
			On(Commands.MigrationResult, OnMigrationAnswer);
		}

		private void OnMigrationAnswer(Hashtable data)
		{
			string type = Fields.Str(data, "type");
			// A trailKey result carries its months count and an expiry kept as the server's text;
			// every other type is passed on by name alone.
			MigrationResult result = type == "trailKey"
				? new TrailKeyMigrationResult(Fields.Int(data, "months"), Fields.Str(data, "expiry"))
				: new MigrationResult(type);
			if (OnMigrationNotificationUpdate != null) OnMigrationNotificationUpdate(result);
		}
	}
}
