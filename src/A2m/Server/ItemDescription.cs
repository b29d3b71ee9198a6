/*
 * Holds one catalog item's fixed data together with the per-stack state the inventory changes: the
 * count, the bound copies and the delay-use timer. The pricing and release checks compare against
 * a time given by the caller; DateTime.Now is used only by isDiscounted, and through it by
 * GetPrice. The copy constructor duplicates every field and rebuilds the effect list. A stack made
 * from it can therefore change its count or timer without touching the catalog entry it came from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace A2m.Server
{
	// One entry of the item catalog (ItemHandler.ReadDescriptionXml), and in the inventory a stack
	// of it: ItemNumber copies, BindingCount of them bound, DelayUseExpiry when its delay timer ends.
	public class ItemDescription
	{
		public int ItemId;
		public string PrefabName = string.Empty;
		public string ItemName = string.Empty;
		public string DescriptionText = string.Empty;
		public ItemCategory CategoryId;
		public ItemSubCategory SubCategoryId;
		public ItemFilterCategory InventoryCategoryID;
		public ItemActionType ItemActionType;
		public ItemEffectCategory ItemEffectCategory;
		public Elemental Elemental;
		public TribeType Tribe;
		public ItemBinding Binding;
		public CurrencyType Currency;
		public int RarityId;
		public int Level;
		public int LevelRequired;
		public bool MemberOnly;
		public bool UniqueInInventory;
		public bool UsableInHotkey;
		public int RegularPrice;
		/// <summary>
		/// -1 means there is no discount; IsInDiscountWindow checks for it.
		/// </summary>
		public int DiscountPrice = -1;
		public DateTime DiscountedFrom = DateTime.MinValue;
		/// <summary>
		/// The defaults make the discount window open forever, so DiscountPrice alone decides.
		/// </summary>
		public DateTime DiscountedTo = DateTime.MaxValue;
		public int SellPrice;
		public int SellCount;
		public int StockPriority;
		public DateTime ReleaseDate = DateTime.MinValue;
		public float CooldownTime;
		public int DelayUseDuration;
		/// <summary>
		/// MinValue means the delay timer is not running.
		/// </summary>
		public DateTime DelayUseExpiry = DateTime.MinValue;
		public int LootId;
		public int RecipeParentItemID;
		public Vector3 InInventoryOffset;
		public List<ItemEffect> ItemEffects = new List<ItemEffect>();
		/// <summary>
		/// Starts at 1 so that a fresh description stands for a single copy.
		/// </summary>
		public int ItemNumber = 1;
		public int BindingCount;

		public ItemDescription()
		{
		}

		public ItemDescription(ItemDescription other)
		{
			if (other == null)
			{
				// A null source leaves every default in place, giving an empty one-copy item.
				return;
			}
			ItemId = other.ItemId; PrefabName = other.PrefabName; ItemName = other.ItemName; DescriptionText = other.DescriptionText;
			CategoryId = other.CategoryId; SubCategoryId = other.SubCategoryId; InventoryCategoryID = other.InventoryCategoryID;
			ItemActionType = other.ItemActionType; ItemEffectCategory = other.ItemEffectCategory; Elemental = other.Elemental;
			Tribe = other.Tribe; Binding = other.Binding; Currency = other.Currency; RarityId = other.RarityId; Level = other.Level;
			LevelRequired = other.LevelRequired; MemberOnly = other.MemberOnly; UniqueInInventory = other.UniqueInInventory;
			UsableInHotkey = other.UsableInHotkey; RegularPrice = other.RegularPrice; DiscountPrice = other.DiscountPrice;
			DiscountedFrom = other.DiscountedFrom; DiscountedTo = other.DiscountedTo; SellPrice = other.SellPrice;
			SellCount = other.SellCount; StockPriority = other.StockPriority; ReleaseDate = other.ReleaseDate;
			CooldownTime = other.CooldownTime; DelayUseDuration = other.DelayUseDuration; DelayUseExpiry = other.DelayUseExpiry;
			LootId = other.LootId; RecipeParentItemID = other.RecipeParentItemID; InInventoryOffset = other.InInventoryOffset;
			ItemNumber = other.ItemNumber; BindingCount = other.BindingCount;
			foreach (ItemEffect effect in other.ItemEffects)
			{
				// Builds new ItemEffect objects, so the copy's effect list shares no objects with
				// the source.
				ItemEffects.Add(new ItemEffect(effect.Type, effect.Value, effect.Duration));
			}
		}

		public ItemRarity Rarity
		{
			// The cast has no check, so an id with no named rarity shows up as a bare number in
			// RarityName.
			get { return (ItemRarity)RarityId; }
		}

		public string RarityName
		{
			get { return Rarity.ToString(); }
		}

		public string CategoryName
		{
			get { return CategoryId.ToString(); }
		}

		public void IncreaseItemNumber(int count)
		{
			ItemNumber += count;
		}

		public void DecreaseItemNumber()
		{
			DecreaseItemNumber(1);
		}

		public void DecreaseItemNumber(int count)
		{
			// The count is clamped at zero, and the bound copies never exceed the copies left. For
			// example, 3 copies with 2 bound, minus 2, leaves 1 copy with 1 bound.
			ItemNumber = Math.Max(0, ItemNumber - count);
			BindingCount = Math.Min(BindingCount, ItemNumber);
		}

		// Bound on pickup: every copy is bound. Bound on equip: only BindingCount copies are.
		public bool IsItemBound()
		{
			// Only the Binded value counts; every other binding returns false.
			return Binding == ItemBinding.Binded;
		}

		public bool IsNcItem()
		{
			switch (Currency)
			{
				// Each spelling of these currencies is a separate enum member, so all of them are
				// listed.
				case CurrencyType.NC:
				case CurrencyType.NCP:
				case CurrencyType.ZENVELIN:
				case CurrencyType.ZenveLin:
				case CurrencyType.Premium:
					return true;
			}
			return false;
		}

		public bool IsBananaItem()
		{
			return Currency == CurrencyType.BAN || Currency == CurrencyType.BANANAS || Currency == CurrencyType.Bananas;
		}

		public bool IsPet()
		{
			return InventoryCategoryID == ItemFilterCategory.Pet || CategoryId == ItemCategory.Pet || CategoryId == ItemCategory.PET
				|| CategoryId == ItemCategory.Pets || CategoryId == ItemCategory.ItemCategory_Pet;
		}

		public bool HasLoot()
		{
			return LootId > 0;
		}

		public bool IsInDiscountWindow(DateTime now)
		{
			// The window includes its start time and excludes its end time.
			return DiscountPrice != -1 && now >= DiscountedFrom && now < DiscountedTo;
		}

		public bool isDiscounted()
		{
			return IsInDiscountWindow(DateTime.Now);
		}

		public int GetPrice()
		{
			return isDiscounted() ? DiscountPrice : RegularPrice;
		}

		public bool IsReleased(DateTime now)
		{
			return now >= ReleaseDate;
		}

		public ulong ConvertReleaseDateToSeconds()
		{
			DateTime epoch = new DateTime(1970, 1, 1);
			// A release date at or before the Unix epoch, including the MinValue default, gives 0
			// rather than a negative number cast to ulong.
			return ReleaseDate <= epoch ? 0UL : (ulong)(ReleaseDate - epoch).TotalSeconds;
		}

		// A gift box opened by the player is used as a gift, whatever its catalog action.
		public void SetActionTypeAsGift()
		{
			ItemActionType = ItemActionType.GiftBox;
		}

		public bool HasDelayUseDuration()
		{
			return DelayUseDuration > 0;
		}

		public bool IsDelayUseTimerStarted()
		{
			return DelayUseExpiry != DateTime.MinValue;
		}

		public void StartDelayUseTimer(DateTime now)
		{
			// The expiry is the start time plus the duration: a 90-second duration started at t
			// ends at t + 90 s.
			DelayUseExpiry = now.AddSeconds(DelayUseDuration);
		}

		public void ResetDelayUseTimer()
		{
			DelayUseExpiry = DateTime.MinValue;
		}

		public bool IsDelayUseTimerExpired(DateTime now)
		{
			return IsDelayUseTimerStarted() && now >= DelayUseExpiry;
		}

		// Whole seconds left until the delay timer ends (0 once it has ended or when not started).
		public int GetDelayUseTimerDurationRemainder(DateTime now)
		{
			if (!IsDelayUseTimerStarted() || now >= DelayUseExpiry)
			{
				return 0;
			}
			// Rounds up, so a partial second still counts as one: 2.1 s left returns 3.
			return (int)Math.Ceiling((DelayUseExpiry - now).TotalSeconds);
		}
	}
}
