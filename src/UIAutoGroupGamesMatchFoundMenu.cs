/*
 * Logs the game type in debug builds, then moves the HUD's auto-group games menu from its
 * match-found panel to its already-in-queue panel.
 */
using UnityEngine;

public class UIAutoGroupGamesMatchFoundMenu : MonoBehaviour
{

    void PlaceHolderMethod(string GameType)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("GameType 1: " + GameType);
        }

        UIAutoGroupGamesMenu menu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();

        menu.ShowAlreadyInQueueMenuMenu();
    }

}
