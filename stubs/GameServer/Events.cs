// Stand-in for the game's server: the events of the world (the seed data's "event": the main event,
// its secondary events and timed event), told to each player as a level loads (description.eventInfo), and
// the zone operators' notice of the level (the seed data's "zoneNotices" by level: zone.notification), told
// to each player once it is in the level.
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private static void SendEventInfo(World w, Session s)
		{
			if (w.Data["event"] is JsonObject e) s.SendXt("description.eventInfo", (JsonObject)e.DeepClone());
		}

		private static void SendZoneNotice(World w, Session s)
		{
			if (w.Data["zoneNotices"]?[s.Level ?? ""] is JsonObject n) s.SendXt("zone.notification", (JsonObject)n.DeepClone());
		}
	}
}
