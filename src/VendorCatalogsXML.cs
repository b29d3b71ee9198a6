/*
 * Parses one XML document into vendor catalogues, super-pack contents, lootable item lists and
 * dated cash shops, and serves copies of them by id. Awake names the root and registers the
 * instance on GameFlow. ReadDescriptionXml clears all five tables and refills them from the root's
 * direct children, sorted by tag name. The cash-shop getters pick the shop in force at
 * GameGlobals.Now on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

// The vendor catalogues, the contents of super packs and lootable items, and the cash shops:
// <vendor_catalogs>
//   <vendorCatalog id="10" vendorId="3"><item id="100"/>...</vendorCatalog>
//   <superPack itemId="500"><item id="100" quantity="2"/>...</superPack>
//   <lootable lootId="7"><item id="101"/>...</lootable>
//   <cashShop start="2012-01-01" end="2030-01-01" newItemsPrefab="..."><vendorCatalog id="10"/><newItem id="100"/></cashShop>
// </vendor_catalogs>
// The cash shop in force is the first whose dates hold the game's current time.
public class VendorCatalogsXML : BundledXML
{
	public class CashShop
	{
		/// <summary>
		/// Without a start or end attribute a shop has no bound on that side, so one with neither
		/// is always in force.
		/// </summary>
		public DateTime Start = DateTime.MinValue;
		public DateTime End = DateTime.MaxValue;
		public string NewItemsPrefabName = string.Empty;
		public List<int> VendorCatalogIds = new List<int>();
		public List<int> NewItemIds = new List<int>();
	}

	/// <summary>
	/// Catalogue id to its item ids; _vendorIds holds the vendor of the same catalogue id.
	/// </summary>
	private Dictionary<int, List<int>> _vendorItems = new Dictionary<int, List<int>>();
	private Dictionary<int, int> _vendorIds = new Dictionary<int, int>();
	/// <summary>
	/// Super-pack item id to a map of contained item id to quantity.
	/// </summary>
	private Dictionary<int, Dictionary<int, int>> _superPacks = new Dictionary<int, Dictionary<int, int>>();
	private Dictionary<int, List<int>> _lootables = new Dictionary<int, List<int>>();
	private List<CashShop> _cashShops = new List<CashShop>();

	protected override void Awake()
	{
		_rootXmlName = "vendor_catalogs";
		_hasLocalizationDict = false;
		GameFlow.VendorCatalogsXML = this;
		base.Awake();
	}

	private void OnApplicationQuit()
	{
		GameFlow.VendorCatalogsXML = null;
	}

	public override void ReadDescriptionXml(string filestr)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(filestr);
		_vendorItems.Clear();
		_vendorIds.Clear();
		_superPacks.Clear();
		_lootables.Clear();
		_cashShops.Clear();
		// Only the root's direct children are read; comments and text nodes are skipped, and
		// elements with other tag names are ignored.
		foreach (XmlNode node in doc.DocumentElement.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			switch (element.Name)
			{
				case "vendorCatalog":
					int catalogId = ParseInt(element.GetAttribute("id"));
					// A repeated catalogue id replaces the earlier one's vendor and items.
					_vendorIds[catalogId] = ParseInt(element.GetAttribute("vendorId"));
					_vendorItems[catalogId] = ItemIds(element, "item");
					break;
				case "superPack":
					Dictionary<int, int> contents = new Dictionary<int, int>();
					foreach (XmlElement item in element.GetElementsByTagName("item"))
					{
						// A missing quantity means one; the same item listed twice keeps the last
						// quantity rather than adding them.
						contents[ParseInt(item.GetAttribute("id"))] = item.HasAttribute("quantity") ? ParseInt(item.GetAttribute("quantity")) : 1;
					}
					_superPacks[ParseInt(element.GetAttribute("itemId"))] = contents;
					break;
				case "lootable":
					_lootables[ParseInt(element.GetAttribute("lootId"))] = ItemIds(element, "item");
					break;
				case "cashShop":
					CashShop shop = new CashShop();
					if (element.HasAttribute("start"))
					{
						// Parsed with the invariant culture so the result does not depend on the
						// machine's locale; a malformed date throws FormatException and stops the
						// read.
						shop.Start = DateTime.Parse(element.GetAttribute("start"), CultureInfo.InvariantCulture);
					}
					if (element.HasAttribute("end"))
					{
						shop.End = DateTime.Parse(element.GetAttribute("end"), CultureInfo.InvariantCulture);
					}
					shop.NewItemsPrefabName = element.GetAttribute("newItemsPrefab");
					shop.VendorCatalogIds = ItemIds(element, "vendorCatalog");
					shop.NewItemIds = ItemIds(element, "newItem");
					_cashShops.Add(shop);
					break;
			}
		}
	}

	/// <summary>
	/// Collects the id of every descendant with the tag, at any depth, in document order;
	/// duplicates stay.
	/// </summary>
	private static List<int> ItemIds(XmlElement parent, string tag)
	{
		List<int> ids = new List<int>();
		foreach (XmlElement item in parent.GetElementsByTagName(tag))
		{
			ids.Add(ParseInt(item.GetAttribute("id")));
		}
		return ids;
	}

	// Empty for an unknown catalogue.
	public List<int> GetVendorItemList(int vendorCatalogId)
	{
		List<int> items;
		// A copy, so callers can change the list without touching the stored one.
		return _vendorItems.TryGetValue(vendorCatalogId, out items) ? new List<int>(items) : new List<int>();
	}

	// -1 for an unknown catalogue.
	public int GetVendorIdFromVendorCatalogId(int vendorCatalogId)
	{
		int vendorId;
		return _vendorIds.TryGetValue(vendorCatalogId, out vendorId) ? vendorId : -1;
	}

	// Item id to quantity; empty for an item that is no super pack.
	public Dictionary<int, int> GetSuperPacksItemQuantityMap(int superPackItemId)
	{
		Dictionary<int, int> contents;
		return _superPacks.TryGetValue(superPackItemId, out contents) ? new Dictionary<int, int>(contents) : new Dictionary<int, int>();
	}

	public List<int> GetSuperPacksItemsID(int superPackItemId)
	{
		// Same keys as the quantity map, without the quantities.
		return new List<int>(GetSuperPacksItemQuantityMap(superPackItemId).Keys);
	}

	public List<int> GetLootableItemsID(int lootId)
	{
		List<int> items;
		return _lootables.TryGetValue(lootId, out items) ? new List<int>(items) : new List<int>();
	}

	// Null when no cash shop is in force.
	public CashShop GetCurrentCashShop()
	{
		DateTime now = GameGlobals.Now;
		// Start is inclusive and End exclusive, and the first matching shop in file order wins
		// when several overlap.
		return _cashShops.Find(shop => shop.Start <= now && now < shop.End);
	}

	public List<int> GetNewCashShopItemList()
	{
		CashShop shop = GetCurrentCashShop();
		// The new item ids of the shop in force, copied; empty when there is none.
		return shop != null ? new List<int>(shop.NewItemIds) : new List<int>();
	}

	public string GetNewCashShopPrefabName()
	{
		CashShop shop = GetCurrentCashShop();
		return shop != null ? shop.NewItemsPrefabName : string.Empty;
	}
}
