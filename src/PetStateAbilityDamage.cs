/*
 * Runs a pet's single-hit ability against one enemy. Activate finds the enemy in the scene, and In
 * locks the pet facing right. LateExecute keeps steering the pet to a point left of the enemy,
 * plays the ability-in animation once, waits for it to finish, then switches to the idle state.
 * HandleFx answers hit-enemy effect events with particles on the enemy and a camera shake, and Out
 * releases rotation and fades the ability particles.
 */
using UnityEngine;
using A2m.Server;

public class PetStateAbilityDamage : PetState 
{
	private enum states
	{
		InitialState,
		PlayingAnimIN,
		PlayingAnimOUT,
	}

	private EnemyController _enemyController;

	private states _currentState;

	/// <summary>
	/// Horizontal gap in world units between the enemy and the pet's target: with the enemy at x =
	/// 5, the pet aims for x = 3.
	/// </summary>
	private float ANIMATION_OFFSET =2f;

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
	}

	public override void LateExecute()
	{
		if (_enemyController != null)
		{
			// The target changes only while the enemy's x and y are both nonzero; otherwise the
			// previous target is kept.
			if(_enemyController.transform.position.x != 0)
			{
				if(_enemyController.transform.position.y !=0)
				{
					_petInformation.TargetPosition = new Vector3((_enemyController.transform.position.x)-ANIMATION_OFFSET,(_enemyController.transform.position.y),_enemyController.transform.position.z);
				}
			}
		}
		
		switch (_currentState)
		{
			case states.InitialState:
				PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.AbilityIn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
	
				// Goes straight to the waiting step, so the in animation started here is the only
				// one played before returning to idle.
				_currentState = states.PlayingAnimOUT;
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
            // Only the hit-enemy effect is handled here; any other defined effect name falls
            // through and returns false.
            if ((VFXInfo.VFXType)System.Enum.Parse(typeof(VFXInfo.VFXType), fxName) == VFXInfo.VFXType.HitEnemy)
            {
                if (_particlesController != null && _enemyController != null)
                {
                    _particlesController.PlayParticles(fxName, _enemyController.transform, -1, Vector3.zero);
                }
                if (_cameraShake)
                {
                    _cameraShake.DoCameraShake();
                }
                return true;
			}

				
		}

			
		
		return false;
		
	}

}
