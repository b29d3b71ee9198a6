using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

public class ExternalInterface : MonoBehaviour
{
    public delegate void OnGameStateChangeDelegate(bool isPaused);
	public static event OnGameStateChangeDelegate OnGameStateChange;
	
   	private void Start()
    {
        //all external events need to point to this game object
        //this is so they can be the targets of the javascript
        this.gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
    }
	
    //*************************************************************************
    // Events to relay to the game
    //*************************************************************************
	public delegate void OnZenveLinPurchaseDelegate();	
	public static event OnZenveLinPurchaseDelegate OnZenveLinPurchase;	
	
	/// <summary>
	/// Called when the page loses focus, shows the lost focus popup
	/// </summary>
    public static void OnBlur()
    {
		Debug.Log("ExternalInterface.OnBlur() triggered.");
		// Called by the hosting page when it loses focus.
		GameFlow.HUDWindow.ShowUnityLostFocusPopup();
    }
	
    /// <summary>
    /// The client pausing the game, when a browser-based popup is loaded and displayed.
    /// </summary>
    public static void PauseGame()
    {
        Debug.Log("PauseGame() triggered.");
        // Pause and resume both raise OnGameStateChange, true for paused, false for running.
        if (ExternalInterface.OnGameStateChange != null)
        {
			ExternalInterface.OnGameStateChange(true);
        }
    }
	
	/// <summary>
    /// The client resuming the game.
    /// </summary>
    public static void ResumeGame()
    {
		Debug.Log("ResumeGame() triggered.");
		if (ExternalInterface.OnGameStateChange != null)
		{
			ExternalInterface.OnGameStateChange(false);
		}
    }
	
	/// <summary>
    /// Notify game that the user has successfully purchased NC from the premium browser window.
    /// </summary>
    public static void NotifyZenveLinPurchase()
    {
		Debug.Log("NotifyZenveLinPurchase() triggered.");
        if (ExternalInterface.OnZenveLinPurchase != null)
        {
            ExternalInterface.OnZenveLinPurchase();
        }
    }

	public void PurchasePortalStarterPack(string portalName)
	{
		// Throws if portalName is not in GameFlow.PortalObjects.
		PortalController portalController = GameFlow.PortalObjects[portalName].GetComponent<PortalController>();

		PortalInfos portalInfos = portalController.PortalInfos;

		Dictionary<int, int> portalStarterPackIds = new Dictionary<int, int>();

		// One unit of each condition's first item; a repeated item id makes Dictionary.Add throw.
		foreach (A2m.Server.PortalCondition portalCondition in portalInfos.Conditions)
		{
			// NOTE: For portal S.P. items, the ItemID = Portal KeyItem ID
			portalStarterPackIds.Add(GameGlobals.ItemHandler.GetItemFromId(portalCondition.ItemIds[0]).ItemId, 1);
		}

		// Analytics records the same dictionary after the purchase request is sent.
		GameGlobals.CashShopHandler.BuyItems(A2m.Server.Cashshop.Premium, portalStarterPackIds);

        Analytics.Purchases.OnNcItemPurchase("Portal", portalStarterPackIds); 
	}
}
