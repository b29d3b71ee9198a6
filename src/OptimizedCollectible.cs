// This is a variant script for collectible items.
// This file processes all things on every update without single time based coroutine.
using UnityEngine;


/// <summary>
/// Optimized collectible.
/// This is the utility class for collectible thing which optimized for mobile platform.
/// </summary>
[AddComponentMenu("GameObjects/Collectible/OptimizedCollectible")]
public class OptimizedCollectible : MonoBehaviour
{
	/// <summary>
	/// The Y rotate speed in degree per second.
	/// </summary>
	public float YRotateSpeedDegreePerSec = 180.0f;
	
	/// <summary>
	/// The detection distance squared.
	/// If the player comes close to the collectible thing in this distance, the thing is collected.
	/// Note that the calculation is performed by squared length of distance vector.
	/// </summary>
	public float DetectionDistanceSquared = 2.0f;
	
	/// <summary>
	/// The detect from player offset.
	/// In order to calculate the detection distance, the offset is added to the player position 
	/// rather than use exact position of player itself.
	/// </summary>
	public Vector3 DetectFromPlayerOffset = new Vector3(0.0f, 1.0f, 0.0f);

	
	/// <summary>
	/// Raises the update event.
	/// This is the central manager method which rotate the thing, check distance, and sends collected message.
	/// This method is internally use utility method (process) and the detection distance of Z position is
	/// hard-corded in order to optimize.
	/// </summary>
	public void Update()
	{
		if(GameFlow.Player != null)	// we got Player GameObject!
		{
			Vector3 playerPos = GameFlow.Player.transform.position + DetectFromPlayerOffset;
			// A cheap depth filter comes before the full distance test.
			if(Mathf.Abs(playerPos.z - transform.position.z) < 10.0f)
			{
				// when distance is less than 15 meters, we consider collection
				if((playerPos - transform.position).sqrMagnitude < 15 * 15)
				{
					// y -axis rotation
					float rotateDegree = YRotateSpeedDegreePerSec * Time.deltaTime;
					// Spinning only happens within 15 units, so distant items stay still.
					gameObject.transform.Rotate(new Vector3(0, rotateDegree, 0));
					
					CharacterController characterController = GameFlow.Player.GetComponent<CharacterController>();
					if(characterController != null)
					{
						// With a CharacterController, its center replaces DetectFromPlayerOffset
						// for the pickup test.
						playerPos = GameFlow.Player.transform.position + characterController.center;
					}
					
					// detects distance
					if((playerPos - transform.position).sqrMagnitude < DetectionDistanceSquared)
					{
						// Send Message "OnPickupByPlayer" to same GameObject with this script
						// Message will be handled by any other script attached to the same GameObject
						// At least, you can createa new script which handles this message and do something you want to implement
						gameObject.SendMessage("OnPickupByPlayer");
					}
				}
			}
		}
	}
}
