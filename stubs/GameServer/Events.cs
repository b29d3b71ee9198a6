// Stand-in for the game's server: the events of the world (the seed data's "event": the main event,
// its secondary events and timed event), told to each player as a level loads (description.eventInfo).
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private static void SendEventInfo(World w, Session s)
		{
			if (w.Data["event"] is JsonObject e) s.SendXt("description.eventInfo", (JsonObject)e.DeepClone());
		}
	}
}
