/// <summary>
/// Carries an AI health change as seven values in a fixed slot order: health, damage, resistance,
/// resisted, origin, suicide and show-numbers. The first constructor packs them in that order and
/// stores the two flags as 1 or 0 through Convert.ToInt32. The second constructor adopts the data
/// list of an incoming generic event. Each property reads back its own slot, so both sides must
/// keep this layout, and a flag reads true only when its slot holds 1.
/// </summary>
public class AiHealth_SyncEvent : SyncEvent
{
    public AiHealth_SyncEvent( string targetID, float triggerTime, int health, int Damage, int Resistance, int Resisted, string Origin, bool Suicide, bool ShowNumbers ) 
                         : base( targetID, SyncEvent.EventType.AiHealth, triggerTime )
    {
        _eventDataList.Add( health );
        _eventDataList.Add( Damage );
        _eventDataList.Add( Resistance );
        _eventDataList.Add( Resisted );
      	_eventDataList.Add( Origin );
        _eventDataList.Add( System.Convert.ToInt32( Suicide ) ) ;
        _eventDataList.Add( System.Convert.ToInt32( ShowNumbers ) );
    }

    public AiHealth_SyncEvent( SyncEvent syncEvent ) 
                         : base( syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime )
    {
        _eventDataList = syncEvent.EventDataList;
    }

    public int Health
    {
        get
        {
            return (int)_eventDataList[0];
        }
    }

    public int Damage
    {
        get
        {
            return (int)_eventDataList[1];
        }
    }

    public int Resistance
    {
        get
        {
            return (int)_eventDataList[2];
        }
    }

    public int Resisted
    {
        get
        {
            return (int)_eventDataList[3];
        }
    }

    public string Origin
    {
        get
        {
            return (string)_eventDataList[4];
        }
    }

    public bool Suicide
    {
        get
        {
            return (int)_eventDataList[5] == 1;
        }
    }

    public bool ShowNumbers
    {
        get
        {
            return (int)_eventDataList[6] == 1;
        }
    }
}
