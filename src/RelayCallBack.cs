/*
 * Forwards four animation-event callbacks unchanged to the parent chain, to this object's
 * hierarchy, or to both, as ToParent and ToChild select.
 */
using UnityEngine;

public class RelayCallBack : MonoBehaviour 
{
	public bool ToChild = false;
	public bool ToParent = true;
	
	public void PlayCallbackAction(AnimationEvent animEvent)
	{
		// SendMessageUpwards starts at the parent rather than at this object, so transform.parent
		// must exist whenever ToParent is true. RequireReceiver logs an error when nothing handles
		// the message.
		if(ToParent)
			transform.parent.SendMessageUpwards("PlayCallbackAction",animEvent,SendMessageOptions.RequireReceiver);
		if(ToChild)
			BroadcastMessage("PlayCallbackAction",animEvent,SendMessageOptions.RequireReceiver);
	}

	public void PlayCallbackSound(AnimationEvent animEvent)
	{
		// Only this upward sound relay uses DontRequireReceiver, so a missing sound handler up the
		// chain produces no error.
		if(ToParent)
			transform.parent.SendMessageUpwards("PlayCallbackSound",animEvent,SendMessageOptions.DontRequireReceiver);
		if(ToChild)
			BroadcastMessage("PlayCallbackSound",animEvent,SendMessageOptions.RequireReceiver);
	}

	public void PlayCallbackParticles(AnimationEvent animEvent)
	{
		if(ToParent)
			transform.parent.SendMessageUpwards("PlayCallbackParticles",animEvent,SendMessageOptions.RequireReceiver);
		if(ToChild)
			BroadcastMessage("PlayCallbackParticles",animEvent,SendMessageOptions.RequireReceiver);
	}

	public void StopCallbackParticles(AnimationEvent animEvent)
	{
		if(ToParent)
			transform.parent.SendMessageUpwards("StopCallbackParticles",animEvent,SendMessageOptions.RequireReceiver);
		if(ToChild)
			BroadcastMessage("StopCallbackParticles",animEvent,SendMessageOptions.RequireReceiver);
	}
}
