/*
 * A button that, on click, sends the set object and/or color as the argument of MessageOnClick. It
 * can send to a chosen object, upward through its parents, and down through its container.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/Buttons/Others/ObjectSenderButton")]
public class UIObjectSenderButton : UIButton
{
	public GameObject ObjectToSend;
    /// <summary>
    /// Color.clear means no color is set, so a fully transparent black is never sent.
    /// </summary>
    public Color ColorToSend = Color.clear;


	public override void OnClick()
	{
        // The object and the color are checked separately, so one click can send two messages to
        // each target.
        if (ObjectToSend != null)
        {
            if (ObjectToMessage != null)
            {
                ObjectToMessage.SendMessage(MessageOnClick, ObjectToSend, SendMessageOptions.DontRequireReceiver);
            }

            if (MessageToParent)
            {
                SendMessageUpwards(MessageOnClick, ObjectToSend, SendMessageOptions.DontRequireReceiver);
            }

            if (MessageToContainer)
            {
                // BroadcastMessage from the parent reaches the parent and all of its children,
                // including this button.
                transform.parent.BroadcastMessage(MessageOnClick, ObjectToSend, SendMessageOptions.DontRequireReceiver);
            }
        }

        if (ColorToSend != Color.clear)
        {
            if (ObjectToMessage != null)
            {
                ObjectToMessage.SendMessage(MessageOnClick, ColorToSend, SendMessageOptions.DontRequireReceiver);
            }

            if (MessageToParent)
            {
                SendMessageUpwards(MessageOnClick, ColorToSend, SendMessageOptions.DontRequireReceiver);
            }

            if (MessageToContainer)
            {
                transform.parent.BroadcastMessage(MessageOnClick, ColorToSend, SendMessageOptions.DontRequireReceiver);
            }
        }
	}
}
