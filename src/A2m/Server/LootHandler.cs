/*
 * Turns group loot traffic into events and sends the local player's roll or pass for a pending
 * loot. Incoming roll and pass notices are forwarded with the user and loot id read from the data.
 * The final answer is gathered into a loot-id-to-winner map before one event fires. Sending and
 * receiving share the LootRoll and LootPass commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Group loot: each member rolls for or passes on a pending loot; the server names the winners.
	public class LootHandler : Handler
	{
		public delegate void OnRollResultDelegate(Dictionary<int, int> result);
		public delegate void OnPlayerWantToRollDelegate(int userId, int itemId);
		public delegate void OnPlayerPassRollDelegate(int userId, int pendingLootId);

		public event OnRollResultDelegate OnRollResult;
		public event OnPlayerWantToRollDelegate OnPlayerWantToRoll;
		public event OnPlayerPassRollDelegate OnPlayerPassRoll;

		public LootHandler(GameClient client, ItemHandler items) : base(client)
		{
			// The second argument is the loot id from the data, whatever the delegate's parameter
			// is called.
			On(Commands.LootRoll, data => { if (OnPlayerWantToRoll != null) OnPlayerWantToRoll(Fields.Int(data, "user"), Fields.Int(data, "lootId")); });
			On(Commands.LootPass, data => { if (OnPlayerPassRoll != null) OnPlayerPassRoll(Fields.Int(data, "user"), Fields.Int(data, "lootId")); });
			On(Commands.LootRollResult, OnRollResultAnswer);
		}

		public void SendWantToRollFor(int pendingLootId)
		{
			Send(Commands.LootRoll, "lootId", pendingLootId);
		}

		public void SendPassFor(int pendingLootId)
		{
			Send(Commands.LootPass, "lootId", pendingLootId);
		}

		private void OnRollResultAnswer(Hashtable data)
		{
			Dictionary<int, int> winners = new Dictionary<int, int>();
			foreach (IDictionary result in Fields.Objs(data, "results"))
			{
				// Keyed by loot id, so a loot listed twice keeps the last winner read.
				winners[Fields.Int(result, "lootId")] = Fields.Int(result, "winner");
			}
			if (OnRollResult != null)
			{
				OnRollResult(winners);
			}
		}
	}
}
