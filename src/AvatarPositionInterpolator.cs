/*
 * Smooths an avatar's displayed position toward positions received from elsewhere.
 * SetTargetedPosition stores each received position and flags it. UpdateInterpolation, called
 * every frame, moves the shown position by the avatar's velocity, and between receipts the target
 * too. It then pulls the shown position toward the target with a spring that stiffens with
 * distance. The flag is cleared at the end of each update, so the target is extrapolated again
 * from the next frame.
 */
using System;

public class AvatarPositionInterpolator
{
    public vector3 TargetedPos = new vector3(0f, 0f, 0f);
    public vector3 InterPos = new vector3(0f, 0f, 0f);

    private float _maxPositionDistance = 5.0f;
    private bool _newPositionReceived;

    public AvatarPositionInterpolator()
    {
    }

    public static void CriticallyDampedSpring(vector3 outPos, float springK, vector3 fromPos, vector3 toPos, float deltaTime)
    {
        CriticallyDampedSpring(outPos, new vector3(springK, springK, springK), fromPos, toPos, deltaTime);
    }

    public static void CriticallyDampedSpring(vector3 outPos, vector3 springK, vector3 fromPos, vector3 toPos, float deltaTime)
    {

        // Negative stiffness is flipped positive, and frame times below 0.0166 seconds are raised
        // to 0.0166.
        if (springK.x < 0) { springK.x *= -1.0f; }
        if (springK.y < 0) { springK.y *= -1.0f; }
        if (springK.z < 0) { springK.z *= -1.0f; }

        if (deltaTime < 0.0166f) { deltaTime = 0.0166f; }

        // The step is dt squared times stiffness times the gap. Going from 0 toward 2 with
        // stiffness 100 at 0.0166 seconds moves about 0.055.
        vector3 velocity = new vector3(toPos - fromPos) * springK;

        // A zero stiffness on an axis snaps that axis straight to the target.
        outPos.x = (springK.x == 0.0f) ? toPos.x : fromPos.x + deltaTime * deltaTime * velocity.x;
        outPos.y = (springK.y == 0.0f) ? toPos.y : fromPos.y + deltaTime * deltaTime * velocity.y;
        outPos.z = (springK.z == 0.0f) ? toPos.z : fromPos.z + deltaTime * deltaTime * velocity.z;

        // A step that overshoots the target or yields NaN is clamped to the target.
        if ((velocity.x > 0.0f && outPos.x > toPos.x) || ((velocity.x < 0.0f && outPos.x < toPos.x)) || float.IsNaN(outPos.x))
        {
            outPos.x = toPos.x;
        }

        if ((velocity.y > 0.0f && outPos.y > toPos.y) || ((velocity.y < 0.0f && outPos.y < toPos.y)) || float.IsNaN(outPos.y))
        {
            outPos.y = toPos.y;
        }

        if ((velocity.z > 0.0f && outPos.z > toPos.z) || ((velocity.z < 0.0f && outPos.z < toPos.z)) || float.IsNaN(outPos.z))
        {
            outPos.z = toPos.z;
        }
    }

    public void UpdateInterpolation(vector3 outPos, AvatarPhysic avatarPhys, float deltaTime)
    {
        float springK;

        const float springK_min = 100.0f;
        const float springK_max = 250.0f;
        const float distance_min = 0.5f;
        const float distance_max = 4.0f;

        float velInterCpyX = avatarPhys.VelocityX;
        float velInterCpyY = avatarPhys.VelocityY;
        float velInterCpyZ = avatarPhys.VelocityZ;

        // On the ground, vertical velocity is not extrapolated.
        if (avatarPhys.IsOnGround)
        {
            velInterCpyY = 0.0f;
        }

        InterPos.x += (velInterCpyX * deltaTime);
        InterPos.y += (velInterCpyY * deltaTime);
        InterPos.z += (velInterCpyZ * deltaTime);

        if (!_newPositionReceived)
        {
            TargetedPos.x += (velInterCpyX * deltaTime);
            TargetedPos.y += (velInterCpyY * deltaTime);
            TargetedPos.z += (velInterCpyZ * deltaTime);
        }
        else
        {
            // this could happen if client is freezed 
            if (Math.Abs(TargetedPos.x - InterPos.x) > _maxPositionDistance ||
                Math.Abs(TargetedPos.y - InterPos.y) > _maxPositionDistance ||
                Math.Abs(TargetedPos.z - InterPos.z) > _maxPositionDistance)
            {

                // If any axis is more than 5 units off, the shown position jumps straight to the
                // target instead of easing.
                InterPos.x = TargetedPos.x;
                InterPos.y = TargetedPos.y;
                InterPos.z = TargetedPos.z;
            }
        }
        
        // keep distance squared
        float distance = ((InterPos.x - TargetedPos.x) * (InterPos.x - TargetedPos.x)
                + (InterPos.y - TargetedPos.y) * (InterPos.y - TargetedPos.y));
        // Stiffness uses the squared X-Y distance, ignoring Z. Below 0.5 units it is 100, beyond 4
        // units it is 250, and between them it is linear, so a distance of 2.25 gives intensity
        // 0.5 and stiffness 175.
        if (distance < distance_min * distance_min)
        {
            springK = springK_min;
        }
        else
            if (distance < distance_max * distance_max)
            {
                distance = (float)Math.Sqrt((double)distance);
                float intensity = (distance - distance_min) / (distance_max - distance_min);

                springK = (1.0f - intensity) * springK_min + intensity * springK_max;
            }
            else
            {
                springK = springK_max;
            }

        if (InterPos.x != TargetedPos.x || InterPos.y != TargetedPos.y || InterPos.z != TargetedPos.z)
        {
            CriticallyDampedSpring(outPos, springK, InterPos, TargetedPos, deltaTime);
        }
        else
        {
            outPos.x = TargetedPos.x;
            outPos.y = TargetedPos.y;
            outPos.z = TargetedPos.z;
        }

        // The result becomes the next frame's starting point.
        InterPos.x = outPos.x;
        InterPos.y = outPos.y;
        InterPos.z = outPos.z;

        _newPositionReceived = false;
    }

    public void SetTargetedPosition(float posX, float posY, float posZ, AvatarPhysic avatarPhys)
    {
        TargetedPos.x = posX; 
        TargetedPos.y = posY;
        TargetedPos.z = posZ;
        _newPositionReceived = true;

        // When the avatar is not moving vertically or stands on the ground, the shown height snaps
        // to the received height at once.
        if (avatarPhys.VelocityY == 0f || avatarPhys.IsOnGround)
        {
            InterPos.y = TargetedPos.y;
        }
    }
}
