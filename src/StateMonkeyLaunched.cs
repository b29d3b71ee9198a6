/*
 * Monkey state for the flight after the cannon fires. In starts the looping launch animation with
 * the jetpack flame, caches both gravity vectors and shows the flying HUD. Execute steers the body
 * along its velocity, swaps global gravity between rising and falling, scores the x position, and
 * moves on to the jetpack, idle or halted state. The bounce helpers play a splat clip through a
 * coroutine, which Out stops.
 */
using UnityEngine;

public class StateMonkeyLaunched : MonkeyBlastState
{
	private static float					ACTIVATE_JET_PACK_AFTER_SECONDS	= 0.01f;
	
	private Animation						_animation;
	private MonkeyManager					_monkeyManager;
	private float							_timeToActivateJetpackFunctionality;	
	private Vector3							gravityWhenFlying;
	private Vector3							gravityWhenFalling;
	public string							LaunchAnimation					= "LauncherLoop01";
	public string							BounceAnimation					= "LauncherSplat01";
	
	public override void In ()
	{
		base.In();
		
		_animation = GetComponent<UnityEngine.Animation>();
		_animation.wrapMode = WrapMode.Loop;
		_monkeyManager = GetComponent<MonkeyManager>();
		
		PlayLaunchAnimation();

		// Space is ignored for starting the jetpack until this time, 0.01 s after entering.
		_timeToActivateJetpackFunctionality = Time.time + ACTIVATE_JET_PACK_AFTER_SECONDS;
		
		gravityWhenFlying = new Vector3(0, MonkeyBlastManager.Instance.GravityWhenFlying, 0);
		gravityWhenFalling = new Vector3(0, MonkeyBlastManager.Instance.GravityWhenFalling, 0);
		
		if (MonkeyBlastManager.MonkeyBlastHUDWindow != null)
		{
			MonkeyBlastManager.MonkeyBlastHUDWindow.DisplayFlyingUI();
		}
	}
	
	public override void Execute ()
	{
		Vector3 vel = rigidbody.velocity.normalized;
		vel.z = 0f;
		// Each call turns the up axis a deltaTime fraction of the way toward the flattened
		// velocity direction, then spins 90 degrees about it.
		transform.up = Vector3.Slerp( transform.up, vel, Time.deltaTime );
		transform.RotateAroundLocal( transform.up, 90f );
		
		if (Application.isEditor && Input.GetKeyUp(KeyCode.F7))
		{
			MonkeyBlastManager.Instance.DynamicGroundCreator.ResetDynamicLevelCreation();
			GetSM().ChangeState(typeof(StateMonkeyIdle));
		}
		
		if (Input.GetKeyDown(KeyCode.Space) && 
			_timeToActivateJetpackFunctionality < Time.time && 
			_monkeyManager.FuelTimeLeft <= _monkeyManager.JetPackActiveTime )
		{
			GetSM().ChangeState(typeof(StateMonkeyJetpackActivate));
		}
		
		if (GameGlobals.MonkeyBlastTest > 0 && GameGlobals.MonkeyBlastTest_CannonBoostTimer > 0.0f)
		{
			GetSM().ChangeState(typeof(StateMonkeyJetpackActivate));
		}
		
		// Physics.gravity is global, so the value chosen here stays in force for every body until
		// something else changes it.
		if (rigidbody.velocity.y > 0f)
		{
			Physics.gravity = gravityWhenFlying;
		}
		else
		{
			Physics.gravity = gravityWhenFalling;
		}

		if (MonkeyBlastManager.MonkeyBlastHUDWindow != null)
		{
			MonkeyBlastManager.MonkeyBlastHUDWindow.UpdateMonkeyScore( (int) transform.position.x );
		}
		
		//If we are not moving enough and we are close to the ground, then stop the action.
		if (Mathf.Abs(rigidbody.velocity.x) <= 0.2f)
		{
			if (Mathf.Abs(rigidbody.velocity.y) <= 0.2f)
			{
				// All three conditions must hold: both speeds at most 0.2 and height below 1. The
				// effects are turned off before StateMonkeyHalted is queued.
				if (rigidbody.position.y < 1f)
				{
					GetComponent<MonkeyManager>().EnableVfx(false);
					GetComponent<MinigameStateMachine>().ChangeState( typeof(StateMonkeyHalted) );
				}
			}
		}
	}
	
	public override void Out ()
	{
		StopAllCoroutines();
		// The one-argument off call leaves the flame as KeepTheFire says and stops the boost.
		MonkeyBlastManager.Instance.EnableJetpack(false);
	}
	
	public void PlayLaunchAnimation()
	{
		_animation.CrossFade(LaunchAnimation, 0.1f);
		_animation[LaunchAnimation].speed = 1;
		MonkeyBlastManager.Instance.EnableJetpack(true, false);
	}
	
	public void PlayBounceAnimation(float speed)
	{
		// Speeds above 3 are capped, so a request of 5 plays the splat at triple speed.
		if (speed > 3)
		{
			speed = 3;
		}
		
		_animation[BounceAnimation].speed = speed;
		PlayBounceAnimation();
	}
	
	public void PlayBounceAnimation()
	{
		StartCoroutine( WaitForBounceAnimationToFinish() );
	}
	
	System.Collections.IEnumerator WaitForBounceAnimationToFinish()
	{
		MonkeyBlastManager.Instance.EnableJetpack(false);
		_animation.Play(BounceAnimation);
		// After waiting the clip's length, the launch loop resumes only if the monkey is above 10
		// and moving vertically faster than 5.
		yield return new WaitForSeconds( _animation.GetClip(BounceAnimation).length );
		if (rigidbody.position.y > 10f)
		{
			//Make sure we are flying
			if (Mathf.Abs( rigidbody.velocity.y ) > 5.0f)
			{
				_animation.Play(LaunchAnimation);
			}
		}
	}
}
