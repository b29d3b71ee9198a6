using UnityEngine;
using System.Collections.Generic;

public class NCPremiumBrowserInteraction : MonoBehaviour
{
    /// <summary>
    /// Maps a starter pack key item id to the item whose price is shown.
    /// </summary>
    public static Dictionary<int, int> STARTER_PACK_ID_TO_ITEM_ID = new Dictionary<int, int>
    {
        { 3402, 3400 }, // Tribal Warriors Starter Pack
        { 3403, 3396 }, // Starter Pack - Imaginators
        { 3404, 3392 }, // Starter Pack - Nature Force
        { 566621792, 328610360}, // Starter Pack - Aquos Crux
    };


	/// <summary>
	/// Launches the Membership Subscription enticement popup for users if their
	/// member status is FREE, ELITE or PREMIUM.
	/// </summary>
	/// <param name="tribeId">The tribe where the user's starter pack purchase was made.</param>
	/// <param name="portalName">The name of the portal where the user's starter pack purchase was made.</param>
	/// <param name="keyItemId">The key item ID of the starter pack.</param>
	/// <param name="userNCBalance">The user's amount of NC before making their purchase.</param>
	public static void ShowStarterPackMembershipEnticement(int tribeId, string portalName, int keyItemId, long userNCBalance)
	{
	    // An unknown key item id throws KeyNotFoundException.
	    int starterPackItemId = NCPremiumBrowserInteraction.STARTER_PACK_ID_TO_ITEM_ID[keyItemId];
	
        // The coin cost comes from the mapped item, not from the key item.
        int coinCost = GameGlobals.ItemHandler.GetItemFromId(starterPackItemId).GetPrice();

        Application.ExternalCall ("mq.client.showStarterPackMembershipEnticement", tribeId, portalName, coinCost, userNCBalance);
	}

	/// <summary>
	/// Launches the Membership Subscription enticement popup for users if their
	/// member status is FREE, ELITE or PREMIUM.
	/// </summary>
	public static void ShowHudMembershipEnticement()
	{
        // An empty string asks the page for the default membership type.
        ShowHudMembershipEnticement(string.Empty); // Default is Member
	}
    
	/// <param name="membershipType">The user's last purchased membership type.</param>
    public static void ShowHudMembershipEnticement(string membershipType)
    {
        Application.ExternalCall ("mq.client.showHudMembershipEnticement", membershipType);
    }

	/// <summary>
	/// Launches the Confirm Navigation Dialog when user attempts to navigate to the NC Store (HUB).
	/// </summary>
	/// <param name="url">The URL of the user's intended navigation source.</param>
	public static void OpenConfirmNavigationDialog(string url)
	{
        Application.ExternalCall ("mq.client.openConfirmNavigationDialog", url, true);
	}

    public static string GetNcHubAutoLoginUrl(string url)
    {
        // The auth token is put into the query string without escaping; the url is escaped.
        return string.Format("{0}en/dlc/redirect?username={1}&authToken={2}&url={3}",
                Configuration.WebsiteRootUrl, Configuration.Username, Configuration.LoginAuthToken, System.Uri.EscapeDataString(url ?? string.Empty));
    }
    
    public static void OpenNcHubUrlWithAutoLogin(string url, bool showLostFocusPopup = false)
    {
        // The page is opened first, then the focus popup is shown if requested.
        Application.OpenURL(GetNcHubAutoLoginUrl(url));

        if (showLostFocusPopup)
        {				
            GameFlow.HUDWindow.ShowUnityLostFocusPopup();
        }
    }
}
