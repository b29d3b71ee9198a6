/*
 * Inspector-editable table that pairs sound tags with prefab names.
 */
using System;
using UnityEngine;
[Serializable]
public class UISound
{
	public string SoundTag;

	public string PrefabName;
}

public class UISoundsList : MonoBehaviour
{
	public UISound[] SoundList;
}
