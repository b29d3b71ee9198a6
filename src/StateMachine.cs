using UnityEngine;

// Runs one State component of this object at a time; ChangeState queues a state that the next UpdateSM enters.
public class StateMachine : MonoBehaviour
{
	public delegate void StateChangeHander(State lastState, State currentState);

	public event StateChangeHander OnStateChange;

	private State _currentState;
	private State _nextState;
	private State _lastState;
	private bool _pauseUpdate = false;

	// Before the first UpdateSM enters it, the queued first state is the current one.
	public State GetCurrentState()
	{
		return _currentState != null ? _currentState : _nextState;
	}

	public State GetNextState()
	{
		return _nextState;
	}

	public State GetLastState()
	{
		return _lastState;
	}

	public void PauseUpdate(bool pause)
	{
		_pauseUpdate = pause;
	}

	// Called twice a frame by the owner: from Update (late false, Execute) and LateUpdate (late true, LateExecute).
	public void UpdateSM(bool late)
	{
		if (_pauseUpdate)
			return;

		// A state that requests a change from In or Execute is entered in the same tick.
		do
		{
			if (_nextState != null)
			{
				if (_currentState != null)
					_currentState.Out();

				_lastState = _currentState;
				_currentState = _nextState;
				_nextState = null;

				_currentState.In();

				if (OnStateChange != null)
					OnStateChange(_lastState, _currentState);
			}

			if (_currentState != null)
			{
				if (late)
					_currentState.LateExecute();
				else
					_currentState.Execute();
			}
		} while (_nextState != null);
	}

	public void ChangeState(System.Type type)
	{
		State newState = GetComponent(type) as State;

		if (newState == null)
		{
			Debug.LogError("Trying to transition to a missing state -- " + type);
			return;
		}

		_nextState = newState;
	}
}
