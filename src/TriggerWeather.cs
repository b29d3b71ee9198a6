/*
 * A co-op trigger that changes the weather level when pressed, going through the shared sync queue
 * instead of acting locally. Activate queues a Trigger_SyncEvent with the configured level and
 * room flag. ProcessSyncEvent applies the level through the weather manager, then runs the usual
 * activation or deactivation: animations, camera script, sound, particles and collider removal.
 */
using System;
using UnityEngine;

/**
 * Trigger an active weather effect 
 */
[AddComponentMenu("GameObjects/Trigger/TriggerWeather")]
public class TriggerWeather : TriggerCoopController
{
    /** Weather level (0 = none, 1 = snow level 1, 2 = snow level 2, 3 = snow level 3, 4 = increase, 5 = decrease) */
    [MQ]
    public WeatherType WeatherLevel;
    /** Should the weather level be applied to the room or to the player */
    [MQ]
    public bool ApplyWeatherToRoom = false;
    /** Which visual effect should we apply for the weather, if applicable */
    [MQ]
    public WeatherGUIEffect ApplyGUIEffect = WeatherGUIEffect.FrostedEffect;


    /// <summary>
    /// Members are cast to int when sent, so reordering them changes the level the other clients
    /// receive.
    /// </summary>
    public enum WeatherType
    {
        None=0,
        SnowLevelLight,
        SnowLevelMedium,
        SnowLevelHeavy,
        SnowLevelIncrease,
        SnowLevelDecrease
    }

    public enum WeatherGUIEffect
    {
        NoChange=0,
        None,
        FrostedEffect
    }

    /**
     * Initialization
     */
    public override void Awake()
    {
        base.Awake();
    }

    /**
     * Send trigger state update.
     * @param activate
     * @param sourceID
     */
    public override void Activate(bool activate, string sourceID)
    {
        // Nothing is queued unless TriggerOnPressed is set and at least one target editor ID is
        // non-zero.
        if (CanTriggerWeather())
        {
            // add an event to the sync queue that will be processed by all clients including the source client
            Trigger_SyncEvent syncEvent = new Trigger_SyncEvent(_objectID, Clock.time, false,
                                                                sourceID, (int)this.WeatherLevel, 
                                                                this.ApplyWeatherToRoom, activate);
            base.AddSyncEventInServerQueue(syncEvent);
        }
    }

    /**
     * Process sync event for changing the weather state.
     * @param receivedEvent
     */
    protected override void ProcessSyncEvent(SyncEvent receivedEvent)
    {
        if (receivedEvent.Type == SyncEvent.EventType.Trigger)
        {
            Trigger_SyncEvent trigWEvent = new Trigger_SyncEvent(receivedEvent);

            _success = trigWEvent.Success;
            if (trigWEvent.Activate)
            {
                // The level is applied only if the event holds at least five entries and the
                // fourth reads WeatherChange; the fifth is cast to int as the new level. This runs
                // on each activation event, even when the trigger is already active.
                if (trigWEvent.EventDataList.Count >= 5 && trigWEvent.EventDataList[3].ToString() == "WeatherChange")
                {
                    GameFlow.WeatherManager.ChangeWeatherLevel((int)trigWEvent.EventDataList[4], ApplyGUIEffect);
                }

                // unlock the trigger so they can be activated
                if (!_active)
                {
                    _active = true;
                    _triggeredByID = trigWEvent.TriggeredByID;

                    if (_animationController != null)
                    {
                        // The Activate clip fades in only when no loop clip is set or the loop
                        // isn't playing, and then holds on its last frame.
                        if (AnimationLoop == null || _animationController.CurrentlyPlayingAnimationName != "Looping")
                        {
                            if (AnimationActivate != null)
                            {
                                _animationController.CrossFade("Activate", 0.1f);
                                _animationController.wrapMode = WrapMode.ClampForever;
                            }
                        }
                    }

                    // Arena triggers don't start their camera script here.
                    if (_cameraScript != null && this.GetType() != typeof(TriggerArena))
                    {
                        _cameraScript.StartCameraScript();
                    }

                    OnActivation(trigWEvent.TriggerTime);

                    //play activation sound
                    if (_soundController && !string.IsNullOrEmpty(ActivationSound))
                        _soundController.PlaySound(ActivationSound, transform, -1, false, 1f);

                    if (DisabledAfterActivation)
                    {
                        // With DisabledAfterActivation set, the box collider is destroyed so the
                        // trigger cannot be entered again.
                        if (gameObject.GetComponent<BoxCollider>() != null)
                            Destroy(gameObject.GetComponent<BoxCollider>());
                    }
                }
            }
            else if (!trigWEvent.Activate && _active == true)
            {
                _active = false;
                _triggeredByID = "";

                if (_animationController != null && !_deactivationAnimOverride)
                {
                    // A Reset clip shorter than the 0.1 second fade plays outright and a longer
                    // one fades in; either way it holds on its last frame.
                    if (_animationController.GetLength("Reset") < 0.1f)
                    {
                        _animationController.Play("Reset");
                        _animationController.wrapMode = WrapMode.ClampForever;
                    }
                    else
                    {
                        _animationController.CrossFade("Reset", 0.1f);
                        _animationController.wrapMode = WrapMode.ClampForever;
                    }
                }

                if (_particlesController != null && !string.IsNullOrEmpty(ActivatedFX))
                {
                    _particlesController.StopParticles(ActivatedFX, transform, -1);
                }

                OnDeactivation();
            }
        }
    }

    protected override void TriggerEnterCB(Collider hit)
    {
        // Entry calls Activate when TriggerOnPressed is set or an inventory item is named, but
        // Activate still queues nothing unless CanTriggerWeather holds, which needs
        // TriggerOnPressed.
        if (TriggerOnPressed || !string.IsNullOrEmpty(TriggeredByItemInInventory))
            Activate(true, "-1");
    }

    protected bool CanTriggerWeather()
    {
        return TriggerOnPressed && 
                (TargetLevelEditorID != 0 ||TargetToDeactivateLevelEditorID != 0);
    }
}
