/*
 * Moves a platform back and forth along a configured offset and hands all timing to a
 * Platform_Linear_Movement that Start builds from the editable fields. The platform subscribes to
 * that movement's state changes. FixedUpdate lets the base class position the object, then
 * advances the movement's state with the current clock. Each reported change is copied into State
 * and switches the looping travel sounds. Trigger-receiver events reach the base handling only
 * when TriggeredBySwitch is set.
 */
using UnityEngine;
using System;

[AddComponentMenu("GameObjects/Platforms/LinearPlatform")]
public class LinearPlatform : PlatformController, Observer<Platform_Linear_Movement> {
   
	[MQ] public float WaitTime;
	[MQ] public float DistanceX;
	[MQ] public float DistanceY;
	[MQ] public float DistanceZ;
	[MQ] public float DistanceTime = 3f;
	[MQ] public bool SmoothMove;
	[MQ] public bool StayHalfwayWhileTriggered;
	[MQ] public bool StopIfNotTriggered;
	[MQ] public float DelayBeforeStart;
	[MQ] public bool TriggeredBySwitch;
	
	public string GoingUpSoundName = string.Empty;
	public string GoingDownSoundName = string.Empty;
	SoundController _soundController;
	
	private enum LinearPlatformState {
		WaitAtStartPoint = 1,
		GoingToEndPoint = 2,
		WaitAtEndPoint = 3,
		GoingToStartPoint = 4
	}
	/// <summary>
	/// Copy of the movement's current step; the platform collider reads it to tell whether the
	/// platform is travelling.
	/// </summary>
	private Platform_Linear_Movement.LinearPlatformState _state;
	public Platform_Linear_Movement.LinearPlatformState State
	{
		get { return _state; }
	}
   	
	public override void Awake() {
		base.Awake();
		_soundController = GetComponent<SoundController>();
	}   	
	
	public override void Start() {
		GameFlow.Manager.ValidateKinematicRigidbody(this.gameObject);
		base.Start();
				
		vector3 distance = new vector3(DistanceX, DistanceY, DistanceZ);
		// _movement stays null until this runs, and the base FixedUpdate checks for that; the
		// platform then subscribes to the movement's state changes.
		_movement = new Platform_Linear_Movement(WaitTime, distance, DistanceTime, DelayBeforeStart, SmoothMove, StayHalfwayWhileTriggered, StopIfNotTriggered);
		((Platform_Linear_Movement)_movement).ChangedState += this;
	}	
	
	protected override void FixedUpdate()
	{
		// The base call positions the platform for the current time before the state machine
		// advances.
		base.FixedUpdate();
        if(_movement != null)
            ((Platform_Linear_Movement)_movement).UpdateState(Clock.time);
	}		
	
	#region Linear Platform handling
	public void NotifyObserver(Platform_Linear_Movement platformMovement)
	{
		_state = platformMovement.CurrentStep;
		
		switch(_state)
		{
			case Platform_Linear_Movement.LinearPlatformState.GoingToStartPoint :
				if(_soundController != null)
				{
					// Both loops stop before one starts, so only the sound for the new direction
					// plays: up toward the start point, down toward the end point.
					_soundController.StopSoundByName(GoingUpSoundName);
					_soundController.StopSoundByName(GoingDownSoundName);
					_soundController.PlaySound(GoingUpSoundName, transform, -1, true);
				}
				break;
			case Platform_Linear_Movement.LinearPlatformState.GoingToEndPoint :
				if(_soundController != null)
				{
					_soundController.StopSoundByName(GoingUpSoundName);
					_soundController.StopSoundByName(GoingDownSoundName);
					_soundController.PlaySound(GoingDownSoundName, transform, -1, true);
				}
				break;
			// Any waiting state silences both loops.
			default :
				if(_soundController != null)
				{
					_soundController.StopSoundByName(GoingUpSoundName);
					_soundController.StopSoundByName(GoingDownSoundName);
				}	
				break;
		}
	}
	#endregion	
	
	// PathDelta that is passed as parameter is previous path, based on that we will offset the platform
    public static Vector3 PathOffsetForPlatformSize(Vector3 pathDelta, Vector3 objSize) 
	{
		// Casting truncates toward zero, so 0.9 and -0.5 both count as 0.
		int xDelta = (int)pathDelta.x;
		int yDelta = (int)pathDelta.y;
		
		Vector3 offset = new Vector3(0, 0, 0);
		
		// Only an upward vertical or rightward horizontal move gives an offset, one unit minus the
		// object's size on that axis; pathDelta (0, 2) with size y 0.25 gives offset.y 0.75.
		if (xDelta == 0) {
			if (yDelta > 0) {
				offset.y = 1 - objSize.y;
			}
		}
		else if (xDelta > 0) {
			offset.x = 1 - objSize.x;
		}	
		// Negative deltas are ignored
		return offset;
	}	
	
	protected override void ProcessSyncEvent(SyncEvent receivedEvent)
	{
		// Without TriggeredBySwitch, switch activations are dropped and never reach the movement.
		if(!TriggeredBySwitch && receivedEvent.Type == SyncEvent.EventType.TriggerReceiver)
			return;
		
		base.ProcessSyncEvent(receivedEvent);
	}		
}
