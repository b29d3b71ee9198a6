/*
 * Face-plant landing state: it stops the monkey, turns it to a fixed heading, shuts down the
 * jetpack, plays one of two landing animations and then moves to the halted state.
 */
using System.Collections;
using UnityEngine;

public class StateMonkeyFacePlant : MonkeyBlastState
{
	public string FacePlantAnimationToPlay = "LauncherStop01_OUT";
	private string FacePlantFunnyAnimationToPlay = "LauncherSlide01_OUT";
	private Animation _animation;
	private const float FACEPLANT_ALTERNATIVE_FREQUENCY = 0.9f;

	public override void In()
	{
		base.In();

		_animation = GetComponent<Animation>();
		_animation.wrapMode = WrapMode.Once;

		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		transform.rotation = Quaternion.Euler(0f, 90f, 0f);

		StartCoroutine(WaitForFacePlantAnimationToFinish());

		Physics.gravity = new Vector3(0, MonkeyBlastManager.Instance.GravityWhenFlying, 0);

		MonkeyBlastManager.Instance.ShutdownJetpack();
	}

	public override void Out()
	{
		GetSM().ChangeState(typeof(StateMonkeyHalted));
	}

	public override void Execute()
	{
		base.Execute();

	}

	private IEnumerator WaitForFacePlantAnimationToFinish()
	{
		string useAnim = FacePlantAnimationToPlay;
		// Random.value lies between 0 and 1, so the slide animation plays on roughly one landing
		// in ten.
		if (Random.value > FACEPLANT_ALTERNATIVE_FREQUENCY)
		{
			useAnim = FacePlantFunnyAnimationToPlay;
			Debug.Log(" useAnim " + useAnim);
		}
		_animation.Play(useAnim);
		// Waits twice the clip's length before halting.
		yield return new WaitForSeconds(_animation.GetClip(useAnim).length * 2f);

		GetSM().ChangeState(typeof(StateMonkeyHalted));
	}
}
