/*
 * Resolves one pet's ability use in a card battle and scores candidate abilities for the AI.
 * ApplyAbilityAndCheckIfDead first advances durations and heal-over-time ticks on the friendly
 * cards. It then gates on this pet's cooldown and accuracy, and applies the effect to the target
 * pet, the friendly cards or the opponent cards depending on the ability type. Finally it marks
 * the target dead at zero health. CalculateAbilityStrengthForRound returns a small integer score
 * from the ability's targeting and type and the target's shield and health, without changing
 * state. Each card holds its own PetBattlePet, made in AddCardDetails, plus a weight.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetBattlePetAICardComponent : MonoBehaviour
{
    public bool IsOffensive;

    [SerializeField]
    private float _cardWeight;

    [SerializeField]
    private PetBattlePetAIXML.PetBattlePet _petBattlePet;

    public void ApplyAbilityAndCheckIfDead(PetBattlePetAIXML.PetBattlePet appliedOnPet, PetBattlePetAIXML.PetBattlePetAbility abilityUsed, List<PetBattlePetAICardComponent> friendlyCards, List<PetBattlePetAICardComponent> opponentCards)
    {
        // Durations advance on every call, even when the use is then rejected for cooldown or a
        // missed accuracy roll.
        UpdateDurationAndCooldowns(friendlyCards, opponentCards);
        if (_petBattlePet.cooldownRoundsLeft > 0)
        {
            Debug.Log("abilityUsed : " + abilityUsed.abilityDisplayName + " is still cooling down");
            return;
        }
        int cooldownRoundsLeft = _petBattlePet.cooldownRoundsLeft;
        // The cooldown starts before the accuracy roll, so a miss still puts the pet on cooldown.
        if (abilityUsed.cooldownRounds > 0)
            _petBattlePet.cooldownRoundsLeft = abilityUsed.cooldownRounds;

        int random;

        // Area types skip this single roll and instead roll once per target inside their own loops
        // below.
        if (
                abilityUsed.abilityTypeId != PetBattlePetAIConstants.DAMAGE_SHIELD_AOE &&
                abilityUsed.abilityTypeId != PetBattlePetAIConstants.AOE_STUN &&
                abilityUsed.abilityTypeId != PetBattlePetAIConstants.DAMAGE_PLUS_STUN &&
                abilityUsed.abilityTypeId != PetBattlePetAIConstants.AOE_DAMAGE &&
                abilityUsed.abilityTypeId != PetBattlePetAIConstants.AOE_DMG
            )
        {
            // Integer Random.Range excludes its upper bound, giving 0 to 100; with accuracy 90,
            // rolls 0 to 90 hit (91 of 101 outcomes) and 91 to 100 miss.
            random = Random.Range(0, 101);
            if (random > _petBattlePet.accuracy)
            {
                Debug.Log("Accuracy miss by : " + _petBattlePet.petName + " random : " + random);
                return;
            }
        }

        
        if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.DIRECT_ATTACK)
        {
            // Shield, damage shield and hiding are tested in that order, and any of them cancels
            // the hit; these returns also skip the durationRoundsLeft reset and the death check at
            // the end.
            if (appliedOnPet.shieldOnDuration > 0)
            {
                return;
            }
            if (appliedOnPet.damageShieldOnDuration > 0)
            {
                _petBattlePet.health -= 10; //each enemy has shield so -> this pet will get back damage
                return;
            }
            if (appliedOnPet.hidingDuration > 0)
            {
                return;
            }
            appliedOnPet.health -= abilityUsed.damageValue;
        }
        else if (cooldownRoundsLeft <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.DIRECT_HEAL)
        {
            // The check happens before adding, so health can end above maxHealth: 95 of 100 plus a
            // heal of 20 gives 115.
            if (_petBattlePet.health < _petBattlePet.maxHealth)
            {                
                _petBattlePet.health += abilityUsed.healthValue;
            }
        }
        else if (cooldownRoundsLeft <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.HEAL_OVER_TIME)
        {
            // Besides this immediate heal, the durationRoundsLeft set at the end lets
            // UpdateDurationAndCooldownsForPets add healthValue again on later ticks while rounds
            // remain.
            if (_petBattlePet.health < _petBattlePet.maxHealth)
            {
                _petBattlePet.health += abilityUsed.healthValue;
            }
        }        
        else if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.DAMAGE_SHIELD_AOE)
        {
            for (int i = 0; i < friendlyCards.Count; i++)
            {
                if (cooldownRoundsLeft > 0)
                {
                    continue;
                }

                // Each friendly card gets its own roll against this pet's accuracy; a hit only
                // sets damageShieldOnDuration and deals no damage.
                random = Random.Range(0, 101);
                if (random > _petBattlePet.accuracy)
                {
                    Debug.Log("DAMAGE_SHIELD_AOE miss on " + friendlyCards[i].GetPetBattlePet().petName);
                    continue;
                }
                friendlyCards[i].GetPetBattlePet().damageShieldOnDuration = abilityUsed.durationRounds;
            }
        }
        else if (appliedOnPet.hidingDuration <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.HIDE)
        {
            // An active hide is not extended; a repeat HIDE then matches no branch and only resets
            // durationRoundsLeft below. SHEILD behaves the same way.
            appliedOnPet.hidingDuration = abilityUsed.durationRounds;
        }
        else if (appliedOnPet.shieldOnDuration <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.SHEILD)
        {
            appliedOnPet.shieldOnDuration = abilityUsed.durationRounds;
        }
        else if (cooldownRoundsLeft <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.STUN)
        {
            // A new stun overwrites whatever stun rounds the target had left.
            appliedOnPet.stunnedDuration = abilityUsed.durationRounds;
        }
        else if (cooldownRoundsLeft <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_STUN)
        {
            for (int i = 0; i < opponentCards.Count; i++)
            {                
                // Each opponent is rolled for separately, so an area stun can land on some
                // opponents and miss others.
                random = Random.Range(0, 101);
                if (random > _petBattlePet.accuracy)
                {
                    Debug.Log("AOE STUN miss on " + opponentCards[i].GetPetBattlePet().petName);
                    continue;
                }
                opponentCards[i].GetPetBattlePet().stunnedDuration = abilityUsed.durationRounds;
            }
        }
        else if (cooldownRoundsLeft <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.DAMAGE_PLUS_STUN)
        {
            for (int i = 0; i < opponentCards.Count; i++)
            {
                random = Random.Range(0, 101);
                if (random > _petBattlePet.accuracy)
                {
                    Debug.Log("DAMAGE_PLUS_STUN miss on " + opponentCards[i].GetPetBattlePet().petName);
                    continue;
                }                
                // On a hit, both the damage and the stun land; on a miss, neither does.
                opponentCards[i].GetPetBattlePet().health -= abilityUsed.damageValue;
                opponentCards[i].GetPetBattlePet().stunnedDuration = abilityUsed.durationRounds;
            }
        }
        else if (cooldownRoundsLeft <= 0 && (abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_DAMAGE || abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_DMG))
        {
            for (int i = 0; i < opponentCards.Count; i++)
            {
                random = Random.Range(0, 101);
                if (random > _petBattlePet.accuracy)
                {
                    Debug.Log("AOE_DAMAGE miss on " + opponentCards[i].GetPetBattlePet().petName);
                    continue;
                }  
                opponentCards[i].GetPetBattlePet().health -= abilityUsed.damageValue;
            }
        }
        // Reached by every use that passed the cooldown and accuracy gates and did not leave early
        // through the direct-attack branch.
        abilityUsed.durationRoundsLeft = abilityUsed.durationRounds;

        // Only appliedOnPet is clamped to 0 and flagged; pets hit by the area loops above are not
        // checked here.
        if (appliedOnPet.health <= 0)
        {
            appliedOnPet.health = 0;
            appliedOnPet.isDead = true;
        }
    }

    /// <summary>
    /// Scores an ability by adding and subtracting one-point bonuses. Example: an AOE_DAMAGE use
    /// targeting all enemies with damage 10, against an unshielded enemy at health 8, gets +1 for
    /// area, +1 for damage, +1 for the area type and +1 for being lethal, for a total of 4.
    /// </summary>
    public int CalculateAbilityStrengthForRound(PetBattlePetAIXML.PetBattlePet appliedOnPet, PetBattlePetAIXML.PetBattlePetAbility abilityUsed)
    {
        int abilityStrength = 0;

        //extra healthvalue to see current ih health is less than this value
        int dangerHealth = 30;

        // While this pet is on cooldown, every ability scores 0.
        if (_petBattlePet.cooldownRoundsLeft > 0)
        {
            return abilityStrength;
        }
        //if ability is AOE or self increase ability strength
        if (abilityUsed.abilityTargetId != PetBattlePetAIConstants.SINGLE_ENEMY_PET &&
            abilityUsed.abilityTargetId != PetBattlePetAIConstants.SINGLE_FRIENDLY_PET)
        {
            // Any target id other than the two single-pet ids, such as ALL_ENEMY_PETS, earns this
            // point.
            abilityStrength++;
        }

        //if ability is for self, then-->
        if (appliedOnPet == _petBattlePet)
        {
            // A heal only scores when the pet is below full health.
            if (abilityUsed.healthValue > 0 && appliedOnPet.maxHealth != appliedOnPet.health)
            {
                abilityStrength++;
            }
            if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.HIDE)
            {
                abilityStrength++;
            }
            if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.SHEILD)
            {
                abilityStrength++;
            }
            // For example, health 25 gives -5 here, so the ability gets +2.
            int health = _petBattlePet.health - dangerHealth;
            if (health <= 0)
            {
                abilityStrength += 2;
            }
        }
        else //if skill being applied to opponent, the ability should cause damage or should make opponent miss a chance, else worthless
        {
            if (abilityUsed.damageValue > 0)
            {
                abilityStrength++;
            }

            // An unshielded STUN or AOE_STUN earns a point here and another in the check further
            // down, 2 in total.
            if (appliedOnPet.shieldOnDuration <= 0)
            {
                if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.STUN ||
                    abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_STUN ||
                    abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_DMG ||
                    abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_DAMAGE)
                {                    
                    abilityStrength++;
                }
            }

            // Health 20 against damage 25 gives -5, which counts as lethal; with damageValue 0
            // this only adds a point when health is already 0 or less.
            if (appliedOnPet.shieldOnDuration <= 0 && (appliedOnPet.health - abilityUsed.damageValue) <= 0)
            {
                abilityStrength++;
            }
            // Any shielded target costs a point, except for DAMAGE_SHIELD_AOE, which instead gets
            // +2 when the target is unshielded.
            if (appliedOnPet.shieldOnDuration > 0 && abilityUsed.abilityTypeId != PetBattlePetAIConstants.DAMAGE_SHIELD_AOE)
            {
                abilityStrength--;
            }

            if (appliedOnPet.shieldOnDuration <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.DAMAGE_SHIELD_AOE)
            {
                abilityStrength += 2;
            }

            if (appliedOnPet.shieldOnDuration <= 0)
            {
                if (abilityUsed.abilityTypeId == PetBattlePetAIConstants.STUN || 
                    abilityUsed.abilityTypeId == PetBattlePetAIConstants.AOE_STUN)
                {
                    abilityStrength++;
                }
            }

            if (appliedOnPet.shieldOnDuration <= 0 && abilityUsed.abilityTypeId == PetBattlePetAIConstants.DAMAGE_PLUS_STUN)
            {
                abilityStrength++;
            }            
        }
        return abilityStrength;
    }

    #region COOLDOWN AND DURATION
    public void UpdateDurationAndCooldowns(List<PetBattlePetAICardComponent> friendlyCards, List<PetBattlePetAICardComponent> opponentCards)
    {
        UpdateDurationAndCooldownsForPets(friendlyCards);
    }

    private void UpdateDurationAndCooldownsForPets(List<PetBattlePetAICardComponent> petBattleCards)
    {
        for (int i = 0; i < petBattleCards.Count; i++)
        {
            // Pet durations are lowered first, then each ability's; the heal-over-time check runs
            // after that ability's decrement, and its heal is not capped at maxHealth.
            petBattleCards[i].GetPetBattlePet().DecrementDurations();

            for (int j = 0; j < petBattleCards[i].GetPetBattlePet().abilities.Count; j++)
            {
                var abilityUsed = petBattleCards[i].GetPetBattlePet().abilities[j];
                abilityUsed.DecrementDurations();
                if (abilityUsed.abilityTypeId ==  PetBattlePetAIConstants.HEAL_OVER_TIME && abilityUsed.durationRoundsLeft > 0)
                {
                    petBattleCards[i].GetPetBattlePet().health += abilityUsed.healthValue;
                }
            }
        }
    }

    #endregion COOLDOWN AND DURATION

    public void AddCardDetails(PetBattlePetAIXML.PetBattlePet petBattlePet, float cardWeight)
    {
        // Stores a new PetBattlePet built from the given one rather than the given instance, so
        // battle changes go to this card's pet object.
        _petBattlePet = new PetBattlePetAIXML.PetBattlePet(petBattlePet);  
        _cardWeight = cardWeight;
    }    

    //calculate the offensiveness of card -> this helps to create cards weights in early rounds of match  
    public float GetCardOffensiveness()
    {
        // Computed on each call from the pet rather than stored like the card weight.
        float weight = PetBattlePetAICardWeight.CalculateAllAbilitiesOffensiveness(_petBattlePet);        
        return weight;
    }

    public float GetCardWeight()
    {
        return _cardWeight;
    }

    public PetBattlePetAIXML.PetBattlePet GetPetBattlePet()
    {
        return _petBattlePet;
    }

    public List<PetBattlePetAIXML.PetBattlePetAbility> GetPetAbilities()
    {
        // Returns the pet's own list, so changes made by callers affect this card's pet.
        return _petBattlePet.abilities;
    }
}
