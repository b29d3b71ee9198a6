/*
 * Turns a list of item IDs into a row of cash-shop item slots. SetItemsButtons resolves and
 * price-sorts the items, and SetItemsButtonInfo fills each child slot's rarity, icon, inspector,
 * button and price. A click on a slot button comes back as the ItemToSellClicked message with the
 * item ID as text. That handler stores the ID in _itemIDToOpenAt and opens the cash shop menu.
 * OpenCashShopMenu then waits for MenuInstantiateDone and passes the stored ID on.
 * GoToCashShopButtonClicked follows the same subscribe-then-open pattern but lands on the NewItems
 * tab instead.
 */
using A2m.Server;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemToSellInCashShop : MonoBehaviour
{
    /// <summary>
    /// Resolved items in display order; replaced by a new list on every SetItemsButtons call.
    /// </summary>
    protected List<ItemDescription> _itemDescriptionList;
    /// <summary>
    /// Carries the clicked item ID from ItemToSellClicked to OpenCashShopMenu, across the
    /// asynchronous menu instantiation; reset to 0 once consumed.
    /// </summary>
    private int _itemIDToOpenAt;

    /// <summary>
    /// Unknown IDs are dropped with a warning, so slot indexes follow the surviving items. For
    /// example, IDs [5, 9, 42] with 9 unknown fill only Item_0 and Item_1.
    /// </summary>
    protected void SetItemsButtons(List<int> itemsToDisplay)
    {
        _itemDescriptionList = new List<ItemDescription>();

        foreach(int itemID in itemsToDisplay)
        {
            ItemDescription itemToSell = GameGlobals.ItemHandler.GetItemFromId(itemID);
            if(itemToSell != null)
            {
                _itemDescriptionList.Add(itemToSell);
            }
            else
            {
                Debug.LogWarning(String.Format("ERROR : ItemToSellInCashShop.cs::Start() : The following item ID was not valid (not found by GetItemFromId()). Item ID: {0}.", itemID));
            }
        }

        // Sorting happens before filling, so Item_0 gets the cheapest item; equal prices fall back
        // to the vendor sorter's order.
        _itemDescriptionList.Sort(new NewNCItemSorter());

        SetItemsButtonInfo(_itemDescriptionList);
    }

    /// <summary>
    /// Item i goes to child "ItemsToSell/Item_i". A missing slot, container or sub-widget is
    /// skipped silently, and slots beyond items.Count are left untouched. Every sub-part is
    /// optional, so a slot layout can omit any of them.
    /// </summary>
    private void SetItemsButtonInfo(List<ItemDescription> items)
    {
        for(int index = 0;index < items.Count; index++)
        {
            Transform itemToSell = transform.FindChild("ItemsToSell/Item_"+index.ToString());
            if(itemToSell != null)
            {
                UIContainer itemContainer = itemToSell.GetComponent<UIContainer>();
                if(itemContainer != null)
                {
                    itemContainer.SetDisplay(true);

                    Transform ItemRarity = itemToSell.FindChild("Rarity");
                    if(ItemRarity != null)
                    {
                        UILabel itemRarityLabel = ItemRarity.GetComponent<UILabel>();
                        if(itemRarityLabel != null)
                        {
                            // RarityId is treated as 1-based: rarity 1 picks
                            // ItemRarityBackground[0], rarity 3 picks [2].
                            itemRarityLabel.ChangeNormalBackground(GameFlow.HUDWindow.ItemRarityBackground[items[index].RarityId-1]);
                        }
                    }

                    Transform ItemIcon = itemToSell.FindChild("Icon");
                    if(ItemIcon != null)
                    {
                        UILabel itemIconLabel = ItemIcon.GetComponent<UILabel>();
                        if(itemIconLabel != null)
                        {
                            itemIconLabel.Content.image = GameFlow.IconBankManager.GetItemIcon(items[index].PrefabName); 
                        }
                    }

                    Transform ItemButton = itemToSell.FindChild("Button");
                    if(ItemButton != null)
                    {
                        UIItemInspector itemInspector = ItemButton.GetComponent<UIItemInspector>();
                        UIButton itemButton = ItemButton.GetComponent<UIButton>();

                        if(itemInspector != null)
                        {
                            itemInspector.SetItem(items[index]); 
                        }

                        if(itemButton != null)
                        {
                            itemButton.enabled = true;
                            // The button sends this method name as a message on click, and the ID
                            // string below is its argument; ItemToSellClicked parses that string
                            // back to an int.
                            itemButton.MessageOnClick = "ItemToSellClicked";
                            itemButton.MessageDataOnClick = items[index].ItemId.ToString();
                        }
                    }

                    Transform ItemPrice = itemToSell.FindChild("Price");
                    if(ItemPrice != null)
                    {
                        UILabel itemPriceLabel = ItemPrice.GetComponent<UILabel>();
                        if(itemPriceLabel != null)
                        {
                            // Shows the formatted price with an " NC" suffix, e.g. a count of 500
                            // plus " NC".
                            itemPriceLabel.SetText(GameFlow.GetFormattedCount(items[index].GetPrice()) + " NC");        
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// If the text does not parse, TryParse leaves 0 in _itemIDToOpenAt. Removing before adding
    /// keeps exactly one subscription even when the slot is clicked again before the menu finishes
    /// opening.
    /// </summary>
    private void ItemToSellClicked(string itemID)
    {
        Int32.TryParse(itemID, out _itemIDToOpenAt);

        GameFlow.HUDWindow.MenuInstantiateDone   -= OpenCashShopMenu;
        GameFlow.HUDWindow.MenuInstantiateDone   += OpenCashShopMenu;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.CashShop);
    }

    /// <summary>
    /// MenuInstantiateDone is raised for any menu, so only the cash shop name is acted on. The
    /// handler unsubscribes itself so it runs once per click, hands over the stored ID, and then
    /// clears it to 0.
    /// </summary>
    public void OpenCashShopMenu(string menuOpened, object data)
    {
        if (menuOpened == GameFlow.HUDWindow.CashShop.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenCashShopMenu;
            SetItemToOpenAt(_itemIDToOpenAt, GameFlow.HUDWindow.CashShop.Menu.GetComponentInChildren<UICashShop>());
            _itemIDToOpenAt = 0;
        }
    }

    /// <summary>
    /// Overridable step; by default the ID is forwarded to the cash shop so it opens at that item.
    /// </summary>
    protected virtual void SetItemToOpenAt(int itemIDToOpenAt, UICashShop cashshopMenu)
    {
        cashshopMenu.SetItemToOpenAt(itemIDToOpenAt);
    }

    /// <summary>
    /// The parameter is ignored; this uses the same remove-then-add subscription guard as
    /// ItemToSellClicked, but with a separate handler.
    /// </summary>
    private void GoToCashShopButtonClicked(string param)
    {
        GameFlow.HUDWindow.MenuInstantiateDone   -= OpenCashShopMenuFromBtn;
        GameFlow.HUDWindow.MenuInstantiateDone   += OpenCashShopMenuFromBtn;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.CashShop);
    }

    /// <summary>
    /// Runs once after the cash shop is instantiated, then switches it to the NewItems tab.
    /// </summary>
    public void OpenCashShopMenuFromBtn(string menuOpened, object data)
    {
        if (menuOpened == GameFlow.HUDWindow.CashShop.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenCashShopMenuFromBtn;
            GameFlow.HUDWindow.CashShop.Menu.GetComponentInChildren<UICashShop>().SetStartingTab(UICashShop.CashShopFilterType.NewItems);
        }
    }
}
