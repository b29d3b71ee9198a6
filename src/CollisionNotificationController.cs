/*
 * Holds only a message name for collision notifications, "Hit" by default.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Misc/CollisionNotificationController")]
public class CollisionNotificationController : MonoBehaviour 
{
	public string	OnCollisionMessage = "Hit";
}
