/*
 * Pairs an animation clip with a sound prefab name; Serializable lets Unity store it.
 */
using System;
using UnityEngine;

[Serializable]
public class EmotionStucture
{
    public AnimationClip Anim;
    public string SoundPrefabName;
}
