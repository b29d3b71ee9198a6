/*
 * Holds one input's logical and hardware states, a press timestamp and a press delay that defaults
 * to 0.1; the constructors set only the logical state and, optionally, that delay.
 */
using UnityEngine;

public class InputStates
{
	public float PressTime = 0;
	public float PressedTimeDelay = .1f;
	public InputControllerDefines.InputStatesEnum  InputState;
	public InputControllerDefines.InputStatesEnum InputStateHardware;
	
	public InputStates()
	{
		
	}
	
	public InputStates(InputControllerDefines.InputStatesEnum inputState)
	{
		InputState = inputState;
	}
	
	public InputStates(InputControllerDefines.InputStatesEnum inputState, float pressedTimeDelay)
	{
		
		InputState = inputState;
		PressedTimeDelay = pressedTimeDelay;
	}
}
