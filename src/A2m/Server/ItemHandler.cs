/*
 * Builds the item catalog from two XML strings and resolves ids and prefab names to descriptions
 * for the other handlers. The texts must be read first, because ReadItem looks up the name and
 * description text ids while parsing. Ids not yet loaded fall back to the prefab name or to an
 * empty string. Each catalog read clears the previous catalog, while texts accumulate across
 * reads. ReadCharacterItems then uses the catalog to build a character's equipment, hotbar,
 * inventory and recipes from a server answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace A2m.Server
{
	// The item catalog. ReadLocalizationXml reads the item texts of the player's language
	// (<ItemCatalogDict><text id="n">...</text></ItemCatalogDict>), then ReadDescriptionXml reads the
	// catalog: <ItemCatalog><item id="" prefab="" name="(text id)" description="(text id)" .../></ItemCatalog>,
	// each item holding <effect type="" value="" duration=""/> children (attributes: see ReadItem).
	public class ItemHandler : Handler
	{
		/// <summary>
		/// Maps a text id to its localized string; the first text read for an id wins.
		/// </summary>
		private readonly Dictionary<int, string> _texts = new Dictionary<int, string>();
		private readonly Dictionary<int, ItemDescription> _itemsById = new Dictionary<int, ItemDescription>();
		/// <summary>
		/// Maps a prefab name to the first item that used it.
		/// </summary>
		private readonly Dictionary<string, ItemDescription> _itemsByPrefab = new Dictionary<string, ItemDescription>();
		/// <summary>
		/// Production status is kept apart from ItemDescription, keyed by the description object
		/// itself, and is used only for filtering.
		/// </summary>
		private readonly Dictionary<ItemDescription, ProductionStatus> _production = new Dictionary<ItemDescription, ProductionStatus>();

		public ItemHandler(GameClient client) : base(client) { }

		public ItemDescription GetItemFromId(int itemId)
		{
			ItemDescription item;
			// Unknown ids give null; callers such as the wheel-of-loot handler drop those entries.
			return _itemsById.TryGetValue(itemId, out item) ? item : null;
		}

		public ItemDescription GetItemFromPrefabName(string prefabName)
		{
			ItemDescription item;
			return prefabName != null && _itemsByPrefab.TryGetValue(prefabName, out item) ? item : null;
		}

		public List<ItemDescription> GetItemsDescription(ItemFilterCategory category)
		{
			List<ItemDescription> list = new List<ItemDescription>();
			foreach (ItemDescription item in _itemsById.Values)
			{
				if (item.InventoryCategoryID == category)
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// An item must match the given category and also appear in every list, so any empty list
		/// selects nothing.
		/// </summary>
		public List<ItemDescription> GetItemsDescription(ItemCategory category, List<CurrencyType> currencies, List<ItemBinding> bindings,
			List<ItemCategory> categories, List<ProductionStatus> productionStatus)
		{
			List<ItemDescription> list = new List<ItemDescription>();
			foreach (ItemDescription item in _itemsById.Values)
			{
				if (item.CategoryId == category && categories.Contains(item.CategoryId) && currencies.Contains(item.Currency)
					&& bindings.Contains(item.Binding) && productionStatus.Contains(_production[item]))
				{
					list.Add(item);
				}
			}
			return list;
		}

		public void ReadLocalizationXml(string filestr)
		{
			XmlDocument doc = LoadXml(filestr);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement text = node as XmlElement;
				int id;
				// Skips elements that are not text, ids that are not integers, and ids already
				// read.
				if (text != null && text.Name == "text" && int.TryParse(text.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id)
					&& !_texts.ContainsKey(id))
				{
					_texts.Add(id, text.InnerText);
				}
			}
		}

		public void ReadDescriptionXml(string filestr)
		{
			XmlDocument doc = LoadXml(filestr);
			// All three maps are cleared together so that they keep describing the same set of
			// items.
			_itemsById.Clear();
			_itemsByPrefab.Clear();
			_production.Clear();
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.Name == "item")
				{
					ItemDescription item = ReadItem(element);
					// A repeated id replaces the earlier item here, while the prefab map keeps the
					// first item that had that prefab.
					_itemsById[item.ItemId] = item;
					if (!string.IsNullOrEmpty(item.PrefabName) && !_itemsByPrefab.ContainsKey(item.PrefabName))
					{
						_itemsByPrefab.Add(item.PrefabName, item);
					}
				}
			}
		}

		// The item side of a character answer: equipment:[i] (light and full data), and for the full
		// data hotbar:[{slot:i, item:Item}], inventory:[Item], recipes:[Recipe] (see Commands.Items).
		internal void ReadCharacterItems(CharacterLightData character, IDictionary d)
		{
			// Both light and full character data get equipment; only full data carries the rest.
			character.Equipment = new Equipment(Fields.List(d, "equipment"), this);
			CharacterData full = character as CharacterData;
			if (full == null)
			{
				return;
			}
			full.Hotbar = new HotbarController(d, "hotbar", this);
			full.Inventory.Items.Clear();
			foreach (Item item in Item.ReadList(d, "inventory", this))
			{
				// The inventory is keyed by item id, so two entries with one id leave only the
				// last.
				full.Inventory.Items[item.ItemId] = item;
			}
			full.RecipeList.List.Clear();
			foreach (IDictionary recipe in Fields.Objs(d, "recipes"))
			{
				full.RecipeList.List.Add(new Recipe(recipe, this));
			}
		}

		internal static XmlDocument LoadXml(string filestr)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external resources referenced by the document are not fetched
			// while it loads.
			doc.XmlResolver = null;
			doc.LoadXml(filestr);
			return doc;
		}

		private ItemDescription ReadItem(XmlElement e)
		{
			ItemDescription item = new ItemDescription();
			item.ItemId = Int(e, "id");
			item.PrefabName = e.GetAttribute("prefab");
			// -1 stands in when the attribute is missing or is not a number. The name falls back
			// to the prefab name when no text exists for the id.
			item.ItemName = Text(Int(e, "name", -1), item.PrefabName);
			item.DescriptionText = Text(Int(e, "description", -1), string.Empty);
			item.CategoryId = Enum<ItemCategory>(e, "category");
			item.SubCategoryId = Enum<ItemSubCategory>(e, "subCategory");
			item.InventoryCategoryID = Enum<ItemFilterCategory>(e, "filter");
			item.ItemActionType = Enum<ItemActionType>(e, "action");
			item.ItemEffectCategory = Enum<ItemEffectCategory>(e, "effectCategory");
			item.Elemental = Enum<Elemental>(e, "elemental");
			item.Tribe = Enum<TribeType>(e, "tribe");
			item.Binding = Enum<ItemBinding>(e, "binding");
			item.Currency = Enum<CurrencyType>(e, "currency");
			_production[item] = Enum<ProductionStatus>(e, "production");
			// Rarity defaults to 1, not 0.
			item.RarityId = Int(e, "rarity", 1);
			item.Level = Int(e, "level");
			item.LevelRequired = Int(e, "levelRequired");
			item.MemberOnly = Bool(e, "memberOnly");
			item.UniqueInInventory = Bool(e, "unique");
			item.UsableInHotkey = Bool(e, "hotkey");
			item.RegularPrice = Int(e, "price");
			item.DiscountPrice = Int(e, "discountPrice", -1);
			item.DiscountedFrom = Date(e, "discountFrom", DateTime.MinValue);
			item.DiscountedTo = Date(e, "discountTo", DateTime.MaxValue);
			item.SellPrice = Int(e, "sellPrice");
			item.SellCount = Int(e, "sellCount");
			item.StockPriority = Int(e, "stockPriority");
			item.ReleaseDate = Date(e, "releaseDate", DateTime.MinValue);
			// Parsed with the invariant culture, so the decimal separator is always '.'.
			item.CooldownTime = float.Parse(Attr(e, "cooldown", "0"), CultureInfo.InvariantCulture);
			item.DelayUseDuration = Int(e, "delayUse");
			item.LootId = Int(e, "loot");
			item.RecipeParentItemID = Int(e, "recipeParent");
			string[] offset = Attr(e, "offset", "0,0,0").Split(',');
			// An offset that does not have exactly three parts leaves the zero vector. For
			// example, "0.5,1,0" gives (0.5, 1, 0).
			if (offset.Length == 3)
			{
				item.InInventoryOffset = new Vector3(float.Parse(offset[0], CultureInfo.InvariantCulture),
					float.Parse(offset[1], CultureInfo.InvariantCulture), float.Parse(offset[2], CultureInfo.InvariantCulture));
			}
			foreach (XmlNode child in e.ChildNodes)
			{
				XmlElement effect = child as XmlElement;
				if (effect != null && effect.Name == "effect")
				{
					item.ItemEffects.Add(new ItemEffect(Enum<ItemEffectType>(effect, "type"), Int(effect, "value"), Int(effect, "duration")));
				}
			}
			return item;
		}

		private string Text(int id, string def)
		{
			string text;
			return _texts.TryGetValue(id, out text) ? text : def;
		}

		private static string Attr(XmlElement e, string name, string def)
		{
			return e.HasAttribute(name) ? e.GetAttribute(name) : def;
		}

		private static int Int(XmlElement e, string name, int def = 0)
		{
			int value;
			// A missing attribute gives null, which TryParse rejects, so the default applies.
			return int.TryParse(Attr(e, name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
		}

		private static bool Bool(XmlElement e, string name)
		{
			string value = Attr(e, name, "false");
			// Accepts "1" or "true" in any letter case; anything else, including a missing
			// attribute, is false.
			return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		// Dates are "yyyy-MM-dd HH:mm:ss" in server time.
		private static DateTime Date(XmlElement e, string name, DateTime def)
		{
			DateTime value;
			// Parsed with the invariant culture and no time-zone conversion.
			return DateTime.TryParse(Attr(e, name, null), CultureInfo.InvariantCulture, DateTimeStyles.None, out value) ? value : def;
		}

		// An enum attribute is its member's name or number.
		private static T Enum<T>(XmlElement e, string name) where T : struct
		{
			string value = Attr(e, name, null);
			T result;
			// Matches without regard to case. A missing or unparsable value gives default(T), the
			// enum's zero value.
			if (value == null || !System.Enum.TryParse(value, true, out result))
			{
				return default(T);
			}
			return result;
		}
	}
}
