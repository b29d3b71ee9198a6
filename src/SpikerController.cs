/*
 * Plays a one-off dirt effect, named by the attack state's DiveDirtFX, once the spiker has stayed
 * in its wait state longer than TimeToDirtFXInTaunt.
 */
using UnityEngine;

[AddComponentMenu("Characters/Controllers/Enemies/Spiker")]
class SpikerController : AIStateMachine 
{
	#region Public members
	
	[MQ()]
	public bool StartIdle = true;
	[MQConstant()]
	public float TimeToDirtFXInTaunt;

	#endregion
	
	#region Private members
	
	private AIState _lastState;
	private AIStateSpikerAttack _attackState;
	private AIStateWait _waitState;

	private bool _playParticles = false;

	#endregion
	
	#region MonoBehaviour methods
	
	public override void Start () 
	{
		base.Start();
		
		_waitState = GetComponent<AIStateWait> ();
		_attackState = GetComponent<AIStateSpikerAttack> ();

    }
    
	
	public override void Update()
	{
		base.Update();
		
		AIState activeState = GetActiveState();		
		// A state change arms the effect only on entering wait, and leaving wait cancels it, so it
		// plays at most once per stay.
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
		if (_playParticles && _waitState.GetTimeSinceStart() > TimeToDirtFXInTaunt) 
		{
			_particlesController.PlayParticles(_attackState.DiveDirtFX, transform, -1, transform.position);
			_playParticles = false;
		}
    }
	
	#endregion
}
