using UnityEngine;

/// <summary>
/// Loops an ambient clip near the local player, scaling volume by distance and stopping while the
/// player is underwater.
/// </summary>
[AddComponentMenu("Audio/LocalAmbientController")]
[RequireComponent(typeof(AudioSource))]
public class LocalAmbientController : MonoBehaviour
{
	private AvatarPhysic		_avatarPhys;
	private float				_defaultVolume;
	private bool				_playing;
	/// <summary>
	/// Beyond this distance the loop is stopped; inside it the loop plays.
	/// </summary>
	public	float				DistanceStartPlay;
	/// <summary>
	/// At or inside this distance the volume stays at full default; between it and
	/// DistanceStartPlay it ramps linearly.
	/// </summary>
	public	float				DistanceSetVolume;

	public void Awake()
	{
		// Looping is required because Update only calls Play once per entry into range, tracked by
		// _playing.
		audio.loop = true;
		audio.playOnAwake = false;
		audio.mute = GameFlow.SFXOff;

		// Unsubscribed in OnDestroy so the static events do not keep calling a destroyed
		// component.
		GameFlow.PlayerInstantiated += PlayerInstantiated;
		GameFlow.SFXOffChanged += SFXOffChanged;
	}

	private void OnDestroy()
	{
		GameFlow.PlayerInstantiated -= PlayerInstantiated;
		GameFlow.SFXOffChanged -= SFXOffChanged;
	}

	// called when a player object is instantiated locally
	private void PlayerInstantiated(bool isIntantiated)
	{
		if (isIntantiated)
		{		
			AvatarController ctlr = GameFlow.Player.GetComponent<AvatarController>();
			if (ctlr != null)
			{
				_avatarPhys = ctlr.AvatarPhys;
			}
		}
		else
		{
			// the player instance is gone, so we will need to wait for another instance
			_avatarPhys = null;
		}
	}

	private void SFXOffChanged()
	{
		if (audio != null)
		{
			audio.mute = GameFlow.SFXOff;
		}
	}

	public void Start()
	{
		// Captured in Start so the inspector volume is the base for every distance scale applied
		// later.
		_defaultVolume = audio.volume;		
	}

	private bool IsUnderwater()
	{
		return _avatarPhys != null && _avatarPhys.IsUnderwater;
	}

	public void Update()
	{
		// Nothing runs until a player instance has been reported and the player controller exists.
		if (!FindPlayer())
			return;

		if (audio.clip == null)
			return;

		if (IsUnderwater())
		{
			// turn off when underwater
			if (_playing)
			{
			audio.Stop();
			_playing = false;
			}
			return;
		}

		// compute the amount of distance scaling
		float distanceScale = 0.0f;

		// get the distance to the player from the source
		float distance = Vector3.Distance(gameObject.transform.position, GameFlow.PlayerController.transform.position);

		if (distance < DistanceStartPlay)
		{
			distanceScale = 1.0f;

			// if we're closer than the distance to set, don't do any distance scaling
			if (distance > DistanceSetVolume)
			{
				// compute the distance scale
				// need to do a lerp of the volume based on distance
				float distanceRange = DistanceStartPlay - DistanceSetVolume;
				if (distanceRange > 0.0f)
				{
					// Example: start 20, set 5, distance 12.5 gives (20 - 12.5) / 15 = 0.5.
					distanceScale = (DistanceStartPlay - distance) / distanceRange;

					// clamp
					if (distanceScale < 0.0f) distanceScale = 0.0f;
					if (distanceScale > 1.0f) distanceScale = 1.0f;
				}
			}

			// Set every frame while in range, so changes to the global adjustment apply
			// immediately.
			audio.volume = _defaultVolume * distanceScale * GameFlow.VOVolumeAdjustment;

			// play it if it's not playing yet
			if (!_playing)
			{
				audio.Play();
				_playing = true;
			}

		}
		else
		{
			// turn off
			if (_playing)
			{
				audio.Stop();
				_playing = false;
			}
		}

		// notify the playercontroller
		lock (GameFlow.PlayerController.LocalAmbientCloseScales)
		{
			// Written every frame, including 0 when out of range, so the player controller always
			// sees a current value for this source.
			GameFlow.PlayerController.LocalAmbientCloseScales[this] = distanceScale;
		}


	}

	private bool FindPlayer()
	{
		return _avatarPhys != null && GameFlow.PlayerController != null;
	}

	private void OnApplicationQuit()
	{
		if (audio.clip != null) 
		{
			audio.Stop();
		}

		// Destroying here makes sure the loop does not keep sounding during shutdown.
		Destroy(gameObject);
	}
}
