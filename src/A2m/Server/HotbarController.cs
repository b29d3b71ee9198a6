/*
 * Maps hotbar button indexes to items, built from the hotbar list in a character answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// The character's hotbar: the item on each button, by button index.
	public class HotbarController
	{
		public Dictionary<int, Item> HotbarButtons = new Dictionary<int, Item>();

		public HotbarController()
		{
		}

		// [{slot:i, item:Item}]
		internal HotbarController(IDictionary d, string key, ItemHandler items)
		{
			// Slots without an item object are skipped, so an empty button has no key and getItem
			// returns null for it. A repeated slot index keeps the last item.
			foreach (IDictionary slot in Fields.Objs(d, key))
			{
				IDictionary item = Fields.Obj(slot, "item");
				if (item != null)
				{
					HotbarButtons[Fields.Int(slot, "slot")] = new Item(item, items);
				}
			}
		}

		public Item getItem(int index)
		{
			Item item;
			return HotbarButtons.TryGetValue(index, out item) ? item : null;
		}
	}
}
