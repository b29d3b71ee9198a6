using UnityEngine;

// A sound and the volume it is played at, set in the inspector.
[System.Serializable]
public class SfxVfxPair
{
	public AudioClip sfx;
	public float volume = 1f;
}
