/*
 * Serializable link from an item effect type to its VFX and sound names.
 */
using A2m.Server;
using System;

[Serializable]
public class EnemyStatusEffect
{
	public ItemEffectType Type;
	public string FXName;
	public string SFXName;
}
