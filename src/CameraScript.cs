/*
 * Plays a chain of up to fifteen CameraZone components as one scripted shot, holds each for its
 * own duration, then raises CameraScriptDone. Init runs once and turns the zone names into
 * _cameraZones and the matching _camZoneDurations. StartCameraScript either starts at once or sets
 * _startTime, which Update checks each frame. Update advances the timer, moves from zone to zone,
 * and ends the script after the last zone's OutTransTime. Input blocking and HUD hiding applied at
 * start are undone in CameraScriptEnd, which StopCameraScript also reaches.
 */
using System;
using UnityEngine;

[AddComponentMenu("GameObjects/CameraControl/CameraScript")]
public class CameraScript : DataComponentAccessor
{
    public delegate void CameraScriptDoneHandler();
    /// <summary>
    /// Raised from CameraScriptEnd, so it fires on normal completion, on StopCameraScript, and when
    /// the quest check in StartDelayedCameraScript ends the script early.
    /// </summary>
    public event CameraScriptDoneHandler CameraScriptDone;

    [MQ]
    public bool DisablePlayerInput;
    [MQ]
    public bool TriggerIfInBox;
    [MQ]
    public bool TriggerOnlyOnce;
    [MQ]
    public bool HideHud;
    /// <summary>
    /// Seconds that slot 1's zone stays active. Slots 2 to 15 work the same way and pair with
    /// CamZone1 to CamZone15 by number.
    /// </summary>
    [MQ]
    public float CamZoneDuration1;
    [MQ]
    public float CamZoneDuration2;
    [MQ]
    public float CamZoneDuration3;
    [MQ]
    public float CamZoneDuration4;
    [MQ]
    public float CamZoneDuration5;
    [MQ]
    public float CamZoneDuration6;
    [MQ]
    public float CamZoneDuration7;
    [MQ]
    public float CamZoneDuration8;
    [MQ]
    public float CamZoneDuration9;
    [MQ]
    public float CamZoneDuration10;
    [MQ]
    public float CamZoneDuration11;
    [MQ]
    public float CamZoneDuration12;
    [MQ]
    public float CamZoneDuration13;
    [MQ]
    public float CamZoneDuration14;
    [MQ]
    public float CamZoneDuration15;
    [MQ]
    public float DelayBeforeScriptStart;
    /// <summary>
    /// Scene object name or ID resolved in AddCamera. Empty slots, and names whose object has no
    /// CameraZone, are skipped without leaving a gap.
    /// </summary>
    [MQ]
    public string CamZone1 = string.Empty;
    [MQ]
    public string CamZone2 = string.Empty;
    [MQ]
    public string CamZone3 = string.Empty;
    [MQ]
    public string CamZone4 = string.Empty;
    [MQ]
    public string CamZone5 = string.Empty;
    [MQ]
    public string CamZone6 = string.Empty;
    [MQ]
    public string CamZone7 = string.Empty;
    [MQ]
    public string CamZone8 = string.Empty;
    [MQ]
    public string CamZone9 = string.Empty;
    [MQ]
    public string CamZone10 = string.Empty;
    [MQ]
    public string CamZone11 = string.Empty;
    [MQ]
    public string CamZone12 = string.Empty;
    [MQ]
    public string CamZone13 = string.Empty;
    [MQ]
    public string CamZone14 = string.Empty;
    [MQ]
    public string CamZone15 = string.Empty;
    [MQ]
    public string TriggerZoneId = string.Empty;

    private bool _triggered;
    /// <summary>
    /// Makes sure the last zone's StopCameraZone runs only once while Update waits out its
    /// OutTransTime.
    /// </summary>
    private bool _stopped;
    private bool _initialized;
    private bool _executeScript;
    private float _currentCamZoneTime;
    private float[] _camZoneDurations;
    private float _cameraScriptDuration;
    private CollisionZone _triggerZone;
    private int _currentCamZoneIndex = -1;
    private System.Collections.Generic.List<CameraZone> _cameraZones = new System.Collections.Generic.List<CameraZone>();
    /// <summary>
    /// -1 means no delayed start is pending.
    /// </summary>
    private float _startTime = -1f;

    /// <summary>
    /// Sum of the durations of the zones Init actually found. It is zero before Init and leaves out
    /// the last zone's OutTransTime.
    /// </summary>
    public float CameraScriptDuration
    {
        get
        {
            return _cameraScriptDuration;
        }
    }

    public int CurrentCamZoneIndex
    {
        get
        {
            return _currentCamZoneIndex;
        }
    }

    public bool ExecutingCameraScript
    {
        get
        {
            return _executeScript;
        }
    }

    public System.Collections.Generic.List<CameraZone> CameraZones
    {
        get
        {
            return _cameraZones;
        }
    }

    //- ==============================================================================
    private void AddCamera(string CamZone, float Duration)
    {
        // Looks the name up through GameFlow.GetSceneObject first, then GameObject.Find. The
        // duration is added only when a CameraZone is found, so the total matches _cameraZones.
        if(!string.IsNullOrEmpty(CamZone))
        {
            GameObject go = GameFlow.GetSceneObject(CamZone);
            if(go == null)
            {
                go = GameObject.Find(CamZone);
            }
            
            if(go != null)
            {
                CameraZone camZone = go.GetComponent<CameraZone>();
                if(camZone != null)
                {
                    _cameraScriptDuration += Duration;
                    _cameraZones.Add(camZone);
                }
            }
        }
    }
    // ==========================================================================
    public void Init()
    {
        // Later calls do nothing, including the one made on every StartDelayedCameraScript, so
        // changes to the slot fields after the first start are not read.
        if(!_initialized)
        {
            _initialized = true;
            _cameraScriptDuration = 0.0f;
            // Durations are compacted alongside _cameraZones, so each zone keeps its own slot's
            // duration.
            float[] slotDurations = new float[] { CamZoneDuration1, CamZoneDuration2, CamZoneDuration3, CamZoneDuration4, CamZoneDuration5, CamZoneDuration6, CamZoneDuration7, CamZoneDuration8, CamZoneDuration9, CamZoneDuration10, CamZoneDuration11, CamZoneDuration12, CamZoneDuration13, CamZoneDuration14, CamZoneDuration15 };
            _camZoneDurations = new float[slotDurations.Length];
            string[] camZones = new string[] { CamZone1, CamZone2, CamZone3, CamZone4, CamZone5, CamZone6, CamZone7, CamZone8, CamZone9, CamZone10, CamZone11, CamZone12, CamZone13, CamZone14, CamZone15 };
            for(int index = 0; index < camZones.Length; ++index)
            {
                // Comparing the count before and after AddCamera shows whether this slot produced
                // a zone. Example: slots 1 and 3 resolve and slot 2 is empty, so the durations
                // array begins with duration 1, then duration 3, then zeros.
                int count = _cameraZones.Count;
                AddCamera(camZones[index], slotDurations[index]);
                if(_cameraZones.Count > count)
                {
                    _camZoneDurations[count] = slotDurations[index];
                }
            }

            if(!string.IsNullOrEmpty(TriggerZoneId))
            {
                GameObject goTriggerZone = GameFlow.GetSceneObject(TriggerZoneId);
                _triggerZone = goTriggerZone.GetComponent<CollisionZone>();
            }
        }
    }
    // ==========================================================================
    public void StartCameraScript()
    {
        // Update uses a strict greater-than, so a 2 s delay requested at time 10 starts on the
        // first frame after time 12.
        if(DelayBeforeScriptStart>0)
        {
            _startTime = Time.time + DelayBeforeScriptStart;
        }
        else
        {
            StartDelayedCameraScript();
        }
    }
    // ==========================================================================
    public void StartDelayedCameraScript()
    {
        // Only when a TribeVOController is on the same GameObject. If any of the listed quests is
        // accepted, completed, or completed and validated, CameraScriptEnd runs at once and
        // CameraScriptDone fires without any zone playing.
        if(base.gameObject.GetComponent<TribeVOController>() != null)
        {
            if (
                GameFlow.QuestManager.IsQuestAccepted(965) ||
                GameFlow.QuestManager.IsQuestAccepted(970) ||
                GameFlow.QuestManager.IsQuestAccepted(971) ||
                GameFlow.QuestManager.IsQuestAccepted(972) ||
                GameFlow.QuestManager.IsQuestCompleted(965) ||
                GameFlow.QuestManager.IsQuestCompleted(970) ||
                GameFlow.QuestManager.IsQuestCompleted(971) ||
                GameFlow.QuestManager.IsQuestCompleted(972) ||
                GameFlow.QuestManager.IsQuestCompletedAndValidated(965) ||
                GameFlow.QuestManager.IsQuestCompletedAndValidated(970) ||
                GameFlow.QuestManager.IsQuestCompletedAndValidated(971) ||
                GameFlow.QuestManager.IsQuestCompletedAndValidated(972)
                )
            {
                CameraScriptEnd();
                return;
            }
        }

        Init();

        if(TriggerOnlyOnce && _triggered)
        {
            return;
        }

        // Returns without setting _triggered when the player is outside the zone, so a later call
        // can still start the script.
        if(_triggerZone != null && !_triggerZone.IsObjectCollidingWith(GameFlow.Player))
        {
            return;
        }

        // With no resolved zones nothing plays and CameraScriptDone is not raised.
        if(_cameraZones.Count == 0)
        {
            return;
        }

        _triggered = true;
        _executeScript = true;
        _stopped = false;
        _currentCamZoneIndex = 0;
        _currentCamZoneTime = 0.0f;

        // Play First Camera
        PlayCameraZone(0);

        if(DisablePlayerInput)
        {
            GameObject goPlayerController = GameFlow.Player;
            InputController inputController = goPlayerController.GetComponent<InputController>();
            // Input and the interaction key are locked with this component as owner.
            // CameraScriptEnd releases them with the same owner.
            inputController.BlockInput(true, this);
            GameFlow.HUDWindow.InteractionKey.LockDisplay(true, this);
            GameFlow.HUDWindow.UISpecialItemDisplay.SkipToSpecialItemMenu();
	        GameFlow.HUDWindow.UILevelUp.Hide(true);
        }

        if(HideHud)
        {
            GameFlow.HUDWindow.HideAllHud = true;
        }
    }

    // ==========================================================================
    public void StopCameraScript()
    {
        // A -1 index means nothing is running. Otherwise the active zone gets its own stop
        // handling before the script ends.
        if(_currentCamZoneIndex != -1)
        {
            if(_cameraZones != null && _cameraZones.Count > 0)
            {
                _cameraZones[_currentCamZoneIndex].StopCameraZone();
            }

            CameraScriptEnd();
        }
    }

    // ==========================================================================
    private void CameraScriptEnd()
    {
        _executeScript = false;
        _currentCamZoneIndex = -1;

        if(CameraScriptDone != null)
        {
            CameraScriptDone();
        }

        if(DisablePlayerInput && GameFlow.InputController != null)
        {
            GameFlow.InputController.BlockInput(false, this);
            GameFlow.HUDWindow.InteractionKey.LockDisplay(false, this);
	        GameFlow.HUDWindow.UILevelUp.Hide(false);
        }

        if(HideHud)
        {
            GameFlow.HUDWindow.HideAllHud = false;
            GameFlow.HUDWindow.ShowHUD(true);
        }
    }

    // ==========================================================================
    private void Update()
    {
        // _startTime is cleared first, so the delayed start is tried only once even if
        // StartDelayedCameraScript returns early.
        if((_startTime != -1) && (Time.time > _startTime))
        {
            _startTime = -1f;
            StartDelayedCameraScript();
        }

        if(_executeScript && _currentCamZoneIndex != -1)
        {
            _currentCamZoneTime += Time.deltaTime;

            // Example: durations 3 and 2, with OutTransTime 1 on the last zone. Zone 0 runs 3 s,
            // zone 1 runs 2 s and is then stopped, and CameraScriptEnd follows 1 s later, about 6
            // s after the start.
            if(_currentCamZoneTime >= _camZoneDurations[_currentCamZoneIndex])
            {
                if((_currentCamZoneIndex+1) >= _cameraZones.Count)
                {
                    if(!_stopped)
                    {
                        _stopped = true;
                        _cameraZones[_currentCamZoneIndex].StopCameraZone();
                    }

                    if(_currentCamZoneTime >= _camZoneDurations[_currentCamZoneIndex] + _cameraZones[_currentCamZoneIndex].OutTransTime)
                    {
                        _currentCamZoneTime = 0.0f;
                        CameraScriptEnd();
                    }
                }
                else
                {
                    // The timer resets here, so the next zone's duration is measured from the
                    // moment it starts.
                    _cameraZones[_currentCamZoneIndex].StopCameraZone();

                    _currentCamZoneTime = 0.0f;
                    ++_currentCamZoneIndex;
                    PlayCameraZone(_currentCamZoneIndex);
                }
            }

            // Sent every frame once the current zone's timer passes 2 s, and again in each later
            // zone that lasts that long. DontRequireReceiver avoids an error when no component
            // here handles the message.
            if((_currentCamZoneTime > 2.0f))
            {
                SendMessage("TriggerCameraVO", SendMessageOptions.DontRequireReceiver);
            }
        }

        if(!_executeScript && _currentCamZoneIndex > -1 && (_currentCamZoneIndex+1) < _cameraZones.Count)
        {
            CameraScriptEnd();
        }
    }

    // ==========================================================================
    private void PlayCameraZone(int index)
    {
        // The priority must be set before StartCameraZone, because that call passes CamPriority
        // into the follow-cam settings.
        _cameraZones[index].CamPriority = FollowCamDefines.FollowCamPriority.Highest;
        _cameraZones[index].StartCameraZone();
    }

    // ==========================================================================
    void OnTriggerEnter(Collider hit)
    {
        // Needs both a PlayerController on the collider and TriggerIfInBox set. The delay and all
        // the start checks still apply.
        PlayerController playerController = hit.GetComponent<PlayerController>();
        if(TriggerIfInBox && playerController != null)
        {
            StartCameraScript();
        }
    }
}
