using System;

public class MathUtils
{
	public static void CriticallyDampedSpring1D(float springK, float inPos, float inDestPos, ref float inOutVelocity, ref float outPos, float deltaTime)
	{
		float velocity = inOutVelocity;
		// Steps are clamped to at least 0.0166 s, so very short frames still advance one 60 Hz
		// step.
		if (deltaTime < 0.0166f)
		{
			deltaTime = 0.0166f;
		}
		if (springK == 0f)
		{
			outPos = inDestPos;
			return;
		}
		float startPos = inPos;
		float springForce = inPos - inDestPos;
		// Damping 2*sqrt(k) is the critical value, so the spring settles without oscillation.
		float damping = 2f * (float)Math.Sqrt(springK);
		springForce *= 0f - springK;
		float acceleration = springForce + velocity * (0f - damping);
		velocity += acceleration * deltaTime;
		outPos = inPos + inOutVelocity * deltaTime;
		float startOffset = startPos - inDestPos;
		float endOffset = outPos - inDestPos;
		// If the step crossed the target, snap to it to stop overshoot; the velocity is then set
		// from velocity anyway.
		if (Math.Sign(startOffset) != Math.Sign(endOffset))
		{
			inOutVelocity = 0f;
			outPos = inDestPos;
		}
		inOutVelocity = velocity;
	}
}
