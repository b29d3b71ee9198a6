/*
 * Plays the ice troll boss's defeat. Four timed events call Transition, Talk, Die and Shake in
 * turn. Along the way they switch animations, clear the weather and aura, and reshape the
 * colliders. Last, they spawn reward orbs and shake the camera.
 */
using UnityEngine;

public class AIStateTrollRetreat : AIState {
	[MQConstant()]
	public float TransTime;
	[MQConstant()]
	public float DieDuration;
	[MQConstant()]
	public float TalkDuration;

	public string DeathFX;

	[MQConstant()]
	public int DoorToOpenID;

	public AnimationClip AnimTrans, AnimDie, AnimTalk;

	private IceTrollBossController _iceTrollController;
	private BoxCollider[] _boxCollider;

	public float ShakeDelay = 3.5f;

	public override void Start ()
	{
		base.Start ();

		// Die and Shake share DieDuration: with a DieDuration of 5 and the default ShakeDelay of
		// 3.5, Die gets 1.5 and Shake gets 3.5.
		AIDataEvent[] data =
		{
			new AIDataEvent(TransTime, "Transition"),
			new AIDataEvent(TalkDuration, "Talk"),
			new AIDataEvent(DieDuration - ShakeDelay, "Die"),
			new AIDataEvent(ShakeDelay, "Shake")
		};
		_state = new AI_State(data);
		((AI_State)_state).Observers += this;

		// The true argument also collects colliders on inactive children, so Die reshapes every
		// box collider under the boss.
		_boxCollider = GetComponentsInChildren<BoxCollider>(true);
		_iceTrollController = GetComponent<IceTrollBossController>();

		_animationController.AddAnim(AnimTrans, "Retreat", WrapMode.Loop);
		_animationController.AddAnim(AnimDie, "Die", WrapMode.ClampForever);
		_animationController.AddAnim(AnimTalk, "DefeatTalk", WrapMode.Loop);
	}

	public void Transition()
	{
		// DontRequireReceiver keeps this call from logging an error when no component handles the
		// message.
		gameObject.SendMessage("StartIceTrollBossOutro", null, SendMessageOptions.DontRequireReceiver);
		_animationController.CrossFade("Retreat", 0.3f);
		_particlesController.PlayParticles(DeathFX, null, -1, transform.position);
	}

	public void Talk()
	{
		GameFlow.WeatherManager.ChangeWeatherLevel(0);
		// Relies on an AIStateTrollPhase3 component on the same object to name the aura effect.
		_particlesController.FadeParticles(GetComponent<AIStateTrollPhase3>().AuraFX);
		_animationController.CrossFade("DefeatTalk", 0.3f);
	}

	public void Die()
	{
		foreach (BoxCollider box in _boxCollider)
		{
			box.center = new Vector3(0f, -1.2f, 2.5f);
			box.size = new Vector3(3.6f, 5.66f, 3f);
		}
		_animationController.CrossFade("Die", 0.3f);
	}

	public void Shake()
	{
		if (_iceTrollController.DeathData.DeathEvent != null)
		{
			// Orbs are downloaded only when a death event exists and asks for at least one item;
			// the camera shake happens either way.
			if (_iceTrollController.DeathData.DeathEvent.SpawnItemQuantity > 0)
			{
				GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
				AIController.OnSpawnOrbDownloaded, _iceTrollController.DeathData, GameFlow.HUDWindow.TribeOrb);
			}
		}
		GameFlow.CameraManager.SetCamShake(0.5f, 2f, 25f);
	}

}
