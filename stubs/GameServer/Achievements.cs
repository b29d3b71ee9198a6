// Stand-in for the game's server: achievements and leaderboards. The achievement list (data "achievements":
// categories and achievements, each advanced by one action of the player, its "action") and the leaderboard games
// (data "leaderboards": each ranks one score that the characters hold, its "score") are served by the web side
// (WebSite.cs); a character's progress is kept on it ("achievements": id -> progress) and pushed as
// achievement.progress as it advances.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private const string ScoreTimeFormat = "yyyy-MM-ddTHH:mm:sszzz";   // LeaderBoardManager.DATETIME_FORMAT
		private static readonly DateTimeOffset _started = DateTimeOffset.Now;

		private static IEnumerable<JsonObject> AchievementList(World w) { return (w.Data["achievements"]?["achievements"] as JsonArray ?? new JsonArray()).OfType<JsonObject>(); }

		/// <summary>The player did something that achievements count (enemyDefeated, petBattlePlayed, petBattleWon): each
		/// unfinished achievement of that action advances by one, and the player is told with achievement.progress
		/// {args: [cmd, room, user, id, percent, steps left, progress]}.</summary>
		internal static void AchievementAction(World w, Session s, string action)
		{
			JsonObject progress = Obj(s.Character, "achievements");
			foreach (JsonObject a in AchievementList(w).Where(a => (string)a["action"] == action))
			{
				string id = a["id"].ToString();
				int total = Int(a, "totalForCompletion", 1), done = Int(progress, id);
				if (done >= total) continue;
				progress[id] = ++done;
				s.SendXt("achievement.progress", new JsonObject { ["args"] = Array(new[] { "achievement.progress", w.RoomId(s.Level ?? "").ToString(), s.UserId.ToString(), id,
					(done * 100 / total).ToString(CultureInfo.InvariantCulture), (total - done).ToString(), done.ToString() }) });
			}
		}

		/// <summary>achievements/api/static: the categories and achievements as the client reads them (no actions).</summary>
		public static JsonObject AchievementStatic(World w)
		{
			JsonObject list = (JsonObject)(w.Data["achievements"]?.DeepClone() ?? new JsonObject());
			foreach (JsonObject a in (list["achievements"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()) a.Remove("action");
			return list;
		}

		/// <summary>achievements/api/character/UUID/ID: the character's progress, an achievement's conditions all met once it is complete.</summary>
		public static JsonObject AchievementCharacter(World w, string uuid, int characterId)
		{
			JsonObject c = FindCharacter(w, uuid, characterId), progress = c?["achievements"] as JsonObject ?? new JsonObject();
			return new JsonObject { ["achievements"] = Array(AchievementList(w).Where(a => progress[a["id"].ToString()] != null).Select(a =>
			{
				int done = Int(progress, a["id"].ToString());
				bool complete = done >= Int(a, "totalForCompletion", 1);
				return new JsonObject { ["id"] = (int)a["id"], ["progress"] = done, ["completedConditions"] = Array(complete ? (a["conditions"] as JsonArray ?? new JsonArray()).Select(n => (int)n["id"]) : new int[0]) };
			})) };
		}

		private static JsonObject FindCharacter(World w, string uuid, int characterId)
		{
			JsonObject account = w.Accounts.OfType<JsonObject>().FirstOrDefault(a => a["id"].ToString() == uuid);
			return account == null ? null : World.Characters(account).OfType<JsonObject>().FirstOrDefault(c => (int)c["id"] == characterId);
		}

		// ---- leaderboards ----
		private static IEnumerable<JsonObject> LeaderboardGames(World w) { return (w.Data["leaderboards"] as JsonArray ?? new JsonArray()).OfType<JsonObject>(); }

		private static JsonObject GameJson(JsonObject g)
		{
			JsonObject j = (JsonObject)g.DeepClone();
			j.Remove("score");
			return j;
		}

		/// <summary>leaderboards/api/games</summary>
		public static JsonObject LeaderboardGameList(World w)
		{
			return new JsonObject { ["status"] = true, ["games"] = Array(LeaderboardGames(w).Select(GameJson)) };
		}

		private static int? Score(JsonObject c, JsonObject game) { return (int?)c[(string)game["score"]]; }

		private static DateTimeOffset ScoreTime(JsonObject c, JsonObject game)
		{
			DateTimeOffset t;
			return DateTimeOffset.TryParseExact((string)c["scoreTimes"]?[(string)game["score"]], ScoreTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : _started;
		}

		/// <summary>Sets a character's score of a leaderboard game (by its score field), with the time it was made.</summary>
		internal static void SetScore(JsonObject c, string field, int score)
		{
			c[field] = score;
			Obj(c, "scoreTimes")[field] = DateTimeOffset.Now.ToString(ScoreTimeFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>leaderboards/api/top/scores/ID: the characters holding the game's score, ranked in its sort direction
		/// (equal scores share a rank) for the day, the week and all time, up to the game's maxScores.</summary>
		public static JsonObject TopScores(World w, int gameId)
		{
			JsonObject game = LeaderboardGames(w).FirstOrDefault(g => (int)g["id"] == gameId);
			if (game == null) return new JsonObject { ["status"] = false };
			bool desc = (string)game["sortDirection"] == "DESC";
			var held = w.Accounts.OfType<JsonObject>().SelectMany(a => World.Characters(a).OfType<JsonObject>()).Where(c => Score(c, game) != null).ToList();
			JsonObject scores = new JsonObject();
			foreach (KeyValuePair<string, TimeSpan> span in new Dictionary<string, TimeSpan> { ["day"] = TimeSpan.FromDays(1), ["week"] = TimeSpan.FromDays(7), ["alltime"] = TimeSpan.MaxValue })
			{
				var ranked = held.Where(c => span.Value == TimeSpan.MaxValue || DateTimeOffset.Now - ScoreTime(c, game) <= span.Value)
					.OrderBy(c => desc ? -Score(c, game).Value : Score(c, game).Value).Take(Int(game, "maxScores", 50)).ToList();
				scores[span.Key] = Array(ranked.Select(c => new JsonObject
				{
					["score"] = Score(c, game).Value, ["rank"] = 1 + ranked.Count(o => desc ? Score(o, game) > Score(c, game) : Score(o, game) < Score(c, game)),
					["characterId"] = (int)c["id"], ["time"] = ScoreTime(c, game).ToString(ScoreTimeFormat, CultureInfo.InvariantCulture)
				}));
			}
			return new JsonObject
			{
				["status"] = true, ["game"] = GameJson(game), ["scores"] = scores,
				["characters"] = Array(held.Select(c => new JsonObject { ["id"] = (int)c["id"], ["name"] = Name(c), ["gender"] = Int(c, "sex"), ["level"] = Int(c, "level", 1), ["tribe"] = (string)c["tribe"] ?? "" }))
			};
		}

		/// <summary>leaderboards/api/character/UUID/ID/scores: the character's score of each game it holds one of, by game id.</summary>
		public static JsonObject CharacterScores(World w, string uuid, int characterId)
		{
			JsonObject c = FindCharacter(w, uuid, characterId), scores = new JsonObject();
			if (c != null)
				foreach (JsonObject game in LeaderboardGames(w).Where(g => Score(c, g) != null))
					scores[game["id"].ToString()] = new JsonObject { ["score"] = Score(c, game).Value, ["time"] = ScoreTime(c, game).ToString(ScoreTimeFormat, CultureInfo.InvariantCulture) };
			return new JsonObject { ["status"] = c != null, ["scores"] = scores };
		}
	}
}
