/*
 * Base for the monkey's states: on entry it plays the state's clip through a single AudioSource,
 * which Awake adds if the object has none. Subclasses can block the entry sound by overriding
 * CanPlayStateSound.
 */
using UnityEngine;

public class MonkeyBlastState : MinigameState
{
	public AudioClip stateAudioClip;
	public bool stateAudioLoop;
	public float stateAudioVolume = 1f;

	private AudioSource _audioSource;
	private float _audioStopTime;
	private bool _audioLooping;

	public void Awake()
	{
		_audioSource = GetComponent<AudioSource>();

		if (_audioSource == null)
		{
			_audioSource = gameObject.AddComponent<AudioSource>();
		}
	}

	protected virtual bool CanPlayStateSound()
	{ 
		return true; 
	}

	public override void In()
	{
		base.In();
		PlayStateSound();
	}

	protected void PlayStateSound()
	{
		PlaySound(stateAudioClip, stateAudioVolume, stateAudioLoop, true);
	}

	protected void PlaySound(AudioClip audioClip, float volume, bool loop = false, bool stateSound = false)
	{
		// The global SFX switch is checked first, then the state-sound veto, then a missing clip;
		// any of them skips playback without an error.
		if (GameFlow.SFXOff) return;

		Debug.Log("Attempting to play sound");
		if(stateSound && ! CanPlayStateSound()) return;
		if (audioClip == null) return;
		Debug.Log("Playing sound " + audioClip.name);

		// A looping clip takes over the source's clip, while one-shots play on top of it without
		// replacing it.
		if (loop)
		{
			_audioSource.loop = true;
			_audioSource.volume = volume;
			_audioSource.clip = audioClip;
			_audioSource.Play();
			_audioLooping = true;
		}
		else
		{
			_audioSource.PlayOneShot(audioClip, volume);
			_audioLooping = false;
		}
	}

	protected void StopSound()
	{
		if (_audioSource.isPlaying)
		{
			_audioSource.Stop();
		}
	}
}
