/*
 * Plain record tying an animation ID to a named, optionally looping sound.
 */
using UnityEngine;

public class SoundStructure
{
	public int		AnimationID;
	public GameObject Sound;
	public string	SoundName;
	public bool		Looping;
}
