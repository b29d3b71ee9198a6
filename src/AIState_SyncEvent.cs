/*
 * Decodes an AI state event's first data item, a text of the form inStates|goToStates, into two
 * name-to-settings collections. Each side is a '#'-separated list of entries, and each entry is a
 * component name followed by its '~'-separated settings. Both collections are filled once in the
 * constructor and are then only read through the properties.
 */
using static A2m.Server.ExtLevelEditor;

public class AIState_SyncEvent : SyncEvent
{
    private GameObjectComponents _inStates = new GameObjectComponents();
    private GameObjectComponents _goToStates = new GameObjectComponents();

    public AIState_SyncEvent( SyncEvent syncEvent ) : base( syncEvent.TargetID, syncEvent.Type, syncEvent.TriggerTime )
    {
        _eventDataList = syncEvent.EventDataList;

        // With an empty data list, both collections stay empty.
        if ( _eventDataList.Count > 0 )
        {
            string statesString = _eventDataList[ 0 ].ToString();
            string[] stringParts = statesString.Split( '|' );
            // Any text without exactly one '|' leaves both collections empty; for example,
            // "A~1|B~2|C~3" splits into three parts and is ignored.
            if ( stringParts.Length == 2 )
            {
                // Example: "Walk~fast~slow#Idle~x|Run~y" gives the in-states Walk, with settings
                // fast and slow, and Idle, with setting x.
                string[] inStates = stringParts[ 0 ].Split( '#' );
                foreach ( string inState in inStates )
                {
                    string[] inParts = inState.Split( '~' );
                    // An entry with no '~' has no settings and is skipped, so "Idle" on its own
                    // adds nothing.
                    if ( inParts.Length > 1 )
                    {
                        string cmptName = inParts[ 0 ];
                        ComponentSettings cmptSettings = new ComponentSettings();
                        for ( int i = 1; i < inParts.Length; ++i )
                        {
                            cmptSettings.Add( inParts[ i ] );
                        }
                        _inStates.Add( cmptName, cmptSettings );
                    }
                }

                // The right-hand side is parsed the same way; in the example above, this adds Run
                // with setting y to the go-to states.
                string[] goToStates = stringParts[ 1 ].Split( '#' );
                foreach ( string goToState in goToStates )
                {
                    string[] gotoStateParts = goToState.Split( '~' );
                    if ( gotoStateParts.Length > 1 )
                    {
                        string cmptName = gotoStateParts[ 0 ];
                        ComponentSettings cmptSettings = new ComponentSettings();
                        for ( int i = 1; i < gotoStateParts.Length; ++i )
                        {
                            cmptSettings.Add( gotoStateParts[ i ] );
                        }
                        _goToStates.Add( cmptName, cmptSettings );
                    }
                }
            }
        }
    }

    public GameObjectComponents InStates { get { return _inStates; } }
    public GameObjectComponents GoToStates { get { return _goToStates; } }
}
