/*
 * Holds the tunable settings of a pet ability as a serializable value class that can be copied,
 * dumped to text and compared field by field. It also defines a component that carries one such
 * settings object and draws its zones as editor gizmos. The zones are placed relative to
 * GameFlow.Slave's transform rather than the component's own, and nothing is drawn while that is
 * null.
 */
using System;
using System.Text;

using UnityEngine;

using PetDefines;

using A2m.Server;



namespace PetDefines
{
	[Serializable]
	public class PetAbilityParams
	{
		public PetAbilityType	AbilityType				= PetAbilityType.eNONE;

		public int				HitCount;
		public int				UseCount;

		public float			InitialDelayBeforeUse;
		public float			ItemEffectStatRatio;
		public float			Duration;
		public float			Frequency;
		public float			CooldownTime;
		public float			ApplyOnHealthRatio;
		public float			DefensiveBonusRatio;
		
		public Vector2			DamageArea				= Vector2.zero;
		public Vector2			DamageAreaOffset		= Vector2.zero;
		
		public Vector2			DetectionZone			= Vector2.zero;
		public Vector2			DetectionZoneOffset		= Vector2.zero;

		public Elemental		Elemental				= Elemental.eNONE;

		public PetAbilityParams() { }

		/// <summary>
		/// Copies all fifteen fields, so later edits to either object don't affect the other. A
		/// null argument throws NullReferenceException.
		/// </summary>
		public PetAbilityParams( PetAbilityParams parameters )
		{
			AbilityType			= parameters.AbilityType;
			InitialDelayBeforeUse	= parameters.InitialDelayBeforeUse;
			ItemEffectStatRatio	= parameters.ItemEffectStatRatio;
			Elemental			= parameters.Elemental;
			UseCount			= parameters.UseCount;
			DamageArea			= parameters.DamageArea;
			DamageAreaOffset	= parameters.DamageAreaOffset;
			DetectionZone		= parameters.DetectionZone;
			DetectionZoneOffset	= parameters.DetectionZoneOffset;
			Duration			= parameters.Duration;
			Frequency			= parameters.Frequency;
			HitCount			= parameters.HitCount;
			CooldownTime		= parameters.CooldownTime;
			ApplyOnHealthRatio	= parameters.ApplyOnHealthRatio;
			DefensiveBonusRatio	= parameters.DefensiveBonusRatio;
		}

		/// <summary>
		/// Writes the fields space-separated, with a trailing space, in a fixed order that differs
		/// from declaration order. Enums are written as integers and floats are formatted with the
		/// current culture, so a CooldownTime of 1.5 may appear as "1.5 " or "1,5 ".
		/// </summary>
		public override string ToString()
		{
			StringBuilder value = new StringBuilder();

			value.Append( ( int )AbilityType			+ " ");
			value.Append( CooldownTime					+ " ");
			value.Append( ItemEffectStatRatio			+ " ");
			
			value.Append( DamageArea.x					+ " ");
			value.Append( DamageArea.y					+ " ");

			value.Append( DamageAreaOffset.x			+ " ");
			value.Append( DamageAreaOffset.y			+ " ");

			value.Append( DetectionZone.x				+ " ");
			value.Append( DetectionZone.y				+ " ");

			value.Append( DetectionZoneOffset.x			+ " ");
			value.Append( DetectionZoneOffset.y			+ " ");

			value.Append( ( int )Elemental				+ " ");

			value.Append( Duration						+ " ");
			value.Append( Frequency						+ " ");
			value.Append( HitCount						+ " ");

			value.Append( InitialDelayBeforeUse			+ " ");
			value.Append( UseCount						+ " ");

			value.Append( ApplyOnHealthRatio			+ " ");
			value.Append( DefensiveBonusRatio			+ " ");

			return value.ToString();
		}

		/// <summary>
		/// Compares all fifteen fields, and &amp;= keeps checking after a mismatch. Float fields
		/// must match exactly, while Unity's Vector2 == treats nearly equal vectors as equal. This
		/// overload doesn't override object.Equals, so hash-based collections still compare by
		/// reference.
		/// </summary>
		public bool Equals( PetAbilityParams parameters )
		{
			bool equals = true;

			equals &= AbilityType			== parameters.AbilityType;
			equals &= InitialDelayBeforeUse	== parameters.InitialDelayBeforeUse;
			equals &= ItemEffectStatRatio	== parameters.ItemEffectStatRatio;
			equals &= Elemental				== parameters.Elemental;
			equals &= UseCount				== parameters.UseCount;
			equals &= DamageArea			== parameters.DamageArea;
			equals &= DamageAreaOffset		== parameters.DamageAreaOffset;
			equals &= DetectionZone			== parameters.DetectionZone;
			equals &= DetectionZoneOffset	== parameters.DetectionZoneOffset;
			equals &= Duration				== parameters.Duration;
			equals &= Frequency				== parameters.Frequency;
			equals &= HitCount				== parameters.HitCount;
			equals &= CooldownTime			== parameters.CooldownTime;
			equals &= ApplyOnHealthRatio	== parameters.ApplyOnHealthRatio;
			equals &= DefensiveBonusRatio	== parameters.DefensiveBonusRatio;

			return equals;
		}
	}
}

public class PetAbility : MonoBehaviour
{
	/// <summary>
	/// Initialized here so every component starts with a usable, inspector-editable settings
	/// object.
	/// </summary>
	public PetAbilityParams	AbilityParams		= new PetAbilityParams();

	public void OnDrawGizmos()
	{
		// Both boxes are positioned relative to the slave's transform, so nothing can be drawn
		// without one.
		if ( null != GameFlow.Slave )
		{
			if (	PetAbilityType.eATTACK		== AbilityParams.AbilityType
				||	PetAbilityType.eREPEL		== AbilityParams.AbilityType
				||	PetAbilityType.eAPPLY_EFFECT== AbilityParams.AbilityType
				||	PetAbilityType.eALLURE		== AbilityParams.AbilityType
				||	PetAbilityType.eTAUNT		== AbilityParams.AbilityType
				||	PetAbilityType.eGUARD		== AbilityParams.AbilityType )
			{
				Gizmos.color		= Color.green;

				// Casting Vector2 to Vector3 sets z to 0. A slave at (2,1,0) with offset (0.5,-1)
				// gives a centre of (2.5,0,0).
				Vector3	offsetPosition	= GameFlow.Slave.transform.position
					+ ( Vector3 )AbilityParams.DetectionZoneOffset;

				Gizmos.DrawWireCube( offsetPosition, AbilityParams.DetectionZone );
			}

			if( PetAbilityType.eATTACK == AbilityParams.AbilityType )
			{
				Gizmos.color		= Color.red;

				Vector3	offsetPosition	= GameFlow.Slave.transform.position
					+ ( Vector3 )AbilityParams.DamageAreaOffset;

				// The Vector2 size also becomes a Vector3 with z 0, so the red damage box is drawn
				// flat in the XY plane.
				Gizmos.DrawWireCube( offsetPosition, AbilityParams.DamageArea );
			}
		}
	}
}
