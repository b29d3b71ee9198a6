/*
 * Drives an object's response to trigger activation: animations, particle and sound effects,
 * messages to sibling components, renderer visibility and a camera script. State arrives from
 * OnInitData at load or from OnSyncEvent, which goes through Activate. Both set _activation and
 * _updateActivation; Update then counts _activationTimer down by frame time and calls
 * ActivateObject or DeactivateObject once. Start caches the sibling controllers and registers the
 * clips under the names "activate", "activated" and "reset", which the later play calls depend on.
 * With DisabledUntilTriggered, the object starts hidden and its collectible locked until
 * activation.
 */
using System.Globalization;
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu ("GameObjects/Trigger/TriggerReceiver")]
public class TriggerReceiver: DataComponentAccessor
{
    // Enum to handle the Create of the collider trigger associated with the receiver
    public enum ReceiverCollisionType
    {
        Always,         // Will always active the collider
        Never,          // The collider will never get trigger
        WhileActivate,  // Collision will be active while the receiver is active
        WhileDeactivate // Collision will be active while the receiver is NOT active
    }

    public AnimationClip   AnimationActivate;
    public AnimationClip   AnimationActivated;
    public AnimationClip   AnimationReset;
    public GameObject      ActivationFx;
    public string          ActivationSound;
    public string          ActiveSound;
    public string          WarningSound;
    public bool            DisappearOnActivation = false;
    public string           ActivateMessage;
    public string           DeactivateMessage;
    public bool            SoundAssociatedWithFx = false;
    /// <summary>
    /// In this class it is read only by OnInitData, where 0 makes a spawner start active.
    /// </summary>
    [MQ]
    public int              NbActivationsNeeded = 1;
    [MQ]
    public int              NbDeactivationsNeeded = 0;
    [MQ]
    public bool             DisabledUntilTriggered = false;
    /// <summary>
    /// Seconds Update waits after Activate before applying the change; it is also added to the time
    /// reported to OnActivation and OnDeactivation receivers.
    /// </summary>
    [MQ]
    public float            DelayBeforeTrigger = 0.0f;
    [MQ]
    public bool             ActiveByDefault = false;
    [MQAttributeSerializePrefabValue]
    public ReceiverCollisionType CollisionType = ReceiverCollisionType.WhileDeactivate;

    private AnimationController     _animationController;
    private Component[]              _renderers;
    private CollectibleController   _collectibleController;
    /// <summary>
    /// Target state, set at once by Activate; the visible change follows only after the delay.
    /// </summary>
    private bool                    _activated = false;
    protected CameraScript    _cameraScript;        

    /// <summary>
    /// Gains one ID per sync event and the literal "now" on each init; this class never removes
    /// entries.
    /// </summary>
    protected List<string> _activatedByObjectIDs = new List<string>();

    private GameObject    _activationFX = null;
    private ParticlesController _particlesController;
    private SoundController   _soundController;

    /// <summary>
    /// Seconds left before Update applies the pending state.
    /// </summary>
    private float _activationTimer = 0.0f;
    /// <summary>
    /// Trigger time plus delay, passed to OnActivation and OnDeactivation receivers.
    /// </summary>
    private float _activationTime = 0.0f;
    /// <summary>
    /// Pending state to apply, and whether a change is still waiting in Update.
    /// </summary>
    private bool  _activation = false;
    private bool  _updateActivation = false;  
    
    public bool Active
    {
        get { return _activated; }
        set { _activated = value; }
    }

    public CameraScript CameraScript {get{return _cameraScript;}}

    public virtual void Awake()
    {

    }

    public virtual void Start()
    {
        Animation animation = GetComponent<Animation>();

        _animationController = GetComponent<AnimationController>();
        _particlesController = GetComponent<ParticlesController>();
        _soundController = GetComponent<SoundController>();
        _cameraScript = GetComponent<CameraScript>();

        if(_animationController != null && animation != null)
        {
            _animationController.RegisterAnimation(gameObject.animation);
        }

        // The names registered here are the ones PlayAnim and the play calls below use.
        if(_animationController != null)
        {
            _animationController.AddAnim(AnimationActivate, "activate");
            _animationController.AddAnim(AnimationActivated, "activated", WrapMode.Loop);
            _animationController.AddAnim(AnimationReset, "reset");
        }

        _renderers = GetComponentsInChildren<Renderer>();

        // set the object to not visible if disable until trigger
        if(DisabledUntilTriggered)
        {
            // Fetched only in this branch, because only the DisabledUntilTriggered paths lock and
            // unlock it; calling DeactivateObject here hides the object at once instead of waiting
            // for Update.
            _collectibleController = GetComponent<CollectibleController>();
            DeactivateObject();
        }        
    }

    public void OnInitData(List<string> args)
    {    
        float state = 0;

        if(args.Count > 0)
        {
            // Only a value of exactly 1 counts as active, so "0.5" is inactive; with no arguments
            // the state stays 0. Parse throws on text that is not a number.
            state = float.Parse(args[0], CultureInfo.InvariantCulture);
        }

        _activated = (state == 1);
        _activation = (state == 1);

        // Special case for spawner
        if(GetComponent<BaseSpawnerController>() != null)
        {
            // if the spawn is condition on x event to be complete to spawn it will need to be activated when the level start to be able to spawn
            if(NbActivationsNeeded == 0 || ActiveByDefault == true || GetComponent<BaseSpawnerController>().SpawnOnDetection == true)
            {
                _activated = true;
                _activation = true;
            }
        }

        _activatedByObjectIDs.Add("now");

        // Zeroed timers make the next Update apply the loaded state at once, with no delay.
        _activationTimer = 0.0f;
        _activationTime = 0.0f;
        _updateActivation = true;
    }

    public virtual void OnSyncEvent(SyncEvent receivedEvent)
    {
        if(receivedEvent.Type == SyncEvent.EventType.TriggerReceiver)
        {
            TriggerReceiver_SyncEvent syncEvent = new TriggerReceiver_SyncEvent(receivedEvent);

            // The sender's ID is recorded even when Activate then ignores a repeated state.
            _activatedByObjectIDs.Add(syncEvent.TriggeredByID);

            Activate(syncEvent.Activate, syncEvent.TriggerTime);
        }
    }

    public void Activate(bool Activated, float TriggerTime)
    {
        // Repeating the current state does nothing, so duplicate sync events replay no effects and
        // don't restart the delay.
        if(_activated != Activated)
        {
            _activated = Activated;
            _activationTimer = DelayBeforeTrigger;
            // Example: DelayBeforeTrigger 0.5 and TriggerTime 10 give a timer of 0.5 s and an
            // _activationTime of 10.5.
            _activationTime = TriggerTime + DelayBeforeTrigger;;
            _activation = Activated;
            _updateActivation = true;

            // The camera script starts at once rather than after the delay, and only on
            // activation; DeactivateObject stops it.
            if(_activated && _cameraScript != null)
            {
                _cameraScript.StartCameraScript();
            }
        }
    }

    protected virtual void Update()
    {
        if(_updateActivation == true)
        {
            // If Activate runs again before the timer expires, the timer restarts and only the
            // latest state is applied.
            _activationTimer -= Time.deltaTime;

            if(_activationTimer <= 0.0f)
            {
                // activated
                if(_activation == true)
                {
                    ActivateObject();
                }
                // deactivated
                else
                {
                    DeactivateObject();
                }

                _updateActivation = false;
            }
        }
    }

    private void PlayAnim(string fromAnim, string toAnim)
    {
        // trigger was deactivated and activated while playing reset animation in backward, continue stopped animation
        if(_animationController != null && _animationController.IsPlaying(fromAnim ))
        {
            // When fromAnim is still playing, toAnim starts at its length minus fromAnim's elapsed
            // time, so the transition resumes from the mirrored point. Example: activate played
            // for 0.5 s and reset is 2 s long, so reset starts at 1.5 s. If toAnim is not longer
            // than the elapsed time, its start time is left as it is.
            float currentTime = _animationController.GetTime(fromAnim);
            float resetTime = _animationController.GetLength(toAnim);

            // finish reset anim where it was left
            if(resetTime > currentTime)
            {
                float startAnimeAt = resetTime - currentTime;
                _animationController.SetTime(toAnim, startAnimeAt);
            }
        }

        _animationController.Play(toAnim);
    }

    protected virtual void ActivateObject()
    {
        LogFacade.debug(LogFacade.Context.Trigger, "TriggerReceiver.ActivateObject ActivateMessage " + ActivateMessage.ToString(), gameObject);

        if(!string.IsNullOrEmpty(ActivateMessage))
        {
            SendMessage(ActivateMessage, null, SendMessageOptions.DontRequireReceiver);
        }

        // first play the transition animation if there is any

        if(AnimationActivate != null || AnimationActivated != null)
        {
            // With a reset clip, activation can resume partway through a reset; otherwise the
            // activate clip plays unless it is already playing.
            if(AnimationReset != null)
            {
                PlayAnim("reset", "activate");
            }
            else if(AnimationActivate != null)
            {
                _animationController.PlayIfNotPlaying("activate");
            }
        }

        // then play the activated animation

        if(AnimationActivated != null)
        {
            // Queued so that the looping activated clip follows the activate transition.
            _animationController.PlayQueued("activated");
        }

        // check if there is a particle fx to play
        ActivateFX();
        // Sounds tied to the effect play inside ActivateFX; these three play only when
        // SoundAssociatedWithFx is false, so each sound has one path.
        ActivateSFX();
        ActiveSFX();
        WarningSFX();

        // Receivers get _activationTime, the trigger time plus delay, not the current time.
        SendMessage("OnActivation", _activationTime, SendMessageOptions.DontRequireReceiver);

        // check if the object was at first invisible
        if(DisabledUntilTriggered)
        {
            // unlock the logic of the object
            if(_collectibleController != null)
            {
                // This branch reveals and unlocks the object hidden since Start, and takes
                // precedence over DisappearOnActivation.
                _collectibleController.Lock = false;
            }

            //display the mesh by enabling the mesh renderer
            foreach(Renderer r in _renderers)
            {
                r.enabled = true;                
            }
        }
        else if(DisappearOnActivation == true)
        {
            // Reached only when DisabledUntilTriggered is false; DeactivateObject does not enable
            // these renderers again.
            foreach(Renderer r in _renderers)
            {
                r.enabled = false;                
            }
        }
    }
    
    private void ActivateFX()
    {
        // if there is fx set
        if(ActivationFx != null)
        {
            // and if there is a particlecontroller (optmimized)
            if(_particlesController != null)
            {
                ParticleScript particleScript = ActivationFx.GetComponent<ParticleScript>();           

                // A one-shot effect is not restarted while it is still playing; looping effects
                // and effects without a ParticleScript are played again on every activation.
                if(particleScript == null || particleScript.OneShot == false || _particlesController.IsPlaying(ActivationFx.name) == false)
                {
                    _particlesController.PlayParticles(ActivationFx.name, transform, -1, transform.position);

                    // sound has to happen when particles happen
                    if(_soundController && !string.IsNullOrEmpty(ActivationSound) && SoundAssociatedWithFx == true)
                    {
                        _soundController.PlaySound(ActivationSound, transform);
                    }
                    
                    if(_soundController && !string.IsNullOrEmpty(ActiveSound) && SoundAssociatedWithFx == true)
                    {
                        _soundController.PlaySound(ActiveSound, transform);
                    }
                }
            }
            else
            {
                // With no particle controller, the effect is spawned as a separate object at the
                // current position; only the latest instance is kept for later destruction.
                _activationFX = (GameObject)Instantiate(ActivationFx, transform.position, Quaternion.identity);        
            }
        }
    }

    private void ActiveSFX()
    {
        if(_soundController && !string.IsNullOrEmpty(ActiveSound) && SoundAssociatedWithFx == false)
        {
            _soundController.PlaySound(ActiveSound, transform);
        }
    }

    private void WarningSFX()
    {
        if(_soundController && !string.IsNullOrEmpty(WarningSound) && SoundAssociatedWithFx == false)
        {
            _soundController.PlaySound(WarningSound, transform);
        }
    }

    private void ActivateSFX()
    {
        // if there is fx set
        if(_soundController && !string.IsNullOrEmpty(ActivationSound) && SoundAssociatedWithFx == false)
        {
            _soundController.PlaySound(ActivationSound, transform);
        }
    }

    protected virtual void DeactivateObject()
    {
        // Going back from activate to reset uses PlayAnim's mirrored start; with no activate clip,
        // reset plays from its start.
        if(AnimationActivate != null && AnimationReset != null)
        {
            PlayAnim("activate", "reset");
        }
        else if(AnimationReset != null)
        {
            _animationController.Play("reset");
        }
    
        if(!string.IsNullOrEmpty(DeactivateMessage))
        {        
            SendMessage(DeactivateMessage, null, SendMessageOptions.DontRequireReceiver);
        }

        //destroy the fx
        if(ActivationFx != null && _particlesController != null)
        {
            // Only looping effects are stopped, so one-shot effects are left to finish; the
            // spawned copy is destroyed only on the else path, when no effect or no particle
            // controller is set.
            ParticleScript particleScript = ActivationFx.GetComponent<ParticleScript>();           

            // if particle is not referenced skip
            if(particleScript != null && particleScript.OneShot == false)
            {
                _particlesController.StopParticles(ActivationFx.name, transform);
            }
        }
        else
        {
            if(_activationFX != null)
            {
                Destroy(_activationFX);
            }
        }

        SendMessage("OnDeactivation", _activationTime, SendMessageOptions.DontRequireReceiver);

        // Start also runs this path, which is how the object begins hidden and locked.
        if(DisabledUntilTriggered)
        {
            // lock back the logic of the object
            if(_collectibleController != null)
            {
                _collectibleController.Lock = true;
            }

            //hide the mesh by disabling the mesh renderer
            foreach(Renderer r in _renderers)
            {
                r.enabled = false;
            }
        }

        if(_cameraScript != null)
        {
            _cameraScript.StopCameraScript();
        }
    }

    private void OnObjectDeath()
    {
        // Unlike DeactivateObject, this stops the effect even when it is one-shot, and it clears
        // the stored instance reference.
        if(ActivationFx != null && _particlesController != null)
        {
            _particlesController.StopParticles(ActivationFx.name, transform);
        }
        else
        {
            if(_activationFX != null)
            {
                Destroy(_activationFX);
            }
        }

        _activationFX = null;        
    }
}
