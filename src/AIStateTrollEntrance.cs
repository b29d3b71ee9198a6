/*
 * Moves the troll in from 10 units along +x to the position it was placed at, then plays a talk
 * animation. In hides the renderers and places the troll at the start point. Entrance reveals them
 * and enables motion. Execute interpolates the position from the state start time. Out flags the
 * boss life bar as initialized.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIStateTrollEntrance : AIState
{
	[MQConstant]
	public float DelayBeforeEntranceDuration;

	[MQConstant]
	public float EntranceDuration;

	[MQConstant]
	public float IntroDuration;

	public AnimationClip AnimEntrance;

	public AnimationClip AnimTalk;

	private SkinnedMeshRenderer[] _renderer;

	private Vector3 _entranceEndPosition;

	private Vector3 _entranceStartPosition;

	private float _moveFactorHack;

	public override void Start()
	{
		base.Start();
		// Talk fills the rest of IntroDuration. With IntroDuration 10, delay 2 and entrance 3,
		// Talk gets 5, so the first three entries sum to IntroDuration.
		this._state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(this.DelayBeforeEntranceDuration, "Delay"),
			new AIDataEvent(this.EntranceDuration, "Entrance"),
			new AIDataEvent(this.IntroDuration - this.EntranceDuration - this.DelayBeforeEntranceDuration, "Talk"),
			new AIDataEvent(1f, "Transition")
		}, false);
		((AI_State)this._state).Observers += this;
		this._renderer = base.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		this._animationController.AddAnim(this.AnimEntrance, "Entrance", WrapMode.Loop);
		this._animationController.AddAnim(this.AnimTalk, "Talk", WrapMode.Loop);
		this._entranceEndPosition = base.gameObject.transform.position;
	}

    public override void In(float startTime, List<string> args)
	{
        this._entranceStartPosition = this._entranceEndPosition + new Vector3(10f, 0f, 0f);
		base.gameObject.transform.position = this._entranceStartPosition;
		SkinnedMeshRenderer[] renderers = this._renderer;
		for (int i = 0; i < renderers.Length; i++)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = renderers[i];
			skinnedMeshRenderer.enabled = false;
		}
		base.In(startTime, args);
	}

	public override void Execute()
	{
		Vector3 entranceOffset = this._entranceEndPosition - this._entranceStartPosition;
		// Progress is measured from the end of the delay and capped at 1 but not at 0. During the
		// delay it is negative, and _moveFactorHack stays 0 until Entrance sets it, which keeps
		// the troll at the start point. Example: with delay 2 and entrance 4, 3 s in gives 0.25,
		// so the troll stands 7.5 units right of the end.
		float progress = (Clock.time - this._stateStartTime - this.DelayBeforeEntranceDuration) / this.EntranceDuration;
		progress = ((progress <= 1f) ? progress : 1f);
		Vector3 position = this._entranceStartPosition + entranceOffset * progress * this._moveFactorHack;
		base.gameObject.transform.position = position;
	}

    public override void Out (float startTime, List<string> args)
	{
		base.GetComponent<IceTrollArmorController>().UIBossLifeBar.BossInitialized = true;
		base.Out(startTime, args);
	}

	public void Entrance()
	{
		SkinnedMeshRenderer[] renderer = this._renderer;
		for (int i = 0; i < renderer.Length; i++)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = renderer[i];
			skinnedMeshRenderer.enabled = true;
		}
		this._moveFactorHack = 1f;
		LogFacade.debug(LogFacade.Context.AIStateTrollEntrance, "phat AIStateTrollEntrance:Entrance");
		this._animationController.CrossFade("Entrance", 0.1f);
	}

	public void Talk()
	{
		this._animationController.CrossFade("Talk", 0.1f);
	}
}
