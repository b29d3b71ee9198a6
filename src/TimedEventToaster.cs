/*
 * Shows start and end toasts for timed events, anchored to the social icon with a 10-second
 * lifetime. The title comes from a switch on the event id. An id without a case produces an empty
 * title, which UIToasterNotification.ShowNotification rejects with a warning before quitting the
 * toaster menu, so no toast appears. For example, id 5 gives an empty string and is dropped.
 */
using UnityEngine;
using System;

public class TimedEventToaster {


    #region member variables

    /// <summary>
    /// The case labels 3, 4 and 6 in both text methods repeat these values as literals.
    /// </summary>
    private const int FOREST_GUARDIAN_EVENT_ID = 3;
    private const int TMNT_EVENT_ID = 4;
    private const int SPONGE_BOB_EVENT = 6;

    #endregion member variables


    #region constructor

    public TimedEventToaster() {
    }

    #endregion constructor


    #region member functions

    public void ShowTimedEventStartedToaster(int timedEventId) {
        ToasterValueObject toasterValueObject = new ToasterValueObject();
        toasterValueObject.Title = GetTextForTimedEventStarted(timedEventId);
        toasterValueObject.ToasterPosition = ToasterValueObject.ToasterPositionTypes.SOCIAL_ICON;
        toasterValueObject.TtlSeconds = 10f;
        GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterValueObject);
    }

    public void ShowTimedEventEndedToaster(int timedEventId) {
        ToasterValueObject toasterValueObject = new ToasterValueObject();
        toasterValueObject.Title = GetTextForTimedEventEnded(timedEventId);
        toasterValueObject.ToasterPosition = ToasterValueObject.ToasterPositionTypes.SOCIAL_ICON;
        toasterValueObject.TtlSeconds = 10f;
        GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterValueObject);
    }

    /// <summary>
    /// On ACCEPT this only writes a log in debug builds; other actions do nothing.
    /// </summary>
    public void HandleAcceptDenyGroupRequest(ToasterValueObject toasterValueObject) {
        if (toasterValueObject.Action == ToasterValueObject.ToasterAction.ACCEPT) {
            if (Debug.isDebugBuild) {
                Debug.Log("Hello");
            }
        }
    }

    private string GetTextForTimedEventStarted(int timedEventId) {
        string retStr = string.Empty;
        switch (timedEventId) {
            case 3: retStr = "Forest Guardian is awake!";
                break;
            case 4: retStr = "The Turtles have started Partying!";
                break;
            case 6: retStr = "The Spongebob party just started!";
                break;
        }
        return retStr;
    }

    /// <summary>
    /// A new event id needs a case here and in GetTextForTimedEventStarted; otherwise its toasts
    /// have no title and are dropped.
    /// </summary>
    private string GetTextForTimedEventEnded(int timedEventId) {
        string retStr = string.Empty;
        switch (timedEventId) {
            case 3: retStr = "Forest Guardian has gone back to sleep.";
                break;
            case 4: retStr = "The Turtles have taken a break from partying.";
                break;
            case 6: retStr = "The Spongebob party is on a break";
                break;
        }
        return retStr;
    }

    #endregion member functions
}
