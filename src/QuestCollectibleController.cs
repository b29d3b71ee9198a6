using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Quest collectible controller.
/// This controller class is for "quest" mission in A2M. Mostly in the quest, player need to find some "lost thing".
/// You can use this controller to implment quest as in A2M.
/// </summary>
[AddComponentMenu("GameObjects/Items/QuestCollectibleController")]
public class QuestCollectibleController : CollectibleController
{
	public Transform InteractionJoint;			// Need to be set by the editor

	public string CollectedFx = string.Empty;
	
	// Need to stand in front of the treasure only for this amount of time to gather its contents
	public float GatherTime = 2.0f;

	bool _playerIn = false;
	
	bool _interactionRequested;
	float _gatherEndTime;
	
	InvisibilityController _invisibilityController = null;
	bool _playingParticles = true;
	
	#region Message Strings
	/// <summary>
	/// Holds the key until Awake swaps in the localized text.
	/// </summary>
	string _msgDeadError = "V_DEAD_ERROR";
	#endregion
	
	#region Monobehaviour's Functions
	protected override void Awake()
	{
		 base.Awake();
		 _invisibilityController = GetComponent<InvisibilityController>();
		 GameGlobals.LocalizationHandler.GetUIText("V_DEAD_ERROR",out _msgDeadError);
	}
	#endregion
	
	#region Collectible Controller Functions
	/// <summary>
	/// Raises the init data event.
	/// </summary>
	/// <param name='args'>
	/// Arguments : it's a list of string containing all necessary parameters.
	/// </param>
	public override void OnInitData(List<string> args)
	{
		// Init chest
		if(args.Count>0)
		{
			// Throws if args[0] is not an integer.
			_state = (CollectibleState)(int.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture));
			if(InteractionJoint == null)
				InteractionJoint = transform;
			
			// handle particle fx
			if(_state == CollectibleState.NotActive || _state == CollectibleState.Collected)
			{
				_playingParticles = false;
				_particleController.RemoveAllPlayingFx(); // remove ambient Fx first
				if(_state == CollectibleState.Collected && !string.IsNullOrEmpty(CollectedFx))
					_particleController.PlayParticles(CollectedFx, transform, -1, transform.position);
			}
			else
			{
				_playingParticles = true;
				// PrefabParticles[0] is read only when the list is not empty, as at the other call sites.
				if(_particleController.PrefabParticles.Count > 0)
					_particleController.PlayParticles(_particleController.PrefabParticles[0], transform, -1, transform.position);
			}
		}	
    }

	protected override void ProcessTriggerEvent(Trigger_SyncEvent syncEvent)
	{
		// Success with no Activate leaves state and effects as they are.
		if(syncEvent.Success && !syncEvent.Activate)
		{
			// Activation failed : other player gathered the loot before you
		}
		else if(syncEvent.Success && syncEvent.Activate)
		{
			// Success : your gathered the loot
			_state = CollectibleState.Active;
			_playingParticles = true;

			if(_particleController.PrefabParticles.Count > 0)
				_particleController.PlayParticles(_particleController.PrefabParticles[0], transform, -1, transform.position);
		}
		else if(_state == CollectibleState.Active)
		{
			base.ProcessTriggerEvent(syncEvent);

			// Stop the ambient FXs and all particles and switch to "artifact taken" state
			_state = CollectibleState.NotActive;
			_playingParticles = false;
			_particleController.RemoveAllPlayingFx(); // remove ambient Fx first
			
			// Play treasure fx if we are the one that gathered the quest item
			if(!syncEvent.Success && syncEvent.Activate)
			{
				_state = CollectibleState.Collected;
				_playerIn = false;
				if(!string.IsNullOrEmpty(CollectedFx))
					_particleController.PlayParticles(CollectedFx, transform, -1, transform.position);
				
				// Hide any popup the player might have
				GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
			}
		}
	}
	
	protected override void HandleCollect(string collecterName)
	{
		PlaySound(collecterName);
	}
	#endregion
	
	#region Monobehavior Functions
	// The QuestCollectible uses OnTriggerStay rather than OnTriggerEnter to ensure that we keep the interaction as
	// long as the player is in front of the artefact.
	// That way, if the player triggered the interaction a first time when the artifact is NOT POSSIBLE
	// then the player moves in front of the artifact, the game won't care that the player was already in and won't
	// trigger the interaction when the artifact becomes accessible.
	public override void OnTriggerEnter(Collider hit)
	{
	}
	
	public void OnTriggerStay(Collider hit)
	{
		// While a gather is underway the key prompt is not shown again.
		if(_state == CollectibleState.Active && hit.gameObject.tag == "Player" && _interactionRequested == false)
		{
			// check if player can interact with treasure by checking he is invisible
			if(_invisibilityController != null && GameFlow.Slave != null)
			{
				AvatarController slaveAC = GameFlow.Slave.GetComponent<AvatarController>();
				// With an InvisibilityController, the item can only be gathered while the local
				// avatar is invisible.
				if(!slaveAC.StatusEffectsManager.IsEffectRunning(A2m.Server.ItemEffectType.Invisibility))
				{
					// he is not invisible, ignore him
					_playerIn = false;
					GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
					return;					
				}
			}
			
			// this is the interaction key
			_playerIn = true;
			GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this,  InteractionJoint);
		}
	}
	
	protected virtual void OnTriggerExit(Collider hit)
	{
		if(hit.gameObject.tag == "Player")
		{
			_playerIn = false;
			_interactionRequested = false;
			GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
		}
	}
	
	/// <summary>
	/// Raises the update event.
	/// </summary>
	protected override void Update()
	{
		// Ambient particles follow the avatar's invisibility: shown only while it is active.
		if(_state == CollectibleState.Active && GameFlow.Slave != null && !_interactionRequested && _invisibilityController != null)
		{
			AvatarController slaveAC = GameFlow.Slave.GetComponent<AvatarController>();
			if(!slaveAC.StatusEffectsManager.IsEffectRunning(A2m.Server.ItemEffectType.Invisibility) && _playingParticles)
			{
				_playingParticles = false;
				_particleController.RemoveAllPlayingFx(); // remove ambient Fx first
			}
			else if(slaveAC.StatusEffectsManager.IsEffectRunning(A2m.Server.ItemEffectType.Invisibility) && !_playingParticles)
			{
				_playingParticles = true;
				if(_particleController.PrefabParticles.Count > 0)
					_particleController.PlayParticles(_particleController.PrefabParticles[0], transform, -1, transform.position);
			}
		}
		
		if(_playerIn)
		{
			if(GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput) && _interactionRequested == false)
			{
				// The player has to stand still on both axes to begin gathering.
				if(GameFlow.InputController.GetDPad().x == 0)
				{
					if(GameFlow.InputController.GetDPad().y == 0)	// not moving
					{
						if(GameFlow.PlayerStatus.Dead())
						{
							GameFlow.HUDWindow.PopupMessage(_msgDeadError, null);
						}
						else
						{
							// gathers
							GameFlow.StateActEmote.SetEmoteChosen("Gather", -1);
							
							// start gathering
							_interactionRequested = true;
							// The gather ends on game time, so a paused timescale holds it.
							_gatherEndTime = Time.time + this.GatherTime;
							
							// Hide interaction key
							GameFlow.HUDWindow.ShowMeter(_gatherEndTime, InteractionJoint, Vector3.zero);
							GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
						}
					}
				}
			}
			
			// Interrupton Gathering
			if(GameFlow.InputController.AnyKeyDown() && _interactionRequested == true && !string.IsNullOrEmpty(GameFlow.StateActEmote.EmotePlaying))
			{
				_interactionRequested = false;
				GameFlow.StateActEmote.EmotePlaying = "StopEmote";
				GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Meter);
			}
			
			if(_interactionRequested && Time.time > _gatherEndTime)
			{
				_playerIn = false;
				_interactionRequested = false;
				GameFlow.StateActEmote.EmotePlaying = "StopEmote";

				// Success false with activate true is what ProcessTriggerEvent reads as a local
				// collect.
				Trigger_SyncEvent syncEvent = new Trigger_SyncEvent(
					_objectID, Clock.time, false, GameFlow.Slave.name, true);
				
				GameFlow.RoomManager.PushEventInServerQueue(syncEvent);
				
				SendMessage("OnInteract", null, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	#endregion

}
