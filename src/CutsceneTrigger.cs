using UnityEngine;

public class CutsceneTrigger : MonoBehaviour {

	/// <summary>
	/// Any collider entering adds another controller, so each entry replays the cutscene from the
	/// start.
	/// </summary>
	void OnTriggerEnter(Collider monkeyCollider) {
		//"monkeyCollider" gives us access to the player that collided with the cutscene trigger box
		
		//Add CutsceneController component upon player collision with the cutscene trigger box
		Debug.Log ("Cutscene triggered");
		CutsceneController controller = gameObject.AddComponent<CutsceneController>();
	}
}
