/*
 * Names two race kinds: Normal, the zero default, and TorchRally.
 */
using UnityEngine;

namespace RaceDefines {
    public enum RaceType {
	   	Normal,
	   	TorchRally
	}
}
