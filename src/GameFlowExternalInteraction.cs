/*
 * Tells the hosting page that a level has loaded, passing the level name and 1 or 0 for a social
 * area.
 */
using UnityEngine;

public class GameFlowExternalInteraction : MonoBehaviour
{
	public static void OnLevelLoad(string levelName)
	{
		Debug.Log("GameFlowExternalInteraction.OnLevelLoad: Calling mq.client.events.onLevelLoad");

        Application.ExternalCall("mq.client.events.onLevelLoad", levelName, PlayerStatus.IsInASocialArea() ? 1 : 0);
	}
}
