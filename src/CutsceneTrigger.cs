using UnityEngine;

public class CutsceneTrigger : MonoBehaviour {

	private bool triggered;

	/// <summary>
	/// The first player entry adds a single controller, so the cutscene plays only once.
	/// </summary>
	void OnTriggerEnter(Collider monkeyCollider) {
		if (triggered || !monkeyCollider.CompareTag("Player")) {
			return;
		}
		triggered = true;
		//"monkeyCollider" gives us access to the player that collided with the cutscene trigger box
		
		//Add CutsceneController component upon player collision with the cutscene trigger box
		Debug.Log ("Cutscene triggered");
		CutsceneController controller = gameObject.AddComponent<CutsceneController>();
	}
}
