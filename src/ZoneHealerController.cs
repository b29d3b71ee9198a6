#define A2M_CLIENT_SIDE
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

/// <summary>
/// A ZoneHealerController handles the logic related to a zone healer.
/// </summary>
[AddComponentMenu("GameObjects/ZoneHealerController")]
public class ZoneHealerController : DataComponentAccessor
{
    private const float ORB_PHASE01 = 0.33f;
    private const float ORB_PHASE02 = 0.67f; 

    /// <summary>
    /// Time between each healing.
    /// </summary>
    [MQConstant]
    public float HealFrequency = 3.0f;
    [MQConstant]
    public float HealPercentage = .25f;
    [MQConstant]
    public float HealRange = 15.0f;
    [MQ]
    public bool HealRayCast;
    [MQ]
    public Elemental HealElemental;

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

    private InterObjStatus _interObjStatus;
    private bool _activated;
    private float _nextHealTime;

	// Use this for initialization
	public void Start() 
    {
        _interObjStatus = GetComponent<InterObjStatus>();
        _particlesController = GetComponent<ParticlesController>();
        _soundController = GetComponent<SoundController>();
	}

    private void Update()
    {
        // Heals fire only once OnInitData has set _activated and while this healer is alive.
        if (_activated && 
            !_interObjStatus.Dead() &&
            Clock.time > _nextHealTime)
        {
            // Adding to the previous time keeps a fixed cadence; after a long stall several heals
            // fire on consecutive frames until the schedule catches up.
            _nextHealTime += HealFrequency;
            ActivateHealing();
        }
    }

    public void OnInitData(List<string> args)
    {
        // Same 20-second snapping as HealerController, so zone healers share a schedule;
        // Clock.time 65 gives t = 60 and a first heal at 63 with the default frequency.
        float t = Mathf.Floor(Clock.time / 20.0f) * 20.0f;

        _activated = true;
        _nextHealTime = t + HealFrequency;
    }

    /// <summary>
    /// Only effects and sound are played here; nothing in this method changes any health value.
    /// </summary>
    private void ActivateHealing()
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
    }
}
