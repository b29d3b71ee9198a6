/*
 * Drives a two-phase air flow hazard and applies it to the player standing in its trigger. The
 * inspector settings are copied into a private AirFlow object by UpdateParticlesSpeed, which turns
 * each force vector so it follows the object's z rotation. Every frame, Update advances that
 * object with Clock.time and handles sync events; a TriggerReceiver event starts the flow at the
 * event's trigger time or stops it. While the flow is active, OnTriggerStay keeps the player's air
 * flow layer set, and a short countdown unsets it once the refreshes stop.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Hazards/AirFlowController")]
public class AirFlowController : EventController
{
	[MQ]
	public Vector2 Flow1Force;
	[MQ]
	public float Flow1Acceleration;
	[MQ]
	public float Flow1Time;
	
	[MQ]
	public Vector2 Flow2Force;
	[MQ]
	public float Flow2Acceleration;
	[MQ]
	public float Flow2Time;
	
	[MQ]
	public float Flow1To2Time;
	[MQ]
	public float Flow2To1Time;

	[MQ]
	public float InitialProgressRatio;

	[MQ]
	public bool TriggeredBySwitch = false; // flows start directly if not
	[MQ]
	public bool LoopAirFlow = true;
	
	[MQ]
	public bool StopAfterNextFlow = false;

	[MQ]
	public string Flow1SoundToPlay; // a sound's name or nothing (they can play several sounds)
	[MQ]
	public string Flow2SoundToPlay; // a sound's name or nothing (they can play several sounds)

	//Animations
	public AnimationClip AnimationON;
	public AnimationClip AnimationOFF;

	public Vector2 CurrentFlow
	{
		get {return new Vector2(_airFlow.GetCurrentFlowForceX(), _airFlow.GetCurrentFlowForceY());}
	}

	public float CurrentFlowX
	{
		get {return _airFlow.GetCurrentFlowForceX();}
	}

	public float CurrentFlowY
	{
		get {return _airFlow.GetCurrentFlowForceY();}
	}

	public float CurrentFlowAcceleration
	{
		get {return _airFlow.GetCurrentFlowAcceleration();}
	}

	public float CurrentFlowRatio
	{
		get {return _airFlow.GetCurrentFlowRatio();}
	}
	
	public float CurrentFlowDurationRatio
	{
		get {return _airFlow.GetCurrentDurationRatio();}
	}
	
	public bool Active
	{
		// Also checks for null, so it can be read before Start without failing.
		get {return _airFlow != null && _airFlow.IsFlowActive();}
	}
	
	private AirFlow _airFlow = new AirFlow();
	
	PlayerController _avatarController;
	/// <summary>
	/// Seconds left before the player's air flow layer is unset; 0 means no countdown is running.
	/// </summary>
	float _flowDuration;

	public override void Start()
	{
		base.Start();
		// Initialize runs before StartAirFlow and before the parameters are copied, and
		// UpdateParticlesSpeed runs last, so the copied settings and the reset are applied after
		// the flow has been started.
		_airFlow.Initialize();
		
		if(!string.IsNullOrEmpty(Flow1SoundToPlay))
		{
			GameFlow.SoundBank.AddSound(Flow1SoundToPlay, false);
		}
		
		if(!string.IsNullOrEmpty(Flow2SoundToPlay))
		{
			GameFlow.SoundBank.AddSound(Flow2SoundToPlay, false);
		}
		
		if(!TriggeredBySwitch)
		{
			// Start default values
			_airFlow.StartAirFlow(0);
		}

		UpdateParticlesSpeed();
	}
    
	public void UpdateParticlesSpeed()
	{
		// Convert flow vector to polar world coordinates
		float zRotation = 0.017453292f * this.transform.rotation.eulerAngles.z;
		
		// Flow 1 ...
		float flow1Magnitude = Flow1Force.magnitude;
		// Adding the object's rotation to the flow's own angle turns the force with the object,
		// while the magnitude stays the same.
		float flow1Direction = zRotation + GameHelpers.Direction(Flow1Force);

		// Flow 2 ...
		float flow2Magnitude = Flow2Force.magnitude;
		float flow2Direction = zRotation + GameHelpers.Direction(Flow2Force);
		
		// Save ...
		_airFlow.Flow1ForceX = Mathf.Cos(flow1Direction) * flow1Magnitude;
		_airFlow.Flow1ForceY = Mathf.Sin(flow1Direction) * flow1Magnitude;
		
		_airFlow.Flow2ForceX = Mathf.Cos(flow2Direction) * flow2Magnitude;
		_airFlow.Flow2ForceY = Mathf.Sin(flow2Direction) * flow2Magnitude;
		
		_airFlow.Flow1Acceleration = Flow1Acceleration;
		_airFlow.Flow1Time = Flow1Time;
		_airFlow.Flow2Acceleration = Flow2Acceleration;
		_airFlow.Flow2Time = Flow2Time;
		
		_airFlow.Flow1To2Time = Flow1To2Time;
		_airFlow.Flow2To1Time = Flow2To1Time;
		_airFlow.LoopAirFlow = LoopAirFlow;
		_airFlow.StopAfterNextFlow = StopAfterNextFlow;
		
		_airFlow.InitialProgressRatio = InitialProgressRatio;
		
		// Make sure the flow starts from the beginning
		_airFlow.ResetParameters();
	}
	
    protected void Update()
    {
		_airFlow.Update(Clock.time);
		
		// before executing other statements
		GenerateSyncEvents();
		ProcessSyncEvents();
		
		// OnTriggerStay sets this to 0.1 on each physics step. If the refreshes stop, for example
		// because the flow is no longer active, the layer is unset 0.1 seconds later.
		if(_flowDuration > 0)
		{
			_flowDuration -= Time.deltaTime;
			if(_flowDuration <= 0)
				_avatarController.UnsetAirFlowLayer(this);
		}
    }
    
    protected void OnTriggerStay(Collider hit)
	{
		PlayerController tTemp = hit.GetComponent<PlayerController>();
		if(tTemp != null && _airFlow.IsFlowActive())
		{
			_flowDuration = 0.1f;	// lasts .1sec instead of being infinite
			_avatarController = tTemp;
			_avatarController.SetAirFlowLayer(this);
		}
	}
    
	protected void OnTriggerExit(Collider hit)
	{
		PlayerController tTemp = hit.GetComponent<PlayerController>();
		// When the flow is inactive, nothing is done here, and the running countdown in Update
		// unsets the layer.
		if(tTemp != null && _airFlow.IsFlowActive())
		{
			_flowDuration = 0;
			tTemp.UnsetAirFlowLayer(this);
		}
	}

	public void SetFlowSpeed(Vector2 flow1Force, Vector2 flow2Force)
	{
		// A zero vector means keep the current force, so SetFlowSpeed(new Vector2(0,3),
		// Vector2.zero) changes only flow 1.
		if (flow1Force != Vector2.zero)
			Flow1Force = flow1Force;
		if (flow2Force != Vector2.zero)
			Flow2Force = flow2Force;
		UpdateParticlesSpeed();
	}

	protected override void ProcessSyncEvent(SyncEvent receivedEvent)
	{
		if(receivedEvent.Type == SyncEvent.EventType.TriggerReceiver)
		{
			TriggerReceiver_SyncEvent aTriggerSyncEvent = new TriggerReceiver_SyncEvent(receivedEvent);
			if(aTriggerSyncEvent.Activate)
			{
				// Trigger Event for air flow.
				// Start from right time
				_airFlow.StartAirFlow(receivedEvent.TriggerTime);
			}
			else
			{
				_airFlow.StopAirFlow();	
			}
		}
	}
}
