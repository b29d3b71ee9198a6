/*
 * Cycles a background-channel music element through an array of ambient clips. Each clip starts
 * one clip length plus a fixed delay after the previous one was set. SetMusic assigns the current
 * clip, advances the index and arms the countdown. Update counts down while not paused and, at
 * zero, sets the next clip and plays the channel.
 */
using UnityEngine;

public class AmbientMusicElement : MusicElement {
    
    private AudioClip[] _musicAmbient;
    private int _indexMusicAmbient;
    private float _ambianceDelay;
    private float _delayedStartTime;

    #region Constructor

    public AmbientMusicElement(AudioClip[] musicAmbient, int indexMusicAmbient, float ambianceDelay)
        : base(MusicDefines.MusicChannelType.Background)
    {
        _musicAmbient = musicAmbient;
        _indexMusicAmbient = indexMusicAmbient;
        _ambianceDelay = ambianceDelay;
        SetMusic();
    }

    #endregion

    #region Override

    public override void Update()
	{
        if (_delayedStartTime != -1.0f && _delayedStartTime > 0.0f && Pause == false)
		{
            _delayedStartTime -= Time.deltaTime;
            if (_delayedStartTime <= 0.0f)
            {
                // Wraps to the first clip when the index has run past the array or points at an
                // empty entry.
                if (_musicAmbient == null || _indexMusicAmbient >= _musicAmbient.Length || _musicAmbient[_indexMusicAmbient] == null)
                {
                    _indexMusicAmbient = 0;
                }
                // Reset zeroes the timer, so it must run before SetMusic, which arms it again.
                Reset();
                SetMusic();
                GameFlow.MusicController.PlayMusic(Channel, true);
			}
		}
	}

    public override void Reset()
    {
        base.Reset();
        _delayedStartTime = 0.0f;
    }

    #endregion

    public void SetMusic()
    {
        base.SetMusic(_musicAmbient[_indexMusicAmbient], MusicDefines.MusicPlayMode.ClampForever, MusicDefines.PlayingPriority.Lowest);
        _indexMusicAmbient++;
        // Example: a 120 s clip with a 10 s delay starts the next clip 130 s later.
        _delayedStartTime = Clip.length + _ambianceDelay;
    }
}
