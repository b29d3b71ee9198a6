/*
 * Inactive-phase presenter: it always shows animation entry 0. When a clip starts while the state
 * is InActive, it only clears running particles through the base.
 */
using UnityEngine;

public class GlobalEventsInactiveState : AbstractGlobalEventsState
{
	public override void HandleInteraction(GlobalInteractionEventState globalInteractionEventState)
	{
		// Fixed to 0, so only a status change lets the base queue another clip.
		_animationBankIndex = 0;
		
		base.HandleInteraction(globalInteractionEventState);
	}
	
	protected override void PlayGlobalParticleVFX(string currentAnimationPlaying)
	{
		if(_globalInteractionEventState != null)
		{
			if(_globalInteractionEventState.CurrentState == GlobalInteractionEvents.GlobalInteractionStateMachineState.InActive)
			{
				base.PlayGlobalParticleVFX(currentAnimationPlaying);
				
			}
		}
	}
}
