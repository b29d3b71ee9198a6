/*
 * Runs the teaser spider boss intro cutscene. StartTeaserSpiderBossIntro blocks input and starts a
 * camera fade. On the fade-in callback, FadeOver hides the HUD, teleports the player and fades
 * back; on the fade-out callback it starts the boss entrance. From there Update advances a timed
 * step machine through the entrance camera, the boss dialog, the companion dialog, a short wait
 * and the end, where input and HUD come back, the camera override is removed and the fight music
 * starts. Start requests the voice-over clips and the companion text, and hides an NPC while the
 * quest check fails.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Cutscene;
using A2m;
using A2m.Server;

public class TeaserBattleSpiderIntroController : MonoBehaviour
{
    /// <summary>
    /// Steps run in declaration order. Update acts only on BossEntrance, BossDialog,
    /// CompanionDialog and WaitToEnd, so NotStarted and Done do nothing.
    /// </summary>
    private enum DialogSteps : int
    {
        NotStarted,
        BossEntrance,
        BossDialog,
        CompanionDialog,
        WaitToEnd,
        Done
    }
    #region public members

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

    public Vector2 introTrollTextPos = new Vector2(0, 0);
    public Vector2 introCompanionTextPos = new Vector2(0, 0);
    #endregion
   
    private DialogSteps _currentStep = DialogSteps.NotStarted;
    /// <summary>
    /// float.MaxValue keeps Update from advancing anything until StartBossEntranceCutscene sets a
    /// real duration.
    /// </summary>
    private float _currentStepRemainingTime = float.MaxValue;
    /// <summary>
    /// These stay empty until the voice-over download callbacks fill them. The companion text also
    /// stays empty when no companion event with a message is found.
    /// </summary>
    private string _bossDialogVOPFName = string.Empty;
    private string _companionEventVOPFName = string.Empty;
    private string _companionEventText = string.Empty;
    private UIContainer _uiContainer;
    private DialogSteps _lastStep;
    private SpiderBossController _spiderBossController;
    #region unity messages

    private void Awake()
    {
    }

    private void Start()
    {
        GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.diag, BossConversationID, BossDialogVO);
        _uiContainer = DialogMenu.GetComponent<UIContainer>();
        _spiderBossController = GetComponent<SpiderBossController>();

        CompanionDefines.CompanionEvent companionEvent = GameFlow.CompanionEvents.GetCompanionEvent(CompanionEventName);
        if (companionEvent != null && !string.IsNullOrEmpty(companionEvent.EventMessage))
        {
            _companionEventText = companionEvent.EventMessage;
            GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.comp, companionEvent.EventId, CompanionDialogVO);
        }

        // While the quest is not completed and validated, HideNPC passes the NPC's trigger to its
        // SpiderFightStart.
        if (!GameFlow.QuestManager.IsQuestCompletedAndValidated(806))
        {
            HideNPC(_spiderBossController.NPCId, _spiderBossController.NPCTriggerId);
        }
    }

    private void Update()
    {
        // Each step sets its own duration on entry. When that time runs out, the switch calls the
        // next step's start method, which resets the timer. CompanionDialog instead waits a fixed
        // 3.25 s in WaitToEnd before EndDialog.
        if (_currentStepRemainingTime <= 0)
        {
            if (_currentStep != _lastStep)
            {
                _lastStep = _currentStep;
            }
            switch (_currentStep)
            {
                case DialogSteps.BossEntrance:
                {
                    StartBossDialog();
                }
                break;
                case DialogSteps.BossDialog:
                {
                    StartCompanionDialog();
                }
                break;
                case DialogSteps.CompanionDialog:
                {
                    _currentStepRemainingTime = 3.25f;
                    _currentStep = DialogSteps.WaitToEnd;
                }
                break;
                case DialogSteps.WaitToEnd:
                {
                    EndDialog();
                }
                break;
            }
        }

        // The timer keeps decreasing after Done, but since no case handles Done, nothing else
        // happens.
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
    #endregion

    #region methods

    private void StartTeaserSpiderBossIntro()
    {
        // The intro is skipped entirely once the quest is completed and validated; otherwise the
        // sequence continues in FadeOver.
        if (!GameFlow.QuestManager.IsQuestCompletedAndValidated(806))
        {
            // Input is blocked with this object as owner, and EndDialog unblocks it with the same
            // owner.
            GameFlow.InputController.BlockInput(true, this);
            GameFlow.CameraManager.FadeOver += FadeOver;
            GameFlow.CameraManager.PlayCamFade(true, this);
        }
    }

    private void HideNPC(string id, string id2)
    {
        GameObject npc = GameFlow.GetSceneObject(id);
        GameObject npcTrigger = GameFlow.GetSceneObject(id2);

        if (npc != null)
        {
            NPCMysterious m = npc.GetComponent<NPCMysterious>();
            m.SpiderFightStart(npcTrigger);
        }
    }

    private void FadeOver(bool fadeIn)
    {
        // The fade-in callback runs while the screen is covered: the HUD and popups are turned off
        // and the player is teleported before the fade back out.
        if (fadeIn)
        {
            //HUD off
            GameFlow.HUDWindow.ShowHUD(false);
            // this stop the notif popup
            GameFlow.HUDWindow.AllowPopup = false;
            AvatarSyncEventGenerator avatarSync = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
            Vector3 avatarZonePosition = avatarSync.transform.position;
            // The spawn point is looked up by its numeric ID as a string; if it is missing, the
            // player is teleported to where they already stand.
            GameObject startPos = GameFlow.GetSceneObject(StartSpawnPointID.ToString());
            if (startPos != null)
            {
                avatarZonePosition = startPos.transform.position;
            }
            avatarSync.TeleportToPosition(avatarZonePosition.x, avatarZonePosition.y, transform.position.z > 10, false);

            GameFlow.PlayerController.ForceDirectionX = 1;
            GameFlow.CameraManager.PlayCamFade(false, this);
        }
        else
        {
            // Unsubscribing here keeps later fades from restarting the cutscene.
            GameFlow.CameraManager.FadeOver -= FadeOver;
            StartBossEntranceCutscene();
        }
    }

    private void StartBossEntranceCutscene()
    {
        _currentStep = DialogSteps.BossEntrance;
        GameFlow.SlaveController.ShowNameTag(false);
        GameFlow.StateActEmote.SetEmoteChosen("BossIntroListen");

        GameObject doorObject = GameFlow.GetSceneObject(ArenaDoorID.ToString());
        if (doorObject == null)
        {
            doorObject = gameObject;
        }

        // The camera focuses on this object at the highest priority with this object as owner,
        // which is the owner EndDialog passes to RemoveFollowCamInfo.
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, gameObject.transform, BossEntranceCamInfo, BossEntranceCamTransitionTime, this);

        // The entrance step lasts a fixed 5 seconds before StartBossDialog runs.
        _currentStepRemainingTime = 5;
    }

    private void StartBossDialog()
    {
        _currentStep = DialogSteps.BossDialog;

        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, gameObject.transform, BossCamInfo, BossCamTransitionTime, this);
        GetComponent<TriggerReceiver>().Activate(true, 0f);


        // PlayVO's return value is used as the step duration; a result of zero or less falls back
        // to 5 seconds.
        _currentStepRemainingTime = GameFlow.VoiceOverController.PlayVO(_bossDialogVOPFName);
        if (_currentStepRemainingTime <= 0)
        {
            _currentStepRemainingTime = 5;
        }

        string conv = string.Empty;
        Conversation conversation = GameFlow.DialogXML.GetConversation(BossDialogID, BossConversationID);
        if (conversation != null)
        {
            foreach (ConversationLine line in conversation.Lines)
            {
                conv = conv + line.Text + " ";
            }
        }

        string npcName = string.Empty;
        // The prefab name is the object name up to its last underscore, so "Boss_2" becomes
        // "Boss". Its description supplies the displayed in-game name.
        string prefabName = gameObject.name.Remove(gameObject.name.LastIndexOf("_"));
        PrefabXML.PrefabDescription desc = GameFlow.PrefabXML.GetPrefabDescription(prefabName);
        if (desc != null)
        {
            npcName = desc.InGameName;
        }

        if (_uiContainer != null)
        {
            _uiContainer.RenderWindow.WindowParams.x = introTrollTextPos.x;
            _uiContainer.RenderWindow.WindowParams.y = introTrollTextPos.y;
        }

        DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.Boss, "   " + npcName, conv);
    }

    private void StartCompanionDialog()
    {
        _currentStep = DialogSteps.CompanionDialog;

        GameFlow.StateActEmote.SetEmoteChosen("BossIntroTalk");
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, GameFlow.Player.transform, CompanionCamInfo, CompanioneCamTransitionTime, this);

        _currentStepRemainingTime = GameFlow.VoiceOverController.PlayVO(_companionEventVOPFName);
        if (_currentStepRemainingTime <= 0)
        {
            _currentStepRemainingTime = 5;
        }

        _uiContainer.RenderWindow.WindowParams.x = introCompanionTextPos.x;
        _uiContainer.RenderWindow.WindowParams.y = introCompanionTextPos.y;

        DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.Companion, string.Empty, _companionEventText);
    }

    private void EndDialog()
    {
        // Setting Done leaves Update with no matching case, so EndDialog is not repeated.
        _currentStep = DialogSteps.Done;
        GameFlow.CameraManager.RemoveFollowCamInfo(this);
        DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.None, string.Empty, string.Empty);


        GameFlow.InputController.BlockInput(false, this);
        GameFlow.HUDWindow.ShowHUD(true);
        GameFlow.HUDWindow.ObjectiveTracker.HideQuestTracker();

        GameFlow.MusicController.PlayMusic(_spiderBossController.FightMusic, MusicDefines.MusicPlayMode.Loop, MusicDefines.MusicChannelType.Contextual, MusicDefines.PlayingPriority.Medium);
        //Play fight music
    }
    #endregion
}
