/*
 * Plays a one-shot transition clip that holds its last frame. It is scheduled as a single
 * Transition entry after the tunable TransTime.
 */
using UnityEngine;

public class AIStateTrollPhaseTrans : AIState
{
	[MQConstant]
	public float TransTime;

	public AnimationClip AnimTrans;

	public override void Start()
	{
		base.Start();
		this._state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(this.TransTime, "Transition")
		}, false);
		((AI_State)this._state).Observers += this;
		this._animationController.AddAnim(this.AnimTrans, "Transition", WrapMode.ClampForever);
	}

	public void Transition()
	{
		this._animationController.CrossFade("Transition", 0.3f);
	}
}
