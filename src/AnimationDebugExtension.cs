/*
 * Caches the sibling AnimationController in Start and reports its CurrentAnimationDebug value to
 * debugInfo whenever internalUpdate runs.
 */
using UnityEngine;

public class AnimationDebugExtension : GameObjectDebugInfo.Extension
{
	AnimationController controller;

	public void Start()
	{
		base.Start();

		this.controller = this.gameObject.GetComponent<AnimationController>();
	}

	protected override void internalUpdate()
	{
		debugInfo.SetField("Current Animation", controller.CurrentAnimationDebug);
	}	
}
