using System.Collections.Generic;
using UnityEngine;

namespace picoLib
{
	// A named animation clip of an animation bank.
	[System.Serializable]
	public class AnimInfo
	{
		public string Name;
		public AnimationClip Animation;
	}

	// An animation bank prefab: clips by name, filled in the inspector.
	public class AnimationBank : MonoBehaviour
	{
		public List<AnimInfo> Animations = new List<AnimInfo>();

		void Awake()
		{
			gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
		}

		public AnimationClip GetAnimation(string animName)
		{
			foreach (AnimInfo animInfo in Animations)
			{
				if (animInfo.Name == animName)
				{
					return animInfo.Animation;
				}
			}
			return null;
		}
	}
}
