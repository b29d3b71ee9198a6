/*
 * Lets the arrow keys nudge the monkey's horizontal speed while it is flying: each press of Right
 * adds a fixed amount to its x velocity and each press of Left takes the same amount away.
 */
using UnityEngine;

public class MonkeyInputController : MonoBehaviour 
{
	[SerializeField] private float _properXVelocity = 1.3f;

	private void Update()
	{
		if (CanUseArrowKeys())
		{
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				PropelMonkeyForward();
			}
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				DampenMonkeyVelocity();
			}
		}
	}

	/// <summary>
	/// Only the launched and jetpack states count as flying; in any other state, or with no state,
	/// the keys are ignored.
	/// </summary>
	private bool CanUseArrowKeys()
	{
		if (MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState() != null)
		{
			var state = MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState();

			if (state.GetType() == typeof(StateMonkeyLaunched) ||
			    state.GetType() == typeof(StateMonkeyJetpackActivate))
			{
				return true;
			}
		}
		return false;
	}

	private void PropelMonkeyForward()
	{
		Vector3 velVector = MonkeyBlastManager.Instance.Monkey.rigidbody.velocity;
		velVector.x += _properXVelocity;
		MonkeyBlastManager.Instance.Monkey.rigidbody.velocity = velVector;
	}

	private void DampenMonkeyVelocity()
	{
		Vector3 velVector = MonkeyBlastManager.Instance.Monkey.rigidbody.velocity;
		velVector.x -= _properXVelocity;
		MonkeyBlastManager.Instance.Monkey.rigidbody.velocity = velVector;
	}
}
