/*
 * Keeps a HUD column of notification icons and shows at most four of them at a time, with scroll
 * buttons when there are more. Notifications come in through SetEvents, OnNotification and the
 * Add*Notification methods, which put NotificationIconInfo entries in a queue. On each Update
 * frame, DequeueNotification moves at most one of them into the live list through AddEvent, which
 * sorts the list and rebuilds the map of visible positions. Icons in the visible window get their
 * button prefab from an asset bundle, and layout runs only once every icon in the window has its
 * button. A newly added icon makes the column scroll to it and then pulse, and a click comes back
 * as PopupIconClick carrying the icon's list index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using A2mCore;
using A2m.Server;
using A2m.Server.Messages;
using A2m.Server.MessageCenter.Proto;
using LitJson;


class UINotificationManager : MonoBehaviour
{
    /// <summary>
    /// Holds the state of one notification: its event id and type, its button once the prefab has
    /// been instantiated, the count and icon labels lent by the HUD slot it currently occupies, and
    /// the payload that the click handler uses.
    /// </summary>
    public class NotificationIconInfo
    {
        /// <summary>
        /// Position in _notificationsIcons. UpdateIndex renumbers it after every sort or removal,
        /// and it is also the string payload of the button click.
        /// </summary>
        public int          Index;
        public int          EventID;
        /// <summary>
        /// Set in AddEvent to the message Mid when the data is a message pair, otherwise to
        /// EventID. It is used only for the tracking calls.
        /// </summary>
        public long         UniqueID;
        public long         Expiry;
        /// <summary>
        /// When false, the entry stays in the live list but UpdateIndex leaves it out of
        /// _iconsToBeDisplayed and hides its button.
        /// </summary>
        public bool         DisplayIcon;
        public UIButton     EventButton;
        public string       PrefabName;
        /// <summary>
        /// The count and icon labels are shared HUD slot labels that SetDisplayAndPositions assigns
        /// by window position. Scrolling sets them back to null, so an icon does not own them.
        /// </summary>
        public UILabel      EventCountLabel;
        public UILabel      EventLabel;
        public NotificationType    NotificationType;
        /// <summary>
        /// Time.time at the moment the entry enters the live list. Among entries of equal priority,
        /// the newer one sorts first.
        /// </summary>
        public float        NotificationReceivedTime;
        /// <summary>
        /// Lower values sort first. Every instance starts at 100.
        /// </summary>
        public int          Priority = 100;
        public object       NotificationData;
        /// <summary>
        /// Source of the count badge, which is shown only when the value is above 1.
        /// SetNotificationCount refreshes it for the counted types.
        /// </summary>
        public int          NotificationCount = 1;
        /// <summary>
        /// These timed ids are used as EventID for the custom Forest Guardian and TMNT icons.
        /// OnEventPopupMenuLoaded maps each one to the matching popup event id in the two constants
        /// below.
        /// </summary>
        public const string FOREST_GUARDIAN_TIMED_EVENT_ID = "3";
        public const string TMNT_TIMED_EVENT_ID = "4";
        public const string FOREST_GUARDIAN_EVENT_ID = "33";
        public const string TMNT_EVENT_ID = "36";
        
        
        /// <summary>
        /// Does nothing until OnDownload has created the button.
        /// </summary>
        public void SetBlocked(bool blocked)
        {
            if (EventButton != null)
            {
                EventButton.InteractionBlocked = blocked;
            }
        }

        public void SetData(object data)
        {
            NotificationData = data;
        }

        /// <summary>
        /// A changed id hides the old button without destroying it and clears PrefabName, so that
        /// DownloadIsNeeded resolves a prefab again. The same id only updates DisplayIcon.
        /// </summary>
        public void SetEventID(int eventID, bool displayIcon)
        {
            DisplayIcon = displayIcon;
            if (eventID != EventID)
            {
                EventID = eventID;
                if (EventButton != null)
                {
                    EventButton.SetDisplay(false);
                    EventButton = null;
                }
                PrefabName = null;
            }
        }

        public void SetNotificationType(NotificationType notificationType)
        {
            NotificationType = notificationType;
        }

        /// <summary>
        /// Keeps the click payload equal to the list position, because PopupIconClick indexes
        /// _notificationsIcons directly with that value.
        /// </summary>
        public void SetIndex(int index)
        {
            Index = index;
            if (EventButton != null)
            {
                EventButton.MessageDataOnClick = Index.ToString();
            }
        }

        /// <summary>
        /// Sets PrefabName for the icon's type and reports whether a download should be requested.
        /// Types not handled here, such as Gift, return false and never get a button.
        /// </summary>
        public bool DownloadIsNeeded()
        {
            switch (NotificationType)
            {
                case global::NotificationType.EventPopup:
                    // If the lookup gives back the default name, the event has no icon of its own
                    // and no download is requested. A custom name returns true even when the
                    // button already exists, and OnDownload then ignores the repeated callback.
                    string prefabName = GameFlow.EventPrefabsXML.Resolve(DEFAULT_EVENTPOPUP_ICON_PREFAB_NAME, EventID);
                    if (prefabName != DEFAULT_EVENTPOPUP_ICON_PREFAB_NAME)
                    {
                        PrefabName = prefabName;
                        return true;
                    }
                    return false;
                case global::NotificationType.TribeUpsell:
                    PrefabName = "EventPopupIcon_Tribe";
                    return EventButton == null;
                case global::NotificationType.LevelUp:
                    PrefabName = "EventPopupIcon_LevelUp";
                    return EventButton == null;
                case global::NotificationType.SpecialItem:
                    PrefabName = "EventPopupIcon_SpecialItem";
                    return EventButton == null;
                case global::NotificationType.BattleBox:
                    PrefabName = "EventPopupIcon_MonthlyBattlebox";
                    return EventButton == null;
                case global::NotificationType.NewNCMallItems:
                    PrefabName = "EventPopupIcon_NewNCMallItems";
                    return EventButton == null;
                case global::NotificationType.ForestGuardianEvent:
                    PrefabName = "EventPopupIcon_ForestGuardian";
                    return EventButton == null;
                case global::NotificationType.TMNTEvent:
                    PrefabName = "EventPopupIcon_TMNT02_Party";
                    return EventButton == null;
                default:
                    return false;
            }
        }

        public bool IsDownloaded()
        {
            return EventButton != null;
        }

        /// <summary>
        /// Takes the loaded bundle's main asset, clones it under the container and wires its click
        /// so that PopupIconClick(Index) is sent to objectToMessage.
        /// </summary>
        public void OnDownload(string assetName, GameObject objectToMessage, UIContainer parentContainer)
        {
            if (EventButton != null) // multiple notifications can hold the same EventID in some cases like with item post messages
                return;

            PrefabInfo info = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(assetName);
            AssetBundleDownload abd = GameFlow.SceneData.AssetBundleObjects[info.Name] as AssetBundleDownload;
            GameObject menuObject = abd.GetMainAsset() as GameObject;

            // The clone is what is shown. The bundle asset stays as a template, and
            // SetDisplayAndPositions reads the icon height from that template.
            menuObject = (GameObject)UnityEngine.Object.Instantiate(menuObject);
            menuObject.transform.parent = parentContainer.transform;
            parentContainer.UpdateChilds();
            EventButton = menuObject.GetComponent<UIButton>();
            UIInspector inspector = EventButton.transform.GetComponent<UIInspector>();
            // Only event popups get a per-event inspector name. The prefabs used by the other
            // types keep their own.
            if (inspector != null && NotificationType == global::NotificationType.EventPopup)
            {
                inspector.InspectName = "EVENT_HUD_ICON_INSP_" + EventID;
                if (Debug.isDebugBuild)
                    Debug.Log("inspector.InspectName : " + inspector.InspectName);
            }
            // Turning off parent messaging sends the click to ObjectToMessage, which is the
            // manager.
            EventButton.MessageToParent		= false;
            EventButton.ObjectToMessage		= objectToMessage;
            EventButton.MessageOnClick		= "PopupIconClick";
            EventButton.MessageDataOnClick	= Index.ToString();
        }

        /// <summary>
        /// Moves the button only vertically; x keeps the prefab's value. The count badge is
        /// anchored at the button's centre, so a 40x40 button at (10, 100) puts the badge at (30,
        /// 120). The icon label sits on the button's top-left corner.
        /// </summary>
        public void SetIconPosition(float y)
        {
            if (EventButton != null)
            {
                EventButton.RenderWindow.WindowParams.y = y;
                if (EventCountLabel != null)
                {
                    EventCountLabel.RenderWindow.WindowParams.x = EventButton.RenderWindow.WindowParams.x + EventButton.RenderWindow.WindowParams.width / 2f;
                    EventCountLabel.RenderWindow.WindowParams.y = y + EventButton.RenderWindow.WindowParams.height / 2f;
                    EventCountLabel.Content.text = NotificationCount.ToString();
					EventCountLabel.SetDisplay(NotificationCount > 1);
                }
                if (EventLabel != null)
                {
                    EventLabel.RenderWindow.WindowParams.x = EventButton.RenderWindow.WindowParams.x;
                    EventLabel.RenderWindow.WindowParams.y = EventButton.RenderWindow.WindowParams.y;
                }
            }
        }
    }

    /// <summary>
    /// Checks membership in the same newbie-allowed list that DequeueNotification uses to let gated
    /// queued entries through.
    /// </summary>
    static public bool CanDisplayEvent(int eventId)
    {
        return GameGlobals.NewbieAllowedEventPopups.Contains(eventId);
    }

    /// <summary>
    /// Size of the visible window. Scroll buttons appear only when five or more icons are
    /// displayable.
    /// </summary>
    private const int NUMBER_OF_DISPLAYED_ICONS = 4;
    private const string DEFAULT_EVENTPOPUP_ICON_PREFAB_NAME = "EventPopupIcon";

    private UIContainer _eventPopupContainer;
    private UIButton _scrollButtonUp;
    private UIButton _scrollButtonDown;
    private UILabel _newNotificationLabelGlow;

    /// <summary>
    /// First visible position within _iconsToBeDisplayed. The window covers that position and the
    /// next three.
    /// </summary>
    private int _eventIndex = 0;
    /// <summary>
    /// Time of the last hover, which HandleFade uses to dim the scroll buttons after 5 s.
    /// </summary>
    private float _lastMouseOverTime = 0f;
    /// <summary>
    /// Time of the last automatic scroll step, which spaces the steps of CycleToNewEvent 0.25 s
    /// apart.
    /// </summary>
    private float _lastScrollingTime = 0f;
    /// <summary>
    /// Set when a shown icon is added or a counted icon's count grows. While it is set,
    /// DequeueNotification waits.
    /// </summary>
    private bool _mustCycleToNewEvent = false;
    private bool _playNewEventAnim = false;
    /// <summary>
    /// AddEvent sets this to a list Index. UpdateIndex then turns it into a position in
    /// _iconsToBeDisplayed, or -1 if it finds no match.
    /// </summary>
    private int _cyclingIndex = 0;
    /// <summary>
    /// Current and previous pulse scale. Comparing the two tells PlayNewEventAnim whether the pulse
    /// is still growing.
    /// </summary>
    private float _animScale = 0f;
    private float _lastAnimScale = 0f;
    private float _currentRotationAngle = 0f;
    /// <summary>
    /// Added to the glow's rotation angle each frame after scaling by Time.deltaTime.
    /// </summary>
    private const float ROTATION_ANGLE_PER_SECOND = 25f;
    /// <summary>
    /// Sizes captured before the pulse starts, so the button and label can be restored exactly when
    /// it ends.
    /// </summary>
    private Vector2 _originalButtonScale = Vector2.zero;
    private Vector2 _originalLabelScale = Vector2.zero;

    /// <summary>
    /// Each flag lets only one queued icon of its kind through. Of these flags, only the battlebox
    /// one is cleared again, when its last box is opened.
    /// </summary>
    private bool _battleboxNotificationAlreadyInList = false;
    private bool _newNCMallItemAlreadyInList = false;
    private bool _newForestGuardianEventAlreadyInList = false;
    private bool _newTMNTEventAlreadyInList = false;

    /// <summary>
    /// Entries waiting for DequeueNotification. AddEvent builds a fresh entry from their fields
    /// rather than reusing the queued object.
    /// </summary>
    private List<NotificationIconInfo> _queuedNotifications = new List<NotificationIconInfo>();
    /// <summary>
    /// Live entries, kept sorted by CompareNotificationIconInfo.
    /// </summary>
    private List<NotificationIconInfo> _notificationsIcons = new List<NotificationIconInfo>();
    /// <summary>
    /// List indices of the live entries whose DisplayIcon is true, in list order. The visible
    /// window is a slice of this list that starts at _eventIndex.
    /// </summary>
    private List<int> _iconsToBeDisplayed = new List<int>();
    /// <summary>
    /// Pending messages per type, with at most one entry per message Mid. Their counts drive the
    /// badges, and clicks consume them from the end.
    /// </summary>
    private List<KeyValuePair<Message, Notification>> _specialItemsList = new List<KeyValuePair<Message, Notification>>();
    private List<KeyValuePair<Message, Notification>> _levelUpList = new List<KeyValuePair<Message, Notification>>();
    /// <summary>
    /// Starts true, so no notification is dequeued until SetLoadingScreenOn(false) is called.
    /// </summary>
    private bool _loadingScreenOn = true;

    /// <summary>
    /// The container starts hidden. The scroll buttons and the glow label must exist at these paths
    /// under the HUD window; otherwise GetComponent is called on a null transform.
    /// </summary>
    void Start()
    {
        _eventPopupContainer = GetComponent<UIContainer>();
        _eventPopupContainer.SetDisplay(false);
        _scrollButtonUp = GameFlow.HUDWindow.transform.FindChild("19_EventPopupIcon/EventPopupScrollUp").GetComponent<UIButton>();
        _scrollButtonDown = GameFlow.HUDWindow.transform.FindChild("19_EventPopupIcon/EventPopupScrollDown").GetComponent<UIButton>();
        _newNotificationLabelGlow = GameFlow.HUDWindow.transform.FindChild("19_EventPopupIcon/NewNotifLabelGlow").GetComponent<UILabel>();
    }

    /// <summary>
    /// Order per frame: fade the scroll buttons, show or hide the column, request downloads for the
    /// window, dequeue at most one entry, then advance the pulse and the auto-scroll. Nothing runs
    /// before Start has found the container.
    /// </summary>
    void Update()
    {
        if (_eventPopupContainer != null)
        {
            HandleFade();
            WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName);
            // The column is hidden in minigames. Because DequeueNotification requires the
            // container to be displayed, queued entries wait there meanwhile.
            ShowEventPopups(levelInfo == null || !levelInfo.IsAMiniGame());
            CheckForDownloads();
            DequeueNotification();
            if (_playNewEventAnim)
            {
                PlayNewEventAnim();
            }
            CycleToNewEvent();
        }
    }

    /// <summary>
    /// Rebuilds _iconsToBeDisplayed after a sort, removal or visibility change. It also keeps the
    /// window on the icon that was at the top before, and turns _cyclingIndex from a list Index
    /// into a display position.
    /// </summary>
    private void UpdateIndex()
    {
        // Store shit
        int     newCyclingIndex     = -1;
        // The list index of the icon that was first in the window, read before the map is cleared.
        // This requires _eventIndex to be valid for the old map.
        int     displayedIndex      = 0;
        bool    recalculateEventIndex = false;
        if (_iconsToBeDisplayed.Count > 0)
        {
            displayedIndex = _iconsToBeDisplayed[_eventIndex];
        }
        _iconsToBeDisplayed.Clear();

        // Set index
        for (int i = 0; i < _notificationsIcons.Count; i++)
        {
            // These comparisons use each entry's previous Index, because SetIndex renumbers it
            // only after both checks.
            if (_notificationsIcons[i].Index == _cyclingIndex)
            {
                newCyclingIndex = _iconsToBeDisplayed.Count;
            }
            if (_notificationsIcons[i].Index == displayedIndex)
            {
                recalculateEventIndex = true;
            }
            _notificationsIcons[i].SetIndex(i);

            if (_notificationsIcons[i].DisplayIcon)
            {
                _iconsToBeDisplayed.Add(_notificationsIcons[i].Index);

                // If the old top icon is now hidden, the pending flag moves to the next displayed
                // icon, which becomes the new top.
                if (recalculateEventIndex)
                {
                    recalculateEventIndex = false;
                    _eventIndex = _iconsToBeDisplayed.Count - 1;
                }
            }
            else
            {
                // A hidden entry keeps its button object; only the button and any slot labels it
                // still holds are turned off.
                if (_notificationsIcons[i].EventButton != null)
                {
                    _notificationsIcons[i].EventButton.SetDisplay(false);
                    if (_notificationsIcons[i].EventCountLabel != null)
                    {
                        _notificationsIcons[i].EventCountLabel.SetDisplay(false);
                    }
                    if (_notificationsIcons[i].EventLabel != null)
                    {
                        _notificationsIcons[i].EventLabel.SetDisplay(false);
                    }
                }
            }
        }

        _cyclingIndex = newCyclingIndex;

        // Align eventIndex
        if (_iconsToBeDisplayed.Count < NUMBER_OF_DISPLAYED_ICONS + 1)
        {
            _eventIndex = 0;
        }
        else if (_eventIndex > _iconsToBeDisplayed.Count - NUMBER_OF_DISPLAYED_ICONS)
        {
            _eventIndex = _iconsToBeDisplayed.Count - NUMBER_OF_DISPLAYED_ICONS;
        }
    }

    /// <summary>
    /// Keeps the scroll buttons fully opaque while the pointer is over the column, and dims them to
    /// 0.3 alpha once 5 s pass without a hover.
    /// </summary>
    public void HandleFade()
    {
        if (_eventPopupContainer.MouseInsideUI)
        {
            _lastMouseOverTime = Time.time;
            _scrollButtonDown.SetAlpha(1f);
            _scrollButtonUp.SetAlpha(1f);
        }
        if (Time.time - _lastMouseOverTime > 5f)
        {
            _scrollButtonDown.SetAlpha(0.3f);
            _scrollButtonUp.SetAlpha(0.3f);
        }
    }

    /// <summary>
    /// The main event is queued only if no live or queued entry has its id; if a live one exists,
    /// only its visibility changes. Secondary events change the visibility of live entries and are
    /// never queued here.
    /// </summary>
    public void SetEvents(int mainEventID, bool showMainEventIcon, List<DescriptionHandler.SecondaryEventInfo> secEvents)
    {
        if (!IsEventInList(mainEventID))
        {
            if (Debug.isDebugBuild)
                Debug.Log("----------> mainEventID : " + mainEventID);
            QueueEvent(mainEventID, showMainEventIcon, NotificationType.EventPopup, null);
        }
        else
        {
			int iconIndex = _notificationsIcons.FindIndex(delegate(NotificationIconInfo icon)
                                                    { return icon.EventID == mainEventID; });
            // FindIndex returns -1 when the match is only in the queue, and this check skips that
            // case.
            if (iconIndex >= 0 && iconIndex < _notificationsIcons.Count)
            {
                _notificationsIcons[iconIndex].DisplayIcon = showMainEventIcon;
            }
        }


        for (int i = 0; i < secEvents.Count; ++i)
        {
			if (Debug.isDebugBuild)
				Debug.Log("secEvents[i].EventId : " + secEvents[i].EventId + " secEvents[i].DisplayIcon : " + secEvents[i].DisplayIcon);
            if (IsEventInList(secEvents[i].EventId)) { // event is in notification list, display or hide icon based on secondaryEvents tags

                int iconIndex = _notificationsIcons.FindIndex(delegate(NotificationIconInfo icon)
                    { return icon.EventID == secEvents[i].EventId; });
                if (iconIndex >= 0 && iconIndex < _notificationsIcons.Count)
                {
                    _notificationsIcons[iconIndex].DisplayIcon = secEvents[i].DisplayIcon;
                }

            }
        }

        // remove events that are not mainEvent or SecondaryEvent from list.
        for (int i = _notificationsIcons.Count - 1; i >= 0; i--)
        {
            DescriptionHandler.SecondaryEventInfo info = secEvents.Find(delegate(DescriptionHandler.SecondaryEventInfo tempInfo) { return tempInfo.EventId == _notificationsIcons[i].EventID; });
            if (_notificationsIcons[i].NotificationType == NotificationType.EventPopup && _notificationsIcons[i].EventID != mainEventID && info == null)
            {
                Remove(i);
            }
        }

        // Requests downloads and rebuilds the map, but does not lay out. The layout follows when a
        // download finishes or a later call runs.
        CheckForDownloads();
        UpdateIndex();
    }

    public void AddEvent(int eventID, bool showIcon, NotificationType notificationType)
    {
        AddEvent(eventID, showIcon, notificationType, null);
    }

    /// <summary>
    /// Builds a fresh entry and stamps it with the current time. It is appended with Index equal to
    /// the old count, so it can still be found after sorting.
    /// </summary>
    public void AddEvent(int eventID, bool showIcon, NotificationType notificationType, object data)
    {
        NotificationIconInfo	iconInfo =	new NotificationIconInfo();
        iconInfo.SetEventID(eventID, showIcon);
        iconInfo.SetNotificationType(notificationType);
        iconInfo.SetIndex(_notificationsIcons.Count);
        iconInfo.SetData(data);
        iconInfo.NotificationReceivedTime =  Time.time;

        _notificationsIcons.Add(iconInfo);
        // UpdateIndex turns this list Index into the new icon's display position, which
        // CycleToNewEvent then scrolls to.
        _cyclingIndex = iconInfo.Index;
        _notificationsIcons.Sort(CompareNotificationIconInfo);
        UpdateIndex();
        SetDisplayAndPositions();

        // A hidden icon does not trigger scrolling or the pulse.
        _mustCycleToNewEvent = showIcon;

        // Log ATrack msg
        iconInfo.UniqueID = iconInfo.EventID;
        try
        {
            // try / catch since in this func not necessarily called from within message event 
            KeyValuePair<Message, Notification> kvp = (KeyValuePair<Message, Notification>)data;
            iconInfo.UniqueID = kvp.Key.Mid;
            iconInfo.Expiry = kvp.Key.Expiry;
        }
        catch (Exception){}
        Omniture.LogOmniture("MQStats.trackHudNotificationSent", iconInfo.UniqueID, iconInfo.NotificationType.ToString(), string.Empty, iconInfo.Priority, iconInfo.Expiry.ToString());        
    }

    /// <summary>
    /// Returns false for the gated types. DequeueNotification moves those only when their EventID
    /// is in the newbie-allowed list, whatever the zone; the other types also move when the player
    /// is outside the newbie zone.
    /// </summary>
    bool canEnqueueNotification(NotificationType notificationType)
    {
        switch (notificationType)
        {
            case NotificationType.EventPopup:
            case NotificationType.BattleBox:
            case NotificationType.SpecialItem:
            case NotificationType.ForestGuardianEvent:
            case NotificationType.TMNTEvent:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Does no duplicate check; callers use IsEventInList, IsNotificationTypeInList or their own
    /// flags.
    /// </summary>
    public void QueueEvent(int eventID, bool showIcon, NotificationType notificationType, object data)
    {
        NotificationIconInfo    iconInfo =  new NotificationIconInfo();
        iconInfo.SetEventID(eventID, showIcon);
        iconInfo.SetNotificationType(notificationType);
        iconInfo.SetIndex(_notificationsIcons.Count - 1);
        iconInfo.SetData(data);

        if (Debug.isDebugBuild)
            Debug.Log("Event Id : " + eventID + " showIcon : " + showIcon + " notificationType : " + notificationType); 
        _queuedNotifications.Add(iconInfo);
    }

    /// <summary>
    /// Same as QueueEvent, but it also clears any pending scroll to a new icon, so
    /// DequeueNotification is free to run on the next frame.
    /// </summary>
    public void QueueCustomForestGuardianEvent(int eventID, bool showIcon, NotificationType notificationType, object data)
    {
        NotificationIconInfo iconInfo = new NotificationIconInfo();
        iconInfo.SetEventID(eventID, showIcon);
        iconInfo.SetNotificationType(notificationType);
        iconInfo.SetIndex(_notificationsIcons.Count - 1);
        iconInfo.SetData(data);
        _mustCycleToNewEvent = false;
        _queuedNotifications.Add(iconInfo);

    }
    /// <summary>
    /// TMNT twin of the Forest Guardian variant: the same fields are queued and a pending scroll is
    /// cleared.
    /// </summary>
    public void QueueCustomTMNTEvent(int eventID, bool showIcon, NotificationType notificationType, object data)
    {
        NotificationIconInfo iconInfo = new NotificationIconInfo();
        iconInfo.SetEventID(eventID, showIcon);
        iconInfo.SetNotificationType(notificationType);
        iconInfo.SetIndex(_notificationsIcons.Count - 1);
        iconInfo.SetData(data);
        _mustCycleToNewEvent = false;
        _queuedNotifications.Add(iconInfo);
    }

    /// <summary>
    /// Parses a JSON object whose "type" string must match a ModerationFilter name exactly, since
    /// Enum.IsDefined is case-sensitive. Unknown names are logged and ignored, and UNSILENCE parses
    /// but has no action here.
    /// </summary>
    public void OnModerationMessage(string moderationJsonMessage)
    {
        JsonData jsonMessage = JsonMapper.ToObject(moderationJsonMessage);
        string moderationTypeStr = (string)jsonMessage["type"];
        ModerationFilter moderationType;

        if (Enum.IsDefined(typeof(ModerationFilter), moderationTypeStr))
        {
            moderationType = (ModerationFilter)Enum.Parse(typeof(ModerationFilter), moderationTypeStr);
        }
        else
        {
            Debug.Log("Unknown moderation type");
            return;
        }

        switch(moderationType)
        {
            case ModerationFilter.KICK:
                GameGlobals.Notifier.Notify(GameError.Code.ADMIN_PLAYER_KICKED);
                break;
            case ModerationFilter.BAN:
                GameGlobals.Notifier.Notify(GameError.Code.ADMIN_PLAYER_SUSPENDED);
                break;
            case ModerationFilter.SILENCE:
                // Force post chat silence
                GameGlobals.Notifier.Notify(GameError.Code.ADMIN_PLAYER_SILENCED);
                // The JSON duration is read as an integer and handed to the chat manager as a
                // float.
                float duration = (long)jsonMessage["duration"];
                GameFlow.ChatManager.LockChatIconForDuration(duration);
                break;
            case ModerationFilter.SUSPEND:
                GameGlobals.Notifier.Notify(GameError.Code.ADMIN_PLAYER_SUSPENDED);
                break;
            case ModerationFilter.WARN:
                GameGlobals.Notifier.Notify(GameError.Code.ADMIN_PLAYER_BHVRWARN);
                break;
        }
    }

    /// <summary>
    /// The names are the accepted values of the JSON "type" field, so renaming a member changes
    /// which messages are recognised.
    /// </summary>
    private enum ModerationFilter
    {
        WARN,
        UNSILENCE,
        SILENCE,
        KICK,
        SUSPEND,
        BAN
    }

    /// <summary>
    /// Handles only level-up and special-item notifications; everything else returns at once. Each
    /// message is recorded once per Mid in its type's list. If an icon of that type is already live
    /// or queued, only the layout is refreshed so that the badge count grows; otherwise one icon is
    /// queued with EventID 0.
    /// </summary>
    public void OnNotification(Message message, Notification notif)
    {
        NotificationType          notificationType = NotificationType.EventPopup;
        object                    notificationData = null;
        if (notif is LevelUpNotification)
        {
            notificationType = NotificationType.LevelUp;
            // Find returns the default pair when no Mid matches, so equality with the default pair
            // means the message is new.
            KeyValuePair<Message, Notification>      default_pair = default(KeyValuePair<Message, Notification>);
            KeyValuePair<Message, Notification>      result_pair = _levelUpList.Find(delegate(KeyValuePair<Message, Notification> pair)
                                                                                     {
                                                                                         return pair.Key.Mid == message.Mid;
                                                                                     });
            notificationData = new KeyValuePair<Message, Notification>(message, notif);
            // A level-up with no rewards is dropped before it is recorded, so it neither counts
            // nor shows.
            if (!CheckIfLevelUpHasRewards(notificationType, notificationData))
            {
                return;
            }

            if (result_pair.Equals(default_pair))
            {
                _levelUpList.Add(new KeyValuePair<Message, Notification>(message, notif));
            }
        }
        else if (notif is SpecialItemNotification)
        {
            notificationType = NotificationType.SpecialItem;
            KeyValuePair<Message, Notification> defaultPair = default(KeyValuePair<Message, Notification>);
            KeyValuePair<Message, Notification> result_pair = _specialItemsList.Find(delegate(KeyValuePair<Message, Notification> pair)
            {
                return pair.Key.Mid == message.Mid;
            });
            if (result_pair.Equals(defaultPair))
            {
                _specialItemsList.Add(new KeyValuePair<Message, Notification>(message, notif));
            }
        }
        else
        {
            return;
        }

        // Level-ups already built the pair for the reward check; special items get theirs here.
        if (notificationData == null)
            notificationData = new KeyValuePair<Message, Notification>(message, notif);

        if (!IsNotificationTypeInList(notificationType))
        {
            QueueEvent(0, true, notificationType, notificationData);
        }
        else
        {
            SetDisplayAndPositions();
        }
    }

    /// <summary>
    /// Only level-ups are checked: one with ZenveLin 0 and ItemId 0 is invalid. Every other type
    /// passes.
    /// </summary>
    private bool CheckIfLevelUpHasRewards(NotificationType notificationType, object notificationData)
    {
        bool validNotification = true;
        if(notificationType.Equals(NotificationType.LevelUp))
        {
            KeyValuePair<Message, Notification> result_pair = (KeyValuePair<Message, Notification>)notificationData;
            A2m.Server.Messages.LevelUpNotification notif = result_pair.Value as LevelUpNotification;
            LevelUpData levelData = new LevelUpData(notif.lu);
            
            if(levelData.ZenveLin == 0 && levelData.ItemId == 0)
            {
                validNotification = false;
            }
        }
        return validNotification;
    }

    /// <summary>
    /// Removing the handler before adding it keeps exactly one subscription however often this is
    /// called. The queued icon itself has no duplicate check.
    /// </summary>
    public void AddTribeNotification()
    {
        GameGlobals.CharacterHandler.OnChangeAllegiance -= OnChangeAllegiance;
        GameGlobals.CharacterHandler.OnChangeAllegiance += OnChangeAllegiance;
        QueueEvent(0, true, NotificationType.TribeUpsell, null);
    }

    public void AddBattleBoxNotification()
    {
        if (!_battleboxNotificationAlreadyInList)
        {
            // The icon is queued hidden while the player is in a trail.
            QueueEvent(0, !PlayerStatus.IsInATrail(), NotificationType.BattleBox, null);
            _battleboxNotificationAlreadyInList = true;
        }
    }

    public void AddNewNCMallItemsNotification(long newestReleaseDate)
    {
        if (!_newNCMallItemAlreadyInList)
        {
            // The release date travels as the icon's data, and the click handler unboxes it as a
            // long for the cash shop menu.
            QueueEvent(0,true, NotificationType.NewNCMallItems, newestReleaseDate);
            _newNCMallItemAlreadyInList = true;
        }
    }

    public void AddForestGuardianEventsNotification()
    {
        if (!_newForestGuardianEventAlreadyInList)
        {
            // Uses the timed id as EventID, which OnEventPopupMenuLoaded later maps to the popup's
            // event id.
            QueueCustomForestGuardianEvent(int.Parse(NotificationIconInfo.FOREST_GUARDIAN_TIMED_EVENT_ID), true, NotificationType.ForestGuardianEvent, null);
            _newForestGuardianEventAlreadyInList = true;
        }
    }

    public void AddTMNTEventsNotification()
    {
        if (!_newTMNTEventAlreadyInList)
        {
            // Same pattern with the TMNT timed id.
            QueueCustomTMNTEvent(int.Parse(NotificationIconInfo.TMNT_TIMED_EVENT_ID), true, NotificationType.TMNTEvent, null);
            _newTMNTEventAlreadyInList = true;
        }
    }

    /// <summary>
    /// Only the icons inside the current 4-slot window are fetched. The icon itself is passed as
    /// callback data so that OnEventPopupIcon can find it again.
    /// </summary>
    private void CheckForDownloads()
    {
        // Covers at most four positions starting at _eventIndex. With _eventIndex 2 and 5
        // displayable icons, positions 2, 3 and 4 are checked.
        for (int i = _eventIndex; i < _eventIndex + NUMBER_OF_DISPLAYED_ICONS && i < _iconsToBeDisplayed.Count; i++)
        {
            if (_notificationsIcons[_iconsToBeDisplayed[i]].DownloadIsNeeded())
            {
                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnEventPopupIcon, _notificationsIcons[_iconsToBeDisplayed[i]], _notificationsIcons[_iconsToBeDisplayed[i]].PrefabName, true);
            }
        }
    }

    private bool AllIconsAreDownloaded()
    {
        // An empty map counts as not downloaded, so layout is skipped. Otherwise any icon in the
        // window without a button makes the result false.
        bool result = _iconsToBeDisplayed.Count > 0;
        for (int i = _eventIndex; i < _eventIndex + NUMBER_OF_DISPLAYED_ICONS && i < _iconsToBeDisplayed.Count; i++)
        {
            if (!_notificationsIcons[_iconsToBeDisplayed[i]].IsDownloaded())
            {
                result = _notificationsIcons[_iconsToBeDisplayed[i]].IsDownloaded();
            }
        }
        return result;
    }

    public void OnEventPopupIcon(string assetName, object data)
    {
        // data is the icon captured when the download started. An icon removed since then is
        // skipped.
        NotificationIconInfo iconInfo = (NotificationIconInfo)data;
        if (!_notificationsIcons.Contains(iconInfo))
            return;
        // Relayout runs here, but SetDisplayAndPositions acts only once the whole window has
        // buttons.
        iconInfo.OnDownload(assetName, this.gameObject, _eventPopupContainer);
        SetDisplayAndPositions();
    }

    /// <summary>
    /// Goes backwards because each Remove shifts the later entries.
    /// </summary>
    public void RemoveType(NotificationType notificationType)
    {
        for (int i = _notificationsIcons.Count - 1 ; i >=0 ; i--)
        {
            if (_notificationsIcons[i].NotificationType == notificationType)
            {
                Remove(i);
            }
        }
    }

    /// <summary>
    /// Hides the button and the borrowed label, destroys the button object, removes the entry and
    /// renumbers. It does not lay out; callers call SetDisplayAndPositions afterwards.
    /// </summary>
    public void Remove(int index)
    {
        if (_notificationsIcons[index].EventButton != null)
        {
            _notificationsIcons[index].EventButton.SetDisplay(false);
        }
        if (_notificationsIcons[index].EventLabel != null)
        {
            _notificationsIcons[index].EventLabel.SetDisplay(false);
        }
        if (_notificationsIcons[index].EventButton != null)
        {
            DestroyImmediate(_notificationsIcons[index].EventButton.transform.gameObject);
        }
        _notificationsIcons.RemoveAt(index);
        UpdateIndex();
    }

    /// <summary>
    /// The argument is the Index string from the button, used directly as the position in
    /// _notificationsIcons. This is why UpdateIndex must run after any change to the list.
    /// </summary>
    public void PopupIconClick(string notificationIndex)
    {
        int     index = BundledXML.ParseInt(notificationIndex);
        NotificationType    notificationType = _notificationsIcons[index].NotificationType;

        Omniture.LogOmniture("MQStats.trackHudNotificationClicked",
                             _notificationsIcons[index].UniqueID,
                             _notificationsIcons[index].NotificationType.ToString(),
                             string.Empty,
                             _notificationsIcons[index].Priority,
                             _notificationsIcons[index].Expiry.ToString());
        switch(notificationType)
        {
            // Event popups open their menu and stay in the column.
            case NotificationType.EventPopup:
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.EventPopupMenu, _notificationsIcons[index].EventID);
                Omniture.LogOmniture("MQStats.adContentClick", new object[]{_notificationsIcons[index].EventID});
                break;
            // The tribe upsell is a one-click icon: it opens the reminder, drops the allegiance
            // handler and removes itself.
            case NotificationType.TribeUpsell:
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.TribeSelectionReminder);
                GameGlobals.CharacterHandler.OnChangeAllegiance -= OnChangeAllegiance;
                Remove(index);
                break;
            // Opens one gift. If the mail count is still above 1, the icon stays and relayout
            // refreshes its badge; otherwise the icon is removed and the flag is cleared, so a
            // later battlebox can be queued.
            case NotificationType.BattleBox:
                GameFlow.HUDWindow.GiftZone.OpenGift();
                if (GameFlow.HUDWindow.GiftZone.GetEmailCount() > 1)
                {
                    SetDisplayAndPositions();
                }
                else
                {
                    _notificationsIcons[index].EventButton.SetDisplay(false);
                    _notificationsIcons[index].EventLabel.SetDisplay(false);
                    DestroyImmediate(_notificationsIcons[index].EventButton.transform.gameObject);
                    _notificationsIcons.RemoveAt(index);
                    UpdateIndex();
                    _battleboxNotificationAlreadyInList = false;
                }
                break;
            // Opens the menu with the newest pending level-up, which
            // HandleNotificationSpecialDisplay stored as the icon's data, then drops that entry.
            // With 3 pending, the third opens and the badge falls to 2; the icon goes away when
            // none are left.
            case NotificationType.LevelUp:
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.LevelUpMenu, _notificationsIcons[index].NotificationData);
                _levelUpList.RemoveAt(_levelUpList.Count - 1);
                if (_levelUpList.Count == 0)
                {
                    Remove(index);
                }
                break;
			// Shows the newest pending special item; its server message is deleted in the display
			// callback. The icon goes away when the pending list is empty.
			case NotificationType.SpecialItem:
                KeyValuePair<Message, Notification> kvp = (KeyValuePair<Message, Notification>)_notificationsIcons[index].NotificationData;
                A2m.Server.MessageCenter.Proto.Message msg = kvp.Key;
                A2m.Server.Messages.SpecialItem si = ((SpecialItemNotification) kvp.Value).si;
                GameFlow.HUDWindow.DisplaySpecialItem(si.ItemId, si.SpecialItemPrefab, delegate
                {
                    GameGlobals.MessageCenterHandler.DeleteMessage(msg.Mid);
                });
                _specialItemsList.RemoveAt(_specialItemsList.Count - 1);
                if (_specialItemsList.Count == 0)
                {
                    Remove(index);
                }
                break;
            // The icon is removed after one click. Its already-in-list flag stays set, so no
            // further NCMall icon is queued.
            case NotificationType.NewNCMallItems:
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.NewCashShopItemMenu, (long)_notificationsIcons[index].NotificationData);
                DestroyImmediate(_notificationsIcons[index].EventButton.transform.gameObject);
                _notificationsIcons.RemoveAt(index);
                UpdateIndex();
                break;
            // Toggles a shared social-event menu. The menu name is set before opening, and a
            // single MenuInstantiateDone subscription sets the real event id once the menu has
            // loaded.
            case NotificationType.ForestGuardianEvent:
            case NotificationType.TMNTEvent:
                GameFlow.HUDWindow.MenuInstantiateDone -= OnEventPopupMenuLoaded;
                GameFlow.HUDWindow.MenuInstantiateDone += OnEventPopupMenuLoaded;
                if (notificationType == NotificationType.TMNTEvent)
                {
                    GameFlow.HUDWindow.SocialEventsNotificationMenu.MenuName = "EventPopupMenu_TMNT02_Party";
                }
                else
                {
                    GameFlow.HUDWindow.SocialEventsNotificationMenu.MenuName = "EventPopupMenu_ForestGuardian";
                }

                if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.SocialEventsNotificationMenu))
                    GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.SocialEventsNotificationMenu);
                else
                {
                    GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SocialEventsNotificationMenu, _notificationsIcons[index].EventID);
                }
                UpdateIndex();
                break;
            default:
                break;
        }
        // Every click ends with a relayout so that badges, labels and scroll buttons match the
        // changed list.
        SetDisplayAndPositions();
    }

    /// <summary>
    /// Unsubscribes at once, so it acts on only one menu load. The loaded popup's EventId is picked
    /// by matching the string form of the data against the timed ids, 3 or 4.
    /// </summary>
    private void OnEventPopupMenuLoaded(string menuName, object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= OnEventPopupMenuLoaded;
        if (menuName == GameFlow.HUDWindow.SocialEventsNotificationMenu.MenuName)
        {
            UIEventPopup popup = GameFlow.HUDWindow.SocialEventsNotificationMenu.Menu.GetComponent<UIEventPopup>();

            if (data.ToString() == NotificationIconInfo.FOREST_GUARDIAN_TIMED_EVENT_ID)
            {
                popup.EventId = int.Parse(NotificationIconInfo.FOREST_GUARDIAN_EVENT_ID);
            }
            else if (data.ToString() == NotificationIconInfo.TMNT_TIMED_EVENT_ID)
            {
                popup.EventId = int.Parse(NotificationIconInfo.TMNT_EVENT_ID);
            }
        }
    }
    
    /// <summary>
    /// Hides the top icon and drops its slot labels before moving the window down by one, so the
    /// slots can be reassigned in the new order. The down button is hidden in
    /// SetDisplayAndPositions once the window reaches the end.
    /// </summary>
    public void EventPopupScrollDown()
    {
        _notificationsIcons[_iconsToBeDisplayed[_eventIndex]].EventButton.SetDisplay(false);
        _notificationsIcons[_iconsToBeDisplayed[_eventIndex]].EventCountLabel = null;
        _notificationsIcons[_iconsToBeDisplayed[_eventIndex]].EventLabel = null;
        _eventIndex++;
        CheckForDownloads();
        SetDisplayAndPositions();
        _eventPopupContainer.UpdateChilds();
    }

    /// <summary>
    /// Hides the bottom icon of the window, at _eventIndex + 3, which needs a full window, and then
    /// moves the window up by one.
    /// </summary>
    public void EventPopupScrollUp()
    {
        _notificationsIcons[_iconsToBeDisplayed[_eventIndex + NUMBER_OF_DISPLAYED_ICONS - 1]].EventButton.SetDisplay(false);
        _notificationsIcons[_iconsToBeDisplayed[_eventIndex + NUMBER_OF_DISPLAYED_ICONS - 1]].EventCountLabel = null;
        _notificationsIcons[_iconsToBeDisplayed[_eventIndex + NUMBER_OF_DISPLAYED_ICONS - 1]].EventLabel = null;
        _eventIndex--;
        CheckForDownloads();
        SetDisplayAndPositions();
    }

    /// <summary>
    /// While a new icon is pending, the pulse starts once the target is in view and has its button.
    /// The target is in view when the window starts at it, or when the window is on its last full
    /// page and the target is at or after its start. Otherwise the window moves one step toward the
    /// target every 0.25 s. With 8 displayable icons, the window at 0 and the target at 6, it takes
    /// four steps to reach 4, and then the condition holds.
    /// </summary>
    public void CycleToNewEvent()
    {
        if (_mustCycleToNewEvent)
        {
            if (_eventIndex == _cyclingIndex || (_eventIndex >= _iconsToBeDisplayed.Count - NUMBER_OF_DISPLAYED_ICONS && _cyclingIndex >=_eventIndex))
            {
                // Until the button is downloaded the request stays pending, which also keeps
                // DequeueNotification waiting.
                if (_notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventButton != null)
                {
                    _mustCycleToNewEvent = false;
                    _playNewEventAnim = true;
                    _originalButtonScale = _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventButton.GetScale();
                    _animScale = 0.75f;
                    _lastAnimScale = _animScale;
                    GameFlow.HUDWindow.PlayUISound("OnNewNotification");
                    if (_notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventLabel != null)
                    {
                        _originalLabelScale = _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventLabel.GetScale();
                    }
                    if (_notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventCountLabel != null)
                    {
                        _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventCountLabel.SetDisplay(false);
                    }
                    _newNotificationLabelGlow.SetDisplay(true);
                    // Centres the glow on the button, using the captured button size: a 60-wide
                    // glow around a 40-wide button at x 100 lands at x 90.
                    _newNotificationLabelGlow.RenderWindow.WindowParams.x = _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventButton.RenderWindow.WindowParams.x - (_newNotificationLabelGlow.RenderWindow.WindowParams.width - _originalButtonScale.x) / 2f;
                    _newNotificationLabelGlow.RenderWindow.WindowParams.y = _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventButton.RenderWindow.WindowParams.y - (_newNotificationLabelGlow.RenderWindow.WindowParams.height - _originalButtonScale.y) / 2f;
                    SetDisplayAndPositions();
                }
            }
            else
            {
                if (Time.time - _lastScrollingTime > 0.25f)
                {
                    if (_eventIndex < _cyclingIndex)
                    {
                        EventPopupScrollDown();
                        _lastScrollingTime = Time.time;
                    }
                    else
                    {
                        EventPopupScrollUp();
                        _lastScrollingTime = Time.time;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs once per frame while the pulse is active. It spins the glow about its centre and scales
    /// the button, and the label if present, by _animScale. The scale grows by 0.05 per frame from
    /// 0.75 until it passes 1.25, then shrinks until it falls below 1, when the original sizes are
    /// restored. The length of the pulse therefore depends on frame rate.
    /// </summary>
    public void PlayNewEventAnim()
    {
        Vector2 pivot = new Vector2(_newNotificationLabelGlow.RenderWindow.WindowParams.x + _newNotificationLabelGlow.RenderWindow.WindowParams.width / 2f, _newNotificationLabelGlow.RenderWindow.WindowParams.y + _newNotificationLabelGlow.RenderWindow.WindowParams.height / 2f);
        _currentRotationAngle = _currentRotationAngle + ROTATION_ANGLE_PER_SECOND * Time.deltaTime;
        _newNotificationLabelGlow.RotateAroundPivot(pivot, _currentRotationAngle);
        _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventButton.SetScale(_animScale * _originalButtonScale);

        if (_notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventLabel != null)
        {
            _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventLabel.SetScale(_animScale * _originalLabelScale);
        }

        if (_lastAnimScale <= _animScale && _animScale <= 1.25f)
        {
            _lastAnimScale = _animScale;
            _animScale += 0.05f;
        }
        else if (_animScale >= 1f)
        {
            _lastAnimScale = _animScale;
            _animScale -= 0.05f;
        }
        else
        {
            // The pulse ends here: the sizes are restored, the count badge comes back if the count
            // is above 1, the glow is hidden, and dequeuing can resume.
            _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventButton.SetScale(_originalButtonScale);
            if (_notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventLabel != null)
            {
                _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventLabel.SetScale(_originalLabelScale);
            }

            if (_notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventCountLabel != null)
            {
                _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].EventCountLabel.SetDisplay(_notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].NotificationCount > 1);
            }

            _newNotificationLabelGlow.SetDisplay(false);
            _playNewEventAnim = false;

            SetDisplayAndPositions();
        }
    }

    /// <summary>
    /// Affects only entries that already have a button; icons downloaded later start unblocked.
    /// </summary>
    public void SetInteractionBlocked(bool blocked)
    {
        foreach (NotificationIconInfo info in _notificationsIcons)
        {
            info.SetBlocked(blocked);
        }
    }

    /// <summary>
    /// Update calls this every frame with its minigame test, so a value set from elsewhere lasts at
    /// most until the next frame.
    /// </summary>
    public void ShowEventPopups(bool show)
    {
        // Shows or hides the container as requested.
        _eventPopupContainer.SetDisplay(show);
    }

    /// <summary>
    /// Does nothing until every icon in the window has its button. It takes the icon height from
    /// the bundle template of the top visible icon and uses that height for every slot.
    /// </summary>
    public void SetDisplayAndPositions()
    {
        if (AllIconsAreDownloaded())
        {
            float stdButtonHeight = _scrollButtonUp.RenderWindow.WindowParams.height;
            float containerHeight = 2f * _scrollButtonUp.RenderWindow.WindowParams.height;
            PrefabInfo info = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(_notificationsIcons[_iconsToBeDisplayed[_eventIndex]].PrefabName);
            AssetBundleDownload abd = GameFlow.SceneData.AssetBundleObjects[info.Name] as AssetBundleDownload;
            GameObject menuObject = abd.GetMainAsset() as GameObject;
            float iconHeight = menuObject.GetComponent<UIButton>().RenderWindow.WindowParams.height;
            // Icons are aligned to the bottom of the column: empty slots are added below the top
            // scroll button first. With a button height of 20, an icon height of 50 and 2 icons,
            // the icons sit at y 120 and 170.
            float currentY = stdButtonHeight + (NUMBER_OF_DISPLAYED_ICONS - Mathf.Min(NUMBER_OF_DISPLAYED_ICONS, _iconsToBeDisplayed.Count)) * iconHeight;
            // All four slot labels are hidden first; only the slots in use are shown again below.
            for (int i = 1; i <= NUMBER_OF_DISPLAYED_ICONS; i++)
            {
                GameFlow.HUDWindow.transform.FindChild("19_EventPopupIcon/EventQuantity_" + i).GetComponent<UILabel>().SetDisplay(false);
                GameFlow.HUDWindow.transform.FindChild("19_EventPopupIcon/EventIconLabel_" + i).GetComponent<UILabel>().SetDisplay(false);
            }
            for (int i = _eventIndex; i < _eventIndex + NUMBER_OF_DISPLAYED_ICONS && i < _iconsToBeDisplayed.Count; i++)
            {
                // Slot labels are numbered 1 to 4 by window position, so an icon gets the labels
                // of whatever slot it occupies after a scroll.
                _notificationsIcons[_iconsToBeDisplayed[i]].EventCountLabel = GameFlow.HUDWindow.transform.FindChild("19_EventPopupIcon/EventQuantity_" + (i - _eventIndex + 1)).GetComponent<UILabel>();
                // Can set a new scroll target when a counted type's count has grown.
                SetNotificationCount(_notificationsIcons[_iconsToBeDisplayed[i]]);
                _notificationsIcons[_iconsToBeDisplayed[i]].EventLabel = GameFlow.HUDWindow.transform.FindChild("19_EventPopupIcon/EventIconLabel_" + (i - _eventIndex + 1)).GetComponent<UILabel>();
                HandleNotificationSpecialDisplay(_notificationsIcons[_iconsToBeDisplayed[i]]);
                _notificationsIcons[_iconsToBeDisplayed[i]].EventButton.SetDisplay(true);
                _notificationsIcons[_iconsToBeDisplayed[i]].SetIconPosition(currentY);
                currentY += iconHeight;
            }
            _scrollButtonUp.SetDisplay(true);
            _scrollButtonDown.SetDisplay(true);
            // Both scroll buttons are hidden with four or fewer displayable icons; otherwise only
            // the one pointing past an end is hidden.
            if (_iconsToBeDisplayed.Count < NUMBER_OF_DISPLAYED_ICONS + 1)
            {
                _scrollButtonUp.SetDisplay(false);
                _scrollButtonDown.SetDisplay(false);
            }
            else if (_eventIndex == 0)
            {
                _scrollButtonUp.SetDisplay(false);
            }
            else if (_eventIndex >= _iconsToBeDisplayed.Count - NUMBER_OF_DISPLAYED_ICONS)
            {
                _scrollButtonDown.SetDisplay(false);
            }

            // The container always has room for a full window. With a button height of 20 and an
            // icon height of 50 it is 240 high, and the down button sits at y 220.
            containerHeight = 2f * _scrollButtonUp.RenderWindow.WindowParams.height + NUMBER_OF_DISPLAYED_ICONS * iconHeight;
            _eventPopupContainer.RenderWindow.WindowParams.height = containerHeight;
            _scrollButtonUp.RenderWindow.WindowParams.y = 0f;
            _scrollButtonDown.RenderWindow.WindowParams.y = _eventPopupContainer.RenderWindow.WindowParams.height - _scrollButtonDown.RenderWindow.WindowParams.height;
            _eventPopupContainer.UpdateChilds();
        }
    }
    /// <summary>
    /// For battleboxes, level-ups and special items, the count comes from its source. A count above
    /// the stored one makes the column scroll to and pulse the icon: with one level-up shown, a
    /// second one raises the count to 2 and triggers the cycle.
    /// </summary>
    public void SetNotificationCount(NotificationIconInfo iconInfo)
    {
        switch (iconInfo.NotificationType)
        {
            case NotificationType.BattleBox:
                int count = GameFlow.HUDWindow.GiftZone.GetEmailCount();
                if (count > iconInfo.NotificationCount)
                {
                    // IndexOf gives the display position, the form that _cyclingIndex has after
                    // UpdateIndex.
                    _cyclingIndex = _iconsToBeDisplayed.IndexOf(iconInfo.Index);
                    _mustCycleToNewEvent = true;
                }
                iconInfo.NotificationCount = count;
                break;
            case NotificationType.LevelUp:
                int count1 = _levelUpList.Count;
                if (count1 > iconInfo.NotificationCount)
                {
                    _cyclingIndex = _iconsToBeDisplayed.IndexOf(iconInfo.Index);
                    _mustCycleToNewEvent = true;
                }
                iconInfo.NotificationCount = count1;
                break;
		case NotificationType.SpecialItem:
                int count2 = _specialItemsList.Count;
                if (count2 > iconInfo.NotificationCount)
                {
                    _cyclingIndex = _iconsToBeDisplayed.IndexOf(iconInfo.Index);
                    _mustCycleToNewEvent = true;
                }
                iconInfo.NotificationCount = count2;
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// Must run after the slot's EventLabel has been assigned. Battleboxes and special items show
    /// an image in the label and their inspector; level-ups take the newest pending entry as their
    /// click data; every other type hides the label.
    /// </summary>
    private void HandleNotificationSpecialDisplay(NotificationIconInfo iconInfo)
    {
        switch (iconInfo.NotificationType)
        {
            case NotificationType.BattleBox:
                // The flag passed is false only while the pulse is running on a battlebox icon.
                iconInfo.EventLabel.ChangeNormalBackground(GameFlow.HUDWindow.GiftZone.GetGiftIcon(!(_playNewEventAnim && _notificationsIcons[_iconsToBeDisplayed[_cyclingIndex]].NotificationType == NotificationType.BattleBox)));
                iconInfo.EventLabel.SetDisplay(true);
                UIInspector battleBoxInspector = iconInfo.EventButton.transform.GetComponent<UIInspector>();
                battleBoxInspector.InspectIcon = iconInfo.EventLabel.GetNormalBackground();
                break;
            case NotificationType.SpecialItem:
                // The newest pending special item becomes both the label image and the payload the
                // click handler will show.
                iconInfo.NotificationData = _specialItemsList[_specialItemsList.Count - 1];
                KeyValuePair<Message, Notification> kvp = (KeyValuePair<Message, Notification>)iconInfo.NotificationData;
                ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(((SpecialItemNotification) kvp.Value).si.ItemId);
                iconInfo.EventLabel.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(item.PrefabName));
                iconInfo.EventLabel.SetDisplay(true);
                UIInspector inspector = iconInfo.EventButton.transform.GetComponent<UIInspector>();
                inspector.InspectIcon = GameFlow.IconBankManager.GetItemIcon(item.PrefabName);
                break;
            case NotificationType.LevelUp:
                iconInfo.NotificationData = _levelUpList[_levelUpList.Count - 1];
                iconInfo.EventLabel.SetDisplay(false);
                break;
            default:
                iconInfo.EventLabel.SetDisplay(false);
                break;
        }
    }

    /// <summary>
    /// Lower Priority sorts first. At equal priority the later arrival sorts first, so an entry
    /// added at 12.5 s precedes one added at 10.0 s. At the same time, as with two additions in one
    /// frame, the lower Index sorts first.
    /// </summary>
    public int CompareNotificationIconInfo(NotificationIconInfo firstNotification, NotificationIconInfo secondNotification)
    {
        if (firstNotification.Priority == secondNotification.Priority)
        {
            if (firstNotification.NotificationReceivedTime == secondNotification.NotificationReceivedTime)
            {
                if (firstNotification.Index < secondNotification.Index)
                {
                    return -1;
                }
                return 1;
            }

            if (firstNotification.NotificationReceivedTime > secondNotification.NotificationReceivedTime)
            {
                return -1;
            }
            return 1;
        }

        if (firstNotification.Priority < secondNotification.Priority)
        {
            return -1;
        }
        return 1;
    }

    /// <summary>
    /// Checks both the live list and the queue, so OnNotification does not queue a second icon
    /// while one is still waiting.
    /// </summary>
    private bool IsNotificationTypeInList(NotificationType type)
    {
        NotificationIconInfo iconInfo = _notificationsIcons.Find(delegate(NotificationIconInfo icon) 
        {
            return icon.NotificationType == type;
        });
        
        NotificationIconInfo queuedNotifi = _queuedNotifications.Find(delegate(NotificationIconInfo icon)
        {
            return icon.NotificationType == type;
        });

        return iconInfo != null || queuedNotifi != null;
    }

    /// <summary>
    /// Matches by EventID in both the live list and the queue. Icons added through OnNotification
    /// and the Add*Notification methods use 0 or the timed ids as their EventID.
    /// </summary>
    private bool IsEventInList(int eventId)
    {
        NotificationIconInfo iconInfo = _notificationsIcons.Find(delegate(NotificationIconInfo icon)
        {
            return icon.EventID == eventId;
        });
        NotificationIconInfo queuedNotifi = _queuedNotifications.Find(delegate(NotificationIconInfo icon)
        {
            return icon.EventID == eventId;
        });

        return iconInfo != null || queuedNotifi != null;
    }

    /// <summary>
    /// Runs only while the column is shown, no loading screen is up, no scroll or pulse is pending,
    /// and input exists and is not blocked. It scans the queue in order and moves the first
    /// eligible entry; ineligible entries keep their place.
    /// </summary>
    private void DequeueNotification()
    {
        if (_eventPopupContainer.GetDisplay() && !_loadingScreenOn && _queuedNotifications.Count != 0 && !_mustCycleToNewEvent && !_playNewEventAnim && GameFlow.InputController != null && !GameFlow.InputController.IsInputBlocked())
        {
            bool isStillNotEnqueued = true;
            for (int i = 0; i < _queuedNotifications.Count && isStillNotEnqueued; i++)
            {
                bool allowed = GameGlobals.NewbieAllowedEventPopups.Contains(_queuedNotifications[i].EventID);
                bool checkInnbZone = !GameFlow.HUDWindow.PlayerInNewbZone;
                // Gated types can only pass through the allowed-list check. The other listed types
                // also pass whenever the player is outside the newbie zone.
                bool canEnqueue = checkInnbZone && canEnqueueNotification(_queuedNotifications[i].NotificationType) || allowed;
                switch (_queuedNotifications[i].NotificationType)
                {
                    case NotificationType.EventPopup:
                    case NotificationType.BattleBox:
                    case NotificationType.LevelUp:
                    case NotificationType.NewNCMallItems:
                    case NotificationType.TribeUpsell:
                        if (canEnqueue)
                        {
                            AddEvent(_queuedNotifications[i].EventID, _queuedNotifications[i].DisplayIcon, _queuedNotifications[i].NotificationType, _queuedNotifications[i].NotificationData);
                            isStillNotEnqueued = false;
                        }
                        break;
                    case NotificationType.ForestGuardianEvent:
                    case NotificationType.TMNTEvent:
                        if (canEnqueue)
                        {
                            AddEvent(_queuedNotifications[i].EventID, _queuedNotifications[i].DisplayIcon, _queuedNotifications[i].NotificationType, _queuedNotifications[i].NotificationData);
                            isStillNotEnqueued = false;
                        }
                        break;
                    // Types not listed, such as SpecialItem and Gift, are added without any check.
                    default:
                        AddEvent(_queuedNotifications[i].EventID, _queuedNotifications[i].DisplayIcon, _queuedNotifications[i].NotificationType, _queuedNotifications[i].NotificationData);
                        isStillNotEnqueued = false;
                        break;
                }
                // Clearing the flag ends the loop, so at most one entry leaves the queue per call.
                if (!isStillNotEnqueued)
                {
                    _queuedNotifications.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Reacts only when the local player joins a real tribe. It then drops the handler and the
    /// upsell icons.
    /// </summary>
    private void OnChangeAllegiance(TribeType newAllegiance, int userID)
    {
        if (userID == GameFlow.RoomManager.GetUserIDFromGameObject(GameFlow.Slave) && newAllegiance != TribeType.NONE)
        {
            GameGlobals.CharacterHandler.OnChangeAllegiance -= OnChangeAllegiance;
            RemoveType(NotificationType.TribeUpsell);
            SetDisplayAndPositions();
        }
    }

    public void SetLoadingScreenOn(bool isOn)
    {
        _loadingScreenOn = isOn;
    }

    /// <summary>
    /// Hides Gift and BattleBox entries, both live and queued, while the player is in a trail and
    /// shows them otherwise. It then rebuilds the map and the layout.
    /// </summary>
    private void OnChangeLevel()
    {
        foreach (NotificationIconInfo iconInfo in _notificationsIcons)
        {
            if (iconInfo != null)
            {
                if (iconInfo.NotificationType == NotificationType.Gift ||iconInfo.NotificationType == NotificationType.BattleBox)
                {
                    iconInfo.DisplayIcon = !PlayerStatus.IsInATrail();
                }
            }
        }
        foreach (NotificationIconInfo iconInfo in _queuedNotifications)
        {
            if (iconInfo != null)
            {
                if (iconInfo.NotificationType == NotificationType.Gift || iconInfo.NotificationType == NotificationType.BattleBox)
                {
                    iconInfo.DisplayIcon = !PlayerStatus.IsInATrail();
                }
            }
        }
        UpdateIndex();
        SetDisplayAndPositions();
    }
}
