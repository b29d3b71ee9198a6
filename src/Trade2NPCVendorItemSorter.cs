/*
 * Provides comparers that order vendor item descriptions. The default comparer ranks items in
 * tiers: items with a delayed-use duration first, then pets, then tribe adventure items by tribe
 * and level difficulty, and otherwise by required level, with the item name as the final tiebreak.
 * The other comparers order by name alone, by level then name, by effective price ascending or
 * descending then name, or by tribe alone. The price comparers use the discount price whenever it
 * is not -1, and the regular price otherwise.
 */
using System;
using System.Collections.Generic;
using A2m.Server;

public class Trade2NPCVendorItemSorter : IComparer<ItemDescription> {
	public virtual int Compare(ItemDescription a, ItemDescription b) {
		int result = 0;

		// Handle delay use duration comparison
		if (a.HasDelayUseDuration() && b.HasDelayUseDuration()) {
			// The clock is read once, so every expiry check in this comparison is made against the
			// same instant.
			DateTime now = GameGlobals.Now;
			// When both timers have expired, the shorter configured duration sorts first.
			if (a.IsDelayUseTimerExpired(now) && b.IsDelayUseTimerExpired(now)) {
				result = a.DelayUseDuration.CompareTo (b.DelayUseDuration);
			} else if (a.IsDelayUseTimerExpired(now) ^ b.IsDelayUseTimerExpired(now)) {
				result = a.IsDelayUseTimerExpired(now) ? -1 : 1;
			} else if (a.IsDelayUseTimerStarted() && b.IsDelayUseTimerStarted()) {
				result = a.DelayUseExpiry.CompareTo(b.DelayUseExpiry);
			} else if (a.IsDelayUseTimerStarted() ^ b.IsDelayUseTimerStarted()) {
				result = a.IsDelayUseTimerStarted() ? -1 : 1;
			} else {
				result = a.DelayUseDuration.CompareTo(b.DelayUseDuration);
			}
		} else if (a.HasDelayUseDuration() ^ b.HasDelayUseDuration()) {
			// Any item with a delayed-use duration sorts ahead of every item without one.
			result = a.HasDelayUseDuration() ? -1 : 1;
		}

		// Only a tie in the delay-use tiers falls through to the pet, level and name tiers.
		if (result != 0) {
			return result;
		}

		// Handle pet and subcategory comparison
		if (a.IsPet() ^ b.IsPet()) {
			result = a.IsPet() ? -1 : 1;
		} else if (a.SubCategoryId == ItemSubCategory.HIGG_TRIBE_ADVENTURE && b.SubCategoryId == ItemSubCategory.HIGG_TRIBE_ADVENTURE) {
			// For two tribe adventure items, the tribe decides first. Ties are broken by the
			// difficulty of the world-graph level whose key is derived from each prefab name.
			result = a.Tribe.CompareTo (b.Tribe);
			if (result == 0) {
				string aLevelKey = NamingConventionManager.GetItemNameFrom (NamingConventionManager.NameFrom.Key, a.PrefabName);
				string bLevelKey = NamingConventionManager.GetItemNameFrom (NamingConventionManager.NameFrom.Key, b.PrefabName);
				int aDifficulty = GameFlow.WorldGraph.GetInfoLevel (aLevelKey).Difficulty;
				int bDifficulty = GameFlow.WorldGraph.GetInfoLevel (bLevelKey).Difficulty;
				result = aDifficulty.CompareTo (bDifficulty);
			}
		} else {
			// Mixed pairs, where only one item is a tribe adventure item, and all other pairs are
			// ordered by required level.
			result = a.LevelRequired.CompareTo (b.LevelRequired);
		}

		if (result == 0) {
			result = a.ItemName.CompareTo (b.ItemName);
		}

		return result;
	}
}

public class Trade2NPCVendorItemSorterByAlpha : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		return a.ItemName.CompareTo (b.ItemName);
	}
}

public class Trade2NPCVendorItemSorterByLevel : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		int result = a.LevelRequired.CompareTo (b.LevelRequired);
		if (result == 0) {
			result = a.ItemName.CompareTo (b.ItemName);
		}
		return result;
	}
}

public class Trade2NPCVendorItemSorterByPriceLow : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		int aRegularPrice = a.RegularPrice;
		int bRegularPrice = b.RegularPrice;
		// A discount price of -1 means there is no discount. For example, regular 100 with
		// discount 80 compares as 80, which sorts ahead of an item at 90 with no discount.
		if(!a.DiscountPrice.Equals(-1)) {
			aRegularPrice = a.DiscountPrice;
		}
		if(!b.DiscountPrice.Equals(-1)) {
			bRegularPrice = b.DiscountPrice;
		}
		int result = aRegularPrice.CompareTo (bRegularPrice);
		if (result == 0) {
			result = a.ItemName.CompareTo (b.ItemName);
		}
		return result;
	}
}

public class Trade2NPCVendorItemSorterByPriceHigh : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		int aRegularPrice = a.RegularPrice;
		int bRegularPrice = b.RegularPrice;
		if(!a.DiscountPrice.Equals(-1)) {
			aRegularPrice = a.DiscountPrice;
		}
		if(!b.DiscountPrice.Equals(-1)) {
			bRegularPrice = b.DiscountPrice;
		}
		// The operands are swapped so that higher prices come first, while the name tiebreak below
		// stays alphabetical.
		int result = bRegularPrice.CompareTo (aRegularPrice);
		if (result == 0) {
			result = a.ItemName.CompareTo (b.ItemName);
		}
		return result;
	}
}

public class Trade2NPCVendorItemSorterByTribe : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		// There is no name tiebreak, so items of the same tribe compare as equal.
		return a.Tribe.CompareTo (b.Tribe);
	}
}
