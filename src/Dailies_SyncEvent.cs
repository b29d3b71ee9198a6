/*
 * Only wraps a received event: six slots give a mode, a template id, strings for periods,
 * categories and sequence, and an expiry read as a long.
 */
using System;

public class Dailies_SyncEvent : SyncEvent
{
	public Dailies_SyncEvent(SyncEvent syncEvent): base(syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime)
	{
		this._eventDataList = syncEvent.EventDataList;
	}

	public int Mode		 			{ get { return (int)_eventDataList[0]; } }
	public int TemplateId 			{ get { return (int)_eventDataList[1]; } }
	public string ActivationPeriods { get { return (string)_eventDataList[2]; } }
	public string Categories		{ get { return (string)_eventDataList[3]; } }
	public string Sequence	 		{ get { return (string)_eventDataList[4]; } }
	/// <summary>
	/// This needs a boxed long; a boxed int in slot 5 would make the unboxing throw
	/// InvalidCastException.
	/// </summary>
	public long Expires		 		{ get { return (long)_eventDataList[5]; } }
}
