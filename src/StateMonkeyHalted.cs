/*
 * Final state of a run: it stops the monkey, plays the end music and a celebration animation, then
 * shows the game-over screen with score and rewards. Only once that screen is up does Space lead
 * back to idle, and leaving this state stores the best distance.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = System.Random;

public class StateMonkeyHalted : MonkeyBlastState
{
	public string HaltAnimationToPlay = "MiniGameBestScore";
	public string HaltIdleAnimationToPlay = "Idle02";
	private Animation _animation;
	private bool _canProceed;

	/// <summary>
	/// The state clip is played as music in In, not as a state sound.
	/// </summary>
	protected override bool CanPlayStateSound()
	{
		return false;
	}

	public override void In()
	{
		base.In();

		MonkeyBlastManager.Instance.PlayMusic(stateAudioClip);

		_animation = GetComponent<Animation>();
		_animation.wrapMode = WrapMode.Loop;

		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		transform.rotation = Quaternion.Euler(0f, 105f, 0f);

		// ShowGameOver sets this to true, so input is ignored until the end screen appears.
		_canProceed = false;

		StartCoroutine(WaitForHaltAnimationToFinish());
		Physics.gravity = new Vector3(0f, MonkeyBlastManager.Instance.GravityWhenFlying, 0f);

		MonkeyBlastManager.Instance.ShutdownJetpack();

		GetComponent<MonkeyManager>().EnableVfx(false);
	}

	public override void Out()
	{
		MonkeyBlastManager.Instance.DynamicGroundCreator.ResetDynamicLevelCreation();
		
		CleanupGame();
	}

	public override void Execute()
	{
		base.Execute();

		if (_canProceed)
		{
			if(Input.GetKeyUp(KeyCode.Space))
			{
				// With no plays left the buy-tokens prompt opens, but the state still returns to
				// idle.
				if (!MonkeyBlastManager.Instance.HasRemainingPlays())
				{
					MonkeyBlastManager.MonkeyBlastHUDWindow.ShowBuyTokens();
				}

				GetSM().ChangeState(typeof(StateMonkeyIdle));
			}
		}
	}

	private void CleanupGame()
	{
		var distanceTraveled = transform.position.x;

		var monkeyManager = GetComponent<MonkeyManager>();

		// Distance is the monkey's x, so a run ending at 123.7 against a best of 100 stores 123.
		if (distanceTraveled > MonkeyBlastManager.Instance.PreviousFurthestDistance)
		{
			MonkeyBlastManager.Instance.PreviousFurthestDistance = (int)distanceTraveled;
		}
	}

	private IEnumerator WaitForHaltAnimationToFinish()
	{
		_animation.Play(HaltAnimationToPlay);
		yield return new WaitForSeconds(_animation.GetClip(HaltAnimationToPlay).length);

		_animation.Play(HaltIdleAnimationToPlay);

		ShowGameOver();
	}

	private void ShowGameOver()
	{
		// Without a HUD window there is nothing to show, so the run goes straight back to idle.
		if (MonkeyBlastManager.MonkeyBlastHUDWindow == null)
		{
			GetSM().ChangeState(typeof(StateMonkeyIdle));
			return;
		}

		var distance = transform.position.x;
		var monkeyManager = GetComponent<MonkeyManager>();
		
		var score = MonkeyBlastManager.GetScore(distance);
		var bananaReward = MonkeyBlastManager.GetBananaReward(score);
		var xpReward = MonkeyBlastManager.GetXpReward(score);

		MonkeyBlastManager.Instance.ReportComplete((int)distance, score);

		_canProceed = true;
		Analytics.MiniGame.OnRaceEnd(distance);
		// The best distance shown here is the one from before this run, since CleanupGame updates
		// it only when the state is left.
		MonkeyBlastManager.MonkeyBlastHUDWindow.DisplayGameOverScreen((int)distance, MonkeyBlastManager.Instance.PreviousFurthestDistance, score, bananaReward, xpReward);
	}
}
