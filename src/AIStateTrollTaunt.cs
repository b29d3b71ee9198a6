/*
 * Plays a looping taunt animation on entry and ends with a single Done event after Duration.
 */
using UnityEngine;

public class AIStateTrollTaunt : AIState {

	[MQConstant()]
	public float Duration;
	public AnimationClip AnimTaunt;

	public override void Start ()
	{
		base.Start ();

		AIDataEvent[] data =
		{
			new AIDataEvent(Duration, "Done")
		};
		_state = new AI_State(data);
		((AI_State)_state).Observers += this;

		_animationController.AddAnim(AnimTaunt, "Taunt", WrapMode.Loop);
	}

	public void StateIn()
	{
		_animationController.CrossFade("Taunt", 0.3f);
	}

}
