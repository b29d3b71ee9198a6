/*
 * Plays the spider's phase-transition animation in three timed steps, choosing ground or air clips
 * from SpiderBossController.OnGround each time a step starts. Start registers the events
 * PlayAnimIn, PlayAnimLoop and PlayAnimOut, whose names match the methods below, and registers six
 * clips under prefix-plus-suffix names. OnAIStateIn sets the time of the In event according to
 * whether the boss is on the ground. PlayAnimLoop only raises a flag; Execute then keeps
 * restarting the loop clip until PlayAnimOut clears the flag and crossfades to the out clip.
 */
using UnityEngine;

public class AIStateSpiderPhaseTrans : AIState
{
    [MQConstant]
    public float InTime;

    [MQConstant]
    public float AirInTime;
    
    [MQConstant]
    public float LoopTime;
    
    [MQConstant]
    public float OutTime;
    
    public AnimationClip AnimOnGroundTransIn;
    public AnimationClip AnimOnGroundTransLoop;
    public AnimationClip AnimOnGroundTransOut;

    public AnimationClip AnimOnAirTransIn;
    public AnimationClip AnimOnAirTransLoop;
    public AnimationClip AnimOnAirTransOut;
    
    private SpiderBossController _spiderBossController;
    
    private bool playLoop = false;

    private string animationLoopSuffix = "Loop";
    private string animationInSuffix = "In";
    private string animationOutSuffix = "Out";
    
    private string animationGroundPrefix = "AnimOnGroundTrans";
    private string animationAirPrefix = "AnimOnAirTrans";
    
	// Use this for initialization
	public override void Start()
    {
        base.Start();
        
        AIDataEvent[] events = new AIDataEvent[3];
        events[0] = new AIDataEvent(InTime, "PlayAnimIn");
        events[1] = new AIDataEvent(LoopTime, "PlayAnimLoop");
        events[2] = new AIDataEvent(OutTime, "PlayAnimOut");

        _state = new AI_State(events, false);
        ((AI_State)_state).Observers += this;
        
        _spiderBossController = this.gameObject.GetComponent<SpiderBossController>();
        
        _animationController.AddAnim(AnimOnGroundTransIn, animationGroundPrefix+animationInSuffix, WrapMode.Once);
        // The loop clip is registered as Once. It repeats only because Execute crossfades it again
        // whenever it stops, for example "AnimOnAirTransLoop" while the boss is airborne.
        _animationController.AddAnim(AnimOnGroundTransLoop, animationGroundPrefix+animationLoopSuffix, WrapMode.Once);
        _animationController.AddAnim(AnimOnGroundTransOut, animationGroundPrefix+animationOutSuffix, WrapMode.Once);
        
        _animationController.AddAnim(AnimOnAirTransIn, animationAirPrefix+animationInSuffix, WrapMode.Once);
        _animationController.AddAnim(AnimOnAirTransLoop, animationAirPrefix+animationLoopSuffix, WrapMode.Once);
        _animationController.AddAnim(AnimOnAirTransOut, animationAirPrefix+animationOutSuffix, WrapMode.Once);
    }
    
    public override void OnAIStateIn()
    {
        // An airborne entry uses AirInTime and a grounded entry uses InTime, overwriting whatever
        // value the previous entry set.
        if(!_spiderBossController.OnGround)
        {
            ((AI_State)_state).SetTime("PlayAnimIn", AirInTime);
        }
        else
        {
            ((AI_State)_state).SetTime("PlayAnimIn", InTime);
        }
            
        ((AI_State)_state).RecalculateTimes();
    }
    
    
    public void PlayAnimIn()
    {
        _animationController.CrossFade(GetAnimationPrefix()+animationInSuffix, 0.5f);
    }
    
    public override void Execute()
    {
        // Each restart uses a 1-second crossfade; the IsPlaying check keeps it from being issued
        // again while the clip is still playing.
        if(playLoop && !_animationController.IsPlaying(GetAnimationPrefix()+animationLoopSuffix))
        {
            _animationController.CrossFade(GetAnimationPrefix()+animationLoopSuffix, 1f);
        }
    }
    
    public void PlayAnimLoop()
    {
        playLoop = true;
    }
    
    public void PlayAnimOut()
    {
        playLoop = false;
        _animationController.CrossFade(GetAnimationPrefix()+animationOutSuffix, 0.5f);
    }
    
    private string GetAnimationPrefix()
    {
        // OnGround is read on every call, so if it changes between steps, the in, loop and out
        // clips can come from different sets.
        if(_spiderBossController.OnGround)
        {
            return animationGroundPrefix;
        }
        else
        {
            return animationAirPrefix;
        }
    }
}
