// Stand-in for the game's server: the loyalty chests (a level item of kind "chest" with "loyalty": the loot of
// each day of its calendar, by loot id of the seed data's "loots"). Each character opens it once a day: the
// day's item is drawn from the day's loot and told to the opener as a wheel of loot (inventory.wheelOfLoot),
// after the chest's calendar (a Dailies sync event: the loot of every day, the items looted so far, when the
// chest opens again and when the calendar ends). A day missed, or the last day looted, starts it over.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int DailiesEvent = 43;   // SyncEvent.EventType
		private const int CalendarMode = 2;    // BaseChestController.DailyMode

		/// <summary>The character's record of a loyalty chest: the items looted, in order, and the day (yyyy-MM-dd, UTC) of the last.</summary>
		private static JsonObject LoyaltyRecord(JsonObject c, string chest)
		{
			JsonObject all = c["loyalty"] as JsonObject ?? (JsonObject)(c["loyalty"] = new JsonObject());
			return all[chest] as JsonObject ?? (JsonObject)(all[chest] = new JsonObject { ["looted"] = new JsonArray(), ["last"] = "" });
		}

		private static bool LoyaltyOpenedToday(Session s, string chest)
		{
			return (string)LoyaltyRecord(s.Character, chest)["last"] == DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		private static void OpenLoyaltyChest(World w, Session s, JsonObject o)
		{
			string id = (string)o["id"];
			if (LoyaltyOpenedToday(s, id)) return;
			JsonObject rec = LoyaltyRecord(s.Character, id);
			JsonArray looted = Arr(rec, "looted");
			int[] days = o["loyalty"].AsArray().Select(d => (int)d).ToArray();
			DateTime today = DateTime.UtcNow.Date;
			if (looted.Count >= days.Length || (string)rec["last"] != today.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) looted.Clear();
			int[] lootable = (w.Data["loots"]?[days[looted.Count].ToString(CultureInfo.InvariantCulture)] as JsonArray)?.Select(i => (int)i).ToArray() ?? new int[0];
			if (lootable.Length == 0) return;
			int item = lootable[_random.Next(lootable.Length)];
			looted.Add(item);
			rec["last"] = today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			ChangeItem(s.Character, item, 1);   // the wheel hands it to the client's inventory as it stops
			Console.WriteLine("GameServer: " + s.Name + " opens loyalty chest " + id + ", day " + looted.Count + ", item " + item);
			long tomorrow = new DateTimeOffset(today.AddDays(1)).ToUnixTimeSeconds();
			PushEvent(new[] { s }, id, TriggerEvent, true, s.Name, true);
			PushEvent(new[] { s }, id, DailiesEvent, CalendarMode, 0, tomorrow + ":86400", string.Join(",", days), string.Join(",", looted.Select(i => (int)i)),
				(tomorrow + 86400) * 1000);
			s.SendXt("inventory.wheelOfLoot", new JsonObject { ["items"] = new JsonArray(new JsonObject { ["id"] = item, ["count"] = 1, ["binding"] = 0, ["expiry"] = 0 }),
				["lootable"] = Array(lootable), ["goId"] = id });
		}
	}
}
