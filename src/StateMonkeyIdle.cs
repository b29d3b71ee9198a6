/*
 * Start-of-run state: it returns the monkey, camera, cannon and level to their starting setup,
 * refills the jetpack and shows the idle HUD. It then waits for Space or a finished touch to begin
 * a run.
 */
using UnityEngine;

public class StateMonkeyIdle : MonkeyBlastState
{
	public string IdleAnimationToPlay = "Idle02";
	public Vector3 InitialPositionOfMonkey;
	public Transform CannonJoint;
	public FollowCamScript FollowCamScript;
	private Animation _animation;
	private MonkeyManager _monkeyManager;

	public override void In()
	{
		base.In();

		MonkeyBlastManager.Instance.StopMusic();
		MonkeyBlastManager.Instance.DynamicGroundCreator.ResetDynamicLevelCreation();

		transform.position = InitialPositionOfMonkey;

		FollowCamScript.ResetCameraPosition();

		CannonJoint.rotation = Quaternion.Euler(CannonInputController.CANNON_MIN_ROTATION_ANGLE);

		_animation = GetComponent<Animation>();
		_animation.wrapMode = WrapMode.Loop;
		_animation.Play(IdleAnimationToPlay);

		_monkeyManager = GetComponent<MonkeyManager>();
		// RefuelJetpack turns the jetpack back on only in flying states, so here it just fills
		// fuel to the full active time and updates the HUD.
		_monkeyManager.RefuelJetpack(_monkeyManager.JetPackActiveTime);

		Physics.gravity = new Vector3(0, MonkeyBlastManager.Instance.GravityWhenFlying, 0);

		if (MonkeyBlastManager.MonkeyBlastHUDWindow != null)
		{
			MonkeyBlastManager.MonkeyBlastHUDWindow.DisplayIdleUI();
		}

		MonkeyBlastManager.Instance.ShutdownJetpack();
		MonkeyBlastManager.Instance.ResetTracking();

		GetComponent<MonkeyManager>().EnableVfx(true);
	}

	public override void Execute()
	{
		if (Input.GetKeyDown(KeyCode.Space)
			|| (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended))
		{
			// A start input with no plays left opens the buy-tokens prompt and stays idle.
			if (MonkeyBlastManager.Instance.HasRemainingPlays())
			{
				GetSM().ChangeState(typeof(StateMonkeyJumpIntoCannon));
			}
			else
			{
				MonkeyBlastManager.MonkeyBlastHUDWindow.ShowBuyTokens();
			}
		}
	}

	public override void Out()
	{

	}
}
