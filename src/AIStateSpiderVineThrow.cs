/*
 * Runs the spider's vine-throw attack through three timed events. Rise crossfades to the intro
 * animation. ShotVine turns on the loop flag and sets the boss rope to spawn from the floor.
 * Finish clears the flag and plays the out animation, and Execute restarts the loop animation
 * while the flag is set.
 */
using UnityEngine;
using A2m.Server;

public class AIStateSpiderVineThrow : AIState
{
    [MQConstant]
    public float AnimationInTime;
    [MQConstant]
    public float VineThrowTime;
    [MQConstant]
    public float AnimationOutTime;
    public AnimationClip AnimVineThrowIn;
    public AnimationClip AnimVineThrowLoop;
    public AnimationClip AnimVineThrowOut;

    private SpiderBossController _spiderBossController;
    /// <summary>
    /// Set only by ShotVine and cleared by Finish, so the loop plays only between those two events.
    /// </summary>
    private bool playLoop = false;


    public override void Start()
    {
        base.Start();
        AIDataEvent[] events = new AIDataEvent[]
			{
                new AIDataEvent(AnimationInTime, "Rise"),
                new AIDataEvent(VineThrowTime, "ShotVine"),
                new AIDataEvent(AnimationOutTime, "Finish")                
			};

        _state = new AI_State(events);
        ((AI_State)_state).Observers += this;

        _animationController.AddAnim(AnimVineThrowIn, "ShotVineIn", WrapMode.Loop);
        _animationController.AddAnim(AnimVineThrowLoop, "ShotVineLoop", WrapMode.Loop);
        _animationController.AddAnim(AnimVineThrowOut, "ShotVineOut", WrapMode.Loop);
        
        _spiderBossController = GetComponent<SpiderBossController>();
    }

    public void Rise()
    {
        _animationController.CrossFade("ShotVineIn", 0.3f);
    }

    public override void Execute()
    {
        if (playLoop)
        {
            // Restarts ShotVineLoop only when it is not already playing, so a running crossfade is
            // not restarted every frame.
            if (!_animationController.IsPlaying("ShotVineLoop"))
            {
                _animationController.CrossFade("ShotVineLoop", 0.3f);
            }
        }
    }

    public void Finish()
    {
        playLoop = false;
        _animationController.CrossFade("ShotVineOut", 0.3f);
    }

    public void ShotVine()
    {
        playLoop = true;
        _spiderBossController.RopeCurrentState = SpiderBossController.RopeState.SpawnFromFloor;
    }    
}
