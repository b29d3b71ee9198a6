/*
 * Runs a pet's timed, looping ability against one enemy. Activate finds the enemy in the scene,
 * and In locks the pet's rotation and sets an end time from the ability's duration. LateExecute
 * tracks the enemy's position and steps from the in animation to the loop. It moves to the out
 * animation once the time is up or the enemy is gone or dead, then returns to idle. HandleFx plays
 * hit particles on the enemy, and Out restores rotation and fades the ability particles.
 */
using UnityEngine;
using A2m.Server;

public class PetStateAbilityDamageOverTime : PetState 
{
	private enum states
	{
		InitialState,
		PlayingAnimIN,
		PlayingAnimLOOP,
		PlayingAnimOUT,
	}
	
	private EnemyController _enemyController;
	
	private states _currentState;
	
	/// <summary>
	/// Clock time at which the loop ends; holds float.MaxValue until In computes it.
	/// </summary>
	private float _endTime = float.MaxValue;
	

	public override void Activate(string activationData)
	{
		base.Activate(activationData);
		
		// Get the info about the enemy controller
		GameObject activationObject = GameFlow.GetSceneObject(activationData);
		
		if (activationObject != null)
		{
			_enemyController = activationObject.GetComponent<EnemyController>();
		}
		else
		{
			return;
		}
	}

	public static ItemEffectType GetEffectIconType()
	{
		return ItemEffectType.DamageSingle;
	}
	
	public static ItemEffectType GetEffectValueType()
	{
		return ItemEffectType.AbilityCooldown;
	}
	
	public override void In()
	{
		base.In();
			
		_petInformation.OverrideRotation = true;
		_petInformation.SetLookingRight();
		_currentState = states.InitialState;
		// With Clock.time at 10 and a duration of 4, the loop may end once Clock.time passes 14.
		_endTime = Clock.time + _petAbility.AbilityParams.Duration;
	}
	
	public override void LateExecute()
	{
		if (_enemyController != null)
		{
			// Same guard as the single-hit state (both x and y nonzero), but the pet aims at the
			// enemy's exact position with no offset.
			if(_enemyController.transform.position.x != 0)
			{
				if(_enemyController.transform.position.y !=0)
				{
					_petInformation.TargetPosition = new Vector3(_enemyController.transform.position.x,_enemyController.transform.position.y,_enemyController.transform.position.z);
				}
			}
		}
		
		switch (_currentState)
		{
			case states.InitialState:
				PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.AbilityIn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
	
				_currentState = states.PlayingAnimIN;
				break;
				
			case states.PlayingAnimIN:
				// The state advances only when this call returns true, so the loop animation is
				// tried again on later frames until it is accepted.
				if (PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.AbilityLoop, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, false))
				{
					_currentState= states.PlayingAnimLOOP;
				}
				
				break;
			case states.PlayingAnimLOOP:
				
				// Any of three conditions ends the loop: the duration has passed, the enemy
				// reference is null, or the enemy is dead.
				if (Clock.time > _endTime || _enemyController == null || _enemyController.IsDead )
				{
					if (PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.AbilityOut, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, false))
					{
						// The on-target effect is spawned at the enemy's position only when the
						// enemy died, not when the time ran out.
						if(_enemyController != null && _enemyController.IsDead)
						{
							_particlesController.PlayParticles(VFXInfo.VFXType.AbilityOnTarget.ToString(), null, -1, _enemyController.transform.position);
						}
						_currentState= states.PlayingAnimOUT;
					}
					
				}
				break;
				
			case states.PlayingAnimOUT:
				
				if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay))
				{
					GetSM().ChangeState(typeof(PetStateIdle));
				}
				break;
		}
	}

	public override void Out()
	{
		_petInformation.OverrideRotation = false;
        _particlesController.FadeParticles(VFXInfo.VFXType.Ability.ToString());
		
		
	}
	
	public override bool HandleFx(string fxName, bool play)
	{
		if (_petInformation != null && System.Enum.IsDefined(typeof(VFXInfo.VFXType), fxName))
		{
			if ((VFXInfo.VFXType)System.Enum.Parse(typeof(VFXInfo.VFXType), fxName) == VFXInfo.VFXType.HitEnemy)
			{
				
				if (_particlesController != null && _enemyController != null)
				{
                    _particlesController.PlayParticles(fxName, _enemyController.transform, -1, Vector3.zero);
				}

				
				return true;
			}	
				
		}
			
		
		return false;
		
	}

}
