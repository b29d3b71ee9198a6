// Stand-in for the game's server: the extension requests of the client library, by command name
// (the names and fields of src/A2m/Server/Commands*.cs). Each handler runs under World.Lock.
// This part: dispatch, helpers, characters, levels and synchronization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int MaxCharacters = 6;
		private static readonly Dictionary<string, Action<World, Session, JsonObject>> _handlers = new Dictionary<string, Action<World, Session, JsonObject>>();

		static Handlers()
		{
			Add("character.list", (w, s, p) => CharacterList(w, s));
			Add("character.create", CharacterCreate);
			Add("character.select", CharacterSelect);
			Add("character.delete", CharacterDelete);
			Add("character.reserveName", CharacterReserveName);
			Add("character.randomName", CharacterRandomName);
			Add("character.allegiance", CharacterAllegiance);
			Add("character.cash", (w, s, p) => SendCash(w, s));
			Add("level.startPlay", (w, s, p) => StartLevel(w, s, Str(p, "level") is string l && l != "" ? l : (string)s.Character["lastLevel"] ?? w.StartLevel));
			Add("level.play", LevelPlay);
			Add("level.playUser", LevelPlayUser);
			Add("level.state", LevelState);
			Add("sync.clock", (w, s, p) =>
			{
				long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				if (s.ClockStart == 0) s.ClockStart = w.ClockStart;
				s.SendXt("sync.clock", new JsonObject { ["clientTime"] = p["clientTime"]?.DeepClone(), ["serverTime"] = now, ["roomStart"] = s.ClockStart });
			});
			Add("sync.state", (w, s, p) =>
			{
				Push(Others(w, s), "sync.state", new JsonObject { ["user"] = s.UserId, ["name"] = s.Name, ["events"] = Str(p, "events") });
				QuestSyncEvents(w, s, Str(p, "events"));
				ReadSyncEvents(w, s, Str(p, "events"));   // the level's objects and combat answer what concerns them (LevelObjects.cs, Combat.cs)
				PortalTrigger(w, s, Str(p, "events"));   // a portal's use (Travel.cs)
			});
			AddItems();
			AddSocial();
			AddGame();
			AddQuests();
			AddTravel();
		}

		private static void Add(string cmd, Action<World, Session, JsonObject> h) { _handlers.Add(cmd, h); }

		public static void Handle(World w, Session s, string cmd, JsonObject p)
		{
			Action<World, Session, JsonObject> h;
			if (!_handlers.TryGetValue(cmd ?? "", out h)) { s.SendXt(cmd ?? "", Error("unknown command")); return; }
			if (s.Character == null && !cmd.StartsWith("character.") && !cmd.StartsWith("supergive.") && cmd != "sync.clock" && cmd != "ping" && cmd != "zone.publishVersion") { s.SendXt(cmd, Error("no character selected")); return; }
			h(w, s, p);
		}

		// ---- helpers ----
		private static JsonObject Error(string e) { return new JsonObject { ["error"] = e }; }
		private static string Str(JsonObject p, string key) { JsonNode n = p?[key]; return n == null ? null : n.ToString(); }
		private static int Int(JsonObject p, string key, int def = 0) { JsonNode n = p?[key]; int v; return n != null && int.TryParse(n.ToString(), out v) ? v : def; }
		private static bool Bool(JsonObject p, string key) { JsonNode n = p?[key]; return n != null && (n.ToString() == "true" || n.ToString() == "True" || n.ToString() == "1"); }
		private static JsonArray Arr(JsonObject o, string key) { if (!(o[key] is JsonArray)) o[key] = new JsonArray(); return o[key].AsArray(); }
		private static JsonObject Obj(JsonObject o, string key) { if (!(o[key] is JsonObject)) o[key] = new JsonObject(); return o[key].AsObject(); }
		private static JsonArray Array<T>(IEnumerable<T> items) { return new JsonArray(items.Select(i => i is JsonNode n ? n : JsonValue.Create(i)).ToArray()); }
		private static List<int> Ints(JsonObject o, string key) { return o?[key] is JsonArray a ? a.Select(n => int.Parse(n.ToString())).ToList() : new List<int>(); }
		private static void Push(IEnumerable<Session> to, string cmd, JsonObject p) { foreach (Session o in to.ToArray()) o.SendXt(cmd, (JsonObject)p.DeepClone()); }
		private static IEnumerable<Session> Others(World w, Session s) { return w.InRoom(s.Level).Where(o => o != s && o.Room == s.Room); }
		private static IEnumerable<Session> Room(World w, Session s) { return w.InRoom(s.Level).Where(o => o.Room == s.Room).Append(s).Distinct(); }
		private static string Name(JsonObject c) { return (string)c["name"]; }

		private static readonly string[] LightFields = { "id", "name", "level", "tribe", "sex", "avatar", "hp", "maxHp", "status", "registered", "custom" };
		private static readonly string[] FullFields = { "xp", "cash", "chatLevel", "petAuto", "activeQuest", "x", "y", "backPlane", "discoveredStats", "abilityPower", "resist",
			"badgePoints", "tribes", "idols", "quests", "completedQuests", "recipes" };

		/// <summary>CharacterLight: what every player may see of a character.</summary>
		private static JsonObject Light(JsonObject account, JsonObject c)
		{
			JsonObject l = new JsonObject();
			foreach (string k in LightFields) if (c[k] != null) l[k] = c[k].DeepClone();
			l["uuid"] = account["id"].ToString();
			l["goId"] = Name(c);
			l["pet"] = c["pet"]?.DeepClone() ?? -1;
			l["forceTribe"] = c["forceTribe"]?.DeepClone() ?? false;
			l["equipment"] = Arr(c, "equipment").DeepClone();
			return l;
		}

		private static int XpFor(int level) { return 100 * (level - 1) * (level - 1); }

		/// <summary>CharacterFull: the own character; the premium balance and the guest pass come from billing.</summary>
		private static JsonObject Full(World w, Session s)
		{
			JsonObject c = s.Character, f = Light(s.Account, c);
			foreach (string k in FullFields) if (c[k] != null) f[k] = c[k].DeepClone();
			int level = (int?)c["level"] ?? 1;
			f["xpLevel"] = XpFor(level);
			f["xpNext"] = XpFor(level + 1);
			f["nc"] = w.Paid(s.Account).Premium;
			f["guestPassExpire"] = false;
			f["inventory"] = Array(Arr(c, "inventory").Select(i => Unworn(c, i.AsObject())).Where(i => (int)i["count"] > 0));
			f["hotbar"] = Hotbar(c);
			return f;
		}

		/// <summary>character.data of a session's character: the full one to its owner, the light one to the others.</summary>
		private static void SendCharacterData(World w, Session to, Session of)
		{
			to.SendXt("character.data", new JsonObject { ["user"] = of.UserId, ["level"] = of.Level ?? (string)of.Character["lastLevel"], ["character"] = to == of ? Full(w, of) : Light(of.Account, of.Character) });
		}

		private static void SendCash(World w, Session s)
		{
			s.SendXt("character.cash", new JsonObject { ["cash"] = (int?)s.Character["cash"] ?? 0, ["nc"] = w.Paid(s.Account).Premium });
		}

		/// <summary>The pushes after a login: external parameters (billing: not subscribed; the last played character, the zone as the world), the character list.</summary>
		public static void AfterLogin(World w, Session s)
		{
			World.PaidState paid = w.Paid(s.Account);
			JsonObject ext = new JsonObject
			{
				["Admin"] = s.Account["admin"]?.ToString() ?? "0", ["UserName"] = (string)s.Account["name"], ["UserId"] = s.Account["id"].ToString(), ["ExternalId"] = s.Account["id"].ToString(),
				["SubscriptionStatus"] = paid.Member ? "1" : "0", ["MALE_FEMALE"] = "", ["BIRTH_DATE"] = "",
				["EmailAddress"] = "", ["PlayerName"] = (string)s.Account["name"], ["A2MName"] = (string)s.Account["name"],
				["CharacterName"] = s.Account["lastCharacter"]?.ToString() ?? "", ["WorldId"] = s.Zone, ["Affiliate"] = "",
				// read by the character creation screens' statistics
				["PLAYERID"] = s.Account["id"].ToString(), ["UID"] = s.Account["id"].ToString(), ["PARTNERID"] = "", ["SERVERTYPE"] = "", ["DOMESTICLANGUAGE"] = "en",
				["LOCALE"] = "en_US", ["NETWORK"] = "", ["IGA"] = "",
				// read by the NPC trade window's statistics
				["Game"] = "", ["GameType"] = "", ["World"] = s.Zone, ["Zone"] = s.Zone,
				// read by the quests' statistics
				["UPN"] = (string)s.Account["name"], ["LoginId"] = s.Account["id"].ToString(), ["RelayStatsClass"] = "", ["RelayStatsRace"] = "",
				// read by the crafting and shop statistics
				["Name"] = (string)s.Account["name"], ["Tribe"] = "", ["Gender"] = "", ["VisitorName"] = (string)s.Account["name"], ["UserID"] = s.Account["id"].ToString(), ["DOB"] = "",
				// read by the inventory's trash statistics
				["AccessID"] = s.Account["id"].ToString(), ["CharacterID"] = "", ["languageText"] = "en"
			};
			// the user's age where the account has one (the bug report asks a user under 13, or of no known age, for a contact e-mail)
			if (s.Account["age"] != null) ext["AGE"] = s.Account["age"].ToString();
			s.SendXt("character.externalParams", new JsonObject { ["params"] = ext });
			s.SendXt("character.subscription", new JsonObject { ["subscribed"] = paid.Member });
			CharacterList(w, s);
		}

		// ---- characters ----
		private static JsonObject ListAnswer(Session s)
		{
			return new JsonObject { ["characters"] = Array(World.Characters(s.Account).Select(c => Light(s.Account, c.AsObject()))), ["proto"] = s.Account["lastCharacter"]?.ToString() ?? "" };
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
			return World.Characters(s.Account).Select(c => c.AsObject()).FirstOrDefault(c => string.Equals(Name(c), name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The new character is played at once (as character.select: no list, which would send the client to its Play level before the level's download); a refused name also gets character.reserveName with suggestions.</summary>
		private static void CharacterCreate(World w, Session s, JsonObject p)
		{
			string name = Str(p, "name"), err = CheckName(w, name);
			if (err != null) CharacterReserveName(w, s, p);
			if (err == null && World.Characters(s.Account).Count >= MaxCharacters) err = "too many characters";
			if (err != null) { s.SendXt("character.create", Error(err)); return; }
			World.Characters(s.Account).Add(new JsonObject
			{
				["id"] = w.NextId(), ["name"] = name, ["level"] = 1, ["tribe"] = p["tribe"]?.DeepClone() ?? 0, ["sex"] = Int(p, "sex"), ["avatar"] = Str(p, "avatar") ?? "",
				["custom"] = p["custom"]?.DeepClone() ?? new JsonObject(), ["hp"] = 100, ["maxHp"] = 100, ["status"] = 0, ["xp"] = 0, ["cash"] = (int?)w.Data["startCash"] ?? 0,
				["chatLevel"] = 1, ["registered"] = true, ["lastLevel"] = w.StartLevel
			});
			CharacterSelect(w, s, new JsonObject { ["name"] = name });
		}

		/// <summary>{name, tribe}: the completed events, character.data and the lists to the owner, friends.online to its friends, the shop news, then level.start of its last level.</summary>
		private static void CharacterSelect(World w, Session s, JsonObject p)
		{
			JsonObject c = OwnCharacter(s, Str(p, "name"));
			if (c == null || w.Online(Name(c)) != null) { s.SendXt("character.select", Error(c == null ? "no such character" : "character in use")); return; }
			LeaveCharacter(w, s);
			if (c["forceTribe"] != null && (bool)c["forceTribe"] && p["tribe"] != null) { c["tribe"] = p["tribe"].DeepClone(); c["forceTribe"] = false; }
			s.Character = c;
			s.Account["lastCharacter"] = Name(c);
			s.SendXt("character.events", new JsonObject { ["events"] = Arr(c, "events").DeepClone() });   // its completed events (seen tutorials), read as its data arrives
			SendCharacterData(w, s, s);
			AfterCharacterData(w, s);
			// the shop news (when the seed data has a release): the client shows them as the next level's loading screen closes, reading the level's room clock
			if (w.Data["shopReleaseDate"] != null) s.SendXt("cashshop.newItems", new JsonObject { ["releaseDate"] = (long)w.Data["shopReleaseDate"] });
			StartLevel(w, s, (string)c["lastLevel"] ?? w.StartLevel);
		}

		private static void CharacterDelete(World w, Session s, JsonObject p)
		{
			JsonObject c = OwnCharacter(s, Str(p, "name"));
			if (c == null || c == s.Character) { s.SendXt("character.delete", Error(c == null ? "no such character" : "character in use")); return; }
			World.Characters(s.Account).Remove(c);
			s.SendXt("character.delete", new JsonObject { ["name"] = Name(c) });
		}

		private static void CharacterReserveName(World w, Session s, JsonObject p)
		{
			string name = Str(p, "name"), err = CheckName(w, name);
			if (err == null) { s.SendXt("character.reserveName", new JsonObject { ["name"] = name }); return; }
			s.SendXt("character.reserveName", new JsonObject { ["error"] = err, ["suggestions"] = Array(Enumerable.Range(0, 3).Select(i => Array(w.RandomName()))) });
		}

		private static void CharacterRandomName(World w, Session s, JsonObject p)
		{
			string[] parts = w.RandomName();
			s.SendXt("character.randomName", new JsonObject { ["name"] = string.Concat(parts), ["parts"] = Array(parts) });
		}

		private static void CharacterAllegiance(World w, Session s, JsonObject p)
		{
			s.Character["tribe"] = p["tribe"]?.DeepClone() ?? 0;
			Push(Room(w, s), "character.allegiance", new JsonObject { ["user"] = s.UserId, ["tribe"] = s.Character["tribe"].DeepClone() });
		}

		// ---- levels ----
		/// <summary>level.start of a level (one host: never level.changeHost); the room is joined on level.play. A members-only level is refused
		/// to an account without membership or guest pass, whatever its role: level.start with the error, and the player stays where it is.</summary>
		private static void StartLevel(World w, Session s, string level)
		{
			if (MembersOnly(w, s, LevelData(w, level)))
			{
				Console.WriteLine("GameServer: " + s.Name + " refused " + level + ": members only");
				PlayerState at = PlayerOf(s);
				if (at.Known) s.PendingPlace = new JsonObject { ["x"] = at.X, ["y"] = at.Y };   // the level that the refused client loads again is entered where the player stood
				s.PendingRoom = s.Room;   // in the room it stood in, whose clock the client takes up again as it loads the level
				s.ClockStart = 0;
				s.SendXt("level.start", new JsonObject { ["level"] = level, ["error"] = "members only", ["surrounding"] = new JsonArray() });
				return;
			}
			s.PendingLevel = level;
			s.PendingPlace = null;
			s.ClockStart = 0;
			s.SendXt("level.start", new JsonObject { ["level"] = level, ["error"] = "", ["surrounding"] = new JsonArray() });
		}

		/// <summary>The level is loading: join its room, entering at the level's spawn point (character.data follows level.state).</summary>
		private static void LevelPlay(World w, Session s, JsonObject p)
		{
			string level = s.PendingLevel ?? (string)s.Character["lastLevel"] ?? w.StartLevel;
			Leave(w, s);
			s.PendingLevel = null;
			s.Level = level;
			s.Room = EnterRoom(w, s, level);
			s.Character["lastLevel"] = level;
			JsonObject spawn = s.PendingPlace ?? w.Data["levelSpawns"]?[level] as JsonObject;   // a level is entered at its spawn point, or at the place it was started for
			s.PendingPlace = null;
			if (spawn != null) { s.Character["x"] = spawn["x"].DeepClone(); s.Character["y"] = spawn["y"].DeepClone(); }
			int roomId = w.RoomId(s.Room);
			s.SendXt("level.play", new JsonObject { ["error"] = "", ["roomId"] = roomId, ["room"] = s.Room });
			s.Send(new JsonObject { ["t"] = "joinRoom", ["id"] = roomId, ["name"] = s.Room });
			SendEventInfo(w, s);
		}

		/// <summary>{level, data}: a user level (level editor) to play: the client has built it from its data already, so its state comes from that data (UserLevels.cs) and its room is joined as on level.play.</summary>
		private static void LevelPlayUser(World w, Session s, JsonObject p)
		{
			string level = Str(p, "level");
			if (string.IsNullOrEmpty(level) || s.Character == null) { s.SendXt("level.playUser", Error(s.Character == null ? "no character selected" : "no level")); return; }
			if (!BuildUserLevelState(w, level, Str(p, "data"))) { s.SendXt("level.playUser", Error("no level data")); return; }
			s.SendXt("level.playUser", new JsonObject { ["error"] = "" });
			JsonNode last = s.Character["lastLevel"]?.DeepClone();
			s.PendingLevel = level;
			LevelPlay(w, s, p);
			s.Character["lastLevel"] = last;   // a user level is not where the character comes back to
		}

		/// <summary>The level is built: its objects, then the newcomer gets its own character.data, the players in it and the newcomer each other's.</summary>
		private static void LevelState(World w, Session s, JsonObject p)
		{
			s.SendXt("level.state", new JsonObject { ["objects"] = WithPortals(w, s.Level, LevelObjectStates(w, s, s.Level)) });
			if (s.Level == null) return;
			SendCharacterData(w, s, s);   // the client's RoomManager spawns its avatar from it
			SendHotbar(s);   // the quick slots give the spawned avatar its items (PlayerStatus.HotbarPrefabName)
			SendPet(w, s);
			PetDailyBoost(w, s, p);
			foreach (Session o in Others(w, s).ToArray())
			{
				SendCharacterData(w, o, s);
				SendCharacterData(w, s, o);
			}
			GroupChanged(w, s);
			SendNpcStatus(w, s);
			HousingInit(w, s);
			StartEnemies(w, s);
			SendLevelNotices(w, s);
		}

		/// <summary>The session leaves its room (level change, logout, disconnect): sync.playerLeave to the others.</summary>
		public static void Leave(World w, Session s)
		{
			if (s.Level == null) return;
			string level = s.Level;
			s.Level = null;
			Push(w.InRoom(level), "sync.playerLeave", new JsonObject { ["user"] = s.UserId, ["name"] = s.Name });
		}

		/// <summary>The session's character goes offline (logout, disconnect, another character chosen).</summary>
		public static void LeaveCharacter(World w, Session s)
		{
			Leave(w, s);
			if (s.Character == null) return;
			CancelTrade(w, s);
			if (GroupOf(w, s.Name) != null) LeaveGroup(w, s, null);
			Online(w, s, false);
			s.Character = null;
		}
	}
}
