/*
 * Builds the cash shop's new-items menu and logs an analytics event with the latest release date
 * among those items; an empty list logs nothing. Picking an item opens the cash shop filtered to
 * new items.
 */
using UnityEngine;
using A2m.Server;
using System;

public class NewCashShopItemMenu : ItemToSellInCashShop {

    void Start()
    {
        SetItemsButtons(GameFlow.VendorCatalogsXML.GetNewCashShopItemList());
        DateTime topDate = DateTime.MinValue;
        foreach (ItemDescription i in _itemDescriptionList)
        {
            if (i.ReleaseDate > topDate)
                topDate = i.ReleaseDate;
        }
        if (topDate != DateTime.MinValue)
            Omniture.LogOmniture("MQStats.promoPopup", new object[] { topDate });

    }

    protected override void SetItemToOpenAt(int itemIDToOpenAt, UICashShop cashshopMenu)
    {
        cashshopMenu.SetItemToOpenAt(itemIDToOpenAt, UICashShop.CashShopFilterType.NewItems);
    }
}
