using UnityEngine;

public class PetBattlePetAICardWeight
{
    public static float MAX_CARD_WEIGHT = 0;
    public static float MAX_CARD_HEALTH = 0;

    public enum CardTypeEnum
    {
        OFFENSIVE,
        DEFENSIVE
    }

    public static int CalculateCardWeight(PetBattlePetAIXML.PetBattlePet petBattlePet)
    {
        int cardWeight = 0;
        for (int i = 0; i < petBattlePet.abilities.Count; i++)
        {
            cardWeight += CalculateAbilityWeight(petBattlePet.accuracy,petBattlePet.abilities[i]);
        }
        return cardWeight;
    }

    public static int CalculateAbilityWeight(int petAccuracy, PetBattlePetAIXML.PetBattlePetAbility ability)
    {
        int abilityTargetWeight;
        if (ability.abilityTargetId == PetBattlePetAIConstants.SINGLE_ENEMY_PET || ability.abilityTargetId == PetBattlePetAIConstants.SINGLE_FRIENDLY_PET)
        {
            abilityTargetWeight = 1;
        }
        else
        {
            abilityTargetWeight = 3;
        }

        int stunWeight = 0;
        if (ability.abilityTypeId == PetBattlePetAIConstants.STUN || ability.abilityTypeId == PetBattlePetAIConstants.AOE_STUN)
        {
            stunWeight = 20;
        }

        int hideWeight = 0;
        if (ability.abilityTypeId == PetBattlePetAIConstants.HIDE)
        {
            hideWeight = 5;
        }

        // A zero duration or cooldown counts as 1, so single rounds still weigh something and
        // there is no division by zero.
        int durationWeight = (ability.durationRounds == 0) ? 1 : ability.durationRounds;
        int cooldownWeight = (ability.cooldownRounds == 0) ? 1 : ability.cooldownRounds;  

        int abilityDurationWeight = abilityTargetWeight * durationWeight;
        float abilityEffectWeight = stunWeight + hideWeight + ability.damageValue + ability.healthValue;
        if (ability.healthMitigation != 0)
        {
            float mitigationWeight = ability.healthMitigation / 2.5f;
            abilityEffectWeight += mitigationWeight;
        }
        abilityEffectWeight *= petAccuracy;
        int abilityCooldownWeight = Mathf.CeilToInt(abilityEffectWeight);
        // The division is integer division, so it truncates. For example, target 3, duration 2,
        // effect 25, cooldown 2 gives 3*(25/2)=36.
        int weight = abilityDurationWeight * ( abilityCooldownWeight / cooldownWeight);
        return weight;
    }

    public static int CalculateAllAbilitiesOffensiveness(PetBattlePetAIXML.PetBattlePet petBattlePet)
    {

        int summedOffensiveness = 0 ;

        foreach(PetBattlePetAIXML.PetBattlePetAbility ability in petBattlePet.abilities)
        {
            summedOffensiveness += CalculateAbilityOffensiveness(ability);
        }

        return summedOffensiveness;
    
    }

    public static int CalculateAbilityOffensiveness(PetBattlePetAIXML.PetBattlePetAbility ability)
    {
        int offensiveness = ability.damageValue - ability.healthValue;
        return offensiveness;
    }

    public static int CalculateAbilityOffensiveness(PetBattlePetsXML.PetBattlePetAbility ability)
    {
        int offensiveness = ability.damageValue - ability.healthValue;
        return offensiveness;
    }
    /// <summary>
    /// Estimates the weight of an ability for a round in the arena
    /// </summary>
    /// <param name="petBattlePet"></param>
    /// <param name="appliedOnPet">the oponent that this ability will be used on</param>
    /// <param name="abilityUsed">the ability being processed</param>
    /// <param name="petInfoState">the state of the pet using this ability</param>
    /// <param name="appliedOnPetInfoState">the state of the opponent </param>
    /// <returns></returns>
    public static int CalculateAbilityWeightForRoundInArena(PetBattlePetsXML.PetBattlePet petBattlePet, PetBattlePetsXML.PetBattlePet appliedOnPet, PetBattlePetsXML.PetBattlePetAbility abilityUsed,PetInfoState petInfoState,PetInfoState appliedOnPetInfoState)
    {
        int abilityWeigth = 0;
        // Estimated damage of the opponent's next hit, used to decide whether this pet needs
        // healing.
        int petOtherAbilityMaxDemage = 30;//is very agressive  approx is one third of the oponents health 
        if (petInfoState.cooldown > 0)
        {
            //if is in cool down is bound to return 0 points
            return abilityWeigth;
        }


        int abilityOffensiveness = PetBattlePetAICardWeight.CalculateAbilityOffensiveness(abilityUsed);
        if (abilityUsed.abilityTargetId != PetBattlePetAIConstants.SINGLE_ENEMY_PET && abilityUsed.abilityTargetId != PetBattlePetAIConstants.SINGLE_FRIENDLY_PET)
        {
            //is an area ability then would affect both itself and the oponent 
            ++abilityWeigth;
        }



        // This branch handles abilities that do no net damage and are not stuns or area damage,
        // such as heals, hides and shields. It always returns from here.
        if (abilityOffensiveness <= 0 &&
            abilityUsed.abilityTypeId != PetBattlePetAIConstants.STUN &&
            abilityUsed.abilityTypeId != PetBattlePetAIConstants.AOE_STUN &&
            abilityUsed.abilityTypeId != PetBattlePetAIConstants.AOE_DAMAGE &&
            abilityUsed.abilityTypeId != PetBattlePetAIConstants.AOE_DMG) //is type health or shield
        {
            if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.HEAL_OVER_TIME || abilityUsed.abilityTypeId == PetBattlePetAIConstants.DIRECT_HEAL)
            {
                // If the target is at or above its full health, healing it is worth nothing.
                if (appliedOnPetInfoState.health >= appliedOnPet.health)
                {
                    //oponents not damage  then cares not about healing inflicted 
                        return 0;
                }
            }

            if (abilityUsed.healthValue > 0 && appliedOnPet.health != petInfoState.health)
            {
                //healing itself
                ++abilityWeigth;
            }
            if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.HIDE)
            {
                ++abilityWeigth;
            }
            if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.SHEILD)
            {
                ++abilityWeigth;
            }
            int wellNow = petInfoState.health - petOtherAbilityMaxDemage;
            if (wellNow <= 0)
            {
                //needs healing heals has priority and decides alone
                abilityWeigth += 2;
            }
            return abilityWeigth;
        }
        else
        {

            // Attacks get no more points than the area bonus already added when the target is
            // hidden.
            if (appliedOnPetInfoState.hidden > 0)
            {
                //can't affect hidden ones
                return abilityWeigth;
            }
            if (abilityUsed.damageValue > 0)
            {
                ++abilityWeigth;//inflicts damage
            }

            if (petInfoState.shielded <= 0)
            {


                if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.STUN || abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_STUN
                    || abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_DMG || abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_DAMAGE)//is type of stun and area of effect
                {
                    ++abilityWeigth;
                }
            }
            // Adds a point if this hit would finish the target, judged against the target's health
            // in the battle.
            if (petInfoState.shielded <= 0 && appliedOnPetInfoState.health - abilityUsed.damageValue <= 0)
            {
                //defeat
                ++abilityWeigth;
            }
            if (petInfoState.shielded > 0 && abilityUsed.abilityTypeId != PetBattlePetAIConstants.DAMAGE_SHIELD_AOE)
            {
                //if has a shield then normal attack are not in it's favour
                --abilityWeigth;
            }
            if (petInfoState.shielded <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.DAMAGE_SHIELD_AOE)
            {
                //if doesn't have a sheild then use damage shield has priority
                abilityWeigth += 2;
            }

            if (petInfoState.shielded <= 0)
            {
                if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.STUN || abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_STUN)
                {
                    //if it doens't have a shield then use stuns has priority
                    ++abilityWeigth;
                }

                if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.DAMAGE_PLUS_STUN)
                {
                    ++abilityWeigth;
                }


            }

        }
        return abilityWeigth;
    }

}
