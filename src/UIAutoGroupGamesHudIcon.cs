/*
 * Drives the auto-group HUD icon and its four tooltip panels. Start caches the panels and the
 * waiting icon only when a ToolTipQuitQueue child exists, and hides the icon. The Show and hover
 * methods open a tooltip and set _displayTimer in seconds; Update counts it down and then hides
 * every tooltip. While the icon is shown and a timer runs, Update also rewrites the waiting
 * tooltip's estimate. Button handlers forward to the party's AutoGroup, reached through GetParty.
 */
using UnityEngine;

public class UIAutoGroupGamesHudIcon : MonoBehaviour
{

    UIContainer _waitingToolTip;
    UIContainer _matchFoundToolTip;
    UIContainer _quitQueueToolTip;
    UIContainer _timedOutToolTip;

    UIButton _waitingIcon;
    UILabel _waitTimeText;

    UIParty _uiParty;

    bool _display;
    string _gameName;

    /// <summary>
    /// Seconds left before the open tooltip is hidden; 0 means no tooltip is timed.
    /// </summary>
    float _displayTimer;

    void Start()
    {
        if (transform.FindChild("ToolTipQuitQueue") != null)
        {
            _quitQueueToolTip = transform.FindChild("ToolTipQuitQueue").GetComponent<UIContainer>();
            _timedOutToolTip = transform.FindChild("ToolTipTimedOut").GetComponent<UIContainer>();

            _matchFoundToolTip = transform.FindChild("ToolTipMatchFound").GetComponent<UIContainer>();
            _waitingToolTip = transform.FindChild("ToolTipWaiting").GetComponent<UIContainer>();

            _waitingIcon = transform.FindChild("AutoGroupWaitingIcon").GetComponent<UIButton>();
            _waitTimeText = _waitingToolTip.transform.FindChild("TimeRemainingText").GetComponent<UILabel>();
            if (_waitingIcon != null)
            {
                _display = false;
                _waitingIcon.SetDisplay(_display);
            }
        }
    }

    void Update()
    {
        if (_display)
        {
            if (_waitTimeText != null && _displayTimer > 0)
            {
                // The estimate is read from the party's AutoGroup each frame, so it changes as
                // that object's estimate changes.
                _waitTimeText.Content.text = "Estimated wait\n" + GetParty().AutoGroup.GetEstimatedTimeRemainingText();
            }
        }
        else if (_waitingIcon != null)
        {
            // While the icon is hidden, every tooltip is kept hidden on each frame.
            HideAllMenus();

        }


        // if we are displaying an overlay, close it after a period
        if (_displayTimer > 0)
        {
            // A hover sets 2 seconds, so at 60 frames a second the tooltips close after about 120
            // frames.
            _displayTimer -= Time.deltaTime;

            if (_displayTimer <= 0)
            {
                // Clamping to 0 makes the hide run once and stops the estimate refresh above.
                _displayTimer = 0;
                HideAllMenus();



            }
        }
    }

    void HideAllMenus()
    {
        _quitQueueToolTip.SetDisplay(false);
        _matchFoundToolTip.SetDisplay(false);
        _waitingToolTip.SetDisplay(false);
        _timedOutToolTip.SetDisplay(false);
    }

    UIParty GetParty()
    {
        // Fetched on first use and cached once it is non-null.
        if (_uiParty == null)
        {
            _uiParty = GameFlow.PartyManager;

        }
        return _uiParty;
    }

    public void ShowIcon(bool show, string game)
    {
        _display = show;
        if (_display)
        {
            _waitingIcon.SetDisplay(true);
            // The game name is stored only when the icon is shown.
            _gameName = game;
        }
        else
        {
            _waitingIcon.SetDisplay(false);
        }

    }

    public void PlaceHolderMethod()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("PlaceHolderMethod");
        }

        _waitingToolTip.SetDisplay(!_waitingToolTip.GetDisplay());

    }


    public void OnAutoGroupGamesIconHover()
    {
        _displayTimer = 2;
        _waitingToolTip.SetDisplay(true);
    }


    public void ShowWaitingMenu(int timeleft, string gameName)
    {

        HideAllMenus();

        UILabel matchFoundMenuText = _matchFoundToolTip.transform.FindChild("TitleText").GetComponent<UILabel>();
        matchFoundMenuText.Content.text = "We found matching players. Play " + gameName + "now?";
        // Stores the estimate on the party's AutoGroup, which the waiting tooltip text in Update
        // reads; the tooltip stays open for 5 seconds.
        GetParty().AutoGroup.SetEstimatedTime(timeleft);
        UILabel matchFoundMenuTimeleftText = _matchFoundToolTip.transform.FindChild("TimeRemainingText").GetComponent<UILabel>();
        matchFoundMenuTimeleftText.Content.text = "Time Remaining " + GetParty().AutoGroup.GetEstimatedTimeRemainingText();
        _waitingToolTip.SetDisplay(true);
        _displayTimer = 5;
    }

    public void ShowMatchFoundMenu()
    {

        HideAllMenus();

        string gameType = GetParty().AutoGroup.GameName;
        UILabel matchFoundMenuText = _matchFoundToolTip.transform.FindChild("TitleText").GetComponent<UILabel>();
        matchFoundMenuText.Content.text = "We found matching players.Play " + gameType + " now?";
        _matchFoundToolTip.SetDisplay(true);
        // Held open for 15 seconds before Update hides it.
        _displayTimer = 15;

    }

    public void PlayGame(string GameType)
    {
        string gameType = GetParty().AutoGroup.GameName;
        // The id comes from the button's GameType argument together with the party's current
        // GameName; fast travel happens only for a positive id, and the hub level is looked up by
        // name on each call.
        int GameID = GetParty().AutoGroup.GetGameID(GameType, gameType);
        int hubLevelId = GameFlow.WorldGraph.LevelIDFromName("LV_CRS_MiniHub");
        if (GameID > 0)
        {
            GameGlobals.ExtLevelEditor.FastTravelFromAutogrouping(gameType, hubLevelId, GameID,true,false);
        }

    }

    public void NotReady(string GameType)
    {
        GetParty().AutoGroup.RequeueAutoGroup(GameType);
    }

    public void LeaveLine(string GameType)
    {
        GetParty().AutoGroup.LeaveAutoGroupQueue(GameType);
    }

}
