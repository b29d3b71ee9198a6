using UnityEngine;
using A2m.Server;

public class EventRelayer : MonoBehaviour 
{
	public delegate void EventUpdateHandler(SyncEvent receivedEvent);
    public void OnSyncEvent(SyncEvent receivedEvent)
    {
        if (this.EventUpdate != null)
        {
            // Copying the delegate to a local first would guard against a handler unsubscribing
            // between the check and the call.
            this.EventUpdate(receivedEvent);
        }
    }

	public event EventUpdateHandler EventUpdate;
	
	public void OnDisable()
	{
		// Listeners get a final health event on disable, so a health bar can hide itself when its
		// owner goes away.
		if (this.EventUpdate != null)
		{
			//A ghetto way to hide healthbars of a destroyed npc, since its gameobject has been destroyed on instantiaton.
			//Send kill event to the healthbar.
            this.EventUpdate(new AiHealth_SyncEvent(string.Empty, Clock.time, 0, 0, 0, 0, string.Empty, false, true));
		}
	}
}
