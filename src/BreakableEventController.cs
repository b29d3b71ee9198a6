/*
 * Passes AI health sync events to the BreakableObjStatus on the same object. Update calls
 * ProcessSyncEvents every frame, and the override handles only AiHealth events, ignoring every
 * other type.
 */
using UnityEngine;
using A2m.Server;


[AddComponentMenu("GameObjects/Breakables/BreakableEventController")]
public class BreakableEventController : EventController
{
	/// <summary>
	/// Found once in Awake. If it is missing, a warning is logged and health events are dropped.
	/// </summary>
	private BreakableObjStatus _breakableObjStatus;

	// Use this for initialization
	public override void Awake ()
	{
        LogFacade.debug(LogFacade.Context.Breakable, "BreakableEventController.Awake " + gameObject.name, gameObject);
		base.Awake();
		
		_breakableObjStatus = gameObject.GetComponent<BreakableObjStatus>();
		
		if (_breakableObjStatus == null)
		{
			LogFacade.warn(LogFacade.Context.Breakable, "BreakableEventController without a BreakableObjState " + gameObject.name, gameObject);
		}
	}
	
	// Start functions are names which get called automatically by Unity
	// once at the very beginning.
	public override void Start ()
	{
		base.Start();
	}
	
	// called every frame
	public void Update () 
	{
		ProcessSyncEvents ();	
	}

	protected override void ProcessSyncEvent(SyncEvent syncEvent)
	{
        LogFacade.debug(LogFacade.Context.Breakable, "BreakableEventController.ProcessSyncEvent " + gameObject.name, gameObject);
		
		switch (syncEvent.Type)
		{
			case SyncEvent.EventType.AiHealth :
			{				
				ProcessHealthEvent(new AiHealth_SyncEvent(syncEvent));
				break;
			}	
		}
	}

	private void ProcessHealthEvent(AiHealth_SyncEvent syncEvent)
	{
        LogFacade.debug(LogFacade.Context.Breakable, "BreakableEventController.ProcessHealthEvent " + gameObject.name + " health=" + syncEvent.Health, gameObject);
		if (_breakableObjStatus != null)
		{
			// Passes the origin, the new health and the damage on unchanged.
			_breakableObjStatus.SetHealth(syncEvent.Origin, syncEvent.Health, syncEvent.Damage);
		}	
	}
}
