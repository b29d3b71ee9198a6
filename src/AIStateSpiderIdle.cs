/*
 * Keeps the spider idle for a time that depends on the phase. Start registers one "Done" event
 * using Durations[0]. Each time the state is entered, OnAIStateIn replaces that time with
 * Durations[CurrentPhase] and recalculates the schedule.
 */
using UnityEngine;

public class AIStateSpiderIdle : AIState
{
    [MQConstant]
    public float[] Durations;
    
    public AnimationClip AnimIdle;
    
    private SpiderBossController _spiderBossController;
    
    public AI_State State
    {
        get
        {
            return (AI_State)_state;
        }
        set
        {
            _state = value;
        }
    }
    
	public override void Start()
    {
        base.Start();
        
        AIDataEvent[] events = new AIDataEvent[1];
        events[0] = new AIDataEvent(Durations[0], "Done");

        _state = new AI_State(events, false);
        ((AI_State)_state).Observers += this;
        
        _spiderBossController = this.gameObject.GetComponent<SpiderBossController>();
        
        _animationController.AddAnim(AnimIdle, "Idle", WrapMode.Loop);
    }
    
    public override void OnAIStateIn()
    {
        // Durations needs an entry for every phase index in use: CurrentPhase 2 reads
        // Durations[2], so a shorter array throws here.
        State.SetTime("Done", Durations[_spiderBossController.CurrentPhase]);
        State.RecalculateTimes();
    }


    public void StateIn()
    {
        _animationController.CrossFade("Idle", 0.3f);
    }
}
