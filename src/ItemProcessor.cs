using System.Globalization;
using A2m.Server;

// Works out what one item gives: the boost of the stat it stands for (its element and category)
// and the part of it that comes from its element; and the cooldown text of the item tooltips.
public class ItemProcessor
{
	private static ItemProcessor _instance;

	public static ItemProcessor GetInstance()
	{
		if (_instance == null)
			_instance = new ItemProcessor();
		return _instance;
	}

	// The item's effects (scaled to its level) of its own category that are of its element or of
	// every element, as the equipment sum counts them.
	public static int ComputeItemBoost(ItemDescription item)
	{
		int boost = 0;
		if (item == null)
			return boost;
		foreach (ItemEffect effect in ProgressionScalingHandler.ComputeEffects(item))
		{
			EffectDefines.EffectInfos infos = StatusEffects.GetEffectInfos(effect.Type);
			if (infos.ItemEffectCategory == item.ItemEffectCategory && (infos.Elemental == Elemental.ALL || infos.Elemental == item.Elemental))
				boost += effect.Value;
		}
		return boost;
	}

	// The part of the item's effects that comes from its own element (none for a physical item).
	public static int ComputeItemElementBoost(ItemDescription item)
	{
		int boost = 0;
		if (item == null || item.Elemental == Elemental.Physical)
			return boost;
		foreach (ItemEffect effect in ProgressionScalingHandler.ComputeEffects(item))
		{
			if (StatusEffects.GetEffectInfos(effect.Type).Elemental == item.Elemental)
				boost += effect.Value;
		}
		return boost;
	}

	// " 12s": the item's cooldown in whole seconds, rounded up.
	public string CoolDown(ItemDescription item)
	{
		return " " + UnityEngine.Mathf.CeilToInt(item.CooldownTime).ToString(CultureInfo.InvariantCulture) + "s";
	}
}
