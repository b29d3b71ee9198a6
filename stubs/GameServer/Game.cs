// Stand-in for the game's server: the character extras, minigames, travel, pets, pet
// battles, descriptions, zone and slash commands of the protocol.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int DailyTokens = 3;

		private static void AddGame()
		{
			// character extras: kept on the character, most without an answer
			Add("character.guestPassAnswer", (w, s, p) => { });
			Add("character.events", (w, s, p) => { JsonArray e = Arr(s.Character, "events"); foreach (int i in Ints(p, "events")) if (!e.Any(n => (int)n == i)) e.Add(i); s.SendXt("character.events", new JsonObject { ["events"] = e.DeepClone() }); });
			Add("character.discoverLeader", (w, s, p) => { JsonObject t = Tribe(s, Int(p, "tribe")); t["unlocked"] = true; if (!((bool?)t["discovered"] ?? false)) { t["discovered"] = true; t["fresh"] = true; } SendTribes(s, false); });
			Add("character.assignBadges", AssignBadges);
			Add("character.ackTribe", (w, s, p) => Tribe(s, Int(p, "tribe"))["fresh"] = false);
			Add("character.discoverStat", (w, s, p) => { JsonArray d = Arr(s.Character, "discoveredStats"); if (!d.Any(n => (int)n == Int(p, "stat"))) d.Add(Int(p, "stat")); });
			Add("character.invincible", (w, s, p) => { s.Invincible = Bool(p, "on"); s.SendXt("character.invincible", new JsonObject { ["on"] = s.Invincible }); });
			Add("character.removeEffect", (w, s, p) => { });
			Add("character.setting", (w, s, p) => Obj(s.Character, "settings")[Str(p, "key") ?? ""] = Bool(p, "value"));
			Add("character.autoPopupClick", (w, s, p) => s.Character["lastAutoPopup"] = Int(p, "event"));
			// pets
			Add("pet.mode", (w, s, p) => { s.Character["petAuto"] = !((bool?)s.Character["petAuto"] ?? false); Push(Room(w, s), "pet.mode", new JsonObject { ["user"] = s.UserId, ["auto"] = (bool)s.Character["petAuto"] }); });
			Add("pet.dailyBoost", PetDailyBoost);
			Add("petBattle.invite", (w, s, p) => { Session o = w.Online(Str(p, "to")); if (o != null && !Blocks(o.Character, s.Name)) o.SendXt("petBattle.invite", new JsonObject { ["from"] = s.Name }); else s.SendXt("petBattle.invite", Error("not online")); });
			Add("petBattle.inviteResponse", PetBattleInviteResponse);
			Add("petBattle.requestPvP", PetBattleRequestPvP);
			Add("petBattle.cancelPvP", PetBattleCancelPvP);
			AddPets();   // battles against the AI opponent and between players (Pets.cs)
			// minigames
			Add("minigame.waypoint", (w, s, p) => Push(Room(w, s), "minigame.waypoint", new JsonObject { ["goId"] = Str(p, "goId"), ["waypoint"] = Str(p, "waypoint"), ["characterId"] = (int)s.Character["id"] }));
			Add("minigame.finished", MinigameFinished);
			Add("minigame.cutsceneDone", (w, s, p) => { });
			Add("minigame.bestForLevel", (w, s, p) => s.SendXt("minigame.bestForLevel", new JsonObject { ["time"] = Best(s.Character, Str(p, "level")) }));
			Add("minigame.bestForGroup", (w, s, p) => s.SendXt("minigame.bestForGroup", new JsonObject { ["results"] = Array(GroupSessions(w, s).Select(o => new JsonObject { ["name"] = o.Name, ["time"] = Best(o.Character, s.Level) })) }));
			Add("minigame.hoops", (w, s, p) => { if (Bool(p, "start")) { JsonObject h = Obj(s.Character, "hoops"); h[Str(p, "group") ?? ""] = ((int?)h[Str(p, "group") ?? ""] ?? 0) + 1; } });   // a completed group: counted on the character
			Add("minigame.blastDistance", (w, s, p) => { if (p["distance"] == null) s.SendXt("minigame.blastDistance", new JsonObject { ["distance"] = Int(s.Character, "blastDistance") }); else if (Int(p, "distance") > Int(s.Character, "blastDistance")) SetScore(s.Character, "blastDistance", Int(p, "distance")); });   // the best distance, which the MonkeyBlast board ranks
			Add("minigame.blastComplete", (w, s, p) => s.Character["blastScore"] = Math.Max((int?)s.Character["blastScore"] ?? 0, Int(p, "score")));
			Add("minigame.loadTestLeaderboards", (w, s, p) => { });
			Add("minigame.tokens", MinigameTokens);
			// travel
			Add("level.list", (w, s, p) => s.SendXt("level.list", new JsonObject { ["levels"] = Array(Arr(w.Data, "levels").Select(l => (string)l["name"])) }));
			Add("level.goToEvent", LevelGoToEvent);
			Add("level.travel", LevelTravel);
			Add("level.delayedChange", (w, s, p) => StartLevel(w, s, Str(p, "level") ?? s.Level));
			Add("level.leaveQueue", (w, s, p) => { });
			// descriptions, zone, slash commands
			Add("description.gameObject", (w, s, p) => s.SendXt("description.gameObject", (JsonObject)(w.Data["gameObjects"]?[Str(p, "goId") ?? ""]?.DeepClone() ?? new JsonObject { ["goId"] = Str(p, "goId"), ["nameId"] = -1, ["textId"] = -1, ["itemId"] = 0 })));
			Add("zone.publishVersion", (w, s, p) => s.SendXt("zone.publishVersion", new JsonObject { ["version"] = Obj(w.Data, "publishVersion").DeepClone() }));
			Add("command.slash", Slash);
		}

		// ---- tribes and badges ----
		private static JsonObject Tribe(Session s, int tribe)
		{
			JsonArray tribes = Arr(s.Character, "tribes");
			JsonObject t = tribes.FirstOrDefault(x => (int)x["tribe"] == tribe) as JsonObject;
			if (t == null) tribes.Add(t = new JsonObject { ["tribe"] = tribe, ["badges"] = 0, ["unlocked"] = false, ["discovered"] = false, ["fresh"] = false });
			return t;
		}

		private static void SendTribes(Session s, bool auto)
		{
			s.SendXt("character.tribes", new JsonObject { ["tribes"] = Arr(s.Character, "tribes").DeepClone(), ["badgePoints"] = (int?)s.Character["badgePoints"] ?? 0, ["auto"] = auto });
		}

		private static void AssignBadges(World w, Session s, JsonObject p)
		{
			List<JsonObject> badges = ((p["badges"] as JsonArray) ?? new JsonArray()).Select(b => b.AsObject()).ToList();
			int total = badges.Sum(b => Math.Max(0, Int(b, "badges"))), points = (int?)s.Character["badgePoints"] ?? 0;
			if (total > points) { s.SendXt("character.tribes", Error("not enough badge points")); return; }
			foreach (JsonObject b in badges) { JsonObject t = Tribe(s, Int(b, "tribe")); t["badges"] = (int)t["badges"] + Math.Max(0, Int(b, "badges")); }
			s.Character["badgePoints"] = points - total;
			SendTribes(s, false);
		}

		// ---- pets ----
		private const int PetFullEnergy = 100, PetEvent = 50, DailyBoostPetEvent = 0;   // SyncEvent.EventType, PetInformation.SyncEventType

		/// <summary>{}: the first ask or level entry of a (UTC) day fills the character's pet's energy (pet.energy) and shows it on the pet
		/// (the pet event DailyBoost: character id, pet item, and the tribe orbs' count, the energy given); a later one that day gives nothing.</summary>
		private static void PetDailyBoost(World w, Session s, JsonObject p)
		{
			long today = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400;
			bool due = Int(s.Character, "pet", -1) != -1 && ((long?)s.Character["dailyBoostDay"] ?? 0) < today;
			Console.WriteLine("GameServer: " + s.Name + "'s pet daily boost " + (due ? "given, energy " + PetFullEnergy : "not due"));
			if (!due) return;
			s.Character["dailyBoostDay"] = today;
			s.Character["petEnergy"] = PetFullEnergy;
			s.SendXt("pet.energy", new JsonObject { ["user"] = s.UserId, ["energy"] = PetFullEnergy });
			PushEvent(new[] { s }, s.Name, PetEvent, (int)s.Character["id"], Int(s.Character, "pet", -1), DailyBoostPetEvent, PetFullEnergy.ToString());
		}

		// ---- minigames ----
		private static double Best(JsonObject c, string level) { return (double?)c["bestTimes"]?[level ?? ""] ?? 0; }

		/// <summary>{goId, time}: the time goes to the racers in the room and is kept when it is the character's best for the level; then the podium.</summary>
		private static void MinigameFinished(World w, Session s, JsonObject p)
		{
			double time = (double?)p["time"] ?? 0, best = Best(s.Character, s.Level);
			Push(Room(w, s), "minigame.time", new JsonObject { ["goId"] = Str(p, "goId"), ["characterId"] = (int)s.Character["id"], ["time"] = time });
			if (time > 0 && (best == 0 || time < best)) { Obj(s.Character, "bestTimes")[s.Level] = time; s.SendXt("minigame.highScore", new JsonObject { ["level"] = s.Level }); }
			s.SendXt("minigame.podium", new JsonObject { ["goId"] = Str(p, "goId"), ["reward"] = "" });
		}

		/// <summary>{game, source (0 get, 1 buy max plays for 1,000 bananas when none are left, 2 use one)}: daily plays, refilled at midnight UTC.</summary>
		private static void MinigameTokens(World w, Session s, JsonObject p)
		{
			string game = Str(p, "game") ?? "";
			int source = Int(p, "source");
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), resetOn = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(1)).ToUnixTimeMilliseconds();
			JsonObject t = Obj(Obj(s.Character, "tokens"), game);
			if (((long?)t["resetOn"] ?? 0) <= now) { t["tokens"] = DailyTokens; t["resetOn"] = resetOn; }
			int tokens = (int)t["tokens"];
			string error = "";
			if (source == 1 && (tokens > 0 || Int(s.Character, "cash") < 1000)) error = tokens > 0 ? "plays left" : "not enough bananas";
			else if (source == 1)
			{
				t["tokens"] = Int(p, "max", DailyTokens);
				s.Character["cash"] = Int(s.Character, "cash") - 1000;
				Console.WriteLine("GameServer: " + s.Name + " buys " + (int)t["tokens"] + " " + game + " plays, bananas " + (int)s.Character["cash"]);
				SendCash(w, s);
			}
			else if (source == 2) { if (tokens > 0) t["tokens"] = tokens - 1; else error = "no plays left"; }
			s.SendXt("minigame.tokens", new JsonObject { ["game"] = game, ["tokens"] = (int)t["tokens"], ["resetOn"] = (long)t["resetOn"], ["source"] = source, ["error"] = error });
		}

		// ---- travel ----
		private static string LevelName(World w, int id) { return (string)Arr(w.Data, "levels").FirstOrDefault(l => (int)l["id"] == id)?["name"]; }

		/// <summary>Through a portal of a level (level id and the portal's goId: the map's fast travel), to a level id (minigame), a friend's level,
		/// the group leader's level, a level object's path (its level, or the character's last level); a path of the level graph is not known to this server.</summary>
		private static void LevelTravel(World w, Session s, JsonObject p)
		{
			string level = null;
			if (p["friend"] != null) level = w.Online(Str(p, "friend")) is Session f && Has(Arr(s.Character, "friends"), f.Name) ? f.Level : null;
			else if (p["group"] != null) { World.Group g = GroupOf(w, s.Name); level = g != null ? w.Online(g.Leader)?.Level : null; }
			else if (p["levelId"] != null) level = PortalDestination(w, LevelName(w, Int(p, "levelId")) ?? "", Str(p, "portalId")) ?? LevelName(w, Int(p, "levelId"));
			else if (p["goPath"] != null) level = LevelData(w, (Str(p, "goPath") ?? "").Split('/')[0]) != null ? (string)LevelData(w, Str(p, "goPath").Split('/')[0])["name"] : (string)s.Character["lastLevel"];
			if (level == null) { s.SendXt("level.travelError", new JsonObject { ["code"] = 1 }); return; }
			StartLevel(w, s, level);
		}

		/// <summary>{eventId (-1: the running one)}: to the place of the world's event (data "event": level, x, y): a player in another level
		/// changes level and enters it at the place, one in the event's level is snapped to the place; another event's id goes nowhere.</summary>
		private static void LevelGoToEvent(World w, Session s, JsonObject p)
		{
			JsonObject e = w.Data["event"] as JsonObject;
			string level = e != null && (Int(p, "eventId", -1) == -1 || Int(p, "eventId", -1) == Int(e, "eventId")) ? (string)e["level"] : null;
			bool changeLevel = level != null && level != s.Level, snap = level != null && level == s.Level;
			Console.WriteLine("GameServer: " + s.Name + " in " + s.Level + " goes to event " + Int(p, "eventId", -1) + ": " + (level == null ? "no such event" : changeLevel ? "changes level to " + level + " at " + e["x"] + "," + e["y"] : "snapped to " + e["x"] + "," + e["y"]));
			s.SendXt("level.goToEvent", new JsonObject { ["changeLevel"] = changeLevel, ["snap"] = snap, ["levelId"] = level != null ? Int(LevelData(w, level), "id", -1) : -1 });
			if (changeLevel) { StartLevel(w, s, level); if (s.PendingLevel == level) s.PendingPlace = e; }   // entered at the event's place
			else if (snap)
			{
				PlayerOf(s).Known = false;   // a jump, not a walk through what lies between (LevelObjects.cs)
				PushEvent(new[] { s }, s.Name, PhysicTeleportEvent, (float)e["x"], (float)e["y"], false);
			}
		}

		// ---- slash commands (admins) ----
		/// <summary>/who, /where, /goto level, /changelevel level, /setewsubscribed (refused), /givecash n, /giveitem id [n], /xp n (admin accounts only).</summary>
		private static void Slash(World w, Session s, JsonObject p)
		{
			string[] a = (Str(p, "text") ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int n = 0, c = 1;
			if (!Admin(s)) { s.SendXt("command.slash", Error("not allowed")); return; }
			switch (a.Length > 0 ? a[0].ToLowerInvariant() : "")
			{
				case "/who": s.SendXt("command.slash", new JsonObject { ["result"] = string.Join(", ", w.Sessions.Where(o => o.Character != null).Select(o => o.Name + " (" + o.Level + ")")) }); return;
				case "/where": s.SendXt("command.slash", new JsonObject { ["result"] = s.Level ?? "" }); return;
				case "/goto" when a.Length > 1: s.SendXt("command.slash", new JsonObject { ["result"] = "going to " + a[1] }); StartLevel(w, s, a[1]); return;
				case "/changelevel" when a.Length > 1: s.SendXt("command.slash", new JsonObject { ["result"] = "changing level to " + a[1] }); StartLevel(w, s, a[1]); return;
				// membership is billing: the subscription stays as billing has it (unpaid)
				case "/setewsubscribed": s.SendXt("character.subscription", new JsonObject { ["subscribed"] = w.Paid(s.Account).Member }); s.SendXt("command.slash", Error("membership is billing's: not changed")); return;
				case "/givecash" when a.Length > 1 && int.TryParse(a[1], out n): if (!Change(w, s, "command.slash", new Dictionary<int, int>(), n)) return; break;
				case "/giveitem" when a.Length > 1 && int.TryParse(a[1], out n) && (a.Length < 3 || int.TryParse(a[2], out c) && c > 0): if (!GiveItem(w, s, n, c)) return; break;
				case "/xp" when a.Length > 1 && int.TryParse(a[1], out n): AddXp(w, s, n); break;
				default: s.SendXt("command.slash", Error("unknown command")); return;
			}
			s.SendXt("command.slash", new JsonObject { ["result"] = "ok" });
		}

		/// <summary>/giveitem: an item sold for membership or premium currency is refused as the cash shop refuses it (billing), others are given.</summary>
		private static bool GiveItem(World w, Session s, int id, int count)
		{
			JsonObject e = w.FindItem(id);
			string refusal = e == null ? null : Refusal(w.Paid(s.Account), (bool?)e["member"] ?? false, ((int?)e["nc"] ?? 0) * (long)count);
			if (refusal != null) { Console.WriteLine("GameServer: " + s.Name + " /giveitem " + count + "x" + id + " refused: " + refusal); s.SendXt("command.slash", Error(refusal)); return false; }
			SendInventory(s, new[] { ChangeItem(s.Character, id, count) });
			return true;
		}

		/// <summary>Reputation: character.reputation, and character.levelUp to the room at each level reached.</summary>
		private static void AddXp(World w, Session s, int xp)
		{
			JsonObject c = s.Character;
			c["xp"] = Math.Max(0, ((int?)c["xp"] ?? 0) + xp);
			while ((int)c["xp"] >= XpFor(((int?)c["level"] ?? 1) + 1))
			{
				c["level"] = ((int?)c["level"] ?? 1) + 1;
				c["maxHp"] = ((int?)c["maxHp"] ?? 100) + 10;
				c["hp"] = c["maxHp"].DeepClone();
				c["badgePoints"] = ((int?)c["badgePoints"] ?? 0) + 1;
				Push(Room(w, s), "character.levelUp", new JsonObject { ["user"] = s.UserId, ["level"] = (int)c["level"], ["maxHp"] = (int)c["maxHp"], ["itemId"] = -1, ["zenveLin"] = 0 });
				KeepLevelUpMessage(c);
				// the health that the level-up refilled, as a hit or a respawn tells it to the room
				PushEvent(Room(w, s), s.Name, HealthEvent, (int)c["hp"], (int)c["maxHp"], "LevelUp");
			}
			int level = (int)c["level"];
			s.SendXt("character.reputation", new JsonObject { ["xp"] = (int)c["xp"], ["xpLevel"] = XpFor(level), ["xpNext"] = XpFor(level + 1) });
		}
	}
}
