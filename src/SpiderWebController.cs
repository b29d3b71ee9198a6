/*
 * Drives the web shown around a webbed character through spawn, stand, shake and death animations
 * and their sounds. Start registers the four clips under those names and plays "spawn". Update
 * then watches the webbed character's animation through SlaveAnimationController. Death starts,
 * with DeathSound, on ToDestroy or when that character plays anything other than "web" or
 * "webshake". The object destroys itself once the death clip ends.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/StatusEffects/SpiderWebController")]
public class SpiderWebController : MonoBehaviour 
{
	public AnimationClip AnimationSpawn;
	public AnimationClip AnimationStand;
	public AnimationClip AnimationShake;
	public AnimationClip AnimationDeath;
	
	public string ShakeSound;
	public string DeathSound;

	private AnimationController _animationController;
	private AnimationController _slaveAnimationController;
	private SoundController _soundController;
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
		_soundController = GetComponent<SoundController>();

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
		// An empty or missing animation name from the character's controller does not end the web.
		if(!string.IsNullOrEmpty(playingAnim) && playingAnim != "web" && playingAnim != "webshake")
		{
			destroyThis = true;
		}

		// Spawn always plays to its end before destruction or shaking is considered.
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
			if(_playingDeath)
			{
				if(!_animationController.IsPlaying("death"))
				{
					Destroy(gameObject);
				}
			}
			else
			{
				// DeathSound plays once, when death starts, and _playingDeath keeps it from
				// repeating.
				_animationController.CrossFade("death");
				_soundController.PlaySound(DeathSound, transform, -1, true, 1);
				
				_playingDeath = true;
			}
		}
		else if(_slaveAnimationController != null)
		{
			// ShakeSound plays each time a shake starts, which happens again after every shake
			// while the character keeps playing "webshake".
			if(!_animationController.IsPlaying("shake"))
			{
				if(playingAnim == "webshake")
				{
					_animationController.CrossFade("shake");
					_soundController.PlaySound(ShakeSound, transform, -1, true, 1);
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
