/*
 * Logs the game type in debug builds, then moves the HUD's auto-group games menu from its
 * quit-queue panel to its timed-out panel.
 */
using UnityEngine;

public class UIAutoGroupGamesQuitQueue : MonoBehaviour {

    void PlaceHolderMethod(string GameType)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("GameType : " + GameType);
        }

        UIAutoGroupGamesMenu menu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();
        menu.ShowTimedOutMenu();
    }
}
