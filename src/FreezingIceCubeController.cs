/*
 * Drives the ice cube shown around a frozen character through spawn, stand, shake and death
 * animations. Start registers the four clips under those names and starts "spawn". Update then
 * follows the frozen character's animation, set through SlaveAnimationController. Death is
 * triggered by ToDestroy, which FreezingStatusEffect sets, or by the character playing anything
 * other than "freeze" or "freezeshake". After the death clip the cube destroys its own object.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/StatusEffects/FreezingIceCubeController")]
public class FreezingIceCubeController : MonoBehaviour 
{
	public AnimationClip AnimationSpawn;
	public AnimationClip AnimationStand;
	public AnimationClip AnimationShake;
	public AnimationClip AnimationDeath;

	private AnimationController _animationController;
	private AnimationController _slaveAnimationController;
	private bool _playingSpawn;
	private bool _playingDeath;
	private bool _toDestroy;

	public AnimationController SlaveAnimationController
	{
		get { return _slaveAnimationController; }
		set { _slaveAnimationController = value; }
	}

	public bool ToDestroy
	{
		get { return _toDestroy; }
		set { _toDestroy = value; }
	}

	public void  Start()
    {
		Animation anim = GetComponent<Animation>();
		
		_animationController = GetComponent<AnimationController>();
		_animationController.RegisterAnimation(anim);
		
		_animationController.AddAnim(AnimationSpawn,"spawn");
		_animationController.AddAnim(AnimationStand,"stand");
		_animationController.AddAnim(AnimationShake,"shake");
		_animationController.AddAnim(AnimationDeath,"death");
		
		_animationController.CrossFade("spawn");
		
		_playingSpawn = true;
		_playingDeath = false;
		_toDestroy = false;
    }
	
	public void Update()
	{
		bool destroyThis = _toDestroy;
		
		string playingAnim = _slaveAnimationController != null ? _slaveAnimationController.CurrentlyPlayingAnimationName : null;
		// A null or empty animation name does not count as leaving the freeze, so an unset
		// controller alone never triggers destruction.
		if(!string.IsNullOrEmpty(playingAnim) && playingAnim != "freeze" && playingAnim != "freezeshake")
		{
			destroyThis = true;
		}
		
		// The spawn clip always plays to its end, even if destruction is already pending, and only
		// then gives way to "stand".
		if(_playingSpawn)
		{
			if(!_animationController.IsPlaying("spawn"))
			{
				_playingSpawn = false;
				_animationController.CrossFade("stand");
			}
		}
		else if(destroyThis)
		{
			// Death is started once. The object is destroyed on a later frame, when the clip is no
			// longer playing.
			if(_playingDeath)
			{
				if(!_animationController.IsPlaying("death"))
				{
					Destroy(gameObject);
				}
			}
			else
			{
				_animationController.CrossFade("death");
				_playingDeath = true;
			}
		}
		else if(_slaveAnimationController != null)
		{
			// A running shake is never interrupted. After it ends, shake restarts while the
			// character still plays "freezeshake", otherwise stand resumes.
			if(!_animationController.IsPlaying("shake"))
			{
				if(playingAnim == "freezeshake")
				{
					_animationController.CrossFade("shake");
				}
				else
				{
                   if(!_animationController.IsPlaying("stand"))
					{
						_animationController.CrossFade("stand");
					}
				}
			}
		}
	}
}
