/*
 * Names two kinds of power bonus: Value as 0 and Duration as 1.
 */
using UnityEngine;

namespace EffectDefines {
	public enum PowerBonusTypes
	{
		Value,
		Duration
	}

}
