/*
 * Registers the object's animation with an AnimationController and adds one clip per sequence
 * entry, with loop or once wrap mode. StartSequence or PlaySequenceAtIndex starts playback and
 * leaves _index on the next entry. Update then queues that entry once the previous non-looping
 * clip is playing. Start must run first, because it fetches the controller.
 */
using UnityEngine;

public class AnimationSequence : MonoBehaviour
{
	public Sequence[] ObjSequence;
	
	private AnimationController _animationController;
	
	/// <summary>
	/// -1 means no sequence has started, so Update stays idle.
	/// </summary>
	private int _index = -1;
	
	// Use this for initialization
	public void Start ()
	{
		_animationController = GetComponent<AnimationController>();
		_animationController.RegisterAnimation( gameObject.animation );
		for (int i=0; i< ObjSequence.Length; i++)
		{
			if(ObjSequence[i].Animation != null)
			{
				// Clip names follow array positions, so entry 2 becomes "animationSequence2".
				_animationController.AddClip( ObjSequence[i].Animation, "animationSequence"+i );
				if(ObjSequence[i].Loop)
				{
					_animationController.SetWrapMode("animationSequence"+i, WrapMode.Loop);
				}
				else
				{
					_animationController.SetWrapMode("animationSequence"+i, WrapMode.Once);
				}
			}
		}
	}
	
	// Update is called once per frame
	public void Update ()
	{
		if(_index >= 0 && _index < ObjSequence.Length && ObjSequence[_index-1].Loop == false)
		{
			
			if(_animationController.IsPlaying("animationSequence"+(_index-1)))
			{	
				for (int i=0; i< ObjSequence[_index].RepetitionCount; i++)
				{
					_animationController.CrossFadeQueued("animationSequence"+_index, 0.2f);
				}	
				// Moving _index past the queued entry lets each Update advance at most one entry.
				_index++;
				SendMessage(ObjSequence[_index-1].Message, null, SendMessageOptions.DontRequireReceiver);
			}
		}
			
	}
	
	public void StartSequence()
	{
			 _index = 1;
			_animationController.Play("animationSequence0");
			SendMessage(ObjSequence[0].Message, null, SendMessageOptions.DontRequireReceiver);
		
			// Starts at 1 because Play already counts once; a RepetitionCount of 3 gives Play plus
			// two queued crossfades.
			for (int i=1; i< ObjSequence[0].RepetitionCount; i++)
			{
				_animationController.CrossFadeQueued("animationSequence"+0, 0.2f);
			}	
	}
	
	/// <summary>
	/// Plays the sequence at index.
	/// </summary>
	public void PlaySequenceAtIndex(int index, float speed)
	{
		// Indices past the last entry are ignored.
		if(index > ObjSequence.Length-1)
		{
			return;
		}
		
		_index = index;
		_animationController.CrossFade("animationSequence"+_index, 0.1f);
		_animationController.SetSpeed("animationSequence"+_index, speed);
		SendMessage(ObjSequence[_index].Message, null, SendMessageOptions.DontRequireReceiver);
	
		for (int i=1; i< ObjSequence[_index].RepetitionCount; i++)
		{
			_animationController.CrossFadeQueued("animationSequence"+_index, 0.2f);
		}
		// Leaves _index on the following entry, as StartSequence does.
		_index++;
	}
	
	/// <summary>
	/// Gets the index playing.
	/// </summary>
	/// <returns>
	/// The index playing.
	/// </returns>
	public int GetIndexPlaying()
	{
		return _index;
	}
}
