using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

/// <summary>
/// Shopping grid menu.
/// Used to link a backgroundTrigger of a UIShoppingGridCatalogElementsCategory to open the associated Tutorial
/// The related UIElement containing this component is CatalogElementsCategory
/// </summary>
public class UIShoppingGridMenu : TutorialElement, IInspectable
{
	/// <summary>
	/// These two arrays run in parallel: vendorNames[i] is the name for catalog id vendorIds[i].
	/// Both must be set and of equal length before OpenVendor runs.
	/// </summary>
	public int[] vendorIds = null;
	public string[] vendorNames = null;

	/// <summary>
	/// Inspection on monkey
	/// </summary>
	/// <param name="inspectorInfos">Inspector infos.</param>
	void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}

	void IInspectable.UpdateInspectorContent (ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}

	void IInspectable.PostProcessInspectorContent (ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}

	/// <summary>
	/// Method that will teleport local player instantly to a Gameobject in our level.
	/// </summary>
	/// <param name="levelPipeGameObjectId">Id of the gameobject int the level.</param>
	private void TeleportToGameObjectInLevel(string levelPipeGameObjectId)
	{
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ShoppingGridMenu);
		GameGlobals.ExtLevelEditor.GoToGameObjectInLevel(levelPipeGameObjectId);
	}

	/// <summary>
	/// Tries to determine the vendor name from an id, to display it on the trade window
	/// </summary>
	/// <param name="vendorListIdString"> id of the vendor </param>
	private void OpenVendor(string vendorListIdString)
	{
		// Throws on non-numeric text.
		int vendorListId = int.Parse(vendorListIdString);
		List<int> vendorItemIdList = GameFlow.VendorCatalogsXML.GetVendorItemList(vendorListId);
		List<ItemDescription> vendorList = GetItemDescriptionsFromItemIds(vendorItemIdList);

		// instantiate a Trade2NPC menu here
		string vendorName = "Hello!";
		for(int i=0; i<vendorIds.Length; ++i)
		{
			if(vendorIds[i] == vendorListId)
			{
				vendorName = vendorNames[i];
				break;
			}
		}

		if (Debug.isDebugBuild)
		{
			Debug.Log("vendorListId=" + vendorListId + " " + vendorItemIdList.Count);
		}

		int vendorId = GameFlow.VendorCatalogsXML.GetVendorIdFromVendorCatalogId(vendorListId);
		Vendor vendor = new Vendor(vendorName, vendorId, vendorList);
		// Removing before adding keeps at most one subscription when OpenVendor is called several
		// times before the menu loads.
		GameFlow.HUDWindow.MenuInstantiateDone -= OnTrade2NPCMenuInstantiated;
		GameFlow.HUDWindow.MenuInstantiateDone += OnTrade2NPCMenuInstantiated;
		GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Trade2NPC, vendor);
	}

	private void OnTrade2NPCMenuInstantiated(string menuName, object data)
	{
		// Other menus' completion events are ignored and leave the handler subscribed until
		// Trade2NPC reports back.
		if(menuName == GameFlow.HUDWindow.Trade2NPC.MenuName)
		{
			GameFlow.HUDWindow.OpenLoadingTimer(false);
			GameFlow.HUDWindow.MenuInstantiateDone -= OnTrade2NPCMenuInstantiated;
			// The data is the Vendor passed to OpenMenu above.
			Vendor vendor = (Vendor)data;
			GameFlow.HUDWindow.Trade2NPC.Menu.GetComponentInChildren<UITrade2NPCOld>().UpdateVendorList(vendor, NPCController.NPCStatus.Unknown);
		}
	}

	/// <summary>
	/// given a list of item ids, creates a list of ItemDescription that will be displayed on the vendor menu.
	/// </summary>
	/// <param name="itemIdList"> given list of item ids </param>
	/// <returns> a list of appropriate ItemDescription </returns>
	private List<ItemDescription> GetItemDescriptionsFromItemIds(List<int> itemIdList)
	{
		List<ItemDescription> itemDescriptionList = new List<ItemDescription>();
		for(int i = 0; i < itemIdList.Count; ++i)
		{
			int itemId = itemIdList[i];
			// Whatever GetItemFromId returns is added as is, so the result has the same count and
			// order as the input ids.
			ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromId(itemId);
			itemDescriptionList.Add(itemDesc);
		}

		return itemDescriptionList;
	}

	/// <summary>
	/// Called when we try to find the contextual interaction. 
	/// </summary>
	/// <param name="context">Context, not used</param>
	/// <param name="item">Item, not used</param>
	/// <returns></returns>
	public override UIBaseComponent GetContextualInteractionElement (string context, string item)
	{
		UIButton element = transform.FindChild("0_NCMall/OpenShopButton").GetComponent<UIButton>();
		// The click message is cleared so the tutorial highlight gets the button without its usual
		// click action.
		element.MessageOnClick = string.Empty;
		return element;
	}

	/// <summary>
	/// Called when clinking a cash shop category to start the associated tutorial
	/// </summary>
	/// <param name="cashShopMenu"></param>
	private void OpenTutorialCashShopMenu(string cashShopMenu)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log("OpenTutorialCashShopMenu : "+cashShopMenu);
		}
		// The argument is logged only. The same tutorial starts for every category.
		TutorialData.SetTutorialData("CashShop", "CashShopTutorial01", true, null);
		GameFlow.TutorialManager.StartTutorial(false);
	}
}
