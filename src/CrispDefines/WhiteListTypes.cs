/*
 * Names two whitelist kinds, PRIVATE as 0 and PUBLIC as 1.
 */
using UnityEngine;

namespace CrispDefines {
	public enum WhiteListTypes
	{
		PRIVATE,
        PUBLIC
    }
}
