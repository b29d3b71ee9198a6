using UnityEngine;

// The spider boss's patrol, hanging on its rope; FromY is the height the patrol starts from, against
// which SpiderBossController scrolls the rope texture.
public class AIStateSpiderPatrol : AIStatePatrol
{
	[MQ] public float FromY;

	public override void OnAIStateIn()
	{
		GetComponent<SpiderBossController>().RopeCurrentState = SpiderBossController.RopeState.FollowPatrol;
	}
}
