using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using A2m.Server;

public class UICashShop : UITrade2NPC
{
    /// <summary>
    /// Filter types
    /// </summary>
    public enum CashShopFilterType
    {
        NewItems = 0,
        SaleItems,
        Clothes,
        Accessories,
        Supplies,
        Pets,
        All,
        Hair,
        Body,
        Legs,
        Backpack,
        Packs,
        Tail,
        Wrist,
        Ears,
        Face,
        Melee,
        Ranged,
        BombsPoppers,
        PotionsElixers,
        SurvivalPacks,
        Alchemy,
        Tailoring,
        Monster,
        COUNT
    };

    /// <summary>
    /// Number of selectable items per page
    /// </summary>
    private const int NB_ITEMS_PER_PAGE = 6;

    /// <summary>
    /// Number of items in the new tab
    /// </summary>
    private const int NB_ITEMS_IN_NEW_TAB = 18;

    /// <summary>
    /// Cash shop filter text identifier for localization
    /// </summary>
    private const string CASH_SHOP_FILTER_FOR_TRANSLATION = "_CashShopFilter";

    /// <summary>
    /// Cash shop subcategories text identifiers
    /// </summary>
    private const string SUBCATEGORY_ALCHEMY = "Alchemy";
    private const string SUBCATEGORY_TAILORING = "Tailoring";
    private const string SUBCATEGORY_MONSTER = "Monster";

    private const int SALE_TAB_INDEX = 1;

    public GameObject FilterPrefab;
    public Texture2D[] FilterButtonNormalBackground;
    public Texture2D[] FilterButtonFlashOnClick;
    public Texture2D[] FilterButtonHoverFX;
    public Texture2D[] FilterButtonInspIcon;
    public String[] FilterButtonInspText;
    public int StartFilterButtonXPosition;
    public int EndFilterButtonXPosition;
    public int FilterButtonYPosition;
    public Texture2D CashShopTitleIcon;

    private String _cashShopTitle = "CashShopTitle";

    // Open at the beginning of the page with the items at the same level as the monkey
    private bool _openAtPlayerLevelItem = false;

    private int _currentFilter = 0;
    private int _totalFilters;
    private UIButton[] _filterButtons = null;
    private Dictionary<CashShopFilterType, List<ItemDescription>> _cashShopFilterItemList = new Dictionary<CashShopFilterType, List<ItemDescription>>();
    private String _currentDropDownMenu = "PARENT_MENU";
    private UIContainer _playerBuyPart;
    private UIContainer _subcategories;

    private CashShopFilterType _startingTab;

    private bool _subcategoryDisplayToggle = false;

    private bool _isThereASale = false;

    [SerializeField]
    private int something = 0;

    /// <summary>
    /// Set gifting context to CashShop.
    /// </summary>
    /// <returns>CashShop context</returns>
    protected override GiftingContext GetGiftingContext()
    {
        return GiftingContext.CashShop;
    }

    /// <summary>
    /// Specify an item to set when opening the cash shop.
    /// This will also set the appropriate filter depending on the item.
    /// </summary>
    /// <param name="itemIDToOpenAt">Item to open cash shop menu at</param>
    public void SetItemToOpenAt(int itemIDToOpenAt)
    {
        // If the item has no main tab (COUNT, which has no list), the current starting tab is kept.
        CashShopFilterType itemTab = GetItemFilterType(GameGlobals.ItemHandler.GetItemFromId(itemIDToOpenAt));
        SetItemToOpenAt(itemIDToOpenAt, itemTab != CashShopFilterType.COUNT ? itemTab : _startingTab);
    }

    /// <summary>
    /// Specify an item and a starting tab to set when opening the cash shop.
    /// </summary>
    /// <param name="itemIDToOpenAt">Item to open cash shop menu at</param>
    /// <param name="startingTab">Tab in cash shop to open at</param>
    public void SetItemToOpenAt(int itemIDToOpenAt, CashShopFilterType startingTab)
    {
        ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(itemIDToOpenAt);
        if (item != null)
        {
            _addPaperDollItemId = itemIDToOpenAt;
            SetStartingTab(startingTab);
        }
    }

    /// <summary>
    /// Set the starting tab to open the cash shop in
    /// </summary>
    /// <param name="startingTab">Tab it should open in</param>
    public void SetStartingTab(CashShopFilterType startingTab)
    {
        _startingTab = startingTab;
    }

    /// <summary>
    /// Start
    /// </summary>
    protected override void Start()
    {
        GameGlobals.LocalizationHandler.GetUIText(_cashShopTitle, out _cashShopTitle);

        VendorCatalogsXML.CashShop currentCashShop = GameFlow.VendorCatalogsXML.GetCurrentCashShop();
        // A missing cash shop yields an empty catalog list, so every filter list is still created
        // below and each tab simply shows nothing.
        SortItemsByFilter(currentCashShop != null ? currentCashShop.VendorCatalogIds : new List<int>());

        _playerBuyPart = transform.parent.FindChild("PlayerBuypart").GetComponent<UIContainer>();

        _subcategories = transform.FindChild("Subcategories").GetComponent<UIContainer>();
        SetSubcategoryButtonEnabled();

        // With no sale item, index 1 (the sale tab) is dropped from every per-button array so the
        // remaining buttons close the gap. All five arrays must stay the same length, because
        // PlaceFilterButtons indexes them together.
        if (!_isThereASale)
        {

            List<Texture2D> normalBackground = new List<Texture2D>(FilterButtonNormalBackground);
            normalBackground.RemoveAt(1);
            FilterButtonNormalBackground = normalBackground.ToArray();

            List<Texture2D> flashOnClick = new List<Texture2D>(FilterButtonFlashOnClick);
            flashOnClick.RemoveAt(1);
            FilterButtonFlashOnClick = flashOnClick.ToArray();

            List<Texture2D> hoverFX = new List<Texture2D>(FilterButtonHoverFX);
            hoverFX.RemoveAt(1);
            FilterButtonHoverFX = hoverFX.ToArray();

            List<Texture2D> inspIcon = new List<Texture2D>(FilterButtonInspIcon);
            inspIcon.RemoveAt(1);
            FilterButtonInspIcon = inspIcon.ToArray();

            List<String> inspText = new List<String>(FilterButtonInspText);
            inspText.RemoveAt(1);
            FilterButtonInspText = inspText.ToArray();

        }

        // The button count comes from the texture array after any removal. For example, seven
        // authored textures become six buttons when there is no sale.
        _totalFilters = FilterButtonNormalBackground.Length;

        _filterButtons = new UIButton[_totalFilters];

        PlaceFilterButtons();

        base.Start();

        _uiMenu = GameFlow.HUDWindow.CashShop;

        _currentDropDownMenu = "PARENT_MENU";
        DropdownMenu.SetDefaultDropdown("Level");

        // This runs after base.Start and PlaceFilterButtons because ChangeFilter selects buttons
        // from _filterButtons and refreshes the vendor list.
        ChangeFilter(((int)_startingTab).ToString());
    }

    /// <summary>
    /// Sorts the parameter's items in the given order.
    /// </summary>
    /// <param name="itemList">list of items to be sorted</param>
    /// <param name="dropDownMenu">type of sorting to be used</param>
    protected override void SortItems(List<ItemDescription> itemList, String dropDownMenu)
    {
        // New tab: items are ordered newest first, then cut to NB_ITEMS_IN_NEW_TAB. For example,
        // 25 items lose the last 7, which are the oldest.
        if (_currentFilter == (int)CashShopFilterType.NewItems)
        {
            itemList.Sort(new CashShopNewTabItemSorter());

            // If we have more than the max amount of items in New tab, we remove the oldest ones
            if (itemList.Count > NB_ITEMS_IN_NEW_TAB)
            {
                itemList.RemoveRange(NB_ITEMS_IN_NEW_TAB, itemList.Count - NB_ITEMS_IN_NEW_TAB);
            }
        }

        if (dropDownMenu.Equals(String.Empty) || dropDownMenu.Equals("PARENT_MENU"))
        {
            // The New tab skips the base ordering so the release-date order set above is not
            // replaced.
            if (_currentFilter != (int)CashShopFilterType.NewItems)
            {
                base.SortItems(itemList, string.Empty);
            }
        }
        // The sorts below run after the New tab trim, so they only reorder the 18 items that
        // remain. Every choice except Level clears _openAtPlayerLevelItem, because jumping to the
        // player's level only makes sense when items are ordered by level.
        if (dropDownMenu.Equals("Level"))
        {
            itemList.Sort(new Trade2NPCVendorItemSorterByLevel());
        }
        else if (dropDownMenu.Equals("A-Z"))
        {
            itemList.Sort(new Trade2NPCVendorItemSorterByAlpha());
            _openAtPlayerLevelItem = false;
        }
        else if (dropDownMenu.Equals("Price (low)"))
        {
            itemList.Sort(new Trade2NPCVendorItemSorterByPriceLow());
            _openAtPlayerLevelItem = false;
        }
        else if (dropDownMenu.Equals("Price (high)"))
        {
            itemList.Sort(new Trade2NPCVendorItemSorterByPriceHigh());
            _openAtPlayerLevelItem = false;
        }

        _currentDropDownMenu = dropDownMenu;

        if (dropDownMenu.Equals(String.Empty) || dropDownMenu.Equals("PARENT_MENU"))
        {
            DropdownMenu.SetParentMenuName("Level");
        }
        else
        {
            DropdownMenu.SetParentMenuName(_currentDropDownMenu);
        }

        // While a tutorial is running, the tutorial pants are moved to the front so the guided
        // purchase shows on the first page. Otherwise they are taken out of every list. The Remove
        // call is needed before Insert so the item never appears twice.
        if (_inTutorialItemId != string.Empty)
        {
            itemList.Remove(_tutorialPantsItemDescription);
            itemList.Insert(0, _tutorialPantsItemDescription);
        }
        else
        {
            itemList.Remove(_tutorialPantsItemDescription);
        }
    }

    /// <summary>
    /// Sort the items into their respective filters
    /// </summary>
    /// <param name="vendorCatalogIds">List of vendor catalogs for cash shop</param>
    private void SortItemsByFilter(List<int> vendorCatalogIds)
    {
        // The checks below run in order and each item is logged at most once. Unknown ids,
        // duplicates across catalogs, non-NC items and unreleased items are skipped, so
        // cashShopItems holds each item only once.
        List<ItemDescription> cashShopItems = new List<ItemDescription>();
        
        foreach (int catalogId in vendorCatalogIds)
        {
            foreach (int itemId in GameFlow.VendorCatalogsXML.GetVendorItemList(catalogId))
            {
                ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(itemId);

                if (item == null)
                {
                    Debug.LogError(String.Format(
                        "ERROR: UICashShop.cs::SortItemsByFilter(): " +
                        "Item is not valid (not found by GetItemFromId()). " +
                        "Item ID: {0}.", itemId));
                }
                else if (cashShopItems.Contains(item))
                {
                    Debug.LogWarning(String.Format(
                        "ERROR: UICashShop.cs::SortItemsByFilter(): " +
                        "Item is already added in the cash shop item list. " +
                        "Item ID: {0}.", itemId));
                }
                else if (!IsCashShopItem(item))
                {
                    Debug.LogWarning(String.Format(
                        "ERROR: UICashShop.cs::SortItemsByFilter(): " +
                        "Item is not an item with a NC currency. " +
                        "Item ID: {0}.", item.ItemId));
                }
                else if (!item.IsReleased(GameGlobals.Now))
                {
                    Debug.LogWarning(String.Format(
                        "ERROR: UICashShop.cs::SortItemsByFilter(): " +
                        "Item is not yet released. " +
                        "Item ID: {0}. Release date {1}", item.ItemId, item.ReleaseDate.ToString()));
                }
                else
                {
                    // This keeps a reference to the tutorial pants so SortItems can pin or hide
                    // them later. IsCashShopItem lets them through even when they have no NC
                    // price.
                    if (item.ItemId.Equals(TUTORIAL_PANTS_ID))
                    {
                        _tutorialPantsItemDescription = item;
                    }
                    cashShopItems.Add(item);
                }

            }
        }
        // Every filter, COUNT excluded, gets a list first, so the index lookups below and in
        // UpdateItemsForFilter never miss a key.
        for (int cashShopFilter = 0; cashShopFilter < (int)CashShopFilterType.COUNT; cashShopFilter++)
        {
            _cashShopFilterItemList.Add((CashShopFilterType)cashShopFilter, new List<ItemDescription>());
        }
        // One item can appear in up to three lists: its main tab, the sale tab and one
        // subcategory. COUNT means "no match" and the item is not added to that list.
        foreach (ItemDescription item in cashShopItems)
        {
            CashShopFilterType itemType = GetItemFilterType(item);
            CashShopFilterType saleType = IsCashShopSaleItem(item);
            CashShopFilterType subCategoryType = GetSubCategoryType(item);
            if (itemType != CashShopFilterType.COUNT)
            {
                _cashShopFilterItemList[itemType].Add(item);
            }
            else
            {
                Debug.LogWarning(String.Format(
                    "ERROR: UICashShop.cs::SortItemsByFilter(): " +
                    "The following item was not set in the cash shop since no valid category was found to put it into. " +
                    "Item ID: {0}, Item Name: {1}, Item Category: {2}, Item Subcategory: {3}, Item Inventory Category: {4}.",
                    item.ItemId, item.ItemName, item.CategoryId, item.SubCategoryId, item.InventoryCategoryID));
            }
            if (saleType != CashShopFilterType.COUNT)
            {
                _cashShopFilterItemList[saleType].Add(item);
                _isThereASale = true;
            }

            if (subCategoryType != CashShopFilterType.COUNT)
            {
                _cashShopFilterItemList[subCategoryType].Add(item);
            }
        }
        // New and All each get their own copy of the full list. SortItems sorts and trims the New
        // list in place, so sharing one list would trim All too.
        _cashShopFilterItemList[CashShopFilterType.NewItems] = cashShopItems.GetRange(0, cashShopItems.Count);
        _cashShopFilterItemList[CashShopFilterType.All] = cashShopItems.GetRange(0, cashShopItems.Count);
    }

    /// <summary>
    /// Check if item is on sale (discount in trade2npc terms)
    /// </summary>
    /// <param name="item">Item Description</param>
    /// <returns></returns>
    private CashShopFilterType IsCashShopSaleItem(ItemDescription item)
    {
        // COUNT means "not on sale". A DiscountPrice of -1 means there is no discount, and the
        // item must also be inside its discount window at the current time.
        CashShopFilterType type = CashShopFilterType.COUNT;

        if (item != null && item.DiscountPrice != -1 && item.IsInDiscountWindow(GameGlobals.Now))
        {
            type = CashShopFilterType.SaleItems;
        }

        return type;
    }

    /// <summary>
    /// Get the item filter type for an item
    /// </summary>
    /// <param name="item">Item description</param>
    /// <returns>Filter type</returns>
    private CashShopFilterType GetItemFilterType(ItemDescription item)
    {
        // COUNT means the item has no main tab. Weapons and consumables fall through to COUNT, so
        // they can only reach the shop through subcategory lists.
        CashShopFilterType type = CashShopFilterType.COUNT;
        if (item != null)
        {
            switch (item.InventoryCategoryID)
            {
                case ItemFilterCategory.CATEGORY_Cute_Items:
                    // Super packs and crafting packs take the tab that most of their contents
                    // belong to. Every other item in this category, including portal and turbo
                    // items, goes to Supplies.
                    if (item.SubCategoryId == ItemSubCategory.SubCategory_Super_Pack)
                    {
                        type = GetSuperPackType(item);
                    }
                    else if (item.SubCategoryId == ItemSubCategory.SubCategory_Potion)
                    {
                        type = CashShopFilterType.Supplies;
                    }
                    else if (item.SubCategoryId == ItemSubCategory.SubCategory_Crafting_Pack)
                    {
                        type = GetLootableType(item);
                    }
                    else if (item.ItemActionType == ItemActionType.ITEM_ACTION_PORTAL || item.ItemActionType == ItemActionType.ITEM_ACTION_ECONOMY_TURBO)
                    {
                        type = CashShopFilterType.Supplies;
                    }
                    else
                    {
                        type = CashShopFilterType.Supplies;
                    }
                    break;
                case ItemFilterCategory.CATEGORY_AllClothes:
                    type = CashShopFilterType.Clothes;
                    break;
                case ItemFilterCategory.CATEGORY_Accessories:
                case ItemFilterCategory.CATEGORY_EarsAndNeck:
                    type = CashShopFilterType.Accessories;
                    break;
                case ItemFilterCategory.CATEGORY_Avatars:
                    type = CashShopFilterType.Pets;
                    break;
                case ItemFilterCategory.CATEGORY_Weapons:
                case ItemFilterCategory.CATEGORY_Consumables:
                    break;
            }
        }
        return type;
    }
    
    /// <summary>
    /// Return the subcategory filter type. This is done since some item types include multiple actual item types
    /// </summary>
    /// <param name="item">The item description</param>
    /// <returns>CashShopFilterType</returns>
    private CashShopFilterType GetSubCategoryType(ItemDescription item)
    {
        CashShopFilterType type = CashShopFilterType.COUNT;

        // For a super pack whose contents are mostly clothes, the subcategory is Packs. Otherwise
        // the subcategory is decided by majority vote over the pack's contents.
        if (item.SubCategoryId == ItemSubCategory.SubCategory_Super_Pack)
        {
            CashShopFilterType parentPackType = GetItemFilterType(item);
            if (parentPackType.Equals(CashShopFilterType.Clothes))
            {
                type = CashShopFilterType.Packs;
            }
            else
            {
                type = GetSuperPackSubcategoryType(item);
            }
        }
        else if (item.ItemActionType.Equals(ItemActionType.ITEM_ACTION_PET))
        {
            type = CashShopFilterType.BombsPoppers;
        }
        else
        {
            switch (item.SubCategoryId)
            {
                case ItemSubCategory.SubCategory_Hat:
                    type = CashShopFilterType.Hair;
                    break;
                case ItemSubCategory.SubCategory_Skin:
                    type = CashShopFilterType.Body;
                    break;
                case ItemSubCategory.SubCategory_Pants:
                    type = CashShopFilterType.Legs;
                    break;
                case ItemSubCategory.SubCategory_Back:
                    type = CashShopFilterType.Backpack;
                    break;
                case ItemSubCategory.SubCategory_Tail:
                    type = CashShopFilterType.Tail;
                    break;
                case ItemSubCategory.SubCategory_Wrist:
                    type = CashShopFilterType.Wrist;
                    break;
                case ItemSubCategory.SubCategory_Ear:
                    type = CashShopFilterType.Ears;
                    break;
                case ItemSubCategory.SubCategory_Face:
                case ItemSubCategory.SubCategory_Necklace:
                case ItemSubCategory.SubCategory_Glasses:
                    type = CashShopFilterType.Face;
                    break;
                case ItemSubCategory.SubCategory_Elixirs:
                case ItemSubCategory.SubCategory_Poppers:
                    type = CashShopFilterType.BombsPoppers;
                    break;
                case ItemSubCategory.SubCategory_Weapon:
                    if (item.ItemActionType.Equals(ItemActionType.ITEM_ACTION_MELEE))
                    {
                        type = CashShopFilterType.Melee;
                    }
                    else if (item.ItemActionType.Equals(ItemActionType.ITEM_ACTION_RANGED))
                    {
                        type = CashShopFilterType.Ranged;
                    }
                    else if (item.ItemActionType.Equals(ItemActionType.ITEM_ACTION_SUMMON))
                    {
                        type = CashShopFilterType.BombsPoppers;
                    }
                    break;
                case ItemSubCategory.SubCategory_Crafting_Pack:
                    // The crafting pack type is read from the prefab name by substring match,
                    // checked in the order Alchemy, Monster, Tailoring. The first match wins.
                    if (item.PrefabName.IndexOf(SUBCATEGORY_ALCHEMY) != -1)
                    {
                        type = CashShopFilterType.Alchemy;
                    }
                    else if (item.PrefabName.IndexOf(SUBCATEGORY_MONSTER) != -1)
                    {
                        type = CashShopFilterType.Monster;
                    }
                    else if (item.PrefabName.IndexOf(SUBCATEGORY_TAILORING) != -1)
                    {
                        type = CashShopFilterType.Tailoring;
                    }
                    break;
                case ItemSubCategory.SubCategory_Berries:
                case ItemSubCategory.SubCategory_Fruits:
                case ItemSubCategory.SubCategory_Seeds:
                case ItemSubCategory.SubCategory_Recipe:
                    type = CashShopFilterType.Alchemy;
                    break;
                case ItemSubCategory.SubCategory_Cloth:
                case ItemSubCategory.SubCategory_Craft_Material:
                    type = CashShopFilterType.Tailoring;
                    break;
                case ItemSubCategory.SubCategory_The_Creature:
                    type = CashShopFilterType.Monster;
                    break;
                case ItemSubCategory.SubCategory_Potion:
                case ItemSubCategory.SubCategory_Juice:
                    type = CashShopFilterType.PotionsElixers;
                    break;
            }
        }
        return type;
    }

    /// <summary>
    /// Used when required to enable a specific interaction element
    /// </summary>
    /// <param name="context">structure string (specified by element that requests operation)</param>
    /// <param name="item">structure string (specified by element that requests operation)</param>
    /// <returns>UIButton component of specified item</returns>
    public override UIBaseComponent GetContextualInteractionElement(String context, String item)
    {
        // This is null unless the context is "NCTutorial" and a listed vendor item's id string
        // equals the given item.
        UIButton ret = null;

        if (context == "NCTutorial")
        {
            _inTutorialItemId = item;

            if (Debug.isDebugBuild)
            {
                Debug.Log("----+++++++++>>>>    Hello! : " + item);
            }

            // The list is rebuilt first so SortItems pins the tutorial item to the front and its
            // button exists in _vendorItem.
            UpdateVendorList(_currentVendor, _vendorStatus);

            foreach (UIVendorItem vendorItem in _vendorItem)
            {
                if (vendorItem != null)
                {
                    if ((vendorItem.GetItemIdAsString() != null) && (vendorItem.GetItemIdAsString().Equals(item)))
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("!!!! FOUND UIBUTTON : " + ret);
                        }

                        ret = vendorItem.ShopCartButton;
                        break;
                    }
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Get filter type that LOOTABLE chest will put in
    /// </summary>
    /// <param name="item">Lootable Chest Item</param>
    /// <returns>Filter Type</returns>
    private CashShopFilterType GetLootableType(ItemDescription item)
    {
        return GetItemPackType(GameFlow.VendorCatalogsXML.GetLootableItemsID(item.LootId));
    }

    /// <summary>
    /// Super pack filter type
    /// </summary>
    /// <param name="item">Super Pack Item</param>
    /// <returns>Filter Type</returns>
    private CashShopFilterType GetSuperPackType(ItemDescription item)
    {
        return GetItemPackType(GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(item.ItemId));
    }

    /// <summary>
    /// Super pack filter type
    /// </summary>
    /// <param name="item">Super Pack Item</param>
    /// <returns>Filter Type</returns>
    private CashShopFilterType GetSuperPackSubcategoryType(ItemDescription item)
    {
        return GetSuperPackSubcategoryType(GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(item.ItemId));
    }

    /// <summary>
    /// Get the super pack type based on the sub filter types of the item and what percentage it is overall
    /// </summary>
    /// <param name="itemList">List of items in the super pack</param>
    /// <returns>Filter Type</returns>
    private CashShopFilterType GetItemPackType(List<int> itemList)
    {
        // Contents are counted per main tab, and the tab with the most items wins. On a tie, the
        // key enumerated first wins. A clothes majority is returned outright. Any other tab needs
        // at least half the counted items: 3 of 6 keeps the tab, 2 of 5 falls back to Supplies.
        // With no counted items, 0/0 is NaN and the result is Supplies.
        CashShopFilterType packType = CashShopFilterType.COUNT;
        Dictionary<CashShopFilterType, int> contents = new Dictionary<CashShopFilterType, int>();
        foreach (int itemInPackId in itemList)
        {
            ItemDescription itemInPack = GameGlobals.ItemHandler.GetItemFromId(itemInPackId);
            if (itemInPack != null)
            {
                CashShopFilterType type = GetItemFilterType(itemInPack);
                if (type != CashShopFilterType.COUNT)
                {
                    if (contents.ContainsKey(type))
                    {
                        contents[type]++;
                    }
                    else
                    {
                        contents.Add(type, 1);
                    }
                }
            }
        }
        int most = 0;
        int itemCount = 0;
        foreach (CashShopFilterType key in contents.Keys)
        {
            if (contents[key] > most)
            {
                most = contents[key];
                packType = key;
            }
            itemCount += contents[key];
        }
        if (packType.Equals(CashShopFilterType.Clothes))
        {
            return CashShopFilterType.Clothes;
        }
        return (((float)most / itemCount) >= .5f) ? packType : CashShopFilterType.Supplies;
    }

    /// <summary>
    /// Get the super pack subcategory type based on the sub filter types of the item and what percentage it is overall
    /// </summary>
    /// <param name="itemList">List of items in the super pack</param>
    /// <returns>Filter Type</returns>
    private CashShopFilterType GetSuperPackSubcategoryType(List<int> itemList)
    {
        // This uses the same vote as GetItemPackType but over subcategories, with no special case.
        // It needs strictly more than half: 3 of 6 falls back to SurvivalPacks, 4 of 6 keeps the
        // subcategory.
        CashShopFilterType packType = CashShopFilterType.COUNT;
        Dictionary<CashShopFilterType, int> contents = new Dictionary<CashShopFilterType, int>();
        foreach (int itemInPackId in itemList)
        {
            ItemDescription itemInPack = GameGlobals.ItemHandler.GetItemFromId(itemInPackId);
            if (itemInPack != null)
            {
                CashShopFilterType type = GetSubCategoryType(itemInPack);
                if (type != CashShopFilterType.COUNT)
                {
                    if (contents.ContainsKey(type))
                    {
                        contents[type]++;
                    }
                    else
                    {
                        contents.Add(type, 1);
                    }
                }
            }
        }
        int most = 0;
        int itemCount = 0;
        foreach (CashShopFilterType key in contents.Keys)
        {
            if (contents[key] > most)
            {
                most = contents[key];
                packType = key;
            }
            itemCount += contents[key];
        }
        return (((float)most / itemCount) > .5f) ? packType : CashShopFilterType.SurvivalPacks;
    }

    /// <summary>
    /// The applicaion is about to quit, and we do not need any windows
    /// anymore
    /// </summary>
    protected override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
    }

    /// <summary>
    /// Invoked when the game object is inactive
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
    }

    /// <summary>
    /// Changes the item filter to the one specified
    /// </summary>
    /// <param name="filterIndex">index of filter to be used</param>
    private void ChangeFilter(String filterIndex)
    {
        GameFlow.HUDWindow.PlayUISound("OnScroll");
        // filterIndex is the enum value as a string, taken from the button's MessageDataOnClick or
        // from _startingTab. int.Parse throws on anything that is not an integer.
        SetSubcategoryButtonToSelected((CashShopFilterType)(int.Parse(filterIndex)));
        // The subcategory container whose name matches the enum name is the one that gets shown.
        DisplaySubcategoriesIfAvailable(Enum.GetName(typeof(CashShopFilterType), int.Parse(filterIndex)));
        UpdateFilter(int.Parse(filterIndex));
    }

    /// <summary>
    /// Changes the item filter to the one specified
    /// </summary>
    /// <param name="filterName">name of selected filter</param>
    private void ChangeSubcategoryFilter(String filterName)
    {
        GameFlow.HUDWindow.PlayUISound("OnScroll");
        int subcategoryIndex = -1;
        // Subcategory buttons are matched by name to enum names, so a button name that matches no
        // filter does nothing.
        foreach(CashShopFilterType type in Enum.GetValues(typeof(CashShopFilterType)))
        {
            if (type.ToString().Equals(filterName))
            {
                SetSubcategoryButtonToSelected(type);
                subcategoryIndex = ((int)type);
                break;
            }
        }
        if (subcategoryIndex != -1)
        {
            UpdateFilter(subcategoryIndex);
        }
    }

    /// <summary>
    /// Display the button in pressed state and make sure the rest of the subcategories are normal.
    /// </summary>
    /// <param name="subcategoryButtonName"></param>
    private void SetSubcategoryButtonToSelected(CashShopFilterType subcategoryButtonName)
    {
        if (_subcategories != null)
        {
            for (int sub = 0; sub < _subcategories.GetChildCount(); sub++)
            {
                UIContainer subcategoryGroups = (UIContainer)_subcategories.GetChilds()[sub];
                if (subcategoryGroups.Display)
                {
                    foreach (UIButton subcategoryButton in subcategoryGroups.GetChilds())
                    {
                        if (subcategoryButton.name.Equals(subcategoryButtonName.ToString()))
                        {
                            subcategoryButton.ButtonSelection(true);
                        }
                        else
                        {
                            subcategoryButton.ButtonSelection(false);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Display a sub container and hide the rest if there are any.
    /// </summary>
    /// <param name="categoryButtonName"></param>
    private void DisplaySubcategoriesIfAvailable(String categoryButtonName)
    {
        if (_subcategories != null)
        {
            _subcategories.Style.normal.background = null;
            if (_subcategories.GetChildCount() > 0)
            {
                // Once this is set, Update stops re-showing the starting tab's subcategories every
                // frame.
                _subcategoryDisplayToggle = true;
            }
            for (int sub= 0; sub < _subcategories.GetChildCount(); sub++)
            {
                UIContainer subcategoryGroups = (UIContainer)_subcategories.GetChilds()[sub];
                subcategoryGroups.Style.normal.background = null;
                if (subcategoryGroups.name.Equals(categoryButtonName))
                {
                    subcategoryGroups.SetDisplay(true);
                }
                else
                {
                    subcategoryGroups.SetDisplay(false);
                }
            }
        }
    }

    /// <summary>
    /// Ensures all subcategories that exist can be clicked on
    /// </summary>
    private void SetSubcategoryButtonEnabled()
    {
        if (_subcategories != null)
        {
            for (int sub = 0; sub < _subcategories.GetChildCount(); sub++)
            {
                UIContainer subcategoryGroups = (UIContainer)_subcategories.GetChilds()[sub];
                foreach (UIButton subcategoryButton in subcategoryGroups.GetChilds())
                {
                    subcategoryButton.enabled = true;
                }
            }
        }

    }

    /// <summary>
    /// Updata the filered items.
    /// </summary>
    /// <param name="newFilter">the name of the new filter</param>
    private void UpdateFilter(int newFilter)
    {
        StopFlasingButton();

        _currentFilter = newFilter;

        String categoryText;
        GameGlobals.LocalizationHandler.GetUIText(Enum.GetName(typeof(CashShopFilterType), _currentFilter) + CASH_SHOP_FILTER_FOR_TRANSLATION, out categoryText);
        _categoryName.SetText(categoryText);
        UpdateItems(_currentDropDownMenu);
    }

    /// <summary>
    /// Updates the items for the current filter type
    /// </summary>
    /// <param name="dropdownMenuName">the name of the dropdown menu list</param>
    protected override void UpdateItemsForFilter(String dropdownMenuName)
    {
        Vendor vendor = new Vendor(_cashShopTitle, _cashShopFilterItemList[(CashShopFilterType)_currentFilter]);

        // Only main tabs (New through All) have filter buttons. When there is no sale, the sale
        // button was removed, so filter values from 1 upward sit one slot lower among the buttons.
        // For example, Supplies (4) is button 3. The value is shifted back afterwards so
        // _currentFilter stays an enum value.
        if (_currentFilter <= (int)CashShopFilterType.All)
        {
            // We decrement if there is no sale so that the proper indexes are matched
            if (!_isThereASale && _currentFilter >= SALE_TAB_INDEX)
            {
                _currentFilter--;
            }

            for (int i = 0; i < _filterButtons.Length; i++)
            {
                if (_filterButtons[i] != null)
                {
                    _filterButtons[i].ButtonSelection(i == _currentFilter);
                }
            }

            // We increment set back to normal
            if (!_isThereASale && _currentFilter >= SALE_TAB_INDEX)
            {
                _currentFilter++;
            }
        }

        // Every tab except New opens at the player's level. SortItems clears this again for sorts
        // other than Level.
        _openAtPlayerLevelItem = _currentFilter != (int)CashShopFilterType.NewItems;

        String dropDownMenu = String.Empty;
        if (DropdownMenu != null)
        {
            // An empty menu name resets the dropdown, so the list falls back to the default sort.
            if (dropdownMenuName != String.Empty)
            {
                dropDownMenu = DropdownMenu.CurrentMenuSelected;
            }
            else
            {
                DropdownMenu.ResetDropdown();
            }
        }

        UpdateVendorList(vendor, NPCController.NPCStatus.Dialog, dropDownMenu);
    }

    /// <summary>
    /// Creates and displays the filter buttons
    /// </summary>
    private void PlaceFilterButtons()
    {
        // Buttons are spread evenly from start to end. For example, with a start of 100, an end of
        // 600 and 6 buttons, the spacing is 100. A single button makes this divide by zero.
        int filterButtonSeparationDistance = (EndFilterButtonXPosition - StartFilterButtonXPosition) / (_totalFilters - 1);

        for (int i = 0; i < _totalFilters; i++)
        {
            GameObject button = (GameObject)Instantiate(FilterPrefab, Vector3.zero, Quaternion.identity);
            button.transform.parent = _playerBuyPart.transform;

            UIInspector _uiInspector = button.GetComponent<UIInspector>();
            _uiInspector.InspectName = FilterButtonInspText[i];
            _uiInspector.InspectIcon = FilterButtonInspIcon[i];

            UIButton buttonComponent = button.GetComponent<UIButton>();
            buttonComponent.MessageOnClick = "ChangeFilter";
            // When there is no sale, buttons from index 1 onward send the next enum value, so the
            // second button sends 2 (Clothes). The index is restored right after because it also
            // picks textures and the slot.
            if (_isThereASale || i < SALE_TAB_INDEX)
            {
                buttonComponent.MessageDataOnClick = i.ToString();
            }
            else if (i >= SALE_TAB_INDEX)
            {
                i++;
                buttonComponent.MessageDataOnClick = i.ToString();
                i--;
            }
            buttonComponent.ChangeNormalBackground(FilterButtonNormalBackground[i]);
            buttonComponent.SelectionFX = FilterButtonHoverFX[i];
            buttonComponent.FlashOnClick = FilterButtonFlashOnClick[i];
            buttonComponent.HoverFX = FilterButtonHoverFX[i];

            // The last button uses a fixed x instead of the computed spacing.
            if (i == _totalFilters - 1)
            {
                buttonComponent.RenderWindow.WindowParams.x = 675.2f;
            }
            else
            {
                buttonComponent.RenderWindow.WindowParams.x = StartFilterButtonXPosition + filterButtonSeparationDistance * i;
            }

            buttonComponent.RenderWindow.WindowParams.y = FilterButtonYPosition;

            _filterButtons[i] = buttonComponent;
        }
        _playerBuyPart.UpdateChilds();
    }

	protected override void Update()
    {
        base.Update();

        // The starting tab's subcategories are re-applied each frame until
        // DisplaySubcategoriesIfAvailable first finds subcategory children.
        if (!_subcategoryDisplayToggle)
        {
            DisplaySubcategoriesIfAvailable(Enum.GetName(typeof(CashShopFilterType), _startingTab));
        }
    }

    /// <summary>
    /// Updates items according to the desired order
    /// </summary>
    private void UpdateItems(String dropdownMenuName)
    {
        UpdateItemsForFilter(dropdownMenuName);
    }

    /// <summary>
    /// Buys items from the dictionary parameter
    /// </summary>
    /// <param name="sellItem">dictionary containing items to be bought (the keys) and their respective quantity (the values)</param>
    protected override void BuyItems(Dictionary<Int32, Int32> sellItem)
    {
        GameGlobals.CashShopHandler.BuyItems(Cashshop.Nc, sellItem);
        Analytics.Purchases.OnNcItemPurchase("CashShop", sellItem);
    }

    /// <summary>
    /// Get the background texture to use for this vendor menu
    /// </summary>
    /// <param name="vendor">Vendor menu to get background texture for</param>
    /// <returns>Return the set background texture</returns>
    protected override Texture2D GetBackgroundTexture(Vendor vendor)
    {
        return BackgroundVendor[1];
    }

    /// <summary>
    /// Get the number of items per menu (page)
    /// </summary>
    /// <param name="vendor">Vendor menu to get number of items per menu</param>
    /// <returns>Number of items in each page</returns>
    protected override int GetNumberOfRegularItemsPerPage(Vendor vendor)
    {
        return NB_ITEMS_PER_PAGE;
    }

    /// <summary>
    /// Reinitializes the items
    /// </summary>
    protected override void Reinitialize()
    {
        ResetItems();
    }

    /// <summary>
    /// Open at specific page
    /// </summary>
    /// <param name="indexSection">Specifies a subsection of the menu to open at</param>
    /// <returns></returns>
    protected override int OpenAtSpecificPage(int indexSection)
    {
        // Return desired vendor item id so that it displays its preview when opening the store
        int itemId = 0;
        // A requested item takes priority over opening at the player's level. Both requests are
        // used once and then cleared, so later refreshes open normally. A return of 0 means there
        // is no preview item.
        if (_addPaperDollItemId != 0)
        {
            if (OpenAtSpecificItemPage(indexSection))
            {
                itemId = _addPaperDollItemId;
            }
        }
        else if (_openAtPlayerLevelItem)
        {
            OpenAtMonkeyLevelPage(indexSection);
        }
        _addPaperDollItemId = 0;
        _openAtPlayerLevelItem = false;
        return itemId;
    }

    /// <summary>
    /// Specific method to open the cash shop at certain page
    /// </summary>
    /// <returns>whether opening successfully or not</returns>
    private bool OpenAtSpecificItemPage(int indexSection)
    {
        bool isFound = false;
        int item = 0;
        for (int i = 0; i < GetItemList(indexSection).Count; ++i)
        {
            if (GetItemList(indexSection)[i].ItemId == _addPaperDollItemId)
            {
                item = i;
                isFound = true;
                break;
            }
        }

        // If the item is not found, this stays on page 0. For example, index 13 with 6 items per
        // page gives page 2.
        _currentPage[indexSection] = (int)(item / GetDisplayedPerpage(indexSection));

        return isFound;
    }

    /// <summary>
    /// Specific method to open the cash shop at certain monkey's level
    /// </summary>
    private void OpenAtMonkeyLevelPage(int indexSection)
    {
        // This finds the first item whose required level is at or above the player's level. The
        // list is expected to be sorted by level for this to land on a sensible page.
        int monkeyLevel = ((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel;

        int itemWithMonkeyLevel = -1;
        for (int i = 0; i < GetItemList(indexSection).Count; ++i)
        {
            if (GetItemList(indexSection)[i].LevelRequired >= monkeyLevel)
            {
                itemWithMonkeyLevel = i;
                break;
            }
        }

        // When nothing is at or above the player's level and levels vary across the list, the last
        // item is chosen. When all levels are equal, or the list is empty, the first page is used.
        if (itemWithMonkeyLevel == -1)
        {
            if (GetItemList(indexSection).Count > 0 && GetItemList(indexSection)[0].LevelRequired != GetItemList(indexSection)[GetItemList(indexSection).Count - 1].LevelRequired)
            {
                if (GetItemList(indexSection).Count < 2)
                {
                    itemWithMonkeyLevel = GetItemList(indexSection).Count - 2;
                }
                else
                {
                    itemWithMonkeyLevel = GetItemList(indexSection).Count - 1;
                }
            }
            else
            {
                itemWithMonkeyLevel = 0;
            }
        }

        _currentPage[indexSection] = (int)(itemWithMonkeyLevel / GetDisplayedPerpage(indexSection));
    }
    #region Utility method(s)
    /// <summary>
    /// Returns true if the given ItemDescription instance is a valid cash shop item.
    /// CompensationPackDummyId items should not be buyable from the cash shops
    /// and thus should not appear in the cash shop.
    /// Also the item must have an NC Price.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool IsCashShopItem(ItemDescription item)
    {
        // The tutorial pants are allowed even without an NC price so the guided purchase can list
        // them.
        return item.IsNcItem() || item.ItemId.Equals(TUTORIAL_PANTS_ID);
    }
    #endregion
}
