/*
 * Plays a queue of emotion animations on a character, each with its sound, and returns to the
 * animation that was playing before. Start registers every Emotions entry with the
 * AnimationController as "EmotionAnim" plus its zero-based index, and passes their sound names to
 * the SoundController as one bank. PlayEmotions sets a queue of one-based emotion numbers, and
 * Update advances it once the current clip plus a fixed pause has elapsed. The component also owns
 * one overhead icon instance, placed by the offset fields.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Characters/Others/EmotionController")]
public class EmotionController : DataComponentAccessor
{
    /// <summary>
    /// Pause in seconds added after each emote clip before the next queued one may start.
    /// </summary>
    private const float DELAY_BETWEEN_EMOTES = 1.5f;

	public EmotionStucture[] Emotions;
	[MQ]public float OverHeadIconOffset;												//-- the icon offsets from the character
	[MQ]public float OverHeadIconOffsetInX;
	private AnimationController _animationController;
    private SoundController _soundController;
    private GameObject _uiIconObject;
    private string _initialAnimation;
    /// <summary>
    /// Position in the queue of the emote last started. At -1 the first increment lands on index 0.
    /// </summary>
    private int _emoteIndex = -1;
    private List<int> _emotesToBePlayed = new List<int>();
    /// <summary>
    /// Time.time at which Update may advance the queue.
    /// </summary>
    private float _nextEmoteTime;
    public static string NpcIconJointPelvis = "NPC_Icon:joint_Pelvis";
    public static string NpcIconChar = "NPC_Icon:Char";

    public GameObject UiIconObject { get { return _uiIconObject; } }

    private void Start()
	{
        _animationController = GetComponent<AnimationController>();
        _animationController.RegisterAnimation(gameObject.animation);
        _soundController = GetComponent<SoundController>();
        List<string> emoteSounds = new List<string>();
		for(int i = 0; i < Emotions.Length; i++)
		{
			string animationString = "EmotionAnim" + i;
            _animationController.AddAnim(Emotions[i].Anim, animationString, WrapMode.ClampForever);
            emoteSounds.Add(Emotions[i].SoundPrefabName);
        }
        _soundController.AddSoundBank(emoteSounds);
        // Emotes fall back to this animation afterwards. PlayEmotions captures it again for each
        // new queue.
        _initialAnimation = _animationController.CurrentlyPlayingAnimationName;
    }

    private void Update()
    {
        if (_emotesToBePlayed.Count > 0 && Time.time >= (_nextEmoteTime))
        {
            PlayNextEmotion();
        }
    }


    public void PlayEmotions(List<int> emotesToBePlayed)
    {
        _emoteIndex = -1;
        // The list is stored by reference, so the Clear in StopEmotions also empties the caller's
        // list.
        _emotesToBePlayed = emotesToBePlayed;
        _initialAnimation = _animationController.CurrentlyPlayingAnimationName;
        if (emotesToBePlayed.Count > 0 && Emotions.Length > 0)
        {
            PlayNextEmotion();
        }
    }

    private void PlayNextEmotion()
    {
        _emoteIndex++;
        // Entries are one-based: value 1 maps to Emotions[0] and "EmotionAnim0", and values up to
        // Emotions.Length are accepted.
        if (_emoteIndex < _emotesToBePlayed.Count && _emotesToBePlayed[_emoteIndex] <= Emotions.Length)
        {
            string animationString = "EmotionAnim" + (_emotesToBePlayed[_emoteIndex] - 1);
            // An emote that is already playing is skipped without moving _nextEmoteTime, so the
            // next Update goes straight to the following entry.
            if (_animationController.CurrentlyPlayingAnimationName != animationString)
            {
                _animationController.CrossFade(animationString, .2f);
                // Queued behind the emote so the character returns to the pre-emote animation when
                // the clip ends.
                _animationController.CrossFadeQueued(_initialAnimation, .2f);
                // Example: a 2 s clip started at time 10 lets the next emote start at 13.5.
                _nextEmoteTime = Time.time + Emotions[_emotesToBePlayed[_emoteIndex] - 1].Anim.length + DELAY_BETWEEN_EMOTES;
                if (_soundController != null && (Emotions[_emotesToBePlayed[_emoteIndex] - 1].SoundPrefabName != string.Empty && Emotions[_emotesToBePlayed[_emoteIndex] - 1].SoundPrefabName != null))
                {
                    _soundController.PlaySound(Emotions[_emotesToBePlayed[_emoteIndex] - 1].SoundPrefabName, transform, -1, true, 1f);
                }
            }
        }
    }

    public void StopEmotions()
    {
        // Cross-fades back only while a queue exists and the character isn't already on the
        // initial animation.
        if (_emotesToBePlayed.Count > 0 && _animationController.CurrentlyPlayingAnimationName != _initialAnimation)
        {
            _animationController.CrossFade(_initialAnimation, 0.2f);
        }
        _emotesToBePlayed.Clear();
        // Update also needs a non-empty queue, so this reset has no effect until PlayEmotions is
        // called again.
        _nextEmoteTime = 0;
    }

    public void SetIcon(GameObject icon)
    {
        if (_uiIconObject != icon)
        {
            // The check compares the stored clone with the prefab argument, so calling again with
            // the same prefab still destroys and rebuilds the icon.
            DestroyImmediate(_uiIconObject);
            _uiIconObject = (GameObject)Instantiate(icon, transform.position, Quaternion.identity);
            _uiIconObject.transform.parent = transform;
            Vector3 v3OverHeadIconOffset = new Vector3(OverHeadIconOffsetInX, OverHeadIconOffset, 0); ;
            _uiIconObject.transform.localPosition = v3OverHeadIconOffset;
            _uiIconObject.transform.Rotate(Vector3.up, 180);
        }
    }

    public void ShowIcon(bool show)
    {
        if (_uiIconObject != null)
        {
            _uiIconObject.SetActiveRecursively(show);
        }
    }

	//PlaySpecificAnimation: takes a string, searches for it in the array of animations in the emotion file, and plays it if it is there.
	public void PlaySpecificAnimation(string animationName)
	{
		AnimationClip anim = null;
		for(int i = 0; i < Emotions.Length; i++)
		{
			// Matches by clip name, and the first match wins.
			if (Emotions[i].Anim.name == animationName)
			{
				anim = Emotions[i].Anim;
				break;
			}
		}
        if (anim != null)
		{
			// Registered under the clip's own name with Loop, separate from the ClampForever
			// "EmotionAnim" entries, so it keeps playing until another cross-fade replaces it.
			if (!_animationController.IsAnimationAdded(animationName))
			{
                _animationController.AddAnim(anim, animationName, WrapMode.Loop);
			}
            _animationController.CrossFade(animationName, .2f);
		}
	}
}
