/*
 * Lets the player pick one of four tribes and confirms the change before applying it. Button
 * messages arrive as tribe names, which are mapped to TribeType and put into a confirmation window
 * that carries the tribe as its data. An accepted answer changes the allegiance if it differs,
 * updates an open power jewel menu and closes this menu.
 */
using System.Collections.Generic ;
using UnityEngine ;
using A2m ;
using A2m.Server ;

public class UIChangeAllegianceMenu : MonoBehaviour
{
    public UIButton[] TribeButton ;
    public UILabel[] TribeIcon ;
	
    private string _changeTribeConfirm = "PJ_ChangeTribeConfirm" ;
    
    private Dictionary<TribeType, string> _localizedTribeName = new Dictionary<TribeType, string>();

    /// <summary>
    /// Localizes the confirmation format and the names of the four tribes offered.
    /// </summary>
    private void Start()
    {
        // The localized text overwrites the key itself, so afterwards the field holds the format
        // used in NewAllegianceSelected.
        GameGlobals.LocalizationHandler.GetUIText(_changeTribeConfirm, out _changeTribeConfirm);
        foreach (TribeType tribeType in new TribeType[] { TribeType.Bone, TribeType.Shadow, TribeType.Outlaw, TribeType.Wild })
        {
            string tribeName;
            // Keys are built from the enum name, so TribeType.Bone gives Bone_TRIBE_NAME_SINGULAR.
            GameGlobals.LocalizationHandler.GetUIText(tribeType + "_TRIBE_NAME_SINGULAR", out tribeName);
            _localizedTribeName[tribeType] = tribeName;
        }
    }

    private void AllegianceSelected( string tribeType )
    {
		// Any name other than these four is ignored, which keeps the _localizedTribeName lookups
		// to the four keys that Start filled.
		if ( tribeType == "Bone")
			NewAllegianceSelected( TribeType.Bone );
        else if ( tribeType == "Shadow")
			NewAllegianceSelected( TribeType.Shadow );
        else if ( tribeType == "Outlaw")
			NewAllegianceSelected( TribeType.Outlaw );
        else if ( tribeType == "Wild")
			NewAllegianceSelected( TribeType.Wild );
    }
    
    private void NewAllegianceSelected(TribeType tribeType)
    {
        GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow( ConfirmationDefines.ConfirmationTypes.ChangeAllegiance, 
                                                                            this.gameObject, 
                                                                            string.Format( _changeTribeConfirm, _localizedTribeName[tribeType]  ) ,
                                                                            null,
																		    tribeType);
    }
	
	private void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		if ( answer.ConfirmationType != ConfirmationDefines.ConfirmationTypes.ChangeAllegiance )
		{
			Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled." );
			return;
		}

        // A declined answer skips straight to closing the window; the tribe is read back from the
        // data passed when the window was opened.
        if (answer.IsAccepted && answer.ConfirmationData != null && answer.ConfirmationData is TribeType)
        {
            TribeType tribeType = (TribeType)answer.ConfirmationData;

            // Picking the current tribe still switches the jewel tab and closes the menu, but
            // makes no allegiance change and logs no stat.
            if (tribeType != (GameGlobals.CharacterInfos.PlayerInfos.Character as CharacterLightData).Allegiance)
            {
                Omniture.LogOmniture("MQStats.tribeMemberUpdate", (int)tribeType);
                GameGlobals.CharacterHandler.ChangeAllegiance(tribeType);
            }

            if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.PowerJewelMenu))
            {
                GameFlow.HUDWindow.PowerJewelMenu.Menu.GetComponent<UIPowerJewelMenu>().ChangeTribeTab(tribeType);
            }
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ChangeAllegianceMenu);
        }
		
		// Reached for both accepted and declined answers, but not for other confirmation types,
		// which return early.
		GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
	}
}
