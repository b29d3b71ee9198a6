/*
 * Names two dependency kinds: Sound as 0, the default, and Particle as 1.
 */
using UnityEngine;

namespace IPrefabDependenciesDefines {
	public enum PrefabDependencyType
	{
		Sound,
		Particle
	}
	
}
