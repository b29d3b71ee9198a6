/*
 * Keeps the troll hidden and non-colliding while this state is active. Start caches and hides
 * every skinned mesh renderer under the object and finds the armor child's box collider. In
 * disables that collider. Out enables it again and shows the cached renderers.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIStateTrollDeactivated : AIState
{
	private SkinnedMeshRenderer[] _renderer;

    private BoxCollider _trollCollider;

	public override void Start()
	{
		base.Start();
		this._state = new AI_State(new AIDataEvent[]
		{
			new AIDataEvent(1f, "Deactivated")
		}, true);
		((AI_State)this._state).Observers += this;

        this._trollCollider = base.transform.FindChild("Spite_IceTroll_Boss_REF:Armor01").GetComponent<BoxCollider>();

		LogFacade.debug(LogFacade.Context.AIStateTrollDeactivated, "AIStateTrollDeactivated:Start");
		// Renderers are collected once here, so Out only re-enables those present at Start. The
		// hiding happens at Start, even before In runs.
		this._renderer = base.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		SkinnedMeshRenderer[] renderer = this._renderer;
		for (int i = 0; i < renderer.Length; i++)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = renderer[i];
			LogFacade.debug(LogFacade.Context.AIStateTrollDeactivated, "AIStateTrollDeactivated:Start deactivated a skinned mesh");
			skinnedMeshRenderer.enabled = false;
		}
	}

	public override void In(float startTime, List<string> args)
	{
		base.In(startTime, args);
		this._trollCollider.enabled = false;
    }

	public override void Out(float startTime, List<string> args)
	{
        this._trollCollider.enabled = true;

		LogFacade.debug(LogFacade.Context.AIStateTrollDeactivated, "AIStateTrollDeactivated:Out");
		base.Out(startTime, args);
		SkinnedMeshRenderer[] renderer = this._renderer;
		for (int i = 0; i < renderer.Length; i++)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = renderer[i];
			skinnedMeshRenderer.enabled = true;
		}
	}
}
