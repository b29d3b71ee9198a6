/*
 * Serialized data only: each entry links a pet battle ability type and index to its list of
 * ability sound effects, and no lookup or loading happens here.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PetBattleAbilitySFXBankInfo 
{
	public PetBattleArena.PetBattleAbilityType					AbilityType;
	public PetBattleArena.PetBattleAbilityIndex					AbilityIndex;
	public List<SFXAbilityInfo> 								SFXs = new List<SFXAbilityInfo>();
}

public class SFXPetBattleAbilityBank : MonoBehaviour
{
	public List<PetBattleAbilitySFXBankInfo> BankList = new List<PetBattleAbilitySFXBankInfo>();
}
