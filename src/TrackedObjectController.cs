using UnityEngine;

[AddComponentMenu("GameObjects/Analytics/TrackedObjectController")]
public class TrackedObjectController : DataComponentAccessor
{
    [MQ]
    public string identifier;

    private bool _hasBeenTriggered = false;
    private TriggerHandler _triggerHandler;

    /// <summary>
    /// This function is called at the start of the first frame this component is included in
    /// -> Instantiate any variables you want to seem in the inspector before invoking their methods in Start(), as the editor has no concept of the order of methods in this class
    /// </summary>
    public void Start()
    {
        // Enter and stay both report, so a player already inside when enabled is still tracked.
        _triggerHandler = new TriggerHandler(OnTriggerEnterCB, OnTriggerEnterCB, null);
        _hasBeenTriggered = false;
    }

    //- ==============================================================================
    void OnTriggerEnter(Collider hit)
    {
        if(enabled) _triggerHandler.OnTriggerEnter(hit);
    }

    //- ==============================================================================
    void OnTriggerStay(Collider hit)
    {
        if(enabled) _triggerHandler.OnTriggerStay(hit);
    }

    //- ==============================================================================
    void OnTriggerExit(Collider hit)
    {
        if(enabled) _triggerHandler.OnTriggerExit(hit);
    }

    /// <summary>
    /// This function is called every frame the collider is within the bounds of the game object this component is attached to
    /// </summary>
    protected void OnTriggerEnterCB(Collider hit)
    {
        // Reports at most once per Start, and never with an empty identifier.
        if(!enabled) return;

        if(_hasBeenTriggered) return;
        if(string.IsNullOrEmpty(identifier)) return;

        // trigger the action
        track();

        _hasBeenTriggered = true;
    }

    /// <summary>
    /// Tracks the object using the analytics
    /// </summary>
    private void track()
    {
        string channel = GameFlow.LevelName;
        // Sent as "<level>-<identifier>", e.g. "Forest-bridge".
        string subSection = channel + "-" + identifier;

        // Reads SSOInfo slots 1, 2, 4 and 5; the array must hold at least six entries.
        Omniture.LogOmniture("MQStats.trackedObjectReached",
            GameGlobals.SSOInfo[(A2m.Server.CharacterInfoHandler.ExternalProperties)2],
            GameGlobals.SSOInfo[(A2m.Server.CharacterInfoHandler.ExternalProperties)1],
            GameGlobals.SSOInfo[(A2m.Server.CharacterInfoHandler.ExternalProperties)4],
            GameGlobals.SSOInfo[(A2m.Server.CharacterInfoHandler.ExternalProperties)5],
            subSection,
            0, GameFlow.InfoLevel.Tribe);

        Analytics.Level.WaypointReached(identifier);
    }
}
