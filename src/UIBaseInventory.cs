using System;
using System.Collections.Generic;
using System.Globalization;
using A2m;
using A2m.Server;
using UnityEngine;

/// <summary>
/// Represent the inventory windows (member and not member) in the in game UI
/// </summary>
[AddComponentMenu("UI/HUD/Windows/Inventory/UIBaseInventory")]
public abstract class UIBaseInventory : TutorialElement
{
    /// <summary>
    /// Tab buttons, indexed by item filter category
    /// </summary>
    public UIButton[] TabsButtons;
    /// <summary>
    /// Slot backgrounds (cash, premium, member, locked)
    /// </summary>
    public Texture2D[] BucketTextures;
    /// <summary>
    /// Slot hover backgrounds (cash, premium)
    /// </summary>
    public Texture2D[] BucketHoverTextures;
    /// <summary>
    /// Slot click flash textures (cash, premium)
    /// </summary>
    public Texture2D[] BucketOnClickTextures;

    /// <summary>
    /// The maximum count of one item per stack.
    /// </summary>
	public int MaxStackSize = 99;
       
    /// <summary>
    /// Array of objects of the Inventory
    /// </summary>
    protected UIContainer[] _inventoryObjectsArray;
    /// <summary>
    /// Array of buttons of the Inventory
    /// </summary>
    protected UIButton[] _inventoryBtnArray;
    /// <summary>
    /// Array of "Send gift" buttons of the Inventory
    /// </summary>
    protected UIButton[] _inventoryGiftBtnArray;
    /// <summary>
    /// Array of texts of the Inventory (quantity of item)
    /// </summary>
    protected UILabel[] _inventoryQuantityArray;
    /// <summary>
    /// Array of items' labels that contain rarity background
    /// </summary>
    protected UILabel[] _inventoryRarityArray;
    /// <summary>
    /// Array of items' labels that contain icon background
    /// </summary>
    protected UILabel[] _inventoryIconArray;
    /// <summary>
    /// Array of items' labels that contain member lock icon
    /// </summary>
    protected UILabel[] _inventoryMemberLockIconArray;
    /// <summary>
    /// Array of items' labels that contain level lock icon
    /// </summary>
    protected UILabel[] _inventoryLevelLockIconArray;
    /// <summary>
    /// Array of mouse handler component
    /// </summary>
    protected UIMouseEventsHandler[] _mouseBtnHandlerArray;

    /// <summary>
    /// The main container
    /// </summary>
    protected UIContainer _mainContainer;
    /// <summary>
    /// Reference to trash Button
    /// </summary>
    protected UIButton _trashButton;
    /// <summary>
    /// Reference to Next page Button
    /// </summary>
    protected UIButton _nextPage;
    /// <summary>
    /// Reference to Previous page Button
    /// </summary>
    protected UIButton _previousPage;
    /// <summary>
    /// Reference to counter page Label
    /// </summary>
    protected UILabel _pageCountLabel;

    /// <summary>
    /// Current index of inventory
    /// </summary>
    protected int _currentPage = 0;

    /// <summary>
    /// Whether the UI handles have already been fetched
    /// </summary>
    private bool _handlesFetched;
    /// <summary>
    /// Label displaying the bananas amount
    /// </summary>
    private UILabel _bananasLabel;
    /// <summary>
    /// Label displaying the premium currency amount
    /// </summary>
    private UILabel _zenveLinLabel;

    /// <summary>
    /// Name of sub container containing rarity information
    /// </summary>
    protected string _inventoryGridRarity = "InventoryGridRarity";
    /// <summary>
    /// Name of sub container containing quantity information
    /// </summary>
    protected string _inventoryGridQuantity = "InventoryGridQuantity";
    /// <summary>
    /// Name of sub container containing item information
    /// </summary>
    protected string _inventoryGridBtn_ = "InventoryGridBtn_";
    /// <summary>
    /// Name of sub container containing icon information
    /// </summary>
    protected string _inventoryGridIcon = "InventoryGridIcon";
    /// <summary>
    /// Name of sub container containing "Send gift" information
    /// </summary>
    protected string _inventoryGiftBtn = "InventoryGiftBtn";
    /// <summary>
    /// Name of sub container containing member information
    /// </summary>
    protected string _inventoryMemberLock = "InventoryMemberLockIcon";
    /// <summary>
    /// Name of sub container containing level information
    /// </summary>
    protected string _inventoryLevelLock = "InventoryLevelLockIcon";
    /// <summary>
    /// Name of sub container containing Page Counter information (text to localize)
    /// </summary>
    protected string _pageCount = "PageCount";

    /// <summary>
    /// Current type of inventory (Items, Wardrobe, Emote, ...)
    /// </summary>
    protected ItemFilterCategory _currentType = ItemFilterCategory.InvalidType;
    /// <summary>
    /// Last category added, always keep last inventory type for refresh purpose
    /// </summary>
    protected ItemFilterCategory _lastCategory = ItemFilterCategory.InvalidType;
    /// <summary>
    /// Current index of item selected
    /// </summary>
    protected int _selectedItemIndex = -1;
    /// <summary>
    /// Represent number of items shown in the grid
    /// </summary>
    protected int _nbOfItemBtn = 24;
    /// <summary>
    /// List of items shown in the grid
    /// </summary>
    protected List<ItemDescription> _showedList = new List<ItemDescription>();
    /// <summary>
    /// Comparator used to sort items
    /// </summary>
    protected IComparer<ItemDescription> _defaultSortComparator = new Trade2NPCVendorItemSorter();

    /// <summary>
    /// Trash message when player want to trash a item
    /// </summary>
    private string _msgTrash = "I_ITEMTRASH";
    /// <summary>
    /// Trash message when player want to trash a pet egg
    /// </summary>
    private string _msgPetTrash = "PET_ITEMTRASH";
    /// <summary>
    /// Trash message when player want to trash a premium item
    /// </summary>
    private string _msgPremiumTrash = "NC_ITEMTRASH";
    /// <summary>
    /// Trash message when player want to trash a wardorb
    /// </summary>
    private string _msgTrashWardRobeFail = "I_ITEMTRASHWARDROBE";
    
    /// <summary>
    /// Items trashed. Dictionary is item id mapped to number of items
    /// </summary>
    private Dictionary<int, int> _trashItems = new Dictionary<int, int>();

    /// <summary>
    /// This method is responsible of updates into inventory manager
    /// </summary>
    /// <param name="item">Item wich is updated in inventory manager</param>
    protected virtual void UpdateInventoryManager(ItemDescription item)
    {
        //default behavior does nothing
    }

    /// <summary>
    /// This method will use an item from the inventory
    /// </summary>
    /// <param name="prefabName">Prefab name of the item to use</param>
    public abstract void UseInventoryItem(string prefabName);

    /// <summary>
    /// Method called on start
    /// </summary>
    protected virtual void Start()
    {
        // Subscribes to cash and inventory events before the slot arrays exist, so an inventory
        // event that fires in this frame runs Refresh. That only fills slots when a category has
        // already been shown.
        AddDelegateListener();

        // Fetches the optional handles first. The slot loop below needs none of them, but
        // OnUpdateCash at the end needs the balance labels.
        FetchHandles();
        // Every per-slot array has _nbOfItemBtn entries, and index i always refers to the same
        // grid object in all of them.
        _inventoryObjectsArray = new UIContainer[_nbOfItemBtn];
        _inventoryBtnArray = new UIButton[_nbOfItemBtn];
        _inventoryGiftBtnArray = new UIButton[_nbOfItemBtn];
        _inventoryQuantityArray = new UILabel[_nbOfItemBtn];
        _inventoryRarityArray = new UILabel[_nbOfItemBtn];
        _inventoryIconArray = new UILabel[_nbOfItemBtn];
        _inventoryMemberLockIconArray = new UILabel[_nbOfItemBtn];
        _inventoryLevelLockIconArray = new UILabel[_nbOfItemBtn];
        _mouseBtnHandlerArray = new UIMouseEventsHandler[_nbOfItemBtn];
        for (int i = 0; i < _nbOfItemBtn; ++i)
        {
            // Grid objects and their buttons are numbered from 1 in the hierarchy while the arrays
            // start at 0, so slot i uses the name suffix i + 1. A missing child throws here,
            // because FindChild's result is dereferenced with no check.
            GameObject gridObject = transform.FindChild("3_ItemsSide/1_InventoryGrid/InventoryGridObject_" + (i + 1)).gameObject;
            _inventoryObjectsArray[i] = gridObject.GetComponent<UIContainer>();
            _inventoryBtnArray[i] = gridObject.transform.FindChild(_inventoryGridBtn_ + (i + 1)).GetComponent<UIButton>();
            _inventoryRarityArray[i] = gridObject.transform.FindChild(_inventoryGridRarity).GetComponent<UILabel>();
            _inventoryQuantityArray[i] = gridObject.transform.FindChild(_inventoryGridQuantity).GetComponent<UILabel>();
            _mouseBtnHandlerArray[i] = gridObject.transform.FindChild(_inventoryGridBtn_ + (i + 1)).GetComponent<UIMouseEventsHandler>();
            _inventoryIconArray[i] = gridObject.transform.FindChild(_inventoryGridIcon).GetComponent<UILabel>();
            _inventoryMemberLockIconArray[i] = gridObject.transform.FindChild(_inventoryMemberLock).GetComponent<UILabel>();
            _inventoryLevelLockIconArray[i] = gridObject.transform.FindChild(_inventoryLevelLock).GetComponent<UILabel>();

            _inventoryBtnArray[i].RenderWindow.WindowParams = new Rect(4.0f, 3.0f, 72.0f, 72.0f);
            _inventoryBtnArray[i].Style.overflow = new RectOffset(7,7,7,7);
            // The click payload is the 0-based slot index as a string. InventoryItemSelected
            // parses it back with Int32.Parse.
            _inventoryBtnArray[i].MessageDataOnClick = i.ToString();
			_inventoryBtnArray[i].Style.imagePosition = ImagePosition.ImageOnly;
			_inventoryBtnArray[i].Style.alignment = TextAnchor.MiddleCenter;
            // Drag starts off. AddItemInInventorySlots turns it on only for filled slots that hold
            // a draggable item.
            _mouseBtnHandlerArray[i].Drag = false;
            Transform giftBtn = gridObject.transform.FindChild(_inventoryGiftBtn);
            // The gift button is optional per slot, so entries can be null. Every later use checks
            // for null first.
            _inventoryGiftBtnArray[i] = giftBtn != null ? giftBtn.GetComponent<UIButton>() : null;
        }

        // Shows the current balances at once, without waiting for the first cash update event.
        OnUpdateCash(GameGlobals.CharacterInfos.PlayerInfos.Character.Cash, GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);
        
        // Each call replaces the localization key with its localized text, using the same field as
        // key and output. Start must therefore run only once, or the second lookup would use
        // already translated text as the key.
        GameGlobals.LocalizationHandler.GetUIText(_msgTrash, out _msgTrash);
        GameGlobals.LocalizationHandler.GetUIText(_msgPetTrash, out _msgPetTrash);
        GameGlobals.LocalizationHandler.GetUIText(_msgPremiumTrash, out _msgPremiumTrash);
        GameGlobals.LocalizationHandler.GetUIText(_msgTrashWardRobeFail, out _msgTrashWardRobeFail);

        // The localized page counter becomes a composite format string. AdjustPageCounter fills
        // {0} with the current page and {1} with the page total, both counted from 1.
        GameGlobals.LocalizationHandler.GetUIText(_pageCount, out _pageCount);
    }

    /// <summary>
    /// Retrieves the UI elements that complete this inventory display.
    /// </summary>
    protected virtual void FetchHandles()
    {
		// The guard keeps repeated calls from fetching again, but nothing shown here ever sets
		// _handlesFetched to true.
		if (!_handlesFetched)
		{
			_mainContainer = this.GetComponent<UIContainer>();

			// Bananas label
			Transform bananaLabel = this.gameObject.transform.FindChild("3_ItemsSide/3_Bananas");
			if (bananaLabel != null)
			{
				_bananasLabel = bananaLabel.GetComponent<UILabel>();
			}

			// ZenveLin label
			Transform zenveLinLabel = this.gameObject.transform.FindChild("3_ItemsSide/4_ZenveLin");
			if (zenveLinLabel != null)
			{
				_zenveLinLabel = zenveLinLabel.GetComponent<UILabel>();
			}

			// Trash Button
			Transform trashButton = this.gameObject.transform.FindChild("3_ItemsSide/7_TrashButton");
			if (trashButton != null)
			{
				_trashButton = trashButton.GetComponent<UIButton>();
			}

			// Next Page Button
			Transform nextPageButton = this.gameObject.transform.FindChild("3_ItemsSide/10_NextPage");
			if (nextPageButton != null)
			{
				_nextPage = nextPageButton.GetComponent<UIButton>();
			}

			// Previous Page Button
			Transform previousPageButton = this.gameObject.transform.FindChild("3_ItemsSide/9_PrevPage");
			if (previousPageButton != null)
			{
				_previousPage = previousPageButton.GetComponent<UIButton>();
			}

			// Counter Page
			Transform pageCountLabel = this.gameObject.transform.FindChild("3_ItemsSide/PageCountLabel");
			if (pageCountLabel != null)
			{
				_pageCountLabel = pageCountLabel.GetComponent<UILabel>();
			}
		}
    }

    /// <summary>
    /// Called whenever an inventory update happens.
    /// </summary>
    /// <param name="itemsAdded">A list of added items.</param>
    /// <param name="itemsRemoved">A list of removed items.</param>
    private void OnInventoryUpdate(List<Item> itemsAdded, List<Item> itemsRemoved, bool fromEquipedUpdate)
    {
        // Any inventory change rebuilds the whole shown list for the last category, whatever was
        // added or removed.
        Refresh();
    }

    /// <summary>
    /// Removes delegate on application quit
    /// </summary>
    private void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    /// <summary>
    /// Remove delegate listener.
    /// </summary>
    private void RemoveDelegateListener()
    {
        // Removes only the cash listener. OnDisable also removes the inventory listener.
        GameGlobals.CharacterHandler.OnUpdateCash -= new CharacterInfoHandler.OnUpdateCashDelegate(this.OnUpdateCash);
    }

    /// <summary>
    /// Adds the delegate listener.
    /// </summary>
    private void AddDelegateListener()
    {
        GameGlobals.CharacterHandler.OnUpdateCash += new CharacterInfoHandler.OnUpdateCashDelegate(this.OnUpdateCash);
        // Each Start adds one listener of each kind, and OnDisable removes them. If the component
        // is disabled and re-enabled after Start, OnEnable subscribes again.
        GameGlobals.InventoryHandlerInfo.OnInventoryUpdate += OnInventoryUpdate;
    }

    /// <summary>
    /// Removes the listeners when the component is disabled.
    /// </summary>
    protected virtual void OnDisable()
    {
        // Delegate removal matches on target and method, so removing a newly created delegate
        // still detaches the one added in AddDelegateListener.
        GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= new InventoryHandler.OnInventoryUpdateDelegate(OnInventoryUpdate);
        GameGlobals.CharacterHandler.OnUpdateCash -= new CharacterInfoHandler.OnUpdateCashDelegate(this.OnUpdateCash);
    }

    /// <summary>
    /// Adds the listeners again when the component is re-enabled after Start.
    /// </summary>
    private void OnEnable()
    {
        if (_inventoryBtnArray != null)
        {
            AddDelegateListener();
        }
    }
    /// <summary>
    /// Called wheneher the player's cash status gets updated.
    /// </summary>
    /// <param name="cashAmount"></param>
    /// <param name="zenveLinAmount"></param>
    private void OnUpdateCash(int cashAmount, int zenveLinAmount)
    {
        if (_bananasLabel != null)
        {
            // Banana balance display is capped by the MAX_VISUAL_BANANA_* constants. The premium
            // balance below uses the default formatting.
            _bananasLabel.SetText(GameFlow.GetFormattedCount(cashAmount, GameFlow.MAX_VISUAL_BANANA_COUNT, GameFlow.MAX_VISUAL_BANANA_INDICATOR));
        }

        if (_zenveLinLabel != null)
        {
            _zenveLinLabel.SetText(GameFlow.GetFormattedCount(zenveLinAmount));
        }
    }

    /// <summary>
    /// Update current page and descriptors on items. Data shown is updated by a call on refresh
    /// </summary>
    protected virtual void FillList()
    {
        // Clears the selection before the slots change, because _selectedItemIndex would otherwise
        // point at a slot that may now hold another item.
        InventoryItemSelected("-1");

        // position in the user interface
        int inventoryIndex = 0;
        // index of the first item of the current page in the shown list
        int listIndex = _currentPage * _nbOfItemBtn;
        // index of the first item of the next page
        int limitIndex = (_currentPage + 1) * _nbOfItemBtn;

        // stop at the end of the page, the end of the shown list or when every slot is filled
        while (listIndex < limitIndex && listIndex < _showedList.Count && inventoryIndex < _nbOfItemBtn)
        {
            // Reads the per-stack copy built in AddShowedItem. Its ItemNumber is the stack size
            // shown in the slot, never above MaxStackSize.
            ItemDescription item = _showedList[listIndex];
            AddItemInInventorySlots(inventoryIndex, item, item.ItemNumber);
            inventoryIndex++;
            listIndex++;
        }

        // Empties and hides every slot past the last filled one. The SetItem payload and the stale
        // double-click data must not survive from the previous page.
        for (int j = inventoryIndex; j < _nbOfItemBtn; ++j)
        {
            _inventoryBtnArray[j].Content.image = null;
            _inventoryBtnArray[j].Content.text = String.Empty;
            _inventoryBtnArray[j].MessageDataOnDoubleClick = String.Empty;
            _mouseBtnHandlerArray[j].Drag = false;            
            // Uses SendMessage with DontRequireReceiver, so buttons without a RemoveItem handler
            // are left untouched.
            _inventoryBtnArray[j].SendMessage("RemoveItem", null, SendMessageOptions.DontRequireReceiver);
            _inventoryObjectsArray[j].SetDisplay(false);
            _inventoryBtnArray[j].SetDisplay(false);
            if (_inventoryGiftBtnArray[j] != null)
            {
                _inventoryGiftBtnArray[j].SetDisplay(false);
            }
        }

        // The paging buttons appear as soon as one full page exists. With exactly 24 items they
        // show, and the counter reads "1/2".
        bool pageButtonVisible = _showedList.Count >= _nbOfItemBtn;
        if (_nextPage != null)
        {
            _nextPage.SetDisplay(pageButtonVisible);            
        }

        if (_previousPage != null)
        {
            _previousPage.SetDisplay(pageButtonVisible);
        }

        AdjustPageCounter();
    }

    /// <summary>
    /// Remove from shown list item with prefab name given
    /// </summary>
    /// <param name="prefabName">Prefab name of item to remove</param>
    public virtual void RemoveShowedItem(string prefabName)
    {
        // get item from inventory to remove
        _showedList.Remove(GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName));

        // Fill the UI
        FillList();
    }

    /// <summary>
    /// Changes the page.
    /// </summary>
    /// <param name="page">Page to changes to (Next, Previous,...)</param>
    public void ChangePage(String page)
    {
        // The old page is kept so the list is redrawn and the sound played only when the page
        // actually changes.
        int oldpage = _currentPage;

        switch (page)
        {
            case "Prev":
                _currentPage--;
                if (_currentPage < 0)
                {
                    // Wrapping from the first page goes to the last page, using the same (Count +
                    // 1) / page size rule as AdjustPageCounter. For 30 items, ceil(31 / 24) - 1 =
                    // 1.
                    _currentPage = (int)(Math.Ceiling((double)(_showedList.Count + 1) / _nbOfItemBtn) - 1);
                }
                break;

            case "Next":
                _currentPage++;
                // Wraps to the first page past the last one. The extra +1 adds an empty page when
                // Count is an exact multiple of 24. For 48 items that gives pages 0 to 2.
                if (_currentPage >= Math.Ceiling((double)(_showedList.Count + 1) / _nbOfItemBtn))
                {
                    _currentPage = 0;
                }
                break;

            default:
                break;
        }

        if (oldpage != _currentPage)
        {
            GameFlow.HUDWindow.PlayUISound("OnSelect");
            FillList();
        }
        else
        {
            // With an unknown command or no page change the list stays as it is, but the label is
            // still rewritten.
            AdjustPageCounter();
        }
    }

    /// <summary>
    /// Updates the content of lable displaying the page count
    /// </summary>
    protected void AdjustPageCounter()
    {        
        if (_pageCountLabel != null)
        {
            // Page total uses Count + 1, so an empty list still reports one page ("1/1"), and 24
            // items report two pages.
            int maxPage = (int)(Math.Ceiling((double)(_showedList.Count + 1) / _nbOfItemBtn) - 1);
            _pageCountLabel.SetText(String.Format(_pageCount, _currentPage + 1, maxPage + 1));
        }
    }

    /// <summary>
    /// Return item to show in inventory through a call to GetItemsWithKey on InventoryManager
    /// </summary>
    /// <param name="category">Category requested</param>
    /// <returns>List of items requested</returns>
    protected virtual List<ItemDescription> GetItemsToShow(ItemFilterCategory category)
    {
        return GameFlow.InventoryManager.GetItemsWithKey(category);
    }

    /// <summary>
    /// Get item registered in InventoryManager and set item to display in _showedList and update shown list
    /// </summary>
    /// <param name="category">Category requested</param>
    private void AddShowedItem(ItemFilterCategory category)
    {
        // Sorting happens before stack splitting, so the stacks of one item stay next to each
        // other in the shown list.
        List<ItemDescription> itemsToAdd = GetItemsToShow(category);        
        SortItemToAdd(itemsToAdd);

        // Update the showed dictionnary
        _showedList.Clear();

        // For each item in the wanted category
        foreach (ItemDescription item in itemsToAdd)
        {
            // get item inventory count
            int nbInventory = GetUsableQuantity(item);

            // Skip items with no usable quantity
            if (nbInventory == 0)
            {
                // Items whose usable quantity is 0 get no slot. Subclasses can override
                // GetUsableQuantity to hide items this way.
                continue;
            }

            // add item to dictionnary of item to show.
            // But do not show more item than max amount of one item per stack,
            // so adding multiple instance of the same object in the array to split the display 
            // of the total amount in multiple stacks
            ItemDescription newItem = new ItemDescription(item);
            newItem.ItemNumber = nbInventory;
            // Splits the total into full stacks and one remainder. With MaxStackSize 99, a count
            // of 250 gives stacks of 99, 99 and 52, each a separate ItemDescription. A count that
            // is an exact multiple still ends with a full stack and never with 0.
            while (newItem.ItemNumber > MaxStackSize)
            {
                ItemDescription stack = new ItemDescription(newItem);
                newItem.ItemNumber = MaxStackSize;
                _showedList.Add(newItem);
                stack.ItemNumber -= MaxStackSize;
                newItem = stack;
            }
            _showedList.Add(newItem);
        }

        FillList();
        // Stored after the list is filled. Refresh replays this category, and it is the only way
        // Refresh becomes active.
        _lastCategory = category;
    }

    private void SortItemToAdd(List<ItemDescription> itemsToAdd)
    {
        // Uses _currentType rather than the requested category. Both are equal when this is called
        // from SetItemType, but Refresh sorts with whatever type is current.
        if (_currentType == ItemFilterCategory.Trail)
        {
            itemsToAdd.Sort(new TrailKeyTabItemSorter());
        }
        else
        {
            itemsToAdd.Sort(_defaultSortComparator);
        }
    }

    /// <summary>
    /// Base rule: the full owned count is usable. Derived inventories can lower it.
    /// </summary>
    protected virtual int GetUsableQuantity(ItemDescription item)
    {
        return item.ItemNumber;
    }

    /// <summary>
    /// Refresh content with category last added
    /// </summary>
    public void Refresh()
    {
        // refresh only if something has been already shown
        if (_lastCategory != ItemFilterCategory.InvalidType)
        {
            // Rebuilds from the inventory manager, so the current page is kept but may now be past
            // the end of a shorter list.
            AddShowedItem(_lastCategory);
        }
    }

    /// <summary>
    /// Change current category to show.
    /// </summary>
    /// <param name="type">Id of category</param>
    private void SetItemType(string type)
    {
        // Tab buttons send the numeric category as a string. A non-numeric value throws
        // FormatException.
        SetItemType((ItemFilterCategory)Int32.Parse(type));
    }

    /// <summary>
    /// Change current category to show.
    /// </summary>
    /// <param name="type">Category to show in inventory (Wardrobe, Emote, Pets,...)</param>
    public virtual void SetItemType(ItemFilterCategory type)
    {
        // Ignores categories that have no tab button. The tab array is indexed by category value.
        if (TabsButtons.Length > (int)type && TabsButtons[(int)type] != null)
        {
            // Tab, sound, page and trash state change only on a real category switch. Selecting
            // the same tab again only reloads the items.
            if (_currentType != type)
            {
                GameFlow.HUDWindow.PlayUISound("OnScroll");
                _currentPage = 0;
                if (_trashButton != null)
                {
                    // Trashing is offered only for categories that can be trashed, and never while
                    // the player is in the newbie zone.
                    _trashButton.SetDisplay(type != ItemFilterCategory.Wardrobe &&
                                           type != ItemFilterCategory.ExtendersAndOpeners &&
                                           type != ItemFilterCategory.Emote &&
                                           type != ItemFilterCategory.Trail &&
                                           !GameFlow.HUDWindow.PlayerInNewbZone);
                }

                // Nothing to deselect on the first switch, because _currentType starts as
                // InvalidType.
                if (_currentType != ItemFilterCategory.InvalidType)
                {
                    TabsButtons[((int)_currentType)].ButtonSelection(false);
                }

                // Change current type
                TabsButtons[((int)type)].ButtonSelection(true);
                _currentType = type;
            }
            // Add showed item for the new current type
            AddShowedItem(type);
        }
    }

    /// <summary>
    /// Method returning true if item selected (by _selectedItemIndex) is already equipped and bound
    /// </summary>
    /// <returns>True if item selected is bound, false for all case</returns>
    public bool IsSelectedItemAlreadyBound()
    {
        bool result = false;
        if (_selectedItemIndex != -1)
        {
            // The slot's double-click data is "prefab_quantity", which is not a bare prefab name.
            // The quantity suffix is dropped before the lookup.
            string itemToDisplay = _inventoryBtnArray[_selectedItemIndex].MessageDataOnDoubleClick;
            int separatorIndex = itemToDisplay.LastIndexOf('_');
            if (separatorIndex >= 0)
            {
                itemToDisplay = itemToDisplay.Substring(0, separatorIndex);
            }
            ItemDescription iDescFromInventory = GameFlow.InventoryManager.GetItemInfoFromInventory(itemToDisplay);
            if (iDescFromInventory != null)
            {
                result = IsItemEquipedBound(iDescFromInventory, _selectedItemIndex);
            }
        }

        return result;
    }


    /// <summary>
    /// Method returning true if item given is already equipped and bound
    /// </summary>
    /// <param name="item">Item to check</param>
    /// <returns>True if item is bound, false for all case</returns>
    private bool IsItemEquipedBound(ItemDescription item, int index)
    {
        // Compares the 1-based slot position against BindingCount, so the result depends on where
        // the item sits in the grid.
        return item.Binding == ItemBinding.Equip && index +1 < item.BindingCount;
    }

    /// <summary>
    /// Method that trash the selected item
    /// </summary>
    protected virtual void OnTrashObjectAction(string msg)
    {
        // if trash confirmation is not yet displayed
        if (GameFlow.HUDWindow.ConfirmationMsg.Menu == null && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
        {
            // if object is not wardrobe object
            if (!msg.Contains("WardRobe_"))
            {
                // remove quantity from string to get key to find in dictionnary
                msg = msg.Substring(0, msg.LastIndexOf('_'));
                // The key is everything before the last underscore. For "Hat_05" the key is "Hat",
                // and prefab names that contain underscores are still handled.
                ItemDescription iDescFromInventory = GameFlow.InventoryManager.GetItemInfoFromInventory(msg);
                if (iDescFromInventory != null)
                {
                    // can trash if Bananas item
                    if (iDescFromInventory.Currency != CurrencyType.ZenveLin)
                    {
                        // display trash confirmation menu
                        if (iDescFromInventory.CategoryId != ItemCategory.Pets)
                        {
                            // Only member-free, cash-currency, non-pet items get a confirmation.
                            // Premium and pet items get a popup instead.
                            string messageTrash = _msgTrash;

                            List<Texture> trashItem = new List<Texture>();

                            int nbItemToTrash = -1;
                            string stringItemToTrash = string.Empty;

                            // With no valid selection, nbItemToTrash stays -1, the <ITEM>
                            // placeholder stays in the text, and the window opens without an icon.
                            if (_selectedItemIndex != -1 && _selectedItemIndex < _inventoryBtnArray.Length)
                            {
                                nbItemToTrash = 1;
                                trashItem.Add(_inventoryIconArray[_selectedItemIndex].GetNormalBackground());
                                stringItemToTrash = _inventoryQuantityArray[_selectedItemIndex].GetText();
                            }

                            if (nbItemToTrash != -1 && messageTrash.Contains("<ITEM>"))
                            {
                                // The <ITEM> token becomes the slot's quantity text followed by an
                                // inline icon tag. The icon index is zero-padded to two digits, so
                                // 1 becomes "01".
                                messageTrash = messageTrash.Replace("<ITEM>", " " + stringItemToTrash + " <icon index = " + nbItemToTrash.ToString().PadLeft(2, '0') + " size = 025X025>");
                            }

                            if (trashItem.Count > 0)
                            {
                                // Passes this gameObject to the confirmation window, and the
                                // answer comes back through OnConfirmation.
                                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Trash, gameObject, messageTrash, trashItem, null);
                            }
                            else
                            {
                                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Trash, gameObject, messageTrash, null, null);
                            }
                        }
                        else
                        {
                            GameFlow.HUDWindow.PopupMessage(_msgPetTrash);
                        }
                    }
                    else
                    {
                        GameFlow.HUDWindow.PopupMessage(_msgPremiumTrash);
                    }
                }
            }
            else
            {
                GameFlow.HUDWindow.PopupMessage(_msgTrashWardRobeFail);
            }
        }
    }

    /// <summary>
    /// Called after drag of object. for inventory drag, ask to show inventory
    /// </summary>
    /// <param name="msg"></param>
    protected virtual void OnDragObjectAction(string msg)
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");

        // if dragging comes from mail
        if (msg.Contains("Mail_"))
        {
            // The mail path strips every "Mail_" occurrence to get the item key, then reuses the
            // mail composer's double-click handler.
            string mailObject = msg.Replace("Mail_", String.Empty);

            // get Mail menu

            UIMailCompose mailMenu = GameFlow.HUDWindow.Mail.Menu.GetComponent<UIMailCompose>();
            if (mailMenu != null)
            {
                // simulate drag and drop
                mailMenu.OnItemDoubleClick(mailObject);
            }
        }
        else if (msg.Contains("Trade2NPC_"))
        {
            // Trade 2 NPC doubleclicks are handled in UITrade2NPCInventory
        }
        // if dragging comes for P2P trading
        else if (msg.Contains("TradeP2P_"))
        {
            // Dropping a traded item back here removes it from the P2P trade offer. The trade menu
            // component is used with no null check.
            string tradeObject = msg.Replace("TradeP2P_", String.Empty);

            // get P2P Trading menu
            UITradeP2P tradeMenu = GameFlow.HUDWindow.TradeP2P.Menu.GetComponent <UITradeP2P>();

            // cancel object submit
            tradeMenu.OnUnTradeObject(tradeObject);
        }
        // if dragging comes from inventory
        else
        {
           // Any message without a known prefix is treated as a plain inventory key. A matching
           // item is removed from the hotbar if it is on it.
           ItemDescription itemDesc = GameFlow.InventoryManager.GetItemInfoFromInventory(msg);
            if (itemDesc != null)
            {
                // GetItemIndex returns -1 when the prefab is not on the hotbar.
                int indexHotbarItem = GameFlow.PlayerStatus.GetItemIndex(itemDesc.PrefabName);

                // if owned and in Hotbar
                if (indexHotbarItem != -1)
                {
                    GameGlobals.HotbarHandler.RemoveHotbarItem(indexHotbarItem);
                }
            }
        }
    }

    /// <summary>
    /// Called whenever a confirmation occurs 
    /// </summary>
    /// <param name="answer"></param>
    protected virtual void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
    {
        // Only trash confirmations are handled. Other types log a warning and return before the
        // window is closed.
        switch (answer.ConfirmationType)
        {
            case ConfirmationDefines.ConfirmationTypes.Trash:
                OnConfirmTrash(answer);
                break;
            default:
                Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
                return;
        }

        // Closes the window after the handler has run, whether the answer was accepted or not.
        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
    }

    /// <summary>
    /// Trash confirmation handler
    /// </summary>
    /// <param name="answer">Answer of the trash confirmation</param>
    protected void OnConfirmTrash(ConfirmationDefines.ConfirmationAnswer answer)
    {
        if (answer.IsAccepted && _selectedItemIndex >= 0)
        {
            // Get index and amount from button's message
            string MessageDataOnDoubleClick = _inventoryBtnArray[_selectedItemIndex].MessageDataOnDoubleClick;
            // The amount is the number after the last underscore. It comes from the current slot's
            // stack, so at most MaxStackSize is trashed at once.
            int index = MessageDataOnDoubleClick.LastIndexOf('_');
            int amount = int.Parse(MessageDataOnDoubleClick.Substring(index + 1, MessageDataOnDoubleClick.Length - index - 1));
            string itemToTrash = MessageDataOnDoubleClick.Substring(0, MessageDataOnDoubleClick.LastIndexOf('_'));
            // Reads the id before removal, because the lookup may fail once the item is gone.
            int itemId = GameFlow.InventoryManager.GetItemInfoFromInventory(itemToTrash).ItemId;

            // Removes the items locally. The server-side removal is kept in _trashItems and sent
            // only when OnQuitMenu runs.
            GameFlow.InventoryManager.RemoveItemFromInventory(itemToTrash, amount);

            //save item on trashed dictionary
            if (!_trashItems.ContainsKey(itemId))
            {
                // Trashed amounts add up per item id. Trashing 99 and then 52 of one item leaves
                // 151 for that id.
                _trashItems.Add(itemId, amount);
            }
            else
            {
                _trashItems[itemId] += amount;
            }

            // Logs one analytics event per confirmed trash, with account, character, language,
            // item id, tribe and level name (spaces removed).
            Omniture.LogOmniture("MQStats.deleteItem",
                                 GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.AccessID],
                                 GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.CharacterID],
                                 GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.languageText],
                                 itemId,
                                 GameFlow.InfoLevel.Tribe.ToString(),
                                 GameFlow.DisplayLevelName.Replace(" ",string.Empty));

            // Refresh runs after removal, so the grid shows the reduced stacks.
            Refresh();
            GameFlow.HUDWindow.PlayUISound("OnTrash");
        }
    }
    
    /// <summary>
    /// Sends the accumulated trash counts to the inventory handler, then clears _trashItems.
    /// </summary>
    public void OnQuitMenu()
    {
        foreach(KeyValuePair<int, int> trashedItem in _trashItems)
        {
            GameGlobals.InventoryHandlerInfo.RemoveItem(trashedItem.Key, trashedItem.Value);
        }
        _trashItems.Clear();
    }
    /// <summary>
    /// Method called on every item selection
    /// </summary>
    public virtual void InventoryItemSelected(string btnIndex)
    {
        // -1 clears the selection. Any other value must be a valid slot index, and the parse uses
        // the invariant culture.
        _selectedItemIndex = Int32.Parse(btnIndex, CultureInfo.InvariantCulture);

        if (_selectedItemIndex != -1)
        {
            string MessageDataOnDoubleClick = _inventoryBtnArray[_selectedItemIndex].MessageDataOnDoubleClick;
            // Drops the "_quantity" suffix to get the inventory key.
            MessageDataOnDoubleClick = MessageDataOnDoubleClick.Substring(0, MessageDataOnDoubleClick.LastIndexOf('_'));
            ItemDescription iDescFromInventory = GameFlow.InventoryManager.GetItemInfoFromInventory(MessageDataOnDoubleClick);
            if (iDescFromInventory != null)
            {
                // Non-members cannot select member-only items. They get the item popup instead,
                // and the selection is cleared again.
                if (iDescFromInventory.MemberOnly && !GameFlow.Subscribe)
                {
                    GameFlow.ContextualPopup.OpenItem(iDescFromInventory, true);
                    _selectedItemIndex = -1;
                }
            }
        }
    }

    protected virtual void AddItemInInventorySlots(int i, ItemDescription item, int quantity)
    {
        // enable information before filling it
        _inventoryObjectsArray[i].SetDisplay(true);
        _inventoryBtnArray[i].SetDisplay(true);

        // Set quantity of the item
        _inventoryQuantityArray[i].SetText(quantity.ToString());

        // Set rarity of the item
        int rarityType = item.RarityId - 1;

        // Set background
        _inventoryRarityArray[i].Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[rarityType];
        _inventoryIconArray[i].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(item.PrefabName));

        // The quantity is padded to two digits, so 5 becomes "Hat_05" and 12 becomes "Hat_12".
        // Every parser here splits at the last underscore.
        string MessageDataOnDoubleClick = item.PrefabName + (quantity > 9 ? "_" : "_0") + quantity;
        // store item in slot
        _inventoryBtnArray[i].MessageDataOnDoubleClick = MessageDataOnDoubleClick;

        _mouseBtnHandlerArray[i].SetDragInfo(GameFlow.IconBankManager.GetItemIcon(item.PrefabName), MessageDataOnDoubleClick);

		// only if item is draggable from this slot : not trail, wardrobe or emotes
        _mouseBtnHandlerArray[i].Drag = IsDraggable(item);
       
        // Hands the item to any SetItem receiver on the button, matching RemoveItem when the slot
        // is cleared.
        _inventoryBtnArray[i].SendMessage("SetItem", item, SendMessageOptions.DontRequireReceiver);

        // show icons if any and set correct color
        _inventoryLevelLockIconArray[i].SetDisplay(false);
        if (item.MemberOnly)
        {
            if (GameFlow.Subscribe)
            {
                // BucketTextures entries: 0 cash, 1 premium, 2 member, 3 locked.
                _inventoryBtnArray[i].ChangeNormalBackground(BucketTextures[2]);
                _inventoryIconArray[i].SetColor(Color.white);
            }
            else
            {
                _inventoryBtnArray[i].ChangeNormalBackground(BucketTextures[3]);
                _inventoryIconArray[i].SetColor(Color.gray);
            }
            _inventoryMemberLockIconArray[i].SetDisplay(!GameFlow.Subscribe);
        }
        else
        {
            _inventoryMemberLockIconArray[i].SetDisplay(false);
            _inventoryBtnArray[i].ChangeNormalBackground(BucketTextures[item.Currency == CurrencyType.Cash ? 0 : 1]);
            _inventoryIconArray[i].SetColor(Color.white);
        }

        _inventoryBtnArray[i].ChangeHoverBackground(BucketHoverTextures[item.Currency == CurrencyType.Cash ? 0 : 1]);
		_inventoryBtnArray[i].FlashOnClick = BucketOnClickTextures[item.Currency == CurrencyType.Cash ? 0 : 1];
        // The quantity label is hidden for single items. It still shows for 0, though such items
        // are skipped upstream.
        _inventoryQuantityArray[i].SetDisplay(quantity != 1);

        // Runs last, so an unavailable item overrides the background, color and drag set above.
        bool isAvailable = GameFlow.InventoryManager.IsItemAvailableForPlayer(item);
        if (!isAvailable)
        {
            _mouseBtnHandlerArray[i].Drag = false;
            _inventoryBtnArray[i].ClickOnRelease = false;
            _inventoryBtnArray[i].ChangeNormalBackground(BucketTextures[3]);
            _inventoryIconArray[i].SetColor(Color.gray);
            // Shows only one lock icon. For non-members a member-only item keeps the member lock
            // instead of the level lock.
            if (!_inventoryMemberLockIconArray[i].GetDisplay())
            {
                _inventoryLevelLockIconArray[i].SetDisplay(true);
            }
        }
    }

    private void OnDragging(string objectDragging)
    {
        // Drag messages name the button, numbered from 1. "InventoryGridBtn_3" selects slot index
        // 2.
        if (objectDragging.Contains("InventoryGridBtn_"))
        {
            string btnIndex = objectDragging.Replace("InventoryGridBtn_", String.Empty);

            int index = -1;
            bool result = int.TryParse(btnIndex, out index);
            if (result && index > 0)
            {
                _selectedItemIndex = index - 1;
            }
        }
    }

    /// <summary>
    /// Disables item drag (used when opening trash confirmation, for example)
    /// </summary>
    public void DisableDrag()
    {
        foreach (UIMouseEventsHandler mouseEventHandler in _mouseBtnHandlerArray)
        {
            mouseEventHandler.enabled = false;
            // Reset clears any drag in progress, so disabling does not leave an item stuck to the
            // cursor.
            mouseEventHandler.Reset();
        }
    }

    /// <summary>
    /// Enables item drag again
    /// </summary>
    public void EnableDrag()
    {
        foreach (UIMouseEventsHandler mouseEventHandler in _mouseBtnHandlerArray)
        {
            mouseEventHandler.enabled = true;
        }
    }

    #region ITutorialInventoryShower implementation
    public enum SortSettings
    {
        SpecificItems = 0,
        ByItemSubcategory = 1,
        ByRarity = 2,

    }

    
    private bool SortItems(SortSettings settings, string param)
    {
        bool sorted = false;
        switch (settings)
        {
            case SortSettings.SpecificItems:
                int itemIdToSort = 0;
                if (Int32.TryParse(param.Trim(), out itemIdToSort))
                {
                    // Moves items with the given id to the front. List.Sort is not stable, so the
                    // order of all other items may change.
                    _showedList.Sort(delegate(A2m.Server.ItemDescription a, A2m.Server.ItemDescription b)
                    {
                        if (a.ItemId == itemIdToSort && a != b)
                        {
                            return -1;
                        }
                        else if (b.ItemId == itemIdToSort && a != b)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    });
                }
                // The result reports whether the requested id ended up first. It is false for an
                // empty list or an id that could not be parsed.
                if (_showedList.Count > 0)
                {
                    sorted = _showedList[0].ItemId == itemIdToSort;
                }
            break;
            case SortSettings.ByItemSubcategory:
                _showedList.Sort(delegate(A2m.Server.ItemDescription a, A2m.Server.ItemDescription b)
                {
                    return ((int)a.SubCategoryId).CompareTo((int)b.SubCategoryId);   
                });
                sorted = true;
                break;
            case SortSettings.ByRarity:
                _showedList.Sort(delegate(A2m.Server.ItemDescription a, A2m.Server.ItemDescription b)
                {
                    return ((int)a.Rarity).CompareTo((int)b.Rarity);
                });
                sorted = true;
                break;
            

        }
        // Redraws the current page with the new order. A later Refresh rebuilds the list and drops
        // this sort.
        FillList();
        return sorted;
    }

    public override bool TutorialEntrySetting(string setting, string context)
    {
        // Always switches to the Pets category before sorting, so the tutorial works on pet items.
        SetItemType(ItemFilterCategory.Pets);
        // An unknown setting name returns false without sorting. The Enum.IsDefined check keeps
        // Enum.Parse from throwing.
        return Enum.IsDefined(typeof(SortSettings), setting) ? SortItems((SortSettings)(int)Enum.Parse(typeof(SortSettings), setting), context) : false;
    }
    #endregion

    protected bool IsDraggable(ItemDescription item)
    {
        // Trail, emote, wardrobe and ExpThrowable items are never draggable from a slot.
        return item.InventoryCategoryID != ItemFilterCategory.Trail &&
                        item.InventoryCategoryID != ItemFilterCategory.Emote &&
                        item.InventoryCategoryID != ItemFilterCategory.Wardrobe &&
                        item.SubCategoryId != ItemSubCategory.ExpThrowable;
               
    }
}
