/*
 * Holds two tunable health-ratio constants and adds no behavior to AIState.
 */
using UnityEngine;

public class AIStateTrollBase : AIState
{
	[MQConstant]
	public float HealthRatioPhase01Trans;

	[MQConstant]
	public float HealthRatioPhase02Trans;
}
