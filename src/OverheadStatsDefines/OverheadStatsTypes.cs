/*
 * Names four overhead stat kinds, from Health at 0 to Banana at 3.
 */
using UnityEngine;

namespace OverheadStatsDefines {
	public enum OverheadStatsTypes
	{
		OverheadStats_Health,
        OverheadStats_Pet,
        OverheadStats_Reputation,
        OverheadStats_Banana
	}
}
