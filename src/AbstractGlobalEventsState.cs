/*
 * Base for the per-phase presenters that turn phase broadcasts into queued animation clips. A
 * subclass first sets _animationBankIndex. HandleInteraction then picks the In, Loop or Out clip
 * of that SocialEventAnimations entry and hands it to GlobalInteractionAnimationState, which plays
 * queued clips in order. Nothing is queued unless the bank index or status differs from the last
 * handled pair, so repeated Execute broadcasts are ignored. PlayGlobalParticleVFX stops all
 * particles; subclasses add their own effects after that.
 */
using UnityEngine;



public class AbstractGlobalEventsState : MonoBehaviour
{
	protected ParticlesController _particlesController;
	protected SoundController _soundController;
	
	/// <summary>
	/// Last status handled; together with _currentAnimationIndex it forms the change check in
	/// HandleInteraction.
	/// </summary>
	protected GlobalInteractionEvents.CurrentGlobalInteractionStateStatus _interactionStateStatus = default(GlobalInteractionEvents.CurrentGlobalInteractionStateStatus);
	protected int _animationBankIndex = 0;
	
	protected GlobalInteractionEventState _globalInteractionEventState;
	protected GlobalInteractionAnimationState _globalInteractionAnimationState;
	
	/// <summary>
	/// Indexed by phase; a bank index at or past Length makes HandleInteraction do nothing.
	/// </summary>
	public SocialEventAnimationBank[] SocialEventAnimations;
	public string[] VFXsToPlayByPhase;
	
	/// <summary>
	/// -1 so the first call, with bank index 0, passes the change check.
	/// </summary>
	private int _currentAnimationIndex = -1;
	/// <summary>
	/// Clip most recently queued here; Execute uses it to tell whether the In clip already led into
	/// the loop.
	/// </summary>
	private string _lastAnimationPlayed = string.Empty;
	
	public void Start()
	{
        _globalInteractionAnimationState = GetComponent<GlobalInteractionAnimationState>();
        _particlesController = GetComponent<ParticlesController>();
		_soundController = GetComponent<SoundController>();
	}
	
	/// <summary>
	/// Example: moving from bank 0 to bank 1 during Execute, the last clip queued was bank 0's
	/// loop, so bank 1's In clip is queued first and then its loop. A later Execute at bank 1 is
	/// ignored by the change check.
	/// </summary>
	public virtual void HandleInteraction(GlobalInteractionEventState globalInteractionEventState)
	{
		if( _currentAnimationIndex != _animationBankIndex || _interactionStateStatus != globalInteractionEventState.CurrentInteractionStatus)
		{
			if(_animationBankIndex < SocialEventAnimations.Length)
			{
				_currentAnimationIndex = _animationBankIndex;
				_interactionStateStatus = globalInteractionEventState.CurrentInteractionStatus;
				
				string animationToQueue = string.Empty;
				
				bool canPlayLoopAnimation = true;
				
				// Always the In clip of the chosen entry, used as the lead-in before a loop.
				string currentPlayingAnimation = SocialEventAnimations[_animationBankIndex].InAnimationClip;
				
				switch(globalInteractionEventState.CurrentInteractionStatus)
				{
				case GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.In:
                    animationToQueue = SocialEventAnimations[_animationBankIndex].InAnimationClip;
                    break;
                case GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.Execute:
                    // When the In clip is non-empty and not the last one queued, the loop is
                    // marked to need that lead-in.
                    if( currentPlayingAnimation != string.Empty || currentPlayingAnimation != string.Empty )
					{
						if( _lastAnimationPlayed != currentPlayingAnimation)
						{
							canPlayLoopAnimation = false;
						}
					}
                    animationToQueue = SocialEventAnimations[_animationBankIndex].LoopAnimationClip;
                    break;
                case GlobalInteractionEvents.CurrentGlobalInteractionStateStatus.Out:
                    animationToQueue = SocialEventAnimations[_animationBankIndex].OutAnimationClip;
                    break;
				}
				
				
				if(!canPlayLoopAnimation)
				{
					_globalInteractionAnimationState.AddAnimationToTheQueue( currentPlayingAnimation );
				}
				
				// Empty names are not queued; the animation queue also drops a name equal to the
				// last one it received.
				if(animationToQueue != string.Empty || animationToQueue != string.Empty )
				{
					_lastAnimationPlayed = animationToQueue;
					_globalInteractionAnimationState.AddAnimationToTheQueue( animationToQueue );
				}
			}
		}
	}
	
	/// <summary>
	/// Reached through the animation component's broadcast whenever a clip starts, with that clip's
	/// name.
	/// </summary>
	protected virtual void PlayGlobalParticleVFX(string currentAnimationPlaying)
	{
		_particlesController.StopAllParticles();
	}
	
	/// <summary>
	/// Set by GlobalEventsManager before each HandleInteraction; subclass effects are skipped while
	/// it is null.
	/// </summary>
	public GlobalInteractionEventState CurrentGlobalInteractionEventState
	{
		get{return _globalInteractionEventState;}
		set{_globalInteractionEventState = value;}
	}
}
