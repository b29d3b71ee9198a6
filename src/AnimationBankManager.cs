using System.Collections.Generic;
using picoLib;
using UnityEngine;

// Manages the animation banks; a clip is found by its bank name in any loaded bank.
public class AnimationBankManager : BankManager
{
	protected override void Awake()
	{
		GameFlow.AnimationBankManager = this;
		base.Awake();
	}

	void OnEnable()
	{
		GameFlow.AnimationBankManager = this;
	}

	void OnDisable()
	{
		GameFlow.AnimationBankManager = null;
	}

	// The first bank holding the name wins; null with a warning when none does.
	public AnimationClip GetBankObject(string animName)
	{
		foreach (KeyValuePair<string, GameObject> kvp in _objectBanks)
		{
			AnimationBank bank = kvp.Value != null ? kvp.Value.GetComponent<AnimationBank>() : null;
			AnimationClip clip = bank != null ? bank.GetAnimation(animName) : null;
			if (clip != null)
			{
				return clip;
			}
		}
		GameFlow.LogWarning("Failure getting animation from banks: " + animName + ".");
		return null;
	}
}
