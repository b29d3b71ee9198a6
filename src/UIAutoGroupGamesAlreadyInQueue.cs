/*
 * Logs the game type in debug builds, then switches the HUD's auto-group games menu from its
 * already-in-queue panel to its quit-queue panel.
 */
using UnityEngine;

public class UIAutoGroupGamesAlreadyInQueue : MonoBehaviour {

    void PlaceHolderMethod(string GameType)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("GameType : " + GameType);
        }

        UIAutoGroupGamesMenu menu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();

        menu.ShowQuitQueueMenu();
    }

}
