using System.Collections.Generic;
using UnityEngine;

// The animations of a pet for one personality; NONE entries apply to every personality.
[System.Serializable]
public class PetAnimationBankInfo
{
	public enum PetPersonality { NONE, Serious }

	public PetPersonality PersonalityType = PetPersonality.NONE;
	public List<PetAnimInfo> Animations = new List<PetAnimInfo>();
}

// An animation bank prefab of pets (global or specific to a pet), filled in the inspector.
public class PetAnimationBank : MonoBehaviour
{
	public List<PetAnimationBankInfo> BankList = new List<PetAnimationBankInfo>();

	void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
	}
}
