/*
 * Runs the sell-to-vendor panel, despite the "buy" names. The inventory side shows a copy of the
 * player's sellable items, filtered by category. The "buy" side is a paged grid of 12 slots
 * listing what will be sold (_buyList). Items move across in OnBuyDragObject, or in OnConfirmation
 * after a quantity prompt, through RemoveShowedItem and then AddBuyItem, and move back in
 * UseBuyInventoryItem through AddItem and then RemoveBuyItem. Each change ends in RefreshBuy,
 * which redraws the slots, the paging and the total. SellAll asks for vendor confirmation, and
 * accepting it sends the summed counts per item id to the NPC handler and then clears the list.
 */
using static Analytics;
using A2m.Server;
using System.Collections.Generic;
using UnityEngine;

public class UISell2NPC : UIBaseInventory
{
    /// <summary>
    /// Number of slots per page; sizes every slot array and drives all page arithmetic.
    /// </summary>
    private const ushort ITEMS_PER_PAGE = 12;

    private UIContainer[] _buyObjectsArray;

    private UIButton[] _buyBtnArray;

    private UILabel[] _buyPriceArray;

    private UILabel[] _buyRarityArray;

    private UILabel[] _buyQuantityArray;

    private UILabel[] _buyIconArray;

    private UIMouseEventsHandler[] _buyMouseBtnHandlerArray;

    private UITrade2NPCOld _uiTrade2NPC;

    /// <summary>
    /// Start strips "#UI_" and replaces this with the localized text, in which SellAll substitutes
    /// &lt;BANANA_PRICE&gt;.
    /// </summary>
    private string _msgConfirmSell = "#UI_v_CONFIRMSELL";

    /// <summary>
    /// Holds the dragged stack between opening the quantity menu and the Quantity answer in
    /// OnConfirmation.
    /// </summary>
    private ItemDescription _itemWaitingQuantity;

    private Vendor _currentVendor;

    private UILabel _totalBananas;

    private UIButton _buyAll;

    /// <summary>
    /// Zero-based index of the grid page being shown.
    /// </summary>
    private int _currentSellPage;

    private UIButton _nextPageButton;

    private UIButton _previousPageButton;

    private UILabel _sellPageCountLabel;

    /// <summary>
    /// Only has an effect when SwitchToSellFromStart is called before Start.
    /// </summary>
    private bool _openSellFromStart;

    /// <summary>
    /// Entries are merged per ItemId, except Tool, Cosmetic and Doll items, which get one entry per
    /// move.
    /// </summary>
    protected List<ItemDescription> _buyList = new List<ItemDescription>();

    /// <summary>
    /// Keyed by prefab name; holds the counts still shown on the inventory side, and an entry is
    /// removed once its count reaches zero.
    /// </summary>
    private Dictionary<string, ItemDescription> _itemInventory = new Dictionary<string, ItemDescription>();

    public Vendor CurrentVendor
    {
        get { return _currentVendor; }
        set { _currentVendor = value; }
    }

    private void Start()
    {
        base.Start();

        _uiTrade2NPC = base.transform.parent.FindChild("PlayerBuypart").GetComponent<UITrade2NPCOld>();

        _buyObjectsArray = new UIContainer[ITEMS_PER_PAGE];
        _buyBtnArray = new UIButton[ITEMS_PER_PAGE];
        _buyPriceArray = new UILabel[ITEMS_PER_PAGE];
        _buyRarityArray = new UILabel[ITEMS_PER_PAGE];
        _buyQuantityArray = new UILabel[ITEMS_PER_PAGE];
        _buyIconArray = new UILabel[ITEMS_PER_PAGE];
        _buyMouseBtnHandlerArray = new UIMouseEventsHandler[ITEMS_PER_PAGE];

        // Snapshot taken once; after this, AddItem and RemoveShowedItem keep it in step with
        // moves.
        _itemInventory = GameFlow.InventoryManager.GetAllSellableCopyItemsInInventory();
        _totalBananas = base.transform.FindChild("4_BuyArea/3_Bananas").GetComponent<UILabel>();
        _buyAll = base.transform.FindChild("4_BuyArea/4_BuyAllButton").GetComponent<UIButton>();

        for (int i = 0; i < ITEMS_PER_PAGE; i++)
        {
            _buyObjectsArray[i] = base.transform.FindChild("4_BuyArea/BuyGridObject_" + (i + 1)).GetComponent<UIContainer>();
            _buyBtnArray[i] = _buyObjectsArray[i].transform.FindChild("BuyGridBtn").GetComponent<UIButton>();
            _buyRarityArray[i] = _buyObjectsArray[i].transform.FindChild("BuyGridRarity").GetComponent<UILabel>();
            _buyQuantityArray[i] = _buyObjectsArray[i].transform.FindChild("BuyGridQuantity").GetComponent<UILabel>();
            _buyIconArray[i] = _buyObjectsArray[i].transform.FindChild("BuyGridIcon").GetComponent<UILabel>();
            _buyPriceArray[i] = _buyObjectsArray[i].transform.FindChild("BuyGridPrice").GetComponent<UILabel>();
            _buyMouseBtnHandlerArray[i] = _buyBtnArray[i].GetComponent<UIMouseEventsHandler>();
            // The slot index is the click data.
            _buyBtnArray[i].MessageDataOnClick = i.ToString();
            // Dragging is enabled on every slot so that items can be dragged back to the
            // inventory.
            _buyMouseBtnHandlerArray[i].Drag = true;
            _buyObjectsArray[i].SetDisplay(false);
        }

        _nextPageButton = base.transform.FindChild("4_BuyArea/2_NextPage").GetComponent<UIButton>();
        _previousPageButton = base.transform.FindChild("4_BuyArea/1_PrevPage").GetComponent<UIButton>();

        // The page count label is optional, so it is looked up without assuming it exists.
        Transform sellPageCountLabelTransform = base.transform.FindChild("4_BuyArea/5_PageCountLabel");
        if (sellPageCountLabelTransform != null)
        {
            _sellPageCountLabel = sellPageCountLabelTransform.GetComponent<UILabel>();
        }

        // Unless SwitchToSellFromStart was called, the panel starts hidden and filtered to tools.
        if (!_openSellFromStart)
        {
            _mainContainer.SetDisplay(false);
            SetItemType(ItemFilterCategory.Tool);
        }
        else
        {
            SetItemType(ItemFilterCategory.None);
        }

        UIExitButton exitButton = base.transform.FindChild("0_ExitButton").GetComponent<UIExitButton>();
        exitButton.SetDisplay(true);
        UIButton buyButton = base.transform.FindChild("3_BuyButton").GetComponent<UIButton>();
        buyButton.SetDisplay(true);
        // "#UI_v_CONFIRMSELL" becomes "v_CONFIRMSELL" before the lookup.
        _msgConfirmSell = _msgConfirmSell.Replace("#UI_", string.Empty);
        GameGlobals.LocalizationHandler.GetUIText(_msgConfirmSell, out _msgConfirmSell);
        _buyAll.SetDisplay(false);
        RefreshBuy();
    }

    /// <summary>
    /// Returns items to the inventory side, adding the quantity to an existing prefab entry or
    /// inserting a new one, then reapplies the current filter to redraw.
    /// </summary>
    private void AddItem(string prefabName, int quantity)
    {
        ItemDescription addItemDescription = new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName));
        addItemDescription.ItemNumber = quantity;

        if (_itemInventory.ContainsKey(prefabName))
        {
            _itemInventory[prefabName].ItemNumber += quantity;
        }
        else
        {
            _itemInventory.Add(prefabName, addItemDescription);
        }

        SetItemType(_currentType);
    }

    public override void UseInventoryItem(string prefabName)
    {
        OnBuyDragObject(prefabName);
        GameFlow.HUDWindow.Inspector.UpdateInspectedInformation();
    }

    /// <summary>
    /// Example: 3 shown, quantity 3 gives 0, so the entry is dropped; a prefab that is not present
    /// is left unchanged.
    /// </summary>
    public void RemoveShowedItem(string prefabName, int quantity)
    {
        if (_itemInventory.ContainsKey(prefabName))
        {
            _itemInventory[prefabName].ItemNumber = _itemInventory[prefabName].ItemNumber - quantity;
            if (_itemInventory[prefabName].ItemNumber <= 0)
            {
                _itemInventory.Remove(prefabName);
            }
        }
        else
        {
            _itemInventory.Remove(prefabName);
        }

        SetItemType(_currentType);
    }

    /// <summary>
    /// Exact category match only, so the None filter lists only items whose category is None.
    /// </summary>
    protected override List<ItemDescription> GetItemsToShow(ItemFilterCategory category)
    {
        List<A2m.Server.ItemDescription> items = new List<A2m.Server.ItemDescription>();

        foreach (KeyValuePair<string, A2m.Server.ItemDescription> keyValue in _itemInventory)
        {
            if (keyValue.Value.InventoryCategoryID == category)
            {
                items.Add(keyValue.Value);
            }
        }

        return items;
    }

    /// <summary>
    /// Only drags from the sell grid carry the "Trade2NPC_" prefix, so only those move items back.
    /// </summary>
    protected override void OnDragObjectAction(string msg)
    {
        if (msg.Contains("Trade2NPC_"))
        {
            UseBuyInventoryItem(msg);
        }
    }

    /// <summary>
    /// Pages wrap around and are counted as Ceil((Count + 1) / 12). Example: 12 listed gives
    /// Ceil(13 / 12) = 2 pages, so Prev from page 0 lands on page 1.
    /// </summary>
    public void ChangeSellPage(string page)
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");
        switch (page)
        {
            case "Prev":
                _currentSellPage--;
                if (_currentSellPage < 0)
                {
                    _currentSellPage = (int)Mathf.Ceil(((float)_buyList.Count + 1) / ITEMS_PER_PAGE) - 1;
                }

                break;
            case "Next":
                _currentSellPage++;
                if (_currentSellPage >= Mathf.Ceil(((float)_buyList.Count + 1) / ITEMS_PER_PAGE))
                {
                    _currentSellPage = 0;
                }

                break;
        }

        RefreshBuy();
    }

    /// <summary>
    /// Fills slots from index page*12 onward, so page 1 shows entries 12 to 23, stopping at the end
    /// of the list; each slot left over is cleared and hidden.
    /// </summary>
    public void RefreshBuy()
    {
        int slot = 0;
        for (int i = (_currentSellPage * ITEMS_PER_PAGE); i < ((_currentSellPage + 1) * ITEMS_PER_PAGE); i++)
        {
            if (i >= _buyList.Count)
            {
                break;
            }

            ItemDescription addItem = _buyList[i] as ItemDescription;
            AddItemInBuySlots(slot, addItem, addItem.ItemNumber);
            slot++;
        }

        for (int i = slot; i < ITEMS_PER_PAGE; i++)
        {
            _buyIconArray[i].Content.image = null;
            _buyBtnArray[i].Content.text = string.Empty;
            // Clean up item info, so it doesn't popup when we move with the empty cursor on those buttons
            _buyBtnArray[i].MessageDataOnDoubleClick = string.Empty;
            _buyObjectsArray[i].SetDisplay(false);
            _buyBtnArray[i].SetDisplay(false);
            _buyBtnArray[i].GetComponent<UIItemInspector>().GameItem = null;
            _buyRarityArray[i].Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[0];
        }

        // Both paging buttons show once at least 12 entries are listed.
        _nextPageButton.SetDisplay(_buyList.Count >= ITEMS_PER_PAGE);
        _previousPageButton.SetDisplay(_nextPageButton.GetDisplay());

        if (_sellPageCountLabel != null)
        {
            // Example: 24 entries gives Ceil(25 / 12) - 1 = 2, so the inherited _pageCount format
            // gets page N of 3.
            int maxPage = (int)Mathf.Ceil(((float)_buyList.Count + 1) / ITEMS_PER_PAGE) - 1;
            _sellPageCountLabel.SetText(string.Format(_pageCount, _currentSellPage + 1, maxPage + 1));
        }

        SetPrice();
    }

    private void AddItemInBuySlots(int i, ItemDescription item, int quantity)
    {
        _buyObjectsArray[i].SetDisplay(true);
        _buyBtnArray[i].SetDisplay(true);

        // The slot price is the sell price times the whole stack in that slot.
        _buyPriceArray[i].SetText(GameFlow.GetFormattedCount(item.SellPrice * quantity));

        // RarityId is one-based while the background array is zero-based.
        int backgroundindex = item.RarityId - 1;
        _buyRarityArray[i].Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[backgroundindex];

        Texture2D icon = GameFlow.IconBankManager.GetItemIcon(item.PrefabName);
        _buyIconArray[i].Content.image = icon;

        // Battle card icons are resized to 48 by 48 and offset by 8, 8.
        if (item.SubCategoryId == ItemSubCategory.BattleCards)
        {
            _buyIconArray[i].SetScale(48, 48);
            _buyIconArray[i].SetPosition(8, 8);
        }

        // The quantity is padded to at least two digits: 5 gives "_05", 12 gives "_12". The parser
        // reads everything after the last underscore.
        string buyMessageData;
        if (quantity > 9)
        {
            buyMessageData = "Trade2NPC_" + item.PrefabName + "_" + quantity;
        }
        else
        {
            buyMessageData = "Trade2NPC_" + item.PrefabName + "_0" + quantity;
        }

        // Double-clicking and dragging back both deliver this same message to UseBuyInventoryItem.
        _buyBtnArray[i].MessageOnDoubleClick = "UseBuyInventoryItem";
        _buyBtnArray[i].MessageDataOnDoubleClick = buyMessageData;

        _buyQuantityArray[i].SetText(quantity.ToString());
        _buyQuantityArray[i].SetDisplay(quantity > 1);

        _buyMouseBtnHandlerArray[i].Drag = true;
        _buyMouseBtnHandlerArray[i].SetDragInfo(icon, buyMessageData);
        _buyMouseBtnHandlerArray[i].GetComponent<UIItemInspector>().SetItem(item);
    }

    /// <summary>
    /// Moves the slot's whole stack back. Example: "Trade2NPC_Hat_05" gives quantity 5 and prefab
    /// "Hat"; AddItem then RemoveBuyItem run with 5.
    /// </summary>
    public void UseBuyInventoryItem(string msg)
    {
        // Expects "Trade2NPC_<prefab>_NN"; removing from the last underscore drops "_NN".
        int quantitySeparator = msg.LastIndexOf('_');
        int quantity = int.Parse(msg.Substring(quantitySeparator + 1));
        string prefabName = msg.Remove(quantitySeparator);
        prefabName = prefabName.Replace("Trade2NPC_", string.Empty);

        GameFlow.HUDWindow.PlayUISound("OnSelect");
        ItemDescription item = new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName));
        if (item == null)
        {
            GameFlow.Log("Stored Item null. Probably wrong prefab name " + prefabName);
            return;
        }
        AddItem(prefabName, quantity);
        RemoveBuyItem(quantity, item);
        GameFlow.HUDWindow.Inspector.UpdateInspectedInformation();
    }

    /// <summary>
    /// Returns the count of the first entry with the same ItemId, or 0 if none is listed.
    /// </summary>
    public int GetBuyItemCount(ItemDescription itemSearched)
    {
        foreach (ItemDescription item in _buyList)
        {
            if (item.ItemId == itemSearched.ItemId)
                return item.ItemNumber;
        }

        return 0;
    }

    /// <summary>
    /// Subtracts from the first entry with a matching ItemId and drops that entry below 1. If the
    /// current page then starts past the list end, steps back one page: 13 entries on page 1, minus
    /// one entry, gives 1*12 &gt;= 12, so page 0.
    /// </summary>
    public void RemoveBuyItem(int count, ItemDescription itemSearched)
    {
        ItemDescription item = null;
        for (int i = 0; i < _buyList.Count; i++)
        {
            if (_buyList[i].ItemId == itemSearched.ItemId)
            {
                _buyList[i].ItemNumber -= count;
                if (_buyList[i].ItemNumber < 1)
                {
                    item = _buyList[i];
                }

                break;
            }
        }

        if (item != null)
        {
            _buyList.Remove(item);
            item = null;
        }

        _buyAll.SetDisplay(_buyList.Count > 0);

        if (_currentSellPage * ITEMS_PER_PAGE >= _buyList.Count)
        {
            _currentSellPage = _currentSellPage > 0 ? _currentSellPage - 1 : 0;
        }

        RefreshBuy();
    }

    /// <summary>
    /// A non-merged item is added as a copy carrying count. If the list then spills past the
    /// current page, the page moves forward: page 0 holding 12, adding a 13th, gives 12 &lt; 13, so
    /// page 1.
    /// </summary>
    public void AddBuyItem(int count, ItemDescription item)
    {
        // Group the new items with the stack of the same item id
        if (item.InventoryCategoryID != ItemFilterCategory.Tool &&
            item.InventoryCategoryID != ItemFilterCategory.Cosmetic &&
            item.InventoryCategoryID != ItemFilterCategory.Doll)
        {
            for (int i = 0; i < _buyList.Count; i++)
            {
                if (_buyList[i].ItemId == item.ItemId)
                {
                    _buyList[i].ItemNumber += count;
                    RefreshBuy();
                    return;
                }
            }
        }

        ItemDescription addItem = new ItemDescription(item);
        addItem.ItemNumber = count;
        _buyList.Add(addItem);

        _buyAll.SetDisplay(_buyList.Count > 0);

        if ((_currentSellPage + 1) * ITEMS_PER_PAGE < _buyList.Count)
        {
            _currentSellPage++;
        }

        RefreshBuy();
    }

    /// <summary>
    /// Handles inventory-side messages of the form "&lt;prefab&gt;_&lt;stack size&gt;". Sell-grid
    /// messages, items that cannot be dragged, and member-only items for non-subscribers are
    /// ignored. Single items move at once; larger stacks open the quantity menu.
    /// </summary>
    public void OnBuyDragObject(string msg)
    {
        // Buying from buy grid
        if (msg.Contains("Trade2NPC_"))
        {
            return;
        }
        int quantitySeparator = msg.LastIndexOf('_');
        int quantity = int.Parse(msg.Substring(quantitySeparator + 1));
        string prefabName = msg.Remove(quantitySeparator);

        GameFlow.HUDWindow.PlayUISound("OnSelect");
        ItemDescription item = new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName));
        if (!IsDraggable(item))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Item is not draggable/sellable");
            }
            return;
        }

        if (item.MemberOnly && !GameFlow.Subscribe)
        {
            return;
        }

        if (quantity > 1)
        {
            _itemWaitingQuantity = item;
            // Subscribed before opening so the instantiation callback is caught; the handler
            // unsubscribes itself.
            GameFlow.HUDWindow.MenuInstantiateDone += new HUDWindow.MenuInstantiateEventHandler(OpenMenuQuantityDownloaded);
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Quantity);
            _buyAll.SetDisplay(false);
        }
        else
        {
            if (item == null)
            {
                GameFlow.Log("Stored Item null. Probably wrong prefab name");
            }
            else
            {
                RemoveShowedItem(prefabName, 1);
                AddBuyItem(1, item);
            }
        }
    }

    /// <summary>
    /// Example: a stack of 10 with 4 already listed caps the quantity prompt at 6.
    /// </summary>
    private void OpenMenuQuantityDownloaded(string menuToOpen, object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(OpenMenuQuantityDownloaded);
        if (menuToOpen == GameFlow.HUDWindow.Quantity.MenuName)
        {
            DisableDrag();
            UIQuantity uiQuantity = GameFlow.HUDWindow.Quantity.Menu.GetComponent<UIQuantity>();
            int itemCount = GetBuyItemCount(_itemWaitingQuantity);
            uiQuantity.SetStats(base.gameObject, _itemWaitingQuantity.ItemNumber - itemCount, ConfirmationDefines.ConfirmationTypes.Quantity);
        }
    }

    /// <summary>
    /// A Quantity answer moves the chosen count and re-enables dragging and the sell-all button
    /// even on decline. A Vendor answer completes the sale. Other types only log and return without
    /// closing the window.
    /// </summary>
    protected override void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
    {
        if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Quantity)
        {
            if (answer.IsAccepted)
            {
                RemoveShowedItem(_itemWaitingQuantity.PrefabName, answer.Quantity);
                AddBuyItem(answer.Quantity, _itemWaitingQuantity);
            }
            _buyAll.SetDisplay(true);
            EnableDrag();
        }
        else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Vendor)
        {
            if (answer.IsAccepted)
            {
                GameFlow.HUDWindow.PlayUISound("OnRollDone");
                Dictionary<int, int> toBuy = new Dictionary<int, int>();
                // Tool, Cosmetic and Doll items may hold several entries per ItemId, so counts are
                // summed: two entries of one id with 1 each become 2.
                for (int i = 0; i < _buyList.Count; i++)
                {
                    if (toBuy.ContainsKey(_buyList[i].ItemId))
                    {
                        toBuy[_buyList[i].ItemId] += _buyList[i].ItemNumber;
                    }
                    else
                    {
                        toBuy.Add(_buyList[i].ItemId, _buyList[i].ItemNumber);
                    }
                }

                GameGlobals.NpcHandler.SellItems(_currentVendor.GoId, toBuy);
                Acquisitions.OnBananaItemSell(_currentVendor != null ? _currentVendor.Name : string.Empty, toBuy);

                _currentSellPage = 0;
                _buyList.Clear();
                RefreshBuy();
                SwitchBuy();
            }
        }
        else
        {
            Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
            return;
        }

        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
    }

    /// <summary>
    /// Total is the sum of SellPrice times ItemNumber over every listed entry, formatted for the
    /// label.
    /// </summary>
    private void SetPrice()
    {
        int iValue = 0;
        for (int i = 0; i < _buyList.Count; i++)
        {
            iValue += _buyList[i].SellPrice * _buyList[i].ItemNumber;
        }
        _totalBananas.SetText(GameFlow.GetFormattedCount(iValue));
    }

    /// <summary>
    /// Reads the total back from the label with spaces stripped, so "1 200" parses as 1200; the
    /// confirmation opens only when the total is above zero, and the answer comes back to
    /// OnConfirmation as the Vendor type.
    /// </summary>
    public void SellAll()
    {
        int totalBanana = int.Parse(_totalBananas.Content.text.Replace(" ", string.Empty));
        if (totalBanana > 0)
        {
            string content = _msgConfirmSell.Replace("<BANANA_PRICE>", _totalBananas.GetText() + "<icon index = 01 size = 032X032> ");
            GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Vendor, base.gameObject, content, GameFlow.HUDWindow.Currency);
        }
    }

    /// <summary>
    /// Hides this panel and hands control back to the trade panel.
    /// </summary>
    public void SwitchBuy()
    {
        GameFlow.HUDWindow.PlayUISound("OnScroll");
        base.GetComponent<UIContainer>().SetDisplay(false);
        _uiTrade2NPC.SwitchFromSell();
    }

    /// <summary>
    /// Reapplies the current filter so the inventory side is redrawn before the panel shows.
    /// </summary>
    public void SwitchSell()
    {
        SetItemType(_currentType);
        base.GetComponent<UIContainer>().SetDisplay(true);
    }

    /// <summary>
    /// Has to be called before Start to change the initial state.
    /// </summary>
    public void SwitchToSellFromStart()
    {
        _openSellFromStart = true;
    }
}
