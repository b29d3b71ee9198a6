using System.Collections.Generic;
using UnityEngine;

// The sounds of one pet ability type.
[System.Serializable]
public class PetAbilitySFXBankInfo
{
	public A2m.Server.PetAbilityType AbilityType;
	public List<SFXAbilityInfo> SFXs = new List<SFXAbilityInfo>();
}

// A sound bank prefab of pet abilities, filled in the inspector.
public class SFXAbilityBank : MonoBehaviour
{
	public List<PetAbilitySFXBankInfo> BankList = new List<PetAbilitySFXBankInfo>();

	void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
	}
}
