/*
 * Jetpack burn state: it turns the stored fuel into a deadline, adds a fixed push to the monkey's
 * velocity on each physics step while active, and returns to the launched state when Space is
 * released or the deadline passes. Leaving the state writes the unused time back as fuel for the
 * next burn.
 */
using UnityEngine;

public class StateMonkeyJetpackActivate : MonkeyBlastState
{
	public float JetPackPowerAdderOnX = 1f;
	public float JetPackPowerAdderOnY = 1f;
	public string JetPackAnimationToPlay;

	private MonkeyManager _monkeyManager;
	private Animation _animation;
	private float _timeForJetPackToDeactivate;
	private bool _jetPackActivated;
	
	public override void In()
	{
		_animation = GetComponent<Animation>();
		_animation.Play(JetPackAnimationToPlay);

		_monkeyManager = GetComponent<MonkeyManager>();
		// The deadline is now plus fuel: 2 seconds of fuel at time 10 gives 12.
		_timeForJetPackToDeactivate = Time.time + _monkeyManager.FuelTimeLeft;

		if (_monkeyManager.FuelTimeLeft > 0)
		{
			MonkeyBlastManager.Instance.EnableJetpack(true);
		}

		if (GameGlobals.MonkeyBlastTest > 0)
		{
			GameGlobals.MonkeyBlastTest_CannonBoostTimer = GameGlobals.MonkeyBlastTest_CannonBoostTime;
		}

		// base.In runs last so that CanPlayStateSound sees the new deadline and plays the sound
		// only if fuel remains.
		base.In();
	}

	protected override bool CanPlayStateSound()
	{
		return HasRocketPowerLeft();
	}

	public override void Execute()
	{
		if (HasRocketPowerLeft())
		{
			// In test mode the burn runs on its own countdown without Space and ends the state
			// once the timer drops below zero.
			if (GameGlobals.MonkeyBlastTest > 0)
			{
				GameGlobals.MonkeyBlastTest_CannonBoostTimer -= Time.deltaTime;
				if (GameGlobals.MonkeyBlastTest_CannonBoostTimer < 0)
				{
					GameGlobals.MonkeyBlastTest_CannonBoostTimer = 0;
					GetSM().ChangeState(typeof(StateMonkeyLaunched));
				}
				else
				{
					_jetPackActivated = true;

					if (MonkeyBlastManager.MonkeyBlastHUDWindow != null)
					{
						MonkeyBlastManager.MonkeyBlastHUDWindow.ActivateJetPack(_timeForJetPackToDeactivate - Time.time, _monkeyManager.JetPackActiveTime);
					}

					if (_monkeyManager.FuelTimeLeft <= 0)
					{
						MonkeyBlastManager.Instance.EnableJetpack(false);
					}
				}
			}
			else if (Input.GetKey(KeyCode.Space))
			{

				_jetPackActivated = true;

				if (MonkeyBlastManager.MonkeyBlastHUDWindow != null)
				{
					MonkeyBlastManager.MonkeyBlastHUDWindow.ActivateJetPack(_timeForJetPackToDeactivate - Time.time, _monkeyManager.JetPackActiveTime);
				}

				if (_monkeyManager.FuelTimeLeft <= 0)
				{
					MonkeyBlastManager.Instance.EnableJetpack(false);
				}
			}
			else if (Input.GetKeyUp(KeyCode.Space))
			{
				_jetPackActivated = false;
				GetSM().ChangeState(typeof(StateMonkeyLaunched));
			}
		}
		else
		{
			if (GameGlobals.MonkeyBlastTest > 0)
			{
				GameGlobals.MonkeyBlastTest_CannonBoostTimer = 0;
			}

			_jetPackActivated = false;
			GetSM().ChangeState(typeof(StateMonkeyLaunched));
		}

		// Tilts the monkey's up axis a little toward its direction of travel each frame, then
		// applies a fixed turn about that axis.
		transform.up = Vector3.Slerp(transform.up, rigidbody.velocity.normalized,  Time.deltaTime);
		transform.RotateAroundLocal(transform.up, 90);

	}

	private bool HasRocketPowerLeft()
	{
		return _timeForJetPackToDeactivate >= Time.time;
	}

	public override void Out()
	{
		// Leaving at 11.25 with a deadline of 12 keeps 0.75 seconds; leaving after the deadline
		// stores a value at or below zero, which RefuelJetpack treats as exhausted.
		_monkeyManager.FuelTimeLeft = _timeForJetPackToDeactivate - Time.time;
		MonkeyBlastManager.Instance.EnableJetpack(false);
	}

	private void FixedUpdate()
	{
		if (_jetPackActivated)
		{
			var vel = rigidbody.velocity;
			// The push is added once per physics step, so it follows the fixed timestep and not
			// the frame rate.
			vel.x = vel.x + JetPackPowerAdderOnX;
			vel.y = vel.y + JetPackPowerAdderOnY;
			rigidbody.velocity = vel;

			var normVel = rigidbody.velocity.normalized;
			normVel.z = 0;
			transform.up = Vector3.Slerp(transform.up, normVel, Time.deltaTime);
			transform.RotateAroundLocal(transform.up, 90);
		}
	}
}
