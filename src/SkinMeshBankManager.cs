using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class manages banks of skin meshes.
/// </summary>
public class SkinMeshBankManager: BankManager
{
	// Awake
	protected override void Awake()
	{
		// Create the singleton
		GameFlow.SkinMeshBankManager = this;

		// BankManger's Awake
		base.Awake();
	}

	void OnEnable()
	{
		// Make sure we are set ...
		GameFlow.SkinMeshBankManager = this;
	}

	void OnDisable()
	{
		// While this manager is disabled, code that reaches it through GameFlow finds null.
		GameFlow.SkinMeshBankManager = null;
	}

	/// <summary>
	/// The name is matched without regard to case, and the first bank holding it wins. When no bank
	/// holds it, a warning is logged and null is returned.
	/// </summary>
	public Object GetBankObject(string objectName)
	{
		Object skinMeshObjectName = null;

		// Browse the banks to find the corresponding object
		foreach(KeyValuePair<string, GameObject>kvp in _objectBanks)
		{
			// Load the sound bank
			if(kvp.Value != null)
			{
				SkinMeshBank bank = kvp.Value.GetComponent<SkinMeshBank>() as SkinMeshBank;
				
				if(bank != null)
				{
					skinMeshObjectName = bank.GetObject(objectName);
					if(skinMeshObjectName != null)
					{
						break;
					}
				}
			}
		}

		// If we were unable to find the object
		if(skinMeshObjectName == null)
		{
			GameFlow.LogWarning("Failure getting object bank: " + objectName + ".");
		}

		return skinMeshObjectName;
	}
	
}
