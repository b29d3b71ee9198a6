/*
 * Keeps a grappling hook gadget under the room's monkeys folder and exposes its start and end
 * transforms to other code.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/MonkeyGadgets/GrapplingHook")]
public class GrapplingHookController : GadgetController
{
	public Transform	StartTransform;
	public Transform	EndTransform;

    public override void Start()
	{
		base.Start();

		// Force the parent as the monkeys folder.
        transform.parent = RoomManager.GetMonkeysFolder().transform;
    }

	public Transform	GetEndTransform()
	{
		return EndTransform;
	}

	public Transform	GetStartTransform()
	{
		return StartTransform;
	}
}
