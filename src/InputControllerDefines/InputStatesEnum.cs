/*
 * Names four button states: steady Released and Pressed, plus the two transition states
 * JustBeenPressed and JustBeenReleased.
 */
using UnityEngine;

namespace InputControllerDefines {
	public enum InputStatesEnum
	{
		Released,
		JustBeenPressed,
		Pressed,
		JustBeenReleased
	}
}  
