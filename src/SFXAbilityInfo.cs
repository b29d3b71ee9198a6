using System.Collections.Generic;
using UnityEngine;

// A sound of an ability: played at its start, in its loop or at its end.
[System.Serializable]
public class SFXAbilityInfo
{
	public enum SFXType { In, Loop, Out }

	public SFXType Type;
	public List<Object> PrefabObject = new List<Object>();
}
