using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

// The ability animations of one pet ability type.
[System.Serializable]
public class PetAbilityAnimationBankInfo
{
	public PetAbilityType AbilityType = PetAbilityType.eNONE;
	public List<PetAbilityAnimInfo> Animations = new List<PetAbilityAnimInfo>();
}

// An animation bank prefab of pet abilities, filled in the inspector.
public class PetAbilityAnimationBank : MonoBehaviour
{
	public List<PetAbilityAnimationBankInfo> BankList = new List<PetAbilityAnimationBankInfo>();

	void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
	}
}
