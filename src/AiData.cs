/*
 * Gathers one AI's property sets and converts them to and from a single '|'-separated string, with
 * one section per set. The long constructor routes each flat argument into its set and shares a
 * few values between sets. The string constructor hands each section to that set's own string
 * parser. ToString writes the sections in the order the string constructor reads them: global,
 * patrol, aggro, come-back, look-around, shooting, generic script.
 */
using System;
using System.Text;

public class AiData
{
    /// <summary>
    /// Separates whole property sets; inside a set, values are separated with ';'.
    /// </summary>
    private const char FIELD_SEPARATOR = '|';

    public GlobalProperties globalProps;
    public ActingProperties actingProps;
    public PatrolProperties patrolProps;
    public AggroProperties aggroProps;
    public ComeBackProperties comebackProps;
    public LookAroundProperties lookaroundProps;
    public ShootingProperties shootingProps;
    public GenericScriptProperties genericScriptProps;

    // Constructors
    public AiData(bool globalDetectionLimitedByPatrolLine, float globalBackDetectionRangeX, float globalViewOffsetY, float globalBackDetectionRangeUpY, float globalBackDetectionRangeDownY, float globalShootOffsetX, float globalShootOffsetY,
            float globalFrontDetectionRangeX,
            float globalFrontDetectionRangeUpY,
            float globalFrontDetectionRangeDownY,
            string globalScript, string globalShootingProjectilePrefabName, bool globalDisableCollision, bool globalDetectionSourceOnPatrolLine,
            float patrol_MoveSpeed, bool patrol_SmoothMove, float patrol_EndPathWaitTime, float aggro_AttackSpeed, float aggro_MoveBeyondTargetDistance, 
            bool aggro_StayOnPatrolPath, float aggro_AttackBeyondPatrolLine, float comeBack_MoveSpeed, float lookAround_LookTime, 
            int lookAround_StartDirection, int lookAround_ForceDirection, float lookAround_InitialProgressRatio, bool lookAround_SnapOnGround, int shooting_NbBulletsPerRound, 
            float shooting_FireSpreadAngle, float shooting_DelayBetweenBullet, float shooting_DelayShoot_Anim, int shooting_NbFireRounds, 
            float shooting_DelayBetweenFireRound, float shooting_StartCoolDownTime, float shooting_EndCoolDownTime, float shooting_ProjectileSpeed,
            bool shooting_FireSpreadClockwise, float shooting_FireSpreadStartAngle, string genericScript_AttackBehavior,
            string genericScript_AwareBehavior, string genericScript_UnawareBehavior, float genericScript_AwareBehaviorDuration,
            int genericScript_HealthRegenerationAmount, int genericScript_HealthRegenerationFrequency
            )
    {
        // aggro_AttackBeyondPatrolLine goes to the global set as well as to the aggro set below.
        globalProps = new GlobalProperties(globalDetectionLimitedByPatrolLine, globalBackDetectionRangeX, 
                globalViewOffsetY, globalBackDetectionRangeUpY, globalBackDetectionRangeDownY, globalShootOffsetX, 
                globalShootOffsetY, globalFrontDetectionRangeX, globalFrontDetectionRangeUpY, 
                globalFrontDetectionRangeDownY, globalScript, globalShootingProjectilePrefabName, globalDisableCollision,
                globalDetectionSourceOnPatrolLine, aggro_AttackBeyondPatrolLine);
        // The acting set takes only the look-around snap-on-ground flag, which the look-around set
        // also receives.
        actingProps = new ActingProperties(lookAround_SnapOnGround);
        // The last four patrol values are filled with zeros, since this constructor has no
        // arguments for them.
        patrolProps = new PatrolProperties(patrol_MoveSpeed, patrol_SmoothMove, patrol_EndPathWaitTime, 0f, 0f, 0, 0f);
        // The aggro set gets false for its use-beyond-patrol-line flag and reuses the front up and
        // down detection ranges as its own detection ranges.
        aggroProps = new AggroProperties(aggro_AttackSpeed, aggro_MoveBeyondTargetDistance, aggro_StayOnPatrolPath,
                aggro_AttackBeyondPatrolLine, false, globalFrontDetectionRangeUpY, globalFrontDetectionRangeDownY);
        comebackProps = new ComeBackProperties(comeBack_MoveSpeed);
        lookaroundProps = new LookAroundProperties(lookAround_LookTime, lookAround_StartDirection, lookAround_ForceDirection, lookAround_InitialProgressRatio, lookAround_SnapOnGround);
        shootingProps = new ShootingProperties(shooting_NbBulletsPerRound, shooting_FireSpreadAngle, shooting_DelayBetweenBullet, 
                shooting_DelayShoot_Anim, shooting_NbFireRounds, shooting_DelayBetweenFireRound, shooting_StartCoolDownTime,
                shooting_EndCoolDownTime, shooting_ProjectileSpeed, shooting_FireSpreadClockwise, shooting_FireSpreadStartAngle);
        genericScriptProps = new GenericScriptProperties(genericScript_AttackBehavior, genericScript_AwareBehavior,
                genericScript_UnawareBehavior, genericScript_AwareBehaviorDuration, genericScript_HealthRegenerationAmount,
                genericScript_HealthRegenerationFrequency);
    }
    
    // The AiData are represented by several strings, delimited by FIELD_SEPARATOR
    public AiData(string str)
    {
        // Splitting on '|' depends on no section's own text containing that character. A string
        // with fewer than seven sections throws on indexing.
        string[] split = str.Split(FIELD_SEPARATOR);
        int i = 0;

        // Global properties
        globalProps = new GlobalProperties(split[i++]);
        // actingProps is neither written by ToString nor read here, so this constructor leaves it
        // null.
        patrolProps = new PatrolProperties(split[i++]);
        aggroProps = new AggroProperties(split[i++]);
        comebackProps = new ComeBackProperties(split[i++]);
        lookaroundProps = new LookAroundProperties(split[i++]);
        shootingProps = new ShootingProperties(split[i++]);
        genericScriptProps = new GenericScriptProperties(split[i++]);
    }
    
    // Return the format of a string for AiData
    public override string ToString()
    {
        // A separator follows every section, including the last. Splitting the result therefore
        // gives eight parts, and the string constructor ignores the empty eighth.
        return new StringBuilder().Append(globalProps.ToString()).Append(FIELD_SEPARATOR).Append(patrolProps.ToString()).Append(FIELD_SEPARATOR).Append(aggroProps.ToString()).Append(FIELD_SEPARATOR).Append(comebackProps.ToString()).Append(FIELD_SEPARATOR).Append(lookaroundProps.ToString()).Append(FIELD_SEPARATOR).Append(shootingProps.ToString()).Append(FIELD_SEPARATOR).Append(genericScriptProps.ToString()).Append(FIELD_SEPARATOR).ToString();
    }
}
