/*
 * Drives one quest slot button in the activity hub tracker. UIActivityHubQuestTracker calls
 * NoQuestAvailableYet to hide the slot, or UpdateQuestDescriptionForIcon to show it with a quest
 * giver headshot. OnEnter starts a 0.6-second delay that opens the rollover menu if no other menu
 * is open, and OnExit cancels that delay. When the rollover finishes instantiating, a one-shot
 * handler passes it the stored quest. Start must have cached the UIButton before either tracker
 * call.
 */
using UnityEngine;
using A2m.Server;
using System.Collections;

public class UIActivityHubQuestIcon : MonoBehaviour
{
    private QuestDescription _questDescription;
    private UIButton _questIconButton;

    private void Start()
    { 
        _questIconButton = transform.GetComponent<UIButton>();
    } 

    public void NoQuestAvailableYet()
    {
        _questIconButton.SetDisplay(false);
        _questIconButton.TriggerTooltip = false;
    }

    public void UpdateQuestDescriptionForIcon(QuestDescription questDescription)
    {
        _questIconButton.SetDisplay(true);
		_questIconButton.TriggerTooltip = true;
        _questDescription = questDescription;
        SetupQuestGiverIcon();
    }

    /// <summary>
    /// Conditions are checked top to bottom, so the quest line's tribe wins over a later name
    /// match; e.g. a line of tribe OotuRonus with giver "felix" gets the Ootu headshot. Names are
    /// compared in lower case, so "Memee" matches "memee".
    /// </summary>
    private void SetupQuestGiverIcon()
    {
        QuestLineDescription questLineDescription = GameFlow.QuestCatalog.GetQuestLineData(_questDescription.QuestLineId);

        Texture2D questGiverIcon;
        string questGiverName = _questDescription.QuestgGiverName.ToLower();
        if (questLineDescription.TribeType == TribeType.SeaDragons || questGiverName == "hardtack")
        {
            questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_SeaDragons");
        }
        else if (questLineDescription.TribeType == TribeType.ChimeraFoo || questGiverName == "kama")
        {
            questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_ChimFoo");
        }
        else if (questLineDescription.TribeType == TribeType.OotuRonus || questGiverName == "memee")
        {
            questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_Ootu");
        }
        else if (questLineDescription.TribeType == TribeType.IceRaiders || questGiverName == "flit")
        {
            questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_IceRaiders");
        }
        else if (questGiverName == "argus" || questGiverName == "luca")
        {
            questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_Argus");
        }
        else if (questGiverName == "felix" || questGiverName == "alaina")
        {
            questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_Felix");
        }
        else if (questGiverName == "luna")
        {
            questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_Luna");
        }
        else
        {
            // Givers matching none of the checks above get the headshot for the player's own
            // tribe.
            questGiverIcon = GetTribeCaptainHeadShot();
        }
        _questIconButton.Content.image = questGiverIcon;
    }
    
    /// <summary>
    /// Maps the player's allegiance to a tribe headshot; any allegiance other than the three listed
    /// cases falls to the IceRaiders headshot.
    /// </summary>
    private Texture2D GetTribeCaptainHeadShot()
    {
        Texture2D questGiverIcon;
        
        TribeType playerTribe = GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance;
            
        switch (playerTribe)
        {
            case TribeType.SeaDragons:
                questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_SeaDragons");
                break;
            case TribeType.ChimeraFoo:
                questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_ChimFoo");
                break;
            case TribeType.OotuRonus:
                questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_Ootu");
                break;
            default:
                questGiverIcon = GameFlow.IconBankManager.GetItemIcon("NPC_Headshot_IceRaiders");
                break;
        }
        
        return questGiverIcon;
    }
    
    private void OnEnter()
    {
        // Hidden slots, which hold no quest, never open the rollover.
        if (_questIconButton.GetDisplay())
        {
            StartCoroutine(WaitAndOpenQuestTracker());
        }
    }

    private void OnExit()
    {
        // Leaving before the 0.6-second delay has elapsed cancels the pending open.
        StopAllCoroutines();
    }

    /// <summary>
    /// One-shot handler: it ignores other menus, then detaches itself and fills the rollover with
    /// the quest this icon was showing.
    /// </summary>
    public void OnActivityHubQuestTrackerRollOverMenuOpen(string menuName, object data)
    {
        if (menuName == GameFlow.HUDWindow.ActivityHubQuestTrackerRollOver.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= this.OnActivityHubQuestTrackerRollOverMenuOpen;

            UIActivityHubQuestTrackerRollOver questTrackerRollOverObj = GameFlow.HUDWindow.ActivityHubQuestTrackerRollOver.Menu.GetComponent<UIActivityHubQuestTrackerRollOver>();
            if (questTrackerRollOverObj != null && _questDescription != null)
            {
                questTrackerRollOverObj.SetupActivityHubQuestTracker(_questDescription);
            }
        }
    }

    private IEnumerator WaitAndOpenQuestTracker()
    {
        yield return new WaitForSeconds(0.6f);
        // If any menu is already open, the rollover is skipped for this hover.
        if (!GameFlow.HUDWindow.IsMenuOpen())
        {
            // Detaching before attaching keeps repeated hovers from stacking duplicate handlers.
            GameFlow.HUDWindow.MenuInstantiateDone -= OnActivityHubQuestTrackerRollOverMenuOpen;
            GameFlow.HUDWindow.MenuInstantiateDone += OnActivityHubQuestTrackerRollOverMenuOpen;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.ActivityHubQuestTrackerRollOver);

        }
    }


}
