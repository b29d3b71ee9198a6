/*
 * Runs the ice troll's ground smash through four timed events. They cross-fade the wind-up and
 * strike animations. On impact they shake the camera, play the smash effect and knock back a
 * crawling player.
 */
using UnityEngine;

public class AIStateTrollSmash : AIState {
	[MQConstant()]
	public float ChargingAttackDuration;
	[MQConstant()]
	public float DoingAttackDuration;
	[MQConstant()]
	public float ImpactAttackDuration;
	[MQConstant()]
	public float CooldownDuration;
	[MQConstant()]
	public float DamageRadius;
	[MQConstant()]
	public float DamageOffset;

	public AnimationClip AnimIn, AnimOut;
	public GameObject SmashFX;

	public float CamShakeDuration = 1f;
	public float CamShakeIntensity = 7f;
	public float CamShakeFrequency = 15f;

	public float SmashYImpulsion = 10;

	public override void Start ()
	{
		base.Start ();

		AIDataEvent[] data =
		{
			new AIDataEvent(ChargingAttackDuration, "ChargingAttack"),
			new AIDataEvent(DoingAttackDuration, "DoingAttack"),
			new AIDataEvent(ImpactAttackDuration, "ImpactAttack"),
			new AIDataEvent(CooldownDuration, "Cooldown")
		};
		_state = new AI_State(data);
		((AI_State)_state).Observers += this;

		_animationController.AddAnim(AnimIn, "SmashIn", WrapMode.Loop);
		_animationController.AddAnim(AnimOut, "SmashOut", WrapMode.ClampForever);

		// The effect is registered only when both the prefab and the particle controller exist;
		// ImpactAttack checks the same pair before playing it by name.
		if (SmashFX != null && _particlesController != null) {
			_particlesController.AddFx(SmashFX);
		}
	}

	public void StateIn()
	{
		_animationController.CrossFade("SmashIn", 0.3f);
	}

	public void DoingAttack()
	{
		_animationController.CrossFade("SmashOut", 0.3f);
	}

	public void ImpactAttack()
	{
		GameFlow.CameraManager.SetCamShake(CamShakeDuration, CamShakeIntensity, CamShakeFrequency);
		if (SmashFX != null && _particlesController != null) {
			// The effect spawns DamageOffset units toward negative x from the troll, at the
			// troll's height and depth.
			_particlesController.PlayParticles (SmashFX.name, null, -1, new Vector3 (transform.position.x - DamageOffset, transform.position.y, transform.position.z));
		}

		// Knock-back applies only while the player is in StateCrawl. Its direction follows the
		// sign of the slave's x scale: zero or positive gives 1, negative gives -1.
		if (GameFlow.SlaveController != null && GameFlow.PlayerController.GetSM().GetCurrentState().GetType() == typeof(StateCrawl))
		{
			GameFlow.PlayerController.StateKnockBack.OnKnockBack( GameFlow.SlaveController.transform.localScale.x < 0 ? -1 : 1, true, 0, SmashYImpulsion);
			GameFlow.PlayerController.GetSM().ChangeState(typeof(StateKnockBack));

		}
	}

}
