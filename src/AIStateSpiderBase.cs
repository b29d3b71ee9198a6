/*
 * Declares four MQConstant float fields, named for phase-transition health ratios and teaser end
 * limits; it adds no behaviour.
 */
using UnityEngine;
 
public class AIStateSpiderBase : AIState
{
    [MQConstant]
    public float HealthRatioPhase01Trans;
    
    [MQConstant]
    public float HealthRatioPhase02Trans;

    [MQConstant]
    public float TeaserEndLifeRatio;

    [MQConstant]
    public float TeaserEndTimeLimit;
}
