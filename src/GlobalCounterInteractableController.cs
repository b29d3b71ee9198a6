/*
 * Lets a player standing in this object's trigger perform a timed interaction with a shared
 * collectible while the global event allows it, and then reports the result to the server.
 * OnTriggerStay sets _canPlayerInteract from the GlobalInteractionController state and shows or
 * hides the key prompt. Update acts only while that flag is set: a key press starts the emote and
 * meter, any key cancels it, and when the timer passes it sends a Trigger_SyncEvent, notifies
 * local receivers and plays effects. Server sync events arriving in ProcessTriggerEvent switch the
 * collectible between Active and NotActive along with its particles.
 */
using System;
using System.Collections.Generic;
using A2m;
using A2m.Server;
using UnityEngine;

/// <summary>
/// The required GlobalInteractionController is what Start caches and what OnTriggerStay queries
/// every frame, so the component must be on the same object.
/// </summary>
[RequireComponent(typeof(GlobalInteractionController))]
[AddComponentMenu("GameObjects/Interactables/GlobalCounterInteractableController")]
public class GlobalCounterInteractableController : CollectibleController
{
	public string CollectedFx = string.Empty;
	public string InteractionEmoteVFX = string.Empty;
	public string InteractionEmoteSFX = string.Empty;
	/// <summary>
	/// Chooses whether PlayInteractionFX runs when the key press starts the meter or when the timer
	/// expires.
	/// </summary>
	public FxPlayTime PlayVfxAndSfxAt = FxPlayTime.END_OF_INTERACTION;
	/// <summary>
	/// Seconds added to Time.time when the interaction starts, e.g. a start at time 10 with the
	/// default 2 completes on the first frame after 12.
	/// </summary>
	public float InteractionTime = 2f;
	public string InteractionEmote = "Gather";
	public string InteractionDoneEmote = string.Empty;
	public Transform InteractionJoint;
	public Texture2D HudCountdownIcon;
	public string HudCountdownEventNotStartedText;
	public string HudCountdownEventInProgressText;

	bool _canPlayerInteract = false; // code has two states : player stopped WITHING trigger since updates only occur while stopped in an event, and wether i do an action or not
	bool _isInteractionInProgress = false;
	/// <summary>
	/// Absolute Time.time deadline, compared each frame in Update to detect completion.
	/// </summary>
	float _interactionEndTime;
	GlobalInteractionController _globalInteractionController;
	bool _isParticleEffectActive = true;
	/// <summary>
	/// Holds a localization key until Awake replaces it with the UI text shown when a dead player
	/// presses the interaction key.
	/// </summary>
	string _msgDeadError = "V_DEAD_ERROR";

	public enum FxPlayTime
	{
		BEGINNING_OF_INTERACTION,
		END_OF_INTERACTION
	}

	//-------protected ACESS-------------
	protected override void Awake()
	{
		base.Awake();
		// The key is passed in and the out argument overwrites the same field with the looked-up
		// text.
		GameGlobals.LocalizationHandler.GetUIText(_msgDeadError, out _msgDeadError);
	}

	protected override void Start()
	{
		base.Start();
		_globalInteractionController = GetComponent<GlobalInteractionController>();
	}


	public override void OnInitData(List<string> args)
	{
		// Falls back to this object's transform only when init data has arguments and no joint was
		// assigned, so with empty args the joint can stay null.
		if (args.Count > 0 && InteractionJoint == null)
			InteractionJoint = transform;
	}

	protected override void ProcessTriggerEvent(Trigger_SyncEvent syncEvent)
	{
		// A successful deactivation is ignored here; only a successful activation or an
		// unsuccessful event changes the state.
		if (syncEvent.Success && !syncEvent.Activate)
			return;

		if (syncEvent.Success && syncEvent.Activate)
		{
			_state = CollectibleState.Active;
			StartParticleEffect();
		}
		else
		{
			// Only an active collectible reacts, so repeated failed events do not re-run the base
			// handling or hide the prompt again.
			if (_state == CollectibleState.Active)
			{
				base.ProcessTriggerEvent(syncEvent);
				_state = CollectibleState.NotActive;
				_canPlayerInteract = false;
				StopParticleEffect();
				GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
			}
		}
	}

	protected override void HandleCollect(string collecterName)
	{
		// Collecting only plays a sound for the collector; the rest of the result comes through
		// the sync event sent from Update.
		PlaySound(collecterName);
	}

	/// <summary>
	/// Empty override so the base enter handling does not run; the prompt is handled every frame in
	/// OnTriggerStay instead.
	/// </summary>
	public override void OnTriggerEnter(Collider hit)
	{
	}

	// note it is enabled when an object overlaps tge player
	public void OnTriggerStay(Collider hit)
	{

		// During an interaction the prompt is left hidden, since Update hid it when the meter
		// started.
		if (hit.gameObject.tag == "Player" && !_isInteractionInProgress)
		{
			// you are within the activation trigger but 
			if(_globalInteractionController.GetActiveStateForController() == GlobalInteractionController.CurrentState.INACTIVE ||
			   _globalInteractionController.GetActiveStateForController() == GlobalInteractionController.CurrentState.DONE)
			{
				_canPlayerInteract = false;
				GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this, InteractionJoint);
			}
			else
			{
				_canPlayerInteract = true;
				GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, InteractionJoint);
			}
		}
	}

	//Use only when HudCountdownIcon != null
	private void CurrentSocialEventStateReciever(GlobalInteractionEventState globalInteractionEventState)
	{
		if (HudCountdownIcon != null && globalInteractionEventState.CurrentState == GlobalInteractionEvents.GlobalInteractionStateMachineState.InActive)
		{
			GetPartyStartAndEndTime();
		}
	}

	private void GetPartyStartAndEndTime()
	{
		TimeSpan partyStartAndEndTimeSpan;
		TimedEvent.PartyStartAndEndTime partyStartAndEndTime = _globalInteractionController.TimedEvent.FindNearestActiveInterval();
		// A zero EndTime is read as the event not having started, so the countdown targets
		// StartTime with the not-started text; otherwise it targets EndTime.
		bool eventHasNotStarted = partyStartAndEndTime.EndTime == TimeSpan.Zero; 
		if (eventHasNotStarted)
		{
			partyStartAndEndTimeSpan = partyStartAndEndTime.StartTime;
			GameFlow.HUDWindow.SocialEventCountDown.SetupCountdown(partyStartAndEndTimeSpan, HudCountdownEventNotStartedText, HudCountdownIcon);
		}
		else
		{
			partyStartAndEndTimeSpan = partyStartAndEndTime.EndTime;
			GameFlow.HUDWindow.SocialEventCountDown.SetupCountdown(partyStartAndEndTimeSpan, HudCountdownEventInProgressText, HudCountdownIcon);
		}
	}

	protected virtual void OnTriggerExit(Collider hit)
	{
		if (hit.gameObject.tag == "Player")
		{
			_canPlayerInteract = false;
			Debug.Log("_isInteractionInProgress : " + _isInteractionInProgress);
			// Clearing both flags makes Update return early from the next frame on.
			_isInteractionInProgress = false;
			GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
		}
	}

	protected override void Update()
	{
		// Without a player inside an eligible trigger nothing below runs, including cancel and
		// completion checks.
		if (!_canPlayerInteract)
		{
			return;
		}

		// if not in interaction and player hits E again
		// check interact pressed and already not in interation and you are in a trigger
		if (!_isInteractionInProgress && IsInteractionKeyPressed())
		{
			// A dead player only gets the popup and the interaction does not start.
			if (GameFlow.PlayerStatus.Dead())
			{
				GameFlow.HUDWindow.PopupMessage(_msgDeadError);
				return;
			}

			GameFlow.StateActEmote.SetEmoteChosen(InteractionEmote);

			_isInteractionInProgress = true;
			// Fixes the deadline once; ShowMeter receives the same end time so the meter and the
			// completion check agree.
			_interactionEndTime = Time.time + InteractionTime;
			GameFlow.HUDWindow.ShowMeter(_interactionEndTime, InteractionJoint);
			GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
			if (PlayVfxAndSfxAt == FxPlayTime.BEGINNING_OF_INTERACTION)
				PlayInteractionFX();
		}

		if (HasCancelledInteraction()) //if user moves away while meter is going cancel out of it
		{
			_isInteractionInProgress = false;
			GameFlow.StateActEmote.EmotePlaying = "StopEmote";
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Meter);
		}

		//Interaction has finished
		if (_isInteractionInProgress && Time.time > _interactionEndTime)
		{
			_isInteractionInProgress = false;
			// An empty done emote means the current emote is stopped instead of a follow-up emote
			// being played.
			if (InteractionDoneEmote != string.Empty)
				GameFlow.StateActEmote.SetEmoteChosen(InteractionDoneEmote);
			else
				GameFlow.StateActEmote.EmotePlaying = "StopEmote";

			// Client send this event. Send only the result to the server and the 
			//server checks if the result is valid or not. It's because of cheat.
			var eventRequestSync = new Trigger_SyncEvent(_objectID, Clock.time, false, GameFlow.Slave.name, true);
			// Only the finished result is queued for the server, tagged with this object's id, the
			// clock time and the local player's name.
			GameFlow.RoomManager.PushEventInServerQueue(eventRequestSync);
			// notify myself too
			SendMessage("OnInteract", null, SendMessageOptions.DontRequireReceiver);
			// Lets other components on this object and its children react to the completed
			// interaction locally.
			BroadcastMessage("GlobalInteractionEventReciever", SendMessageOptions.DontRequireReceiver);

			string[] objectName = new string[1] { gameObject.name };
			Omniture.LogOmniture("MQStats.trackPlayerInteraction", objectName);

			if (PlayVfxAndSfxAt == FxPlayTime.END_OF_INTERACTION)
				PlayInteractionFX();
		}
	}

	private void PlayInteractionFX()
	{
		// Both effects are skipped when the controller has no sounds or no particle prefabs
		// configured.
		if (_soundController.SoundName.Count > 0)
			_soundController.PlaySound(InteractionEmoteSFX, transform);
		if (_particleController.PrefabParticles.Count > 0)
			_particleController.PlayParticles(InteractionEmoteVFX, _particleController.DefaultParticlesJoints, -1, _particleController.DefaultParticlesJoints.position);
	}

	private bool IsInteractionKeyPressed()
	{
		// The interaction key only counts while the D-pad is centred on both axes, so pressing it
		// while moving does not start an interaction.
		return GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput) && GameFlow.InputController.GetDPad().x == 0 && GameFlow.InputController.GetDPad().y == 0;
	}

	private bool HasCancelledInteraction()
	{
		//moving to inventory and jumping both cancel the meter at the moment
		return (GameFlow.InputController.AnyKeyDown()) && _isInteractionInProgress && !string.IsNullOrEmpty(GameFlow.StateActEmote.EmotePlaying);
	}

	private void StartParticleEffect()
	{
		// The first prefab particle is the ambient effect shown while the collectible is active.
		_isParticleEffectActive = true;
		if (_particleController.PrefabParticles.Count > 0)
			_particleController.PlayParticles(_particleController.PrefabParticles[0], transform, -1, transform.position);
	}

	private void StopParticleEffect()
	{
		_isParticleEffectActive = false;
		// Every playing effect is removed, including interaction effects started by
		// PlayInteractionFX.
		if (_particleController != null)
			_particleController.RemoveAllPlayingFx();
	}
}
