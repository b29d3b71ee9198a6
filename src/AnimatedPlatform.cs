using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[AddComponentMenu("GameObjects/Platforms/AnimatedPlatform")]

public class AnimatedPlatform : PlatformController
{
	// Use this for initialization
	public override void Start ()
	{
		base.Start();
	}
}
