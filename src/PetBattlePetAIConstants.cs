/*
 * Integer ids for ability types and targeting modes, compared against abilityTypeId and
 * abilityTargetId in the card component's effect and scoring code.
 */
using UnityEngine;

public class PetBattlePetAIConstants
{
    //Refer XML file for these constants
    public static int DIRECT_ATTACK = 1;
    public static int DIRECT_HEAL = 2;
    /// <summary>
    /// The heal-over-time id is negative and lies outside the positive range of the other type ids.
    /// </summary>
    public static int HEAL_OVER_TIME = -1;
    public static int DAMAGE_SHIELD_AOE = 3;
    public static int HIDE = 4;
    public static int SHEILD = 5;
    public static int STUN = 6;
    public static int AOE_STUN = 7;
    public static int DAMAGE_PLUS_STUN = 8;
    public static int AOE_DAMAGE = 9;
    public static int AOE_DMG = 9;

    /// <summary>
    /// Target ids share values 1 and 2 with ability type ids but are only compared against
    /// abilityTargetId.
    /// </summary>
    public static int SINGLE_ENEMY_PET = 1;
    public static int SINGLE_FRIENDLY_PET = 2;
    public static int ALL_FRIENDLY_PETS = 3;
    public static int ALL_ENEMY_PETS = 4;
}
