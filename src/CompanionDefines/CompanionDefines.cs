/*
 * Declares two parameterless void delegate types for callbacks that take nothing and return
 * nothing.
 */
using UnityEngine;

namespace CompanionDefines {
	public delegate void DeactivateEventDelegate();
	public delegate void OnEventCompletedDelegate();
}
