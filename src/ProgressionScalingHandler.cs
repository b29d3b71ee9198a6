/*
 * Derives the numeric values of an item's effects from its category, subcategory, action type,
 * rarity and level, using statistic tables and global stats reached through GameFlow.
 * FilterEffects builds the effect list. It adds fixed defaults chosen by category or action type,
 * then an elemental effect when the item's tribe maps to an element, then status effects from a
 * supplied list. ComputeEffects asks FilterEffects for the defaults alone and fills each one's
 * Value through ComputeEffectValue. That method rebuilds the list from the item's own effects,
 * returns 0 unless the requested type is in it, and otherwise applies one of four formulas.
 */
using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

public static class ProgressionScalingHandler
{
    public static List<ItemEffect> ComputeEffects(ItemDescription itemDescription)
    {
        // Passing null means the returned ItemEffect objects are newly created by FilterEffects,
        // so setting Value below does not touch itemDescription.ItemEffects.
        List<ItemEffect> itemEffects = FilterEffects(itemDescription, null);

        foreach(ItemEffect itemEffect in itemEffects)
        {
            itemEffect.Value = ComputeEffectValue(itemDescription, itemEffect.Type);
        }

        return itemEffects;

    }

    public static int ComputeEffectValue(ItemDescription itemDescription, ItemEffectType effect)
    {
        int result = 0;

        // The fixed defaults are rebuilt here the same way as in ComputeEffects, so a type such as
        // DEFENCE_BASE or EVADE_CHANCE produced there passes the check below.
        List<ItemEffect> itemEffects = FilterEffects(itemDescription, itemDescription.ItemEffects);

        if (ValidEffect(itemEffects, effect))
        {

            EffectDefines.EffectInfos effectInfos = StatusEffects.GetEffectInfos(effect);

            // Branches are tried in order: gear with a defensive-category effect never reaches the
            // later formulas, and pets are handled before the speed-boost test.
            if (itemDescription.CategoryId == ItemCategory.GEAR && effectInfos.ItemEffectCategory == ItemEffectCategory.DEFENSIVE)
            {
                // Compute the ratio
                float rarityFactor = GameFlow.RarityFactorXML.GetDefenceModifierValueFromRarity(itemDescription.Rarity);
                float weaponFactor = GameFlow.EquipmentSlotFactorXML.GetModifierValueFromEquipementSlot(itemDescription.SubCategoryId);
                float defenceBase = GameFlow.StatisticData.GetValue(ItemEffectType.DEFENCE_BASE, WorldStatisticsGroup.CHARACTER, itemDescription.Level);
                float statToBeMitigated = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_DEFENSIVE_BASE, WorldStatisticsGroup.CHARACTER, itemDescription.Level);
                float expectedConstitution = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_OFFENSIVE_BASE, WorldStatisticsGroup.MONSTER, itemDescription.Level);
                float globalConstitutionBonus = GameFlow.StatisticData.GetGlobalStat(Globals.GLOBAL_CONSTITUTION_BONUS_BASE) + GameFlow.StatisticData.GetGlobalStat(Globals.GLOBAL_CONSTITUTION_BONUS_PER_LEVEL) * (itemDescription.Level - 1);

                // Worked example: weaponFactor 0.5, statToBeMitigated 100, rounded constitution
                // bonus 10 and rarityFactor 2 give 100 / 20 = 5. With expectedConstitution 40 and
                // defenceBase 10 the bracket is -25, and times -0.5 that is 12.5, floored to 12.
                result = (int)Mathf.Floor(-1 * weaponFactor * ((statToBeMitigated / (Mathf.Round(globalConstitutionBonus) * rarityFactor)) - expectedConstitution + defenceBase));

                // Other defensive effects are scaled by the CONSTITUTION_EFFECT global divided by
                // 100 and cannot go below 0, while DEFENCE_BASE keeps the raw value with a floor
                // of 1.
                if (effect != ItemEffectType.DEFENCE_BASE)
                {
                    result = (int)Math.Round((float)(GameFlow.StatisticData.GetGlobalStat(Globals.CONSTITUTION_EFFECT) / 100 * result));
                    result = Math.Max(result, 0);
                }
                else
                {
                    // Defence Base, minimog value 1
                    result = Math.Max(result, 1);
                }
            }
            else if (itemDescription.CategoryId == ItemCategory.PET)
            {
                // A pet without ability data, or an effect other than the three below, leaves the
                // result at 0. These formulas read the player's global level, not the item's
                // level.
                PetDefines.PetAbilityParams abilityParameters = GameFlow.PetAbilitiesXML.GetAbilityData(itemDescription.ItemId);
                if (abilityParameters != null)
                {
                    if (effect == ItemEffectType.STAT_OFFENSIVE_BASE)
                    {
                        float monsterHpBase = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_DEFENSIVE_BASE, WorldStatisticsGroup.MONSTER, GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel);
                        float charDefBase = GameFlow.StatisticData.GetValue(ItemEffectType.DEFENCE_BASE, WorldStatisticsGroup.MONSTER, GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel);

                        float defencePointsAmount = 0;
                        // A zero ratio skips the division and yields 0 instead of an infinite
                        // value.
                        if (abilityParameters.ItemEffectStatRatio != 0)
                        {
                            defencePointsAmount = monsterHpBase / abilityParameters.ItemEffectStatRatio + charDefBase;
                        }

                        // Rounds up to a multiple of 10: 123.4 gives ceil(12.34) * 10 = 130, and
                        // -23 gives ceil(-2.3) * 10 = -20, since no minimum is applied in this
                        // branch.
                        result = (int)(Mathf.Ceil(defencePointsAmount / 10) * 10);
                    }
                    else if (effect == ItemEffectType.DEFENCE_BASE)
                    {
                        float monsterDefBase = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_OFFENSIVE_BASE, WorldStatisticsGroup.MONSTER, GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel);
                        float charStatBase = GameFlow.StatisticData.GetValue(ItemEffectType.DEFENCE_BASE, WorldStatisticsGroup.CHARACTER, GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel);
                        float abilityTypeRatio = abilityParameters.ItemEffectStatRatio;
                        // Rallying-call pets use their defensive bonus ratio in place of the
                        // effect stat ratio.
                        if (abilityParameters.AbilityType == PetAbilityType.RALLYING_CALL_VALUE){
                            abilityTypeRatio = abilityParameters.DefensiveBonusRatio;
                        }
                        float statPointsAmout = monsterDefBase - charStatBase - abilityTypeRatio * monsterDefBase;

                        result = (int)(Mathf.Ceil(statPointsAmout / 10) * 10);
                    }
                    else if (effect == ItemEffectType.STAT_DEFENSIVE_BASE)
                    {
                        float charHpBase = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_DEFENSIVE_BASE, WorldStatisticsGroup.CHARACTER, GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel);
                        float hpPointsAmount = charHpBase * abilityParameters.ItemEffectStatRatio;

                        result = (int)(Mathf.Ceil(hpPointsAmount / 10) * 10);
                    }
                }
            }
            // xp effect, speed effect
            else if (itemDescription.ItemActionType == ItemActionType.SPEED_BOOST || 
                        itemDescription.ItemActionType == ItemActionType.SPEED_BOOST_ALL_ADVENTURE){
                // Only SPEED_BOOST and SPEED_BOOST_ALL_ADVENTURE use this branch; the other boost
                // types that FilterEffects recognises fall through to the final formula.
                float characterCurrentXpBooster = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_DEFENSIVE_BASE, WorldStatisticsGroup.MONSTER, itemDescription.Level);
                float characterCurrentSpeedBooster = GameFlow.StatisticData.GetValue(ItemEffectType.DEFENCE_BASE, WorldStatisticsGroup.MONSTER, itemDescription.Level);

                result = (int)Math.Ceiling(characterCurrentXpBooster + characterCurrentSpeedBooster);
                // For effects other than evade and speed, the value is the growth over three
                // levels: if the sums ceil to 21 now and to 31 at level + 3, the result is 10,
                // floored at 0.
                if (effect != ItemEffectType.EVADE_CHANCE && effect != ItemEffectType.SPEED_BONUS)
                {
                    float characterNextLevelXpBooster = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_DEFENSIVE_BASE, WorldStatisticsGroup.MONSTER, itemDescription.Level + 3);
                    float characterNextLevelSpeedBooster = GameFlow.StatisticData.GetValue(ItemEffectType.DEFENCE_BASE, WorldStatisticsGroup.MONSTER, itemDescription.Level + 3);
                    result = (int)Math.Ceiling(characterNextLevelXpBooster + characterNextLevelSpeedBooster) - result;
                    result = Math.Max(result, 0);
                }
                else
                {
                    // Evade chance and speed bonus keep the current-level sum, with a minimum of
                    // 1.
                    result = Math.Max(result, 1);
                }


            }
            else
            {
                // The three table values are STAT_OFFENSIVE_BASE for CHARACTER and
                // STAT_DEFENSIVE_BASE and DEFENCE_BASE for MONSTER at the item's level. The
                // constitution base grows linearly from level 1.
                float monsterConstitutionBase = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_OFFENSIVE_BASE, WorldStatisticsGroup.CHARACTER, itemDescription.Level);
                float expectedconstitutionBase = GameFlow.StatisticData.GetValue(ItemEffectType.STAT_DEFENSIVE_BASE, WorldStatisticsGroup.MONSTER, itemDescription.Level);
                float characterDamageBase = GameFlow.StatisticData.GetValue(ItemEffectType.DEFENCE_BASE, WorldStatisticsGroup.MONSTER, itemDescription.Level);

                float characterConstitutionBase = GameFlow.StatisticData.GetGlobalStat(Globals.GLOBAL_CONSTITUTION_MAX_BASE) + GameFlow.StatisticData.GetGlobalStat(Globals.GLOBAL_CONSTITUTION_MAX_PER_LEVEL) * (itemDescription.Level-1);
                float currentRatio = GameFlow.RarityFactorXML.GetOffenceModifierValueFromRarity(itemDescription.Rarity);
                float gemSoftCap = 1;
                // Rarities above COMMON in enum order lose RARITY_EFFECT_REDUCTION percent per
                // item level; COMMON and below keep a factor of 1.
                if (((int)itemDescription.Rarity) > ((int)ItemRarity.COMMON))
                {
                    gemSoftCap = 1-GameFlow.StatisticData.GetGlobalStat(Globals.RARITY_EFFECT_REDUCTION) / 100 * itemDescription.Level;
                }

                Globals currentStatGlobal = itemDescription.CategoryId == ItemCategory.GEAR ? Globals.GEAR_OFFENCIVE_MODIFIER :  Globals.WEAPON_OFFENCIVE_MODIFIER;
                float categoryStatModifier = GameFlow.StatisticData.GetGlobalStat(currentStatGlobal) / 100;

                float equipmentSlotModifier = 1;
                if (itemDescription.CategoryId == ItemCategory.GEAR)
                {
                    equipmentSlotModifier = GameFlow.EquipmentSlotFactorXML.GetModifierValueFromEquipementSlot(itemDescription.SubCategoryId);
                    // Snaps the slot factor to the reciprocal of a whole number: 0.3 gives 1 /
                    // round(3.33) = 1/3.
                    equipmentSlotModifier = 1 / Mathf.Round(1 / equipmentSlotModifier);
                }

                // Rounds up to two decimals: a base of 50 with ratio 3 gives 50 / 3 / 4 = 4.1667,
                // then 416.67 ceiled to 417, then 4.17.
                float estimateHitCount = Mathf.Ceil((characterConstitutionBase / currentRatio / 4 * 100))/100;

                result = (int)Mathf.Ceil(((expectedconstitutionBase / estimateHitCount + characterDamageBase - monsterConstitutionBase) * categoryStatModifier * equipmentSlotModifier * gemSoftCap));

                if (effect != ItemEffectType.EVADE_CHANCE && effect != ItemEffectType.SPEED_BONUS)
                {
                    result = (int)Math.Round((float)(GameFlow.StatisticData.GetGlobalStat(Globals.CONSTITUTION_EFFECT) / 100 * result));
                    result = Math.Max(result, 0);
                }
                else
                {
                    // Evade chance and speed bonus, minimum value 1
                    result = Math.Max(result, 1);
                }

                // Integer division truncates and runs after the minimums, so 10 becomes 3 and a
                // result of 1 or 2 becomes 0.
                if (itemDescription.ItemActionType == ItemActionType.HEROIC_BOOST)
                {
                    result /= 3;
                }
            }
        }
        
        return result;

    }

    /// <summary>
    /// A linear scan that stops at the first matching type; an empty list gives false, which makes
    /// ComputeEffectValue return 0.
    /// </summary>
    static private bool ValidEffect(List<ItemEffect> itemEffects, ItemEffectType effect)
    {

        foreach(ItemEffect itemEffect in itemEffects)
        {
            if (itemEffect.Type == effect)
            {
                return true;
            }
        }
        
        return false;
    }

    public static List<ItemEffect> FilterEffects(ItemDescription itemDescription, List<ItemEffect> effects)
    {

        List<ItemEffect> itemEffects = new List<ItemEffect>();

        // Get gear element from tribe
        A2m.Server.Elemental elmtGear = StatusEffects.GetTribeAssociatedElement(itemDescription.Tribe);

        // Get gear Category and Subcategory
        if (itemDescription.CategoryId == ItemCategory.GEAR) 
        {

            // Only these four slots get DEFENCE_BASE and only the three in the next test get
            // EVADE_CHANCE. Any other gear subcategory returns an empty list at once, ignoring the
            // supplied effects. Because the boost test below is reached only for non-gear items,
            // gear with a boost action type follows these slot rules.
            if (
                    (itemDescription.SubCategoryId == ItemSubCategory.AMULET) ||
                    (itemDescription.SubCategoryId == ItemSubCategory.HELMETS) ||
                    (itemDescription.SubCategoryId == ItemSubCategory.BODY) ||
                    (itemDescription.SubCategoryId == ItemSubCategory.SHIELDS)
                )
            {
                // Defence Effect
                itemEffects.Add(new ItemEffect(ItemEffectType.DEFENCE_BASE, 0, 0));

                // When the tribe maps to Elemental.COUNT, no elemental effect is added in any
                // branch.
                if (elmtGear != Elemental.COUNT)
                {
                    // DEFENCE EFFECT
                    ItemEffectType defenceEffect = GameFlow.StatusEffects.GetEffect(elmtGear, ItemEffectCategory.DEFENSIVE);
                    itemEffects.Add(new ItemEffect(defenceEffect, 0, 0));
                }
            }
            else if (
                    (itemDescription.SubCategoryId == ItemSubCategory.GLOVES) ||
                    (itemDescription.SubCategoryId == ItemSubCategory.BOOTS) ||
                    (itemDescription.SubCategoryId == ItemSubCategory.ARMS)
                )
            {
                // Evade chance
                itemEffects.Add(new ItemEffect(ItemEffectType.EVADE_CHANCE, 0, 0));

                if (elmtGear != Elemental.COUNT)
                {
                    // EVADE EFFECT
                    ItemEffectType evadeEffects = GameFlow.StatusEffects.GetEffect(elmtGear, ItemEffectCategory.EVADE);
                    itemEffects.Add(new ItemEffect(evadeEffects, 0, 0));
                }

            }
            else
            {
                return itemEffects;
            }

        }
        else if (itemDescription.ItemActionType == ItemActionType.SPEED_BOOST ||
         itemDescription.ItemActionType == ItemActionType.SPEED_BOOST_PVP ||
         itemDescription.ItemActionType == ItemActionType.SPEED_BOOST_ALL_ADVENTURE ||
         itemDescription.ItemActionType == ItemActionType.SPEED_BOOST_ALL_PVP ||
         itemDescription.ItemActionType == ItemActionType.HEROIC_BOOST ||
         itemDescription.ItemActionType == ItemActionType.SPEED_BOOST_EQUIPMENT){
            // Evade chance
            itemEffects.Add(new ItemEffect(ItemEffectType.EVADE_CHANCE, 0, 0));
            if (elmtGear != Elemental.COUNT)
            {
                // EVADE EFFECT
                ItemEffectType evadeEffects = GameFlow.StatusEffects.GetEffect(elmtGear, ItemEffectCategory.EVADE);
                itemEffects.Add(new ItemEffect(evadeEffects, 0, 0));
            }
        }
        // Get pets associated effects
        else if (itemDescription.CategoryId == ItemCategory.PET)
        {

            itemEffects.Add(new ItemEffect(ItemEffectType.DEFENCE_BASE, 0, 0));
            itemEffects.Add(new ItemEffect(ItemEffectType.STAT_OFFENSIVE_BASE, 0, 0));
            itemEffects.Add(new ItemEffect(ItemEffectType.STAT_DEFENSIVE_BASE, 0, 0));

        }

        // Add all other status effects from given effect list to the item effect
        if (effects != null)
        {
            // With defaults present, only entries that StatusEffects reports as status effects are
            // appended. With none, the caller's list object itself is returned, so changes to the
            // result change that list.
            if (itemEffects.Count > 0)
            {
                // Add Status effect has an Item effect
                foreach (ItemEffect itemEffect in effects)
                {
                    if (GameFlow.StatusEffects.isStatusEffect(itemEffect.Type))
                    {
                        itemEffects.Add(itemEffect);
                    }
                }

            }
            else
            {
                // Use directly description effects
                itemEffects = effects;
            }
        }

        return itemEffects;


    }

}
