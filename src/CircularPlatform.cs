using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[AddComponentMenu("GameObjects/Platforms/CircularPlatform")]

public class CircularPlatform : PlatformController
{
	[MQ] public bool CounterClockwise = false;
	[MQ] public float RadiusX = 5.0f;
	[MQ] public float RadiusY = 5.0f;
	[MQ] public float FullTurnTime = 10.0f;

	public override void Start ()
	{
		base.Start();

		_movement = new Platform_Circular_Movement(RadiusX,RadiusY,FullTurnTime,CounterClockwise);
	}
}
