/*
 * Resolves a HUD control for a tutorial step from the HudInteractionType and HudInteractionItem
 * settings, then hands it to the base focus logic. For the menu bar, item names map to buttons on
 * the side menu bar, the map button or the activity hub bar. The quick slot type always targets
 * the first combat ability slot. A resolved button flashes while the step is focused and stops
 * flashing when the component is disabled.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/Steps/HudInteraction")]

public class HudInteraction : UIBaseTurorialInteraction 
{
    [System.Serializable]
    public enum UIHudInteractionType 
    {
        MenuBar,
        QuickSlot,
        PlayerZone,
    }

    public UIHudInteractionType HudInteractionType;
    public string HudInteractionItem;

    protected override void OnDisable()
    {
        base.OnDisable();
        if (UIItem != null && UIItem is UIButton)
        {
            ((UIButton)UIItem).SetTutorialFlash(false);
        }
    }
    
    public override Rect SetFocus()
    {
        GetInteractionElement();
        // Base SetFocus runs even when no item was resolved, and with a null UIItem it aborts the
        // tutorial.
        base.SetFocus();

        if (UIItem != null)
        {
            if (UIItem is UIButton)
            {
                ((UIButton)UIItem).SetTutorialFlash(true);
            }
        }

        return GetUIRect(UIItem);
    }

    private void GetInteractionElement()
    {
        if (HudInteractionType == UIHudInteractionType.MenuBar)
        {
            //Old Menus
            UIMenuBar sideMenuBar = GameFlow.HUDWindow.GetSideMenuBar();
                    
            if(sideMenuBar != null)
            {
                // These names are matched only when the side bar exists. A name that matches
                // nowhere leaves UIItem at its current value, for instance the one set in the
                // inspector.
                if (HudInteractionItem == "SocialNoteBook" || HudInteractionItem == "SocialNotebookVersion2")
                {
                    // The last three items come from the activity hub bar and are resolved
                    // whether or not the side bar exists.
                    UIItem = GameFlow.HUDWindow.GetSideMenuBar().MenuItems[UIMenuBar.Menus.MB_FriendsButton].InteractionButton;
                }
                else if (HudInteractionItem == "Inventory")
                {
                    UIItem = GameFlow.HUDWindow.GetSideMenuBar().MenuItems[UIMenuBar.Menus.MB_InventoryButton].InteractionButton;
                }
                else if (HudInteractionItem == "WorldMap")
                {
                    // The world map button is found by a fixed child path under the HUD window,
                    // not through the menu bar items.
                    UIButton mapButton = GameFlow.HUDWindow.transform.FindChild("19_MapAndNotificationIcon/MapButton").GetComponent<UIButton>();
                    UIItem = mapButton;
                }
            }

            // NEW MENU BAR
            if (HudInteractionItem == "QuestJournal")
            {
                UIItem = GameFlow.HUDWindow.GetActivityHubBar().MenuItems[UIMenuBar.Menus.MB_QuestJournalButton].InteractionButton;
            }
            else if (HudInteractionItem == "ShoppingGridMenu")
            {
                UIItem = GameFlow.HUDWindow.GetActivityHubBar().MenuItems[UIMenuBar.Menus.MB_ShoppingButton].InteractionButton;
            }
            else if (HudInteractionItem == "HomeButtonMenu")
            {
                UIItem = GameFlow.HUDWindow.GetActivityHubBar().MenuItems[UIMenuBar.Menus.MB_SocialButton].InteractionButton;
            }
        }
        else if (HudInteractionType == UIHudInteractionType.QuickSlot)
        {
            UIItem = GameFlow.HUDWindow.transform.FindChild("21_CombatQuickSlots/Slot0/AbilityHotKeyBtn").GetComponent<UIBaseComponent>();
        }
        else
        {
            // PlayerZone lands here, so it never resolves an item and only logs the name.
            Debug.LogWarning("HudInteractionItem is unable to get UIItem : " + HudInteractionItem);
        }
    }
}
