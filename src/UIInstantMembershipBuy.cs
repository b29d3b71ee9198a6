using System.Linq;
using UnityEngine;
using A2m.Server;

/// <summary>
/// UIManager for the Instant Membership Window
/// </summary>
public class UIInstantMembershipBuy : MonoBehaviour
{
    /// <summary>
    /// level name data passed from the boundary member
    /// </summary>
    private string _destinationLevelName;

    /// <summary>
    /// direction access flag passed from the boundary member
    /// </summary>
    private bool _destinationMemberOnly;

    /// <summary>
    /// accessor for the data on teg direction name, i.e. where player is going to go
    /// </summary>
    public string DestinationName
    {
        get { return _destinationLevelName; }
    }

    /// <summary>
    /// accessor for the directional membership flag
    /// </summary>
    public bool DestinationMemberOnly
    {
        get { return _destinationMemberOnly; }
    }

    void Awake()
    {
        // The balance is refreshed on creation, and the status listener is added in Awake.
        GameGlobals.CharacterHandler.RefreshNcBalance();
        GameGlobals.CharacterHandler.OnEwSubscriptionStatusChange += OnEwSubscriptionStatusChange;
    }

    /// <summary>
    /// The listener is removed on disable but added only in Awake, so a window that is re-enabled
    /// no longer closes on subscribe.
    /// </summary>
    public void OnDisable()
    {
        GameGlobals.CharacterHandler.OnEwSubscriptionStatusChange -= OnEwSubscriptionStatusChange;
    }

     private void OnEwSubscriptionStatusChange(bool subcriptionStatus)
     {
        if (subcriptionStatus)
        {
            // The window closes only when the status turns to subscribed.
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.InstantMembershipBuy);
        }
    }

    /// <summary>
    /// dynamic setup on boundary/direction data passed
    /// </summary>
    /// <param name="p">input of args</param>
    public void SetInfo(string[] p)
    {
        // Needs at least two entries, or it throws IndexOutOfRangeException.
        _destinationLevelName = p[0];
        // If the second entry is not "true" or "false", the flag becomes false.
        bool.TryParse(p[1], out _destinationMemberOnly);
    }

}
