/// <summary>
/// Carries a single int index in slot 0, written by the first constructor or taken from an incoming
/// event's list, and read back by Index.
/// </summary>
public class SelectPosition_SyncEvent : SyncEvent
{    
    public SelectPosition_SyncEvent( string targetId, float triggerTime, int index ) : base ( targetId, SyncEvent.EventType.SelectPosition, triggerTime )
    {        
        _eventDataList.Add( index );   
    }   

    public SelectPosition_SyncEvent( SyncEvent se ) : base ( se.TargetID, se.Type, se.TriggerTime )
    {
        _eventDataList = se.EventDataList;        
    }

    public int Index { get { return (int)_eventDataList[ 0 ]; } }
}
