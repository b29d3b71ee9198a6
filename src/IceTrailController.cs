/*
 * Holds the ice trail's dimension, offset and freeze duration as MQConstant fields.
 */
using UnityEngine;
using A2m.Server;

public class IceTrailController : DataComponentAccessor
{
	[MQConstant]
	public Vector2 Dimension;

	[MQConstant]
	public Vector2 Offset;

	[MQConstant]
	public int FreezeDuration;

}
