/*
 * Holds one charge attack's state in a value struct: charge flags, timing values, and 2D velocity
 * and positions. Each assignment copies every field, so changing a copy leaves the source
 * unchanged.
 */
using UnityEngine;

namespace AvatarInterpolatorDefines {
	public struct ChargeAttackInterpolation
	{
		public bool Charging;
		public float StartTime;
		public float FixedZoneTime;
		public Vector2 Velocity;
		public Vector2 StartPos;
		public Vector2 MaxPos;
		public bool ZoneCharge;
		public Vector2 ZoneTargetPos;
	}
}
