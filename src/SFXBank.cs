/*
 * Holds lists of sound-effect prefabs keyed by SFXInfo.SFXType. SFXInfo entries come from the
 * serialized SFXs list or from the constructor, which converts an ability entry. Awake copies them
 * into a dictionary and then empties the list, and GetObject looks up a type by key and returns
 * null when it is absent.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SFXInfo 
{
	public enum SFXType
	{
		CoopChainIn,
		CoopChainLoop,
		CoopChainOut,
		CoopJumpIn,
		CoopJumpLoop,
		CoopJumpOut,
		CoopSwitchIn,
		CoopSwitchLoop,
		CoopSwitchOut,
		Idle,
		Spawn,
		Stand,
		Vanishes,
		GiftXP,
		LevelUp,
		MonkeyAttack,
		MonkeyHurt,
		MonkeyLevelUp,
		DraraRexCompleted,
		MonkeySleep,
		MonkeySuperStomp,
		CoopJumpBounce,
		AbilityIn,
		AbilityLoop,
		AbilityOut,
		Eat,
		StandLowHealth,
		ArenaHitSmall,
		ArenaHitLarge,
		ArenaHeal,
		ArenaStun,
		ArenaTaunt,
		ArenaHideIN,
		ArenaHideOUT,
		ArenaDeathIN,
		ArenaDeathOUT,
		ArenaDodge,

		// try to add new ones above this line.
		NONE
	};

	public 	SFXInfo.SFXType			Type;
	public List<Object>				PrefabObject;

	public SFXInfo(SFXAbilityInfo info)
	{
		PrefabObject = info.PrefabObject;
		// Ability In, Loop and Out map to AbilityIn, AbilityLoop and AbilityOut, and any other
		// value falls back to NONE. PrefabObject holds the same list reference as info and is not
		// a copy.
		switch ( info.Type )
		{
			case SFXAbilityInfo.SFXType.In:
				Type = SFXInfo.SFXType.AbilityIn;
				break;
			case SFXAbilityInfo.SFXType.Loop:
				Type = SFXInfo.SFXType.AbilityLoop;
				break;
			case SFXAbilityInfo.SFXType.Out:
				Type = SFXInfo.SFXType.AbilityOut;
				break;
			default:
				Type = SFXType.NONE;
				break;
		}
	}
}

public class SFXBank : MonoBehaviour
{
	public string 							Name;
	public List<SFXInfo> 					SFXs = new List<SFXInfo>();

	private Dictionary<SFXInfo.SFXType, List<Object>>	_objectMap				= new Dictionary<SFXInfo.SFXType, List<Object>>();
	public Dictionary<SFXInfo.SFXType, List<Object>>	ObjectMap				{ get { return _objectMap; } }

	private void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
		_objectMap.Clear();

		foreach ( SFXInfo sfx in SFXs )
		{
			// The first entry for a type wins. A later duplicate, such as a second Spawn entry, is
			// skipped, and its prefabs are lost when SFXs is cleared.
			if ( _objectMap.ContainsKey( sfx.Type ) == false )
			{
				_objectMap.Add( sfx.Type, sfx.PrefabObject );
			}
		}

		// We will not be needed this list once 
		// the information is fully loaded into a dictionary
		// so let's clean it up
		SFXs.Clear();
	}

	public List<Object> GetObject(SFXInfo.SFXType type)
	{
		return _objectMap.ContainsKey(type) ? _objectMap[type] : null;	
	}

	
}
