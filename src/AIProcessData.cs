/*
 * Holds one AI agent's state as plain public fields: Sync_ and SyncInit_ values such as position,
 * behavior, target and awareness; Intern_ values such as health, bounds, spawn point, target
 * results, fire and animation requests and behavior switches; and Global_ and Aggro_ tuning that
 * SetStats copies in from a GlobalProperties. Apart from that copy and Clone there is no logic
 * here, so the code that reads and writes these fields decides what they mean and when they
 * change.
 */
using A2mCore;

/// <summary>
/// 
/// Data shared between processes, and potentially between machines (belong to A2mNpc/A2m)
/// 
/// </summary>
public class AIProcessData : System.ICloneable
{
    public float Sync_SpeedFactor = 1f;

    public float Intern_ProcessDelay = 0.25f;
    public float Intern_AnimSpeed = 1f;

    public int Intern_Dir = 1;

    // Speed factor modification invoked by behaviors that need to override the base one (boss killed...)
    public float Intern_PendingSpeedFactor = -1;

    // Global behaviors
    public void SetStats(GlobalProperties globalProps)
    {
        // Copies the detection box, view and shoot offsets, projectile prefab name, collision flag
        // and Aggro_AttackBeyondPatrolLine field by field. Until this runs, those fields keep
        // their defaults of 0, false or null. A null globalProps throws before any field is set,
        // and no Sync_ or Intern_ field is touched.
        Global_ViewOffsetY = globalProps.Global_ViewOffsetY;
        Global_FrontDetectionRangeX = globalProps.Global_FrontDetectionRangeX;
        Global_FrontDetectionRangeUpY = globalProps.Global_FrontDetectionRangeUpY;
        Global_FrontDetectionRangeDownY = globalProps.Global_FrontDetectionRangeDownY;
        Global_BackDetectionRangeX = globalProps.Global_BackDetectionRangeX;
        Global_BackDetectionRangeUpY = globalProps.Global_BackDetectionRangeUpY;
        Global_BackDetectionRangeDownY = globalProps.Global_BackDetectionRangeDownY;
        Global_DetectionSourceOnPatrolLine = globalProps.Global_DetectionSourceOnPatrolLine;
        Global_DetectionLimitedByPatrolLine = globalProps.Global_DetectionLimitedByPatrolLine;
        Global_ShootOffsetX = globalProps.Global_ShootOffsetX;
        Global_ShootOffsetY = globalProps.Global_ShootOffsetY;
        Global_ShootingProjectilePrefabName = globalProps.Global_ShootingProjectilePrefabName;
        Global_DisableCollision = globalProps.Global_DisableCollision;
        Aggro_AttackBeyondPatrolLine = globalProps.Aggro_AttackBeyondPatrolLine;
    }

    public float Global_ViewOffsetY;
    public float Global_FrontDetectionRangeX;
    public float Global_FrontDetectionRangeUpY;
    public float Global_FrontDetectionRangeDownY;
    public float Global_BackDetectionRangeX;
    public float Global_BackDetectionRangeUpY;
    public float Global_BackDetectionRangeDownY;
    public bool Global_DetectionSourceOnPatrolLine;
    public bool Global_DetectionLimitedByPatrolLine;
    public float Global_ShootOffsetX;
    public float Global_ShootOffsetY;
    public string Global_ShootingProjectilePrefabName;
    public bool Global_DisableCollision;

    // Aggro parameters
    public float Aggro_AttackBeyondPatrolLine;

    // Utilities mirrored externally
    public AIUtilities Utilities = new AIUtilities();

    // Sync behaviors

    // Position
    public float Sync_PosX;
    public float Sync_PosY;
    public float Sync_PosZ;

    // Behavior
    public AI_Behavior Sync_Behavior;

    // Target
    public float Sync_TargetPosX;
    public float Sync_TargetPosY;

    // Awareness
    public bool Sync_AwareMode;

    // Behavior init, so the server can replicate a spell. Yeah, this is hideous, but it works. At least we have some pointer management to it.
    public float SyncInit_PosX;
    public float SyncInit_PosY;
    public float SyncInit_ProgressRatio;
    /// <summary>
    /// Starts at 0 because it has no initializer, unlike Intern_Dir, which starts at 1.
    /// </summary>
    public int SyncInit_Dir;
  
    // Health
    public int Intern_MaxHealth;
    public int Intern_MinHealth;
    public int Intern_CurrentHealth;

    // Boundaries
    public float Intern_MinPointX;
    public float Intern_MinPointY;
    public float Intern_MaxPointX;
    public float Intern_MaxPointY;

    // Last spawn position
    public float Intern_SpawnPosX;
    public float Intern_SpawnPosY;
    public float Intern_SpawnPosZ;

    // Health debug
    public bool Intern_DecreaseHealth = false;
    public int Intern_DecreaseHealthAmount = 0;

    // Targets
    public bool Intern_GetClosestTarget;
    public float Intern_ClosestTargetDistanceSqr;
    public float Intern_ClosestTargetPosX;
    public float Intern_ClosestTargetPosY;

    public bool Intern_FrontTargetFound;
    public bool Intern_BackTargetFound;

    public float Intern_FrontTargetPosX;
    public float Intern_FrontTargetPosY;
    public float Intern_BackTargetPosX;
    public float Intern_BackTargetPosY;

    // Active scanning
    public bool Intern_ScanTarget;

    // Shooting debug
    public bool Intern_FireProjectile;
    public float Intern_FireAngle;
    public float Intern_FireSpeed;
    public string Intern_FirePrefab;
    public bool Intern_FireLobTrajectory;
    public float Intern_FireLobGravity;

    // Animation 
    public string Intern_AnimName = "Idle";
    public bool Intern_ForceAnimRepetition = false;

    // Behavior switches
    public AI_Behavior Intern_BehaviorRequest;
    /// <summary>
    /// Clone copies only the reference to this array, so a clone and its source share one argument
    /// array, and a change to an element shows through both.
    /// </summary>
    public string[] Intern_BehaviorRequestArgs;
    /// <summary>
    /// Services that go with a behavior request, separate from the services field below. Clone
    /// shares this reference and does not copy it.
    /// </summary>
    public AIServices Intern_BehaviorRequestServices;
    public float Intern_BehaviorRequestTime;
    public AI_Behavior Intern_RecoverToBehavior;

    // External services
    public AIServices services;

    /// <summary>
    /// MemberwiseClone copies each field as it stands. Numbers, bools and enum values become
    /// independent, and strings are immutable, so sharing them does no harm. Class-typed fields
    /// such as Utilities and services still point to the same objects in both copies.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }
}
