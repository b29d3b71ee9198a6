/*
 * Plays a one-off dirt effect, named by the attack state's DiveDirtFX, once the hamster has spent
 * TimeToDirtFXInStunOut seconds in its wait state.
 */
using UnityEngine;

[AddComponentMenu("Characters/Controllers/Enemies/Hamster")]
class HamsterController : AIStateMachine 
{
	#region Public members
	
	[MQ()]
	public bool StartIdle = true;
	[MQConstant()]
	public float TimeToDirtFXInStunOut;

	#endregion
	
	#region Private members
	
	private AIState _lastState;
	private AIStateHamsterAttack _attackState;
	private AIStateWait _waitState;

	private bool _playParticles = false;

	#endregion
	
	#region MonoBehaviour methods
	
	public override void Start () 
	{
		base.Start();

		_waitState = GetComponent<AIStateWait> ();
		_attackState = GetComponent<AIStateHamsterAttack> ();
		
	}
	
	public override void Update()
	{
		base.Update();
	
		AIState activeState = GetActiveState();		
		// _lastState starts null, so the first active state counts as a change. Entering wait arms
		// the effect, and leaving wait cancels it.
		if (activeState != _lastState)
		{
			_lastState = activeState;
			if (activeState == _waitState) 
			{
				_playParticles = true;

			} else 
			{
				_playParticles = false;
			}
		}
		// Dirty fx
		if (_playParticles && _waitState.GetTimeSinceStart() > TimeToDirtFXInStunOut) 
		{
			_particlesController.PlayParticles(_attackState.DiveDirtFX, transform, -1, transform.position);
			_playParticles = false;
		}
	}

	#endregion
}
