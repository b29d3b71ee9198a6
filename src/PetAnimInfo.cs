using UnityEngine;

// A pet animation clip and what it is played for; PlayRatio weighs it among the clips of one type.
[System.Serializable]
public class PetAnimInfo
{
	public enum AnimType
	{
		NONE,
		Idle,
		Stand,
		Spawn,
		Vanishes,
		Travel,
		AbilityIn,
		AbilityLoop,
		AbilityOut,
		CoopAttentionIn,
		CoopAttentionLoop,
		CoopAttentionOut,
		CoopAttentionHoldIn,
		CoopAttentionHoldLoop,
		CoopAttentionHoldOut,
		CoopJumpIn,
		CoopJumpLoop,
		CoopJumpOut,
		CoopJumpBounce,
		MonkeyAttack,
		MonkeyHurt,
		MonkeyLevelUp,
		MonkeySleep,
		MonkeySuperStomp,
		DraraRexCompleted,
		PetFeeding,
		PetLowEnergy
	}

	public AnimType Type = AnimType.NONE;
	public AnimationClip Animation;
	public float PlayRatio = 1f;

	public PetAnimInfo() { }

	// An ability clip becomes the AbilityIn, AbilityLoop or AbilityOut clip of the pet.
	public PetAnimInfo(PetAbilityAnimInfo info)
	{
		Animation = info.Animation;
		PlayRatio = info.PlayRatio;
		switch (info.Type)
		{
			case PetAbilityAnimInfo.AnimType.In: Type = AnimType.AbilityIn; break;
			case PetAbilityAnimInfo.AnimType.Loop: Type = AnimType.AbilityLoop; break;
			case PetAbilityAnimInfo.AnimType.Out: Type = AnimType.AbilityOut; break;
		}
	}
}

// An ability animation clip: the start, the loop or the end of the ability.
[System.Serializable]
public class PetAbilityAnimInfo
{
	public enum AnimType { In, Loop, Out }

	public AnimType Type;
	public AnimationClip Animation;
	public float PlayRatio = 1f;
}
