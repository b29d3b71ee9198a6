using System;
using UnityEngine;

[Serializable]
public class RandomAudioClip
{
    public AudioClip Sound;

    //If only one sound in the array set this field at 0 or -1
    public float Percentage = 1;
}

/// <summary>
/// The sound script should be on all components in the sound pool.
/// It contain a list of sound with a percentage.
/// When a sound will be played, the sound system will pick one of these sounds
/// to be played
/// </summary>
[AddComponentMenu("Audio/SoundScript")]
[RequireComponent(typeof(AudioSource))]
public class SoundScript : PoolObject
{
#pragma warning disable 0649
    public RandomAudioClip[] AudioClips;
    public bool Killable = true;
    public bool FadeEffect; 
    public float FadeInTime;
    public float FadeOutTime; 
    public bool PlayFromStart;
    public float MinPitch = 1.0f;
    public float MaxPitch = 1.0f;
    public float PitchModifier = 1.0f;
    private SoundController _soundController;
    private bool _isSoundFinished;
    private float _audioClipLenght;
    private AudioSource _audioSource;
    private float _defaultVolume;
    private float _defaultPitch = -1;
    private bool _fadeInDone;
    private bool _fadeOut;
    private float _forcedAudioVolume = -1;
    private AudioClip _lastClipPlayed;
    private float[] _configuredPercentages;
    public int PoolMaxInstance = 1;
#pragma warning restore 0649

    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
        _defaultVolume = _audioSource.volume;
        _audioSource.Stop();
        enabled = true;
        // Pooled instances start inactive; a PoolMaxInstance of -1 marks a standalone dynamic
        // sound that plays immediately.
        gameObject.active = false;

        if(PoolMaxInstance == -1)
        {
            SetToDynamicInstance();
            Activate();
        }

        audio.mute = GameFlow.SFXOff;
        GameFlow.SFXOffChanged += SFXOffChanged;
    }

    private void OnDestroy()
    {
        GameFlow.SFXOffChanged -= SFXOffChanged;
    }

    private void SFXOffChanged()
    {
        if (null != this && null != audio)
        {
            audio.mute = GameFlow.SFXOff;
        }
    }

    /// <summary>
    /// Activate a sound instance and play it
    /// </summary>
    public override void Activate()
    {
        // Reactivating a sound that is already playing first deactivates it, which resets the fade
        // state and volume.
        if (gameObject.active)
        {
            Deactivate();
        }
        gameObject.active = true;
        _audioSource.Stop();
        VerifyPercentages();
        _audioSource.clip = ChooseAudioClip();
        if (!IsLooping())
        {
            _audioClipLenght = _audioSource.clip.length;
            _timeHasBeenStarted = Time.time;
        }
        else
        {
            // Loops without a fade are given a 0.1 second fade in and out, so starting and
            // stopping them doesn't click.
            if (!FadeEffect)
            {
                FadeEffect = true;
                FadeInTime = 0.1f;
                FadeOutTime = 0.1f;
            }            
        }
        float percentage = UnityEngine.Random.value; //random from 0 to 1(not included)
        // The pitch is a random blend between the scaled bounds. Example: Min 0.9, Max 1.1,
        // modifier 1 and a random value of 0.5 give a pitch of 1.0.
        _audioSource.pitch = percentage * (MaxPitch * PitchModifier) + (1 - percentage) * (MinPitch * PitchModifier);

        if (FadeEffect)
        {
            // Faded sounds start silent and LateUpdate raises the volume.
            _audioSource.volume = 0;
        }
        
        audio.Play();
        _isSoundFinished = false;
    }

    public void ResetDefaultPitch()
    {
        if(_audioSource != null && _defaultPitch != -1)
            _audioSource.pitch = _defaultPitch;

    }

    /// <summary>
    /// Deactivate a sound instance and free it in the pool
    /// </summary>
    public override void Deactivate()
    {
        _isSoundFinished = true;
        if (gameObject)
        {
            gameObject.active = false;
        }
        _audioSource.Stop();
        if (null != _soundController)
        {
            GameFlow.PoolManager.UnbindTransforms(_boundTransform, transform);
        }

        //instance will deactivate so we need to reset those fields to give it a normal playing state
        _fadeInDone = false;
        _fadeOut = false;
        _audioSource.volume = _defaultVolume;

        if (_dynamicInstance)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Fade effect and determine the end of a sound
    /// Before we had an update script for each sound created
    /// now we have only one global to monitor all the sound in the scene
    /// </summary>
    private void LateUpdate()
    {
        if (gameObject.active)
        {
            if (FadeEffect && !_fadeInDone && IsLooping())
            {
                // Over FadeInTime seconds the volume rises linearly toward the default volume
                // times VOVolumeAdjustment. For example, a 0.1 second fade to 0.8 adds about 8 per
                // second.
                _audioSource.volume += _defaultVolume * Time.deltaTime / FadeInTime * GameFlow.VOVolumeAdjustment;
                if (_audioSource.volume >= _defaultVolume * GameFlow.VOVolumeAdjustment)
                {
                    _audioSource.volume = _defaultVolume * GameFlow.VOVolumeAdjustment;
                    _fadeInDone = true;
                }
            }
            else if (FadeEffect && IsLooping() && _fadeOut)
            {
                _audioSource.volume -= _defaultVolume * Time.deltaTime / FadeOutTime * GameFlow.VOVolumeAdjustment;
                if (_audioSource.volume <= 0)
                {
                    _audioSource.volume = 0;
                    Deactivate();
                }
            }
            else if (!_isSoundFinished && Time.time > _timeHasBeenStarted + _audioClipLenght && !IsLooping())
            {
                _isSoundFinished = true;

                //When you call FindObjectsOfTypeAll from OnDestory, the sound controller might be null,
                //which doesn't remove this sound and cause it to continue playing while it should stop
                if (_soundController)
                {
                    _soundController.DeleteFinishedSound(gameObject.GetInstanceID());
                }
                else
                {
                    Deactivate();
                }
            }
            else if (_forcedAudioVolume != -1)
            {
                _audioSource.volume = _forcedAudioVolume;
            }
            else
            {
                _audioSource.volume = _defaultVolume * GameFlow.VOVolumeAdjustment;
            }
        }
    }

    private bool FindPlayer()
    {
        if (GameFlow.Player != null && GameFlow.PlayerStatus != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Choose a sound clip among the list
    /// </summary>
    /// <returns>The sound clip chosen</returns>
    private AudioClip ChooseAudioClip()
    {
		float clip = UnityEngine.Random.value; //random from 0 to 1(not included)
        float countPct = 0;
        for (int i = 0; i < AudioClips.Length; i++)
        {
            // Picks the first clip whose running weight reaches the random value. For weights 0.5
            // and 0.5 and a value of 0.7, the second clip is chosen.
            countPct += AudioClips[i].Percentage;
            if (countPct >= clip)
            {
                _lastClipPlayed = AudioClips[i].Sound;
                return AudioClips[i].Sound;
            }
        }
        // Falls back to the current clip if the weights sum to less than the random value.
        return _audioSource.clip;
    }

    /// <summary>
    /// Associate this script to a sound controller, mostly for notification when a sound is completed
    /// </summary>
    /// <param name="soundController"></param>
    public void SetSoundController(SoundController soundController)
    {
        _soundController = soundController;
    }

    public bool IsLooping()
    {
        return _audioSource.loop;
    }

    public void FadeOutSound()
    {
        _fadeOut = true;
    }

    /// <summary>
    /// This will verify the total sum of percentage that need to be equals 100
    /// It will also put the percentage of a clip played the last time to 0 in situation
    /// that we have mutltiple clip attached to the sound script.
    /// </summary>
    private void VerifyPercentages()
    {
        float allPct = 0;
        if (null == _configuredPercentages || _configuredPercentages.Length != AudioClips.Length)
        {
            _configuredPercentages = new float[AudioClips.Length];
            for (int j = 0; j < AudioClips.Length; j++)
                _configuredPercentages[j] = AudioClips[j].Percentage;
        }
        for (int i = 0; i < AudioClips.Length; i++)
        {
            RandomAudioClip clip = AudioClips[i];
            if (AudioClips.Length > 1 && null != _lastClipPlayed && clip.Sound.name == _lastClipPlayed.name)
            {
                // The clip played last gets a weight of 0, so a multi-clip sound never repeats the
                // same clip twice in a row.
                clip.Percentage = 0;
            }
            else
            {
                clip.Percentage = _configuredPercentages[i];
                if (clip.Percentage <= 0)
                {
                    // Non-positive weights are raised to 0.01, so every other clip keeps a small
                    // chance.
                    clip.Percentage = 0.01f;
                }
                allPct += clip.Percentage;
            }
        }

        foreach (RandomAudioClip clip in AudioClips)
        {
            clip.Percentage = clip.Percentage / allPct;
        }
    }

    public void SetAudioVolume(float volume)
    {
        volume = Mathf.Clamp(volume, 0f, 1f);
        if (_audioSource != null)
        {
            _audioSource.volume = volume;
        }
    }

    public void ForceSetAudioVolume(float volume)
    {
        volume = Mathf.Clamp(volume, 0f, 1f);
        if (_audioSource != null)
        {
            // The forced volume replaces the default volume plus global adjustment in LateUpdate,
            // but only while no fade is running.
            _forcedAudioVolume = volume;
        }
    }

    private void OnApplicationQuit()
    {
        _audioSource.Stop();
        Destroy(gameObject);
    }
}
