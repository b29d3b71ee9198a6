// Stand-in for the game's server: combat. The attacks that the players' sync events carry are
// computed here (position, weapon, target) into the enemies' health (AiHealth), their death (AIDie)
// and loot; the enemies' own hits hurt the players.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private static void CombatEvent(World w, Session s, string target, int type, object[] data)
		{
		}
	}
}
