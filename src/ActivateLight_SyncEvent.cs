/*
 * Carries a light's on/off value and its RGBA colour in five slots: an int activation value, then
 * red, green, blue and alpha floats, read back by position from either constructor.
 */
using System;

public class ActivateLight_SyncEvent : SyncEvent
{
	public ActivateLight_SyncEvent(string targetID, float triggerTime
		, int activate
		, float lightColorRed, float lightColorGreen, float lightColorBlue, float lightAlpha
		): base(targetID, SyncEvent.EventType.ActivateLight, triggerTime)
	{
		_eventDataList.Add(activate);
		_eventDataList.Add(lightColorRed);
		_eventDataList.Add(lightColorGreen);
		_eventDataList.Add(lightColorBlue);
		_eventDataList.Add(lightAlpha);
	}
	
	public ActivateLight_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}
	
	/// <summary>
	/// Only exactly 1 reads as active; the constructor stores the int as given, so 2 or -1 read as
	/// false.
	/// </summary>
	public bool Activate { get { return ((int)_eventDataList[0] == 1); } }
	public float LightColorRed { get { return (float)_eventDataList[1]; } }
	public float LightColorGreen { get { return (float)_eventDataList[2]; } }
	public float LightColorBlue { get { return (float)_eventDataList[3]; } }
	public float LightAlpha { get { return (float)_eventDataList[4]; } }
}
