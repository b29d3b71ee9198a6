/*
 * Turns the first data item, a fraction, into a whole percentage.
 */
using System;

public class GlobalInteractionEvent_SyncEvent : SyncEvent
{
    public int PercentageComplete;

    public GlobalInteractionEvent_SyncEvent( SyncEvent syncEvent )
        : base( syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime )
    {
        _eventDataList = syncEvent.EventDataList;

        // The value is parsed with the current culture, scaled and then truncated: "0.456" gives
        // 45.6, which is stored as 45.
        float percentage = (float.Parse( _eventDataList[ 0 ].ToString() ) * 100f);
        PercentageComplete = (int)percentage;
    }
}
