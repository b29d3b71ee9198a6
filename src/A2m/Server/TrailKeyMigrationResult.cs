using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// Old trail keys turned into membership: how many months, and when it ends.
	public class TrailKeyMigrationResult : MigrationResult
	{
		public int Months;
		public string Expiry;

		public TrailKeyMigrationResult(int months, string expiry) : base("trailKey")
		{
			Months = months;
			Expiry = expiry ?? string.Empty;
		}
	}
}
