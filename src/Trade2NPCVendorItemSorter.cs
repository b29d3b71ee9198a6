using System;
using System.Collections.Generic;
using A2m.Server;

/// <summary>
/// Default shop order: items with a use delay come first, then pets, then tribe adventure items by
/// tribe and difficulty, all others by level; ties fall back to item name.
/// </summary>
public class Trade2NPCVendorItemSorter : IComparer<ItemDescription> {
	public virtual int Compare(ItemDescription a, ItemDescription b) {
		int num = 0;

		// Handle delay use duration comparison
		if (a.HasDelayUseDuration() && b.HasDelayUseDuration()) {
			DateTime now = GameGlobals.Now;
			if (a.IsDelayUseTimerExpired(now) && b.IsDelayUseTimerExpired(now)) {
				num = a.DelayUseDuration.CompareTo (b.DelayUseDuration);
			} else if (a.IsDelayUseTimerExpired(now) ^ b.IsDelayUseTimerExpired(now)) {
				num = a.IsDelayUseTimerExpired(now) ? -1 : 1;
			} else if (a.IsDelayUseTimerStarted() && b.IsDelayUseTimerStarted()) {
				num = a.DelayUseExpiry.CompareTo(b.DelayUseExpiry);
			} else if (a.IsDelayUseTimerStarted() ^ b.IsDelayUseTimerStarted()) {
				num = a.IsDelayUseTimerStarted() ? -1 : 1;
			} else {
				num = a.DelayUseDuration.CompareTo(b.DelayUseDuration);
			}
		} else if (a.HasDelayUseDuration() ^ b.HasDelayUseDuration()) {
			num = a.HasDelayUseDuration() ? -1 : 1;
		}

		// A decision on delay stands; pets, tribe and level are only checked on a tie.
		if (num != 0) {
			return num;
		}

		// Handle pet and subcategory comparison
		if (a.IsPet() ^ b.IsPet()) {
			num = a.IsPet() ? -1 : 1;
		} else if (a.SubCategoryId == ItemSubCategory.HIGG_TRIBE_ADVENTURE && b.SubCategoryId == ItemSubCategory.HIGG_TRIBE_ADVENTURE) {
			num = a.Tribe.CompareTo (b.Tribe);
			if (num == 0) {
				string itemNameFrom = NamingConventionManager.GetItemNameFrom (NamingConventionManager.NameFrom.Key, a.PrefabName);
				string itemNameFrom2 = NamingConventionManager.GetItemNameFrom (NamingConventionManager.NameFrom.Key, b.PrefabName);
				// Difficulty comes from the world graph level named by the prefab key, so each
				// call looks up both items.
				int difficulty = GameFlow.WorldGraph.GetInfoLevel (itemNameFrom).Difficulty;
				int difficulty2 = GameFlow.WorldGraph.GetInfoLevel (itemNameFrom2).Difficulty;
				num = difficulty.CompareTo (difficulty2);
			}
		} else {
			// Non-pet items outside the tribe adventure pair, and two pets, are ordered by level
			// required.
			num = a.LevelRequired.CompareTo (b.LevelRequired);
		}

		if (num == 0) {
			num = a.ItemName.CompareTo (b.ItemName);
		}

		return num;
	}
}

public class Trade2NPCVendorItemSorterByAlpha : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		int num = a.ItemName.CompareTo (b.ItemName);
		return num;
	}
}

public class Trade2NPCVendorItemSorterByLevel : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		int num = a.LevelRequired.CompareTo (b.LevelRequired);
		if (num == 0) {
			num = a.ItemName.CompareTo (b.ItemName);
		}
		return num;
	}
}

/// <summary>
/// Sorts by the price the player pays: the discount price when it is not -1, else the regular
/// price; ties by name.
/// </summary>
public class Trade2NPCVendorItemSorterByPriceLow : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		int aRegularPrice = a.RegularPrice;
		int bRegularPrice = b.RegularPrice;
		if(!a.DiscountPrice.Equals(-1)) {
			aRegularPrice = a.DiscountPrice;
		}
		if(!b.DiscountPrice.Equals(-1)) {
			bRegularPrice = b.DiscountPrice;
		}
		int num = aRegularPrice.CompareTo (bRegularPrice);
		if (num == 0) {
			num = a.ItemName.CompareTo (b.ItemName);
		}
		return num;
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
		// Arguments are swapped for descending price, but the name tiebreak stays ascending.
		int num = bRegularPrice.CompareTo (aRegularPrice);
		if (num == 0) {
			num = a.ItemName.CompareTo (b.ItemName);
		}
		return num;
	}
}

/// <summary>
/// No tiebreak, so items of the same tribe compare equal and their order is up to the sort used.
/// </summary>
public class Trade2NPCVendorItemSorterByTribe : IComparer<ItemDescription> {
	public int Compare (ItemDescription a, ItemDescription b) {
		int num = a.Tribe.CompareTo (b.Tribe);
		return num;
	}
}
