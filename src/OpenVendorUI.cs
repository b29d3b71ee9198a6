using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

/// <summary>
/// Opens the NPC trade window on a vendor catalog. It can open straight into selling.
/// </summary>
public class OpenVendorUI
{
    /// <summary>
    /// Default trader name in case shop has no name
    /// </summary>
    private static string DEFAULT_SHOP_NAME = "Shop";

    private bool _openSellShop;

    /// <summary>
    /// Opens the trade UI with a specific vendor selection based on it's id.
    /// </summary>
    /// <param name="vendorListIdString">VendorListId selected</param>
    public void OpenSpecificVendor(string vendorListIdString, bool openSellShop)
    {
        // Kept in a field because the trade window is configured later, once the menu-instantiated
        // event fires.
        _openSellShop = openSellShop;
        // Throws on text that is not an integer.
        int vendorListId = int.Parse(vendorListIdString);
        List<int> itemList = GameFlow.VendorCatalogsXML.GetVendorItemList(vendorListId);
        List<ItemDescription> itemDescriptions = GetItemDescriptionsFromItemIds(itemList);
        string vendorName = string.Empty;

        if (Debug.isDebugBuild)
        {
            Debug.Log("vendorListId=" + vendorListId + " " + itemList.Count);
        }

        int vendorId = GameFlow.VendorCatalogsXML.GetVendorIdFromVendorCatalogId(vendorListId);
        // vendorName is always empty here. The shown name is set later to DEFAULT_SHOP_NAME.
        Vendor vendor = new Vendor(vendorName, vendorId, itemDescriptions);

        // Removing first keeps the handler from being registered twice when this method is called
        // again before the menu loads.
        GameFlow.HUDWindow.MenuInstantiateDone -= OnTrade2NPCMenuInstantiated;
        GameFlow.HUDWindow.MenuInstantiateDone += OnTrade2NPCMenuInstantiated;

        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Trade2NPC, vendor);
    }

    /// <summary>
    /// Updates buy mode navigation. Called when trade window is loaded
    /// </summary>
    /// <param name="menuName">Loaded menu structure</param>
    /// <param name="data">Menu data, expect <c>Vendor</c></param>
    private void OnTrade2NPCMenuInstantiated(string menuName, object data)
    {
        // The event fires for every menu. Only the Trade2NPC menu is handled, and the handler
        // unsubscribes itself once it runs.
        if (menuName == GameFlow.HUDWindow.Trade2NPC.MenuName)
        {
            GameFlow.HUDWindow.OpenLoadingTimer(false);
            GameFlow.HUDWindow.MenuInstantiateDone -= OnTrade2NPCMenuInstantiated;

            Vendor vendor = (Vendor)data;
            UITrade2NPCOld trade2NPC = GameFlow.HUDWindow.Trade2NPC.Menu.GetComponentInChildren<UITrade2NPCOld>();
            
            // Must be set before UpdateVendorList so the vendor list is loaded with the chosen
            // mode.
            trade2NPC.OpenSellShopDirectly = _openSellShop;
            trade2NPC.UpdateVendorList(vendor, NPCController.NPCStatus.Unknown);
            trade2NPC.SetVendorNameManually(DEFAULT_SHOP_NAME);
        }
    }

    /// <summary>
    /// Returns all Item Descriptions found corresponding the corresponding input
    /// </summary>
    private List<ItemDescription> GetItemDescriptionsFromItemIds(List<int> itemIdList)
    {
        List<ItemDescription> itemDescriptions = new List<ItemDescription>();

        // Output order and count match the input ids. Any lookup result, including null, is added
        // as is.
        for (int i = 0; i < itemIdList.Count; i++)
        {
            int itemId = itemIdList[i];
            ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(itemId);
            itemDescriptions.Add(itemDescription);
        }

        return itemDescriptions;
    }
}
