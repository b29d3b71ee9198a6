using A2m.Server;
using A2m.Server.Messages;
using A2m.Server.MessageCenter.Proto;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects notifications coming from the message center and other game systems and shows them when the user clicks on the Notifications Button.
/// </summary>
public class NotificationProxy : MonoBehaviour
{
	#region Constants
	/// <summary>
	/// The button keeps animating for this many seconds after the count changes. After that
	/// DisableNotificationAnimation stops it.
	/// </summary>
	const float DISABLE_NEW_NOTIFICATION_ANIMATION_AFTER_SECONDS = 15f;
	/// <summary>
	/// Level-up notifications are only kept for levels that are a multiple of this value. With 10,
	/// levels 10, 20 and 30 qualify and level 15 does not.
	/// </summary>
	const int TOTAL_LEVEL_REWARDS = 10;
	/// <summary>
	/// This prefab is shown when the user opens the container and no real notifications exist, so
	/// every click still displays something.
	/// </summary>
	const string NO_NEW_MAIL_POPUP_ASSET_NAME = "NotificationNoMailPopup";
	#endregion
	
	#region Class Variables
	//Object References
	private UILabel _newNotificationLabel;
	private UIButton _notificationButton;
	/// <summary>
	/// Key = eventType, Value = Notification Assets Container
	/// </summary>
	private Dictionary<NotificationEventType, List<NotificationVO>> _notificationAssetsDictionary;
	#endregion
	
	#region MonoBehaviours
	void Start()
	{
		// These subscriptions are added once in Start. Nothing shown removes them, so this object
		// must live as long as the handlers do.
		GameGlobals.MessageCenterHandler.OnNotification += OnNewNotification;
		GameGlobals.MessageCenterHandler.OnModerationMessage += OnModerationMessage;
		GameGlobals.MigrationsHandler.OnMigrationNotificationUpdate += OnMigrationNotificationUpdate;
        // Removing the handler before adding it keeps one subscription even if Start runs again.
        // Otherwise OnLoadLevel would fire twice per level.
        GameFlow.OnLoadLevel -= OnLoadLevel;
		GameFlow.OnLoadLevel += OnLoadLevel;
		
		// Later calls index into _notificationAssetsDictionary, which is created here. Any
		// Accumulate or Remove call made before Start throws a NullReferenceException.
		InitAssets();
	}
	#endregion
	
	#region Public Methods
	
	/// <summary>
	/// Sets up the main and secondary event notifications from the received event ids.
	/// </summary>
	public void AccumulateEventNotifications(int mainEventId, List<DescriptionHandler.SecondaryEventInfo> secondaryEventsInfos, string timedEventIds)
	{
		// The main event list is replaced only when mainEventId is non-zero. The secondary list is
		// always replaced, so an empty or null input clears it.
		SetupMainEvent(mainEventId);
		SetupSecondaryEvents(secondaryEventsInfos);

		UpdateNewNotificationsLabel();
	}
	
	/// <summary>
	/// Called whenever a new NC mall is available
	/// </summary>
	public void AccumulateNcMallNotification()
	{
		// The list is replaced rather than appended to, so at most one new-cash-shop notification
		// ever exists.
		_notificationAssetsDictionary[NotificationEventType.NewNCMallItems] = new List<NotificationVO>();
		
		List<NotificationVO> assetList = _notificationAssetsDictionary[NotificationEventType.NewNCMallItems];
		string assetName = GameFlow.VendorCatalogsXML.GetNewCashShopPrefabName();
		NotificationVO newNCMallNotification = new NotificationVO()
		{
			AssetName = assetName,
		};
		
		assetList.Add(newNCMallNotification);
		
		CalculateTotalNumberOfNotifications();
		UpdateNewNotificationsLabel();
	}

	public void AccumlateGiftRecieving(int giftMailId)
	{		
		// Gift notifications store the mail id in Data. RemoveGiftNotification parses it back from
		// Data.ToString().
		List<NotificationVO> assetList = GetNotificationAssetList(NotificationEventType.Gift);
		string assetName = GameFlow.HUDWindow.GiftReceiving.MenuName;
		NotificationVO newNotification = new NotificationVO()
		{
			AssetName = assetName,
			Data = giftMailId,
		};
			
		assetList.Add(newNotification);
		
		CalculateTotalNumberOfNotifications();
		UpdateNewNotificationsLabel();
	}

	public void AccumlateTimedSocialEvents(int timedEventId)
	{
		// This reads or creates the list. Assigning it back to the same key changes nothing, but
		// it guarantees the key exists.
		_notificationAssetsDictionary[NotificationEventType.TimedSocialEvent] = GetNotificationAssetList(NotificationEventType.TimedSocialEvent);
		
		List<NotificationVO> assetList = _notificationAssetsDictionary[NotificationEventType.TimedSocialEvent];
		string assetName = GameFlow.EventPrefabsXML.ResolveTimedSocialEventPrefab(timedEventId);
		
		// Any existing entry for the same id is removed first, so re-accumulating an id replaces
		// it instead of duplicating it. This also runs when the resolved asset is empty or "None",
		// so such an id only removes its old entry.
		RemoveTimedSocialEvents(timedEventId);
		
		// An empty prefab name or the literal "None" means this timed event has no popup to show.
		if(!string.IsNullOrEmpty(assetName) && assetName != "None")
		{
			NotificationVO newNotification = new NotificationVO()
			{
				AssetName = assetName,
				Data = timedEventId,
			};
			assetList.Add(newNotification);
		}
		
		CalculateTotalNumberOfNotifications();
		UpdateNewNotificationsLabel();
	}
	
	/// <summary>
	/// Adds a notification for a ready pet egg delayed item, unless one for the same item already exists.
	/// </summary>
	public void AccumulateReadyDelayedItemNotification(ItemDescription item)
	{
		// Only pet eggs are accepted. Other delayed items are logged and dropped.
		if(item.SubCategoryId != ItemSubCategory.PetEgg)
		{
			Debug.LogWarning("Ignore non-pet egg ready delayed item notificaiton creation request for item " + item.ItemName);
			
			return;
		}

		NotificationVO notification = new NotificationVO()
		{
			AssetName = GameFlow.HUDWindow.ReadyDelayedItemNotificationMenu.MenuName,
			Data = item,
			MessageId = item.ItemId,
		};
		
		// Duplicates are detected by comparing the ItemDescription in Data by ItemId.
		AddNotificationUnique(NotificationEventType.ReadyDelayedItem, notification, new ItemDescriptionComparer());
	}

	public void AccumulateClosingMessage()
	{
		Debug.Log("Show closing message");
		
		NotificationVO notification = new NotificationVO()
		{
			AssetName = GameFlow.HUDWindow.ClosingNotificationMenu.MenuName,
		};

		// This goes into the MainEvent list at index 0 so it shows before any event popup. A later
		// SetupMainEvent with a non-zero id replaces that list and drops it.
		AddNotification(NotificationEventType.MainEvent, notification, true);
	}
	
	public void RemoveGiftNotification(int giftMailId)
	{
		List<NotificationVO> assetList = GetNotificationAssetList(NotificationEventType.Gift);
		// Only the first match is removed, because the loop breaks after RemoveAt. Every entry's
		// Data must parse as an int, or int.Parse throws.
		for(int n = 0; n < assetList.Count; ++n)
		{
			NotificationVO notification = assetList[n];
			int id = int.Parse(notification.Data.ToString());
			
			if(id == giftMailId)
			{
				assetList.RemoveAt(n);
				break;
			}
		}
		
		CalculateTotalNumberOfNotifications();
		UpdateNewNotificationsLabel();
	}
	
	public void RemoveTimedSocialEvents(int timedEventId)
	{
		List<NotificationVO> assetList = GetNotificationAssetList(NotificationEventType.TimedSocialEvent);
		// The same single-match removal as gifts. Data must hold the timed event id.
		for(int n = 0; n < assetList.Count; ++n)
		{
			NotificationVO notification = assetList[n];
			int id = int.Parse(notification.Data.ToString());
			
			if(id == timedEventId)
			{
				assetList.RemoveAt(n);
				break;
			}
		}
		
		CalculateTotalNumberOfNotifications();
		UpdateNewNotificationsLabel();
	}
	
	public void RemoveReadyDelayedItemNotification(ItemDescription item)
	{
		RemoveByMessageId(NotificationEventType.ReadyDelayedItem, item.ItemId);

		CalculateTotalNumberOfNotifications();
		UpdateNewNotificationsLabel();
	}
	
	/// <summary>
	/// Removes notifications of eventType based on the message id passed in.
	/// </summary>
	public void RemoveByMessageId(NotificationEventType type, int messageId, bool removeFirstOnly = true)
	{
		List<NotificationVO> assetList = GetNotificationAssetList(type);

		if(Debug.isDebugBuild)
		{Debug.Log("--->> notifications : " + assetList.Count);}

		for(int n = 0; n < assetList.Count; ++n)
		{
			NotificationVO notification = assetList[n];
			
			if(messageId == notification.MessageId)
			{
				assetList.RemoveAt(n);

				if (removeFirstOnly)
					break;

				n--;
			}
		}

		// An empty list is dropped from the dictionary entirely. GetNotificationAssetList
		// recreates it on demand.
		if (assetList.Count == 0)
		{
			RemovNotificationAssetList(type);
		}
	}

	public void IgnorePermanentNotificationTypesInCount()
	{
		// This recomputes the badge without counting MainEvent and SecondaryEvent lists. The next
		// normal update counts them again.
		UpdateNewNotificationsLabel(true);
	}

	/// <summary>
	/// Clears the first notification of the given NotificationEventType passed in.
	/// </summary>
	public void ClearFirstNotificationOfType(NotificationEventType notificationEventType)
	{
		List<NotificationVO> assetList = GetNotificationAssetList(notificationEventType);
		
		if(assetList.Count > 0)
		{
			NotificationVO notification = assetList[0];
			
			// Special item entries also exist as message-center messages. Deleting the message
			// keeps it from being delivered again as a new notification.
			if(notificationEventType == NotificationEventType.SpecialItem)
			{
				GameGlobals.MessageCenterHandler.DeleteMessage(notification.MessageId);
			}

			assetList.RemoveAt(0);
			
			CalculateTotalNumberOfNotifications();
			UpdateNewNotificationsLabel();
		}
	}

	/// <summary>
	/// Adds the given prefabName to the CheatPopup NotificationEventType list.
	/// </summary>
	public void CheatAndShowPrefabInNotification(String prefabName)
	{
		List<NotificationVO> assetList = GetNotificationAssetList(NotificationEventType.CheatPopup);
		NotificationVO notification = new NotificationVO()
		{
			AssetName = prefabName,
		};

		assetList.Add(notification);

		CalculateTotalNumberOfNotifications();
		UpdateNewNotificationsLabel();
	}

    #endregion
    #region Private Methods
    /// <summary>
    /// Listener for when a new message arrives from the message center.
    /// </summary>
    private void OnNewNotification(Message message, Notification notification)
    {
        // Only level-up and special item notifications are handled here. Any other notification
        // type is ignored.
        if (notification is LevelUpNotification)
        {
            SetupLevelUpNotifications(message, notification);
        }
        else if (notification is SpecialItemNotification)
        {
            SpecialItemNotification specialItemNotification = (SpecialItemNotification)notification;
			
            string assetName = specialItemNotification.si.SpecialItemPrefab;
			// Special items whose prefab starts with "SpecialDisplayAbilities" never enter the
			// notification list.
			if (assetName.StartsWith("SpecialDisplayAbilities"))
				return;
			
			int itemId = specialItemNotification.si.ItemId;
			long messageId = message.Mid;
            SetupSpecialItemNotfications(assetName, itemId, messageId);
        }
    }

    private void OnModerationMessage(String moderationJsonMessage)
    {
    }

    private void OnMigrationNotificationUpdate(MigrationResult result)
    {
        // The cast throws InvalidCastException if any other MigrationResult subtype is raised.
        MigrationNotifications((TrailKeyMigrationResult)result);
    }

    void OnLoadLevel(string levelName)
    {
        const int WELCOME_PACK_IDENTIFIER = 1740489182;
        // On every level load, the welcome pack display is shown again for as long as the item is
        // still in the inventory.
        ItemDescription item = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(WELCOME_PACK_IDENTIFIER);
        if(item != null)
        {
            GameFlow.HUDWindow.DisplaySpecialItem(WELCOME_PACK_IDENTIFIER, "SpecialDisplayWelcomePack", null);
        }
    }
    #endregion
    #region Notification Creation Methods
    /// <summary>
    /// Called when the NotificationButton gets clicked: opens the NotificationInfoContainer which contains all the events that we have signed up for notifications for.
    /// </summary>
    public void OpenNotificationContainer()
    {
        // The handler is removed before it is added so repeated clicks leave only one
        // subscription. It removes itself once the container menu has loaded.
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedNotificationInfoContainer;
        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedNotificationInfoContainer;
        GameFlow.HUDWindow.QueueMenuToOpen(GameFlow.HUDWindow.NotificationInfoContainer);
    }

	/// <summary>
	/// Once the notification info container menu is opened we send the notifications we have to it. 
	/// </summary>
    private void OpenMenuLoadedNotificationInfoContainer(string menuOpened, object data)
    {
        // MenuInstantiateDone fires for every menu, so other menus are ignored and the
        // subscription stays until the container loads.
        if (menuOpened == GameFlow.HUDWindow.NotificationInfoContainer.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedNotificationInfoContainer;
            
			UINotificationInfoContainer notificationInfoContainer = GameFlow.HUDWindow.NotificationInfoContainer.Menu.GetComponent<UINotificationInfoContainer>();
			// The live dictionary is passed, not a copy. Changes the container makes are seen
			// here.
			notificationInfoContainer.DisplayPopupsForEvents(_notificationAssetsDictionary);
        }
    }
    
	/// <summary>
	/// Gets references to the labels and buttons that we will need to update later on.
	/// </summary>
    private void InitAssets()
    {
        _notificationAssetsDictionary = new Dictionary<NotificationEventType, List<NotificationVO>>();

		// This throws if either child is missing from the prefab hierarchy.
		_newNotificationLabel = transform.FindChild("NewNotificationLabel").GetComponent<UILabel>();
		_notificationButton = transform.FindChild("NotificationButton").GetComponent<UIButton>();
    }
    
	/// <summary>
	/// Sets up the main event by displaying an EventPopupMenu.
	/// </summary>
    private void SetupMainEvent(int mainEventId)
    {
        if(mainEventId != 0)
        {
            //Clear out the old data.
            _notificationAssetsDictionary[NotificationEventType.MainEvent] = new List<NotificationVO>();

            List<NotificationVO> assetList = _notificationAssetsDictionary[NotificationEventType.MainEvent];
            // The prefab name is resolved from the base EventPopupMenu name plus the event id.
            string assetName = GameFlow.EventPrefabsXML.Resolve(GameFlow.HUDWindow.EventPopupMenu.MenuName, mainEventId);
            NotificationVO notification = new NotificationVO()
            {
                AssetName = assetName,
            };

            assetList.Add(notification);
        }
    }
    
	/// <summary>
	///  Sets up the secondary event by displaying a regular event icon popup.
	/// </summary>
    private void SetupSecondaryEvents(List<DescriptionHandler.SecondaryEventInfo> secondaryEventsInfos)
    {
        _notificationAssetsDictionary[NotificationEventType.SecondaryEvent] = new List<NotificationVO>();
        
		if(secondaryEventsInfos == null || secondaryEventsInfos.Count <= 0)
		{return;}
        
		foreach(DescriptionHandler.SecondaryEventInfo eventInfo in secondaryEventsInfos)
		{
   			// Secondary events without DisplayIcon are skipped and do not count toward the badge.
   			if(eventInfo.DisplayIcon)
			{
	            NotificationVO notification = new NotificationVO()
	            {
	                AssetName = GameFlow.EventPrefabsXML.Resolve(GameFlow.HUDWindow.EventPopupMenu.MenuName, eventInfo.EventId),
	            };
				
	            _notificationAssetsDictionary[NotificationEventType.SecondaryEvent].Add(notification);
			}
		}
    }
    
    /// <summary>
    /// Sets up level up notifications by displaying a LevelUpMenu.
    /// </summary>
    private void SetupLevelUpNotifications(Message message, Notification notification)
    {
        //Every time we Level up we clear the list because new rewards will be available and we need to know about them.
        ClearNotificationAssetList(NotificationEventType.LevelUp);
       
        bool hasRewards = CheckIfLevelUpHasRewards((LevelUpNotification)notification);
       
        if(hasRewards)
        {
            string assetName = GameFlow.HUDWindow.LevelUpMenu.MenuName;
            NotificationVO levelUpNotification = new NotificationVO()
            {
                AssetName = assetName,
                Data = new KeyValuePair<Message, Notification>(message, notification)
            };
            
            AddNotification(NotificationEventType.LevelUp, levelUpNotification);
		
			// AddNotification already refreshes the label. This second call only repeats that
			// work.
			UpdateNewNotificationsLabel();
        }
    }

    /// <summary>
    /// Sets up special item notfications by displaying a SpecialItemHelpMenu.
    /// </summary>
    private void SetupSpecialItemNotfications(string assetName, int itemId, long messageId)
    {
        // Check if the special itemsToShow is already in the list to display
        if (!_notificationAssetsDictionary.ContainsKey(NotificationEventType.SpecialItem))
        {
            _notificationAssetsDictionary[NotificationEventType.SpecialItem] = new List<NotificationVO>();
        }

        // Every SpecialItem entry's Data must be an ItemDescription, or the cast throws. An item
        // already listed is not added twice.
        foreach (NotificationVO nvo in _notificationAssetsDictionary[NotificationEventType.SpecialItem])
        {
            ItemDescription item = (ItemDescription)nvo.Data;
            if (itemId == item.ItemId)
                return;
        }

        NotificationVO newNotification = new NotificationVO()
        {
            AssetName = assetName,
            Data = GameGlobals.ItemHandler.GetItemFromId(itemId),
            MessageId = messageId,
        };

        AddNotification(NotificationEventType.SpecialItem, newNotification);
    }

    private void MigrationNotifications(TrailKeyMigrationResult result)
    {
        //Notifications Page
        NotificationVO newNotification = new NotificationVO()
        {
            AssetName = GameFlow.HUDWindow.MigrationNotificationMenu.MenuName,
            Data = result,
        };

        if (Debug.isDebugBuild)
        {
            Debug.Log("TrailKeyMigrationResult: " + result);
        }

        AddNotification(NotificationEventType.Migration, newNotification);
        
    }
   
    /// <summary>
    /// Adds a notification without a type that displays the passed in prefab.
    /// </summary>
    private void AddCustomNotificationPopup(string prefabName)
    {
        // The NoType list only ever holds the "no new mail" placeholder. It is cleared whenever
        // there are real notifications.
        List<NotificationVO> assetList = GetNotificationAssetList(NotificationEventType.NoType);
        string assetName = prefabName;
        NotificationVO modNotification = new NotificationVO()
        {
            AssetName = assetName,
        };
        
        assetList.Add(modNotification);
    }
    #endregion
    #region Private Utility Methods
   
    /// <summary>
    /// Updates the new notifications label and enables the label to show active notifications.
    /// </summary>
    private void UpdateNewNotificationsLabel(bool ignorePermanentMail = false)
    {
        // The placeholder is dropped before counting so that it never counts as a notification.
        ClearNotificationAssetList(NotificationEventType.NoType);
        int totalNotifications = CalculateTotalNumberOfNotifications(ignorePermanentMail);
		
        if (_newNotificationLabel != null)
            _newNotificationLabel.SetText(totalNotifications.ToString());
		
        if (totalNotifications <= 0)
        {
			// Unlike the SetText call above, this has no null check, so the label must exist.
			_newNotificationLabel.SetDisplay(false);
            // A zero delay stops the animation on the next frame.
            StartCoroutine(DisableNotificationAnimation(0));
            //We need to show something after every click of the notification button and we don't have any notification objects to display.
            AddCustomNotificationPopup(NO_NEW_MAIL_POPUP_ASSET_NAME);
        }
        else
        {
			_newNotificationLabel.SetDisplay(true);
            // The placeholder is removed here so it is not shown beside real notifications.
            ClearNotificationAssetList(NotificationEventType.NoType);
            _notificationButton.GetComponent<UIAnimation>().enabled = true;
            // Each update starts a new coroutine without stopping earlier ones. An older timer can
            // stop the animation before this one's 15 seconds end.
            StartCoroutine(DisableNotificationAnimation(DISABLE_NEW_NOTIFICATION_ANIMATION_AFTER_SECONDS));
        }
    }
    
    private IEnumerator DisableNotificationAnimation(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        _notificationButton.GetComponent<UIAnimation>().enabled = false;
        // This also resets the button background when the animation stops.
        _notificationButton.ChangeNormalBackground((Texture2D)null);
    }
   
    /// <summary>
    /// Loop through the different lists contained in the notification assets dictionary and add the number of elements in the 
    /// list to our running total.
    /// </summary>
    private int CalculateTotalNumberOfNotifications()
    {
		var total = CalculateTotalNumberOfNotifications(false);
		return total;
		
	}
	
    private int CalculateTotalNumberOfNotifications(bool ignoreMainAndSecondaryEvents)
    {
		var total = 0;
	
        foreach (KeyValuePair<NotificationEventType, List<NotificationVO>> kvp in _notificationAssetsDictionary)
        {
			// we do not want to count the events if ignoreMainAndSecondaryEvents is true
			if (ignoreMainAndSecondaryEvents && (kvp.Key == NotificationEventType.MainEvent || kvp.Key == NotificationEventType.SecondaryEvent)) continue;
			
            var list = kvp.Value;
            if (list != null)
			{
                total += list.Count;
			}
        }
	
		return total;
	}
    
    private bool CheckIfLevelUpHasRewards(LevelUpNotification levelUpNotification)
    {
        // This is true only on multiples of TOTAL_LEVEL_REWARDS. For example, 20 % 10 == 0 has
        // rewards, while 25 % 10 == 5 does not.
        return (levelUpNotification.lu.Level % TOTAL_LEVEL_REWARDS == 0);
    }
    
    /// <summary>
    /// Adds notification to the notification assets dictionary.
    /// </summary>
    /// <param name="atFront">true if notification is inserted to the front of the notification list so that it displays first.</param>
    private void AddNotification(NotificationEventType type, NotificationVO notificationVO, bool atFront = false)
    {
        List<NotificationVO> assetList = GetNotificationAssetList(type);

        if (atFront)
            assetList.Insert(0, notificationVO);
        else
            assetList.Add(notificationVO);

        CalculateTotalNumberOfNotifications();
        UpdateNewNotificationsLabel();
    }

    private bool AddNotificationUnique(NotificationEventType type, NotificationVO notificationVO, IComparer<object> comparer)
    {
        List<NotificationVO> assetList = GetNotificationAssetList(type);

        foreach(var vo in assetList)
        {
            // The comparer receives the Data objects, not the NotificationVO, so Data must be of
            // the type the comparer casts to.
            if (comparer.Compare(vo.Data, notificationVO.Data) == 0)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Ignoring " + notificationVO + " because of existing duplicate " + vo);
                }
                return false;
            }
        }
        AddNotification(type, notificationVO);
        return true;
    }

    /// <summary>
    /// Clears all the notifications out of the given eventType.
    /// </summary>
    private void ClearNotificationAssetList(NotificationEventType type)
    {
        List<NotificationVO> assetList = GetNotificationAssetList(type);
        
        assetList.Clear();
    }
    
    /// <summary>
    /// This deletes every backing message before dropping the local entries.
    /// </summary>
    private void ClearSpecialItemNotifications()
    {
        List<NotificationVO> assetList = GetNotificationAssetList(NotificationEventType.SpecialItem);

        foreach(NotificationVO notification in assetList)
        {
            GameGlobals.MessageCenterHandler.DeleteMessage(notification.MessageId);
        }

        ClearNotificationAssetList(NotificationEventType.SpecialItem);
    }

    private List<NotificationVO> GetNotificationAssetList(NotificationEventType type)
    {
        if(!_notificationAssetsDictionary.ContainsKey(type))
        {
            // The dictionary gets an empty list for a type the first time it is asked for, so
            // callers never see a missing key.
            _notificationAssetsDictionary[type] = new List<NotificationVO>();
        }
        
        return _notificationAssetsDictionary[type];
    }

    private bool RemovNotificationAssetList(NotificationEventType type)
    {
        if (_notificationAssetsDictionary.ContainsKey(type))
            _notificationAssetsDictionary.Remove(type);

        return false;
    }

    private class ItemDescriptionComparer : IComparer<object>
    {
        #region IComparer implementation
        public int Compare(object a, object b)
        {
            // The result is zero exactly when both items have the same ItemId. Both arguments must
            // be ItemDescription.
            return ((ItemDescription)a).ItemId - ((ItemDescription)b).ItemId;
        }
        #endregion
    }
    #endregion
}
