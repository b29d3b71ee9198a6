/*
 * Runs the spider boss outro. StartSpiderBossOutro blocks input and starts a camera fade. When
 * FadeOver reports true, it hides the HUD, stops contextual music, teleports the player and starts
 * the reverse fade; when it reports false, it unsubscribes and starts the boss dialog. Three timed
 * steps follow: boss dialog, companion dialog and hint. Each step sets a follow camera and a
 * countdown that Update decrements, and Update moves to the next step when the countdown reaches
 * zero. After the hint, Update releases the camera, clears the dialog and gives input and the HUD
 * back. Start fetches the voice-over prefab names and the companion text, which the callbacks
 * store for later use.
 */
using UnityEngine;
using System.Collections.Generic;
 
using A2m.Server;
 
public class SpiderOutroController : MonoBehaviour
{
    public int BossDialogID;
    public int BossConversationID;
    public string CompanionEventName;
    
    public IceTrollDialogMenu DialogMenu;
    
    public int StartSpawnPointID;
    
    public FollowCam.FollowCamSettings BossCamInfo;
    public float BossCamTransitionTime;
    
    public FollowCam.FollowCamSettings CompanionCamInfo;
    public float CompanioneCamTransitionTime;

    public FollowCam.FollowCamSettings HintCamInfo;
    public float HintCamTransitionTime;
    
    //GUI stuff
    public Vector2 introSpiderTextPos;
    public Vector2 introCompanionTextPos;
    
    /// <summary>
    /// The step moves through NotStarted, BossDialog, CompanionDialog, Hint and Done; Update acts
    /// only on the middle three.
    /// </summary>
    private DialogSteps _currentStep = DialogSteps.NotStarted;
    
    private UIContainer _uiContainer;
    
    /// <summary>
    /// Starts at float.MaxValue so that Update never advances a step before StartBossDialog sets a
    /// real duration.
    /// </summary>
    private float _currentStepRemainingTime = float.MaxValue;
    
    private string _bossDialogVOPFName = string.Empty;
    private string _companionEventVOPFName = string.Empty;
    
    // Companion Event msg that should be cached for perf stuff - so, we won't load it from xml always
    private string _companionEventText = string.Empty;
    
    private enum DialogSteps
    {
        NotStarted,
        BossDialog,
        CompanionDialog,
        Hint,
        Done
    }
    
    // Use this for initialization
    void Start () 
    {
        GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.diag, BossConversationID, BossDialogVO, null);
        _uiContainer = DialogMenu.GetComponent<UIContainer>();
        
        CompanionDefines.CompanionEvent companionEvent = GameFlow.CompanionEvents.GetCompanionEvent(CompanionEventName);
        // If there is no companion event, or its message is empty, no companion voice-over is
        // fetched and the companion step shows empty text.
        if(companionEvent != null && !string.IsNullOrEmpty(companionEvent.EventMessage))
        {
            _companionEventText = companionEvent.EventMessage;
            GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.comp, companionEvent.EventId, CompanionDialogVO, null);
        }
        
    }
    
    
    private void BossDialogVO(string prefabName, System.Object data)
    {
        _bossDialogVOPFName = prefabName;
    }
    
    private void CompanionDialogVO(string prefabName, System.Object data)
    {
        _companionEventVOPFName = prefabName;
    }
    
    // note: for public non static methods - let's try to avoid them, becaues if some other gameobject uses a public method - then we don't know what is going on
    // (we'll know from the code, but from designer's PoV, when they plug the method to the trigger receiver - we need to document all of them ..)
    //
    // It will be better to create another gameobject for this and have a "switch" in the trigger receivers
    // 
    private void StartSpiderBossOutro()
    {
        GameFlow.InputController.BlockInput(true, this);

        // Subscribed here and removed in the false branch of FadeOver, so the handler receives the
        // first fade and the reverse fade, then stops listening.
        GameFlow.CameraManager.FadeOver += FadeOver;
        GameFlow.CameraManager.PlayCamFade(true, this, 0.5f);
    }
    
    
    private void FadeOver(bool fadeIn)
    {
        if (fadeIn)
        {
            GameFlow.HUDWindow.ShowHUD(false);
            GameFlow.MusicController.StopMusic(MusicDefines.MusicChannelType.Contextual);
            
            AvatarSyncEventGenerator avatarSyncEventGenerator = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
            
            Vector3 teleportPos = avatarSyncEventGenerator.transform.position;
            // Falls back to the player's current position when no scene object is found for
            // StartSpawnPointID.
            GameObject startSpawnPoint = GameFlow.GetSceneObject(StartSpawnPointID.ToString());
            if (startSpawnPoint != null)
            {
                teleportPos = startSpawnPoint.transform.position;
            }

            // spawnIndex counts the group members enumerated before the local player, matched by
            // character name; a player with no group keeps 0. If the player is the third member,
            // spawnIndex is 2 and the teleport lands 4 units along x from the spawn point. If the
            // name is never matched, spawnIndex ends as the member count.
            int spawnIndex = 0;
            // we need to spawn the pc in "row" for the pcs from the group
            if(GameGlobals.CharacterInfos.PlayerInfos.Character.Group != null) // = in grp
            {
                Dictionary<string,GroupMember> members = GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMembers();
                foreach (KeyValuePair<string, GroupMember> pair in members)
                {
                    if(pair.Value.CharacterName == GameFlow.PlayerController.CharacterName)
                    {
                        break;
                    }
                    
                    spawnIndex++;
                }
            }

            // Only x gets the group offset; y comes from the target position, and the third
            // argument is true when this object's z is greater than 10.
            avatarSyncEventGenerator.TeleportToPosition(teleportPos.x + spawnIndex*2, teleportPos.y, transform.position.z > 10, false);
            GameFlow.PlayerController.ForceDirectionX = 1;
            
            // Starts the reverse fade; the dialog begins only in the false branch, after FadeOver
            // is raised with false.
            GameFlow.CameraManager.PlayCamFade(false, this, 0.5f);
        }
        else
        {
            GameFlow.CameraManager.FadeOver -= FadeOver;
            
            StartBossDialog();
        }
    }

    
    // ========================================================================
    private void StartBossDialog()
    {
        _currentStep = DialogSteps.BossDialog;
        
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, gameObject.transform,
                                                        BossCamInfo, BossCamTransitionTime, this);
        
        GetComponent<TriggerReceiver>().Activate(true, 0); // first spider hide :)
        
        // The value PlayVO returns becomes the step duration; zero or a negative value falls back
        // to 5 seconds.
        _currentStepRemainingTime = GameFlow.VoiceOverController.PlayVO(_bossDialogVOPFName);
        if(_currentStepRemainingTime <= 0)
        {
            _currentStepRemainingTime = 5;
        }
        
        // 1. compose the dialog text
        string bossText = string.Empty;
        Conversation conv = GameFlow.DialogXML.GetConversation(BossDialogID, BossConversationID);
 
        if (conv != null)
        {
            List<ConversationLine> lines = conv.Lines;
            foreach (ConversationLine line in lines)
            {
                // Each line is followed by a space, so two lines "A" and "B" give "A B ".
                bossText += line.Text+" ";
            }
        }
        
        // 2. get the boss name
        string bossName = string.Empty;
        // The name is cut at its last underscore, so "Spider_01" looks up "Spider". The name must
        // contain an underscore, because otherwise LastIndexOf returns -1 and Remove throws.
        string prefabBaseName = gameObject.name.Remove(gameObject.name.LastIndexOf("_"));
        PrefabXML.PrefabDescription prefabDescription = GameFlow.PrefabXML.GetPrefabDescription(prefabBaseName);
        if (prefabDescription != null)
        {
            bossName = prefabDescription.InGameName;
        }

        // 3. set the targetted positions
        _uiContainer.RenderWindow.WindowParams.x = introSpiderTextPos.x;
        _uiContainer.RenderWindow.WindowParams.y = introSpiderTextPos.y;
        
        // 4. display the dialog
        DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.Boss, "   "+bossName, bossText);
    }
    
    // ========================================================================
    private void StartCompanionDialog()
    {
        _currentStep = DialogSteps.CompanionDialog;
        
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, GameFlow.Player.transform,
                                                CompanionCamInfo, CompanioneCamTransitionTime, this);
        
        _currentStepRemainingTime = GameFlow.VoiceOverController.PlayVO(_companionEventVOPFName);
        if(_currentStepRemainingTime <= 0)
        {
            _currentStepRemainingTime = 5;
        }

        _uiContainer.RenderWindow.WindowParams.x = introCompanionTextPos.x;
        _uiContainer.RenderWindow.WindowParams.y = introCompanionTextPos.y; 
        
        DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.Companion, string.Empty, _companionEventText);
        
    }
    
    // ========================================================================
    private void StartHint()
    {
        _currentStep = DialogSteps.Hint;
        
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, 
            GameFlow.Player.transform, HintCamInfo, HintCamTransitionTime, 
            this);
        
        // The hint step plays no voice-over and lasts a fixed 5 seconds.
        _currentStepRemainingTime = 5;
    }
    
    // Update is called once per frame
    void Update () 
    {
        // The check comes before the decrement, so a step started here has its full duration
        // counted from the next frame. After Done no branch matches, and the timer just keeps
        // falling.
        if(_currentStepRemainingTime <= 0)
        {
            if(_currentStep == DialogSteps.BossDialog)
            {
                _currentStep = DialogSteps.CompanionDialog;
                
                StartCompanionDialog();
            }
            else if(_currentStep == DialogSteps.CompanionDialog)
            {
                _currentStep = DialogSteps.Hint;
                
                StartHint();
            }
            else if(_currentStep == DialogSteps.Hint)
            {
                // Releases the follow-camera settings that all three steps registered with this
                // component as owner, then hides the dialog by switching to mode None.
                GameFlow.CameraManager.RemoveFollowCamInfo(this);
                
                _currentStep = DialogSteps.Done;
                DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.None, string.Empty, string.Empty);
                
                UnblockHudElements();
            }
        }
        
        _currentStepRemainingTime -= Time.deltaTime;
    }
    
    private void UnblockHudElements()
    {
        // Undoes the BlockInput call made in StartSpiderBossOutro, using the same owner.
        GameFlow.InputController.BlockInput(false, this); 
        GameFlow.HUDWindow.ShowHUD(true);
        
        GameFlow.HUDWindow.ObjectiveTracker.ShowQuestTracker();
        GameFlow.HUDWindow.AllowPopup = true;
    }
    
    
    public void OnDisable()
    {
        // Restores the quest tracker, the HUD and popups whenever the component is disabled,
        // including in the middle of the outro, but only while HUDWindow is not null.
        if(GameFlow.HUDWindow!=null)
        {
            GameFlow.HUDWindow.ObjectiveTracker.ShowQuestTracker();
            GameFlow.HUDWindow.ShowHUD(true);
            
            GameFlow.HUDWindow.AllowPopup = true;
        }
    }
}
