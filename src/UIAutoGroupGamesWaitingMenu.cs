/*
 * Fills the auto-group waiting panel. Init stores the estimate on the party's AutoGroup and writes
 * the game name into the title. Update then rewrites the wait label every frame from that
 * AutoGroup's remaining-time text, so the countdown is kept there rather than here. Both labels
 * are found on first use, and a method returns early when its label component is not found.
 * PlaceHolderMethod moves the menu on to its match-found panel.
 */
using UnityEngine;
using System;


public class UIAutoGroupGamesWaitingMenu : MonoBehaviour
{

    UILabel _waitingTimeDisplay;
    UILabel _titleText;
    TimeSpan waitingTime;
    DateTime _beginTime;
    DateTime _targetTime;

    UILabel _estimatedTime;
    int secondsleft;

    void Start()
    {

    }

    void Update()
    {
        UpdateEstimatedTime();
    }




    public void Init(int msecs, string gameName)
    {
        UIParty party = GameFlow.PartyManager;
        party.AutoGroup.SetEstimatedTime(msecs);



        if (_titleText == null)
        {
            _titleText = transform.FindChild("TitleText").GetComponent<UILabel>();
            if (_titleText == null)
            {
                return;
            }
        }

        _titleText.Content.text = "We are finding players to join:\n" + gameName;

    }

    public void UpdateEstimatedTime()
    {

        if (_waitingTimeDisplay == null)
        {
            _waitingTimeDisplay = transform.FindChild("WaitingTimeDisplay").GetComponent<UILabel>();
            if (_waitingTimeDisplay == null)
            {
                return;
            }
        }

        UIParty party = GameFlow.PartyManager;
        string time = party.AutoGroup.GetEstimatedTimeRemainingText();

        _waitingTimeDisplay.Content.text = "Estimated wait\n "+time;

    }

    void PlaceHolderMethod(string GameType)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("GameType : " + GameType);
        }

        UIAutoGroupGamesMenu menu = GameFlow.HUDWindow.AutoGroupGamesMenu.Menu.GetComponent<UIAutoGroupGamesMenu>();

        menu.ShowMatchFoundMenu();
    }
}
