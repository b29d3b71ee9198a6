/*
 * Base for objects whose position is a function of time, supplied by an IMovement that subclasses
 * set. Each FixedUpdate samples the movement twice. The current clock time gives the physical
 * position, moved through the rigidbody when one exists. The clock minus the input delay gives the
 * visual position, applied to the child mesh there and again in LateUpdate. Update generates and
 * then processes sync events, and trigger-receiver events activate or deactivate the movement at
 * the event's trigger time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class MovingObjectController : EventController {
	
	[MQ] public float InitialProgressRatio;
	protected IMovement _movement;
	protected BoxCollider _boxCollider;
	public BoxCollider BoxCollider{
		get { return _boxCollider; }
	}	
	protected Rigidbody _rigidbody;
	
	protected MeshRenderer _meshRenderer;
	protected Vector3 _visualPosition;
	public Vector3 VisualPosition
	{
		get { return _visualPosition; }
	}
	protected Vector3 _initialVisualOffset;
	public IMovement Movement
	{
		get { return _movement; }
	}
	
    public override void Awake()
    {
		base.Awake();
        _rigidbody = GetComponent<Rigidbody>();
		_meshRenderer = GetComponentInChildren<MeshRenderer>();
		_boxCollider = GetComponent<BoxCollider>();
		
		if(_meshRenderer != null && _meshRenderer.transform == transform)	
		{ 	// Prevent from using parent mesh (GetComponentInChildren does not filter search root)
			_meshRenderer = null;
		}
    } 	
	
	public override void Start() {
		base.Start();
		
		if(_meshRenderer != null)
			_initialVisualOffset = _meshRenderer.transform.position - transform.position;
		
		_visualPosition = transform.position;
	}		
	
	public void OnInitData(List<string> args)
	{
		// Fewer than three arguments leaves the object untouched; the order is progress, time
		// offset, then a backwards flag true only for the exact string "1".
		if(args.Count >= 3)
		{
            vector3 pos = new vector3(transform.position.x, transform.position.y, transform.position.z);
			
			// Invariant culture, so "0.5" parses the same under any machine locale.
			float progress = float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture);
			float timeOffset = float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture);
			bool backwards = args[2].Equals("1");

            pos = _movement.Init(pos, backwards, progress, timeOffset);
            SetPosition(pos);
		}
	}

	#region Processing events
	protected override void ProcessSyncEvent(SyncEvent receivedEvent)
	{
		if(receivedEvent.Type == SyncEvent.EventType.TriggerReceiver)
		{
			TriggerReceiver_SyncEvent syncEvent = new TriggerReceiver_SyncEvent(receivedEvent);
			
			if(syncEvent.Activate)
			{
				// Activation also starts an attached camera script if there is one; deactivation
				// does not stop it.
				_movement.Activate(syncEvent.TriggerTime);
				
				CameraScript cameraScript = GetComponent<CameraScript>();
				if(cameraScript)
				{
					cameraScript.StartCameraScript();	
				}
			}
			else
			{
				_movement.Deactivate(syncEvent.TriggerTime);
			}	
		}
	}
	#endregion
	
	protected virtual void Update()
    {
        GenerateSyncEvents();
		ProcessSyncEvents();
    }
	
	#region Movement
	protected virtual void FixedUpdate()
    {
        if (_movement != null)
        {
            // The mesh lags the physics by the input delay: at time 10 with a delay of 0.1 it
            // shows where the object was at 9.9.
            vector3 visualPos = _movement.GetPositionBasedOnTime(Clock.time - GameGlobals.InputDelay);
			_visualPosition = new Vector3(visualPos.x, visualPos.y, visualPos.z);
			SetPlatformVisualPosition();

            vector3 pos = _movement.GetPositionBasedOnTime(Clock.time);
            SetPosition(pos);
        }
    }

    void LateUpdate()
    {
        // Reapplied here so the delayed visual position is the last one set this frame.
        SetPlatformVisualPosition();
    }

    void SetPosition(vector3 newPos)
    {
        Vector3 delta = new Vector3(newPos.x, newPos.y, newPos.z);
        // A result exactly at the origin is not applied, so the object stays where it is.
        if (delta != Vector3.zero)
        {
            // With a rigidbody the move goes through MovePosition so physics sees it; otherwise
            // the transform is set directly.
            if (_rigidbody!=null)
                _rigidbody.MovePosition(delta);
            else
                transform.position = delta;
        }
    }
	
	void SetPlatformVisualPosition()
	{
		if(_meshRenderer != null)
		{
			_meshRenderer.transform.position = _visualPosition + _initialVisualOffset;
		}
	}	

	public Vector3 GetPositionBasedOnTime(float time)
	{
		// Gives Vector3.zero while no movement has been set.
		Vector3 returned = Vector3.zero;
		if(_movement != null)
		{
			vector3 pos = _movement.GetPositionBasedOnTime(time);
    	    returned = new Vector3(pos.x, pos.y, pos.z);
		}
        return returned;    		
	}
    #endregion
}
