/*
 * Runs the spider boss intro cutscene. Start requests voice-over downloads for the boss
 * conversation and the companion event, and the callbacks store the resulting prefab names. The
 * intro blocks input and fades the camera; the first fade callback teleports the player to the
 * start point, spaced by group rank, and starts the reverse fade; the second begins the timed
 * steps. Update counts down the step timer and advances entrance, boss dialog, companion dialog
 * and end. Each step sets the camera, dialog text and a duration from the voice-over length,
 * falling back to 5 seconds.
 */
using UnityEngine;

public class SpiderIntroController : MonoBehaviour
{
    private enum DialogSteps
    {
        NotStarted,
        BossEntrance,
        BossDialog,
        CompanionDialog,
        Done
    }

    /// <summary>
    /// Steps advance strictly in declaration order; Update advances from BossEntrance through
    /// CompanionDialog to Done.
    /// </summary>
    private DialogSteps _currentStep = DialogSteps.NotStarted;

    private UIContainer _uiContainer;

    public int BossDialogID;
    public int BossConversationID;
    public string CompanionEventName;

    public IceTrollDialogMenu DialogMenu;

    public int StartSpawnPointID;
    public int ArenaDoorID;

    public FollowCam.FollowCamSettings BossEntranceCamInfo;
    public float BossEntranceCamTransitionTime;
    public FollowCam.FollowCamSettings BossCamInfo;
    public float BossCamTransitionTime;
    public FollowCam.FollowCamSettings CompanionCamInfo;
    public float CompanioneCamTransitionTime;

    public Vector2 introTrollTextPos;
    public Vector2 introCompanionTextPos;

    private SpiderBossController _spiderBossController;

    /// <summary>
    /// MaxValue keeps Update from advancing until a step sets a real duration.
    /// </summary>
    private float _currentStepRemainingTime = float.MaxValue;

    /// <summary>
    /// Empty until the matching download callback stores a prefab name.
    /// </summary>
    private string _bossDialogVOPFName = string.Empty;
    private string _companionEventVOPFName = string.Empty;

    private string _companionEventText = string.Empty;

    private void Start()
    {
        // Download VO from diag script
        GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.diag, BossConversationID, BossDialogVO);

        _uiContainer = DialogMenu.GetComponent<UIContainer>();
        _spiderBossController = GetComponent<SpiderBossController>();
        // Download VO of companion
        CompanionDefines.CompanionEvent compEvent = GameFlow.CompanionEvents.GetCompanionEvent(CompanionEventName);

        if (compEvent != null)
        {
            // Companion text and voice-over are only set up when the event has a message;
            // otherwise the companion step shows empty text.
            if (!string.IsNullOrEmpty(compEvent.EventMessage))
            {
                _companionEventText = compEvent.EventMessage;
                GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.comp, compEvent.EventId, CompanionDialogVO);
            }
        }
    }

    private void Update()
    {
        // NotStarted and Done have no case, so an expired timer in those steps does nothing.
        if (_currentStepRemainingTime <= 0f)
        {
            switch (_currentStep)
            {
                case DialogSteps.BossEntrance:
                    StartBossDialog();
                    break;
                case DialogSteps.BossDialog:
                    StartCompanionDialog();
                    break;
                case DialogSteps.CompanionDialog:
                    EndDialog();
                    break;
            }
        }
        // Decremented in the same frame a step starts, so that frame counts against the new
        // duration.
        _currentStepRemainingTime -= Time.deltaTime;
    }

    private void BossDialogVO(string prefabName, object data)
    {
        _bossDialogVOPFName = prefabName;
    }

    private void CompanionDialogVO(string prefabName, object data)
    {
        _companionEventVOPFName = prefabName;
    }

    private void StartIceTrollBossIntro()
    {
        GameFlow.InputController.BlockInput(true, this);
        // The handler fires for both fades and unsubscribes itself after the second.
        GameFlow.CameraManager.FadeOver += FadeOver;
        GameFlow.CameraManager.PlayCamFade(true, this);
    }

    private void FadeOver(bool fadeIn)
    {
        if (fadeIn)
        {
            GameFlow.HUDWindow.ShowHUD(false);
            GameFlow.HUDWindow.AllowPopup = false;
            AvatarSyncEventGenerator pc = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();

            Vector3 pos = pc.transform.position;
            GameObject startSpawnPoint = GameFlow.GetSceneObject(StartSpawnPointID.ToString());
            if (startSpawnPoint != null)
            {
                pos = startSpawnPoint.transform.position;
            }

            // Prevent the players from warping on top of each others.
            int offset = 0;
            if (GameGlobals.CharacterInfos.PlayerInfos.Character.Group != null)
            {
                System.Collections.Generic.Dictionary<string, A2m.Server.GroupMember> groups = GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMembers();
                // offset counts group members enumerated before the local character, and equals
                // the member count if it is not found; each rank shifts the player 2 units, so
                // rank 2 lands at x + 4.
                foreach (var member in groups)
                {
                    if (member.Value.CharacterName == GameFlow.PlayerController.CharacterName)
                    {
                        break;
                    }
                    offset++;
                }
            }
            
            // move player to start position
            pc.TeleportToPosition(pos.x + (offset * 2), pos.y, transform.position.z > 10f, false);
            // The player is made to face positive X.
            GameFlow.PlayerController.ForceDirectionX = 1;

            GameFlow.CameraManager.PlayCamFade(false, this);
        }
        else
        {
            // start dialog
            GameFlow.CameraManager.FadeOver -= FadeOver;
            // The handler was removed first, so later camera fades do not restart the cutscene.
            StartBossEntranceCutscene();
        }
    }

    private void StartBossEntranceCutscene()
    {
        _currentStep = DialogSteps.BossEntrance;

        GameFlow.StateActEmote.SetEmoteChosen("BossIntroListen");

        // select a destination (door) object to look at
        GameObject destObject = GameFlow.GetSceneObject(ArenaDoorID.ToString());
        if (destObject == null)
        {
            destObject = gameObject;
        }

        // set the field of view
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, gameObject.transform, this.BossEntranceCamInfo, this.BossEntranceCamTransitionTime, this);
        // The entrance shot always lasts 5 seconds.
        _currentStepRemainingTime = 5f;
    }

    private void StartBossDialog()
    {
        _currentStep = DialogSteps.BossDialog;
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, gameObject.transform, this.BossCamInfo, this.BossCamTransitionTime, this);

        TriggerReceiver bossTrigger = GetComponent<TriggerReceiver>();
        bossTrigger.Activate(true, 0f);

        // VO
        _currentStepRemainingTime = GameFlow.VoiceOverController.PlayVO(_bossDialogVOPFName);
        if (_currentStepRemainingTime <= 0)
        {
            _currentStepRemainingTime = 5f;
        }

        string conversationText = string.Empty;
        A2m.Server.Conversation conv = GameFlow.DialogXML.GetConversation(this.BossDialogID, this.BossConversationID);
        if (conv != null)
        {
            System.Collections.Generic.List<A2m.Server.ConversationLine> lines = conv.Lines;
            foreach (A2m.Server.ConversationLine item in lines)
            {
                // Conversation lines are joined with a trailing space after each.
                conversationText = conversationText + item.Text + " ";
            }
        }

        string name = string.Empty;
        // Drops the suffix after the last underscore, so "Spider_Boss_3" becomes "Spider_Boss";
        // the name must contain an underscore or Remove throws.
        string obName = gameObject.name.Remove(gameObject.name.LastIndexOf("_"));
        PrefabXML.PrefabDescription xmlData = GameFlow.PrefabXML.GetPrefabDescription(obName);
        if (xmlData != null)
        {
            name = xmlData.InGameName;
        }
        
        // Set custom position for spider boss cutscene
        _uiContainer.RenderWindow.WindowParams.x = this.introTrollTextPos.x;
        _uiContainer.RenderWindow.WindowParams.y = this.introTrollTextPos.y;

        DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.Boss, "   " + name, conversationText);
    }

    private void StartCompanionDialog()
    {
        _currentStep = DialogSteps.CompanionDialog;
        GameFlow.StateActEmote.SetEmoteChosen("BossIntroTalk");
        // The companion shot follows the player rather than the boss.
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, GameFlow.Player.transform, this.CompanionCamInfo, this.CompanioneCamTransitionTime, this);

        // VO
        _currentStepRemainingTime = GameFlow.VoiceOverController.PlayVO(_companionEventVOPFName);
        if (_currentStepRemainingTime <= 0)
        {
            _currentStepRemainingTime = 5f;
        }

        // Set custom position for spider boss cutscene (overlapping icetroll text)
        _uiContainer.RenderWindow.WindowParams.x = this.introCompanionTextPos.x;
        _uiContainer.RenderWindow.WindowParams.y = this.introCompanionTextPos.y;

        DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.Companion, string.Empty, _companionEventText);
    }

    private void EndDialog()
    {
        _currentStep = DialogSteps.Done;
        // Removes the camera overrides registered with this component as owner.
        GameFlow.CameraManager.RemoveFollowCamInfo(this);
        DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.None, string.Empty, string.Empty);
        // Releases the input block taken under the same owner in StartIceTrollBossIntro.
        GameFlow.InputController.BlockInput(false, this);
        GameFlow.HUDWindow.ShowHUD(true);
        GameFlow.HUDWindow.ObjectiveTracker.HideQuestTracker();
        GameFlow.MusicController.PlayMusic(_spiderBossController.FightMusic, MusicDefines.MusicPlayMode.Loop, MusicDefines.MusicChannelType.Contextual, MusicDefines.PlayingPriority.Medium, 0f);
    }
}
