/*
 * Passes the server's achievement progress on to subscribers. The constructor registers a callback
 * with On for Commands.AchievementProgress; it reads the "args" string list from the message and
 * raises OnAchievementProgressUpdate with it as an array. When nobody has subscribed, the message
 * is dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Achievement progress that the server reports as it happens.
	public class AchievementsHandler : Handler
	{
		public delegate void OnAchievementProgressUpdateDelegate(string[] args);
		public event OnAchievementProgressUpdateDelegate OnAchievementProgressUpdate;

		public AchievementsHandler(GameClient client) : base(client)
		{
			On(Commands.AchievementProgress, data => { if (OnAchievementProgressUpdate != null) OnAchievementProgressUpdate(Fields.Strs(data, "args").ToArray()); });
		}
	}
}
