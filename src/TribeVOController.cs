/*
 * Plays the player's tribe introduction voice-over. Awake picks a VO ID from the character's
 * allegiance and asks the VoiceOverController to download it, with TribeIntroVO as the callback.
 * The VO plays only once it has both downloaded and been triggered by TriggerCameraVO. Whichever
 * of the two happens second starts playback.
 */
using A2m.Server;
using UnityEngine;

// -------------------------------------------------------------------------------------
// Start of the Tribe introduction VO
// -------------------------------------------------------------------------------------
public class TribeVOController : MonoBehaviour {
    #region Members
    #pragma warning disable 0649
    public int TribeBoneVOId = 3917;
    public int TribeGenericVOId = 0;
    public int TribeOutlawVOId = 3914;
    public int TribeShadowVOId = 3916;
    public int TribeWildVOId = 3915;
    public int TribeGreaseVOId = 0; //there is no big quest vo for grease tribe
 #pragma warning restore 0649
    private string _savedPrefabName;
    private bool _triggered;
    #endregion
    
    #region Unity Engine Methods
    protected void Awake()
    {
        TribeType tt = GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance;

        // Allegiances not matched below keep the generic ID.
        int tribeVO = TribeGenericVOId;

        if (tt == TribeType.Bone) 
        {
            tribeVO = TribeBoneVOId;
        }
        else 
         if (tt == TribeType.Outlaw)
        {
            tribeVO = TribeOutlawVOId;
        }
        else 
         if (tt == TribeType.Shadow)
        {
            tribeVO = TribeShadowVOId;
        }
        else 
         if (tt == TribeType.Wild)
        {
            tribeVO = TribeWildVOId;
        }
        else if (tt == TribeType.Grease)
        {
            tribeVO = TribeGreaseVOId;
        }

        // An ID of 0 means no VO. With the default values, Generic and Grease request nothing, so
        // no VO ever plays for them.
        if (tribeVO != 0)
        {
            GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.diag, tribeVO, TribeIntroVO, null);
        }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// This method is called when the VO is received from the server 
    /// </summary>
    /// <param name="prefabName"></param>
    /// <param name="data"></param>
    private void TribeIntroVO(string prefabName, object data)
    {
        _savedPrefabName = prefabName;
        // If the trigger has already fired, the VO plays now. Otherwise TriggerCameraVO will play
        // it later using the saved name.
        if (_triggered)
        {
            GameFlow.VoiceOverController.PlayVO(_savedPrefabName);
         }
    }

    private void TriggerCameraVO() 
    {
        // The _triggered flag makes the trigger fire at most once. If the download has not arrived
        // yet, only the flag is set and the callback does the playing.
        if (_triggered == false)
        {
            if (_savedPrefabName != null)
            {
                GameFlow.VoiceOverController.PlayVO(_savedPrefabName);
            }
            _triggered = true;
        }
    }
    #endregion
}
