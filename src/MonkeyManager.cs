/*
 * Applies per-frame limits to the monkey's rigidbody and holds its jetpack fuel. After physics
 * each frame, LateUpdate keeps the monkey in a narrow z band while flying, stops it moving
 * backwards, caps its speed and bounces it up from a floor height, in that order. Fuel is a time
 * in seconds that the states read and write and that RefuelJetpack replaces. The jetpack counter
 * only goes down or back to its start value.
 */
using UnityEngine;

public class MonkeyManager : MonoBehaviour 
{
	/// <summary>
	/// Outside the 1.46 to 1.5 band the z position snaps back to 1.48; inside the band it is left
	/// alone.
	/// </summary>
	private const float LOCK_MONKEY_ON_Z = 1.48f;
	private const float MONKEY_UPPER_LIMIT_ON_Z = 1.5f;
	private const float MONKEY_LOWER_LIMIT_ON_Z = 1.46f;
	
	[SerializeField] private float _jetPackActiveTime = 2f;
	[SerializeField] private float _topXVelocityClamp = 10f;
	/// <summary>
	/// A value of -1 turns off the matching clamp, so the vertical cap is off by default.
	/// </summary>
	[SerializeField] private float _topYVelocityClamp = -1f;
	[SerializeField] private float _deathPlaneY = -0.2f;
	[SerializeField] private float _deathPlaneBounceToY = 1f;

	[HideInInspector]  public float FuelTimeLeft;
	private int _totalNumberOfJetPacks = 1;
	private int _initialNumberOfJetPacks;

	private void Start()
	{
		// In test mode the jetpack's full fuel time comes from the global test boost time.
		if (GameGlobals.MonkeyBlastTest > 0)
		{
			_jetPackActiveTime = GameGlobals.MonkeyBlastTest_CannonBoostTime;
		}

		_initialNumberOfJetPacks = _totalNumberOfJetPacks;
		FuelTimeLeft = _jetPackActiveTime;

		var vfxTargetComponent = gameObject.GetComponent<VfxTarget>();
		if (vfxTargetComponent == null)
		{
			gameObject.AddComponent<VfxTarget>();
		}
	}

	public void EnableVfx(bool enabled)
	{
		var vfxTarget = GetComponent<VfxTarget>();

		if (vfxTarget == null)
		{
			return;
		}

		vfxTarget.DisableInteract = !enabled;
	}

	private void LateUpdate()
	{
		PreventMonkeyToMoveOnZ();

		ClampTheMonkeyToMovingForward();

		ClampVelocityOfMonkey();

		DeathPlane();
	}

	private void PreventMonkeyToMoveOnZ()
	{
		if (MonkeyBlastManager.Instance.MonkeyStateMachine == null)
		{
			return;
		}

		var state = MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState();

		if (state != null)
		{
			if (state.GetType() == typeof(StateMonkeyLaunched) || 
			    state.GetType() == typeof(StateMonkeyJetpackActivate))
			{
				var vel = rigidbody.velocity;
				vel.z = 0;
				rigidbody.velocity = vel;

				if (transform.position.z > MONKEY_UPPER_LIMIT_ON_Z || transform.position.z < MONKEY_LOWER_LIMIT_ON_Z)
				{
					Vector3 pos = transform.position;
					pos.z = LOCK_MONKEY_ON_Z;
					transform.position = pos;
				}
			}
		}
	}

	/// <summary>
	/// Unlike the LateUpdate version, this always snaps z to 1.48 in the flying states, and it
	/// needs the state machine to exist.
	/// </summary>
	public void ForcePreventMonkeyToMoveOnZ()
	{
		var state = MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState();

		if (state != null)
		{
			if (state.GetType() == typeof(StateMonkeyLaunched) || 
			    state.GetType() == typeof(StateMonkeyJetpackActivate))
			{
				var vel = rigidbody.velocity;
				vel.z = 0;
				rigidbody.velocity = vel;

				Vector3 pos = transform.position;
				pos.z = LOCK_MONKEY_ON_Z;
				transform.position = pos;
			}
		}
	}

	private void DeathPlane()
	{
		if (transform.position.y > _deathPlaneY)
		{
			return;
		}

		// Dropping to -0.2 or below moves the monkey up by its vertical speed plus 1 and leaves
		// its velocity alone, so falling at -4 puts it at y 5.
		float bounceValue = Mathf.Abs(rigidbody.velocity.y) + _deathPlaneBounceToY;

		Vector3 pos = transform.position;
		pos.y = bounceValue;
		transform.position = pos;
	}

	public void DecrementUseOfOneJetPack()
	{
		_totalNumberOfJetPacks--;
	}

	public void ResetNumberOfJetPacks()
	{
		_totalNumberOfJetPacks = _initialNumberOfJetPacks;
	}

	public void RefuelJetpack(float addedTime)
	{
		// If jetpack was exhausted before, start the vfx if its currently flying
		if(FuelTimeLeft <= 0 && addedTime > 0)
		{
			var state = MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState();
			if (state != null)
			{
				if (state.GetType() == typeof(StateMonkeyLaunched))
				{
					MonkeyBlastManager.Instance.EnableJetpack(true);
				}
				else if (state.GetType() == typeof(StateMonkeyJetpackActivate))
				{
					MonkeyBlastManager.Instance.EnableJetpack(true, true);
				}
			}
		}

		// Fuel is replaced, not added to: refuelling with 2 leaves 2 seconds whatever was left
		// before.
		FuelTimeLeft = addedTime;

		if (MonkeyBlastManager.MonkeyBlastHUDWindow != null)
		{
			MonkeyBlastManager.MonkeyBlastHUDWindow.EnableFuelBarAnimation(true);
			MonkeyBlastManager.MonkeyBlastHUDWindow.ActivateJetPack(FuelTimeLeft, _jetPackActiveTime);
		}
	}

	private void ClampVelocityOfMonkey()
	{
		Vector3 velocity = rigidbody.velocity;

		if (_topXVelocityClamp != -1)
		{
			if (velocity.x > _topXVelocityClamp)
			{
				velocity.x = _topXVelocityClamp;
			}
		}

		if (_topYVelocityClamp != -1)
		{
			// The y cap works on magnitude and keeps the sign: with a cap of 5, -8 becomes -5 and
			// 8 becomes 5.
			if (Mathf.Abs(velocity.y) > _topYVelocityClamp)
			{
				if (velocity.y < 0)
				{
					velocity.y = -_topYVelocityClamp;
				}
				else
				{
					velocity.y = _topYVelocityClamp;
				}
			}
		}

		rigidbody.velocity = velocity;
	}

	private void ClampTheMonkeyToMovingForward()
	{
		Vector3 velVector = rigidbody.velocity;

		// Any backwards drift, such as from the left-arrow push, is cut to zero before the speed
		// caps run.
		if (velVector.x < 0)
		{
			velVector.x = 0;
			rigidbody.velocity = velVector;
		}
	}

	public float JetPackActiveTime
	{
		get
		{
			return _jetPackActiveTime;
		}
	}
}
