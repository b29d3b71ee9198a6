/*
 * Switches the panels of the auto-group games menu and passes the player's choices on. Start
 * caches nine child panels and sets up the game dropdown. Each Show method hides the panel or
 * panels before it in the chain start, waiting, match found, already in queue, quit queue, timed
 * out, then shows its own panel. The group-play methods swap the start panel for a join or leave
 * panel. Action methods forward the game type, and sometimes the dropdown selection, to
 * GameFlow.PartyManager's AutoGroup, and some close the menu through the HUD window.
 */
using UnityEngine;

public class UIAutoGroupGamesMenu : MonoBehaviour
{

    UIContainer _startGroupingMenu;
    UIContainer _waitingMenuContainer;
    UIContainer _matchFoundMenu;
    UIContainer _alreadyInQueueMenu;
    UIContainer _quitQueueMenu;
    UIContainer _timedOutMenu;
    UIContainer _joinGroupPlay;
    UIContainer _leaveGroupPlay;
    UIContainer _leaveGroupFindPlayers;

    UIAutoGroupGamesWaitingMenu _waitingMenu;

    UIDropdownMenu _dropdownMenu;

    void Start()
    {
        _startGroupingMenu = transform.FindChild("StartGroupingMenu").GetComponent<UIContainer>();
        _waitingMenuContainer = transform.FindChild("WaitingMenu").GetComponent<UIContainer>();
        _matchFoundMenu = transform.FindChild("MatchFoundMenu").GetComponent<UIContainer>();
        _alreadyInQueueMenu = transform.FindChild("AlreadyInQueueMenu").GetComponent<UIContainer>();
        _quitQueueMenu = transform.FindChild("QuitQueueMenu").GetComponent<UIContainer>();
        _timedOutMenu = transform.FindChild("TimedOutMenu").GetComponent<UIContainer>();

        _joinGroupPlay = transform.FindChild("JoinGroupPlay").GetComponent<UIContainer>();
        _leaveGroupPlay = transform.FindChild("LeaveGroupPlay").GetComponent<UIContainer>();
        _leaveGroupFindPlayers = transform.FindChild("LeaveGroupFindPlayers").GetComponent<UIContainer>();

        _waitingMenu = null;

        SetupDropdownList();
    }

    public void SetupDropdownList()
    {
        // The dropdown sits under the start panel at SortingDropDown/DropdownMenu, and its parent
        // entry is labelled Choose a Game.
        _dropdownMenu = _startGroupingMenu.transform.FindChild("SortingDropDown/DropdownMenu").GetComponent<UIDropdownMenu>();
        _dropdownMenu.SetParentMenuName("Choose a Game");          
    }

    public void HideAllMenus()
    {
        _startGroupingMenu.SetDisplay(false);
        _waitingMenuContainer.SetDisplay(false);
        _matchFoundMenu.SetDisplay(false);
        _alreadyInQueueMenu.SetDisplay(false);
        _quitQueueMenu.SetDisplay(false);
        _timedOutMenu.SetDisplay(false);

        // Hiding the menus also hides the join and leave buttons, while
        // _leaveGroupFindPlayers is left unchanged.
        _joinGroupPlay.SetDisplay(false);
        _leaveGroupPlay.SetDisplay(false);
    }

    public void ShowWaitingMenu(int timeleft, string gameName)
    {
        _startGroupingMenu.SetDisplay(false);
        _waitingMenuContainer.SetDisplay(true);

        // The waiting panel's script is fetched on first use; if it is missing, the panel is still
        // shown but not initialised.
        if (_waitingMenu == null)
        {
            _waitingMenu = transform.FindChild("WaitingMenu").GetComponent<UIAutoGroupGamesWaitingMenu>();
        }

        if (_waitingMenu != null)
        {
            _waitingMenu.Init(timeleft, gameName);
        }


    }

    public void ShowMatchFoundMenu()
    {
        _startGroupingMenu.SetDisplay(false);
        _waitingMenuContainer.SetDisplay(false);
        _matchFoundMenu.SetDisplay(true);
    }

    public void ShowAlreadyInQueueMenuMenu()
    {
        _matchFoundMenu.SetDisplay(false);
        _alreadyInQueueMenu.SetDisplay(true);
    }

    public void ShowQuitQueueMenu()
    {
        _alreadyInQueueMenu.SetDisplay(false);
        _quitQueueMenu.SetDisplay(true);

    }

    public void ShowTimedOutMenu()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("ShowTimedOutMenu ");
        }
        _quitQueueMenu.SetDisplay(false);
        _timedOutMenu.SetDisplay(true);

    }

    public string GetCurrentSelection()
    {
        // Returns null until the dropdown has been found by SetupDropdownList.
        if (_dropdownMenu == null)
        {
            return null;
        }
        return _dropdownMenu.CurrentMenuSelected;
    }

    public void ShowLeaveGroupFindPlayers()
    {
        _startGroupingMenu.SetDisplay(false);
        _joinGroupPlay.SetDisplay(false);
        _leaveGroupFindPlayers.SetDisplay(true);
    }

    public void ShowLeaveGroupPlay()
    {
        _startGroupingMenu.SetDisplay(false);
        _joinGroupPlay.SetDisplay(false);
        _leaveGroupPlay.SetDisplay(true);
    }

    public void ShowJoinGroupPlay()
    {

        // Panels are looked up again when null, so this can run before Start has cached them.
        if (_joinGroupPlay == null)
        {
             _joinGroupPlay = transform.FindChild("JoinGroupPlay").GetComponent<UIContainer>();
        }

        if (_startGroupingMenu == null)
        {
            _startGroupingMenu = transform.FindChild("StartGroupingMenu").GetComponent<UIContainer>();
        }
        _startGroupingMenu.SetDisplay(false);
        _joinGroupPlay.SetDisplay(true);
    }

    void Cancel(string gameType)
    {
        // Closes the whole menu through the HUD window; gameType is not used.
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AutoGroupGamesMenu);
    }

    void LeaveQueue(string gameType)
    {
     
    }

    public void LeaveGroupAndPlayGame(string gameType)
    {
        UIParty party = GameFlow.PartyManager;
        // Passes the dropdown selection, which can be null, alongside the game type.
        party.AutoGroup.LeaveAutoGroupQueueAndPlayGame(gameType,GetCurrentSelection());
    }

    public void LeaveGroupAndFindPlayers(string gameType)
    {
        UIParty party = GameFlow.PartyManager;
        // Leaves the queue first, then closes the menu.
        party.AutoGroup.LeaveAutoGroupQueue(gameType);
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AutoGroupGamesMenu);
    }

    public void PlayGame(string gameType)
    {
        string preferedGame = GetCurrentSelection();
        UIParty party = GameFlow.PartyManager;
        // Forwards the game type and the dropdown selection to the party's AutoGroup.
        party.AutoGroup.PlayGame(gameType, preferedGame);
    }

    public void OnAutoGroupGamesIconHover()
    {
        
    }
}
