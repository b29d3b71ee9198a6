/*
 * Arena variant of TriggerStatue in which players defend an object while spawners attack.
 * Confirmed activation plays the intro cutscene, collects the spawners listed in _objectIds, and
 * hooks both their enemy-death callback and the protected object's OnHurt. Update then steps
 * through the intro camera phases before showing the HUD timer. Spawner deaths reported through
 * TriggerDead and enemy deaths through OnEnemyDeath update counters shown by the UIArenaHandler.
 * Success comes from a successful deactivate event received while inactive, or from init state 1
 * once no breakable spawner is alive; deactivation tears down the HUD, runs the outro and may send
 * the player back to spawn.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


[AddComponentMenu("GameObjects/Trigger/TriggerProtectionArena")]
public class TriggerProtectionArena : TriggerStatue
{
    /// <summary>
    /// Players farther than this many units from the arena get a 1.5 s fade on the final camera
    /// zone; closer players get none.
    /// </summary>
    private const float FADING_DISTANCE = 50f;

    public GameObject ActivationEnergyOrb;
    public GameObject DeactivationEnergyOrb;
    public GameObject ArenaTimerUIPrefab;

    private float _initTime = 0;
    private float _arenaStartTime = 0;
    private int _spawnerCount = 0;
    private int _bossSpawnerCount = 0;
    private int _spawnerDeadCount = 0;
    private int _breakableSpawnerDeadCount = 0;
    private float _teleportDelay = 0;
    private UIArenaHandler _arenaHandler = null;
    private GameObject _uiArenaTimer = null;
    private CameraZone _finalCameraZone = null;

    /// <summary>
    /// Scene ID of the object to defend, looked up by GetProtectObject.
    /// </summary>
    [MQ]
    public int ProtectObjectID = 0;

    /// <summary>
    /// Set by OnInitData: -1 means nothing is pending, and 1 asks Update to check whether every
    /// breakable spawner is already destroyed.
    /// </summary>
    private int _intState = -1;
    private GameObject _protectObject = null;
    private int _totalEnemies = 0;
    private int _defeatedEnemies = 0;
    private int _protectHealth = 0;
    private int _protectMaxHealth = 0;
    /// <summary>
    /// Spawners still alive in this activation. TriggerDead removes them as they die, while
    /// _spawnerCount keeps the original total.
    /// </summary>
    private List<BaseSpawnerController> _arenaSpawners = new List<BaseSpawnerController>();

    public override void Start()
    {
        base.Start();
        // Need a unique name for the camera zone in order to work properly 
        RenameCameraZones("ArenaAltarCZ");
    }

    public void OnInitData(List<string> args)
    {
        _intState = -1;
        _initTime = Time.time;

        if (args.Count > 0)
        {
            // A non-numeric argument leaves _intState at 0, which Update treats as nothing to do.
            int.TryParse(args[0], out _intState);
        }
    }

    protected override void ProcessSyncEvent(SyncEvent receivedEvent)
    {
        if (receivedEvent.Type == SyncEvent.EventType.Trigger)
        {
            Trigger_SyncEvent e = new Trigger_SyncEvent(receivedEvent);
            _success = e.Success;
            // This check runs before the base class sees the event: a successful deactivate that
            // arrives while the arena is already inactive marks the arena as succeeded.
            if (!e.Activate && e.Success && !_active)
            {
                SetArenaSuccess();
            }
        }

        base.ProcessSyncEvent(receivedEvent);
    }

    protected override void OnActivation(float activationTime) 
    {
        base.OnActivation(activationTime);
        GameFlow.FireArenaStarted();

        StartIntroCutscene();
        // The counters and the spawner list are reset on each activation before GetArenaSpawners
        // refills them.
        _spawnerDeadCount = 0;
        _breakableSpawnerDeadCount = 0;
        _spawnerCount = 0;
        _defeatedEnemies = 0;
        _arenaSpawners.Clear();

        // The HUD timer later counts from this event time rather than from the end of the intro.
        _arenaStartTime = activationTime;

        GetProtectObject();
        GetArenaSpawners();

        SendOmniture(true);

        if (_protectObject)
        {
            _protectObject.SendMessage("OnArenaActivate", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    protected override void OnDeactivation()
    {
        base.OnDeactivation();

        // _activated comes from the base class; when it is false, no HUD or outro work is done.
        if (!_activated)
        {
            return;
        }

        SetSpawnPoint();
        DestroyImmediate(_uiArenaTimer);
        _uiArenaTimer = null;

        UIContainer uiContainer = GameFlow.HUDWindow.ScreenInteractionController.GetComponent<UIContainer>();
        GameFlow.HUDWindow.ArenaActivation(false);
        uiContainer.UpdateChilds();

        _outroStartTime = Time.time;
        // Only the final-camera-zone branch below schedules a teleport; without that zone, the
        // outro waits just 0.01 s.
        _outroDelay = 0.01f;

        // The end camera zone is looked up by the child name "ArenaAltarCZ_End_" plus this
        // object's ID.
        Transform finalCameraZoneTransform = transform.FindChild("ArenaAltarCZ_End_" + _objectID);
        if (finalCameraZoneTransform != null)
        {
            _finalCameraZone = finalCameraZoneTransform.gameObject.GetComponent<CameraZone>();
        }

        if (_finalCameraZone != null)
        {
            // A far player gets 1.5 s fades, so the outro delay is 3.01 s and the teleport comes
            // after 1.51 s; a near player gets 0.01 s for both.
            bool isFar = Vector3.Distance(transform.position, GameFlow.Player.transform.position) > FADING_DISTANCE;
            float fadingTime = isFar ? 1.5f : 0;
            _outroDelay = fadingTime * 2 + 0.01f;
            _teleportDelay = fadingTime + 0.01f;

            _finalCameraZone.FadeInTransTime = fadingTime;
            _finalCameraZone.FadeOutTransTime = fadingTime;
            _finalCameraZone.StartCameraZone();
        }

        if (_success)
        {
            // On success, one ActivationEnergyOrb is launched at each avatar in the room.
            foreach (int playerID in GameFlow.RoomManager.Avatars.Keys)
            {
                GameObject activationEnergyOrb = (GameObject)Instantiate(ActivationEnergyOrb, transform.position, Quaternion.identity);
                activationEnergyOrb.SendMessage("LaunchItem", GameFlow.RoomManager.Avatars[playerID], SendMessageOptions.DontRequireReceiver);
            }
        }

        StartOutroCutscene();
        SendOmniture(false);
    }

    protected override void Update()
    {
        // Three seconds after init state 1, spawners are collected, and success is set if no
        // spawner carrying BreakableObjStatus is still alive. Spawners without that component, and
        // an empty list, both count as all dead.
        if (_intState == 1 && Time.time - _initTime > 3)
        {
            _intState = -1;
            GetArenaSpawners();

            bool allTargetsDead = true;
            if (_arenaSpawners.Count > 0)
            {
                foreach (BaseSpawnerController arenaSpawner in _arenaSpawners)
                {
                    if (arenaSpawner.GetComponent<BreakableObjStatus>() != null && !arenaSpawner.GetComponent<BreakableObjStatus>().IsDead)
                    {
                        allTargetsDead = false;
                    }
                }
            }

            if (allTargetsDead)
            {
                SetArenaSuccess();
            }
        }

        base.Update();

        // The teleport runs once, _teleportDelay seconds after the outro starts, and is skipped if
        // the player is in StateDead.
        if (_teleportDelay != 0 && Time.time - _outroStartTime > _teleportDelay)
        {
            _teleportDelay = 0;
            if (GameFlow.PlayerController != null && GameFlow.Player.GetComponent<StateMachine>().GetCurrentState().GetType() != typeof(StateDead))
            {
                GameFlow.PlayerController.GetSM().ChangeState(typeof(StateSpawn));
            }
        }

        if (_activated)
        {
            // Intro phases: -1 before the camera script runs; 0 at its first zone (music paused,
            // start sound); 1 at the second zone (fog fades to black); 2 at the last intro zone
            // (statue animation). Once the script stops in phase 2, the statue animation ends and
            // the HUD timer is launched.
            if (!_introDone)
            {
                if (Time.time - _introStartTime > DelayBeforeCameraScript && !_cameraScript.ExecutingCameraScript && _currentIntroPhase == -1)
                {
                    _cameraScript.StartCameraScript();
                }

                if (_cameraScript.ExecutingCameraScript)
                {
                    if (_cameraScript.CurrentCamZoneIndex == 0 && _currentIntroPhase != 0)
                    {
                        _currentIntroPhase = 0;
                        PauseBackgroundMusic();
                        _soundController.PlaySound("PF_FX_Arena_Start", transform);

                    }
                    else if (_cameraScript.CurrentCamZoneIndex == 1 && _currentIntroPhase != 1)
                    {
                        _currentIntroPhase = 1;
                        _fogInterpolationToBlack = true;

                    }
                    else if (_cameraScript.CurrentCamZoneIndex == _lastIntroCameraIndex && _currentIntroPhase != 2)
                    {
                        _currentIntroPhase = 2;
                        StartStatueAnimation(true);
                    }
                }
                else if (_currentIntroPhase == 2)
                {
                    EndStatueAnimation();
                    LaunchArenaTimer();
                }
            }
        }
        else // Is deactivated
        {
            if (_outroStarted)
            {
                // After the outro length has passed, the fog turns back, and the outro ends only
                // once _fogInterpolation has reached 0.
                if (Time.time - _outroStartTime > _outroCutsceneLength)
                {
                    _fogInterpolationToBlack = false;

                    if (_fogInterpolation == 0)
                    {
                        EndOutroCutscene();
                        if (_finalCameraZone != null)
                        {
                            _finalCameraZone.StopCameraZone();
                        }
                    }
                }
            }
        }

        // Example: with DelayBeforeCameraScript 2 and DelayBeforeScriptStart 1, input is released
        // if the camera script still has not run 6 s after the intro started. Zeroing
        // _introStartTime makes this happen only once.
        if (_introStartTime > 0 && !_introDone && _cameraScript != null)
        {
            // The intro cutscene is over but the intro camera script is not and the player is not
            // to a state where he can use the deactivation command.
            // -> This is an error state so we release the input and hope for the best
            if ((!_cameraScript.ExecutingCameraScript && _currentIntroPhase != 2 && _currentIntroPhase != -1 && _inputController != null) ||
                (!_cameraScript.ExecutingCameraScript && _currentIntroPhase == -1 && Time.time - _introStartTime > (DelayBeforeCameraScript + _cameraScript.DelayBeforeScriptStart) * 2))
            {
                Debug.LogError("Something bad happened during the intro cutscene of <" + gameObject.name + "> so input have been relased");
                _inputController.BlockInput(false, this);
                _introStartTime = 0;
            }
        }
    }

    private void SetArenaSuccess()
    {
        ArenaSwitchBase arenaSwitchBase = GetSwitchBase();
        if (arenaSwitchBase != null)
        {
            arenaSwitchBase.SendMessage("ActivateObject", null, SendMessageOptions.DontRequireReceiver);
        }

        // Making ActivationCollision a solid collider stops it from raising trigger callbacks
        // after success.
        ActivationCollision.isTrigger = false;
        _succeeded = true;
        if (_protectObject != null)
        {
            _protectObject.SendMessage("OnArenaSuccess", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnDisable()
    {
        // Cleanup happens only if the HUD timer was created, and the container is refreshed after
        // the timer object is destroyed.
        if (_arenaHandler != null)
        {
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
        // Only objects with a BaseSpawnerController count. Each gets an energy orb from the arena,
        // and its spawnee-death callback is wired to OnEnemyDeath. Spawners without
        // BreakableObjStatus are counted as bosses, and _totalEnemies sums every spawner's
        // SpawnCycleCount.
        _totalEnemies = 0;
        _bossSpawnerCount = 0;

        foreach (string objectID in _objectIds)
        {
            GameObject arenaSpawnerGameObject = GameFlow.GetSceneObject(objectID);
            if (arenaSpawnerGameObject != null && arenaSpawnerGameObject.GetComponent<BaseSpawnerController>() != null)
            {
                GameObject activationEnergyOrb = (GameObject)Instantiate(ActivationEnergyOrb, transform.position, Quaternion.identity);
                activationEnergyOrb.SendMessage("LaunchItem", arenaSpawnerGameObject, SendMessageOptions.DontRequireReceiver);

                BaseSpawnerController arenaSpawner = arenaSpawnerGameObject.GetComponent<BaseSpawnerController>();
                if (arenaSpawner != null)
                {
                    if (arenaSpawnerGameObject.GetComponent<BreakableObjStatus>() == null)
                    {
                        _bossSpawnerCount++;
                    }
                    _totalEnemies += arenaSpawner.SpawnCycleCount;
                    arenaSpawner.SetOnSpawneeDeath(OnEnemyDeath);
                    _arenaSpawners.Add(arenaSpawner);
                }
            }
        }

        _spawnerCount = _arenaSpawners.Count;
    }

    private void GetProtectObject()
    {
        // The lookup and the OnHurt subscription happen only until the object is found, so the
        // handler is attached once; health starts at MaxHealth.
        if (_protectObject == null)
        {
            _protectObject = GameFlow.GetSceneObject(ProtectObjectID.ToString());
            if (_protectObject == null)
            {
                return;
            }
            BreakableObjStatus protectBreakableObjStatus = _protectObject.GetComponent<BreakableObjStatus>();

            if (protectBreakableObjStatus != null)
            {
                _protectHealth = protectBreakableObjStatus.MaxHealth;
                _protectMaxHealth = protectBreakableObjStatus.MaxHealth;
                protectBreakableObjStatus.OnHurt += OnProtectObjectHurt;
            }
        }
    }

    private void OnProtectObjectHurt(int health, int maxHealth)
    {
        _protectHealth = health;
        _protectMaxHealth = maxHealth;

        // The values are always stored, but the UI updates only once LaunchArenaTimer has created
        // the handler.
        if (_arenaHandler != null)
        {
            _arenaHandler.SetProtectUI(_defeatedEnemies, _totalEnemies, _protectHealth, _protectMaxHealth);
        }
    }

    private void LaunchArenaTimer()
    {
        _uiArenaTimer = (GameObject)Instantiate(ArenaTimerUIPrefab);
        _uiArenaTimer.transform.parent = GameFlow.HUDWindow.ScreenInteractionController.transform;

        GameFlow.HUDWindow.ArenaActivation(true);
        UIContainer parentContainer = GameFlow.HUDWindow.ScreenInteractionController.GetComponent<UIContainer>();
        parentContainer.UpdateChilds();

        _arenaHandler = _uiArenaTimer.GetComponent<UIArenaHandler>();
        // An ActiveDuration of 0 gives a limit of 100000000 s, so the timer effectively never runs
        // out.
        _arenaHandler.StartTimer(_arenaStartTime, ActiveDuration == 0 ? 100000000.0f : ActiveDuration);
        _arenaHandler.InitializeProtectUI(_totalEnemies, _protectMaxHealth);
    }

    public void TriggerDead(BaseSpawnerController spawner, Vector3 deathFromPos)
    {
        // Unknown spawners are ignored, and because the spawner is removed, a second report of the
        // same death is not counted.
        if (_arenaSpawners.Contains(spawner))
        {
            GameObject deactivationEnergyOrb = (GameObject)Instantiate(DeactivationEnergyOrb, deathFromPos, Quaternion.identity);
            deactivationEnergyOrb.SendMessage("UseOffset", false, SendMessageOptions.DontRequireReceiver);
            deactivationEnergyOrb.SendMessage("LaunchItem", gameObject, SendMessageOptions.DontRequireReceiver);

            _arenaSpawners.Remove(spawner);
            _spawnerDeadCount++;
            if (spawner.GetComponent<BreakableObjStatus>() != null)
            {
                _breakableSpawnerDeadCount++;
                if (_uiArenaTimer != null)
                {
                    // Example: with 5 spawners of which 1 is a boss, the second breakable death
                    // shows 2 of 4.
                    _arenaHandler.SetBackground(_breakableSpawnerDeadCount, _spawnerCount - _bossSpawnerCount);
                }
            }

            // This is the fraction of spawners destroyed; for example, 2 of 5 gives 0.4.
            UpdateHurtLevel((float)_spawnerDeadCount / _spawnerCount);
        }
    }

    public void OnEnemyDeath()
    {
        // Counts each spawned enemy's death against _totalEnemies, the sum of spawn cycles, so the
        // UI shows progress such as 7 of 20.
        _defeatedEnemies++;

        if (_arenaHandler != null)
        {
            _arenaHandler.SetProtectUI(_defeatedEnemies, _totalEnemies, _protectHealth, _protectMaxHealth);
        }
    }

    private void SendOmniture(bool activate)
    {
        // Stats logging is skipped when it is inactive or the level info is missing. The entry
        // record carries the group size (1 without a group) and the exit record carries
        // _exitReason; both log the level name with spaces removed.
        if (!Omniture.Active || GameFlow.InfoLevel == null)
        {
            return;
        }

        A2m.Server.CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
        ObjectUniqueId thisID = GetComponent<ObjectUniqueId>();
        if (activate)
        {
            int memberCount = 1;
            if (character.Group != null)
            {
                memberCount = character.Group.GetGroupMembers().Count;
            }

            Omniture.LogOmniture("MQStats.enterArena", new object[] 
            { 
                GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.AccountID],
                GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.AvatarID],
                GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.UserClassID],
                GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.GroupID],
                GameFlow.InfoLevel.Tribe.ToString(),
                GameFlow.DisplayLevelName.Replace(" ", string.Empty),
                thisID.ObjectId,
                memberCount
            });
        }
        else
        {
            Omniture.LogOmniture("MQStats.exitArena", new object[] 
            { 
                GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.AccountID],
                GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.AvatarID],
                GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.UserClassID],
                GameGlobals.SSOInfo[A2m.Server.CharacterInfoHandler.ExternalProperties.GroupID],
                GameFlow.InfoLevel.Tribe.ToString(),
                GameFlow.DisplayLevelName.Replace(" ", string.Empty),
                thisID.ObjectId,
                _exitReason
            });
        }
    }
}
