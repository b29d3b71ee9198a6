/*
 * Active-phase presenter: it chooses the animation entry from the completion percentage. When a
 * clip starts while the phase is Active, it plays that entry's particle effect at the first
 * particle joint.
 */
using UnityEngine;

public class GlobalEventsActiveState : AbstractGlobalEventsState
{
	public override void HandleInteraction(GlobalInteractionEventState globalInteractionEventState)
	{
		int count = SocialEventAnimations.Length;
		
		// Integer division maps percent to an index: with 4 entries, 0–24% gives 0, 25–49% gives
		// 1, and 100% gives 4, past the end, so the base queues nothing.
		_animationBankIndex = (count * GlobalInteractionController.PercentageOfRequiredInteractions) / 100;
		
		base.HandleInteraction(globalInteractionEventState);
	}
	
	
	protected override void PlayGlobalParticleVFX(string currentAnimationPlaying)
	{
		if(_globalInteractionEventState != null)
		{
			if(_globalInteractionEventState.CurrentState == GlobalInteractionEvents.GlobalInteractionStateMachineState.Active)
			{
				base.PlayGlobalParticleVFX(currentAnimationPlaying);
				
				// The effect list is optional; a missing, empty or shorter list simply leaves only
				// the base's particle stop.
				if(VFXsToPlayByPhase != null && VFXsToPlayByPhase.Length > 0)
				{
					if(_animationBankIndex < VFXsToPlayByPhase.Length)
					{
						if(VFXsToPlayByPhase[_animationBankIndex] != null)
						{
							_particlesController.PlayParticles(VFXsToPlayByPhase[_animationBankIndex].ToString(), _particlesController.ParticlesJoints[0], -1,  _particlesController.ParticlesJoints[0].position);
						}
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Replays the effect for the clip now playing when a GlobalInteractionEventReciever message
	/// arrives.
	/// </summary>
	public void GlobalInteractionEventReciever()
	{
		PlayGlobalParticleVFX( _globalInteractionAnimationState.CurrentAnimationPlaying );
	}
}
