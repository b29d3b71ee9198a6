using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// The item placed on a node of the player's house, with the node's extra data.
	public class HousingItem
	{
		public int ItemId;
		public string ExtraData;

		public HousingItem(int itemId, string extraData)
		{
			ItemId = itemId;
			ExtraData = extraData ?? string.Empty;
		}
	}
}
