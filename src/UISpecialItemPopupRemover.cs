/*
 * Clears the first SpecialItem notification from the HUD notification proxy when this component
 * starts.
 */
using UnityEngine;

public class UISpecialItemPopupRemover : MonoBehaviour
{
	// Use this for initialization
	void Start()
    {
        GameFlow.HUDWindow.NotificationProxy.ClearFirstNotificationOfType(NotificationEventType.SpecialItem);
	}
}
