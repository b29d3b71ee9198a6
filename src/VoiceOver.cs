using UnityEngine;

// Put on the main object of a voice-over bundle: the clip that VoiceOverController plays.
public class VoiceOver : MonoBehaviour
{
	public AudioClip VOAudioClip;
}
