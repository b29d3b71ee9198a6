// Stand-in for the game's server: the level objects (data "levelItems": id, kind, x, y, w, h and the
// kind's values) and the room's sync events that concern them. A player's sync events
// ("target&type&time&data...!", data prefixed i, f or s) are read as they pass: its position
// (PhysicBasic) puts it in or out of the hazards' boxes, a Trigger event on a collectible, chest,
// switch, zone or checkpoint is answered from the level's state, a RequestRespawn revives it at its
// checkpoint. The answers are sync events from user 0, timed on each receiver's room clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int PhysicBasicEvent = 2, TriggerEvent = 23, HealthEvent = 27, PhysicTeleportEvent = 34, RequestRespawnEvent = 36;   // SyncEvent.EventType

		/// <summary>What a level's objects are now: collected, opened, who stands on each switch.</summary>
		private class LevelObjectsState
		{
			public readonly HashSet<string> Collected = new HashSet<string>(), Opened = new HashSet<string>();
			public readonly Dictionary<string, HashSet<string>> Pressing = new Dictionary<string, HashSet<string>>();
			public readonly HashSet<string> Active = new HashSet<string>();
			public readonly Dictionary<string, int> Health = new Dictionary<string, int>();   // the breakables hit so far
			public readonly long Started = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();   // server time (ms): the platforms' cycles count from it
		}

		/// <summary>A player in a level: where its avatar is, the hazards it is in, its checkpoint.</summary>
		private class PlayerState
		{
			public float X, Y;
			public bool Known;   // a position came since the level was entered or the avatar was moved
			public readonly HashSet<string> InHazards = new HashSet<string>();
			public float[] Checkpoint;
			public string Level;   // the level these are of
		}

		private static readonly ConditionalWeakTable<World, Dictionary<string, LevelObjectsState>> _levelStates = new ConditionalWeakTable<World, Dictionary<string, LevelObjectsState>>();
		private static readonly ConditionalWeakTable<Session, PlayerState> _players = new ConditionalWeakTable<Session, PlayerState>();

		private static LevelObjectsState LevelStateOf(World w, string level)
		{
			Dictionary<string, LevelObjectsState> levels = _levelStates.GetOrCreateValue(w);
			if (!levels.TryGetValue(level, out LevelObjectsState st)) levels[level] = st = new LevelObjectsState();
			return st;
		}

		private static PlayerState PlayerOf(Session s)
		{
			PlayerState p = _players.GetOrCreateValue(s);
			if (p.Level != s.Level) { _players.Remove(s); _players.Add(s, p = new PlayerState { Level = s.Level }); }   // a new level: no position, hazard or checkpoint yet
			return p;
		}

		private static IEnumerable<JsonObject> LevelItems(World w, string level)
		{
			return (w.Data["levelItems"]?[level ?? ""] as JsonArray ?? new JsonArray()).OfType<JsonObject>();
		}

		private static float F(JsonObject o, string key, float def = 0f) { return o[key] != null ? (float)o[key] : def; }

		/// <summary>level.state: each object's init data (the data's own, then the state: a collectible taken is 0, a chest opened is
		/// ChestState.Opened, a platform runs from the level's start on the receiver's room clock, a quest collectible is active only
		/// while an accepted quest of the receiver has an open collect objective on it).</summary>
		private static JsonArray LevelObjectStates(World w, Session s, string level)
		{
			JsonArray objects = w.Data["levelObjects"]?[level ?? ""] is JsonArray a ? (JsonArray)a.DeepClone() : new JsonArray();
			if (level == null) return objects;
			foreach (JsonObject o in objects.OfType<JsonObject>().Where(o => o["components"]?["QuestCollectibleController"] != null))
				o["components"]["QuestCollectibleController"] = new JsonArray(CollectOpen(w, s, (string)o["id"]) ? "1" : "0");   // CollectibleState Active, NotActive
			LevelObjectsState st = LevelStateOf(w, level);
			foreach (JsonObject o in LevelItems(w, level))
			{
				string id = (string)o["id"], kind = (string)o["kind"];
				if (kind == "collectible") objects.Add(new JsonObject { ["id"] = id, ["components"] = new JsonObject { ["GenericCollectible"] = new JsonArray(st.Collected.Contains(id) ? "0" : "1") } });
				else if (kind == "breakable")   // health, max health, level
					objects.Add(new JsonObject { ["id"] = id, ["components"] = new JsonObject { ["BreakableObjStatus"] = new JsonArray(BreakableHealth(st, o).ToString(CultureInfo.InvariantCulture), ((int?)o["hp"] ?? 1).ToString(CultureInfo.InvariantCulture), "1") } });
				else if (kind == "platform")
				{
					float start = s.ClockStart == 0 ? 0f : (st.Started - s.ClockStart) / 1000f;
					objects.Add(new JsonObject { ["id"] = id, ["components"] = new JsonObject { ["LinearPlatform"] = new JsonArray(start.ToString(CultureInfo.InvariantCulture), "0", "1") } });
				}
				else if (kind == "chest") objects.Add(new JsonObject { ["id"] = id, ["components"] = new JsonObject { ["ChestController"] = new JsonArray((o["loyalty"] != null ? LoyaltyOpenedToday(s, id) : st.Opened.Contains(id)) ? "0" : "1") } });
			}
			return objects;
		}

		/// <summary>The seed's objects of the level that are quests' lost things (QuestCollectibleController).</summary>
		private static IEnumerable<string> QuestCollectibles(World w, string level)
		{
			return (w.Data["levelObjects"]?[level ?? ""] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Where(o => o["components"]?["QuestCollectibleController"] != null).Select(o => (string)o["id"]);
		}

		private static int BreakableHealth(LevelObjectsState st, JsonObject o) { return st.Health.TryGetValue((string)o["id"], out int hp) ? hp : (int?)o["hp"] ?? 1; }

		// ---- sync events ----
		private static string Encode(object v)
		{
			if (v is int i) return "i" + i.ToString(CultureInfo.InvariantCulture);
			if (v is long l) return "l" + l.ToString(CultureInfo.InvariantCulture);
			if (v is bool b) return b ? "i1" : "i0";
			if (v is float f) return "f" + Math.Round(f, 3).ToString(CultureInfo.InvariantCulture);
			return "s" + v;
		}

		/// <summary>The receiver's room time (s): 0 until its first sync.clock in the level, then the room clock's (World.ClockStart).</summary>
		private static float RoomTime(Session to) { return to.ClockStart == 0 ? 0f : (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - to.ClockStart) / 1000f; }

		/// <summary>One sync event from the server (user 0) to each receiver.</summary>
		private static void PushEvent(IEnumerable<Session> to, string target, int type, params object[] data)
		{
			foreach (Session o in to.ToArray())
			{
				string e = target + "&" + type + "&" + RoomTime(o).ToString("F3", CultureInfo.InvariantCulture) + string.Concat(data.Select(d => "&" + Encode(d))) + "!";
				o.SendXt("sync.state", new JsonObject { ["user"] = 0, ["name"] = "", ["events"] = e });
			}
		}

		private static object Decode(string field)
		{
			if (field.Length == 0) return "";
			string v = field.Substring(1);
			switch (field[0])
			{
				case 'i': return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
				case 'l': return long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? (int)l : 0;
				case 'f': return float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
				default: return v;
			}
		}

		/// <summary>A player's sync events, read as they pass to the others (sync.state).</summary>
		private static void ReadSyncEvents(World w, Session s, string events)
		{
			if (s.Level == null || string.IsNullOrEmpty(events)) return;
			foreach (string e in events.Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] f = e.Split('&');
				if (f.Length < 3 || !int.TryParse(f[1], out int type)) continue;
				object[] data = f.Skip(3).Select(Decode).ToArray();
				switch (type)
				{
					case PhysicBasicEvent when f[0] == s.Name && data.Length > 2: Moved(w, s, Convert.ToSingle(data[1]), Convert.ToSingle(data[2])); break;
					case TriggerEvent when data.Length > 2: Triggered(w, s, f[0], data[1] as string ?? "", Convert.ToInt32(data[2]) == 1); break;
					case RequestRespawnEvent: Respawn(w, s); break;
				}
			}
		}

		// ---- triggers: collectibles, chests, switches, zones, checkpoints ----
		private static void Triggered(World w, Session s, string id, string by, bool activate)
		{
			JsonObject o = LevelItems(w, s.Level).FirstOrDefault(i => (string)i["id"] == id);
			if (o == null) return;
			LevelObjectsState st = LevelStateOf(w, s.Level);
			string kind = (string)o["kind"];
			switch (kind)
			{
				case "collectible":
					if (!st.Collected.Add(id)) return;
					s.Character["cash"] = ((int?)s.Character["cash"] ?? 0) + ((int?)o["cash"] ?? 1);
					Console.WriteLine("GameServer: " + s.Name + " collects " + id + ", bananas " + (int)s.Character["cash"]);
					PushEvent(Room(w, s), id, TriggerEvent, true, s.Name, true);
					SendCash(w, s);
					break;
				case "chest":
					if (o["loyalty"] != null) { if (activate) OpenLoyaltyChest(w, s, o); return; }
					if (!activate || !st.Opened.Add(id)) return;
					int item = (int?)o["item"] ?? 0;
					Console.WriteLine("GameServer: " + s.Name + " opens chest " + id + ", item " + item);
					PushEvent(Room(w, s), id, TriggerEvent, true, s.Name, true);
					if (w.FindItem(item) != null) SendInventory(s, new[] { ChangeItem(s.Character, item, 1) });
					break;
				case "checkpoint":
					if (!activate) return;
					PlayerOf(s).Checkpoint = new[] { F(o, "spawnX", F(o, "x")), F(o, "spawnY", F(o, "y")) };
					Console.WriteLine("GameServer: " + s.Name + " reaches checkpoint " + id);
					PushEvent(new[] { s }, id, TriggerEvent, true, s.Name, true);   // the player's own respawn point
					break;
				case "switch":
				case "zone":
					if (!st.Pressing.TryGetValue(id, out HashSet<string> on)) st.Pressing[id] = on = new HashSet<string>();
					if (activate) on.Add(s.Name); else on.Remove(s.Name);
					bool now = on.Count >= ((int?)o["need"] ?? 1);
					if (now == st.Active.Contains(id)) return;
					if (now) st.Active.Add(id); else st.Active.Remove(id);
					Console.WriteLine("GameServer: " + kind + " " + id + (now ? " on" : " off") + " (" + on.Count + " on it)");
					PushEvent(Room(w, s), id, TriggerEvent, now, s.Name, now);
					break;
			}
		}

		// ---- hazards, kill zone, respawn ----
		private static bool Inside(JsonObject o, float x, float y)
		{
			return Math.Abs(x - F(o, "x")) <= F(o, "w", 1f) / 2 && Math.Abs(y - F(o, "y")) <= F(o, "h", 1f) / 2;
		}

		/// <summary>The avatar's position (sent as its velocity changes, so it went straight from the last one): entering a hazard on
		/// the way costs its share of the maximum health; a death plane sends the avatar back to its checkpoint.</summary>
		private static void Moved(World w, Session s, float x, float y)
		{
			PlayerState p = PlayerOf(s);
			float x0 = p.Known ? p.X : x, y0 = p.Known ? p.Y : y;
			int steps = 1 + (int)(Math.Sqrt((x - x0) * (x - x0) + (y - y0) * (y - y0)) / 0.25);
			p.X = x;
			p.Y = y;
			p.Known = true;
			for (int k = 0; k <= steps; k++) SpawnNear(w, s, x0 + (x - x0) * k / steps, y0 + (y - y0) * k / steps);
			foreach (JsonObject o in LevelItems(w, s.Level).Where(i => (string)i["kind"] == "hazard" || (string)i["kind"] == "killzone").ToArray())
			{
				string id = (string)o["id"];
				bool met = Enumerable.Range(0, steps + 1).Any(k => Inside(o, x0 + (x - x0) * k / steps, y0 + (y - y0) * k / steps)), entered = met && !p.InHazards.Contains(id);
				if (Inside(o, x, y)) p.InHazards.Add(id); else p.InHazards.Remove(id);
				if (!entered || s.Invincible) continue;
				int max = (int?)s.Character["maxHp"] ?? 100;
				Hurt(w, s, (int)Math.Ceiling(max * F(o, "ratio", 0.1f)), "Hazard");
				if ((string)o["kind"] == "killzone" && ((int?)s.Character["hp"] ?? 0) > 0) Teleport(s);
			}
		}

		/// <summary>The character loses health (not below 0): Health to the room, its avatar is dead at 0.</summary>
		private static void Hurt(World w, Session s, int damage, string origin)
		{
			int hp = Math.Max(0, ((int?)s.Character["hp"] ?? 0) - damage), max = (int?)s.Character["maxHp"] ?? 100;
			s.Character["hp"] = hp;
			Console.WriteLine("GameServer: " + s.Name + " hurt by " + origin + " for " + damage + ", health " + hp + "/" + max);
			PushEvent(Room(w, s), s.Name, HealthEvent, hp, max, origin);
		}

		/// <summary>The avatar goes to its checkpoint, or the level's spawn point.</summary>
		private static void Teleport(Session s)
		{
			float[] at = PlayerOf(s).Checkpoint ?? new[] { (float?)s.Character["x"] ?? 0f, (float?)s.Character["y"] ?? 0f };
			PlayerState p = PlayerOf(s);
			p.Known = false;   // the hazards it was in stay entered until a position outside them comes
			Console.WriteLine("GameServer: " + s.Name + " back at " + at[0].ToString(CultureInfo.InvariantCulture) + "," + at[1].ToString(CultureInfo.InvariantCulture));
			PushEvent(new[] { s }, s.Name, PhysicTeleportEvent, at[0], at[1], false);
		}

		/// <summary>A dead character asks to respawn: full health, at its checkpoint.</summary>
		private static void Respawn(World w, Session s)
		{
			if (((int?)s.Character["hp"] ?? 0) > 0) return;
			int max = (int?)s.Character["maxHp"] ?? 100;
			s.Character["hp"] = max;
			PushEvent(Room(w, s), s.Name, HealthEvent, max, max, "Respawn");
			Teleport(s);
		}
	}
}
