/*
 * Makes the box collider a trigger, and asks any entering collider's AnimationController to play
 * the particles named by ParticlesPrefabName, passed through an AnimationEvent.
 */
using UnityEngine;

[RequireComponent (typeof (BoxCollider))]
public class ParticlesTriggerTool : MonoBehaviour {
	public string ParticlesPrefabName = string.Empty;

	// Use this for initialization
	void Start () {
		var collider = GetComponent<BoxCollider> ();
		// Needed so entering colliders raise OnTriggerEnter instead of colliding.
		collider.isTrigger = true;
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnTriggerEnter(Collider hit) {
		var anim = hit.GetComponent<AnimationController>();
		if (anim) {
			AnimationEvent evt = new AnimationEvent ();
			evt.stringParameter = ParticlesPrefabName;
			anim.PlayCallbackParticles(evt);
		} else {
			GameFlow.Log("ParticlesTriggerTool : No AnimationController");
		}	
	}
	void OnTriggerExit(Collider hit) {
	}

}
