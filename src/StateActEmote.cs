/*
 * Chooses and plays character emotes by name. Start registers each configured emote's intro and
 * loop clips, plus three fixed ones, with the AnimationController. SetEmoteChosen picks an emote
 * subject to priority and an optional timeout, PlayEmote starts the chosen one, and Update clears
 * the choice when its timeout runs out. The instance registers itself as GameFlow.StateActEmote
 * while enabled.
 */
using UnityEngine;

// Act emote state

[AddComponentMenu("Characters/States/Core/ActEmote")]
[RequireComponent(typeof(StateMachine))]
public class StateActEmote : State
{
	[System.Serializable]
    public class EmoteAnimInfo
    {
        public string AnimName;
        public string Animation;
        public string AnimationLoop;
        public EmotePriority EmotePriority;
    }

	public EmoteAnimInfo[] AnimationArray;
    [System.NonSerialized]
    public string EmotePlaying;
            
	private AnimationController _animationController;

	private string _emoteChosen = string.Empty;
    public string EmoteChosen { get { return _emoteChosen; } }

	/// <summary>
	/// A negative value means no timeout. A positive value counts down in Update and, at zero or
	/// below, clears the chosen emote.
	/// </summary>
	private float _emoteTimeOutTime = -1.0f;

    public enum EmotePriority
    {
        Low,
        Medium,
        High
    }

    void Awake()
    {
        GameFlow.StateActEmote = this;
    }

    void OnEnable()
    {
        GameFlow.StateActEmote = this;
    }

    void OnDisable()
    {
        GameFlow.StateActEmote = null;
    }

	public void Start ()
	{
		_animationController = GetComponent<AnimationController>();
		AddAnims();
	}

	public void Update()
	{
		if (_emoteTimeOutTime > 0.0f)
		{
			_emoteTimeOutTime -= Time.deltaTime;
			if (_emoteTimeOutTime <= 0.0f)
			{
				_emoteTimeOutTime = -1.0f;
				_emoteChosen = string.Empty;
			}
		}
	}

	public override void In()
	{
	}

	public override void Execute()
	{
	}

	public override void Out()
	{
	}

	public void SetEmoteChosen(string emoteToPlay, float timeOut = -1.0f)
	{
		// Names not found in AnimationArray keep Low priority. Example: with a High emote playing,
		// a registered Medium request is refused, while a request whose clip isn't registered is
		// always stored.
		EmotePriority curPriority = EmotePriority.Low;
		EmotePriority newPriority = EmotePriority.Low;
		foreach (EmoteAnimInfo anim in AnimationArray)
		{
			if (anim.AnimName == EmotePlaying)
			{
				curPriority = anim.EmotePriority;
			}
			if (anim.AnimName == emoteToPlay)
			{
				newPriority = anim.EmotePriority;
			}
		}

		if (_animationController.AnimationClipAdded(emoteToPlay) == false ||
            newPriority >= curPriority)
		{
			_emoteChosen = emoteToPlay;
			_emoteTimeOutTime = timeOut;
		}
	}

	public void PlayEmote()
	{
		if (_animationController.AnimationClipAdded(_emoteChosen))
		{
            _animationController.CrossFade(_emoteChosen, 0.15f);
            // The loop clip is optional; when it is registered under the emote name plus "Loop",
            // it is queued to follow the intro.
            if (_animationController.AnimationClipAdded(_emoteChosen + "Loop"))
            {
                _animationController.CrossFadeQueued(_emoteChosen + "Loop", 0.15f);
            }
            EmotePlaying = _emoteChosen;
		}
	}

	void AddAnims()
	{
		int index;
        for (index = 0; index < AnimationArray.Length; index++)
		{
			// Loop clips are registered under AnimName plus "Loop", the name PlayEmote looks for.
			_animationController.AddAnim(AnimationArray[index].Animation, AnimationArray[index].AnimName, WrapMode.ClampForever);
			_animationController.AddAnim(AnimationArray[index].AnimationLoop, AnimationArray[index].AnimName + "Loop", WrapMode.Loop);
		}

        _animationController.AddAnim("EM1_ChickenShake01", "ChickenShake01", WrapMode.ClampForever);
        _animationController.AddAnim("EM1_Crow01", "Crow01", WrapMode.ClampForever);
        _animationController.AddAnim("EM1_MusclePose01", "MusclePose01", WrapMode.ClampForever);
	}

	public void AppendAnim(EmoteAnimInfo einfo)
	{
	}
}
