/*
 * Updates an avatar's velocity each frame from gravity, a fall-speed cap, horizontal friction and
 * an eased air-flow force. Underwater, it uses separate gravity, cap and friction values. Callers
 * set the state flags such as IsOnGround, IsUnderwater and IsAirFlow, then call UpdateGravity and
 * UpdateFriction with the frame time. The class only changes velocities and exposes the current
 * air-flow force through GetAirFlowVector.
 */
using System;

public class AvatarPhysic
{
    private const float GRAVITY = 30.0f;
    private const float MAX_FALL_SPEED = 12.0f;
    public const string ICE_COLLISION_TAG = "Ice";
    public const float GROUND_FRICTION = 30.0f;
    private const float AIR_FRICTION = 5.0f;
    private const float MAX_ENTERING_WATER_GRAVITY = -2.0f;

    public float VelocityX;
    public float VelocityY;
    public float VelocityZ;

    public float AirFrictionBonus;
    bool _isUnderwater;

    public float UnderwaterMaxFallSpeed;
    public float UnderwaterGravity;
    public float UnderwaterAirFriction;
    public float UnderwaterGroundFriction;

    public bool ApplyAirFriction;

    public float ForceMaxFallSpeed;

    public bool IsOnGround = true;
    public float GroundFriction = GROUND_FRICTION;
    public bool ApplyGroundFriction = true;

    public bool IsGravityEnabled = true;
    public float SpeedFactor = 1f;
    public float GravityFactor = 1f;
    public float GroundFrictionFactor = 1f;
    public float ICE_FRICTION = 4f;

    public bool IsAirFlow;
    public float AirFlowForceX;
    public float AirFlowForceY;
    public float AirFlowAcceleration;
    public float AirFlowForceXCurrent;
    public float AirFlowForceYCurrent;
    public bool IsAirFlowEnabled = true;

    public vector3 GetAirFlowVector()
    {
        return IsAirFlowEnabled ? new vector3(AirFlowForceXCurrent, AirFlowForceYCurrent, 0f) : new vector3(0f, 0f, 0f);
    }

    public bool IsInVerticalAirFlow
    {
        get
        {
            // The flow counts as vertical when its target Y force is larger in magnitude than its
            // X force.
            return IsAirFlow && Math.Abs(AirFlowForceX) < Math.Abs(AirFlowForceY);
        }
    }

    public bool IsUnderwater
    {
        get { return _isUnderwater; }
        set
        {
            // Only the transition into water clamps the speed: a VelocityY of -10 becomes -2,
            // while upward motion or slower falls are kept.
            if (value && !_isUnderwater)
            {
                // When we enter the water, we have a much smaller downward speed
                VelocityY = Math.Max(VelocityY, MAX_ENTERING_WATER_GRAVITY);
            }

            _isUnderwater = value;
        }
    }

    public bool IsOnIce
    {
        get
        {
            // Ice is detected by exact equality with ICE_FRICTION, so any surface given a friction
            // of 4 counts as ice.
            return GroundFriction == ICE_FRICTION;
        }
    }

    public void UpdateGravity(float deltaTime)
    {
        if (!IsGravityEnabled)
            return;

        // The current air-flow force eases toward its target at AirFlowAcceleration per second.
        // Otherwise it decays toward zero at 10 per second, so 3 with a 0.1-second frame drops to
        // 2.
        if (IsAirFlow && IsAirFlowEnabled)
        {
            AirFlowForceXCurrent = CommonHelpers.GetValueCloserTo(AirFlowForceXCurrent, AirFlowForceX, AirFlowAcceleration * deltaTime);
            AirFlowForceYCurrent = CommonHelpers.GetValueCloserTo(AirFlowForceYCurrent, AirFlowForceY, AirFlowAcceleration * deltaTime);
        }
        else
        {
            AirFlowForceXCurrent = CommonHelpers.GetValueCloserTo(AirFlowForceXCurrent, 0f, 10f * deltaTime);
            AirFlowForceYCurrent = CommonHelpers.GetValueCloserTo(AirFlowForceYCurrent, 0f, 10f * deltaTime);
        }

        VelocityX = VelocityX * SpeedFactor;
        // With default factors, gravity lowers VelocityY by 3 per 0.1-second frame until it
        // reaches the -12 cap.
        VelocityY -= GetGravity() * deltaTime;
        VelocityY = Math.Max(VelocityY, -GetMaxFallSpeed());
    }

    // Apply friction to velocity but make sure we don't have an opposite velocity because of it
    private float ApplyFriction(float velocity, float friction, float deltaTime)
    {
        // Math.Sign gives 0 for a zero velocity, so a stopped avatar gets no friction.
        float frictionChange = Math.Sign(velocity) * friction * deltaTime;
        // As friction is always opposing the velocity, we will only compare its absolute value
        if (Math.Abs(frictionChange) > Math.Abs(velocity))
        {
            // A velocity of 2 facing friction 30 over 0.1 seconds would pass zero, so it becomes
            // 0; a velocity of 5 would become 2.
            return 0f;
        }
        else
        {
            return velocity - frictionChange;
        }
    }


    public void UpdateFriction (float deltaTime)
    {
        // Ground friction is scaled by GroundFrictionFactor, while airborne friction adds
        // AirFrictionBonus. Airborne friction applies only when ApplyAirFriction is set, which is
        // false by default. On the ground, no friction applies if ApplyGroundFriction is cleared.
        if (IsOnGround && ApplyGroundFriction)
        {
            if (IsUnderwater)
            {
                VelocityX = ApplyFriction(VelocityX, (UnderwaterGroundFriction * GroundFrictionFactor), deltaTime);
            }
            else
            {
                VelocityX = ApplyFriction(VelocityX, GroundFriction * GroundFrictionFactor, deltaTime);
            }
        }
        else if(!IsOnGround && ApplyAirFriction)
        {
            float newAirFriction = AirFrictionBonus;

            if (IsUnderwater)
            {
                VelocityX = ApplyFriction(VelocityX, UnderwaterAirFriction + newAirFriction, deltaTime);
            }
            else
            {
                VelocityX = ApplyFriction(VelocityX, AIR_FRICTION + newAirFriction, deltaTime);
            }
        }
    }

    public void StopVelocity()
    {
        VelocityX = 0f;
        VelocityY = 0f;
        VelocityZ = 0f;
        AirFlowForceXCurrent = 0f;
        AirFlowForceYCurrent = 0f;
    }

    public void StopVelocityX()
    {
        VelocityX = 0f;
        AirFlowForceXCurrent = 0f;
    }

    public void SetGroundStatus(bool status)
    {
        IsOnGround = status;
        if (IsOnGround)
        {
            // If we landed on the ground, make sure that the falling speed is cleared
            VelocityY = 0;
        }
    }

    public float GetGravity()
    {
        return GravityFactor * (IsUnderwater ? UnderwaterGravity : GRAVITY);
    }

    public float GetMaxFallSpeed()
    {
        // A ForceMaxFallSpeed of 0 means no override, so the cap falls back to 12; underwater the
        // override is ignored.
        return IsUnderwater ? UnderwaterMaxFallSpeed : (ForceMaxFallSpeed != 0.0f ? ForceMaxFallSpeed : MAX_FALL_SPEED);
    }
}
