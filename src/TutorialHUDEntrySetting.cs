/*
 * Applies one HUD change when a tutorial step begins and, if ResetAfterStep is set, undoes it when
 * the component is disabled. Validate unblocks menu bar entries, changes the trackers, opens a
 * menu or shows an interaction key at the companion. OnDisable sends the opposite block, tracker
 * or key call. The undo runs only while Validated is true, so a setting that failed, such as an
 * unknown key name, is not rolled back.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/EntrySettings/TutorialHUDEntrySetting")]
public class TutorialHUDEntrySetting : UIBaseTurorialEntryTask {

    [System.Serializable]
    public enum HUDSetting
    {
        UnblockInventory,
        ShowQuestTracker,
        HideObjectiveTracker,
        OpenMenu,
        ShowKey,
        NONE,
    }

    public HUDSetting SettingType = HUDSetting.NONE;
    public string SettingData;
    public UIMenuBar.Menus UnlockThisMenuOnMenuOpen = UIMenuBar.Menus.NONE;

    public bool ResetAfterStep;

    protected void OnDisable()
    {
        if (ResetAfterStep && Validated)
        {
            if (UnlockThisMenuOnMenuOpen != UIMenuBar.Menus.NONE)
            {
                GameFlow.HUDWindow.GetSideMenuBar().TutorialEntrySetting(UnlockThisMenuOnMenuOpen.ToString(), "Block");
            }

            switch (SettingType)
            {
                case HUDSetting.UnblockInventory:
                    GameFlow.HUDWindow.GetSideMenuBar().TutorialEntrySetting("Inventory", "Block");
                    break;
                case HUDSetting.HideObjectiveTracker:
                    GameFlow.HUDWindow.ObjectiveTracker.SendMessage("HideTracking", false, SendMessageOptions.DontRequireReceiver);
                    break;
                case HUDSetting.ShowQuestTracker:
                    // ShowQuestTracker is undone by hiding the big tracker; OpenMenu has no undo
                    // and reaches the default case.
                    GameFlow.HUDWindow.QuestTracker.SendMessage("HideBigQuestTracker", null, SendMessageOptions.DontRequireReceiver);
                    break;
                case HUDSetting.ShowKey:
                    GameFlow.InputController.AllowedInputOnBlock("Ability05", false);
                    GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
                    break;
                default:
                    break;
            }

        }
    }

    public override bool Validate()
    {
        // Starts as true, so settings without their own result, including NONE, count as met.
        Validated = true;
        if (UnlockThisMenuOnMenuOpen != UIMenuBar.Menus.NONE)
        {
            GameFlow.HUDWindow.GetSideMenuBar().TutorialEntrySetting(UnlockThisMenuOnMenuOpen.ToString(), "UnBlock");
            GameFlow.HUDWindow.GetActivityHubBar().TutorialEntrySetting(UnlockThisMenuOnMenuOpen.ToString(), "UnBlock");
        }

        switch (SettingType)
        {
	        case HUDSetting.UnblockInventory:
	            GameFlow.HUDWindow.GetSideMenuBar().TutorialEntrySetting("Inventory", "UnBlock");
	            break;
	        case HUDSetting.HideObjectiveTracker:
	            GameFlow.HUDWindow.ObjectiveTracker.SendMessage("HideTracking", true, SendMessageOptions.DontRequireReceiver);
	            break;
	        case HUDSetting.ShowQuestTracker:
	            if (!GameFlow.HUDWindow.QuestTracker.BigQuestTrackerOnScreen)
	            {
	                GameFlow.HUDWindow.QuestTracker.SendMessage("HideSmallQuestTracker", null, SendMessageOptions.DontRequireReceiver);
	            }
	            break;
	        case HUDSetting.OpenMenu:
                // The result is whatever the HUD reports for opening the menu named in
                // SettingData.
                Validated = GameFlow.HUDWindow.OpenMenu(SettingData);
	            break;
            case HUDSetting.ShowKey:
	            // SettingData must be an exact KeyCode member name such as "E". It is checked
	            // before parsing, so Enum.Parse is never given an unknown name.
	            if (System.Enum.IsDefined(typeof(KeyCode), SettingData))
	            {
	                Validated = true;
                    // Allows Ability05 input during the block and shows the key at the companion's
                    // transform with the fixed companion offset; OnDisable reverses both.
                    GameFlow.InputController.AllowedInputOnBlock("Ability05", true);
	                GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, (KeyCode)(System.Enum.Parse(typeof(KeyCode), SettingData)), GameFlow.Slave.transform, CompanionTriggerController.KEY_SLAVE_OFFSET);
	            }
	            else
	            {
	                Validated = false;
	            }
	            break;
        }
        return Validated;
    }
}
