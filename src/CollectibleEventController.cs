/*
 * Routes Trigger sync events received through the EventController base to its own trigger handler
 * and ignores other event types. It exposes a settable Locked flag, and Awake and Start defer to
 * the base.
 */
using UnityEngine;

public class CollectibleEventController : EventController
{
    private bool _locked = false;
    public bool Locked
    {
        set { _locked = value; }
        get { return _locked; }
    }

    public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
	}

    public void Update()
    {
    }

    public void GenerateIntaractIDSyncEvent()
    {
    }

    protected override void ProcessSyncEvent(SyncEvent syncEvent)
	{
		switch (syncEvent.Type)
		{
			case SyncEvent.EventType.Trigger:
				{
					ProcessTriggerEvent(new Trigger_SyncEvent(syncEvent));
					break;
				}
		}		
	}

	private void ProcessTriggerEvent(Trigger_SyncEvent syncEvent)
	{
    }
}
