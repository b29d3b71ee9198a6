/*
 * Backs the start-grouping panel. Start shows the stop-searching button only when the party exists
 * and its AutoGroup state is not Leave. LeaveQueue leaves the queue, sets that state to Leave and
 * closes the menu, so a later Start hides the button unless the state changes again. PlayGame
 * reads the dropdown in the HUD's auto-group menu before queueing.
 */
using UnityEngine;

public class UIAutoGroupisybeVioStartGrouping : MonoBehaviour
{

    const string SHOW_AUTOGROUP_POPUP_WARNINGS = "showAutoGroupPopupWarnings";

    public UIButton ShowPopupWarningsCheckBox;

    bool _showPopupWarnings = false;

    string _msgChooseGame = "Please choose a game first.";

    UIParty _uiParty;

    UIButton _stopSearchingButton;

    void Start()
    {
        _stopSearchingButton = transform.FindChild("RedButtonStopSearching").GetComponent<UIButton>();

        _uiParty = GameFlow.PartyManager;

        if (_stopSearchingButton != null)
        {
            bool display = false;
            if (_uiParty != null)
            {
                if (_uiParty.AutoGroup.CurrentAutoGroupState != UIAutoGroup.AutoGroupState.Leave)
                {
                    display = true;
                }
            }
            _stopSearchingButton.SetDisplay(display);
        }

    }

    void LeaveQueue(string gameType)
    {
        _uiParty = GameFlow.PartyManager;
        _uiParty.AutoGroup.LeaveAutoGroupQueue(gameType);
        _uiParty.AutoGroup.SetAutoGroupStatus(UIAutoGroup.AutoGroupState.Leave);
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AutoGroupGamesMenu);
    }

    void PlayGame(string GameType)
    {


        UIAutoGroupGamesMenu waitingMenu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();

        string preferedGame = waitingMenu.GetCurrentSelection();

        // When the selection is PARENT_MENU, a popup asks the player to choose a game and nothing
        // is queued.
        if (preferedGame == "PARENT_MENU")
        {
            GameFlow.HUDWindow.PopupMessage(_msgChooseGame);
            return;
        }

        _uiParty = GameFlow.PartyManager;
        _uiParty.AutoGroup.PlayGame(GameType, preferedGame);
    }



    void TogglePopupWarningsCheckBox()
    {
        // _showPopupWarnings starts false and changes only here, so the first toggle sets it true;
        // the checkbox gets the new value first, then the character handler receives it under the
        // SHOW_AUTOGROUP_POPUP_WARNINGS key.
        ShowPopupWarningsCheckBox.ButtonSelection(!_showPopupWarnings);
        _showPopupWarnings = !_showPopupWarnings;
        GameGlobals.CharacterHandler.ShowPopupWarning(SHOW_AUTOGROUP_POPUP_WARNINGS, _showPopupWarnings);
    }
}
