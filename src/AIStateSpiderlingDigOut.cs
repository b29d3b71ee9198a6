/*
 * Digs a spiderling out of the ground. The single DigOut event lasts AnimationDuration when
 * DigOutOnSpawn is set and zero otherwise. Its callback plays the dig-out particles only when the
 * flag is set and a VFX name is given.
 */
using UnityEngine;

class AIStateSpiderlingDigOut : AIState
{
	[MQ] public bool DigOutOnSpawn;

	public AnimationClip Animation;

	[MQConstant] public float AnimationDuration = 1.0f;

	public string DigOutVFXName;

	private ParticlesController _particleController;

	public AI_State State { get { return (AI_State)_state; } set { _state = value; } }

	public override void Start()
	{
		base.Start();

		_state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(DigOutOnSpawn == true ? AnimationDuration : 0, "DigOut"),
		}, false);
		State.Observers += this;

		// This controller is fetched separately from the base class's particle field, and DigOut
		// uses it.
		_particleController = GetComponent<ParticlesController>();

		_animationController.AddAnim(Animation, "DigOut", WrapMode.Loop);
	}

	public override void OnAIStateIn()
	{
		_animationController.CrossFade("DigOut", 0.1f);
	}

	public void DigOut()
	{		
		if (DigOutOnSpawn && !string.IsNullOrEmpty(DigOutVFXName))
		{
			_particleController.PlayParticles(DigOutVFXName, null, -1, transform.position);
		}
	}

	public override void OnAIStateOut()
	{
	}
}
