/*
 * Loops the idle animation and schedules a single Done entry after the tunable Duration. StateIn
 * cross-fades to the idle clip over 0.3 s.
 */
using UnityEngine;

public class AIStateTrollIdle : AIState
{
	[MQConstant]
	public float Duration;

	public AnimationClip AnimIdle;

    public string breathFX;

	public override void Start()
	{
		base.Start();
		this._state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(this.Duration, "Done")
		}, false);
		((AI_State)this._state).Observers += this;
		this._animationController.AddAnim(this.AnimIdle, "Idle", WrapMode.Loop);
	}

    
	public void StateIn()
	{
		this._animationController.CrossFade("Idle", 0.3f);
	}
}
