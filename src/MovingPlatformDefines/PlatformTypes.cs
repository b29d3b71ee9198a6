/*
 * Names three platform kinds with SnapOn as the zero default, and Count equals 3.
 */
using UnityEngine;

namespace MovingPlatformDefines {
    public enum PlatformTypes {
	    SnapOn,
	    Basic,
		Vines,
		Count
	}
}
