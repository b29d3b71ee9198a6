/*
 * Forwards Unity's visibility callbacks for this object's renderer to the NotifyTo object by
 * SendMessage. Nothing is sent while NotifyTo is unset, and receivers need not implement the
 * callbacks.
 */
using UnityEngine;

public class RenderController : MonoBehaviour
{
	private GameObject _notifyTo;
	
	
	public GameObject NotifyTo 
	{
		get 
		{
			return _notifyTo;
		}
		
		set 
		{
			_notifyTo = value;
		}
	}
		
	
	void OnBecameVisible ()
	{
		if(_notifyTo != null)
		{
			_notifyTo.SendMessage("OnBecameVisible", null, SendMessageOptions.DontRequireReceiver);
		}
	}


	void OnBecameInvisible ()
	{
		if(_notifyTo != null)
		{
			_notifyTo.SendMessage("OnBecameInvisible", null, SendMessageOptions.DontRequireReceiver);
		}
	}

}
