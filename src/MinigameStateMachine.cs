/*
 * Runs one MinigameState at a time for its GameObject. ChangeState only queues a state component
 * found on that object, and the switch happens during the next UpdateSM. That call runs Out on the
 * old state, stores it as the last state, then runs In and Execute or LateExecute on the new one.
 */
using UnityEngine;

public class MinigameStateMachine : MonoBehaviour
{
	private MinigameState _currentState;
	private MinigameState _nextState;
	private MinigameState _lastState;
	private bool _pauseUpdate = false;
	
	public MinigameState GetCurrentState()
	{
		return _currentState;
	}
	
	public MinigameState GetNextState()
	{
		return _nextState;
	}
	
	public MinigameState GetLastState()
	{
		return _lastState;
	}
	
	public void PauseUpdate(bool pause)
	{
		_pauseUpdate = pause;
	}
	
	//Separated update into 2 calls so we can do some logic in fixed update
	public void	UpdateSM (bool late)
	{
		if (!_pauseUpdate)
		{
			// Looping until nothing is queued means a state that calls ChangeState from In or
			// Execute is replaced within the same update, instead of waiting for the next one.
			do
			{
				if(_nextState != null)
				{
					if (_currentState != null)
					{
						_currentState.Out();
					}
					
					_lastState = _currentState;
					
					_currentState = _nextState;
					_nextState = null;
					
					_currentState.In();
	
					if (late)
					{
						_currentState.LateExecute();
					}
					else
					{
						_currentState.Execute();
					}
				}
				else if(_currentState != null)
				{
					if (late)
					{
						_currentState.LateExecute();
					}
					else
					{
						_currentState.Execute();
					}
				}
				
			} while (_nextState != null);
		}
	}
	
	public void ChangeState(System.Type type)
	{
		MinigameState newState = GetComponent (type) as MinigameState;	
		
		if (newState == null)
		{
			Debug.LogError ("Trying to transition to a missing state -- " + type);
		}
		
		_nextState = newState;
	}
}
