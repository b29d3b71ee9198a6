// Stand-in for the game's server: the extension requests of the client library, by command name
// (the names and fields of src/A2m/Server/Commands.cs). Each handler runs under World.Lock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static class Handlers
	{
		private const int MaxCharacters = 6;

		private static readonly Dictionary<string, Action<World, Session, JsonObject>> _handlers = new Dictionary<string, Action<World, Session, JsonObject>>
		{
			{ "character.list", (w, s, p) => CharacterList(w, s) },
			{ "character.create", CharacterCreate },
			{ "character.select", CharacterSelect },
			{ "character.delete", CharacterDelete },
			{ "character.reserveName", CharacterReserveName },
			{ "character.randomName", CharacterRandomName },
			{ "character.allegiance", CharacterAllegiance },
			{ "level.startPlay", LevelStartPlay },
			{ "level.play", LevelPlay },
			{ "level.playUser", LevelPlayUser },
			{ "level.state", LevelState },
			{ "sync.clock", (w, s, p) => s.SendXt("sync.clock", new JsonObject { ["clientTime"] = p["clientTime"]?.DeepClone(), ["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }) },
			{ "sync.state", SyncState },
		};

		public static void Handle(World w, Session s, string cmd, JsonObject p)
		{
			Action<World, Session, JsonObject> h;
			if (!_handlers.TryGetValue(cmd ?? "", out h)) { s.SendXt(cmd, new JsonObject { ["error"] = "unknown command" }); return; }
			if (s.Character == null && !cmd.StartsWith("character.") && cmd != "sync.clock" && cmd != "level.playUser") { s.SendXt(cmd, Error("no character selected")); return; }
			h(w, s, p);
		}

		private static JsonObject Error(string e) { return new JsonObject { ["error"] = e }; }

		private static string Str(JsonObject p, string key) { JsonNode n = p[key]; return n == null ? null : n.ToString(); }
		private static int Int(JsonObject p, string key) { JsonNode n = p[key]; int v; return n != null && int.TryParse(n.ToString(), out v) ? v : 0; }

		private static readonly string[] LightFields = { "id", "name", "level", "tribe", "sex", "avatar", "hp", "maxHp", "status" };
		private static readonly string[] FullFields = { "xp", "cash", "chatLevel", "registered", "petAuto", "activeQuest", "x", "y", "backPlane", "discoveredStats" };

		/// <summary>CharacterLight: what every player may see of a character.</summary>
		private static JsonObject Light(JsonObject account, JsonObject c)
		{
			JsonObject l = new JsonObject();
			foreach (string k in LightFields) l[k] = c[k]?.DeepClone();
			l["uuid"] = account["id"].ToString();
			l["goId"] = (string)c["name"];
			l["pet"] = c["pet"]?.DeepClone() ?? -1;
			l["forceTribe"] = c["forceTribe"]?.DeepClone() ?? false;
			return l;
		}

		/// <summary>CharacterFull: the own character (premium balance from billing).</summary>
		private static JsonObject Full(World w, Session s)
		{
			JsonObject f = Light(s.Account, s.Character);
			foreach (string k in FullFields) if (s.Character[k] != null) f[k] = s.Character[k].DeepClone();
			f["nc"] = w.Paid(s.Account).Premium;
			return f;
		}

		/// <summary>character.data of a session's character: the full one to its owner, the light one to the others.</summary>
		private static void SendCharacterData(World w, Session to, Session of)
		{
			to.SendXt("character.data", new JsonObject { ["user"] = of.UserId, ["level"] = of.Level ?? (string)of.Character["lastLevel"], ["character"] = to == of ? Full(w, of) : Light(of.Account, of.Character) });
		}

		public static void ExternalParams(World w, Session s)
		{
			World.PaidState paid = w.Paid(s.Account);
			s.SendXt("character.externalParams", new JsonObject { ["params"] = new JsonObject
			{
				["Admin"] = (s.Account["admin"]?.ToString() ?? "0"), ["UserName"] = (string)s.Account["name"], ["UserId"] = s.Account["id"].ToString(),
				["SubscriptionStatus"] = paid.Member ? "1" : "0", ["GuestPass"] = paid.GuestPass ? "1" : "0"
			} });
		}

		private static JsonObject ListAnswer(Session s)
		{
			JsonArray list = new JsonArray(World.Characters(s.Account).Select(c => (JsonNode)Light(s.Account, c.AsObject())).ToArray());
			return new JsonObject { ["characters"] = list, ["proto"] = s.Account["lastCharacter"]?.ToString() ?? "" };
		}

		public static void CharacterList(World w, Session s) { s.SendXt("character.list", ListAnswer(s)); }

		private static string CheckName(World w, string name)
		{
			JsonObject ignored;
			if (string.IsNullOrWhiteSpace(name) || name.Length < 3 || name.Length > 16 || !name.All(char.IsLetterOrDigit)) return "invalid name";
			if (w.FindCharacter(name, out ignored) != null) return "name taken";
			return null;
		}

		private static JsonObject OwnCharacter(Session s, string name)
		{
			return World.Characters(s.Account).Select(c => c.AsObject()).FirstOrDefault(c => string.Equals((string)c["name"], name, StringComparison.OrdinalIgnoreCase));
		}

		private static void CharacterCreate(World w, Session s, JsonObject p)
		{
			string name = Str(p, "name"), err = CheckName(w, name);
			if (err == null && World.Characters(s.Account).Count >= MaxCharacters) err = "too many characters";
			if (err != null) { s.SendXt("character.create", Error(err)); return; }
			World.Characters(s.Account).Add(new JsonObject
			{
				["id"] = w.NextId(), ["name"] = name, ["level"] = 1, ["tribe"] = p["tribe"]?.DeepClone() ?? 0, ["sex"] = Int(p, "sex"), ["avatar"] = Str(p, "avatar") ?? "",
				["hp"] = 100, ["maxHp"] = 100, ["status"] = 0, ["xp"] = 0, ["cash"] = (int?)w.Data["startCash"] ?? 0, ["chatLevel"] = 0, ["registered"] = true,
				["lastLevel"] = w.StartLevel, ["items"] = new JsonArray()
			});
			s.SendXt("character.create", ListAnswer(s));
		}

		/// <summary>{name, tribe}: character.data to the owner, then level.start of its last level.</summary>
		private static void CharacterSelect(World w, Session s, JsonObject p)
		{
			JsonObject c = OwnCharacter(s, Str(p, "name"));
			if (c == null) { s.SendXt("character.select", Error("no such character")); return; }
			Leave(w, s);
			if (c["forceTribe"] != null && (bool)c["forceTribe"] && p["tribe"] != null) { c["tribe"] = p["tribe"].DeepClone(); c["forceTribe"] = false; }
			s.Character = c;
			s.Account["lastCharacter"] = (string)c["name"];
			SendCharacterData(w, s, s);
			StartLevel(w, s, (string)c["lastLevel"] ?? w.StartLevel);
		}

		private static void CharacterDelete(World w, Session s, JsonObject p)
		{
			JsonObject c = OwnCharacter(s, Str(p, "name"));
			if (c == null || c == s.Character) { s.SendXt("character.delete", Error(c == null ? "no such character" : "character in use")); return; }
			World.Characters(s.Account).Remove(c);
			s.SendXt("character.delete", new JsonObject { ["name"] = (string)c["name"] });
		}

		private static void CharacterReserveName(World w, Session s, JsonObject p)
		{
			string name = Str(p, "name"), err = CheckName(w, name);
			if (err == null) { s.SendXt("character.reserveName", new JsonObject { ["name"] = name }); return; }
			JsonArray suggestions = new JsonArray();
			for (int i = 0; i < 3; i++) suggestions.Add(new JsonArray(w.RandomName().Select(x => (JsonNode)x).ToArray()));
			s.SendXt("character.reserveName", new JsonObject { ["error"] = err, ["suggestions"] = suggestions });
		}

		private static void CharacterRandomName(World w, Session s, JsonObject p)
		{
			string[] parts = w.RandomName();
			s.SendXt("character.randomName", new JsonObject { ["name"] = string.Concat(parts), ["parts"] = new JsonArray(parts.Select(x => (JsonNode)x).ToArray()) });
		}

		private static void CharacterAllegiance(World w, Session s, JsonObject p)
		{
			s.Character["tribe"] = p["tribe"]?.DeepClone() ?? 0;
			foreach (Session o in w.InRoom(s.Level).Append(s).Distinct().ToArray())
				o.SendXt("character.allegiance", new JsonObject { ["user"] = s.UserId, ["tribe"] = s.Character["tribe"].DeepClone() });
		}

		/// <summary>level.start of a level (one host: never level.changeHost); the room is joined on level.play.</summary>
		private static void StartLevel(World w, Session s, string level)
		{
			s.PendingLevel = level;
			s.SendXt("level.start", new JsonObject { ["level"] = level, ["error"] = "", ["surrounding"] = new JsonArray() });
		}

		private static void LevelStartPlay(World w, Session s, JsonObject p)
		{
			string level = Str(p, "level");
			StartLevel(w, s, string.IsNullOrEmpty(level) ? (string)s.Character["lastLevel"] ?? w.StartLevel : level);
		}

		/// <summary>The level is loaded: join its room; the players in it and the newcomer get each other's character.data.</summary>
		private static void LevelPlay(World w, Session s, JsonObject p)
		{
			string level = s.PendingLevel ?? (string)s.Character["lastLevel"] ?? w.StartLevel;
			Leave(w, s);
			s.PendingLevel = null;
			s.Level = level;
			s.Character["lastLevel"] = level;
			int roomId = w.RoomId(level);
			s.SendXt("level.play", new JsonObject { ["error"] = "", ["roomId"] = roomId, ["room"] = level });
			s.Send(new JsonObject { ["t"] = "joinRoom", ["id"] = roomId, ["name"] = level });
			foreach (Session o in w.InRoom(level).Where(o => o != s).ToArray())
			{
				SendCharacterData(w, o, s);
				SendCharacterData(w, s, o);
			}
		}

		/// <summary>{level, data}: a user level (level editor) to play; it starts like any other level.</summary>
		private static void LevelPlayUser(World w, Session s, JsonObject p)
		{
			string level = Str(p, "level");
			if (string.IsNullOrEmpty(level)) { s.SendXt("level.playUser", Error("no level")); return; }
			s.SendXt("level.playUser", new JsonObject { ["error"] = "" });
			StartLevel(w, s, level);
		}

		private static void LevelState(World w, Session s, JsonObject p)
		{
			JsonNode objects = s.Level != null ? w.Data["levelObjects"]?[s.Level] : null;
			s.SendXt("level.state", new JsonObject { ["objects"] = objects != null ? objects.DeepClone() : new JsonArray() });
		}

		private static void SyncState(World w, Session s, JsonObject p)
		{
			foreach (Session o in w.InRoom(s.Level).Where(o => o != s).ToArray())
				o.SendXt("sync.state", new JsonObject { ["user"] = s.UserId, ["name"] = s.Name, ["events"] = Str(p, "events") });
		}

		/// <summary>The session leaves its room (level change, logout, disconnect).</summary>
		public static void Leave(World w, Session s)
		{
			if (s.Level == null) return;
			string level = s.Level;
			s.Level = null;
			foreach (Session o in w.InRoom(level).ToArray())
				o.SendXt("sync.playerLeave", new JsonObject { ["user"] = s.UserId, ["name"] = s.Name });
		}
	}
}
