/*
 * Gives a lookup of status-effect prefab names and English display names for effect types. It also
 * converts between effect types, elements, effect categories and tribes. The constructor fills
 * EffectList for every value of ItemEffectType: a few types get their own prefab name and every
 * other type gets a shared common one. Static helpers sort effects by damage, element and
 * category. Instance methods go the other way, from an element and a category to an effect type.
 */
using UnityEngine;
using A2m.Server;
using System.Collections.Generic;
using EffectDefines;

public class StatusEffects
{
    /// <summary>
    /// After construction this holds a key for every defined ItemEffectType value, so looking up
    /// any named type finds a prefab name.
    /// </summary>
    public Dictionary<ItemEffectType, string> EffectList = new Dictionary<ItemEffectType, string>();

    #region Constructors
    public StatusEffects()
    {
        // Enum.GetValues returns every defined value, so adding a member to ItemEffectType gives
        // it an entry without changes here.
        foreach (ItemEffectType itemEffectType in System.Enum.GetValues(typeof(ItemEffectType)))
        {
            switch (itemEffectType)
            {
                case ItemEffectType.Slowing:
                    EffectList[itemEffectType] = "SlowingSELV1";
                    break;
                
				case ItemEffectType.Stunning:
                    EffectList[itemEffectType] = "StunSELV1";
                    break;
				
				case ItemEffectType.Freezing:
					EffectList[itemEffectType] = "FrozenSELV1";
					break;
				
				case ItemEffectType.Poisoning:
					EffectList[itemEffectType] = "PoisonSELV1";
					break;
				
				case ItemEffectType.Detect:
					EffectList[itemEffectType] = "DetectSELV1";
					break;
				
				case ItemEffectType.Invisibility:
					EffectList[itemEffectType] = "InvisibilitySELV1";
					break;
				
				case ItemEffectType.Charm:
					EffectList[itemEffectType] = "CharmSELV1";
					break;
				
				
				
				case ItemEffectType.ColorTonic:
					EffectList[itemEffectType] = "ColorTonicSELV1";
					break;
				
				case ItemEffectType.Morphing:
					EffectList[itemEffectType] = "MorphingSELV1";
					break;
					
				case ItemEffectType.Freeze:
					EffectList[itemEffectType] = "FreezingSELV1";
					break;
					
				case ItemEffectType.SpiderWeb:
					EffectList[itemEffectType] = "SpiderWebSELV1";
					break;
				
                // Any type not listed above shares this prefab name. For example, BluntDamage and
                // Healing both map to "CommonSELV1".
                default:                    
					EffectList[itemEffectType] = "CommonSELV1";
                    break;
            }
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Returns fixed English text chosen by a switch. The text does not come from a lookup table.
    /// Charms returns "Charm" while Charm returns "Charming", so these two cases must stay paired
    /// with their own types.
    /// </summary>
    public string GetEffectLocalizedName(ItemEffectType effectType)
    {
        switch (effectType)
        {
			case ItemEffectType.BluntDamage: //1
				return "Blunt Damage";

			case ItemEffectType.FireDamage: //2
				return "Fire Damage";
				
			case ItemEffectType.LightningDamage: //3
				return "Lightning Damage";
				
			case ItemEffectType.Invisibility: //4
				return "Invisibility";
				
			case ItemEffectType.ColorTonic: // 75
				return "ColorTonic";

			case ItemEffectType.Morphing: //79
				return "Morphing";

			case ItemEffectType.Healing: //5
				return "Healing";
				
			case ItemEffectType.Shield: //6
				return "Shield";
				
			case ItemEffectType.Detect: //7
				return "Detect";
				
			case ItemEffectType.Defence: //8
				return "Defence";
				
			case ItemEffectType.StatusEffectSlow: //9
				return "Slow Status Effect";
				
			case ItemEffectType.ArmorPiercingDamage: //10
				return "Armor Piercing Damage";
				
			case ItemEffectType.PoisonDamage: //11
				return "Poison Damage";
				
			case ItemEffectType.StatusEffectFreeze: //12
				return "Freezing Status Effect";
				
			case ItemEffectType.StatusEffectStun: //13
				return "Stun Status Effect";
				
			case ItemEffectType.WaterBreathing: //14
				return "Water Breathing";

			case ItemEffectType.IceDamage: //16
				return "Ice Damage";
				
			case ItemEffectType.FireDefence: //17
				return "Fire Defense";
				
			case ItemEffectType.IceDefence: //18
				return "Ice Defense";
				
			case ItemEffectType.ResistPoison: //19
				return "Resist Poison";
				
			case ItemEffectType.IncreaseDamageDone: //20
				return "Increase Damage";
				
			case ItemEffectType.IncreaseRepToShadow: //21
				return "Increase Shadow Rep";
				
			case ItemEffectType.IncreaseRepToCrossroad: //22
				return "Increase Crossroad Rep";
				
			case ItemEffectType.IncreaseRepToWild: //23
				return "Increase Wild Rep";
				
			case ItemEffectType.IncreaseRepToBone: //24
				return "Increase Bone Rep";
				
			case ItemEffectType.IncreaseHitPoints: //25
				return "Increase Hit Points";
				
			case ItemEffectType.IncreaseRepToGrease: //26
				return "Increase Grease Rep";
				
			case ItemEffectType.IncreaseRepToOutlaw: //27
				return "Increase Outlaw Rep";
				
			case ItemEffectType.WaterDamage: //28
				return "Water Damage";
				
			case ItemEffectType.ResistLightning: //29
				return "Resist Lightning";
				
			case ItemEffectType.ResistStun: //30
				return "Resist Stun Status Effect";
				
			case ItemEffectType.ResistSlow: //31
				return "Resist Slow Status Effect";
				
			case ItemEffectType.ResistFreeze: //32
				return "Resist Freeze Status Effect";
				
			case ItemEffectType.IncreaseBluntDamageDone: //33
				return "Increase Blunt Damage";
				
			case ItemEffectType.IncreaseLightningDamageDone: //34
				return "Increase Lightning Damage";
				
			case ItemEffectType.IncreaseFireDamageDone: //35
				return "Increase Fire Damage";
				
			case ItemEffectType.IncreaseIceDamageDone: //36
				return "Increase Ice Damage";
				
			case ItemEffectType.IncreasePoisonDamageDone: //37
				return "Increase Poison Damage";
				
			case ItemEffectType.Teleport: //38
				return "Teleport";

			case ItemEffectType.IncreaseHealing: //39
				return "Increase Healing";
				
			case ItemEffectType.IncreaseAllResistance: //40
				return "Increase All Resist";
				
			case ItemEffectType.AbilityPower: //41
				return "Ability Power";
				
			case ItemEffectType.IncreaseExpFromMelee: //42
				return "Increase Experience";
				
			case ItemEffectType.IncreaseMagicAmount: //43
				return "Increase Power Jewel";
				
			case ItemEffectType.IncreaseStunDuration: //44
				return "Increase Stun Length";
				
			case ItemEffectType.IncreaseMaxHitPoints: //45
				return "Health Boost";
				
			case ItemEffectType.IncreaseExpFromQuest: //46
				return "Increase Experience From Quest";
				
			case ItemEffectType.IncreaseExpFromPlayerLevel: //47
				return "Increase Level From Experience";
				
			case ItemEffectType.BananaPrice: //48
				return "Banana Price";
				
			case ItemEffectType.ZenveLin: //49
				return "ZenveLin";
				
			case ItemEffectType.QuestBananaReward: //50
				return "Quest Banana Reward";
				
			case ItemEffectType.IncreaseBananaBonus: //51
				return "Banana Multiplier";
				
			case ItemEffectType.IncreaseExperienceBonus: //52
				return "Experience Multiplier";
				
			case ItemEffectType.Regeneration: //53
				return "Regeneration";
				
			case ItemEffectType.CurePoison: //54
				return "Cure Poison";
				
			case ItemEffectType.BananaReward: //55
				return "Banana Reward";
				
			case ItemEffectType.ScalingHelmet: //56
				return "Item Scaling Helmet";
				
			case ItemEffectType.ScalingHealth: //57
				return "Item Scaling Health"; 
				
			case ItemEffectType.ScalingDefence: //58
				return "Item Scaling Defence";
				
			case ItemEffectType.ScalingOffence: //59
				return "Item Scaling Offense";
				
			case ItemEffectType.AirDefence: //60
				return "Air Defense";
				
			case ItemEffectType.IncreaseAirDamageDone: //62
				return "Increase Air Damage";
				
			case ItemEffectType.AirDamage: //63
				return "Air Damage";
				
			case ItemEffectType.EarthDefence: //64
				return "Earth Defense";
				
			case ItemEffectType.IncreaseEarthDamageDone: //65
				return "Increase Earth Damage";
				
			case ItemEffectType.EarthDamage: //66
				return "Earth Damage";
				
			case ItemEffectType.Charms: //67
				return "Charm";
				
			case ItemEffectType.Charm: //68
				return "Charming";
				
			case ItemEffectType.Freeze: //76
				return "Freezing";
				
			case ItemEffectType.SpiderWeb: //77
				return "SpiderWeb";
				
			// NoEffect, All and any type without its own case return this same fallback text.
			case ItemEffectType.NoEffect: //0
			case ItemEffectType.All: //80
			default:
				return "No localisation for this effect.";
		}
    }
	
    /// <summary>
    /// Maps a tribe to an element. For example, Shadow gives Lightning and Bone gives Earth. Any
    /// tribe not listed gives Physical.
    /// </summary>
    public static Elemental GetTribeAssociatedElement (TribeType tribe)
	{
		if (tribe == TribeType.Bone)
			return Elemental.Earth;
		else if (tribe == TribeType.Crossroad)
			return Elemental.Fire;
		else if (tribe == TribeType.Grease)
			return Elemental.Air;
		else if (tribe == TribeType.Outlaw)
			return Elemental.Frost;
		else if (tribe == TribeType.Shadow)
			return Elemental.Lightning;
		else
			return Elemental.Physical;
	}

	/// <summary>
	/// True for the nine damage types, for StatusEffectStun and for the raw enum value 15.
	/// StatusEffectController.StatusEffectIn uses this to decide whether the local player enters
	/// the hurt state.
	/// </summary>
	public static bool IsDamageEffect(ItemEffectType effect)
	{
		if (effect == ItemEffectType.FireDamage || effect == ItemEffectType.IceDamage || effect == ItemEffectType.EarthDamage ||
		    effect == ItemEffectType.WaterDamage || effect == ItemEffectType.AirDamage || effect == ItemEffectType.PoisonDamage ||
		    effect == ItemEffectType.LightningDamage || effect == ItemEffectType.BluntDamage || effect == ItemEffectType.ArmorPiercingDamage ||
		    effect == ItemEffectType.StatusEffectStun || effect == (ItemEffectType)15)
			return true;
		
		return false;
	}
	
	public static EffectInfos GetEffectInfos(ItemEffectType effect)
	{
		// Starts from Physical and the category cast from 2. Any effect that matches no branch
		// below keeps both values.
		EffectInfos effectInfos = new EffectInfos(Elemental.Physical, (ItemEffectCategory)2);
		
		// Attack Effect
		if (effect == ItemEffectType.EarthDamage || effect == ItemEffectType.EarthDefence)
			effectInfos.Elemental = Elemental.Earth;
		else if (effect == ItemEffectType.FireDamage || effect == ItemEffectType.FireDefence)
			effectInfos.Elemental = Elemental.Fire;
		else if (effect == ItemEffectType.AirDamage || effect == ItemEffectType.AirDefence)
			effectInfos.Elemental = Elemental.Air;
		else if (effect == ItemEffectType.IceDamage || effect == ItemEffectType.IceDefence)
			effectInfos.Elemental = Elemental.Frost;
		else if (effect == ItemEffectType.LightningDamage || effect == ItemEffectType.ResistLightning)
			effectInfos.Elemental = Elemental.Lightning;

		
		// Category
		if (effect == ItemEffectType.BluntDamage || effect == ItemEffectType.EarthDamage || effect == ItemEffectType.FireDamage ||
		    effect == ItemEffectType.AirDamage || effect == ItemEffectType.IceDamage || effect == ItemEffectType.LightningDamage ||
		    effect == ItemEffectType.PoisonDamage || effect == ItemEffectType.WaterDamage || effect == ItemEffectType.ArmorPiercingDamage)
			effectInfos.ItemEffectCategory = ItemEffectCategory.Attack;
		else if (effect == ItemEffectType.Defence || effect == ItemEffectType.EarthDefence || effect == ItemEffectType.FireDefence ||
		         effect == ItemEffectType.AirDefence || effect == ItemEffectType.IceDefence || effect == ItemEffectType.ResistLightning)
			effectInfos.ItemEffectCategory = ItemEffectCategory.Defence;
		
		return effectInfos;
	}

    /// <summary>
    /// Reverses GetEffectInfos for elemental damage and defence. For example, Earth with Defence
    /// gives EarthDefence, and GetEffectInfos(EarthDefence) gives Earth with Defence again.
    /// Physical maps to BluntDamage or Defence. Any other category or element gives NoEffect.
    /// </summary>
    public ItemEffectType GetEffect (Elemental elemental, ItemEffectCategory effectCategory)
    {
        if (effectCategory == ItemEffectCategory.Attack)
        {
            if (elemental == Elemental.Earth)
                return ItemEffectType.EarthDamage;
            else if (elemental == Elemental.Fire)
                return ItemEffectType.FireDamage;
            else if (elemental == Elemental.Air)
                return ItemEffectType.AirDamage;
            else if (elemental == Elemental.Frost)
                return ItemEffectType.IceDamage;
            else if (elemental == Elemental.Lightning)
                return ItemEffectType.LightningDamage;
            else if (elemental == Elemental.Physical)
                return ItemEffectType.BluntDamage;
        }
        else if (effectCategory == ItemEffectCategory.Defence)
        {
            if (elemental == Elemental.Earth)
                return ItemEffectType.EarthDefence;
            else if (elemental == Elemental.Fire)
                return ItemEffectType.FireDefence;
            else if (elemental == Elemental.Air)
                return ItemEffectType.AirDefence;
            else if (elemental == Elemental.Frost)
                return ItemEffectType.IceDefence;
            else if (elemental == Elemental.Lightning)
                return ItemEffectType.ResistLightning;
            else if (elemental == Elemental.Physical)
                return ItemEffectType.Defence;
        }

        return ItemEffectType.NoEffect;
    }
	
	/// <summary>
	/// On the attack side this returns the IncreaseDamageDone type for the element, for example
	/// Fire gives IncreaseFireDamageDone. The defence side gives the same results as GetEffect.
	/// </summary>
	public ItemEffectType GetBuffEffect (Elemental elemental, ItemEffectCategory effectCategory)
	{
		if (effectCategory == ItemEffectCategory.Attack)
		{
			if (elemental == Elemental.Earth)
				return ItemEffectType.IncreaseEarthDamageDone;
			else if (elemental == Elemental.Fire)
				return ItemEffectType.IncreaseFireDamageDone;
			else if (elemental == Elemental.Air)
				return ItemEffectType.IncreaseAirDamageDone;
			else if (elemental == Elemental.Frost)
				return ItemEffectType.IncreaseIceDamageDone;
			else if (elemental == Elemental.Lightning)
				return ItemEffectType.IncreaseLightningDamageDone;
			else if (elemental == Elemental.Physical)
				return ItemEffectType.IncreaseBluntDamageDone;
		}
		else if (effectCategory == ItemEffectCategory.Defence)
		{
			if (elemental == Elemental.Earth)
				return ItemEffectType.EarthDefence;
			else if (elemental == Elemental.Fire)
				return ItemEffectType.FireDefence;
			else if (elemental == Elemental.Air)
				return ItemEffectType.AirDefence;
			else if (elemental == Elemental.Frost)
				return ItemEffectType.IceDefence;
			else if (elemental == Elemental.Lightning)
				return ItemEffectType.ResistLightning;
			else if (elemental == Elemental.Physical)
				return ItemEffectType.Defence;
		}
		
		return ItemEffectType.NoEffect;
	}

    /// <summary>
    /// Gives the same results as the attack side of GetBuffEffect, except that Physical, or any
    /// element not listed, gives NoEffect instead of IncreaseBluntDamageDone.
    /// </summary>
    public ItemEffectType GetElementalDamageBoostEffect(Elemental elemental)
    {
        if (elemental == Elemental.Fire)
            return ItemEffectType.IncreaseFireDamageDone;
        else if (elemental == Elemental.Frost)
            return ItemEffectType.IncreaseIceDamageDone;
        else if (elemental == Elemental.Air)
            return ItemEffectType.IncreaseAirDamageDone;
        else if (elemental == Elemental.Earth)
            return ItemEffectType.IncreaseEarthDamageDone;
        else if (elemental == Elemental.Lightning)
            return ItemEffectType.IncreaseLightningDamageDone;

        return ItemEffectType.NoEffect;
    }

    /// <summary>
    /// True only for StatusEffectStun and PoisonDamage. Both also count as damage in
    /// IsDamageEffect. Unlike the static helpers, this needs a StatusEffects instance.
    /// </summary>
    public bool isStatusEffect (ItemEffectType itemEffect)
    {
        if (itemEffect == ItemEffectType.StatusEffectStun ||
            itemEffect == ItemEffectType.PoisonDamage)
            return true;

        return false;
    }
    #endregion
}
