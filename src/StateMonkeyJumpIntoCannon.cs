/*
 * Moves the monkey from where it stood to the cannon's tip while the jump-in animation plays, then
 * hands over to the ready-for-launch state once that animation ends.
 */
using UnityEngine;

public class StateMonkeyJumpIntoCannon : MonkeyBlastState
{
	public Transform TipOfCannon;
	public string JumpingAnimationToPlay = "LauncherIN01";
	private Vector3 _initialMonkeyPosition;
	private Vector3 _initialFromPos;
	private float _initialInterp;
	private Animation _animation;

	public override void In()
	{
		base.In();

		_animation = GetComponent<Animation>();
		_animation.wrapMode = WrapMode.Once;
		_animation.Play(JumpingAnimationToPlay);

		_initialFromPos = transform.position;
		_initialInterp = 0;

		transform.rotation = Quaternion.Euler(0, 0, 0);
	}

	public override void Execute()
	{
		if (!_animation.IsPlaying(JumpingAnimationToPlay))
		{
			GetSM().ChangeState(typeof(StateMonkeyReadyForLaunch));
			return;
		}
		// The blend rises by 3 per second, so the monkey reaches the tip after about a third of a
		// second and then follows the tip's current position.
		_initialInterp += 3f * Time.deltaTime;
		if (_initialInterp > 1.0f)
		{
			_initialInterp = 1.0f;
		}
		Vector3 pos;
		pos = new Vector3();
		pos = (1.0f - _initialInterp) * _initialFromPos + _initialInterp * TipOfCannon.position;
		transform.position = pos;
	}

	public override void Out()
	{

	}

}
