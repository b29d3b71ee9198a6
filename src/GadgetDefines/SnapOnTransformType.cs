/*
 * Lists attach points: Root_Transform at 0, five hand-related transforms, and ATTACH_TARGET last
 * at 6.
 */
using UnityEngine;

namespace GadgetDefines {
	public enum SnapOnTransformType
	{
		Root_Transform,
        LeftHand_Transform,
        RightHand_Transform,
        RightThumb_Transform,
        LeftThumb_Transform,
        LeftCapitate_Transform,
        ATTACH_TARGET
	}
}
