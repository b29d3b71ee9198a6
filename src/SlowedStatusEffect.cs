/*
 * Slows the local player. StatusEffectIn sets the avatar's SpeedFactor to SlowFactor.
 * StatusEffectLoop slows each new animation whose name contains an entry of AnimationToAffect and
 * restores the speed of the previous one. StatusEffectOut sets SpeedFactor and GravityFactor back
 * to 1 and restores the current animation's speed. For other characters _animationController stays
 * null and the loop does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("GameObjects/StatusEffects/SlowedStatusEffect")]
public class SlowedStatusEffect : StatusEffectController 
{
	public float SlowFactor;
	public List<string> AnimationToAffect = new List<string>();

	string _currentAnim;
	float _originalAnimSpeed;
	bool _statusOut;
	AnimationController _animationController;

	protected override void StatusEffectIn()
	{
		// A zero or negative factor becomes 1, which means no slowdown.
		if(SlowFactor <= 0)
		{
			SlowFactor = 1;
		}

        if(_attachedTo != null)
		{
			SlaveController slave = _attachedTo.GetComponent<SlaveController>();
            if(slave == GameFlow.SlaveController)
            {
				_animationController = GameFlow.Player.GetComponent<AnimationController>();
                if(GameFlow.PlayerController != null)
                {
					GameFlow.PlayerController.AvatarPhys.SpeedFactor = SlowFactor;
                }
            }
        }
	}

    protected override void StatusEffectLoop()
	{
		if(!_statusOut && _animationController != null )
		{
			if(_currentAnim != _animationController.CurrentlyPlayingAnimationName)
			{
				if(_currentAnim != null)
				{
					_animationController.SetSpeed(_currentAnim, _originalAnimSpeed);
				} 
				_currentAnim = _animationController.CurrentlyPlayingAnimationName;
				_originalAnimSpeed = _animationController.GetSpeed(_currentAnim);

				// Matching ignores case and stops at the first hit, so the factor is applied once.
				// For example, "RunFast" contains "run", and speed 1 with SlowFactor 0.5 becomes
				// 0.5.
				foreach(string s in AnimationToAffect)
				{
					if(_currentAnim.ToLower().Contains(s.ToLower()))
					{
						_animationController.SetSpeed(_currentAnim, _originalAnimSpeed * SlowFactor);
						break;
					}
				}
            }
		}
	}
	
    protected override void StatusEffectOut()
	{
		// Stops the loop from slowing any animation that starts after this.
		_statusOut = true;
		
		if(_attachedTo != null)
		{
			SlaveController slave = _attachedTo.GetComponent<SlaveController>();
			AnimationController ac = null;
			if(slave == GameFlow.SlaveController)
            {
		        ac = GameFlow.Player.GetComponent<AnimationController>();
        
                if(GameFlow.PlayerController != null)
                {
					GameFlow.PlayerController.AvatarPhys.GravityFactor = 1;
					GameFlow.PlayerController.AvatarPhys.SpeedFactor = 1;
                }
            }
			if(ac && _currentAnim != null)
            {
				ac.SetSpeed(_currentAnim , _originalAnimSpeed);
            }
        }
    }
}
