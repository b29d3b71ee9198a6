using System;

public class MathUtils
{
	public static void CriticallyDampedSpring1D(float springK, float inPos, float inDestPos, ref float inOutVelocity, ref float outPos, float deltaTime)
	{
		float num = inOutVelocity;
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
		float num2 = inPos;
		float num3 = inPos - inDestPos;
		// Damping 2*sqrt(k) is the critical value, so the spring settles without oscillation.
		float num4 = 2f * (float)Math.Sqrt(springK);
		num3 *= 0f - springK;
		float num5 = num3 + num * (0f - num4);
		num += num5 * deltaTime;
		outPos = inPos + inOutVelocity * deltaTime;
		float num6 = num2 - inDestPos;
		float num7 = outPos - inDestPos;
		// If the step crossed the target, snap to it to stop overshoot; the velocity is then set
		// from num anyway.
		if (Math.Sign(num6) != Math.Sign(num7))
		{
			inOutVelocity = 0f;
			outPos = inDestPos;
		}
		inOutVelocity = num;
	}
}
