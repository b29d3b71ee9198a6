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
			{ "character.randomName", (w, s, p) => s.SendXt("character.randomName", new JsonObject { ["name"] = w.RandomName() }) },
			{ "level.startPlay", LevelStartPlay },
			{ "level.state", LevelState },
			{ "sync.clock", (w, s, p) => s.SendXt("sync.clock", new JsonObject { ["clientTime"] = p["clientTime"]?.DeepClone(), ["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }) },
			{ "sync.state", SyncState },
		};

		public static void Handle(World w, Session s, string cmd, JsonObject p)
		{
			Action<World, Session, JsonObject> h;
			if (!_handlers.TryGetValue(cmd ?? "", out h)) { s.SendXt(cmd, new JsonObject { ["error"] = "unknown command" }); return; }
			if (s.Character == null && !cmd.StartsWith("character.") && cmd != "sync.clock") { s.SendXt(cmd, Error("no character selected")); return; }
			h(w, s, p);
		}

		private static JsonObject Error(string e) { return new JsonObject { ["error"] = e }; }

		private static string Str(JsonObject p, string key) { JsonNode n = p[key]; return n == null ? null : n.ToString(); }
		private static int Int(JsonObject p, string key) { JsonNode n = p[key]; int v; return n != null && int.TryParse(n.ToString(), out v) ? v : 0; }

		private static JsonObject Light(JsonObject c)
		{
			JsonObject l = new JsonObject();
			foreach (string k in new[] { "id", "name", "level", "tribe", "sex", "avatar", "status", "registered" }) l[k] = c[k]?.DeepClone();
			return l;
		}

		/// <summary>The selected character as the client sees it (premium balance from billing).</summary>
		private static JsonObject Full(World w, Session s)
		{
			JsonObject f = (JsonObject)s.Character.DeepClone();
			f["nc"] = w.Paid(s.Account).Premium;
			f.Remove("lastLevel");
			return f;
		}

		private static JsonObject ListAnswer(Session s)
		{
			JsonArray list = new JsonArray(World.Characters(s.Account).Select(c => (JsonNode)Light(c.AsObject())).ToArray());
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

		private static JsonObject OwnCharacter(Session s, int id)
		{
			return World.Characters(s.Account).Select(c => c.AsObject()).FirstOrDefault(c => (int)c["id"] == id);
		}

		private static void CharacterCreate(World w, Session s, JsonObject p)
		{
			string name = Str(p, "name"), err = CheckName(w, name);
			if (err == null && World.Characters(s.Account).Count >= MaxCharacters) err = "too many characters";
			if (err != null) { s.SendXt("character.create", Error(err)); return; }
			World.Characters(s.Account).Add(new JsonObject
			{
				["id"] = w.NextId(), ["name"] = name, ["level"] = 1, ["tribe"] = Int(p, "tribe"), ["sex"] = Int(p, "sex"),
				["avatar"] = Str(p, "avatar") ?? "", ["status"] = 0, ["registered"] = true, ["xp"] = 0, ["cash"] = (int?)w.Data["startCash"] ?? 0,
				["hp"] = 100, ["maxHp"] = 100, ["items"] = new JsonArray(), ["equipped"] = new JsonArray(), ["quests"] = new JsonArray(), ["lastLevel"] = w.StartLevel
			});
			s.SendXt("character.create", ListAnswer(s));
		}

		private static void CharacterSelect(World w, Session s, JsonObject p)
		{
			JsonObject c = OwnCharacter(s, Int(p, "id"));
			if (c == null) { s.SendXt("character.select", Error("no such character")); return; }
			Leave(w, s);
			s.Character = c;
			s.Account["lastCharacter"] = (int)c["id"];
			s.SendXt("character.select", new JsonObject { ["character"] = Full(w, s) });
			StartLevel(w, s, (string)c["lastLevel"] ?? w.StartLevel);
		}

		private static void CharacterDelete(World w, Session s, JsonObject p)
		{
			JsonObject c = OwnCharacter(s, Int(p, "id"));
			if (c == null || c == s.Character) { s.SendXt("character.delete", Error(c == null ? "no such character" : "character in use")); return; }
			World.Characters(s.Account).Remove(c);
			s.SendXt("character.delete", new JsonObject { ["id"] = (int)c["id"] });
		}

		private static void CharacterReserveName(World w, Session s, JsonObject p)
		{
			string name = Str(p, "name"), err = CheckName(w, name);
			s.SendXt("character.reserveName", err != null ? Error(err) : new JsonObject { ["name"] = name });
		}

		/// <summary>Moves the session into the level's room: level.start, then joinRoom; the others in the old room get sync.playerLeave.</summary>
		private static void StartLevel(World w, Session s, string level)
		{
			Leave(w, s);
			s.Level = level;
			s.Character["lastLevel"] = level;
			s.SendXt("level.start", new JsonObject { ["level"] = level, ["error"] = "", ["surrounding"] = new JsonArray() });
			s.Send(new JsonObject { ["t"] = "joinRoom", ["id"] = w.RoomId(level), ["name"] = level });
		}

		private static void LevelStartPlay(World w, Session s, JsonObject p)
		{
			string level = Str(p, "level");
			StartLevel(w, s, string.IsNullOrEmpty(level) ? (string)s.Character["lastLevel"] ?? w.StartLevel : level);
		}

		private static void LevelState(World w, Session s, JsonObject p)
		{
			JsonNode objects = w.Data["levelObjects"]?[s.Level];
			s.SendXt("level.state", new JsonObject { ["level"] = s.Level, ["objects"] = objects != null ? objects.DeepClone() : new JsonArray() });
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
