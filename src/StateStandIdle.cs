/*
 * Idle player state. Entry resets the paper-doll monkey to the manager's default position,
 * rotation and zero velocity, plays the idle clip, returns the cannon to idle and clears the
 * collider's physics material. Execute lazily finds the manager and enters StateJumpIntoCannon
 * while X is held.
 */
using UnityEngine;

public class StateStandIdle : State
{
	MonkeyBlasterManager _monkeyBlasterManager;
	Animation _animation;
	public string IdleAnimation;
	
	void Start () {
		_animation = GetComponent<Animation>();
	}
	
	public override void In ()
	{
		// The manager is only found in Execute, so an entry before any Execute skips the whole
		// reset.
		if (_monkeyBlasterManager) {
			Debug.Log ("StateStandIdle In()");
			_monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity = Vector3.zero;
			_monkeyBlasterManager.PaperDollMonkey.transform.position = MonkeyBlasterManager.DEFAULT_MONKEY_POSITION;
			_monkeyBlasterManager.PaperDollMonkey.transform.rotation = MonkeyBlasterManager.DEFAULT_MONKEY_ROTATION;
			
			_animation.Play(IdleAnimation);
			
			// this causes cannon to go back to idle as well
			_monkeyBlasterManager.CannonStateMachine.ChangeState(typeof(CannonStateIdle));
			
			// remove physic material
			GetComponent<CapsuleCollider>().material = null;
		}
	}
	
	public override void Execute ()
	{
		if (!_monkeyBlasterManager) {
			_monkeyBlasterManager = GameObject.Find("MonkeyBlasterManager").GetComponent<MonkeyBlasterManager>();
		}
		if (Input.GetKey(KeyCode.X)) {
			GetSM().ChangeState(typeof(StateJumpIntoCannon));
		}
	}
	
	public override void Out ()
	{
	
	}
}
