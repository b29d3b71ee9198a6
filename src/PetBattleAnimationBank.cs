using System.Collections.Generic;
using UnityEngine;

// The pet battle animations played for one arena event.
[System.Serializable]
public class PetBattleAnimationBankInfo
{
	public PetBattleArena.PetBattleGlobalType GlobalType;
	public List<PetAnimInfo> Animations = new List<PetAnimInfo>();
}

// The arena animation bank prefab of a pet, filled in the inspector.
public class PetBattleAnimationBank : MonoBehaviour
{
	public List<PetBattleAnimationBankInfo> BankList = new List<PetBattleAnimationBankInfo>();

	void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
	}
}

// The arena animations of one ability slot of a pet.
[System.Serializable]
public class PetBattleAbilityAnimationBankInfo
{
	public PetBattleArena.PetBattleAbilityIndex AbilityIndex;
	public List<PetAbilityAnimInfo> Animations = new List<PetAbilityAnimInfo>();
}

// The arena ability animation bank prefab of a pet, filled in the inspector.
public class PetBattleAbilityAnimationBank : MonoBehaviour
{
	public List<PetBattleAbilityAnimationBankInfo> BankList = new List<PetBattleAbilityAnimationBankInfo>();

	void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
	}
}
