/*
 * Sends inventory actions to the server and turns its answers into events. Those events carry Item
 * and Equipment objects resolved through the shared ItemHandler catalog. Update answers are split
 * into added and removed lists. Equipment answers name the user they belong to, so they can
 * concern players other than this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The player's inventory: use, throw away, gift and wear items; the server answers with
	// inventory updates (each Item carrying its new count, 0 = gone).
	public class InventoryHandler : Handler
	{
		public delegate void OnInventoryUpdateDelegate(List<Item> itemsAdded, List<Item> itemsRemoved, bool fromEquipedUpdate);
		public delegate void OnInventoryFullDelegate(SyncedPlayer player);
		public delegate void OnEquipedItemsDelegate(int userId, Equipment equipment);
		public delegate void OnWheelOfLootDisplayDelegate(List<Item> itemsLooted, List<ItemDescription> lootableItems, string gameObjectID, bool isDebug);

		// A field, not an event: game code also feeds it items won outside the server's updates.
		public OnInventoryUpdateDelegate OnInventoryUpdate;
		public event OnInventoryFullDelegate OnInventoryFull;
		public event OnEquipedItemsDelegate OnEquipedItems;
		public event OnWheelOfLootDisplayDelegate OnWheelOfLootDisplay;

		private readonly ItemHandler _items;

		public InventoryHandler(GameClient client, ItemHandler items) : base(client)
		{
			_items = items;
			On(Commands.InventoryUpdate, OnUpdateAnswer);
			// The event carries the synced player, which is null if none has been synced.
			On(Commands.InventoryFull, data => { if (OnInventoryFull != null) OnInventoryFull(_client.ClientState.Player); });
			On(Commands.InventoryEquipped, OnEquippedAnswer);
			On(Commands.InventoryWheelOfLoot, OnWheelOfLootAnswer);
		}

		public void UseItem(ItemDescription item)
		{
			// Only the item's id goes to the server; its count and other fields stay local.
			Send(Commands.InventoryUse, "itemId", item.ItemId);
		}

		public void RemoveItem(int itemId, int count)
		{
			Send(Commands.InventoryRemove, "itemId", itemId, "count", count);
		}

		public void GiftItem(string recipient, string message, int itemId, int cardType, int wrappingType)
		{
			Send(Commands.InventoryGift, "to", recipient, "message", message, "itemId", itemId, "card", cardType, "wrapping", wrappingType);
		}

		public void SendEquipedItem(Equipment equipment)
		{
			// Equipment is sent as its list of item ids.
			Send(Commands.InventoryEquip, "items", equipment.ItemIds());
		}

		private void OnUpdateAnswer(Hashtable data)
		{
			if (OnInventoryUpdate != null)
			{
				// Both lists are rebuilt against the catalog, and the "equip" flag is passed on as
				// fromEquipedUpdate.
				OnInventoryUpdate(Item.ReadList(data, "items", _items), Item.ReadList(data, "removed", _items), Fields.Bool(data, "equip"));
			}
		}

		private void OnEquippedAnswer(Hashtable data)
		{
			if (OnEquipedItems != null)
			{
				// "user" identifies whose equipment the list belongs to.
				OnEquipedItems(Fields.Int(data, "user"), new Equipment(Fields.List(data, "items"), _items));
			}
		}

		private void OnWheelOfLootAnswer(Hashtable data)
		{
			List<ItemDescription> lootable = new List<ItemDescription>();
			// Ids missing from the catalog are dropped, so the lootable list can be shorter than
			// the server's. The looted items are read separately from "items".
			foreach (int itemId in Fields.Ints(data, "lootable"))
			{
				ItemDescription item = _items.GetItemFromId(itemId);
				if (item != null)
				{
					lootable.Add(item);
				}
			}
			if (OnWheelOfLootDisplay != null)
			{
				OnWheelOfLootDisplay(Item.ReadList(data, "items", _items), lootable, Fields.Str(data, "goId"), Fields.Bool(data, "debug"));
			}
		}
	}
}
