/*
 * Plays a theme clip once on the background music channel, then counts down the clip length plus a
 * delay and starts the ambiance music. The constructor calls SetMusic, which arms that countdown
 * and is what Update depends on.
 */
using UnityEngine;

public class ThemeMusicElement : MusicElement
{
    private float _delayToAmbiance;
    private float _delayedStartTime;

    public ThemeMusicElement(AudioClip musicTheme, float delayToAmbiance) : base(MusicDefines.MusicChannelType.Background)
    {
        Clip = musicTheme;
        _delayToAmbiance = delayToAmbiance;

        SetMusic();
    }

    public override void Update()
    {
        // The countdown only runs while unpaused. For example, a 30 s clip with a 5 s delay starts
        // ambiance 35 s later. Reset sets the timer to 0, so ambiance starts once.
        if(_delayedStartTime != -1 && _delayedStartTime > 0 && !Pause)
        {
            _delayedStartTime -= Time.deltaTime;
            if(_delayedStartTime <= 0)
            {
                Reset();
                GameFlow.MusicController.StartAmbiance();
            }
        }
    }

    public override void Reset()
    {
        base.Reset();
        _delayedStartTime = 0;
    }

    public void SetMusic()
    {
        base.SetMusic(Clip, MusicDefines.MusicPlayMode.ClampForever, MusicDefines.PlayingPriority.Lowest);
        _delayedStartTime = Clip.length + _delayToAmbiance;        
    }
}
