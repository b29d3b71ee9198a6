/*
 * Shows a paged grid of catalog items for one item category at a time and reports the picked item
 * to the chat components. Start loads the category's items from the item handler and caches the
 * slot and filter widgets. It then runs UpdateFilter, which rebuilds _itemsFiltered from _items
 * through UpdateList and redraws through DrawItems. ChangePage steps pages or cycles categories,
 * resetting _filters and reloading _items, while SelectFilter toggles one subcategory flag. Start
 * blocks free chat when it is active, and QuitChatTrade unblocks it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Chat/UIChatTrade")]
public class UIChatTrade : MonoBehaviour
{
    /// <summary>
    /// Indexed by category: 0 for Consumables, 1 for Clothes and 2 for Crafting, as used in Start
    /// and ChangePage, so at least three entries are needed.
    /// </summary>
    public Texture2D[] Backgrounds;

    /// <summary>
    /// Zero-based page of _itemsFiltered; ChangePage wraps it between 0 and _itemsFiltered.Count /
    /// 24.
    /// </summary>
    private int _indexPage;
    private ItemCategory _indexCategory = ItemCategory.Consumables;
    /// <summary>
    /// One on/off flag per filter button of the current category, indexed like that category's
    /// button array. It is sized 3 for Consumables and Crafting and 10 for Clothes, and all flags
    /// are true after every category change.
    /// </summary>
    private bool[] _filters;
    /// <summary>
    /// Items of the current category as returned by the item handler, before subcategory filtering.
    /// </summary>
    private List<ItemDescription> _items = new List<ItemDescription>();
    private List<ItemDescription> _itemsFiltered = new List<ItemDescription>();

    /// <summary>
    /// Parallel per-slot widget arrays for the 24 grid slots of a page; entry k of each belongs to
    /// the same slot.
    /// </summary>
    private UIContainer[] _catalogItemContainer = new UIContainer[24];
    private UIButton[] _catalogItemButton = new UIButton[24];
    private UILabel[] _catalogItemRarity = new UILabel[24];
    private UIItemInspector[] _catalogItemInspect = new UIItemInspector[24];

    /// <summary>
    /// Item id of the highlighted item, compared against button click data; -1 means nothing is
    /// selected.
    /// </summary>
    private int _indexSelected = -1;

    /// <summary>
    /// Localization keys, in the same order as the category indices used for Backgrounds and
    /// _categoryFilter.
    /// </summary>
    private static string[] _categories = new string[] { "CONSUMABLES", "CLOTHES", "CRAFTING" };
    private UILabel _background;
    /// <summary>
    /// Filter panels for Consumables, Clothes and Crafting in that order; after a category change
    /// only the current one is displayed.
    /// </summary>
    private UIContainer[] _categoryFilter = new UIContainer[3];
    /// <summary>
    /// Filter buttons per category, each stored at the index given by its own click data, so that
    /// data must be 0 to 9 for clothes and 0 to 2 for the others.
    /// </summary>
    private UIButton[] _clothesFilter = new UIButton[10];
    private UIButton[] _collectibleFilter = new UIButton[3];
    private UIButton[] _craftingFilter = new UIButton[3];
    private UILabel _categoryLabel;
    /// <summary>
    /// Localized category names keyed by the _categories entries; stays null if the lookup in Start
    /// fails.
    /// </summary>
    private Dictionary<string, string> _localizedCategorySymbols;

    private List<CurrencyType> _acceptCurrencyTypes = new List<CurrencyType>();
    private List<ItemBinding> _acceptItemBindings = new List<ItemBinding>();
    private List<ItemCategory> _acceptItemCategory = new List<ItemCategory>();
    private List<ProductionStatus> _acceptProductionStatus = new List<ProductionStatus>();

    public UIChatTrade()
    {
    }

    private void Start()
    {
        // These criteria are filled once here and reused for every reload in ChangePage.
        _acceptCurrencyTypes.Add(CurrencyType.A2mCoins);
        _acceptItemBindings.Add(ItemBinding.NoBinding);
        _acceptItemCategory.Add(ItemCategory.Consumables);
        _acceptItemCategory.Add(ItemCategory.Clothes);
        _acceptItemCategory.Add(ItemCategory.Crafting);
        _acceptProductionStatus.Add(ProductionStatus.Enabled);

        /// Load items
        _items = GameGlobals.ItemHandler.GetItemsDescription(_indexCategory, _acceptCurrencyTypes, _acceptItemBindings, _acceptItemCategory, _acceptProductionStatus);

        /// Base Widgets
        UIContainer shopContainer = transform.FindChild("CatalogContainer").GetComponent<UIContainer>();
        _background = transform.FindChild("Background").GetComponent<UILabel>();

        /// Catalog Widgets
        int cnt = 0;
        // Each button under the catalog container fills the next slot, and its parent container
        // holds the rarity label. More than 24 buttons would run past the slot arrays.
        foreach (UIButton button in shopContainer.GetComponentsInChildren<UIButton>())
        {
            _catalogItemContainer[cnt] = button.transform.parent.GetComponent<UIContainer>();
            _catalogItemButton[cnt] = button;
            _catalogItemRarity[cnt] = _catalogItemContainer[cnt].GetComponentInChildren<UILabel>();
            _catalogItemInspect[cnt] = button.GetComponent<UIItemInspector>();
            cnt++;
        }

        /// Filters
        _categoryFilter[0] = transform.FindChild("ToggleConsumables").GetComponent<UIContainer>();
        _categoryFilter[1] = transform.FindChild("ToggleClothes").GetComponent<UIContainer>();
        _categoryFilter[2] = transform.FindChild("ToggleCrafting").GetComponent<UIContainer>();

        // Filter buttons are placed by parsing their click data, so each must carry an integer
        // within its array's bounds.
        foreach (UIButton button in _categoryFilter[0].GetComponentsInChildren<UIButton>())
        {
            _collectibleFilter[int.Parse(button.MessageDataOnClick)] = button;
        }
        foreach (UIButton button in _categoryFilter[1].GetComponentsInChildren<UIButton>())
        {
            _clothesFilter[int.Parse(button.MessageDataOnClick)] = button;
        }
        foreach (UIButton button in _categoryFilter[2].GetComponentsInChildren<UIButton>())
        {
            _craftingFilter[int.Parse(button.MessageDataOnClick)] = button;
        }

        // Consumables is the starting category, so there are three filters, all enabled.
        _filters = new bool[3];
        for (int i = 0; i < _filters.Length; i++)
        {
            _filters[i] = true;
        }

        _background.Style.normal.background = Backgrounds[0];
        _categoryLabel = transform.FindChild("Category").GetComponent<UILabel>();

        // Builds _itemsFiltered before the grid is drawn, since DrawItems reads it.
        UpdateFilter();
        DrawItems();

        // Free chat is blocked only when the chat menu exists and free chat is on; QuitChatTrade
        // reverses this under the same checks.
        if(GameFlow.HUDWindow.Chat.Menu != null)
        {
            if(GameFlow.ChatManager.FreeChatActive)
            {
                GameFlow.HUDWindow.Chat.Menu.GetComponent<UIChatLog>().BlockFreeChat(true);
            }
        }

        List<string> localizations = new List<string>();
        localizations.Add(_categories[0]);
        localizations.Add(_categories[1]);
        localizations.Add(_categories[2]);
        string[] loacalizationText = new string[3];

        // The category label is set only when all three localized strings are returned.
        if (GameGlobals.LocalizationHandler.GetUIText(localizations, out loacalizationText))
        {
            _localizedCategorySymbols = new Dictionary<string, string>();
            _localizedCategorySymbols.Add(_categories[0], loacalizationText[0]);
            _localizedCategorySymbols.Add(_categories[1], loacalizationText[1]);
            _localizedCategorySymbols.Add(_categories[2], loacalizationText[2]);

            if (_indexCategory == ItemCategory.Consumables)
            {
                _categoryLabel.SetText(_localizedCategorySymbols[_categories[0]]); 
            }
            else if (_indexCategory == ItemCategory.Clothes)
            { 
                _categoryLabel.SetText(_localizedCategorySymbols[_categories[1]]); 
            }
            else if (_indexCategory == ItemCategory.Crafting)
            { 
                _categoryLabel.SetText(_localizedCategorySymbols[_categories[2]]); 
            }
        }
    }

    /// <summary>
    /// page is a command code: 0 is previous page, 1 next page, 2 next category and 3 previous
    /// category; any other value only plays the sound.
    /// </summary>
    public void ChangePage(string page)
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");

        switch (int.Parse(page))
        {
            case 0:
                _indexPage--;
                if (_indexPage < 0)
                    _indexPage = _itemsFiltered.Count / 24;
                DrawItems();
                break;

            case 1:
                _indexPage++;
                // Moving past the last index wraps the page back to 0.
                if (_indexPage > ((_itemsFiltered.Count / 24)))
                    _indexPage = 0;
                DrawItems();
                break;

            case 2:
                // Cycles Consumables to Clothes to Crafting and back to Consumables. Each step
                // hides the old filter panel, shows the new one, re-enables all filters and swaps
                // the background and label.
                if (_indexCategory == ItemCategory.Consumables)
                {
                    _indexCategory = ItemCategory.Clothes;
                    _categoryFilter[0].SetDisplay(false);
                    _categoryFilter[1].SetDisplay(true);
                    // Clothes has ten filter buttons, so its flag array is sized to match
                    // _clothesFilter.
                    _filters = new bool[10];
                    for (int i = 0; i < _filters.Length; i++)
                    {
                        _filters[i] = true;
                    }
                    _background.Style.normal.background = Backgrounds[1];
                    _categoryLabel.SetText(_localizedCategorySymbols[_categories[1]]);
                }
                else if (_indexCategory == ItemCategory.Clothes)
                {
                    _indexCategory = ItemCategory.Crafting;
                    _categoryFilter[1].SetDisplay(false);
                    _categoryFilter[2].SetDisplay(true);
                    _filters = new bool[3];
                    for (int i = 0; i < _filters.Length; i++)
                    {
                        _filters[i] = true;
                    }
                    _background.Style.normal.background = Backgrounds[2];
                    _categoryLabel.SetText(_localizedCategorySymbols[_categories[2]]);
                }
                else if (_indexCategory == ItemCategory.Crafting)
                {
                    _indexCategory = ItemCategory.Consumables;
                    _categoryFilter[2].SetDisplay(false);
                    _categoryFilter[0].SetDisplay(true);
                    _filters = new bool[3];
                    for (int i = 0; i < _filters.Length; i++)
                    {
                        _filters[i] = true;
                    }
                    _background.Style.normal.background = Backgrounds[0];
                    _categoryLabel.SetText(_localizedCategorySymbols[_categories[0]]);
                }

                // Reloads the items for the new category and returns to the first page;
                // UpdateFilter then rebuilds the filtered list and redraws.
                _items = GameGlobals.ItemHandler.GetItemsDescription(_indexCategory, _acceptCurrencyTypes, _acceptItemBindings, _acceptItemCategory, _acceptProductionStatus);
                _indexPage = 0;
   
                UpdateFilter();
                break;

            case 3:
                // Same steps as case 2 with the cycle reversed: Consumables goes to Crafting,
                // Crafting to Clothes and Clothes to Consumables.
                if (_indexCategory == ItemCategory.Clothes)
                {
                    _indexCategory = ItemCategory.Consumables;
                    _categoryFilter[1].SetDisplay(false);
                    _categoryFilter[0].SetDisplay(true);
                    _filters = new bool[3];
                    for (int i = 0; i < _filters.Length; i++)
                    {
                        _filters[i] = true;
                    }
                    _background.Style.normal.background = Backgrounds[0];
                    _categoryLabel.SetText(_localizedCategorySymbols[_categories[0]]);
                }
                else if (_indexCategory == ItemCategory.Crafting)
                {
                    _indexCategory = ItemCategory.Clothes;
                    _categoryFilter[2].SetDisplay(false);
                    _categoryFilter[1].SetDisplay(true);
                    _filters = new bool[10];
                    for (int i = 0; i < _filters.Length; i++)
                    {
                        _filters[i] = true;
                    }
                    _background.Style.normal.background = Backgrounds[1];
                    _categoryLabel.SetText(_localizedCategorySymbols[_categories[1]]);
                }
                else if (_indexCategory == ItemCategory.Consumables)
                {
                    _indexCategory = ItemCategory.Crafting;
                    _categoryFilter[0].SetDisplay(false);
                    _categoryFilter[2].SetDisplay(true);
                    _filters = new bool[3];
                    for (int i = 0; i < _filters.Length; i++)
                    {
                        _filters[i] = true;
                    }
                    _background.Style.normal.background = Backgrounds[2];
                    _categoryLabel.SetText(_localizedCategorySymbols[_categories[2]]);
                }

                _items = GameGlobals.ItemHandler.GetItemsDescription(_indexCategory, _acceptCurrencyTypes, _acceptItemBindings, _acceptItemCategory, _acceptProductionStatus);
                _indexPage = 0;

                UpdateFilter();
                break;
        }
    }

    /// <summary>
    /// Fills the 24 slots with filtered items from index _indexPage * 24 up to, but not including,
    /// (_indexPage + 1) * 24. For example, page 1 covers items 24 to 47 in slots 0 to 23.
    /// </summary>
    private void DrawItems()
    {
        int indexContainer = 0;

        for (int i = _indexPage * 24; i < ((_indexPage + 1) * 24); i++)
        {
            // Slots past the end of the filtered list are hidden.
            if (i >= _itemsFiltered.Count)
            {
                _catalogItemContainer[indexContainer].SetDisplay(false);
                indexContainer++;
            }

            else
            {
                _catalogItemContainer[indexContainer].SetDisplay(true);
                _catalogItemButton[indexContainer].Content.image = GameFlow.IconBankManager.GetItemIcon(_itemsFiltered[i].PrefabName);
                // RarityId is one-based while the HUD rarity background array is zero-based, so
                // rarity 1 uses entry 0.
                _catalogItemRarity[indexContainer].Content.image = GameFlow.HUDWindow.ItemRarityBackground[_itemsFiltered[i].RarityId - 1];
                // A click sends SelectItem with the item id as data. The item name is carried in
                // the double-click data so that SelectItem can read it back from the button.
                _catalogItemButton[indexContainer].MessageOnClick = "SelectItem";
                _catalogItemButton[indexContainer].MessageDataOnClick = _itemsFiltered[i].ItemId.ToString();
                _catalogItemButton[indexContainer].MessageDataOnDoubleClick = _itemsFiltered[i].ItemName;
                _catalogItemInspect[indexContainer].SetItem(_itemsFiltered[i]);
                indexContainer++;
            }
        }

        // Restores the highlight on whichever slot now shows the selected item id. Every catalog
        // button's click data must parse as an integer, including the data of hidden slots.
        foreach (UIButton button in _catalogItemButton)
        {
            if (int.Parse(button.MessageDataOnClick, System.Globalization.CultureInfo.InvariantCulture) == _indexSelected)
                button.ButtonSelection(true);

            else
                button.ButtonSelection(false);
        }
    }

    #region Inner Functions

    /// <summary>
    /// indexString is an item id taken from a slot button's click data, not a slot index. The
    /// method clears the previous highlight, highlights the matching button and takes its item
    /// name.
    /// </summary>
    private void SelectItem(string indexString)
    {
        string itemName = string.Empty;

        foreach (UIButton button in _catalogItemButton)
        {
            if (int.Parse(button.MessageDataOnClick, System.Globalization.CultureInfo.InvariantCulture) == _indexSelected)
                button.ButtonSelection(false);

            // Case-insensitive string match against the button's click data; if no button matches,
            // itemName stays empty.
            if (string.Compare(button.MessageDataOnClick, indexString, true) == 0)
            {
                button.ButtonSelection(true);
                itemName = button.MessageDataOnDoubleClick;
            }
        }

        // The id is stored even when no name was found, so DrawItems can re-highlight it after a
        // page change.
        _indexSelected = int.Parse(indexString, CultureInfo.InvariantCulture);

        // Both chat components are told about the choice only when the chat menu exists and a name
        // was found.
        if (GameFlow.HUDWindow.Chat.Menu != null)
            if (itemName != string.Empty)
            {
                GameFlow.HUDWindow.Chat.Menu.GetComponent<UIChatLog>().ChangeItemCatalog(itemName, _indexSelected);
                GameFlow.HUDWindow.Chat.Menu.GetComponent<UICanChat>().ChangeItemCatalog(itemName, _indexSelected);
            }
    }

    /// <summary>
    /// Marks each filter button of the current category as selected or not from _filters, then
    /// rebuilds and redraws the grid. _filters must not be longer than the chosen button array.
    /// </summary>
    private void UpdateFilter()
    {
        UIButton[] buttons = null;

        if (_indexCategory == ItemCategory.Clothes)
            buttons = _clothesFilter;

        else if (_indexCategory == ItemCategory.Consumables)
            buttons = _collectibleFilter;

        else if (_indexCategory == ItemCategory.Crafting)
            buttons = _craftingFilter;

        for (int i = 0; i < _filters.Length; i++)
        {
            buttons[i].ButtonSelection(_filters[i]);
        }

        UpdateList();
        DrawItems();
    }

    /// <summary>
    /// indexString is the filter button's click data, the same index used to store the button in
    /// Start. Toggling returns to the first page because the length of the filtered list changes.
    /// </summary>
    public void SelectFilter(string indexString)
    {
        int index = int.Parse(indexString);
        _filters[index] = !_filters[index];
        _indexPage = 0;
        UpdateFilter();
    }

    /// <summary>
    /// Keeps each item whose subcategory equals, ignoring case, the name of an enabled filter
    /// button with Toggle removed. For example, an enabled button named ToggleX accepts items whose
    /// SubCategoryId prints as X.
    /// </summary>
    private void UpdateList()
    {
        _itemsFiltered = new List<ItemDescription>();
        UIButton[] filters = null;

        if (_indexCategory == ItemCategory.Clothes)
            filters = _clothesFilter;

        else if (_indexCategory == ItemCategory.Consumables)
            filters = _collectibleFilter;

        else if (_indexCategory == ItemCategory.Crafting)
            filters = _craftingFilter;

        // Entries for disabled filters stay null, and string.Compare ranks null below any string,
        // so they never match.
        string[] acceptedFilter = new string[filters.Length];

        for (int i = 0; i < acceptedFilter.Length; i++)
        {
            if (_filters[i] == true)
            {
                acceptedFilter[i] = filters[i].name.Replace("Toggle", string.Empty);
            }
        }

        for (int i = 0; i < _items.Count; i++)
        {
            foreach (string filter in acceptedFilter)
            {
                if (string.Compare(_items[i].SubCategoryId.ToString(), filter, true) == 0)
                {
                    _itemsFiltered.Add(_items[i]);
                    // Stops at the first match so each item is added at most once.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Unblocks free chat under the same checks Start used to block it, then closes the trade menu.
    /// </summary>
    public void QuitChatTrade()
    {
        if (GameFlow.HUDWindow.Chat.Menu != null)
        {
            if (GameFlow.ChatManager.FreeChatActive)
            {
                GameFlow.HUDWindow.Chat.Menu.GetComponent<UIChatLog>().BlockFreeChat(false);
            }
        }

        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ChatTrade);
    }

    #endregion

    private void OnDisable() { }
}
