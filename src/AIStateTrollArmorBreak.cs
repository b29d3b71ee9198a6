/*
 * Runs the troll's armor-break sequence as a timed state. Start builds a four-entry schedule whose
 * names match the public methods below, and registers this component as its observer. Stun breaks
 * the armor and starts the stun animation. Roar switches to the roar clip. RoarFX and RoarFXDone
 * start and then fade the roar particles.
 */
using UnityEngine;

public class AIStateTrollArmorBreak : AIState
{
	[MQConstant]
	public float StunTime;

	[MQConstant]
	public float RoarTime;

	public AnimationClip AnimStun;

	public AnimationClip AnimRoar;

	public string ArmorBreakFx;

	public string RoarFx;

	public string ArmorBreakSound;

	private IceTrollArmorController _iceTrollArmorController;

	private SkinnedMeshRenderer _armorRenderer;

	public override void Start()
	{
		base.Start();
		// The three entries after Stun add up to RoarTime, since 0.6 + (RoarTime - 1.2) + 0.6 =
		// RoarTime. With RoarTime 3, the RoarFX entry is 1.8. A RoarTime under 1.2 makes that
		// entry negative.
		this._state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(this.StunTime, "Stun"),
			new AIDataEvent(0.6f, "Roar"),
			new AIDataEvent(this.RoarTime - 1.2f, "RoarFX"),
			new AIDataEvent(0.6f, "RoarFXDone")
		}, false);
		((AI_State)this._state).Observers += this;
		this._armorRenderer = base.transform.FindChild("Spite_IceTroll_Boss_REF:Armor01").GetComponent<SkinnedMeshRenderer>();
		this._iceTrollArmorController = base.GetComponent<IceTrollArmorController>();
		this._animationController.AddAnim(this.AnimStun, "Stun", WrapMode.ClampForever);
		this._animationController.AddAnim(this.AnimRoar, "Roar", WrapMode.ClampForever);
	}

	public void Stun()
	{
		if (!string.IsNullOrEmpty(this.ArmorBreakFx))
		{
			this._particlesController.PlayParticles(this.ArmorBreakFx, null, -1, base.transform.position);
		}
		if (this._soundController != null)
		{
			this._soundController.PlaySound(this.ArmorBreakSound, base.transform, -1, true, 1f);
		}
		// Flags the armor as broken on its controller and hides the armor mesh that Start found.
		this._iceTrollArmorController.Broken = true;
		this._armorRenderer.enabled = false;
		this._animationController.CrossFade("Stun", 0.3f);
	}

	public void Roar()
	{
		this._animationController.CrossFade("Roar", 0.3f);
	}

	public void RoarFX()
	{
		if (!string.IsNullOrEmpty(this.RoarFx))
		{
			this._particlesController.PlayParticles(this.RoarFx, null, -1, base.transform.position);
		}
	}

	public void RoarFXDone()
	{
		if (!string.IsNullOrEmpty(this.RoarFx))
		{
			this._particlesController.FadeParticles(this.RoarFx);
		}
	}
}
