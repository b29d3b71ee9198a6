/*
 * Takes sync events for an avatar and hands each one, wrapped in its event-specific class, to the
 * AvatarInterpolator, SlaveController or AvatarLightController on the same GameObject. Physics,
 * rotation, platform and climbing events mostly go to the interpolator, gameplay and presentation
 * events go to the slave controller, and a few go to both. The processing delay inherited from
 * EventController starts at 0.4, then is overwritten every frame from unforceDelay or
 * GameGlobals.InputDelay. Start must run before the first event is dispatched, since the switch
 * uses the component references it fills without null checks.
 */
using System;
using A2m.Server;
using UnityEngine;

public class AvatarSyncEventReceiver : EventController
{
    /// <summary>
    /// A negative value (the default -1) makes the delay follow GameGlobals.InputDelay; zero or any
    /// positive value is used as the delay itself, picked up on the next Update, e.g. 0.25 gives
    /// _processDelay 0.25.
    /// </summary>
    public float unforceDelay = -1;
    /// <summary>
    /// These three references are filled in Start from components on the same GameObject;
    /// GetComponent gives null for an absent one, and any event routed to it would then throw.
    /// </summary>
    private SlaveController _slaveController;
    private AvatarInterpolator _avatarInterpolator;
    private AvatarLightController _avatarLightController;

    public AvatarSyncEventReceiver()
    {
    }

    public override void Awake()
    {
        // The base runs first so the delay settings below are the ones left in place once Awake
        // returns.
        base.Awake();

        // This starting value lasts only until the first Update, which replaces it through
        // RefreshProcessDelay.
        _processDelay = 0.4f;
        _autoProcessDelay = true;
    }

	public override void Start ()
	{
		base.Start();
        _slaveController = gameObject.GetComponent<SlaveController>();
        _avatarInterpolator = gameObject.GetComponent<AvatarInterpolator>();
        _avatarLightController = gameObject.GetComponent<AvatarLightController>();
    }

    protected override void ProcessSyncEvent(SyncEvent syncEvent)
    {
        // Records the runtime class name of the event object rather than its Type value, and does
        // so before dispatch, so events of unknown type are counted too.
        GameFlow.PerformanceToolsManager.RecordSyncEvent(syncEvent.GetType().ToString(), false);
        switch (syncEvent.Type)
        {
            case SyncEvent.EventType.PhysicBasic:
                _avatarInterpolator.GetPhysicBasicSyncEvent(new PhysicBasic_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.PhysicTeleport:
                // A teleport reaches both the interpolator and the slave controller, each with its
                // own wrapper built from the same raw event.
                _avatarInterpolator.GetPhysicTeleportSyncEvent(new PhysicTeleport_SyncEvent(syncEvent));
                _slaveController.GetPhysicTeleportSyncEvent(new PhysicTeleport_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Bounce:
                _slaveController.GetBounceSyncEvent(new Bounce_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Bouncer:
                _slaveController.GetBouncerSyncEvent(new Bouncer_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.PhysicStatus:
                _avatarInterpolator.GetPhysicStatusSyncEvent(new PhysicStatus_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Rotation:
                _avatarInterpolator.GetRotationSyncEvent(new Rotation_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Platform:
                _avatarInterpolator.GetPlatformSyncEvent(new Platform_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Animation:
                _slaveController.GetAnimSyncEvent(new Animation_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Direction:
                _slaveController.GetDirectionSyncEvent(new Direction_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.FX:
                _slaveController.GetFXSyncEvent(new FX_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.GrapplingHook:
                _slaveController.GetGrapplingHookSyncEvent(new GrapplingHook_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.GrapplingHookPosition:
                _slaveController.GetGrapplingHookPositionSyncEvent(new GrapplingHookPosition_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.CreateFromPrefab:
                _slaveController.GetCreateFromPrefabSyncEvent(new CreateFromPrefab_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.InteractID:
                // Interaction IDs also go to both receivers, again with a separate wrapper for
                // each.
                _slaveController.GetInteractionIDSyncEvent(new InteractionID_SyncEvent(syncEvent));
                _avatarInterpolator.GetInteractionIDSyncEvent(new InteractionID_SyncEvent(syncEvent));
                break;                
            case SyncEvent.EventType.Underwater:
                _slaveController.GetUnderwaterSyncEvent(new Underwater_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.NotifyCollision:
                _slaveController.GetNotifyCollisionSyncEvent(new NotifyCollision_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.AirFlow:
                _slaveController.GetAirFlowSyncEvent(new AirFlow_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.ClimbOnPlatform:
                _avatarInterpolator.GetClimbOnPlatformSyncEvent(new ClimbOnPlatform_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.PetState:
                _slaveController.GetPetSyncStateEvent(new PetState_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.PetEvent:
                _slaveController.GetPetSyncEvent(new Pet_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Melee: {
                // Melee and DamageZone events are turned into LaunchItem_SyncEvent objects and
                // follow the same slave-controller path as LaunchItem, keeping target, trigger
                // time, position, lifetime and weapon prefab name and passing fixed values for the
                // other arguments.
                Melee_SyncEvent melee = new Melee_SyncEvent(syncEvent);
                _slaveController.GetLaunchItemSyncEvent(new LaunchItem_SyncEvent(melee.TargetID, melee.TriggerTime, melee.PosX, melee.PosY, melee.PosZ, 0, 0, melee.LifeTime, -1, melee.weaponPrefabName));
                break;
            }
            case SyncEvent.EventType.DamageZone: {
                DamageZone_SyncEvent melee = new DamageZone_SyncEvent(syncEvent);
                _slaveController.GetLaunchItemSyncEvent(new LaunchItem_SyncEvent(melee.TargetID, melee.TriggerTime, melee.PosX, melee.PosY, melee.PosZ, 0, 0, melee.LifeTime, -1, melee.weaponPrefabName));
                break;
            }
            case SyncEvent.EventType.LaunchItem:
                _slaveController.GetLaunchItemSyncEvent(new LaunchItem_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Damage:
                _slaveController.ProcessDamageEvent(new Damage_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Health:
                _slaveController.ProcessHealthEvent(new Health_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Customization:
                _slaveController.ProcessCustomizationEvent(new Customization_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.DownloadPrefab:
                _slaveController.ProcessDownloadPrefabEvent(new DownloadPrefab_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.Hide:
                _slaveController.GetHideSyncEvent(new Hide_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.StatusEffect:
                _slaveController.GetStatusEffectSyncEvent(new StatusEffect_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.ProjectileHit:
                _slaveController.GetProjectileHitSyncEvent(new ProjectileHit_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.UseGadget:
                _slaveController.GetUseGadgetSyncEvent(new UseGadget_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.ChargeAttackStart:
                _slaveController.GetChargeStartSyncEvent(new ChargeAttackStart_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.ChargeAttackStop:
                _slaveController.GetChargeStopSyncEvent(new ChargeAttackStop_SyncEvent(syncEvent));
                break;
            case SyncEvent.EventType.ActivateLight:
                _avatarLightController.SetDarkLight(new ActivateLight_SyncEvent(syncEvent));
                break;
            // Morph events are accepted and dropped without the error log that unlisted types get.
            case SyncEvent.EventType.Morph:
                break;
            default:
                // Any type not listed above ends up here; it is logged and not forwarded anywhere.
                GameFlow.LogError("Unknown SyncEvent type " + syncEvent.Type);
                break;
        }
    }

    /// <summary>
    /// Runs every frame, so a change to unforceDelay or GameGlobals.InputDelay takes effect within
    /// one frame.
    /// </summary>
    private void Update()
    {
        RefreshProcessDelay();
    }

    /// <summary>
    /// Refreshes the delay first, then zeroes _minProcessDelayOffset and switches _autoProcessDelay
    /// off, undoing the true set in Awake.
    /// </summary>
    private void OnPlayerSlaveInit()
    {
        RefreshProcessDelay();
        _minProcessDelayOffset = 0;
        _autoProcessDelay = false;
    }

    /// <summary>
    /// Chooses the delay source by the sign of unforceDelay: -1 gives GameGlobals.InputDelay, 0.3
    /// gives 0.3.
    /// </summary>
    private void RefreshProcessDelay()
    {
        if (unforceDelay < 0)
        {
            _processDelay = GameGlobals.InputDelay;
        }
        else
        {
            _processDelay = unforceDelay;
        }
    }
}
