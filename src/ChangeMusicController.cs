/*
 * While something is inside the trigger, this switches the background channel to the theme of a
 * MusicController that it finds in the scene by object ID. On entry it remembers the clip that was
 * playing and restores it on exit. If nothing had been remembered, exit stops the channel instead.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/ChangeMusicController")]
public class ChangeMusicController : DataComponentAccessor
{
    [MQ]
    public int MusicControllerGoId;

    MusicDefines.MusicChannelType channel = MusicDefines.MusicChannelType.Background;
    string previousMusic;
    AudioClip previousAudioClip = null;
    MusicController cachedController = null;

    /// <summary>
    /// The lookup is lazy and cached. An ID of -1 turns the lookup off, and a failed lookup is
    /// retried on every access because the cache stays null.
    /// </summary>
    MusicController MusicController
    {
        get
        {
            if (cachedController == null && MusicControllerGoId != -1)
            {
                GameObject goWorldTransition = GameFlow.GetSceneObject(MusicControllerGoId.ToString());
                if (goWorldTransition != null)
                {
                    cachedController = goWorldTransition.GetComponent<MusicController>();
                }
            }
            return cachedController;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        MusicController controller = this.MusicController;
        if (controller == null)
        {
            return;
        }

        AudioClip currentAudioClip = GameFlow.MusicController.GetAudioClipPlayingOnChannel(channel);
        // If the theme is already playing, entering does nothing and previousAudioClip is left as
        // it was.
        if (currentAudioClip == controller.MusicTheme)
        {
            return;
        }

        PlayMusic(controller.MusicTheme);
        // The old clip is stored only after the switch, so exit can put it back.
        previousAudioClip = currentAudioClip;
    }

    public void OnTriggerExit(Collider other)
    {
        // A remembered clip takes priority; it is replayed once and then cleared.
        if (previousAudioClip != null)
        {
            PlayMusic(previousAudioClip);
            previousAudioClip = null;
        }
        else if (this.MusicController != null)
        {
            GameFlow.MusicController.StopMusic(channel);
        }
    }

    private void PlayMusic(AudioClip clip)
    {
        // Every switch uses the same channel, loops the clip and uses the highest playing
        // priority.
        GameFlow.MusicController.PlayMusic(clip, MusicDefines.MusicPlayMode.Loop, channel, MusicDefines.PlayingPriority.Highest, 0);
    }
}
