/*
 * Plays a level's intro cutscene: a boss-like object stays hidden until a camera script has
 * played, and then music, HUD, sounds and an end dialog follow. When the player is created, the
 * object to animate and the object to reveal are looked up and their renderers are turned off.
 * StartCutscene runs on load or on a Trigger sync event: it shows the animated object and starts
 * the CameraScript. CameraScriptDone stamps a time, and 0.8 s later Update reveals the hidden
 * object and destroys the animated one. A TriggerReceiver sync event ends the fight, and
 * EndMessageDelay seconds later the companion dialog opens. OnInitData with 1 or 2 jumps straight
 * to the post-cutscene state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CutsceneManager : TriggerCoopController
{
	/// <summary>
	/// When true, Update calls StartCutscene every frame once the loading screen is gone.
	/// StartCutscene only acts the first time.
	/// </summary>
	[MQ]
	public bool StartOnLoad = true;

	/// <summary>
	/// Scene-object ids resolved through GameFlow.GetSceneObject when the player is instantiated.
	/// ObjectToActivateId names the object kept hidden until the cutscene ends.
	/// </summary>
	[MQ]
	public string ObjectToAnimateId = "-1";
	[MQ]
	public string ObjectToActivateId = "-1";
	[MQ]
	public string ActivationMessage = string.Empty;

	[MQ]
	public string ActivateSFX = string.Empty;
	/// <summary>
	/// Seconds after the camera script starts before the battle music begins.
	/// </summary>
	[MQ]
	public float FightMusicStartDelay = 6f;
	/// <summary>
	/// Makes sure the battle music is started from Update only once.
	/// </summary>
	private bool fightMusicStarted = false;

	[MQ]
	public float DelayOnActivation;
	/// <summary>
	/// Scene-object id that receives StartCameraScript when the fight ends; −1 disables it.
	/// </summary>
	[MQ]
	public int RewardCameraID = -1;
	/// <summary>
	/// Seconds after the fight-ending event before the companion dialog opens.
	/// </summary>
	[MQ]
	public float EndMessageDelay = 7f;
	/// <summary>
	/// Also serves as the key for the companion event looked up in Start.
	/// </summary>
	[MQ]
	public string EndMessage = string.Empty;
	[MQ]
	public int TargetReward01LevelEditorID;
	[MQ]
	public int TargetReward02LevelEditorID;
	[MQ]
	public int TargetReward03LevelEditorID;
	[MQ]
	public int TargetReward04LevelEditorID;

	[MQ]
	public bool PlayBattleMusic = true;

	[MQ]
	public bool ArenaHUD = true;

	CompanionDefines.CompanionEvent _endCompanionEvent;


	/// <summary>
	/// Timestamps use −1 for "not set". Update fires each action once its delay has passed and then
	/// resets the stamp to −1, so each action fires only once.
	/// </summary>
	float _endedTime = -1;
	CameraScript _cutsceneCameraScript;
	float _cutsceneEndedTime = -1;
	float _cutsceneStartTime = -1;

	/// <summary>
	/// Guards StartCutscene, and also stops Update from re-hiding the revealed object.
	/// </summary>
	bool _cutsceneStarted = false;
	
	GameObject _objectToHide;
	GameObject _objectToAnimate;
	Renderer _objectToHideRenderer;
	AIController _objectToHideController;
	EnemyController _objectToHideEnemy;
	Renderer _objectToAnimateRenderer;

	public override void Start()
	{
		base.Start();
		// Removing before adding keeps a single subscription from this instance.
		GameFlow.PlayerInstantiated -= PlayerInstantiated;
		GameFlow.PlayerInstantiated += PlayerInstantiated;

		_cutsceneCameraScript = GetComponent<CameraScript>();
		// A null result leaves the end dialog with empty text and id 0.
		_endCompanionEvent = GameFlow.CompanionEvents.GetCompanionEvent(EndMessage);
	}

	public void PlayerInstantiated(bool isIntantiated)
	{
		if (isIntantiated)
		{
			// Unsubscribes on the first true call, so the lookup and hiding happen only once.
			GameFlow.PlayerInstantiated -= PlayerInstantiated;
			
			_objectToAnimate = GameFlow.GetSceneObject(ObjectToAnimateId);
			_objectToHide = GameFlow.GetSceneObject(ObjectToActivateId);

			//deactivate object animate
			if (_objectToAnimate != null)
			{
				_objectToAnimateRenderer = _objectToAnimate.GetComponentInChildren<Renderer>();

				if (_objectToAnimateRenderer != null)
				{
					_objectToAnimateRenderer.enabled = false;
				}
			}
			//deactivate object activate
			if (_objectToHide != null)
			{
				_objectToHideRenderer = _objectToHide.GetComponentInChildren<Renderer>();
				// The enemy controller is taken from the hidden object itself, while the renderer
				// may come from a child.
				_objectToHideEnemy = _objectToHide.GetComponent<EnemyController>();

				if (_objectToHideRenderer != null)
				{
					_objectToHideRenderer.enabled = false;
				}
			}
		}

	}

	override protected void Update()
	{
		base.Update();

		// Starting and the timers wait while the loading screen is shown.
		if (GameFlow.IsLoadingScreenEnable())
		{
			return;
		}

		if (StartOnLoad)
		{
			StartCutscene();
		}

		//deactivate the boss until it should be activated
		if (_objectToHideRenderer != null && !_cutsceneStarted && _objectToHideRenderer.enabled)
		{
			_objectToHideRenderer.enabled = false;
		}

		//start fight music based on cutscene's start time (only once)
		if (!fightMusicStarted && _cutsceneStartTime != -1 && Time.time - _cutsceneStartTime > FightMusicStartDelay)
		{
			fightMusicStarted = true;

			//start fight music
			if (GameFlow.MusicController && PlayBattleMusic)
			{
				GameFlow.MusicController.PlayBattleMusic();
			}
		}

		//Display object to activate and remove object to animate based on cutscene's end time
		if (_cutsceneEndedTime != -1 && Time.time - _cutsceneEndedTime > .8f)
		{
			_cutsceneEndedTime = -1;

			if (_objectToHideRenderer != null)
			{
				_objectToHideRenderer.enabled = true;
			}
			if (_objectToAnimate != null)
			{
				Destroy(_objectToAnimate);
			}
		}


		if (_endedTime != -1 && Time.time - _endedTime > EndMessageDelay)
		{
			_endedTime = -1;

			if (!string.IsNullOrEmpty(EndMessage))
			{
				GameFlow.HUDWindow.MenuInstantiateDone -= MenuInstantiateDone;
				// Removing before adding avoids a duplicate handler if this path runs again.
				GameFlow.HUDWindow.MenuInstantiateDone += MenuInstantiateDone;
				GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.CompanionDialog);
			}
		}
	}

	/// <summary>
	/// One-shot. Without a CameraScript nothing here leads to CameraScriptDone, so the reveal waits
	/// for OnInitData.
	/// </summary>
	public void StartCutscene()
	{
		if (!_cutsceneStarted)
		{
			_cutsceneStarted = true;

			//activate object animate
			if (_objectToAnimateRenderer != null)
			{
				_objectToAnimateRenderer.enabled = true;
			}

			if (_cutsceneCameraScript != null)
			{
				_cutsceneCameraScript.CameraScriptDone -= CameraScriptDone;
				_cutsceneCameraScript.CameraScriptDone += CameraScriptDone;

				_cutsceneStartTime = Time.time;
				_cutsceneCameraScript.StartCameraScript();
			}

			//swtich music off
			if (GameFlow.MusicController && PlayBattleMusic)
			{
				// Pauses the background channel; Update starts the battle music later.
				GameFlow.MusicController.PauseMusic(MusicDefines.MusicChannelType.Background, true);
			}

			if (_objectToHideEnemy != null)
			{
				_objectToHideEnemy.ActivateLoopSound(true);
			}

			//starts activate sfx
			if (!String.IsNullOrEmpty(ActivateSFX))
			{
				_soundController.PlaySound(ActivateSFX, transform, -1, true, 1.0f);
			}
		}
	}

	/// <summary>
	/// Stamps the end time for Update's reveal and drops its own handler. Then it shows the arena
	/// HUD and starts the life bar of the hidden object's AIController, but only if that object had
	/// a renderer.
	/// </summary>
	public void CameraScriptDone()
	{
		_cutsceneEndedTime = Time.time;

		if (_cutsceneCameraScript != null)
		{
			_cutsceneCameraScript.CameraScriptDone -= CameraScriptDone;
		}

		if (ArenaHUD)
		{
			GameFlow.HUDWindow.ArenaActivation(true);
		}

		//activate object activate
		if (_objectToHide != null && _objectToHideRenderer != null)
		{
			_objectToHideController = _objectToHide.GetComponent<AIController>();
			if (_objectToHideController != null)
			{
				_objectToHideController.InitializeLifeBar();
			}
		}
	}

	/// <summary>
	/// A Trigger event with Activate starts the cutscene; a TriggerReceiver event with Activate
	/// ends the fight.
	/// </summary>
	protected override void OnSyncEvent(SyncEvent syncEvent)
	{
		if (syncEvent.Type == SyncEvent.EventType.Trigger)
		{
			Trigger_SyncEvent trigSyncEvent = new Trigger_SyncEvent(syncEvent);
			if (trigSyncEvent.Activate)
			{
				StartCutscene();
			}
		}
		else if (syncEvent.Type == SyncEvent.EventType.TriggerReceiver)
		{
			TriggerReceiver_SyncEvent trigRecSyncEvent = new TriggerReceiver_SyncEvent(syncEvent);
			if (trigRecSyncEvent.Activate)
			{
				if (ArenaHUD)
				{
					GameFlow.HUDWindow.ArenaActivation(false);
				}

				// Starts the EndMessageDelay countdown before the companion dialog.
				_endedTime = Time.time;

				if (RewardCameraID != -1)
				{
					GameObject rewardCameraGO = GameFlow.GetSceneObject(RewardCameraID.ToString());
					if (rewardCameraGO != null)
					{
						rewardCameraGO.SendMessage("StartCameraScript", null, SendMessageOptions.DontRequireReceiver);
					}
				}

				if (_objectToHideEnemy != null)
				{
					_objectToHideEnemy.ActivateLoopSound(false);
				}

				if (_objectToHideController != null)
				{
					_objectToHideController.RemoveLifeBar();
				}

				//switch music off
				if (GameFlow.MusicController && PlayBattleMusic)
				{
					GameFlow.MusicController.StopMusic(MusicDefines.MusicChannelType.Contextual);
					GameFlow.MusicController.PlayBattleEndMusic(true,
																MusicDefines.MusicPlayMode.Once,
																MusicDefines.PlayingPriority.Medium);
				}
			}
		}
	}

	/// <summary>
	/// Called for every menu that finishes instantiating; only the companion dialog is handled, and
	/// only then does it unsubscribe.
	/// </summary>
	public void MenuInstantiateDone(string menuName, object data)
	{
		if (menuName == GameFlow.HUDWindow.CompanionDialog.MenuName)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= MenuInstantiateDone;
			if (!string.IsNullOrEmpty(EndMessage))
			{
				GameFlow.HUDWindow.CompanionDialog.Menu.GetComponent<UIDialogBox>().InitializeDialogBox(
					gameObject,
					null,
					_endCompanionEvent != null ? _endCompanionEvent.EventMessage : string.Empty, //ENDING
					false,
					VoiceOverController.VOContext.comp,
					_endCompanionEvent != null ? _endCompanionEvent.EventId : 0);
			}
		}
	}

	/// <summary>
	/// args[0] equal to 1 or 2 means the cutscene is already done. An empty list leaves −1, and a
	/// failed parse sets 0, so neither does anything.
	/// </summary>
	public void OnInitData(List<string> args)
	{
		int intArg = -1;
		if (args.Count > 0)
		{
			int.TryParse(args[0], out intArg);
		}

		if (intArg == 1 || intArg == 2)
		{
			// Marking the cutscene started turns later StartCutscene calls, including StartOnLoad,
			// into no-ops, so the camera script does not play.
			_cutsceneStarted = true;

			if (_objectToHideEnemy != null)
			{
				_objectToHideEnemy.ActivateLoopSound(true);
			}

			//start fight music
			if (GameFlow.MusicController && PlayBattleMusic)
			{
				GameFlow.MusicController.PlayBattleMusic();
			}

			//cutscene fins directly
			CameraScriptDone();
		}
	}
}
