using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class manages sound banks of type SFX.
/// </summary>
public class SFXBankManager: BankManager
{
	// Awake
	protected override void Awake()
	{
		// Create the singleton
		GameFlow.SFXBankManager = this;

		// BankManger's Awake
		base.Awake();
	}
	
	// OnEnable
	void OnEnable()
	{
		GameFlow.SFXBankManager = this;
	}

	void OnDisable()
	{
		// While this manager is disabled, code that reaches it through GameFlow finds null.
		// OnEnable registers it again.
		GameFlow.SFXBankManager = null;
	}

	/// <summary>
	/// Banks are checked in _objectBanks enumeration order, and the first one that maps the type
	/// wins. When no bank maps it, a warning is logged and null is returned.
	/// </summary>
	public List<Object> GetBankObject(SFXInfo.SFXType type)
	{
		List<Object> SFXObject = null;

		// Browse the banks to find the corresponding object
		foreach(KeyValuePair<string, GameObject>kvp in _objectBanks)
		{
			// Load the sound bank
			if(kvp.Value != null)
			{
				SFXBank bank = kvp.Value.GetComponent<SFXBank>() as SFXBank;
				
				if(bank != null)
				{
					SFXObject = bank.GetObject(type);
					if(SFXObject != null)
					{
						break;
					}
				}
			}
		}

		// If we were unable to find the object
		if(SFXObject == null)
		{
			GameFlow.LogWarning("Failure getting object bank: " + type + ".");
		}

		return SFXObject;
	}

}
