/*
 * Single hoop that reacts to a trigger entering or leaving by stepping through a configurable
 * chain of animation entries, switching to its active material and reporting to the HoopsManager,
 * which decides when its whole group is complete. Two timers drive it from Update: one advances
 * the chain when the current entry ends, and the other resets the hoop and its group once the
 * chain has returned to idle. While a group-complete animation plays, new interactions are ignored
 * until the manager stops it.
 */
using UnityEngine;
using System.Collections.Generic;

public class HoopController : DataComponentAccessor
{
    public enum TriggerInteractionState
    {
        TRIGGER_ON_ENTER,
        TRIGGER_ON_EXIT
    }

    [MQ]
    public bool IsMasterController;

    public List<string> ProgressionSounds;
    
    [MQ]
    public string HoopGroupStringId;

    [MQ]
    public int HoopGroupId = 1;

    [MQ]
    public float TimeBeforeReset;
    
    public HoopController.TriggerInteractionState TriggerInteraction;

    public string AnimationIdle;
    /// <summary>
    /// Entries share this hoop's Animation, particles and sound components, which Start injects
    /// into each one.
    /// </summary>
    public HoopInteractAnimationController[] AnimationsOnInteract;
    public string AnimationOnGroupInteract;
    public string ParticlesOnGroupInteract;
    
    public Material HoopInactiveMaterial;
    public Material HoopActiveMaterial;
    public GameObject BaseMeshGameObject;

    public bool IgnoreFromGroup;

    private Quaternion _defaultRotation;
    /// <summary>
    /// Both timers hold -1 when nothing is scheduled.
    /// </summary>
    private float _timeBeforeAnimationReset;
    private float _timeBeforeAllReset;
    private HoopsManager _hoopsManager;
    /// <summary>
    /// -1 means idle; otherwise it holds the index of the entry playing now.
    /// </summary>
    private int _currentInteractionIndex = -1;
    private ParticlesController _particlesController;
    private SoundController _soundController;
    private Animation _animation;
    private HoopInteractAnimationController _currentInteractionController;
    private bool _isGroupInteracting;
    private bool _hasInteracted;

	// Use this for initialization
	void Start () 
    {
        // Relies on HoopsManager.Awake having set this global before any hoop's Start.
        _hoopsManager = GameFlow.HoopsManager;
        _isGroupInteracting = false;

        _hasInteracted = false;

        _particlesController = GetComponentInChildren<ParticlesController>();
        _soundController = GetComponent<SoundController>();

        _animation = BaseMeshGameObject.GetComponent<Animation>();
        _animation.wrapMode = WrapMode.Once;
        _animation.Play(this.AnimationIdle);

        foreach (var modelAnimation in AnimationsOnInteract)
        {
            modelAnimation.AnimationComponent = this._animation;
            modelAnimation.ParticlesController = this._particlesController;
            modelAnimation.SoundController = this._soundController;
        }

        if (HoopInactiveMaterial != null)
        {
            BaseMeshGameObject.renderer.material = HoopInactiveMaterial;
        }

        if (!IgnoreFromGroup)
        {
            // Hoops marked IgnoreFromGroup still animate but never count toward group completion.
            _hoopsManager.AddHoopControllerToGroup(this);
        }

        if (IsMasterController)
        {
            _hoopsManager.RegisterHoopSounds(this, ProgressionSounds);            
        }

        _defaultRotation = BaseMeshGameObject.transform.rotation;
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (_hasInteracted)
        {
            if (_timeBeforeAnimationReset != -1 && Time.time > _timeBeforeAnimationReset)
            {
                PlayNextAnimation();
            }

            // The full reset waits until the chain is back at idle, then resets the whole group as
            // incomplete, which reports how many hoops were tripped.
            if (_currentInteractionIndex == -1 && _timeBeforeAllReset != -1 && Time.time > _timeBeforeAllReset)
            {
                _hoopsManager.ResetGroupHoopById(HoopGroupId, true);
                ResetHoop();
            }
        }
	}

    void OnValidate()
    {
        for (int i =0; i < AnimationsOnInteract.Length; i++)
        {
            // Keeps the read-only index shown on each entry in step with its array position after
            // edits in the editor.
            AnimationsOnInteract[i].IndexReadOnly = i;
        }
    }

    void OnTriggerEnter(Collider hit)
    {
        if (TriggerInteraction == TriggerInteractionState.TRIGGER_ON_ENTER)
        {
            // Fires for any collider, with no filtering on what entered.
            TriggerHoopInteraction();            
        }
    }

    void OnTriggerExit(Collider hit)
    {
        if (TriggerInteraction == TriggerInteractionState.TRIGGER_ON_EXIT)
        {
            TriggerHoopInteraction();
        }
    }

    public void PlayGroupCompleteAnimation()
    {
        this._isGroupInteracting = true;
        // ResetHoop restores the inactive material, so the active one is applied after it.
        ResetHoop();

        if (HoopActiveMaterial != null)
        {
            BaseMeshGameObject.renderer.material = HoopActiveMaterial;
        }

        if (_particlesController != null)
        {
            _particlesController.PlayParticles(ParticlesOnGroupInteract, _particlesController.DefaultParticlesJoints, 0, _particlesController.DefaultParticlesJoints.transform.position);
        }


        _animation.Play(this.AnimationOnGroupInteract);
    }

    public bool IsTripped
    {
        get
        {
            try
            {
                // A hoop counts as tripped when its current material shows the same texture name
                // as the active material; any exception, such as a missing material or texture, is
                // treated as tripped.
                return BaseMeshGameObject.renderer.material.mainTexture.name == HoopActiveMaterial.mainTexture.name;
            }
            catch
            {
                return true;
            }
        }        
    }


    public void StopGroupCompleteAnimation()
    {
        this._isGroupInteracting = false;
        ResetHoop();
    }

    private void TriggerHoopInteraction()
    {
        if (!_hasInteracted && !_isGroupInteracting)
        {
            _hasInteracted = true;
            PlayNextAnimation();

            // A TimeBeforeReset of -1 means waiting for the sum of all entries' lengths; two
            // entries of 2 s plus a 1 s delay and 3 s give 6 s.
            if (TimeBeforeReset == -1)
            {
                _timeBeforeAllReset = Time.time + ComputeLengthOfAllAnimations();
            }
            else
            {
                _timeBeforeAllReset = Time.time + TimeBeforeReset;
            }

            if (HoopActiveMaterial != null)
            {
                BaseMeshGameObject.renderer.material = HoopActiveMaterial;
            }

            if (!IgnoreFromGroup)
            {
                _hoopsManager.CheckHoopGroupInteraction(HoopGroupId, this);
            }
        }
    }

    private float ComputeLengthOfAllAnimations()
    {
        float totalTime = 0;
        foreach (var animationController in AnimationsOnInteract)
        {
            float animationTime = animationController.TotalAnimationTimeIncludingDelay();
            totalTime += animationTime;
        }

        return totalTime;
    }

    private void PlayNextAnimation()
    {
        // With no current entry, or one that sets neither OrGotoIndex nor GotoRandomIndex, the
        // chain steps forward; GotoRandomIndex wins over OrGotoIndex when both are set.
        if (_currentInteractionController == null || (_currentInteractionController.OrGotoIndex == -1 && !_currentInteractionController.GotoRandomIndex))
        {
            _currentInteractionIndex++;
        }
        else if (_currentInteractionController.GotoRandomIndex)
        {
            _currentInteractionIndex = UnityEngine.Random.Range(0, AnimationsOnInteract.Length);
        }
        else
        {
            _currentInteractionIndex = _currentInteractionController.OrGotoIndex;
        }

        // Stepping past the last entry returns the hoop to idle; with three entries, index 3
        // resets.
        if (_currentInteractionIndex >= AnimationsOnInteract.Length)
        {
            ResetAnimation();
        }
        else
        {
            _currentInteractionController = AnimationsOnInteract[_currentInteractionIndex];
            _currentInteractionController.PlayAnimation();
            _timeBeforeAnimationReset = Time.time + _currentInteractionController.TotalAnimationTimeIncludingDelay();
        }
    }

    private void ResetAnimation()
    {
        _currentInteractionIndex = -1;
        _timeBeforeAnimationReset = -1;
        _animation.CrossFade(AnimationIdle, 0.5f);
        BaseMeshGameObject.transform.rotation = _defaultRotation;
    }

    private void ResetHoop()
    {
        _hasInteracted = false;
        _timeBeforeAllReset = -1;

        if (HoopInactiveMaterial != null)
        {
            BaseMeshGameObject.renderer.material = HoopInactiveMaterial;
        }

        if (_particlesController != null)
        {
            _particlesController.StopAllParticles();
        }

        ResetAnimation();
    }
    
}
