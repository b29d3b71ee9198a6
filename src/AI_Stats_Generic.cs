/*
 * Holds AI tuning values in two components. AI_Stats_Generic keeps per-instance patrol and aggro
 * settings tagged [MQ], plus an untagged gizmo start position. AI_Stats_Global keeps settings
 * tagged per prefab, which its own comment says are shared by every instance of that prefab. They
 * are grouped into detection, shooting, patrol, aggro, look-around, wave shooting and
 * generic-script sections. Neither class has logic of its own, so the field defaults are the only
 * values set here.
 */
using UnityEngine;

[AddComponentMenu("AI/Stats/AIStatsGeneric")]
public class AI_Stats_Generic : DataComponentAccessor
{
    ////////////////////////////////////////////////////////
    // MQ behavior data.
    ////////////////////////////////////////////////////////
    [MQ]
    public float Patrol_DistanceX;
    [MQ]
    public float Patrol_DistanceY;
    [MQ]
    public float Patrol_InitialProgressRatio;
    [MQ]
    public int Patrol_ForceDirectionX;
    [MQ]
    public bool Aggro_UseAttackBeyondPatrolLine;

    /// <summary>
    /// A plain property over _patrolGizmoStartPos, which starts at the origin; unlike the fields
    /// above, it carries no MQ attribute.
    /// </summary>
    public Vector3 PatrolGizmoStartPos
    {
        get { return _patrolGizmoStartPos; }
        set { _patrolGizmoStartPos = value; }
    }

    Vector3 _patrolGizmoStartPos = new Vector3(0, 0, 0);
}

[AddComponentMenu("AI/Stats/AIStatsGlobal")]
public class AI_Stats_Global : DataComponentAccessor
{
    ////////////////////////////////////////////////////////
    // Global behavior data. Same for all instances of the same prefab.
    ////////////////////////////////////////////////////////
    [MQAttributeGlobalPerPrefab]
    public float	Global_viewOffsetY = 2.0f;
    /// <summary>
    /// With the defaults the agent detects 8 units ahead but only 4 behind
    /// (Global_BackDetectionRangeX), and every Up/Down Y range starts at 0.
    /// </summary>
    [MQAttributeGlobalPerPrefab]
    public float	Global_FrontDetectionRangeX = 8.0f;
    [MQAttributeGlobalPerPrefab]
    public float	Global_FrontDetectionRangeUpY;
    [MQAttributeGlobalPerPrefab]
    public float	Global_FrontDetectionRangeDownY;
    [MQAttributeGlobalPerPrefab]
    public float	Global_BackDetectionRangeX = 4.0f;
    [MQAttributeGlobalPerPrefab]
    public float	Global_BackDetectionRangeUpY;
    [MQAttributeGlobalPerPrefab]
    public float	Global_BackDetectionRangeDownY;
    [MQAttributeGlobalPerPrefab]
    public float	Shooting_DelayShot_Anim;
    [MQAttributeGlobalPerPrefab]
    public float	Global_ShootOffsetX;
    /// <summary>
    /// By default shots start 1.5 above the origin, with no X offset until Global_ShootOffsetX is
    /// set.
    /// </summary>
    [MQAttributeGlobalPerPrefab]
    public float	Global_ShootOffsetY = 1.5f;
    [MQAttributeGlobalPerPrefab]
    public string	Global_ShootingProjectilePrefabName;
    [MQAttributeGlobalPerPrefab]
    public bool		Global_DisableCollision;

    // AI_STAT_PATROL
    [MQAttributeGlobalPerPrefab]
    public bool		Global_DetectionSourceOnPatrolLine = true;
    /// <summary>
    /// Both patrol-line detection flags default to true, while every other boolean in this class
    /// defaults to false.
    /// </summary>
    [MQAttributeGlobalPerPrefab]
    public bool		Global_DetectionLimitedByPatrolLine = true;
    [MQAttributeGlobalPerPrefab]
    public float	Patrol_MoveSpeed;
    [MQAttributeGlobalPerPrefab]
    public bool		Patrol_SmoothMove;
    [MQAttributeGlobalPerPrefab]
    public float	Patrol_EndPathWaitTime;

    // AI_STAT_AGGRO
    [MQAttributeGlobalPerPrefab]
    public float	ComeBack_MoveSpeed = 3.0f; // used by Aggro to go back to patrol when out of range and Aggro_StayOnPatrolPath is false.
    [MQAttributeGlobalPerPrefab]
    public float	Aggro_AttackSpeed;
    [MQAttributeGlobalPerPrefab]
    public float	Aggro_MoveBeyondTargetDistance;
    [MQAttributeGlobalPerPrefab]
    public bool		Aggro_StayOnPatrolPath;
    [MQAttributeGlobalPerPrefab]
    public float	Aggro_AttackBeyondPatrolLine;

    // AW_LOOK_AROUND
    [MQAttributeGlobalPerPrefab]
    public int		LookAround_StartDirection;
    [MQAttributeGlobalPerPrefab]
    public int		LookAround_ForceDirection;
    [MQAttributeGlobalPerPrefab]
    public float	LookAround_InitialProgressRatio;
    [MQAttributeGlobalPerPrefab]
    public bool		LookAround_SnapOnGround;
    [MQAttributeGlobalPerPrefab]
    public float LookAround_LookTime = 2.0f;
 
    // Quad Shooting
    [MQAttributeGlobalPerPrefab]
    public float    QuadWaveShooting_SingleWaveDuration;
    /// <summary>
    /// Like QuadWaveShooting_SingleWaveDuration above, every value in this quad-shooting group
    /// starts at 0.
    /// </summary>
    [MQAttributeGlobalPerPrefab]
    public float    QuadWaveShooting_SingleWaveDistance;
    [MQAttributeGlobalPerPrefab]
    public float    QuadWaveShooting_SingleWaveAmplitude;
    [MQAttributeGlobalPerPrefab]
    public float    QuadWaveShooting_EndSingleWaveWaitTime;
    [MQAttributeGlobalPerPrefab]
    public float    QuadWaveShooting_StartWaitTime;


    // Wave Shooting
    [MQAttributeGlobalPerPrefab]
    public int      Shooting_NbBulletsPerRound;
    /// <summary>
    /// Like Shooting_NbBulletsPerRound above, every value in this wave-shooting group starts at 0
    /// or false.
    /// </summary>
    [MQAttributeGlobalPerPrefab]
    public float    Shooting_FireSpreadAngle ;
    [MQAttributeGlobalPerPrefab]
    public float    Shooting_DelayBetweenBullet;
    [MQAttributeGlobalPerPrefab]
    public int      Shooting_NbFireRounds;
    [MQAttributeGlobalPerPrefab]
    public float Shooting_DelayBetweenFireRound;
    [MQAttributeGlobalPerPrefab]
    public float    Shooting_StartCoolDownTime;
    [MQAttributeGlobalPerPrefab]
    public float    Shooting_EndCoolDownTime;
    [MQAttributeGlobalPerPrefab]
    public float    Shooting_ProjectileSpeed;
    [MQAttributeGlobalPerPrefab]
    public bool     Shooting_FireSpreadClockwise;
    [MQAttributeGlobalPerPrefab]
    public float    Shooting_FireSpreadStartAngle;

    // Generic script
    [MQAttributeGlobalPerPrefab]
    public string Global_Script = "Generic";
    /// <summary>
    /// The default setup is the "Generic" script with "Aggro" for attack, "LookAround" when aware
    /// and "Patrol" when unaware, with the aware behaviour lasting 6.0 by default.
    /// </summary>
    [MQAttributeGlobalPerPrefab]
    public string GenericScript_AttackBehavior = "Aggro";
    [MQAttributeGlobalPerPrefab]
    public string GenericScript_AwareBehavior = "LookAround";
    [MQAttributeGlobalPerPrefab]
    public string GenericScript_UnawareBehavior = "Patrol";
    [MQAttributeGlobalPerPrefab]
    public float GenericScript_AwareBehaviorDuration = 6.0f;
    // This is only used for health regeneration Not for Enemy_Stats.
    [MQAttributeGlobalPerPrefab]
    public int GenericScript_HealthRegenerationFrequency = 10; // If a generic enemy is hit, 1/N chance to regenerate health .
    /// <summary>
    /// With the defaults a hit gives a 1 in 10 chance to regenerate, but the amount of 0 restores
    /// nothing until GenericScript_HealthRegenerationAmount is raised.
    /// </summary>
    [MQAttributeGlobalPerPrefab]
    public int GenericScript_HealthRegenerationAmount = 0; // Amount of health to recover after a health point is lost.

}
