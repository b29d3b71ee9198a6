/*
 * Names eight avatar joints, from Head at 0 to Pelvis at 7.
 */
using UnityEngine;

namespace MonkeyJoints {
	public enum AvatarJoints
	{
		Head,
        Tail,
        LeftFoot,
        RightFoot,
        RightHands,
        LeftHands,
        Char,
        Pelvis
	}
}
