/*
 * When the popup is accepted, it plays the accept sound and sets ScrapRecord on the debug logger
 * if one is present. It then jumps to the event looked up by name and closes the event popup.
 */
using UnityEngine;

public class UIPetEventPopup : UIEventPopup
{
    private const string PET_EVENT = "EVT_2012_PetsLaunch";

    public override void AcceptButtonClick()
    {
        GameFlow.HUDWindow.PlayUISound("OnAccept");
        AcessibilityPointLogger accessPointLogger = GameFlow.DebugToolsManager.GetComponent<AcessibilityPointLogger>();
        if (accessPointLogger != null)
        {
            accessPointLogger.ScrapRecord = true;
        }
        GameGlobals.ExtLevelEditor.GoToEvent(GameFlow.EventPrefabsXML.EventIdFromName(PET_EVENT));
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.EventPopupMenu);
    }
}
