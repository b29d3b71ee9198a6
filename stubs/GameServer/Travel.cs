// Stand-in for the game's server: travel between levels (the level graph's portals, the rooms of
// a level that a player may pick) and the player's house (its nodes as the client sets them, the
// saved and the published copy). The levels, their portals (portal goId -> level id), their
// number of rooms, which one is a house and what a level asks of who comes through a portal
// (members only, items, quests) come from data.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private static void AddTravel()
		{
			Add("level.instances", LevelInstances);
			Add("level.selectInstance", LevelSelectInstance);
			Add("description.portal", DescriptionPortal);
			Add("housing.setNode", (w, s, p) => { Obj(s.Character, "houseDraft")[Str(p, "path") ?? ""] = new JsonObject { ["path"] = Str(p, "path"), ["itemId"] = Int(p, "itemId"), ["extra"] = Str(p, "extra") ?? "" }; s.SendXt("housing.setNode", new JsonObject { ["error"] = "" }); });
			Add("housing.delNode", (w, s, p) => { Obj(s.Character, "houseDraft").Remove(Str(p, "path") ?? ""); s.SendXt("housing.delNode", new JsonObject { ["error"] = "" }); });
			Add("housing.save", (w, s, p) => { s.Character["house"] = Obj(s.Character, "houseDraft").DeepClone(); s.SendXt("housing.save", new JsonObject { ["error"] = "" }); });
			Add("housing.publish", (w, s, p) => { s.Character["housePublished"] = Obj(s.Character, "house").DeepClone(); s.SendXt("housing.publish", new JsonObject { ["error"] = "" }); });
		}

		private static JsonObject LevelData(World w, string level)
		{
			return Arr(w.Data, "levels").Select(l => l.AsObject()).FirstOrDefault(l => string.Equals((string)l["name"], level, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The rooms of a level: the level's name when it has one room, else "level.1", "level.2"...</summary>
		private static List<string> Rooms(World w, string level)
		{
			int count = (int?)LevelData(w, level)?["rooms"] ?? 1;
			return count <= 1 ? new List<string> { level } : Enumerable.Range(1, count).Select(i => level + "." + i).ToList();
		}

		/// <summary>The room a session enters: the one it picked, else the first room with the fewest players.</summary>
		private static string EnterRoom(World w, Session s, string level)
		{
			List<string> rooms = Rooms(w, level);
			string picked = s.PendingRoom;
			s.PendingRoom = null;
			return picked != null && rooms.Contains(picked) ? picked : rooms.OrderBy(r => w.InRoom(level).Count(o => o != s && o.Room == r)).First();
		}

		/// <summary>The rooms of the session's level, each with its players, friends and group members.</summary>
		private static void LevelInstances(World w, Session s, JsonObject p)
		{
			JsonArray list = new JsonArray();
			foreach (string room in Rooms(w, s.Level))
			{
				List<Session> inRoom = w.InRoom(s.Level).Where(o => o.Room == room).ToList();
				list.Add(new JsonObject
				{
					["level"] = s.Level, ["hostId"] = 1, ["room"] = room, ["population"] = inRoom.Count,
					["friends"] = inRoom.Count(o => Has(Arr(s.Character, "friends"), o.Name)), ["group"] = GroupSessions(w, s).Count(o => o != s && inRoom.Contains(o))
				});
			}
			s.SendXt("level.instances", new JsonObject { ["instances"] = list });
		}

		/// <summary>{level, room}: the level is started again and entered in the picked room.</summary>
		private static void LevelSelectInstance(World w, Session s, JsonObject p)
		{
			string level = Str(p, "level") ?? s.Level;
			if (LevelData(w, level) == null || !Rooms(w, level).Contains(Str(p, "room") ?? "")) { s.SendXt("level.travelError", new JsonObject { ["code"] = 1 }); return; }
			s.PendingRoom = Str(p, "room");
			StartLevel(w, s, level);
		}

		/// <summary>The level that a portal of a level leads to (the level graph of data.json), or null.</summary>
		private static string PortalDestination(World w, string level, string goId)
		{
			JsonNode to = LevelData(w, level)?["portals"]?[goId ?? ""];
			return to != null ? LevelName(w, (int)to) : null;
		}

		/// <summary>The level's objects with its portals, whose PortalController asks where it leads.</summary>
		private static JsonArray WithPortals(World w, string level, JsonArray objects)
		{
			foreach (KeyValuePair<string, JsonNode> portal in (LevelData(w, level ?? "")?["portals"] as JsonObject) ?? new JsonObject())
				objects.Add(new JsonObject { ["id"] = portal.Key, ["components"] = new JsonObject { ["PortalController"] = new JsonArray() } });
			return objects;
		}

		/// <summary>{goId, levelId}: where the portal of that level leads and what the level it leads to asks of the character (data "levels":
		/// member, premium, conditions [{items, quests, questNames, itemOp, questOp (0 all, 1 any)}]); a portal whose asks are not met is locked.</summary>
		private static void DescriptionPortal(World w, Session s, JsonObject p)
		{
			string destination = PortalDestination(w, LevelName(w, Int(p, "levelId")) ?? "", Str(p, "goId"));
			JsonObject to = LevelData(w, destination ?? "") ?? new JsonObject();
			JsonArray conditions = to["conditions"] as JsonArray ?? new JsonArray();
			bool memberOnly = (bool?)to["member"] ?? false, hasItem = conditions.All(c => Met(c, "items", "itemOp", i => Count(s.Character, i) > 0)),
				questDone = conditions.All(c => Met(c, "quests", "questOp", q => Ints(s.Character, "completedQuests").Contains(q))),
				locked = destination == null || !hasItem || !questDone || MembersOnly(w, s, to);
			Console.WriteLine("GameServer: " + s.Name + " asks portal " + Str(p, "goId") + " of level " + Int(p, "levelId") + ": to " + (destination ?? "nowhere") + ", members only " + memberOnly
				+ ", has item " + hasItem + ", quest done " + questDone + ", locked " + locked);
			s.SendXt("description.portal", new JsonObject
			{
				["goId"] = Str(p, "goId"), ["levelId"] = Int(p, "levelId"), ["destination"] = destination ?? "", ["locked"] = locked, ["memberOnly"] = memberOnly, ["premium"] = (bool?)to["premium"] ?? false,
				["idols"] = 0, ["hasItem"] = hasItem, ["questDone"] = questDone, ["conditions"] = conditions.DeepClone()
			});
		}

		/// <summary>A members-only level (data "levels": member) to an account without membership or guest pass (billing).</summary>
		private static bool MembersOnly(World w, Session s, JsonObject level)
		{
			World.PaidState paid = w.Paid(s.Account);
			return ((bool?)level?["member"] ?? false) && !paid.Member && !paid.GuestPass;
		}

		// A condition's items (or quests) are met when the character has all of them, or any of them with the op 1; none asked is met.
		private static bool Met(JsonNode condition, string key, string op, Func<int, bool> has)
		{
			List<int> ids = Ints(condition.AsObject(), key);
			return ids.Count == 0 || (Int(condition.AsObject(), op) == 1 ? ids.Any(has) : ids.All(has));
		}

		/// <summary>A player's trigger events ("target&amp;type&amp;time&amp;data...", separated by '!'): one on a portal of its level takes it to the portal's level.</summary>
		private static void PortalTrigger(World w, Session s, string events)
		{
			foreach (string e in (events ?? "").Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] f = e.Split('&');
				string to = f.Length > 1 && f[1] == TriggerEvent.ToString() && s.Level != null ? PortalDestination(w, s.Level, f[0]) : null;
				if (to != null) { StartLevel(w, s, to); return; }
			}
		}

		/// <summary>Entering one's house: its saved nodes (housing.init); edits start again from them.</summary>
		private static void HousingInit(World w, Session s)
		{
			if (!((bool?)LevelData(w, s.Level)?["house"] ?? false)) return;
			JsonObject saved = Obj(s.Character, "house");
			s.Character["houseDraft"] = saved.DeepClone();
			s.SendXt("housing.init", new JsonObject { ["nodes"] = Array(saved.Select(n => n.Value.DeepClone())) });
		}
	}
}
