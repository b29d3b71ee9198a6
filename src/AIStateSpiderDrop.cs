/*
 * Drives the spider's drop. Start registers two timed events, "Dropping" and "Dropped", whose
 * names match the methods below, on an AI_State_Drop built with FloorY. SetOtherParams passes
 * three parsed coordinates to State.Init. Each Execute eases the transform toward
 * State.CurrentPosition with one spring per axis, and falls back to the looping "Dropping" clip
 * when no drop clip is playing. Dropping starts the drop-in clip and sends the rope to the
 * ceiling. Dropped plays the landing clip, shakes the camera, marks the boss as on the ground and
 * can play landing particles.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIStateSpiderDrop : AIState
{
    [MQConstant]
    public float GetUpDuration;
    
    [MQ]
    public float FloorY = 0;
    
    [MQ]
    public string[] SpawnerIds;

    [MQConstant]
    public int[] NumberOfThrowPerPhase;

    public AnimationClip AnimDropIn;
    public AnimationClip AnimDropping;
    public AnimationClip AnimOut;

    public float CameraShakeDurationOnLand = 1;
    public float CameraShakeIntensityOnLand = 3;
    public float CameraShakeFrequenceOnLand = 25;
    
    public string LandingFX = string.Empty;
    
    private SpiderBossController _spiderBossController;
    
    private ParticlesController _particleController;

    private vector3 _dampingVelocity = new vector3(0.0f, 0.0f, 0.0f); // damping helper.   
    
    public override void Start()
    {
        base.Start();
        
        AIDataEvent[] events = new AIDataEvent[2];
        events[0] = new AIDataEvent(5, "Dropping");
        events[1] = new AIDataEvent(GetUpDuration, "Dropped");

        _state = new AI_State_Drop(events, FloorY);
        this.State.Observers.Add(this);
        
        _animationController.AddAnim(AnimDropIn, "DropIn", WrapMode.Once);
        _animationController.AddAnim(AnimDropping, "Dropping", WrapMode.Loop);
        _animationController.AddAnim(AnimOut, "DropOut", WrapMode.Once);

        _particleController = this.GetComponent<ParticlesController>();
        _spiderBossController = this.GetComponent<SpiderBossController>();
    }
    
    
    public AI_State_Drop State
    {
        get
        {
            return (AI_State_Drop)_state;
        }
    }
    
    public override void Execute()
    {
        // 1. Set the position 
        vector3 current = new vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
        vector3 target = State.CurrentPosition;
        vector3 newPosition = new vector3(0.0f, 0.0f, 0.0f);
        // Same smoothing time on every axis; the spring writes the new position into newPosition and
        // carries per-axis velocity in _dampingVelocity between frames.
        const float smoothTime = 200.0f;

        MathUtils.CriticallyDampedSpring1D(smoothTime, current.x, target.x, ref _dampingVelocity.x, ref newPosition.x, Time.deltaTime);
        MathUtils.CriticallyDampedSpring1D(smoothTime, current.y, target.y, ref _dampingVelocity.y, ref newPosition.y, Time.deltaTime);
        MathUtils.CriticallyDampedSpring1D(smoothTime, current.z, target.z, ref _dampingVelocity.z, ref newPosition.z, Time.deltaTime);
        // The spring output uses the custom vector3 type, so it is copied field by field into a
        // UnityEngine Vector3 before it is assigned.
        gameObject.transform.position = new Vector3(newPosition.x, newPosition.y, newPosition.z);

        // do not add twitching to the rod animation
        if(!_animationController.IsPlaying("DropIn") && 
            !_animationController.IsPlaying("Dropping") &&
            !_animationController.IsPlaying("DropOut"))
        {
            // This runs only after DropIn, Dropping and DropOut have all stopped, so the one-shot
            // DropIn and DropOut clips finish before the loop takes over. While the Dropping loop
            // runs, IsPlaying stays true and the crossfade is not issued again.
            _animationController.CrossFade("Dropping", 0.1f);
        }
    }
    
    public void Dropping()
    {
       _animationController.CrossFade("DropIn", 0.1f);
        _spiderBossController.RopeCurrentState = SpiderBossController.RopeState.HideToCeiling;
    }

    public void Dropped()
    {
        _animationController.CrossFade("DropOut", 0.1f);
        
        GameFlow.CameraManager.SetCamShake(1f, 3f, 25f);
        
        // Other states read this flag: AIStateSpiderPhaseTrans picks ground or air animations from
        // it.
        _spiderBossController.OnGround = true;
        
        if(!string.IsNullOrEmpty(LandingFX))
        {
            _particleController.PlayParticles(LandingFX, null, -1, transform.position);
        }
    }
    
    public override void SetOtherParams(List<string> args)
    {
        // With fewer than three arguments the drop state's target is left unchanged, and any extra
        // arguments are ignored. For example, "0", "12.5", "3" becomes the target (0, 12.5, 3).
        if( args.Count >= 3)
        {
            State.Init(new vector3(BundledXML.ParseFloat(args[0]), BundledXML.ParseFloat(args[1]), BundledXML.ParseFloat(args[2])));
        }
    }
}
