/*
 * Lets a player standing in this object's trigger start a timed interaction. Pressing the
 * interaction input plays EmoteToPlay and shows a HUD meter. If InteractionTime passes without any
 * other key, OnInteract is broadcast to this object and its children. A TriggerHandler forwards
 * Unity's trigger messages to TriggerEnterCB and TriggerExitCB, which set _playerIn and show or
 * hide the key prompt. Update then steps _interactionRequested through Idle, Requested and Sent.
 */
using UnityEngine;
using System;
[AddComponentMenu("GameObjects/Interactible")]
public class Interactible : MonoBehaviour {
	
	public enum InteractionState
	{
		Idle,
		Requested,
		Sent
	}
	
	/// <summary>
	/// Requested means the timer is running. Sent holds until one second after _endTime, then
	/// returns to Idle.
	/// </summary>
	private InteractionState _interactionRequested = InteractionState.Idle;
	public float InteractionTime = 2f;
	
	
	
	public String EmoteToPlay="OpenChest";
	public Transform InteractionJoint;
	
	
	
	private float _endTime;
	private bool _playerIn;
	
	private TriggerHandler _triggerHandler;
	
	private void OnTriggerEnter (Collider hit) {
		if(enabled) {
			_triggerHandler.OnTriggerEnter(hit);
		}
		
	}
	private void OnTriggerStay (Collider hit) {
		
		if(enabled) {
			_triggerHandler.OnTriggerStay(hit);
		}
	}

	private void OnTriggerExit (Collider hit) {
		
		if(enabled) {
			_triggerHandler.OnTriggerExit(hit);
		}
	}
	/// <summary>
	/// The stay callback is null, so only entering and leaving the trigger are handled.
	/// </summary>
	void Start() {
		
		
		_triggerHandler = new TriggerHandler(TriggerEnterCB,
		                                   null ,
		                                   TriggerExitCB);
	}

	
	void TriggerEnterCB(Collider hit) 
	{
		_playerIn=true;
			if (InteractionJoint!=null){
				GameFlow.HUDWindow.InteractionKey.DisplayKey(true,this ,InteractionJoint);
			}else{
				Debug.LogError("[Interactible] InteractionJoint is null",this.gameObject);	
			}
	}
	void TriggerExitCB(Collider hit) 
	{
		_playerIn=false;
		GameFlow.HUDWindow.InteractionKey.DisplayKey(false,this );
		// Leaving mid-timer cancels the interaction. A Sent state is kept and only returns to Idle
		// in Update once the player is back inside.
		if (_interactionRequested==InteractionState.Requested){
			_interactionRequested=InteractionState.Idle;
			GameFlow.StateActEmote.EmotePlaying="StopEmote";
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Meter);
		}
		
		
	}
	
	protected void Update() {
		_triggerHandler.Update();
		if (_playerIn){
			if(_interactionRequested==InteractionState.Idle){
				
				if (GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput)){
					
					GameFlow.StateActEmote.SetEmoteChosen(EmoteToPlay,-1f);
					_interactionRequested=InteractionState.Requested;
					_endTime = Time.time + InteractionTime;
					
					if (InteractionJoint!=null){
						GameFlow.HUDWindow.ShowMeter(_endTime, InteractionJoint, Vector2.zero);
						GameFlow.HUDWindow.InteractionKey.DisplayKey(false,this);
						
					}
				}
			}else if (_interactionRequested==InteractionState.Requested){
				// Any other key cancels the request; the interaction key itself does not.
				if ( GameFlow.InputController.AnyKeyDown()
				    && !GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput)){
					
					_interactionRequested=InteractionState.Idle;
					GameFlow.StateActEmote.EmotePlaying="StopEmote";
					GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Meter);
				}
					
				
			}
			// Example: InteractionTime 2 and a press at time 10 give _endTime 12. After 12
			// OnInteract is sent, and after 13 the state is Idle again.
			if(_interactionRequested==InteractionState.Requested && Time.time > _endTime){
				_interactionRequested=InteractionState.Sent;
				BroadcastMessage("OnInteract");
				GameFlow.StateActEmote.EmotePlaying="StopEmote";
			}
			
			if(_interactionRequested==InteractionState.Sent && Time.time - _endTime > 1f ) {
				_interactionRequested=InteractionState.Idle;
			}
		}
	}
	
}
