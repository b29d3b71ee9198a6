/*
 * Plays a one-off dirt effect once the wait state has run past TimeToDirtFXInTaunt. It also calls
 * OnEnemyDead a single time when the enemy controller reports death. Start copies
 * UseThisDeathSound into the inherited DeathSound.
 */
using UnityEngine;

[AddComponentMenu("Characters/Controllers/Enemies/Spiderling")]
class SpiderlingController : AIStateMachine
{
    #region Public members
	
	[MQ()]
	public bool StartIdle = true;

	[MQConstant()]
	public float TimeToDirtFXInTaunt;

	public string UseThisDeathSound;


	#endregion
	
	#region Private members
	
	private AIState _lastState;
	private AIStateSpiderlingAttack _attackState;
	private AIStateSpiderlingAlert _alertState;
	private AIStateWait _waitState;

	bool meDead = false;

	private bool _playParticles = false;

	#endregion
	
	#region MonoBehaviour methods
	
	public override void Start () 
	{
		base.Start();
		
		_waitState = GetComponent<AIStateWait> ();
		_attackState = GetComponent<AIStateSpiderlingAttack> ();
		_alertState = GetComponent<AIStateSpiderlingAlert> ();

		DeathSound = UseThisDeathSound;
	}
    
	
	public override void Update()
	{
		base.Update();
		
		AIState activeState = GetActiveState();		
		// Entering the wait state arms the effect and any other change cancels it, so the effect
		// fires at most once per stay in wait.
		if (activeState != _lastState)
		{
			_lastState = activeState;
			if (activeState == _waitState) 
			{
				_playParticles = true;
				
			}
			else 
			{
				_playParticles = false;
			}
		}
		// Dirty fx
		if (_playParticles 
		    && _waitState != null
		    && _waitState.GetTimeSinceStart() > TimeToDirtFXInTaunt)
		{
			_particlesController.PlayParticles(_attackState.DiveDirtFX, transform, -1, transform.position);
			_playParticles = false;
		}

		// meDead keeps OnEnemyDead from running again on every frame after death.
		if( !meDead &&
		    _enemyController != null &&
		    _enemyController.IsDead )
		{
			OnEnemyDead();
			meDead = true;
		}
    }
	
	#endregion
}
