/*
 * Turns a TriggerStatue into an arena fight. OnActivation starts the intro cutscene, gathers
 * spawners from _objectIds and registers itself with each one. Update steps through the intro
 * camera phases (music, fog, statue animation) and then launches the HUD timer. Spawners report
 * deaths through TriggerDead, which updates the counters, the HUD and the hurt level.
 * OnDeactivation sets the spawn point, removes the timer, runs the final camera zone with optional
 * fade and teleport, rewards each avatar with an orb on success and starts the outro. A Success
 * trigger event without Activate, or a restored state of 1 with no breakable spawner alive, marks
 * the arena succeeded.
 */
using System.Collections.Generic;

using UnityEngine;

// This class allows us to create a "Trigger Arena" in the editor .
// Players will have to defeat all the spawners inside an arena in order to cause the trigger's success to trigger.
[AddComponentMenu("GameObjects/Trigger/TriggerArena")]
public class TriggerArena : TriggerStatue
{
    public GameObject ActivationEnergyOrb;
    public GameObject DeactivationEnergyOrb;
    public GameObject ArenaTimerUIPrefab;
	
    /// <summary>
    /// Spawners found at activation; used as the denominator of the hurt level.
    /// </summary>
    private int _spawnerCount = 0;
    /// <summary>
    /// Spawners without BreakableObjStatus; they are left out of the HUD counter.
    /// </summary>
    private int _bossSpawnerCount = 0;
    private int _spawnerDeadCount = 0;
    /// <summary>
    /// Breakable spawners killed so far, shown on the HUD counter.
    /// </summary>
    private int _breakableSpawnerDeadCount = 0;

    /// <summary>
    /// Set only by LaunchArenaTimer. OnDisable uses it to decide whether the timer UI needs
    /// cleanup.
    /// </summary>
    private UIArenaHandler _arenaHandler = null;
    private GameObject _uiArenaTimer = null;
	
	private List<BaseSpawnerController> _arenaSpawners = new List<BaseSpawnerController>();

    private float _initTime;
	/// <summary>
	/// Restored state from OnInitData. A value of 1 makes Update recheck the spawners three seconds
	/// after init; -1 means idle.
	/// </summary>
	private int _intState = -1;
	
	/// <summary>
	/// Activation time from the sync event, handed to the HUD timer so it counts from activation.
	/// </summary>
	private float _arenaStartTime;
    /// <summary>
    /// Beyond this distance between the player and the arena, the final camera zone fades in and
    /// out.
    /// </summary>
    private const float FADING_DISTANCE = 50f;
	/// <summary>
	/// Seconds after the outro starts before the player respawns. A value of 0 means no respawn is
	/// pending.
	/// </summary>
	private float _teleportDelay = 0f;
    private CameraZone _finalCameraZone;

    public override void Start()
    {
        base.Start();
        // OnDeactivation later finds the final zone by the child name "ArenaAltarCZ_End_" plus
        // _objectID.
        RenameCameraZones("ArenaAltarCZ");
    }

	public void OnInitData(List<string> args)
	{
		_intState = -1;
		_initTime = Time.time;
		if (args.Count > 0)
		{
			// A failed parse writes 0 into _intState. Only 1 triggers the later spawner check.
			int.TryParse(args[0], out _intState);
		}
	}
	
    protected override void ProcessSyncEvent(SyncEvent receivedEvent)
    {
        if (receivedEvent.Type == SyncEvent.EventType.Trigger)
        {
            Trigger_SyncEvent triggerEvent = new Trigger_SyncEvent(receivedEvent);
            _success = triggerEvent.Success;
            // A successful, non-activating event on an inactive arena means the fight is already
            // won, so success is applied before the base class handles the event.
            if (!triggerEvent.Activate && triggerEvent.Success && !_active)
			{
                SetArenaSuccess();
			}
        }

        base.ProcessSyncEvent(receivedEvent);
    }

    protected override void OnActivation(float activationTime)
    {
        LogFacade.debug(LogFacade.Context.Trigger, "TriggerArena.Arena ActivateMessage " + ActiveMessage, this.gameObject);
        base.OnActivation(activationTime);
        GameFlow.FireArenaStarted();
		
		StartIntroCutscene();
        // Counters are cleared before GetArenaSpawners counts again.
        _spawnerDeadCount = 0;
        _breakableSpawnerDeadCount = 0;
        _spawnerCount = 0;
		_arenaSpawners.Clear();
		_arenaStartTime = activationTime;
		
		GetArenaSpawners();
		
        SendOmniture(true);
    }
	
    protected override void OnDeactivation()
    {
		base.OnDeactivation();

		// The outro work below runs only when _activated is still true after the base
		// deactivation.
		if(!_activated)
		{
            return;
		}
		
		SetSpawnPoint();
		
		DestroyImmediate(_uiArenaTimer);
		_uiArenaTimer = null;

        UIContainer uiContainer = GameFlow.HUDWindow.ScreenInteractionController.GetComponent<UIContainer>();
        GameFlow.HUDWindow.ArenaActivation(false);
        uiContainer.UpdateChilds();
		
		// With no final camera zone the outro delay stays at 0.01 and no teleport is scheduled.
		_outroStartTime = Time.time;
        _outroDelay = 0.01f;
        Transform finalCameraZoneTransform = transform.FindChild("ArenaAltarCZ_End_" + _objectID);
        GameObject finalCameraZoneObject = finalCameraZoneTransform != null ? finalCameraZoneTransform.gameObject : null;

        if(finalCameraZoneObject != null)
        {
            _finalCameraZone = finalCameraZoneObject.GetComponent<CameraZone>();
        }

        if(_finalCameraZone != null)
        {
            // Example: a player 60 units away gets a 1.5 s fade, a 3.01 s outro and a teleport at
            // 1.51 s. A nearby player gets 0, 0.01 and 0.01.
            bool activateFading = Vector3.Distance(this.transform.position, GameFlow.Player.transform.position) > FADING_DISTANCE;

            // Set Fading time
            float fadeTime = activateFading ? 1.5f : 0f;

            // Set outro duration regarding fading time
            _outroDelay = (fadeTime*2)+0.01f;

            // Set teleport delay regarding fading time
            _teleportDelay = fadeTime + 0.01f;

            _finalCameraZone.FadeInTransTime = fadeTime;
            _finalCameraZone.FadeOutTransTime = fadeTime;

            _finalCameraZone.StartCameraZone();
        }

        if (_success)
        {
            // One orb per avatar in the room, each launched toward that avatar.
            foreach (int CID in GameFlow.RoomManager.Avatars.Keys)
            {
                GameObject orb = (GameObject)Instantiate(ActivationEnergyOrb, transform.position, Quaternion.identity);
                orb.SendMessage("LaunchItem", GameFlow.RoomManager.Avatars[CID], SendMessageOptions.DontRequireReceiver);
            }
        }

        StartOutroCutscene();
		
        SendOmniture(false);
    }

    protected override void Update()
    {
        // Three seconds after a restore with state 1, spawners are gathered again, which also
        // launches their activation orbs. Spawners without BreakableObjStatus do not block
        // success, and an empty list counts as all dead.
        if (_intState == 1 && Time.time - _initTime > 3.0f)
        {
            _intState = -1;
            _arenaSpawners.Clear();
            GetArenaSpawners();
            bool areAllSpawnersDead = true;
            if (_arenaSpawners.Count > 0)
            {
                foreach (BaseSpawnerController sc in _arenaSpawners)
                {
                    if (sc.GetComponent<BreakableObjStatus>() != null && !sc.GetComponent<BreakableObjStatus>().IsDead)
                    {
                        areAllSpawnersDead = false;
                    }
                }
            }

            if (areAllSpawnersDead)
                SetArenaSuccess();
        }

        base.Update();
		
		// Example: an outro starting at 20.0 with a 1.51 s delay respawns the player on the first
		// frame after 21.51, unless the player is in StateDead.
		if(_teleportDelay != 0 && Time.time - _outroStartTime > _teleportDelay)
		{
			_teleportDelay = 0;
            if (GameFlow.PlayerController != null && GameFlow.Player.GetComponent<StateMachine>().GetCurrentState().GetType() != typeof(StateDead))
            {
                GameFlow.PlayerController.GetSM().ChangeState(typeof(StateSpawn));
            }
		}

        if (_activated)
        {
            if (!_introDone)
            {
				// _currentIntroPhase -1 means no camera zone has been reached yet, so the script
				// is started only once, after DelayBeforeCameraScript.
				if (Time.time - _introStartTime > DelayBeforeCameraScript && !_cameraScript.ExecutingCameraScript && _currentIntroPhase == -1)
                {
                    _cameraScript.StartCameraScript();
                }

                if (_cameraScript.ExecutingCameraScript)
                {
					// The phase only moves forward to the script's current zone index, so each
					// phase action runs once.
					if (_currentIntroPhase < _cameraScript.CurrentCamZoneIndex)
	                {
						_currentIntroPhase = _cameraScript.CurrentCamZoneIndex;
	                    // First camera -> pause the level soundtrack and play the arena start sound
                        if (_currentIntroPhase == 0)
                        {
							PauseBackgroundMusic();
							_soundController.PlaySound("PF_FX_Arena_Start", this.gameObject.transform, -1, false, 1.0f);
                        }
                        // Second camera -> start fog zoom
                        // Last cam -> end fog zoom
						if (_currentIntroPhase == 1 || _currentIntroPhase == _lastIntroCameraIndex)
						{
                            _fogInterpolationToBlack = true;
						}
						// Last camera -> Play statue animation
						if (_currentIntroPhase == _lastIntroCameraIndex)
						{
							// Moving one past the last index marks the statue animation as
							// started. When the script stops, the else branch ends it and launches
							// the timer.
							_currentIntroPhase = _lastIntroCameraIndex + 1;
							StartStatueAnimation(true);
						}
                    }
                }
                else
                {
					if (_currentIntroPhase == _lastIntroCameraIndex + 1)
					{
						EndStatueAnimation();
						LaunchArenaTimer();
					}
                }
            }
        }
        else
        {
            // The outro ends only once the fog interpolation has returned to zero.
            if (_outroStarted && (Time.time - _outroStartTime) > _outroCutsceneLength)
            {
				_fogInterpolationToBlack = false;
                if (_fogInterpolation == 0.0f)
                {
                    EndOutroCutscene();
                    if (_finalCameraZone != null)
                    {
                        _finalCameraZone.StopCameraZone();
                    }
                }
            }
        }
		
		// This is a fail safe :
		// Sometimes we won't get some of the conditions to end the intro cutscene, so input is released and the arena timer is launched
		if (_introStartTime > 0 && !_introDone && _cameraScript != null)
		{
		    // This case covers a script that stopped part-way through, before the statue phase.
		    if (!_cameraScript.ExecutingCameraScript && _currentIntroPhase != (_lastIntroCameraIndex + 1) && (_currentIntroPhase != -1) && _inputController != null)
		    {
                Debug.LogError("Something bad happened during the intro cutscene of <" + gameObject.name + "> so input have been relased");
                EndStatueAnimation();
                LaunchArenaTimer();
		    }
            else if (!_cameraScript.ExecutingCameraScript && (_currentIntroPhase == -1) && Time.time - _introStartTime > (2 * (DelayBeforeCameraScript + _cameraScript.DelayBeforeScriptStart)))
            {
                // This case covers a script that never started. Example: delays of 2 and 1 give up
                // after 6 seconds.
                Debug.LogError("Something bad happened during the intro cutscene of <" + gameObject.name + "> so input have been relased");
                EndStatueAnimation();
                LaunchArenaTimer();
            }
		}
    }

    private void SetArenaSuccess()
    {
        // On success the switch base is activated, the activation collider becomes solid and the
        // arena is flagged as succeeded.
        ArenaSwitchBase switchBase = GetSwitchBase();
        if (switchBase != null)
        {
            switchBase.SendMessage("ActivateObject", null, SendMessageOptions.DontRequireReceiver);
        }
        ActivationCollision.isTrigger = false;
        _succeeded = true;
    }

    public void OnDisable()
    {
        if (_arenaHandler != null)
        {
            // The timer UI is removed only if LaunchArenaTimer ran.
            DestroyImmediate(_uiArenaTimer);
            if (GameFlow.HUDWindow.ScreenInteractionController != null && GameFlow.HUDWindow.ScreenInteractionController.GetComponent<UIContainer>() != null)
            {
                UIContainer uiContainer = GameFlow.HUDWindow.ScreenInteractionController.GetComponent<UIContainer>();
                uiContainer.UpdateChilds();
            }
        }
    }

    private void GetArenaSpawners()
    {
        _bossSpawnerCount = 0;

        // Each id is resolved to a scene object. Those holding a BaseSpawnerController receive an
        // activation orb and are registered with this arena.
        foreach (string objectId in _objectIds)
        {
            GameObject sceneObject = GameFlow.GetSceneObject(objectId);
            if (sceneObject != null && sceneObject.GetComponent<BaseSpawnerController>() != null)
            {
                GameObject orb = (GameObject)Instantiate(ActivationEnergyOrb, transform.position, Quaternion.identity);
                orb.SendMessage("LaunchItem", sceneObject, SendMessageOptions.DontRequireReceiver);

                BaseSpawnerController spawner = sceneObject.GetComponent<BaseSpawnerController>();
                if (spawner != null)
                {
                    if (sceneObject.GetComponent<BreakableObjStatus>() == null)
                    {
                        _bossSpawnerCount++;
                    }
                    spawner.SetArena(this);
                    _arenaSpawners.Add(spawner);
                }
            }
        }
        _spawnerCount = _arenaSpawners.Count;
    }

    private void LaunchArenaTimer()
    {
        _uiArenaTimer = (GameObject)Instantiate(ArenaTimerUIPrefab);
        _uiArenaTimer.transform.parent = GameFlow.HUDWindow.ScreenInteractionController.transform;
        GameFlow.HUDWindow.ArenaActivation(true);

        UIContainer uiContainer = GameFlow.HUDWindow.ScreenInteractionController.GetComponent<UIContainer>();
        uiContainer.UpdateChilds();
        
        // Start timer
        _arenaHandler = _uiArenaTimer.GetComponent<UIArenaHandler>();
        // The HUD counts only breakable spawners. Example: 5 spawners including 1 boss start at 0
        // of 4.
        _arenaHandler.SetBackground(0, _spawnerCount-_bossSpawnerCount);
        _arenaHandler.StartTimer(_arenaStartTime, ActiveDuration);
    }

    public void TriggerDead(BaseSpawnerController spawner, Vector3 deathFromPos)
    {
        // Spawners that are unknown or already reported are ignored, so each death counts once.
        if (_arenaSpawners.Contains(spawner))
        {
            GameObject orb = (GameObject)Instantiate(DeactivationEnergyOrb, deathFromPos, Quaternion.identity);
			orb.SendMessage("UseOffset", false, SendMessageOptions.DontRequireReceiver);
            orb.SendMessage("LaunchItem", this.gameObject, SendMessageOptions.DontRequireReceiver);
            _arenaSpawners.Remove(spawner);
            _spawnerDeadCount++;

            if (spawner.GetComponent<BreakableObjStatus>() != null)
            {
                _breakableSpawnerDeadCount++;
                if (_uiArenaTimer != null)
                {
                    _arenaHandler.SetBackground(_breakableSpawnerDeadCount, _spawnerCount-_bossSpawnerCount);
                }
            }
            
            // Example: 2 of 5 spawners dead sets the hurt level to 0.4.
            UpdateHurtLevel((float)_spawnerDeadCount / _spawnerCount);
        }
    }

    private void SendOmniture(bool activate)
    {
        // Omniture
		if (!Omniture.Active || GameFlow.InfoLevel == null)
		{
            return;
		}
		
        // Reached only when Omniture is active and level info exists.
        A2m.Server.CharacterData playerData = GameGlobals.CharacterInfos.PlayerInfos.Character;
        ObjectUniqueId oid = GetComponent<ObjectUniqueId>();

        if (activate)
        {
            // Party size is 1 when the character has no group.
            int nbParty = 1;
            if (playerData.Group != null)
			{
                nbParty = playerData.Group.GetGroupMembers().Count;
			}
            // The entry record holds account fields, tribe, level name without spaces, this
            // object's id and the party size.
            Omniture.LogOmniture(
                "MQStats.enterArena", 
                new object[] { 
                    GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.AccountID], 
                    GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.Name], 
                    GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.MagicAge], 
                    GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.Sex], 
                    GameFlow.InfoLevel.Tribe.ToString(), 
                    GameFlow.DisplayLevelName.Replace(" ",string.Empty), 
                    oid.ObjectId,
                    nbParty});
        }
        else
        {
            // The exit record has the same fields, with _exitReason in place of the party size.
            Omniture.LogOmniture(
                "MQStats.exitArena",
                new object[] {
                   GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.AccountID], 
                    GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.Name], 
                   GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.MagicAge], 
                   GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.Sex], 
                   GameFlow.InfoLevel.Tribe.ToString(), 
                   GameFlow.DisplayLevelName.Replace(" ",string.Empty), 
                   oid.ObjectId,
                   _exitReason});
        }
    }
}
