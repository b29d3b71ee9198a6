/*
 * Plays the spider boss outro. A fade hides the HUD and teleports the player, then a timed chain
 * of steps swaps in prefab sequences with sounds, before control is handed back and the linked NPC
 * is told the fight is over. StartTeaserSpiderBossOutro blocks input and fades in; FadeOver
 * teleports on fade-in and, on fade-out, unsubscribes and arms the first step. Update counts the
 * step timer down and calls StepSequence at zero, which runs OutroStart, MWEntrance, MWBuck and
 * SpiderExit in that order, lasting 0.1, 1, 5 and 2 seconds. Each sequence spawns at the previous
 * one's position.
 */
using System;
using UnityEngine;
public class TeaserBattleSpiderOutroController : MonoBehaviour
{
	private enum OutroSteps
	{
		NotStarted,
		OutroStart,
		MWEntrance,
		MWBuck,
		SpiderExit,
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
	public Vector2 introSpiderTextPos;
	public Vector2 introCompanionTextPos;
	public GameObject outroEnterSequence;
	public GameObject outroActionSequence;
	public GameObject outroExitSequence;
	public string outroEnterSound;
	public string outroActionSound;
	public string outroExitSound;
	private GameObject _curSequence;
	private GameObject _enterSequence;
	private GameObject _actionSequence;
	private GameObject _exitSequence;
	private TeaserBattleSpiderOutroController.OutroSteps _currentCutsceneStep;
	/// <summary>
	/// float.MaxValue keeps Update from stepping until StartTeaserBossOutroCutscene sets a real
	/// time.
	/// </summary>
	private float _currentStepRemainingTime = 3.40282347E+38f;
	private string _bossDialogVOPFName = string.Empty;
	private string _companionEventVOPFName = string.Empty;
	private SkinnedMeshRenderer[] _renderer;
	private SpiderBossController _spiderController;
	private SoundController _soundController;
	private NPCMysterious linkedNPC;
	/// <summary>
	/// Offset still to be applied to _curSequence; Update applies it whole and then zeroes it.
	/// </summary>
	private Vector3 driftXYZ = new Vector3(0f, 0f, 0f);
	private Vector3 linkedNPCPos = Vector3.zero;
	private void Start()
	{
		CompanionDefines.CompanionEvent companionEvent = GameFlow.CompanionEvents.GetCompanionEvent(this.CompanionEventName);
		if (companionEvent != null && !string.IsNullOrEmpty(companionEvent.EventMessage))
		{
			// VO is downloaded only for a companion event with a message; the callback just stores
			// the prefab name.
			GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.comp, companionEvent.EventId, new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(this.CompanionDialogVO), null);
		}
		this._soundController = base.GetComponent<SoundController>();
		this._spiderController = base.GetComponent<SpiderBossController>();
		GameObject sceneObject = GameFlow.GetSceneObject(this._spiderController.NPCId);
		if (sceneObject != null)
		{
			this.linkedNPC = sceneObject.GetComponent<NPCMysterious>();
			if (this.linkedNPC != null)
			{
				this.linkedNPCPos = this.linkedNPC.transform.position;
			}
		}
		// The boss object itself is the first sequence, so the first ShowSequence spawns at its
		// position.
		this._curSequence = base.gameObject;
	}
	private void Update()
	{
		float magnitude = this.driftXYZ.magnitude;
		// On expiry, any pending drift is applied before stepping, so the next sequence spawns at
		// the moved position. Example: a drift of (2, 0, 0) moves the current sequence 2 units in
		// x, then StepSequence runs.
		if (this._currentStepRemainingTime <= 0f)
		{
			if (magnitude > 0f && this._curSequence != null)
			{
				Vector3 position = this._curSequence.transform.position;
				position += this.driftXYZ;
				this._curSequence.transform.position = position;
				this.driftXYZ = Vector3.zero;
			}
			this.StepSequence();
		}
		else if (magnitude > 0f && this._curSequence != null)
		{
			Vector3 position = this._curSequence.transform.position;
			Vector3 drift = this.driftXYZ;
			position += drift;
			// Subtracting the whole drift zeroes the drift, so the move happens in a single
			// frame, not gradually.
			this.driftXYZ -= drift;
			this._curSequence.transform.position = position;
		}
		else
		{
			this.driftXYZ.Set(0f, 0f, 0f);
		}
		// The timer keeps falling below zero after Done; StepSequence has no Done case, so nothing
		// more happens.
		this._currentStepRemainingTime -= Time.deltaTime;
	}
	private void BossDialogVO(string prefabName, object data)
	{
		this._bossDialogVOPFName = prefabName;
	}
	private void CompanionDialogVO(string prefabName, object data)
	{
		this._companionEventVOPFName = prefabName;
	}
	private void StartTeaserSpiderBossOutro()
	{
		// Input stays blocked until EndCutscene releases it with the same owner.
		GameFlow.InputController.BlockInput(true, this);
		GameFlow.CameraManager.FadeOver += new CameraManager.FadeOverHandler(this.FadeOver);
		GameFlow.CameraManager.PlayCamFade(true, this, 0.5f);
	}
	private void StartTeaserBossOutroCutscene()
	{
		this._currentCutsceneStep = TeaserBattleSpiderOutroController.OutroSteps.OutroStart;
		this._currentStepRemainingTime = 0.1f;
	}
	private void StartMWEnter()
	{
		this._currentStepRemainingTime = 1f;
		this._currentCutsceneStep = TeaserBattleSpiderOutroController.OutroSteps.MWEntrance;
		// Hides the boss's own skinned meshes before spawning the entrance sequence.
		this.HideSequence(base.gameObject);
		this.ShowSequence(this.outroEnterSequence);
		GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(FollowCamDefines.FollowCamPriority.Highest, base.gameObject.transform, this.BossCamInfo, this.BossCamTransitionTime, this);
		if (this.linkedNPC != null)
		{
			// Computed after ShowSequence, so the offset targets the new instance. If
			// outroEnterSequence is null, _curSequence is still this object and the boss itself is
			// moved onto the NPC.
			this.driftXYZ = this.linkedNPCPos - this._curSequence.transform.position;
		}
		this._soundController.PlaySound(this.outroEnterSound, base.transform, -1, true, 1f);
	}
	private void StartMWBuck()
	{
		this._currentStepRemainingTime = 5f;
		this._currentCutsceneStep = TeaserBattleSpiderOutroController.OutroSteps.MWBuck;
		this.HideSequence(this._curSequence);
		this.ShowSequence(this.outroActionSequence);
		this._soundController.PlaySound(this.outroActionSound, base.transform, -1, true, 1f);
	}
	private void StartMWExit()
	{
		// The action sound is stopped by name before the exit sound starts.
		this._soundController.StopSoundByName(this.outroActionSound);
		this._currentStepRemainingTime = 2f;
		this._currentCutsceneStep = TeaserBattleSpiderOutroController.OutroSteps.SpiderExit;
		this.HideSequence(this._curSequence);
		this.ShowSequence(this.outroExitSequence);
		this._soundController.PlaySound(this.outroExitSound, base.transform, -1, true, 1f);
	}
	private void ShowSequence(GameObject seq)
	{
		if (seq != null)
		{
			// Spawns the prefab turned 180 degrees around y at the current sequence's position,
			// and the new instance becomes the current sequence. A null prefab leaves the current
			// sequence unchanged.
			this._curSequence = (UnityEngine.Object.Instantiate(seq, this._curSequence.transform.position, Quaternion.Euler(new Vector3(0f, 180f, 0f))) as GameObject);
		}
	}
	private void HideSequence(GameObject seq)
	{
		if (seq != null)
		{
			// Only disables skinned mesh renderers; the object itself stays in the scene.
			SkinnedMeshRenderer[] componentsInChildren = seq.GetComponentsInChildren<SkinnedMeshRenderer>();
			SkinnedMeshRenderer[] array = componentsInChildren;
			for (int i = 0; i < array.Length; i++)
			{
				SkinnedMeshRenderer skinnedMeshRenderer = array[i];
				skinnedMeshRenderer.enabled = false;
			}
		}
	}
	private void StepSequence()
	{
		if (this._currentStepRemainingTime <= 0f)
		{
			switch (this._currentCutsceneStep)
			{
			case TeaserBattleSpiderOutroController.OutroSteps.OutroStart:
			{
				this.StartMWEnter();
				break;
			}
			case TeaserBattleSpiderOutroController.OutroSteps.MWEntrance:
			{
				this.StartMWBuck();
				break;
			}
			case TeaserBattleSpiderOutroController.OutroSteps.MWBuck:
			{
				this.StartMWExit();
				break;
			}
			case TeaserBattleSpiderOutroController.OutroSteps.SpiderExit:
			{
				// EndCutscene sets the step to Done before the spider boss is disabled.
				this.EndCutscene();
				this._spiderController.DisableSpiderBoss();
				break;
			}
			}
		}
	}
	private void ShowNPC(string id)
	{
		GameObject sceneObject = GameFlow.GetSceneObject(id);
		if (sceneObject != null)
		{
			NPCMysterious npcMysterious = sceneObject.GetComponent<NPCMysterious>();
		}
	}
	private void EndCutscene()
	{
		this.HideSequence(this._curSequence);
		GameFlow.CameraManager.RemoveFollowCamInfo(this);
		this._currentCutsceneStep = TeaserBattleSpiderOutroController.OutroSteps.Done;
		GameFlow.InputController.BlockInput(false, this);
		GameFlow.HUDWindow.ShowHUD(true);
		GameFlow.SlaveController.ShowNameTag(true);
		GameFlow.HUDWindow.ObjectiveTracker.ShowQuestTracker();
		GameFlow.HUDWindow.AllowPopup = true;
		GameObject sceneObject = GameFlow.GetSceneObject(this._spiderController.NPCId);
		if (sceneObject != null)
		{
			NPCMysterious npcMysterious = sceneObject.GetComponent<NPCMysterious>();
			npcMysterious.SpiderFightOver(null);
		}
	}
	private void FadeOver(bool fadeIn)
	{
		// Fade-in has finished and the screen is covered. The HUD is hidden, contextual music
		// stops, and the player moves to spawn point StartSpawnPointID, or stays where it is if
		// that object is missing. The player then faces +x and the screen fades back out.
		if (fadeIn)
		{
			GameFlow.HUDWindow.ShowHUD(false);
			GameFlow.MusicController.StopMusic(MusicDefines.MusicChannelType.Contextual);
			AvatarSyncEventGenerator syncEventGenerator = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
			Vector3 position = syncEventGenerator.transform.position;
			GameObject sceneObject = GameFlow.GetSceneObject(this.StartSpawnPointID.ToString());
			if (sceneObject != null)
			{
				position = sceneObject.transform.position;
			}
			syncEventGenerator.TeleportToPosition(position.x, position.y, base.transform.position.z > 10f, false);
			GameFlow.PlayerController.ForceDirectionX = 1;
			GameFlow.CameraManager.PlayCamFade(false, this, 0.5f);
		}
		else
		{
			// Unsubscribing here means later fades do not restart the cutscene.
			GameFlow.CameraManager.FadeOver -= new CameraManager.FadeOverHandler(this.FadeOver);
			this.StartTeaserBossOutroCutscene();
		}
	}
	private void StartDone()
	{
		this._currentCutsceneStep = TeaserBattleSpiderOutroController.OutroSteps.Done;
		this._currentStepRemainingTime = 3f;
	}
	public void OnDisable()
	{
		// Restores the trackers, HUD and popups whether or not the outro ran; this is skipped when
		// no HUD window exists.
		if (GameFlow.HUDWindow != null)
		{
			GameFlow.HUDWindow.QuestTracker.CanDisplayOnScreen = true;
			GameFlow.HUDWindow.ObjectiveTracker.CanDisplayOnScreen = true;
			GameFlow.HUDWindow.ObjectiveTracker.HideTracking(false);
			GameFlow.HUDWindow.ShowHUD(true);
			GameFlow.HUDWindow.AllowPopup = true;
		}
	}
}
