using UnityEngine;

namespace ProgressionScalingDefines
{	
	/// <summary>
	/// The factor type of progression scaling available.
	/// </summary>
	public enum ScalingFactorType
	{
		/// <summary>
		/// Unknown is last, not 0, so a default-initialised value reads as LevelProgression.
		/// </summary>
		LevelProgression,
		SlotType,
		HitNumberRatio,
		OffensiveType,
		OffenceRarityType,
		DefenceRarityType,
		RarityType,
		RatingType,
		Unknown
	}
	
	/// <summary>
	/// Offensive type for offensive progression scaling type factor.
	/// </summary>
	public enum OffensiveType
	{
		/// <summary>
		/// AbilityPower is 0 and is the default.
		/// </summary>
		AbilityPower,
		Weapon,
		Equipment
	}
}
