/*
 * Handles the accept click on a contextual popup: it logs tracking for the click target, then
 * closes the popup the same way it was opened.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIContextualPopup : MonoBehaviour
{
    /// <summary>
    /// Maps click target keys to Omniture link names; a target not listed here gets no Omniture
    /// call.
    /// </summary>
    private static Dictionary<string, string> targetTrackingMap = new Dictionary<string, string>
    {
        {"hud", "MQStats.linkMembership"},
        {"map", "MQStats.linkMapMembership"},
        {"revive", "MQStats.linkInstantRevive"},
        {"quest", "MQStats.linkPremiumQuestBuyMember"},
        {"item-pet", "MQStats.linkPets"}
    };

    public void AcceptButtonClick(string target)
    {
        TrackTarget( target );

        // Popups in the HUD menu close by quitting ContextualPopupMenu; a popup placed in another
        // container hides its parent container instead.
        if( GameFlow.ContextualPopup.IsShowingHudWindowPopup() )
        {
            GameFlow.HUDWindow.QuitMenu( GameFlow.HUDWindow.ContextualPopupMenu );
        }
        else
        {
            transform.parent.gameObject.GetComponent<UIContainer>().SetDisplay( false );
        }
    }

    private void TrackTarget( string target )
    {
        if( target != null && targetTrackingMap.ContainsKey( target ) )
        {
            if( Debug.isDebugBuild )
            {
                Debug.Log( string.Format( "Found ContextualPopup tracking '{0}', for target '{1}'", targetTrackingMap[ target ], target ) );
            }

            Omniture.LogOmniture( targetTrackingMap[ target ] );
        }
        else if( Debug.isDebugBuild )
        {
            Debug.Log( string.Format( "No ContextualPopup tracking for target '{0}'", target ) );
        }

        // Sent for every click, tracked or not, with the object's name given for both arguments.
        Analytics.ContextualUpsell.OnClick( this.gameObject.name, this.gameObject.name );
    }
}
