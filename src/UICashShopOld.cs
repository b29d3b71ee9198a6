using System;
using UnityEngine;
using A2m.Server;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Premium shop window. Items are bucketed once per tab in Start, and each tab change or search
/// rebuilds a Vendor from the current tab's list.
/// </summary>
public class UICashShopOld : UITrade2NPCOld
{
    /// <summary>
    /// Discount items take three of these slots, leaving six regular items per page.
    /// </summary>
    const int NB_ITEMS_PER_PAGE = 9;
    const int NB_ITEMS_IN_NEW_TAB = 27;

    public GameObject FilterPrefab;

    /// <summary>
    /// Contains the button textures normal background. The order is the following: Popular Items, New Items, Trail Pass,
    /// Clothes, Consumable, Weapons, and Food.
    /// </summary>
    public Texture2D[] FilterButtonNormalBackground;
    /// <summary>
    /// Contains the button flash on click textures. The order is the following: Popular Items, New Items, Trail Pass,
    /// Clothes, Consumable, Weapons, and Food.
    /// </summary>
    public Texture2D[] FilterButtonFlashOnClick;

    /// <summary>
    /// Contains the hover FX textures. The order is the following: Popular Items, New Items, Trail Pass, Clothes, 
    /// Consumable, Weapons, and Food.
    /// </summary>
    public Texture2D[] FilterButtonHoverFX;

    public Texture2D[] FilterButtonInspIcon;

    public string[] FilterButtonInspText;

    public int StartFilterButtonXPosition;
    public int EndFilterButtonXPosition;
    public int FilterButtonYPosition;

    public Texture2D CashShopTitleIcon;

    string _cashShopTitle = "CashShopTitle";

    bool _searching;

    bool _openAtPlayerLevelItem;

    int _currentFilter;
    int _totalFilters;

    UIButton[] _filterButtons;

    UIContainer _playerBuyPart;
    UITextField _searchText;

    Dictionary<CashShopFilterType, List<ItemDescription>> _cashShopFilterItemList = new Dictionary<CashShopFilterType, List<ItemDescription>>();

    CashShopFilterType _startingTab;

    /// <summary>
    /// The order must match the filter button texture and inspector arrays, because a button's
    /// index is cast straight to this enum. COUNT means no tab.
    /// </summary>
    public enum CashShopFilterType
    {
        PopularItems,
        NewItems,
        TrailPasses,
        Clothes,
        Consumable,
        Weapons,
        Food,
        Ingredients,
        COUNT
    }

    /// <summary>
    /// Use this when starting the UICashShop so it automatically changes the tab to the one
    /// the item is supposed to be in and navigates to the page the item is in.
    /// </summary>
    /// <param name="itemIDToOpenAt">The Item Id of the Item to open the Cash Shop at.</param>
    public void SetItemToOpenAt(int itemIDToOpenAt)
    {
		// If the item has no tab, the current starting tab is kept.
		CashShopFilterType itemTab = GetItemFilterType(GameGlobals.ItemHandler.GetItemFromId(itemIDToOpenAt));
		SetItemToOpenAt(itemIDToOpenAt, itemTab != CashShopFilterType.COUNT ? itemTab : _startingTab);
    }

    /// <summary>
    /// Use this when starting the UICashShop so it automatically changes the tab to the one
    /// the item is supposed to be in and navigates to the page the item is in.
    /// </summary>
    /// <param name="itemIDToOpenAt">The Item Id of the Item to open the Cash Shop at.</param>
    /// <param name="startingTab">The tab to open the cash shop at. We did this because the filtering would always be set to whatever tab
    /// the item is in.</param>
    public void SetItemToOpenAt(int itemIDToOpenAt, CashShopFilterType startingTab)
    {
        ItemDescription toOpenAt = GameGlobals.ItemHandler.GetItemFromId(itemIDToOpenAt);

        // Verify that the item exists before we try to navigate the UI to said item.
        if (toOpenAt != null)
        {
            // Consumed and reset to zero by OpenAtSpecificPage once the page is chosen.
            _addPaperDollItemId = itemIDToOpenAt;

            SetStartingTab(startingTab);
        }
    }

    /// <summary>
    /// Sets the starting tab for this Cash Shop instance. This is different usually than what
    /// is in the _currentFilter field since the SetItemToOpenAt() function will also change the filter
    /// and may be set to something other than what the player desires.
    /// </summary>
    /// <param name="startingTab"></param>
    public void SetStartingTab(CashShopFilterType startingTab)
    {
        _startingTab = startingTab;
    }

    protected override void Start()
    {
        GameGlobals.LocalizationHandler.GetUIText(_cashShopTitle, out _cashShopTitle);
        VendorCatalogsXML.CashShop currentCashShop = GameFlow.VendorCatalogsXML.GetCurrentCashShop();
		// A missing current shop gives empty tabs rather than a null list.
		SortItemsByFilter(currentCashShop != null ? currentCashShop.VendorCatalogIds : new List<int>());
        _playerBuyPart = transform.parent.FindChild("PlayerBuypart").GetComponent<UIContainer>();
        _searchText = transform.FindChild("SearchText").GetComponent<UITextField>();
        // The number of tabs comes from the texture array length, so every per-button array must
        // have at least this many entries.
        _totalFilters = FilterButtonNormalBackground.Length;
        _filterButtons = new UIButton[_totalFilters];

        // Buttons must exist before UpdateFilter, which selects one of them; _searchText must also
        // be set by then, since UpdateFilter clears it.
        PlaceFilterButtons();
        
        UpdateFilter((int)_startingTab);
        base.Start();

        _uiMenu = GameFlow.HUDWindow.CashShop;
    }

    /// <summary>
    /// Sorts the items based on the filter type of the cash shop.
    /// For the New Items tab, we keep only the first NB_ITEMS_IN_NEW_TAB items.
    /// </summary>
    protected override void SortItems(List<ItemDescription> itemList)
    {
        // Only a full tab list reaches this sort. The search path removes items from a vendor
        // built on the same list.
        switch ((CashShopFilterType)_currentFilter)
        {
            case CashShopFilterType.NewItems:
                itemList.Sort(new CashShopNewTabItemSorterOld());
                // If we have more items than this, remove them
                if (itemList.Count > NB_ITEMS_IN_NEW_TAB)
                {
                    // Example: 40 items sorted newest first keeps indices 0 to 26 and drops the
                    // last 13.
                    itemList.RemoveRange(NB_ITEMS_IN_NEW_TAB, itemList.Count - NB_ITEMS_IN_NEW_TAB);
                }
                break;
            case CashShopFilterType.TrailPasses:
                itemList.Sort(new TrailKeyTabItemSorterOld());
                break;
            // SortItemsByFilter already filled this list in best-seller order.
            case CashShopFilterType.PopularItems:
                // It is already sorted
                break;
            default:
                base.SortItems(itemList);
                break;
        }
    }

    /// <summary>
    /// Sorts the items depending on which filter it is supposed to go into. The filters are
    /// Popular, New, Trail Passes, Clothing, Consumables, Gear, and Food.
    /// </summary>
    /// <param name="vendorCatalogIds">The items to catalog by filter type</param>
    private void SortItemsByFilter(List<int> vendorCatalogIds)
    {
        // Keeps only premium-currency items, each once, in catalog order. Duplicates, unknown ids
        // and other currencies are logged and skipped.
        List<ItemDescription> cashShopItemList = new List<ItemDescription>();

        // Get all the items (that have premium a currency attached to it)from the listed vendor catalog ids
        foreach (int vendorCatalogId in vendorCatalogIds)
        {
            // Get the item IDs from the vendor catalog
            foreach (int itemId in GameFlow.VendorCatalogsXML.GetVendorItemList(vendorCatalogId))
            {
                ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(itemId);

                // Verify that the item exists (was found by GetItemFromId()) and the item is part of the list and the item's currency is premium.
                if (item != null)
                {
                    if (!cashShopItemList.Contains(item))
                    {
                        if (item.Currency == CurrencyType.NONPURCHASABLE_COINS)
                        {
                            cashShopItemList.Add(item);
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("ERROR : UICashShop.cs::SortItemsByFilter() : The following item ID is not an item with a NC currency. Item ID: {0}.", item.ItemId));
                        }
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("ERROR : UICashShop.cs::SortItemsByFilter() : The following item ID was already added in the cash shop ite list. Item ID: {0}.", itemId));
                    }
                }
                else
                {
                    Debug.LogWarning(string.Format("ERROR : UICashShop.cs::SortItemsByFilter() : The following item ID was not valid (not found by GetItemFromId()). Item ID: {0}.", itemId));
                }
            }
        }

        // Create a List<ItemDescription> for each catalog type
        for (int i = 0; i < (int)CashShopFilterType.COUNT; ++i)
        {
            // Every tab gets a list, even an empty one, so lookups by tab never miss.
            _cashShopFilterItemList.Add((CashShopFilterType)i, new List<ItemDescription>());
        }

        // Cycle through each item in the cash shop
        ulong latestDateTime = 0;
        foreach (ItemDescription item in cashShopItemList)
        {
            // Check if this item has a released data time newer than our records, and if so, set the new time.
            if (item.ConvertReleaseDateToSeconds() > latestDateTime)
            {
                latestDateTime = item.ConvertReleaseDateToSeconds();
            }

            // Add this item to the list ot items for its filter type
            CashShopFilterType type = GetItemFilterType(item);
            if (type != CashShopFilterType.COUNT)
            {
                _cashShopFilterItemList[type].Add(item);
            }
            else
            {
                Debug.LogWarning(string.Format("ERROR : UICashShop.cs::SortItemsByFilter() : The following item was not set in the cash shop since no valid category was found to put it into. Item ID: {0}, Item Name: {1}, Item Category: {2}, Item Subcategory: {3}, Item Inventory Category: {4}.", item.ItemId, item.ItemName, item.CategoryId, item.SubCategoryId, item.InventoryCategoryID));
            }
        }

        // The new filter gets all the items; the popular filter gets the best sellers of the first page
        // (only items that were sold at least once).
        _cashShopFilterItemList[CashShopFilterType.NewItems] = cashShopItemList.GetRange(0, cashShopItemList.Count);
        cashShopItemList.Sort(new MostPopularItemSorterOld());
        // At most one page (9) of best sellers goes into the popular tab, and items never sold are
        // left out.
        for (int i = 0; i < NB_ITEMS_PER_PAGE; i++)
        {
            if (i < cashShopItemList.Count
                && cashShopItemList[i].SellCount > 0)
            {
                _cashShopFilterItemList[CashShopFilterType.PopularItems].Add(cashShopItemList[i]);
            }
        }
    }

    /// <summary>
    /// Gets the filter type for the given item. If no filter type is found for the item,
    /// COUNT is returned.
    /// </summary>
    CashShopFilterType GetItemFilterType(ItemDescription item)
    {
        // If the item is valid, then find its filter type.
        CashShopFilterType type = CashShopFilterType.COUNT;
        if (item != null)
        {
            // The order of these checks decides ties: a usable weapon with a consumable action
            // still goes to Weapons. Usable items that match nothing else fall back to Food.
            // TIMED_ITEM and COMBO stay COUNT and are never shown.
            switch (item.InventoryCategoryID)
            {
                case ItemFilterCategory.USABLE:
                    if (item.SubCategoryId == ItemSubCategory.LOOTABLE_CASH)
                    {
                        type = GetSuperPackType(item);
                    }
                    else if (item.SubCategoryId == ItemSubCategory.CONSUMABLE)
                    {
                        type = CashShopFilterType.Consumable;
                    }
                    else if (item.SubCategoryId == ItemSubCategory.LOOTABLE)
                    {
                        type = GetLootableType(item);
                    }
                    else if (item.SubCategoryId == ItemSubCategory.WEAPON || 
                        item.ItemActionType == ItemActionType.TossableItem)
                    {
                        type = CashShopFilterType.Weapons;
                    }
                    else if (item.ItemActionType == ItemActionType.Consumable ||
                             item.ItemActionType == ItemActionType.Drink)
                    {
                        type = CashShopFilterType.Consumable;
                    }
                    else if ((item.CategoryId != ItemCategory.SPECIAL && item.InventoryCategoryID == ItemFilterCategory.INGREDIENT))
                    {
                        type = CashShopFilterType.Ingredients;
                    }
                    else
                    {
                        type = CashShopFilterType.Food;
                    }
                    break;
                case ItemFilterCategory.HATS:
                case ItemFilterCategory.COSTUMES:
                case ItemFilterCategory.CLOTHING:
                    type = CashShopFilterType.Clothes;
                    break;
                case ItemFilterCategory.INGREDIENT:
                    // Ingredients are their own catagory beacause
                    // a tip tells the user there is ingredients for sale.
                    type = CashShopFilterType.Ingredients;
                    break;
                case ItemFilterCategory.TRAILS:
                    type = CashShopFilterType.TrailPasses;
                    break;
                case ItemFilterCategory.WEAPON:
                    type = CashShopFilterType.Weapons;
                    break;
                case ItemFilterCategory.TIMED_ITEM:
                case ItemFilterCategory.COMBO:
                    break;
            }
        }

        return type;
    }

	private CashShopFilterType GetLootableType(ItemDescription item)
	{
		return GetItemPackType(GameFlow.VendorCatalogsXML.GetLootableItemsID(item.LootId));
	}

	private CashShopFilterType GetSuperPackType(ItemDescription item)
	{
		return GetItemPackType(GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(item.ItemId));
	}

	/// <summary>
	/// A pack goes to the tab that holds more than half of its known contents; otherwise it goes to
	/// Consumable. Example: 3 clothes and 1 weapon gives 0.75, so Clothes; 2 and 2 gives 0.5, so
	/// Consumable.
	/// </summary>
	private CashShopFilterType GetItemPackType(List<int> itemList)
	{
		CashShopFilterType type = CashShopFilterType.COUNT;
		Dictionary<CashShopFilterType, int> catalogDistribution = new Dictionary<CashShopFilterType, int>();

		foreach (int id in itemList)
		{
			ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(id);
			if (item != null)
			{
				// A pack that holds another pack recurses through GetItemFilterType.
				CashShopFilterType itemType = GetItemFilterType(item);
				if (itemType != CashShopFilterType.COUNT)
				{
					if (catalogDistribution.ContainsKey(itemType))
					{
						++catalogDistribution[itemType];
					}
					else
					{
						catalogDistribution.Add(itemType, 1);
					}
				}
			}
		}

		int highestCatalogCount = 0;
		int totalItemCount = 0;
		foreach (CashShopFilterType catalog in catalogDistribution.Keys)
		{
			// Check to see if this catalog has the most items, set it to the catalog if it does
			if (catalogDistribution[catalog] > highestCatalogCount)
			{
				highestCatalogCount = catalogDistribution[catalog];
				type = catalog;
			}

			// Add this catalog's item count to the total item count
			totalItemCount += catalogDistribution[catalog];
		}

		// For an empty or unknown pack this is 0/0, which gives NaN. The test against 0.5 then
		// fails, so the pack falls back to Consumable.
		float highestRatio = (float)highestCatalogCount / totalItemCount;
		return (highestRatio > 0.5f) ? type : CashShopFilterType.Consumable;
	}

    protected override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    /// <summary>
    /// Called by name through the button's MessageOnClick; the string is the button index set in
    /// PlaceFilterButtons.
    /// </summary>
    private void ChangeFilter(string filterIndex)
    {
        GameFlow.HUDWindow.PlayUISound("OnScroll");
        UpdateFilter(Int32.Parse(filterIndex));
    }

    /// <summary>
    /// Switching tabs always drops any search and clears the search field.
    /// </summary>
    private void UpdateFilter(int newFilter)
    {
        StopFlasingButton();
        _currentFilter = newFilter;
        _searching = false;
        _searchText.SetText(string.Empty);

        UpdateItems();
    }

    private void UpdateItemsForFilter()
    {
        Vendor vendor = new Vendor(_cashShopTitle, _cashShopFilterItemList[(CashShopFilterType)_currentFilter]);

        for (int i = 0; i < _filterButtons.Length; i++)
        {
            if (_filterButtons[i] != null)
            {
                _filterButtons[i].ButtonSelection(i == _currentFilter);
            }
        }

        // Every tab except New opens at the page matching the player's level; New opens on its
        // first page.
        _openAtPlayerLevelItem = _currentFilter != (int)CashShopFilterType.NewItems;
        UpdateVendorList(vendor, NPCController.NPCStatus.Dialog);
        _vendorIcon.Style.normal.background = CashShopTitleIcon;
    }

    private void PlaceFilterButtons()
    {
        // Buttons are spread evenly from start to end X. With a single filter this divides by
        // zero.
        int offsetFilterButtons = (EndFilterButtonXPosition - StartFilterButtonXPosition) / (_totalFilters - 1);

        for (int i = 0; i < _totalFilters; i++)
        {
            GameObject filterButton = (GameObject)Instantiate(FilterPrefab, Vector3.zero, Quaternion.identity);

            filterButton.transform.parent = _playerBuyPart.transform;

            UIInspector inspector = filterButton.GetComponent<UIInspector>();
            inspector.InspectName = FilterButtonInspText[i];
            inspector.InspectIcon = FilterButtonInspIcon[i];

            UIButton button = filterButton.GetComponent<UIButton>();

            button.MessageOnClick = "ChangeFilter";
            button.MessageDataOnClick = i.ToString();
            button.ChangeNormalBackground(FilterButtonNormalBackground[i]);
            button.SelectionFX = FilterButtonHoverFX[i];
            button.FlashOnClick = FilterButtonFlashOnClick[i];
            button.HoverFX = FilterButtonHoverFX[i];

            button.RenderWindow.WindowParams.x = StartFilterButtonXPosition + (offsetFilterButtons * i);
            button.RenderWindow.WindowParams.y = FilterButtonYPosition;

            _filterButtons[i] = button;
        }

        _playerBuyPart.UpdateChilds();
    }

    /// <summary>
    /// An empty field ends search mode and shows the whole tab again.
    /// </summary>
    private void Search()
    {
        // Removes the new lines if the input field keeps them by mistake
        if (_searchText.GetText().Contains("\n"))
        {
            _searchText.SetText(_searchText.GetText().Replace("\n", string.Empty));
            _searchText.ForceCursorToEnd();
        }

        _searching = _searchText.GetText() != string.Empty;
        UpdateItems();
    }

    private void UpdateItemsForSearch()
    {
        Vendor vendor = new Vendor(_cashShopTitle, _cashShopFilterItemList[(CashShopFilterType)_currentFilter]);

        string keyInput = _searchText.GetText().ToLower();

        foreach (ItemDescription item in _cashShopFilterItemList[(CashShopFilterType)_currentFilter])
        {
            // This is a case-insensitive substring match, and an empty key matches every item.
            // Items are removed from the vendor copy, not from the tab list.
            if (!item.ItemName.ToLower().Contains(keyInput.ToLower()))
            {
                vendor.RemoveItemFromLists(item.ItemId);
            }
        }

        UpdateVendorList(vendor, NPCController.NPCStatus.Dialog);
        _vendorIcon.Style.normal.background = CashShopTitleIcon;
    }
	
    protected override void Update()
    {
        base.Update();
        // Removes the new lines if the input field keeps them by mistake
        _searchText.Text = _searchText.Text.Replace(System.Char.ConvertFromUtf32(10), string.Empty);

        if (_searchText != null && GameGlobals.FocusTextField == _searchText.gameObject && GameFlow.HUDWindow.InputController.HasBeenPressed("Enter"))
        {
            Search();
        }
	}

    private void UpdateItems()
    {
        if (_searching)
        {
            UpdateItemsForSearch();
        }
        else
        {
            UpdateItemsForFilter();
        }
    }

    protected override void BuyItems(Dictionary<int,int> sellItem)
    {
        GameGlobals.CashShopHandler.BuyItems(Cashshop.NC, sellItem);
        Analytics.Purchases.OnNcItemPurchase("NCMall", sellItem);
    }

    protected override Texture2D GetBackgroundTexture(Vendor vendor)
    {
       // Background 0 is for pages that show discounts, background 1 for pages without them.
       return BackgroundVendor[vendor.DiscountItemList.Count > 0 ? 0 : 1];
    }

    protected override int GetNumberOfRegularItemsPerPage(Vendor vendor)
    {
        return vendor.DiscountItemList.Count > 0 ? NB_ITEMS_PER_PAGE - 3 : NB_ITEMS_PER_PAGE;
    }

    protected override void Reinitialize()
    {
        ResetItems(false);
    }

    /// <summary>
    /// Returns the item id, not a page number, when opening at a specific item. Both open requests
    /// are one-shot and reset here.
    /// </summary>
    protected override int OpenAtSpecificPage(int indexSection)
    {
        int itemPageNumber = 0;
        if (_addPaperDollItemId != 0)
        {
            if (OpenAtSpecificItemPage(indexSection))
            {
                Proceed(_addPaperDollItemId.ToString());
                itemPageNumber = _addPaperDollItemId;
            }
        }
        else if (_openAtPlayerLevelItem)
        {
            OpenAtMonkeyLevelPage(indexSection);
        }
        _addPaperDollItemId = 0;
        _openAtPlayerLevelItem = false;

        return itemPageNumber;
    }

    private bool OpenAtSpecificItemPage(int indexSection)
    {
        bool openAtSpecificItemPage = false;
        int itemIdPageNumber = 0;
        for (int i = 0; i < GetItemList(indexSection).Count; i++)
        {
            if (GetItemList(indexSection)[i].ItemId == _addPaperDollItemId)
            {
                itemIdPageNumber = i;
                openAtSpecificItemPage = true;
                break;
            }
        }
        // If the item is not found the index stays 0, so the first page is shown. Example with 9
        // per page: index 20 gives page 2.
        _currentPage[indexSection] = itemIdPageNumber / GetDisplayedPerpage(indexSection);

        return openAtSpecificItemPage;
    }

    /// <summary>
    /// Opens at the page of the first item whose required level is at least the player's level. If
    /// there is none, it opens at the last item's page, or at page 0 when the first and last
    /// required levels are equal or the list is empty.
    /// </summary>
    private void OpenAtMonkeyLevelPage(int indexSection)
    {
        int playerGlobalLevel = ((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel;

        int globalPageRequiredLevel = -1;
        for (int i = 0; i < GetItemList(indexSection).Count; i++)
        {
            if (GetItemList(indexSection)[i].LevelRequired >= playerGlobalLevel)
            {
                globalPageRequiredLevel = i;
                break;
            }
        }

        // If we didn'T find it
        if (globalPageRequiredLevel == -1)
        {
            // We at least make sure that the vendor doesn't have the case where all required level are the same (e.g. rumble that is 1 sometime)
            if (GetItemList(indexSection).Count > 0 &&
                GetItemList(indexSection)[0].LevelRequired != GetItemList(indexSection)[GetItemList(indexSection).Count - 1].LevelRequired)
            {
                globalPageRequiredLevel = GetItemList(indexSection).Count - 1;
            }
            else
            {
                globalPageRequiredLevel = 0;
            }
        }
        _currentPage[indexSection] = globalPageRequiredLevel / GetDisplayedPerpage(indexSection);
    }
}
