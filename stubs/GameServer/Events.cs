// Stand-in for the game's server: the events of the world (the seed data's "event": the main event,
// its secondary events and timed event), told to each player as a level loads (description.eventInfo), and
// the zone operators' notice of the level (the seed data's "zoneNotices" by level: zone.notification), told
// to each player once it is in the level, with the state of the level's social events; the message
// center's level-ups.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private static void SendEventInfo(World w, Session s)
		{
			if (w.Data["event"] is JsonObject e) s.SendXt("description.eventInfo", (JsonObject)e.DeepClone());
		}

		private const int GlobalInteractionEvent = 60;   // SyncEvent.EventType

		/// <summary>A player is in the level: its zone notice, and the state of each of the level's social events (data "levelItems" kind
		/// "socialEvent": state Inactive, Active or Done, and done, the part of the interactions done) as their state machines play them.</summary>
		private static void SendLevelNotices(World w, Session s)
		{
			if (w.Data["zoneNotices"]?[s.Level ?? ""] is JsonObject n) s.SendXt("zone.notification", (JsonObject)n.DeepClone());
			foreach (JsonObject e in LevelItems(w, s.Level).Where(i => (string)i["kind"] == "socialEvent"))
			{
				string state = "AIStateGlobalInteraction" + ((string)e["state"] ?? "Inactive");
				PushEvent(new[] { s }, (string)e["id"], GlobalInteractionEvent, (float?)e["done"] ?? 0f);
				PushEvent(new[] { s }, (string)e["id"], AIStateEvent, "AIStateGlobalInteractionInactive~0|" + state + "~0");
			}
		}

		/// <summary>The message center keeps each level reached for the character (polled as the client enters a level) until deleted.</summary>
		private static void KeepLevelUpMessage(JsonObject c)
		{
			JsonArray messages = Arr(c, "messages");
			long mid = messages.Select(m => (long)m["mid"]).DefaultIfEmpty(0).Max() + 1;
			messages.Add(new JsonObject { ["mid"] = mid, ["expiry"] = 0, ["type"] = "levelUp",
				["lu"] = new JsonObject { ["level"] = (int)c["level"], ["maxHp"] = (int)c["maxHp"], ["itemId"] = -1, ["zenveLin"] = 0 } });
		}
	}
}
