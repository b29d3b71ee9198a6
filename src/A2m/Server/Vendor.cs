using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A shop: its items by item id (those on sale apart), and a back store that opens once the
	// player has collected enough idols.
	// Data (NpcHandler's vendor answer): {goId:s, vendorId:i, name:s, items:[i], backstore:[i],
	// idolsNeeded:i, idolsCollected:i, greeting:Conversation, leaving:Conversation}
	public class Vendor
	{
		public string GoId = string.Empty;
		public int VendorId;
		public string Name = string.Empty;
		public Dictionary<int, ItemDescription> ItemList = new Dictionary<int, ItemDescription>();
		public Dictionary<int, ItemDescription> DiscountItemList = new Dictionary<int, ItemDescription>();
		public Dictionary<int, ItemDescription> BackStoreItemList = new Dictionary<int, ItemDescription>();
		public int NbIdolToAccessBackstore;
		public int CollectedIdol;
		public Conversation GreetingConversation;
		public Conversation LeavingConversation;

		public Vendor(string name, List<ItemDescription> items) : this(name, 0, items)
		{
		}

		public Vendor(string name, int vendorId, List<ItemDescription> items)
		{
			Name = name ?? string.Empty;
			VendorId = vendorId;
			foreach (ItemDescription item in items)
			{
				Add(item);
			}
		}

		internal Vendor(IDictionary d, ItemHandler items)
		{
			GoId = Fields.Str(d, "goId");
			VendorId = Fields.Int(d, "vendorId");
			Name = Fields.Str(d, "name");
			NbIdolToAccessBackstore = Fields.Int(d, "idolsNeeded");
			CollectedIdol = Fields.Int(d, "idolsCollected");
			GreetingConversation = Conversation.Read(Fields.Obj(d, "greeting"));
			LeavingConversation = Conversation.Read(Fields.Obj(d, "leaving"));
			foreach (int itemId in Fields.Ints(d, "items"))
			{
				Add(items.GetItemFromId(itemId));
			}
			foreach (int itemId in Fields.Ints(d, "backstore"))
			{
				ItemDescription item = items.GetItemFromId(itemId);
				if (item != null)
				{
					BackStoreItemList[item.ItemId] = item;
				}
			}
		}

		public void RemoveItemFromLists(int itemId)
		{
			ItemList.Remove(itemId);
			DiscountItemList.Remove(itemId);
			BackStoreItemList.Remove(itemId);
		}

		// Items on sale now go to DiscountItemList, the others to ItemList.
		private void Add(ItemDescription item)
		{
			if (item != null)
			{
				(item.isDiscounted() ? DiscountItemList : ItemList)[item.ItemId] = item;
			}
		}
	}
}
