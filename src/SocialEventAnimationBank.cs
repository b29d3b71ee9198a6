/*
 * Serializable clip names for one phase: the entry clip, the repeating loop and the exit clip.
 */
using UnityEngine;

[System.Serializable]
public class SocialEventAnimationBank
{
	public string InAnimationClip;
	public string LoopAnimationClip;
	public string OutAnimationClip;
}
