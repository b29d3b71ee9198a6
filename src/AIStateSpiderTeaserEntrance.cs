/*
 * Drops the teaser spider boss into the arena. In hides every skinned mesh and resets the
 * position. Entrance shows the meshes and enables movement, and Execute then moves the boss 10
 * units down over EntranceDuration seconds after the start delay. The timed events Delay,
 * Entrance, Talk and Transition match this class's methods where such methods exist, and this
 * object is registered as the state's observer.
 */
using UnityEngine;
using A2m.Server;
using System.Collections.Generic;

public class AIStateSpiderTeaserEntrance : AIState
{
    [MQConstant]
    public float DelayBeforeEntranceDuration = 1.0f;
    [MQConstant]
    public float EntranceDuration = 5;
    [MQConstant]
    public float IntroDuration = 16;   
    [MQConstant]
    public float MinimumLifeRatioAccepted = 0.25f; 
    [MQConstant]
    public float LifeRatioAtHeal = 1.0f;
    public AnimationClip AnimEntrance;
    public AnimationClip AnimTalk;
    SkinnedMeshRenderer[] _renderer;
    Vector3 _entranceEndPosition;
    Vector3 _entranceStartPosition;
    /// <summary>
    /// This stays 0 until Entrance runs, so Execute keeps the boss at its start position during the
    /// delay, even though factor is negative then.
    /// </summary>
    float _moveFactorHack = 0;

    public override void Start()
    {
        base.Start();
        AIDataEvent[] events = new AIDataEvent[]
            {
                new AIDataEvent(DelayBeforeEntranceDuration, "Delay"),
                new AIDataEvent(EntranceDuration, "Entrance"),
                new AIDataEvent(IntroDuration - EntranceDuration - DelayBeforeEntranceDuration, "Talk"),
                new AIDataEvent(1, "Transition")
            };

        _state = new AI_State(events);
        ((AI_State)_state).Observers += this;
        _renderer = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        _animationController.AddAnim(AnimEntrance, "Entrance", WrapMode.Once);
        _animationController.AddAnim(AnimTalk, "Talk", WrapMode.Once);
        _entranceStartPosition = gameObject.transform.position;
    }

    public override void In(float startTime, List<string> args)
    {
        _entranceEndPosition = _entranceStartPosition + new Vector3(0.0f, -10.0f, 0.0f);

        gameObject.transform.position = _entranceStartPosition;

        foreach (SkinnedMeshRenderer rend in _renderer)
        {
            rend.enabled = false;
        }
        base.In(startTime, args);
    }

    public override void Execute()
    {
        Vector3 v = _entranceEndPosition - _entranceStartPosition;
        // With the defaults, 3.5 s into the state gives (3.5 - 1) / 5 = 0.5, which places the boss
        // 5 units below the start. factor is capped at 1 but not floored at 0.
        float factor = (Clock.time - _stateStartTime - DelayBeforeEntranceDuration) / EntranceDuration;
        factor = (factor > 1) ? 1 : factor;
        Vector3 nextPos = _entranceStartPosition + v * factor * _moveFactorHack;
        gameObject.transform.position = nextPos;
    }

    public override void Out(float startTime, List<string> args)
    {
        base.Out(startTime, args);
    }

    public void Entrance()
    {
        foreach (SkinnedMeshRenderer rend in _renderer)
        {
            rend.enabled = true;
        }
        _moveFactorHack = 1;
        _animationController.CrossFade("Entrance", 0.1f);

        GetComponent<SpiderBossController>().RopeCurrentState = SpiderBossController.RopeState.FollowPatrol;
    }

    public void Talk()
    {
        _animationController.CrossFade("Talk", 0.1f);
    }
}
