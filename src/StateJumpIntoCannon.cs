/*
 * Player state for entering the cannon. On entry it lifts the object slightly, plays the jump-in
 * clip with a small upward velocity change, and stops the animation once the clip's length has
 * passed. Each Execute lazily finds the manager and moves to StateShootOutOfCannon once the
 * cannon's state machine is in CannonStateShoot.
 */
using UnityEngine;
using System.Collections;

public class StateJumpIntoCannon : State
{
	MonkeyBlasterManager _monkeyBlasterManager;
	Animation _animation;
	float _initialYPos;
	float _lengthOfAnimation;
	public string JumpIntoCannonAnimation = "LauncherIN01";
	
	void Start () {
		_animation = GetComponent<Animation>();
	}
	
	public override void In () {
		Debug.Log ("StateJumpIntoCannon In()");
		
		// stop the player from falling
		_initialYPos = transform.position.y;
		// Raises the object 0.1 units above its entry height, so a y of 2.0 becomes 2.1.
		transform.position = new Vector3(transform.position.x, _initialYPos + .1f, transform.position.z);
		
		_lengthOfAnimation = _animation.GetClip(JumpIntoCannonAnimation).length;
		
		// play jump into cannon animation
		_animation.Play(JumpIntoCannonAnimation);
		
		// slightly jump up
		rigidbody.AddForce(0f, 7f, 0f, ForceMode.VelocityChange);
		
		// wait till animation clip is over, then stop animation
		StartCoroutine(WaitTillAnimationClipIsOver(_lengthOfAnimation));
	}
	
	public override void Execute () {
		if (!_monkeyBlasterManager) {
			_monkeyBlasterManager = GameObject.Find("MonkeyBlasterManager").GetComponent<MonkeyBlasterManager>();
		}
		if (_monkeyBlasterManager != null) {
			// Compares the exact runtime type, so a subclass of CannonStateShoot would not trigger
			// the shot.
			if (_monkeyBlasterManager.CannonStateMachine.GetCurrentState().GetType() == typeof(CannonStateShoot)) {
				GetSM ().ChangeState(typeof(StateShootOutOfCannon));
			}
		}
	}
	
	public override void Out () {
	}
	
	IEnumerator WaitTillAnimationClipIsOver(float lengthOfAnimation)
	{
		// Waits the clip length in seconds before stopping every animation on the component.
		yield return new WaitForSeconds(lengthOfAnimation);
		_animation.Stop();
	}
}
