/*
 * Runs the post-fight cutscene. Start fetches the boss and companion voice-overs.
 * StartIceTrollBossOutro blocks input and fades the camera. FadeOver stops the fight music and
 * moves the player into place. Update then runs the boss and companion dialog steps on a timer.
 * The last step and OnDisable both restore the HUD, quest tracker and popups.
 */
using System;
using UnityEngine;

public class IceTrollOutroController : MonoBehaviour
{
	/// <summary>
	/// Unlike the intro, there is no entrance step, and BossDialog starts straight from the fade.
	/// </summary>
	private enum DialogSteps
	{
		NotStarted,
		BossDialog,
		CompanionDialog,
		Done
	}

	public int BossDialogID;

	public int BossConversationID;

	public string CompanionEventName;

	public IceTrollDialogMenu DialogMenu;

    public int StartSpawnPointID;

	public FollowCam.FollowCamSettings BossCamInfo;

	public float BossCamTransitionTime;

	public FollowCam.FollowCamSettings CompanionCamInfo;

	public float CompanioneCamTransitionTime;

	public Vector2 introTrollTextPos;

	public Vector2 introCompanionTextPos;

	private IceTrollOutroController.DialogSteps _currentStep;

	/// <summary>
	/// The float maximum keeps Update idle until StartBossDialog sets a real step time.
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
		// Without a companion event message, the companion step shows empty text and passes an
		// empty voice-over name to PlayVO.
		if (companionEvent != null && !string.IsNullOrEmpty(companionEvent.EventMessage))
		{
			this._companionEventText = companionEvent.EventMessage;
			GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.comp, companionEvent.EventId, new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(this.CompanionDialogVO), null);
		}
	}

	private void BossDialogVO(string prefabName, object data)
	{
		this._bossDialogVOPFName = prefabName;
	}

	private void CompanionDialogVO(string prefabName, object data)
	{
		this._companionEventVOPFName = prefabName;
	}

	private void StartIceTrollBossOutro()
	{
        LogFacade.debug(LogFacade.Context.IceTrollOutroController, "phat IceTrollOutroController.StartIceTrollBossOutro");
		GameFlow.InputController.BlockInput(true, this);
		GameFlow.CameraManager.FadeOver += new CameraManager.FadeOverHandler(this.FadeOver);
		GameFlow.CameraManager.PlayCamFade(true, this, 0.5f);
	}

    
	private void FadeOver(bool fadeIn)
	{
		// With fadeIn true, the HUD is hidden, contextual music stops and a fade back begins. With
		// false, the handler unsubscribes so later fades are ignored, and the boss dialog starts.
		if (fadeIn)
		{
			GameFlow.HUDWindow.ShowHUD(false);
			GameFlow.MusicController.StopMusic(MusicDefines.MusicChannelType.Contextual);
			Vector3 cutscenePosition = this._iceTroll.GetCutscenePosition();
			// The third teleport argument is true when this object's z exceeds 10, as in the
			// intro.
			GameFlow.Player.GetComponent<AvatarSyncEventGenerator>().TeleportToPosition(cutscenePosition.x, cutscenePosition.y, base.transform.position.z > 10f, false);
			GameFlow.PlayerController.ForceDirectionX = 1;
			GameFlow.CameraManager.PlayCamFade(false, this, 0.5f);
		}
		else
		{
			GameFlow.CameraManager.FadeOver -= new CameraManager.FadeOverHandler(this.FadeOver);
			this.StartBossDialog();
		}
	}

	private void StartBossDialog()
	{
		// Unlike the intro, no camera settings are applied in this step.
		this._currentStep = IceTrollOutroController.DialogSteps.BossDialog;
		base.GetComponent<TriggerReceiver>().Activate(true, 0f);
		// Step length is PlayVO's return value, with 5 s used when it is zero or negative.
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
				// Lines are joined with a trailing space after each.
				dialogText = dialogText + line.Text + " ";
			}
		}
		string inGameName = string.Empty;
		// Drops the last underscore and its suffix for the display-name lookup, so "Troll_7"
		// becomes "Troll". A name with no underscore makes Remove(-1) throw.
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
		this._currentStep = IceTrollOutroController.DialogSteps.CompanionDialog;
		// No emote or camera change happens here; only the voice-over, text position and dialog
		// change.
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
		// The timer is checked, then decremented each frame, so a new step's time is reduced in
		// the frame it starts. Once Done, no branch matches and the timer keeps falling without
		// effect.
		if (this._currentStepRemainingTime <= 0f)
		{
			if (this._currentStep == IceTrollOutroController.DialogSteps.BossDialog)
			{
				this._currentStep = IceTrollOutroController.DialogSteps.CompanionDialog;
				this.StartCompanionDialog();
			}
			else if (this._currentStep == IceTrollOutroController.DialogSteps.CompanionDialog)
			{
                GameFlow.CameraManager.RemoveFollowCamInfo(this);
				this._currentStep = IceTrollOutroController.DialogSteps.Done;
				this.DialogMenu.DisplayDialogMenu(IceTrollDialogMenu.DialogMenuMode.None, string.Empty, string.Empty);
				GameFlow.InputController.BlockInput(false, this);
				GameFlow.HUDWindow.ShowHUD(true);
                GameFlow.HUDWindow.ObjectiveTracker.ShowQuestTracker();
                // Re-allows the popups the intro turned off.
                GameFlow.HUDWindow.AllowPopup = true;
			}
		}
		this._currentStepRemainingTime -= Time.deltaTime;
	}
    public void OnDisable()
	{
		// Restores the HUD, quest tracker and popups whenever this component is disabled,
		// including mid-outro while they are hidden. The null check covers a missing HUD window.
		if (GameFlow.HUDWindow != null)
		{
			GameFlow.HUDWindow.ObjectiveTracker.ShowQuestTracker();
			GameFlow.HUDWindow.ShowHUD(true);
            GameFlow.HUDWindow.AllowPopup = true;
		}
	}
}
