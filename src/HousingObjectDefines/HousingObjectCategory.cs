/*
 * Names housing object categories: None at 0, then twelve categories ending with Trophee at 12.
 */
using UnityEngine;

namespace HousingObjectDefines {
	public enum HousingObjectCategory {
		None,
	 	Appliance,
	 	Bouncer,
	 	Deco,
	 	Electronic,
	 	Event,
	 	Furniture,
	 	Light,
	 	Nick,
		Paintable,
	 	Pet,
	 	Plant,
	 	Trophee
	};
}
