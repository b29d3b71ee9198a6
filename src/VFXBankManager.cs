using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class manages Visual Effects.
/// </summary>
public class VFXBankManager: BankManager
{
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		// Create the singleton
		GameFlow.VFXBankManager = this;

		// BankManger's Awake
		base.Awake();
	}

	/// <summary>
	/// This function is called by Unity when the object becomes 
	/// enabled and active.
	/// </summary>
	void OnEnable()
	{
		// Make sure we are set ...
		GameFlow.VFXBankManager = this;
	}

	/// <summary>
	/// This function is called when the MonoBehaviour becomes disabled.
	/// </summary>
	void OnDisable()
	{
		// While this manager is disabled, code that reaches it through GameFlow finds null.
		GameFlow.VFXBankManager = null;
	}	

	/// <summary>
	/// The first bank, in _objectBanks enumeration order, that maps the type wins. A bank whose
	/// downloads are still pending has an empty map, so the result can come from a later bank or be
	/// null, with a warning logged.
	/// </summary>
	public List<Object> GetBankObject(VFXInfo.VFXType type)
	{
		List<Object> VFXObject = null;

		// Browse the banks to find the corresponding object
		foreach(KeyValuePair<string, GameObject>kvp in _objectBanks)
		{
			// Load the sound bank
			if(kvp.Value != null)
			{
				VFXBank bank = kvp.Value.GetComponent<VFXBank>() as VFXBank;
				
				if(bank != null)
				{
					VFXObject = bank.GetObject(type);
					if(VFXObject != null)
					{
						break;
					}
				}
			}
		}

		// If we were unable to find the object
		if(VFXObject == null)
		{
			GameFlow.LogWarning("Failure getting object bank: " + type + ".");
		}

		return VFXObject;		
	}
}
