/*
 * Puts the avatar into the underwater state while an avatar-layer collider stays inside this
 * trigger, and exposes fixed movement tuning values for avatar code to read. Init caches the
 * player's AvatarController once GameFlow.Player exists. Every enter or stay on layer 8 calls
 * Init, registers this detector with the avatar only when it is not already underwater, then marks
 * it underwater.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Underwater/UnderwaterDetector")]
public class UnderwaterDetector: DataComponentAccessor 
{
    private AvatarController _avatarController;
    private bool _init;

    // Player movements values
    private float GroundFriction = 5.0f;
    private float MaxFallSpeed = 7.0f;
    private float AirFriction = 3.5f;
    private float Gravity = 1.5f;

    // Player animation values
    private float _animSpeedFactor = 0.5f;

    // Player move speed values
    private float _groundMoveSpeedFactor = 0.5f;

    // Player swim values
    private float _swimMaximalVerticalVelocity = 6.0f;

    public float GetMaxFallSpeed {get{return MaxFallSpeed;}}
    public float GetGravity {get{return Gravity;}}
    public float GetAirFriction {get{return AirFriction;}}
    public float GetGroundFriction {get{return GroundFriction;}}
    public float GetAnimSpeedFactor {get{return _animSpeedFactor;}}
    public float GetGroundMoveSpeedFactor {get{return _groundMoveSpeedFactor;}}
    public float GetSwimMaximalVerticalVelocity {get{return _swimMaximalVerticalVelocity;}}
    public float GetSwimMaximalHorizontalVelocity {get{return _swimMaximalVerticalVelocity;}}
    
    public void Init()
    {
        // _init stays false until a player exists, so later calls retry the lookup.
        if(!_init && GameFlow.Player != null)
        {
            _avatarController = GameFlow.Player.GetComponent<AvatarController>();
            _init = true;
        }
    }

    private void OnTriggerEnter(Collider hit)
    {
        // avatar layer
        if(hit.gameObject.layer == 8)
        {
            Init();

            if(!_avatarController.AvatarPhys.IsUnderwater)
            {
                _avatarController.SetUnderwaterLayer(this);
            }

            _avatarController.SetUnderWater();            
        }
    }

    private void OnTriggerStay(Collider hit)
    {
        // Runs the enter logic on every physics step while inside, so the avatar is marked
        // underwater again each time.
        OnTriggerEnter(hit);        
    }
}
