using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace A2m.Server
{
	// An item as the server counts it: catalog id, number owned, how many of them are bound and,
	// for delayed items, when the delay ends. ItemDescription is the catalog entry (may be null
	// for an unknown id).
	public class Item
	{
		// Items paid in this currency are tokens of a game, never sold back or traded.
		public const CurrencyType Type_GAMETOKENS = CurrencyType.NONPURCHASABLE_COINS;
		private const char DataDelimiter = '{';

		public int ItemId;
		public int Count;
		public int BindingCount;
		public DateTime DelayUseExpiry = DateTime.MinValue;
		public ItemDescription ItemDescription;

		public Item(int itemId, int count, int bindingCount, ItemDescription itemDescription)
		{
			ItemId = itemId;
			Count = count;
			BindingCount = bindingCount;
			ItemDescription = itemDescription;
		}

		// "id{count{bindingCount" as a reward list carries it; missing parts are 1 and 0.
		public Item(string data)
		{
			string[] parts = (data ?? string.Empty).Split(DataDelimiter);
			ItemId = ParsePart(parts, 0, 0);
			Count = ParsePart(parts, 1, 1);
			BindingCount = ParsePart(parts, 2, 0);
		}

		// {id:i, count:i, binding:i, expiry:l (unix seconds, 0 = no delay timer running)}
		internal Item(IDictionary d, ItemHandler items)
		{
			ItemId = Fields.Int(d, "id");
			Count = Fields.Int(d, "count", 1);
			BindingCount = Fields.Int(d, "binding");
			long expiry = Fields.Long(d, "expiry");
			if (expiry > 0)
			{
				DelayUseExpiry = new DateTime(1970, 1, 1).AddSeconds(expiry);
			}
			ItemDescription = items != null ? items.GetItemFromId(ItemId) : null;
		}

		internal static List<Item> ReadList(IDictionary d, string key, ItemHandler items)
		{
			List<Item> list = new List<Item>();
			foreach (IDictionary entry in Fields.Objs(d, key))
			{
				list.Add(new Item(entry, items));
			}
			return list;
		}

		private static int ParsePart(string[] parts, int index, int def)
		{
			int value;
			return index < parts.Length && int.TryParse(parts[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
		}
	}
}
