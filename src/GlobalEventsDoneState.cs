/*
 * Done-phase presenter that always uses animation entry 0. When that entry's loop clip starts in
 * the Done state, it launches each party-mode effect not already running. For each one it also
 * plays the party sound and opens the named reward menu if that menu is not open.
 */
using UnityEngine;


public class GlobalEventsDoneState : AbstractGlobalEventsState
{
	public string[] PartyModeVFXs;
	public string PartyModeSFX = string.Empty;
	public string OpenRewardMenuOnDone = string.Empty;

	public override void HandleInteraction(GlobalInteractionEventState globalInteractionEventState)
	{
		// The Done phase has one animation set, so the index is pinned to 0.
		_animationBankIndex = 0;
		
		base.HandleInteraction(globalInteractionEventState);
	}

	
	protected override void PlayGlobalParticleVFX(string currentAnimationPlaying)
	{
		// Needs at least one SocialEventAnimations entry; only entry 0's loop clip triggers the
		// party effects, so its In and Out clips leave particles running.
		if(currentAnimationPlaying == SocialEventAnimations[_animationBankIndex].LoopAnimationClip)
		{
			if(_globalInteractionEventState != null)
			{
				if(_globalInteractionEventState.CurrentState == GlobalInteractionEvents.GlobalInteractionStateMachineState.Done)
				{
					base.PlayGlobalParticleVFX(currentAnimationPlaying);
					
					// The sound and menu calls run once for each effect started in this pass, not
					// once overall.
					for (int i = 0; i < PartyModeVFXs.Length; i++)
					{
						if( !_particlesController.IsPlaying(PartyModeVFXs[i].ToString()) )
						{
							Debug.Log("Playing Done particle VFX PartyModeVFXs[i].ToString() " + PartyModeVFXs[i].ToString());
							_particlesController.PlayParticles(PartyModeVFXs[i].ToString(), _particlesController.DefaultParticlesJoints, -1, _particlesController.DefaultParticlesJoints.position);
							
							PlayPartyModeFSX();
							OpenRewardMenu();
						}
					}
				}
			}
		}
	}
	
	private void PlayPartyModeFSX()
	{
		// An empty name disables the party sound.
		if(PartyModeSFX != string.Empty)
		{
			_soundController.PlaySound(PartyModeSFX, transform, -1, true, 1.0f);
		}
	}
	
	/// <summary>
	/// Opens the configured HUD menu only while it is not already open; an empty name disables it.
	/// </summary>
	private void OpenRewardMenu()
	{
		Debug.Log("GameFlow.HUDWindow.IsMenuOpen(" + OpenRewardMenuOnDone +") : " + GameFlow.HUDWindow.IsMenuOpen(OpenRewardMenuOnDone));
		if(OpenRewardMenuOnDone != string.Empty || OpenRewardMenuOnDone != string.Empty)
		{
			if( !GameFlow.HUDWindow.IsMenuOpen(OpenRewardMenuOnDone) )
			{
				GameFlow.HUDWindow.OpenMenu(OpenRewardMenuOnDone);
			}
		}
	}
}
