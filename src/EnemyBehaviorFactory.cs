/*
 * Builds a new AI_Behavior from a behavior type name and a properties object. create is the single
 * entry point: it matches the name exactly, case included, and casts props with `as` to the
 * subclass the chosen protected builder expects. Each builder reads fields from that subclass and
 * passes them positionally to the behavior's constructor. Idle and GoTo take no properties.
 */
using System.Collections.Generic;

public class EnemyBehaviorFactory
{
    private static Dictionary<string, int> mm;

    public EnemyBehaviorFactory()
    {
    }

    /// <summary>
    /// props must be the subclass that matches type. On a mismatch `as` yields null, and the
    /// builder then throws NullReferenceException when it reads the first field. For "Idle" and
    /// "GoTo", props is never read, so null is accepted.
    /// </summary>
    public static AI_Behavior create( string type, AiProperties props )
    {
        switch( type )
        {
            case "Acting": return createActing( props as ActingProperties );
            case "LookAround": return createLookAround( props as LookAroundProperties );
            case "Patrol": return createPatrol( props as PatrolProperties );
            case "ComeBack": return createComeBack( props as ComeBackProperties );
            case "Aggro": return createAggro( props as AggroProperties );
            case "Shooting": return createShooting( props as ShootingProperties );
            case "Projectile": return createProjectile( props as ProjectileProperties );
            case "Bomber": return createBomber( props as BomberProperties );
            case "Grenadier": return createGrenadier( props as GrenadierProperties );
            case "Stomper": return createStomper( props as StomperProperties );
            case "Idle": return createIdle();
            case "Stinger": return createStinger( props as StingerProperties );
            case "Spike": return createSpike( props as SpikeProperties );
            case "GoTo": return createGoTo();
        }
        // Any name not matched above falls through to here, including a null type or a name with
        // different casing, so callers get null rather than an exception.
        return null;
    }

    protected static AI_Behavior createActing( ActingProperties props )
    {
        return new AI_Behavior_Acting( props.lookAround_SnapOnGround );
    }

    protected static AI_Behavior createLookAround( LookAroundProperties props )
    {
        // The constructor takes look time, initial progress ratio and the snap flag in that order;
        // only these three LookAround fields are forwarded.
        return new AI_Behavior_LookAround( props.lookAround_LookTime, props.lookAround_InitialProgressRatio, props.lookAround_SnapOnGround );
    }

    protected static AI_Behavior createPatrol( PatrolProperties props )
    {
        // All six arguments are positional and mostly float, so swapping patrolDistanceX and
        // patrolDistanceY, or the speed and wait time, would still compile.
        return new AI_Behavior_Patrol( props.patrol_MoveSpeed, props.patrol_EndPathWaitTime, props.patrolDistanceX, props.patrolDistanceY, props.patrolForceDirectionX, props.patrolInitialProgressRatio );
    }

    protected static AI_Behavior createComeBack( ComeBackProperties props )
    {
        return new AI_Behavior_ComeBack( props.comeBack_MoveSpeed );
    }

    protected static AI_Behavior createAggro( AggroProperties props )
    {
        return new AI_Behavior_Aggro( props.aggro_AttackSpeed, props.aggro_MoveBeyondTargetDistance, props.aggro_StayOnPatrolPath, props.aggro_AttackBeyondPatrolLine, props.aggro_DetectionRangeUpY, props.aggro_DetectionRangeDownY );
    }

    protected static AI_Behavior createShooting( ShootingProperties props )
    {
        // The eleven arguments mix ints, floats and a bool in a fixed order. Adjacent floats, such
        // as the start and end cool-down times, can be swapped without any compile error.
        return new AI_Behavior_Shooting( props.shooting_NbBulletsPerRound, props.shooting_FireSpreadAngle, props.shooting_DelayBetweenBullet, props.shooting_DelayShoot_Anim, props.shooting_NbFireRounds, props.shooting_DelayBetweenFireRound, 
            props.shooting_StartCoolDownTime, props.shooting_EndCoolDownTime, props.shooting_ProjectileSpeed, props.shooting_FireSpreadClockwise, props.shooting_FireSpreadStartAngle );
    }

    protected static AI_Behavior createProjectile(ProjectileProperties props)
    {
        // The prefab name passes through as a string; the numbers follow in the order the
        // AI_Behavior_Projectile constructor declares them.
        return new AI_Behavior_Projectile( props.projectilePrefabName, props.projectileSpeed, props.projectileAngle, props.projectileCntPerRound, props.delayPerShot, props.delayBetweenFireRounds, props.gravity );
    }

    protected static AI_Behavior createBomber( BomberProperties props )
    {
        return new AI_Behavior_Bomber( props.inTime, props.loopTime );
    }

    protected static AI_Behavior createGrenadier( GrenadierProperties props )
    {
        // isTracking is forwarded as stored; GrenadierProperties built from text always hold false
        // here.
        return new AI_Behavior_Grenadier( props.inTime, props.loopTime, props.outTime, props.isTracking, props.projCount, props.projSpeed, props.maxHeight );
    }

    protected static AI_Behavior createStomper( StomperProperties props )
    {
        return new AI_Behavior_Stomper( props.attackDuration, props.impactTime );
    }

    protected static AI_Behavior createIdle()
    {
        return new AI_Behavior_Idle();
    }

    protected static AI_Behavior createStinger( StingerProperties props )
    {
        return new AI_Behavior_Stinger( props.speedForward, props.speedBackward, props.inDurationForward, props.attackDuration, props.damageAttackTimeOffset, props.inDurationBackward );
    }

    protected static AI_Behavior createSpike( SpikeProperties props )
    {
        // The last three arguments are the detection radius, the two projectile counts (targeted,
        // then random) and the projectile speed, preceded by the timing values and spread angle.
        return new AI_Behavior_Spike( props.speedForward, props.speedBackward, props.inDurationForward, props.attackDuration, props.attackShootTime, props.inDurationBackward, props.spreadAngle, props.detectionRadius,
            props.targettedProjectileCount, props.randomProjectileCount, props.projectileSpeed );
    }

    protected static AI_Behavior createGoTo()
    {
        return new AI_Behavior_GoTo();
    }
}
