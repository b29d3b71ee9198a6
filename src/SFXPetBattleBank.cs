using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Object could be of any type.
/// We used Object so we can have a pointer on it.
/// Not sure that copying the object (like for a struct for example)
/// would allow us to find the original object by reference.
/// Called object for lisibility. 
/// </summary>

[System.Serializable]
public class PetBattleSFXBankInfo 
{
	public PetBattleArena.PetBattleGlobalType					GlobalType;
	public List<SFXAbilityInfo> 								SFXs = new List<SFXAbilityInfo>();
}

public class SFXPetBattleBank : MonoBehaviour
{
	public List<PetBattleSFXBankInfo> BankList = new List<PetBattleSFXBankInfo>();

	private Dictionary<PetBattleArena.PetBattleGlobalType, List<Object>> _objectMap = new Dictionary<PetBattleArena.PetBattleGlobalType, List<Object>>();
	public Dictionary<PetBattleArena.PetBattleGlobalType, List<Object>> ObjectMap { get { return _objectMap; } }

	/// <summary>
	/// Unlike SFXBank, BankList is kept after the map is built.
	/// </summary>
	void Awake()
	{
		//Keep the banks persistent
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;

		// Setup the object map
		_objectMap.Clear();

		// Entries with no sounds are skipped. Only the first sound of each entry is mapped, and
		// the rest of its list is ignored. For a repeated GlobalType, the first non-empty entry
		// wins.
		foreach ( PetBattleSFXBankInfo info in BankList )
		{
			if ( info.SFXs.Count == 0 )
			{
				continue;
			}

			// Take the first one of the list and create a map which can find its corresponding object
			SFXAbilityInfo sfx = info.SFXs[ 0 ];

			if ( _objectMap.ContainsKey( info.GlobalType ) == false )
			{
				_objectMap.Add( info.GlobalType, sfx.PrefabObject );
			}
		}
	}

	/// <summary>
	/// Get the SFX objects mapped to the global type.
	/// </summary>
	/// <param name="type">Global type.</param>
	public List<Object> GetObject(PetBattleArena.PetBattleGlobalType type)
	{
		// Returns null when the global type has no mapped entry.
		return _objectMap.ContainsKey(type) ? _objectMap[type] : null;	
	}
}
