/*
 * Holds a target id, a ratio and a delay; it has no logic of its own.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/DamageTransfertController")]
public class DamageTransfertController : DataComponentAccessor
{
	[MQ]
	public int TargetId;
	[MQ]
	public float Ratio;
	[MQ]
	public float DelayBetweenDamage;
}
