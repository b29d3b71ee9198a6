using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// What a character wears: one item a slot, the slot being the item's sub category.
	public class Equipment
	{
		public Dictionary<ItemSubCategory, ItemDescription> EquipedItems = new Dictionary<ItemSubCategory, ItemDescription>();

		public Equipment()
		{
		}

		// [i] item ids, as Commands.InventoryEquip and Commands.InventoryEquipped carry them
		internal Equipment(IList itemIds, ItemHandler items)
		{
			foreach (object id in itemIds)
			{
				ItemDescription item = items.GetItemFromId(Convert.ToInt32(id));
				if (item != null)
				{
					EquipedItems[item.SubCategoryId] = item;
				}
			}
		}

		public ItemDescription getSlot(ItemSubCategory slot)
		{
			ItemDescription item;
			return EquipedItems.TryGetValue(slot, out item) ? item : null;
		}

		// bound: whether the worn copy is bound; the server binds bind-on-equip items itself when
		// the equipment is sent (InventoryHandler.SendEquipedItem).
		public void equipSlot(ItemSubCategory slot, ItemDescription item, bool bound)
		{
			if (item == null)
			{
				unequipSlot(slot);
				return;
			}
			EquipedItems[slot] = item;
		}

		public void unequipSlot(ItemSubCategory slot)
		{
			EquipedItems.Remove(slot);
		}

		public void clear()
		{
			EquipedItems.Clear();
		}

		internal ArrayList ItemIds()
		{
			ArrayList ids = new ArrayList();
			foreach (ItemDescription item in EquipedItems.Values)
			{
				ids.Add(item.ItemId);
			}
			return ids;
		}
	}
}
