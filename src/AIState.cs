using System.Collections.Generic;
using UnityEngine;

// Base of the AI state components: AIStateMachine enters and leaves them on the server's AIState sync
// events; while active a state steps its timeline (_state) on the synchronised clock and runs Execute.
public class AIState : DataComponentAccessor
{
	protected IState _state;
	protected float _stateStartTime;

	protected EnemyController _enemyController;
	protected AnimationController _animationController;
	protected ParticlesController _particlesController;
	protected SoundController _soundController;

	// Only for states without a timeline; a timeline's own start time tells whether it runs.
	private bool _activated;

	public bool StateActivated
	{
		get { return _state != null ? _state.Activated : _activated; }
	}

	public virtual void Start()
	{
		_enemyController = GetComponent<EnemyController>();
		_animationController = GetComponent<AnimationController>();
		_particlesController = GetComponent<ParticlesController>();
		_soundController = GetComponent<SoundController>();
	}

	// startTime is the clock time at which the server entered the state; args are the state's settings.
	public virtual void In(float startTime, List<string> args)
	{
		_stateStartTime = startTime;
		SetOtherParams(args);
		_activated = true;
		if (_state != null)
		{
			_state.StartTime = startTime;
			_state.In();
		}
		OnAIStateIn();
	}

	public virtual void Out(float startTime, List<string> args)
	{
		_activated = false;
		if (_state != null)
		{
			_state.Out();
			_state.StartTime = startTime;
		}
		OnAIStateOut();
	}

	public virtual void SetOtherParams(List<string> args)
	{
	}

	public virtual void OnAIStateIn()
	{
	}

	public virtual void OnAIStateOut()
	{
	}

	// Runs every frame while the state is active, after its timeline has been stepped.
	public virtual void Execute()
	{
	}

	public virtual void Update()
	{
		if (!StateActivated)
			return;

		if (_state != null)
			_state.Execute(Clock.time);

		Execute();
	}
}
