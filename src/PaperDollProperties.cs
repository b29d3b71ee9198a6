/*
 * Static data for the paper doll: the slot and stat counts, and the list of item stats in display
 * order, with no behaviour.
 */
using UnityEngine;
using A2m.Server;

public static class PaperDollProperties
{
	public const int PAPER_DOLL_SLOTS = 10;
	/// <summary>
	/// Equals the twelve entries of PaperDollStats below.
	/// </summary>
	public const int PAPER_DOLL_EFFECT_COUNT = 12;
	//Table of stats, in order
	public static ItemEffectType[] PaperDollStats = new ItemEffectType[]
	{
		ItemEffectType.Strength,
		ItemEffectType.MinDamage,
		ItemEffectType.MaxDamage,
		ItemEffectType.PhysicalBlockRating,
		ItemEffectType.CriticalRating,
		ItemEffectType.Defense,
		ItemEffectType.Dexterity,
		ItemEffectType.Health,
		ItemEffectType.HealthRegen,
		ItemEffectType.Speed,
		ItemEffectType.Mana,
		ItemEffectType.Stamina
	};
}
