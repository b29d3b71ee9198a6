/*
 * Computes a named character's stat totals for UI display by adding up several sources: a
 * level-based base value from the statistics table, boosts from equipped or wardrobe items, tribe
 * badge bonuses and the strongest hotbar item. Every call reads the global character info again,
 * so nothing is cached except the name. Full character data, such as the hotbar and tribe
 * progression, is used only when the name matches the local player's character. The base value and
 * equipment need the avatar's light data. For any other character the hotkey and badge parts
 * therefore come out as 0.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using A2m.Server;

public partial class CharacterStatsManager
{
  /// <summary>
  /// The only state the class keeps. Each lookup reads global character info by this name again, so
  /// results follow whatever those globals hold at call time.
  /// </summary>
  protected string              _characterName;

  public CharacterStatsManager(string characterName)
  {
    _characterName                 = characterName;
  }

  public string CharacterName
  {
    get { return _characterName; }
  }

  /// <summary>
  /// Returns the player's own full data only when the name matches exactly. Any other name,
  /// including another avatar's, gives null, and that turns off the hotbar and badge contributions.
  /// </summary>
  public CharacterData GetCharacterData()
  {
    if (GameGlobals.CharacterInfos.PlayerInfos.Character.Name == _characterName)
      return GameGlobals.CharacterInfos.PlayerInfos.Character;
    return null;
  }

  /// <summary>
  /// Null when the avatar dictionary has no entry for the name. Callers below treat that as having
  /// no level and no equipment.
  /// </summary>
  public CharacterLightData GetCharacterLightData()
  {
    if (GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(_characterName))
      return GameGlobals.CharacterInfos.AvatarsInfos[_characterName];
    return null;
  }

  /// <summary>
  /// Level-scaled baseline. Physical-category effects read the secondary weapon damage row and
  /// elemental ones read the primary row, both at the avatar's GlobalLevel. Critical chance uses
  /// three times the secondary row, avoid-counter uses its own row, and any other effect stays 0.
  /// The category checks run before the two specific effects. The float is rounded at the end: a
  /// table value of 4.2 tripled to 12.6 becomes 13.
  /// </summary>
  public int GetBaseEffectValue(ItemEffectType effect)
  {
    float value                 = 0;

    if (GetCharacterLightData() != null)
    {
      EffectDefines.EffectInfos effectInfos        = StatusEffects.GetEffectInfos(effect);
      if (effectInfos.ItemEffectCategory == ItemEffectCategory.PHYSICAL)
        value                     = GameFlow.StatisticData.GetValue(ItemEffectType.SECONDARY_WEAPON_DAMAGE, WorldStatisticsGroup.PlayerIntermediate, GetCharacterLightData().GlobalLevel);
      else if (effectInfos.ItemEffectCategory == ItemEffectCategory.ELEMENTAL)
        value                     = GameFlow.StatisticData.GetValue(ItemEffectType.PRIMARY_WEAPON_DAMAGE, WorldStatisticsGroup.PlayerIntermediate, GetCharacterLightData().GlobalLevel);
      else if (effect == ItemEffectType.CRITICAL_CHANCE_PERCENT)
        value                     = 3 * GameFlow.StatisticData.GetValue(ItemEffectType.SECONDARY_WEAPON_DAMAGE, WorldStatisticsGroup.PlayerIntermediate, GetCharacterLightData().GlobalLevel);
      else if (effect == ItemEffectType.AVOID_COUNTER_POINTS)
        value                     = GameFlow.StatisticData.GetValue(ItemEffectType.AVOID_COUNTER_POINTS, WorldStatisticsGroup.PlayerIntermediate, GetCharacterLightData().GlobalLevel);
    }
    return Mathf.RoundToInt(value);
  }

  /// <summary>
  /// Total boost of the strongest hotbar item across all effect types. The item itself is
  /// discarded.
  /// </summary>
  public int GetHotkeyAbilityHighestBoost()
  {
    int ignore                   = 0;
    GetHotkeyAbilityHighestBoostItem(ItemEffectType.ALL, out ignore);
    return ignore;
  }

  public ItemDescription GetHotkeyAbilityHighestBoostItem(ItemEffectType effect)
  {
    int ignore                   = 0;
    return GetHotkeyAbilityHighestBoostItem(effect, out ignore);
  }

  /// <summary>
  /// Skips empty hotbar slots and consumables, sums the computed values of each remaining item's
  /// effects, and keeps the highest sum. With ALL every remaining item qualifies; otherwise the
  /// item's category and element must both match the effect's. Only a strictly larger sum replaces
  /// the current best, so ties keep the slot seen first, and items summing to 0 or less are never
  /// chosen, which leaves null and a value of 0.
  /// </summary>
  public ItemDescription GetHotkeyAbilityHighestBoostItem(ItemEffectType effect, out int value)
  {
    int highestBoosterValue     = 0;
    ItemDescription highestBooster = null;

    EffectDefines.EffectInfos effectInfos        = StatusEffects.GetEffectInfos(effect);
    if (GetCharacterData() != null)
    {
      Dictionary<int, Item> _hotbarItems        = GetCharacterData().Hotbar.HotbarButtons;
      foreach (Item hotkey in _hotbarItems.Values)
      {
        if (hotkey == null || hotkey.ItemDescription == null || hotkey.ItemDescription.CategoryId == ItemCategory.Consummable)
          // no item or consumable
          continue;
        List<ItemEffect> computedHotkeyEffects  = ProgressionScalingHandler.ComputeEffects(hotkey.ItemDescription);
        if (effect == ItemEffectType.ALL || (effectInfos.ItemEffectCategory == hotkey.ItemDescription.ItemEffectCategory && effectInfos.Elemental == hotkey.ItemDescription.Elemental))
        {
          int currentValue              = 0;
          // The sum covers every computed effect of the item, not only those matching the
          // requested effect; effects of 10 and 5 give 15.
          computedHotkeyEffects.ForEach((ItemEffect itemEffect) => { currentValue += itemEffect.Value; });

          if (currentValue > highestBoosterValue)
          {
            highestBoosterValue   = currentValue;
            highestBooster        = hotkey.ItemDescription;
          }
        }
      }
    }

    value                              = highestBoosterValue;
    return highestBooster;
  }
          
  /// <summary>
  /// Adds the values of item effects whose category matches the requested effect's category and
  /// whose element matches it, is ALL, or is anything at all when the effect is
  /// PRIMARY_WEAPON_DAMAGE. Take two items in the requested category with values 8 and 4, one with
  /// element ALL and one with another element: most effects get 8, while PRIMARY_WEAPON_DAMAGE gets
  /// 12. A null list or null entries add nothing.
  /// </summary>
  public int ComputeEquimentBoost(ItemEffectType effect, List<ItemDescription> itemList)
  {
    int boost                     = 0;

    EffectDefines.EffectInfos effectInfos        = StatusEffects.GetEffectInfos(effect);

    if (itemList != null)
    {
      foreach (ItemDescription item in itemList)
      {
        if (item != null)
        {
          List<ItemEffect> computedItemEffects  = ProgressionScalingHandler.ComputeEffects(item);
          foreach (ItemEffect itemEffect in computedItemEffects)
          {
            EffectDefines.EffectInfos itemEffects          = StatusEffects.GetEffectInfos(itemEffect.Type);
            if (effectInfos.ItemEffectCategory == itemEffects.ItemEffectCategory)
            {
              if (itemEffects.Elemental == Elemental.ALL || effectInfos.Elemental == itemEffects.Elemental || effect == ItemEffectType.PRIMARY_WEAPON_DAMAGE)
              {
                boost                 += itemEffect.Value;
              }
            }
          }
        }
      }
    }

    return boost;
  }
  
  /// <summary>
  /// Uses the avatar's current equipment. That list is empty when light data is missing, so the
  /// result is 0.
  /// </summary>
  public int ComputeEquimentBoost(ItemEffectType effect)
  {
    return ComputeEquimentBoost(effect, GetEquipement());
  }
  
  /// <summary>
  /// Preview total for the wardrobe slots: level base, plus boosts from the items shown in the
  /// wardrobe, plus the best matching hotbar item's value. Badge bonuses are not added here.
  /// </summary>
  public virtual int GetInstantEquipmentBonus(UIWardRobe[] uiWardRobes, ItemEffectType effect)
  {
    int totalValue              = GetBaseEffectValue(effect); // from level

    totalValue                  += ComputeEquimentBoost(effect, GetEquipementFromWardRobe(uiWardRobes));

    int ignore                  = 0;
    GetHotkeyAbilityHighestBoostItem(effect, out ignore);
    totalValue                  += ignore;
    return totalValue;
  }

  /// <summary>
  /// Dispaly the badge boost for this item
  /// </summary>
  /// <param name="item"></param>
  /// <returns></returns>
  public int GetBadgeBonus(ItemDescription item) {
    // Maps the item's element and category back to an effect type and returns that effect's badge
    // bonus.
    return GetBadgeBonus(GameFlow.StatusEffects.GetEffect(item.Elemental, item.ItemEffectCategory));
  }

  /// <summary>
  /// Badge boost for this effect: each tribe's completed badges (5 points each) raise the effects of its element
  /// </summary>
  public int GetBadgeBonus(ItemEffectType effect) {
    int bonus                   = 0;
    CharacterData character     = GetCharacterData();
    // Each tribe whose associated element equals the effect's element adds the WorldBadgeEffects
    // value at a level found by integer division of its badge points. For example, 14 points give
    // level 2 and 4 points give level 0.
    if (character != null && character.getTribeProgression() != null)
      foreach (KeyValuePair<TribeType, TribeData> tribe in character.getTribeProgression())
        if (StatusEffects.GetTribeAssociatedElement(tribe.Key) == StatusEffects.GetEffectInfos(effect).Elemental)
          bonus                 += GameFlow.StatisticData.GetValue(effect, WorldStatisticsGroup.WorldBadgeEffects, tribe.Value.BadgePoints / 5);
    return bonus;
  }

  /// <summary>
  /// Displays current character's item + equipment boost for this type of item in the item description tooltip.
  /// </summary>
  /// <param name="item"></param>
  /// <returns></returns>
  public int ComputeTotalEffectValue(ItemDescription item) {
    int value                   = 0;

    // The effect shown in the tooltip comes from the item's element and category, and the item is
    // counted on top of the current equipment.
    ItemEffectType effect                     = GameFlow.StatusEffects.GetEffect(item.Elemental, item.ItemEffectCategory);

    
    value                       += ComputeTotalEffectValue(effect, item, GetEquipement());

    return value;
  }

  /// <summary>
  /// Compoutes the total effect value for this effect type
  /// </summary>
  /// <param name="effect"></param>
  /// <returns></returns>
  public int ComputeTotalEffectValue(ItemEffectType effect) {
    return ComputeTotalEffectValue(effect, null, null);
  }
  
  /// <summary>
  /// Computes the total Effect value of the player
  /// </summary>
  /// <param name="effect"> effect that needs to be computed</param>
  /// <param name="item">item to be tested if it was equiped (shows before buy tooltip), optionnal</param>
  /// <param name="equipedItems">items equiped, optionnal</param>
  /// <returns></returns>
  public virtual int ComputeTotalEffectValue(ItemEffectType effect, ItemDescription item, List<ItemDescription> equipedItems) {
    // Sums the level base, the badge bonus, the equipment boost (from the given list, or the
    // current equipment when it is null) and the candidate item's own boost when one is passed.
    // For example, base 10, badge 3, equipment 7 and an item boost of 5 give 25.
    int value                   = GetBaseEffectValue(effect);

    // Compute the badge boost
    value                       += GetBadgeBonus(effect);

    // Compute the equipment boost
    value                       += equipedItems != null ? ComputeEquimentBoost(effect, equipedItems) : ComputeEquimentBoost(effect);

    // Compute the item itself boost
    value                       += item != null ? ItemProcessor.ComputeItemBoost(item) : 0;

    return value;
  }

  /// <summary>
  /// Utility method to find equiped items
  /// </summary>
  /// <returns></returns>
  public List<ItemDescription> GetEquipementFromWardRobe(UIWardRobe[] uiWardRobes) {
    List<ItemDescription> equipedItems    = new List<ItemDescription>();
    
    // Wardrobe slots whose game item is null are skipped, so the list holds only filled slots, in
    // array order.
    for (int i = 0; i < uiWardRobes.Length; ++i) {
      UIWardRobe wardrobe = uiWardRobes[i];
      ItemDescription item = wardrobe.GetGameItem();
      if(item != null) {
        equipedItems.Add(item);
      }
    }
    return equipedItems;
  }
  
  /// <summary>
  /// Utility method to find equiped items
  /// </summary>
  /// <returns></returns>
  public List<ItemDescription> GetEquipement() {
    List<ItemDescription> equipedItems    = new List<ItemDescription>();
    // Requires light data for the character; if it is absent, GetCharacterLightData returns null
    // and the list stays empty.
    CharacterLightData lightData = GetCharacterLightData();
    // Equipped items are keyed by subcategory, so at most one item per subcategory ends up in the
    // list.
    if (lightData != null)
    foreach (KeyValuePair<ItemSubCategory, ItemDescription> itempair in lightData.Equipment.EquipedItems){
      equipedItems.Add(itempair.Value);
    }
    return equipedItems;
  }
}
