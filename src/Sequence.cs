/*
 * Serializable settings for one animation step: clip, repetition count, loop flag and message.
 */
using UnityEngine;
using System;

[Serializable()]
public class Sequence
{
	public int RepetitionCount = 1;
	public AnimationClip Animation;
	public bool Loop;
	public string Message;
}
