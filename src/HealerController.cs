/*
 * Periodically sends a healing orb from this object to a target found by HealTargetId, launching
 * each orb TimeToTarget seconds ahead of the scheduled heal time. Healing begins only after
 * OnInitData arms the schedule, is skipped while this object is dead, and requires the target to
 * be alive with its life bar active. The target is looked up lazily and cached, and OnInitData and
 * AiHealth sync events notify the target's life bar with this object's id.
 */
#define A2M_CLIENT_SIDE
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A HealerController handles the logic related to a healer.
/// A healer is an AI that can add life points to another AI.
/// </summary>
[AddComponentMenu("GameObjects/HealerController")]
public class HealerController : DataComponentAccessor
{
    private const float ORB_PHASE01 = 0.33f;
    private const float ORB_PHASE02 = 0.67f;

    /// <summary>
    /// Time between each healing.
    /// </summary>
    [MQ]
    public float HealFrequency;
    [MQ]
    public int HealPoints;
    [MQ]
    public string HealTargetId;
    public float TimeToTarget;
    public GameObject HealingOrb;

    /// <summary>
    /// The fx to play when the healer is healing.
    /// </summary>
    public string HealFx = string.Empty;
    /// <summary>
    /// The sfx to play when the healer is healing.
    /// </summary>
    public string HealSfx = string.Empty;

    private ParticlesController _particlesController;
    private SoundController _soundController;
    private InterObjStatus _targetedObject = null;
    private AIController _targetedController = null;

    private InterObjStatus _interObjStatus;
    private bool _activated;
    private float _nextHealTime;
    private float _healingTime;

	// Use this for initialization
	public void Start() 
    {
        // Lead time for each launch; Update subtracts it from the scheduled heal time.
        _healingTime = TimeToTarget * 1.0f;
        _interObjStatus = GetComponent<InterObjStatus>();
        _particlesController = GetComponent<ParticlesController>();
        _soundController = GetComponent<SoundController>();
	}

    private void Update()
    {
        if (_activated && !_interObjStatus.Dead())
        {
            // Example: with HealFrequency 5, TimeToTarget 2 and the next heal at 45, the orb
            // launches once the clock passes 43 and the next heal moves to 50. The schedule
            // advances one step per frame, so a clock far ahead catches up one heal per frame.
            if (Clock.time > _nextHealTime - _healingTime)
            {
                _nextHealTime += HealFrequency;

                if (_targetedObject == null)
                {
                    InitTargettedObject();
                }

                ActivateHealing();
            }
        }
    }

    public void OnInitData(List<string> args)
    {
        if (args.Count > 0)
        {
            // int.Parse with the invariant culture throws on text that is not an integer; a value
            // of 0 sends UpdateShard to the target's life bar.
            int showLifeBar = int.Parse(args[0], CultureInfo.InvariantCulture);
            if (showLifeBar == 0)
            {
                if (_targetedObject == null)
                {
                    InitTargettedObject();
                }

                if (_targetedObject != null)
                {
                    _targetedObject.LifeBar.SendMessage("UpdateShard",
                                                        GetComponent<ObjectUniqueId>().ObjectId,
                                                        SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // Rounds the clock down to a multiple of 20, so calls within the same 20-second window get
        // the same schedule. At clock 47 with HealFrequency 5 the first heal is due at 45, already
        // past, so the first launch happens on the next Update.
        float t = Mathf.Floor(Clock.time / 20.0f) * 20.0f;

        _activated = true;
        _nextHealTime = t + HealFrequency;
    }

    private void InitTargettedObject()
    {
        GameObject target = GameFlow.GetSceneObject(HealTargetId);

        if (target != null)
        {
            _targetedObject = target.GetComponent<InterObjStatus>();
            _targetedController = target.GetComponent<AIController>();
        }
    }

    private void ActivateHealing()
    {
        if (_targetedObject != null && 
            !_targetedObject.Dead() && 
            _targetedController.LifeBarActivated)
        {
            // we handle the particles if defined
            if (!string.IsNullOrEmpty(HealFx))
            {
                _particlesController.PlayParticles(HealFx, transform, -1, transform.position);
            }

            // we handle the sound if defined
            if (!string.IsNullOrEmpty(HealSfx))
            {
                _soundController.PlaySound(HealSfx, transform);
            }

            GameObject pills = (GameObject)Instantiate(HealingOrb, transform.position, Quaternion.identity);
            OrbController pillsCO = pills.GetComponent<OrbController>();
            // Splits the travel time into two points passed to the orb; a TimeToTarget of 3 gives
            // 0.99 and 2.01.
            pillsCO.LaunchItem(_targetedObject.gameObject, TimeToTarget * ORB_PHASE01, TimeToTarget * ORB_PHASE02);
        }
    }

    /// <summary>
    /// Called to send event from one client to another.
    /// </summary>
    /// <param name="receivedEvent">Event to send.</param>
    protected void OnSyncEvent(SyncEvent receivedEvent)
    {
        if (receivedEvent.Type == SyncEvent.EventType.AiHealth)
        {
            AiHealth_SyncEvent aiEvent = new AiHealth_SyncEvent(receivedEvent);

            if (_targetedObject == null)
            {
                InitTargettedObject();
            }

            // Only a reported health of zero triggers the life bar update.
            if (_targetedObject != null &&
                aiEvent.Health == 0 &&
                _targetedObject.LifeBar != null)
            {
                _targetedObject.LifeBar.SendMessage("UpdateShard",
                                                    GetComponent<ObjectUniqueId>().ObjectId,
                                                    SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
