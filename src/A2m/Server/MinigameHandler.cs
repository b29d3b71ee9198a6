/*
 * Sends minigame events and requests, and turns each server answer into an event whose arguments
 * are read from named fields. Several commands go both ways. The Monkey Blast distance command
 * sends a distance, or asks for the best one when sent without a distance. The tokens command
 * serves get, increment and use, told apart by a source number that the server returns with the
 * count. Fixed-size argument lists, such as the four racers of a countdown, are padded with -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Minigames: races (countdown, waypoints, times, podium), hoops, Monkey Blast, best results and
	// the limited plays (tokens) of a game.
	public class MinigameHandler : Handler
	{
		// Which request the token count answers.
		public enum AvailablePlaysSource
		{
			/// <summary>
			/// These numbers go out as the source field and are read back from the tokens answer,
			/// so they must stay as the server knows them.
			/// </summary>
			Get = 0,
			Increment = 1,
			Use = 2
		}

		public delegate void OnMonkeyBlastFurthestDistanceDelegate(long distance);
		public delegate void OnBestResultForLevelDelegate(float time);
		public delegate void OnBestResultForGroupDelegate(Dictionary<string, float> results);
		public delegate void OnGetAvailableGameTokensDelegate(string gameName, int tokens, DateTime resetOn, bool success, AvailablePlaysSource source);
		public delegate void OnNewHighScoreReceivedDelegate(string levelName);
		public delegate void OnCountdownReceivedDelegate(string goid, float time, float delay, int character1, int character2, int character3, int character4);
		public delegate void OnTimeReceivedDelegate(string goid, int characterId, float time);
		public delegate void OnStartPodiumDelegate(string goid, string rewardData);
		public delegate void OnWaypointReachedDelegate(string gameObjectId, string waypointId, int characterId);
		public delegate void OnLimitReceivedDelegate(string goid, float time);

		// One listener at a time: the Monkey Blast game that asked.
		public OnMonkeyBlastFurthestDistanceDelegate OnMonkeyBlastFurthestDistanceReceived;
		public event OnBestResultForLevelDelegate OnBestResultForLevel;
		public event OnBestResultForGroupDelegate OnBestResultForGroup;
		public event OnGetAvailableGameTokensDelegate OnGetAvailableGameTokens;
		public event OnNewHighScoreReceivedDelegate OnNewHighScoreReceived;
		public event OnCountdownReceivedDelegate OnCountdownReceived;
		public event OnTimeReceivedDelegate OnTimeReceived;
		public event OnStartPodiumDelegate OnStartPodium;
		public event OnWaypointReachedDelegate OnWaypointReached;
		public event OnLimitReceivedDelegate OnLimitReceived;

		public MinigameHandler(GameClient client) : base(client)
		{
			On(Commands.MinigameCountdown, OnCountdownAnswer);
			On(Commands.MinigameTime, d => { if (OnTimeReceived != null) OnTimeReceived(Fields.Str(d, "goId"), Fields.Int(d, "characterId"), Fields.Float(d, "time")); });
			On(Commands.MinigamePodium, d => { if (OnStartPodium != null) OnStartPodium(Fields.Str(d, "goId"), Fields.Str(d, "reward")); });
			On(Commands.MinigameWaypoint, d => { if (OnWaypointReached != null) OnWaypointReached(Fields.Str(d, "goId"), Fields.Str(d, "waypoint"), Fields.Int(d, "characterId")); });
			On(Commands.MinigameLimit, d => { if (OnLimitReceived != null) OnLimitReceived(Fields.Str(d, "goId"), Fields.Float(d, "time")); });
			On(Commands.MinigameHighScore, d => { if (OnNewHighScoreReceived != null) OnNewHighScoreReceived(Fields.Str(d, "level")); });
			On(Commands.MinigameBestForLevel, d => { if (OnBestResultForLevel != null) OnBestResultForLevel(Fields.Float(d, "time")); });
			On(Commands.MinigameBestForGroup, OnBestForGroupAnswer);
			// Raised on the single delegate field, not an event, so assigning a new listener
			// replaces the previous one.
			On(Commands.MinigameBlastDistance, d => { if (OnMonkeyBlastFurthestDistanceReceived != null) OnMonkeyBlastFurthestDistanceReceived(Fields.Long(d, "distance")); });
			On(Commands.MinigameTokens, OnTokensAnswer);
		}

		public void SendWaypointReached(string gameObjectId, string waypointId)
		{
			Send(Commands.MinigameWaypoint, "goId", gameObjectId, "waypoint", waypointId);
		}

		public void SendFinishedMinigame(string gameObjectId, float time)
		{
			Send(Commands.MinigameFinished, "goId", gameObjectId, "time", time);
		}

		public void SendFinishedCutscene(string gameObjectId)
		{
			Send(Commands.MinigameCutsceneDone, "goId", gameObjectId);
		}

		public void SendGetBestResultForLevel(string levelName)
		{
			Send(Commands.MinigameBestForLevel, "level", levelName);
		}

		public void SendGetBestResultForGroup()
		{
			Send(Commands.MinigameBestForGroup);
		}

		/// <summary>
		/// Start and stop share one command; the group id is sent as empty text when not given.
		/// </summary>
		public void HoopGroupMsg(bool start, int hoopCount, string hoopGroupId = "")
		{
			Send(Commands.MinigameHoops, "start", start, "count", hoopCount, "group", hoopGroupId);
		}

		public void MonkeyBlastDistanceMsg(int distance)
		{
			Send(Commands.MinigameBlastDistance, "distance", distance);
		}

		/// <summary>
		/// Same command as MonkeyBlastDistanceMsg but with no distance; an incoming reply on this
		/// command goes to OnMonkeyBlastFurthestDistanceReceived.
		/// </summary>
		public void MonkeyBlastGetDistanceMsg()
		{
			Send(Commands.MinigameBlastDistance);
		}

		public void MonkeyBlastCompleteMsg(int score, int boosts, int bounces, int perfectLaunch)
		{
			Send(Commands.MinigameBlastComplete, "score", score, "boosts", boosts, "bounces", bounces, "perfect", perfectLaunch);
		}

		public void LoadTestLeaderboardsMsg(long first, long count, string game)
		{
			Send(Commands.MinigameLoadTestLeaderboards, "first", first, "count", count, "game", game);
		}

		public void GetAvailableTokens(string gameName)
		{
			Send(Commands.MinigameTokens, "game", gameName, "source", (int)AvailablePlaysSource.Get);
		}

		/// <summary>
		/// Only the increment request carries a maximum.
		/// </summary>
		public void IncrementAvailableTokens(string gameName, int maximum)
		{
			Send(Commands.MinigameTokens, "game", gameName, "source", (int)AvailablePlaysSource.Increment, "max", maximum);
		}

		public void UseAvailableTokens(string gameName)
		{
			Send(Commands.MinigameTokens, "game", gameName, "source", (int)AvailablePlaysSource.Use);
		}

		private void OnCountdownAnswer(Hashtable d)
		{
			// Pads missing racers with -1, so [7, 12] gives 7, 12, -1, -1; entries past the fourth
			// are dropped.
			List<int> c = Fields.Ints(d, "characters");
			while (c.Count < 4) c.Add(-1);
			if (OnCountdownReceived != null) OnCountdownReceived(Fields.Str(d, "goId"), Fields.Float(d, "time"), Fields.Float(d, "delay"), c[0], c[1], c[2], c[3]);
		}

		private void OnBestForGroupAnswer(Hashtable d)
		{
			Dictionary<string, float> results = new Dictionary<string, float>();
			// A name listed twice keeps the last time read.
			foreach (IDictionary r in Fields.Objs(d, "results")) results[Fields.Str(r, "name")] = Fields.Float(r, "time");
			if (OnBestResultForGroup != null) OnBestResultForGroup(results);
		}

		private void OnTokensAnswer(Hashtable d)
		{
			// Nothing is read from the answer when no one listens.
			if (OnGetAvailableGameTokens != null)
			{
				// resetOn is read as milliseconds after the Unix epoch in UTC: 86400000 gives
				// 1970-01-02 00:00 UTC, and zero gives the epoch itself.
				DateTime resetOn = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Fields.Long(d, "resetOn"));
				// Success means Fields.Error gave null or empty text; the echoed source tells the
				// listener which of the three requests this count answers.
				OnGetAvailableGameTokens(Fields.Str(d, "game"), Fields.Int(d, "tokens"), resetOn, string.IsNullOrEmpty(Fields.Error(d)), Fields.Enum<AvailablePlaysSource>(d, "source"));
			}
		}
	}
}
