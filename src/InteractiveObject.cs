/*
 * Holds serialized interaction settings (flags, an attach transform, key-interaction offsets and
 * trigger radii) and has no behaviour; KeyInteractive defaults to true.
 */
using UnityEngine;

public class InteractiveObject : DataComponentAccessor
{
	[MQ]
	public bool InspectorInteractive;
	[MQ]
	public bool LocalInteraction;
	public Transform AttachTo;
	[MQ]
	public float KeyInteractionOffsetX;
	[MQ]
	public float KeyInteractionOffsetY;
	[MQ]
	public bool UseObjectCollision;
	[MQ]
	public float KeyInteractionTriggerRadiusX;
	[MQ]
	public float KeyInteractionTriggerRadiusY;
	[MQ]
	public bool KeyInteractive = true;
}
