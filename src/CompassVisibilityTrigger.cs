/*
 * Shows or hides the HUD objective tracker, following ShowCompass, whenever any collider enters;
 * its box is drawn in the editor.
 */
using UnityEngine;

public class CompassVisibilityTrigger : MonoBehaviour
{
	[MQ]
	public bool ShowCompass;

	private void OnTriggerEnter(Collider monkey)
	{
		GameFlow.HUDWindow.ObjectiveTracker.HideTracking(!ShowCompass);
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireCube(transform.position, transform.localScale);
	}
}
