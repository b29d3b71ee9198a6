// Stand-in for the game's server: the enemies' AI. Each enemy of a level (data "levelEnemies": id, x, y,
// range) walks to x + range and back, resting between walks; every step goes to the players in the
// level as an AIState sync event (sync.state from user 0), which the client's AIStateMachine plays.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int AIStateEvent = 56;   // SyncEvent.EventType.AIState
		private static Timer _enemyTimer;
		private static int _enemyStep;

		private static void StartEnemies(World w)
		{
			if (_enemyTimer == null) _enemyTimer = new Timer(_ => { lock (w.Lock) StepEnemies(w); }, null, 2000, 2000);
		}

		private static void StepEnemies(World w)
		{
			int step = _enemyStep++;
			foreach (Session s in w.Sessions.Where(o => o.Character != null && o.Level != null && o.ClockStart != 0).ToArray())
			{
				if (!(w.Data["levelEnemies"]?[s.Level] is JsonArray enemies)) continue;
				string time = ((DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - s.ClockStart) / 1000.0).ToString("F3", CultureInfo.InvariantCulture);
				string events = "";
				foreach (JsonObject e in enemies.OfType<JsonObject>())
				{
					float x = (float)e["x"], y = (float)e["y"], to = x + (float)e["range"];
					string states = step % 2 == 1 ? "AIStateMove~0|AIStateIdle~0"
						: string.Format(CultureInfo.InvariantCulture, "AIStateIdle~0|AIStateMove~{0}~{1}~0~{2}~{1}~0", step % 4 == 0 ? to : x, y, step % 4 == 0 ? x : to);
					events += (string)e["id"] + "&" + AIStateEvent + "&" + time + "&s" + states + "!";
				}
				s.SendXt("sync.state", new JsonObject { ["user"] = 0, ["name"] = "", ["events"] = events });
			}
		}
	}
}
