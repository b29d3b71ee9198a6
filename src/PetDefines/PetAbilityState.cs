using UnityEngine;

namespace PetDefines {
	public enum PetAbilityState 
	{
		Unknown,
		/// <summary>
		/// States run from In through Loop to Out; Unknown (0) is the default.
		/// </summary>
		In,		// this ability is being cast, but still interruptable		
		Loop,	// this ability is cast, and the charge timer has expired, but not in out state yet
		Out		// this ability is being released - some logic may be different
	}
}
