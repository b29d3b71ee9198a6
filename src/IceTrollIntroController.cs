/*
 * Runs the pre-fight cutscene as a timed chain of steps. Start fetches the boss and companion
 * voice-overs, and their callbacks store only prefab names. StartIceTrollBossIntro blocks input
 * and fades the camera. FadeOver moves the player into place and then starts the entrance step.
 * Update advances BossEntrance, BossDialog and CompanionDialog whenever the step timer runs out.
 * The last step restores input and the HUD and starts the fight music.
 */
using System;
using UnityEngine;

public class IceTrollIntroController : MonoBehaviour
{
	/// <summary>
	/// Steps run in declaration order after NotStarted. Update moves each step to the next and
	/// ignores NotStarted and Done.
	/// </summary>
	private enum DialogSteps
	{
		NotStarted,
		BossEntrance,
		BossDialog,
		CompanionDialog,
		Done
	}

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

	private IceTrollIntroController.DialogSteps _currentStep;

	/// <summary>
	/// Starts at the float maximum so Update never advances a step before StartBossEntranceCutscene
	/// sets a real time.
	/// </summary>
	private float _currentStepRemainingTime = Single.MaxValue;

	private UIContainer _uiContainer;

	private string _bossDialogVOPFName = string.Empty;

	private string _companionEventVOPFName = string.Empty;

	private string _companionEventText = string.Empty;

	private IceTrollBossController _iceTroll;

	private void Start()
	{
		GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.diag, this.BossConversationID, new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(this.BossDialogVO), null);
		this._uiContainer = this.DialogMenu.GetComponent<UIContainer>();
		this._iceTroll = base.GetComponent<IceTrollBossController>();
		CompanionDefines.CompanionEvent companionEvent = GameFlow.CompanionEvents.GetCompanionEvent(this.CompanionEventName);
		// The companion voice-over is fetched only for an event with a message. Otherwise the text
		// and voice-over name stay empty.
		if (companionEvent != null && !string.IsNullOrEmpty(companionEvent.EventMessage))
		{
			this._companionEventText = companionEvent.EventMessage;
			GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.comp, companionEvent.EventId, new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(this.CompanionDialogVO), null);
		}
	}

	/// <summary>
	/// Download callback that keeps only the prefab name, which PlayVO uses later.
	/// </summary>
	private void BossDialogVO(string prefabName, object data)
	{
		this._bossDialogVOPFName = prefabName;
	}

	private void CompanionDialogVO(string prefabName, object data)
	{
		this._companionEventVOPFName = prefabName;
	}

	private void StartIceTrollBossIntro()
	{
		// Input stays blocked, keyed to this component, until the companion step finishes in
		// Update.
		GameFlow.InputController.BlockInput(true, this);
		GameFlow.CameraManager.FadeOver += new CameraManager.FadeOverHandler(this.FadeOver);
		GameFlow.CameraManager.PlayCamFade(true, this, 0.5f);
	}

	private void FadeOver(bool fadeIn)
	{
		// With fadeIn true, the player is placed and a fade back is started. With false, the
		// handler unsubscribes so later fades do not restart the cutscene, and the entrance step
		// begins.
		if (fadeIn)
		{
			GameFlow.HUDWindow.ShowHUD(false);
            // Popups stay off for the rest of the intro and the fight. The outro controller's end
            // step and OnDisable turn them back on.
            GameFlow.HUDWindow.AllowPopup = false;
			Vector3 cutscenePosition = this._iceTroll.GetCutscenePosition();
			AvatarSyncEventGenerator avatarSyncEventGenerator = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
			// The third argument is true when this object's z exceeds 10.
			avatarSyncEventGenerator.TeleportToPosition(cutscenePosition.x, cutscenePosition.y, base.transform.position.z > 10f, false);
			GameFlow.PlayerController.ForceDirectionX = 1;
			GameFlow.CameraManager.PlayCamFade(false, this, 0.5f);
		}
		else
		{
			GameFlow.CameraManager.FadeOver -= new CameraManager.FadeOverHandler(this.FadeOver);
			this.StartBossEntranceCutscene();
		}
	}

	private void StartBossEntranceCutscene()
	{
		this._currentStep = IceTrollIntroController.DialogSteps.BossEntrance;

        GameFlow.StateActEmote.SetEmoteChosen("BossIntroListen", -1f);

        GameObject arenaDoor = GameFlow.GetSceneObject(ArenaDoorID.ToString());
        // If no scene object has ArenaDoorID, the entrance camera targets the troll itself.
        if (arenaDoor == null)
        {
            Debug.Log("phat IceTrollIntroController:StartBossEntranceCutscene didnt find the skull"); 
            arenaDoor = this.gameObject;
        }
        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, arenaDoor.transform, this.BossEntranceCamInfo, this.BossEntranceCamTransitionTime, this);

		// The entrance step has a fixed length because it has no voice-over to time it.
		this._currentStepRemainingTime = 5f;
	}

	private void StartBossDialog()
	{
		this._currentStep = IceTrollIntroController.DialogSteps.BossDialog;
		GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, base.gameObject.transform, this.BossCamInfo, this.BossCamTransitionTime, this);

		base.GetComponent<TriggerReceiver>().Activate(true, 0f);
		// Step length comes from PlayVO. A zero or negative value falls back to 5 s so the
		// cutscene still advances.
		this._currentStepRemainingTime = GameFlow.VoiceOverController.PlayVO(this._bossDialogVOPFName);
		if (this._currentStepRemainingTime <= 0f)
		{
			this._currentStepRemainingTime = 5f;
		}
		string dialogText = string.Empty;
		A2m.Server.Conversation conversation = GameFlow.DialogXML.GetConversation(this.BossDialogID, this.BossConversationID);
		if (conversation != null)
		{
			foreach (A2m.Server.ConversationLine line in conversation.Lines)
			{
				// Each line is followed by one space, so lines "A" and "B" give "A B ".
				dialogText = dialogText + line.Text + " ";
			}
		}
		string inGameName = string.Empty;
		// Strips the last underscore and what follows to look up the display name, so "Troll_7"
		// becomes "Troll". The name must contain an underscore, since Remove(-1) throws.
		string name = base.gameObject.name.Remove(base.gameObject.name.LastIndexOf("_"));
		PrefabXML.PrefabDescription prefabDescription = GameFlow.PrefabXML.GetPrefabDescription(name);
		if (prefabDescription != null)
		{
			inGameName = prefabDescription.InGameName;
		}
		this._uiContainer.RenderWindow.WindowParams.x = this.introTrollTextPos.x;
		this._uiContainer.RenderWindow.WindowParams.y = this.introTrollTextPos.y;
		this.DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.Boss, "   " + inGameName, dialogText);
	}

	private void StartCompanionDialog()
	{
		this._currentStep = IceTrollIntroController.DialogSteps.CompanionDialog;
		// The player switches from the listening emote set at the entrance step to a talking
		// emote, and the camera moves to the player.
		GameFlow.StateActEmote.SetEmoteChosen("BossIntroTalk", -1f);

        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, GameFlow.Player.transform, this.CompanionCamInfo, this.CompanioneCamTransitionTime, this);
		this._currentStepRemainingTime = GameFlow.VoiceOverController.PlayVO(this._companionEventVOPFName);
		if (this._currentStepRemainingTime <= 0f)
		{
			this._currentStepRemainingTime = 5f;
		}
		this._uiContainer.RenderWindow.WindowParams.x = this.introCompanionTextPos.x;
		this._uiContainer.RenderWindow.WindowParams.y = this.introCompanionTextPos.y;
		this.DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.Companion, string.Empty, this._companionEventText);
	}

	private void Update()
	{
		// The timer is checked before it is decremented, so a new step's time also loses this
		// frame's delta. A 4 s voice-over ends the step after about 4 s of frames. After Done, the
		// timer keeps falling with no further effect.
		if (this._currentStepRemainingTime <= 0f)
		{
			if (this._currentStep == IceTrollIntroController.DialogSteps.BossEntrance)
			{
				this._currentStep = IceTrollIntroController.DialogSteps.BossDialog;
				this.StartBossDialog();
			}
			else if (this._currentStep == IceTrollIntroController.DialogSteps.BossDialog)
			{
				this._currentStep = IceTrollIntroController.DialogSteps.CompanionDialog;
				this.StartCompanionDialog();
			}
			else if (this._currentStep == IceTrollIntroController.DialogSteps.CompanionDialog)
			{
                // Releases the cutscene camera settings registered with this component as owner.
                GameFlow.CameraManager.RemoveFollowCamInfo(this);
				this._currentStep = IceTrollIntroController.DialogSteps.Done;
				this.DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.None, string.Empty, string.Empty);
				GameFlow.InputController.BlockInput(false, this);
				GameFlow.HUDWindow.ShowHUD(true);
                // The quest tracker stays hidden for the fight.
                GameFlow.HUDWindow.ObjectiveTracker.HideQuestTracker();

				GameFlow.MusicController.PlayMusic(this._iceTroll.FightMusic, MusicDefines.MusicPlayMode.Loop, MusicDefines.MusicChannelType.Contextual, MusicDefines.PlayingPriority.Medium, 0f);
			}
		}
		this._currentStepRemainingTime -= Time.deltaTime;
	}
}
