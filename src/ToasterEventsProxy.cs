/*
 * Routes social, trade, pet battle, group, gift, quest, timed event and high score events to one
 * toaster object per category, and holds the queue of toast notifications waiting to be shown. The
 * constructor creates each toaster and subscribes forwarders to the GameGlobals handler events.
 * Each forwarder passes its arguments to the matching toaster. Toasters such as TradeToaster build
 * a ToasterValueObject and push it back through QueueToasterNotificationMenu.
 * PopNextWaitingNotification hands out entries from the front of the queue, and Remove withdraws
 * one. When the player answers a toast, HandleAcceptDenyMessages sends the answer to the object's
 * own callback or to the toaster for its confirmation type.
 */
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

public class ToasterEventsProxy 
{
    private AchievementToaster _achievementToaster;
    private FriendRequestToaster _friendRequestToaster;
    private TradeToaster _tradeToaster;
    private GroupsToaster _groupsToaster;
    private GiftToaster _giftToaster;
    private QuestToaster _questToaster;
    private TimedEventToaster _timedEventToaster;
    private PetBattleToaster _petBattleToaster;

    /// <summary>
    /// The front entry is the next one handed out; AddFirst lets a toast jump ahead of everything
    /// already waiting.
    /// </summary>
    private LinkedList<ToasterValueObject> _notitifiationQueue = new LinkedList<ToasterValueObject>();

    public ToasterEventsProxy()
    {
        _achievementToaster = new AchievementToaster();
        _friendRequestToaster = new FriendRequestToaster();
        _tradeToaster = new TradeToaster();
        _groupsToaster = new GroupsToaster();
        _giftToaster = new GiftToaster();
        _questToaster = new QuestToaster();
        _timedEventToaster = new TimedEventToaster();
        _petBattleToaster = new PetBattleToaster();

        // Each GameGlobals handler named here must already exist when the proxy is constructed,
        // because the subscriptions are made right away.
        GameGlobals.AchievementsHandler.OnAchievementProgressUpdate += OnAchievementProgressUpdate;
        GameGlobals.FriendsHandler.OnReceiveFriendInvitation += OnReceiveFriendInvitation;
        GameGlobals.FriendsHandler.OnAcceptInvite += OnFriendRequestAccepted;

        GameGlobals.PetBattleHandler.OnPetBattleInvite += OnPetBattleInvite;
        GameGlobals.PetBattleHandler.OnPetBattleAcceptInvite += OnPetBattleInviteAccepted;
        GameGlobals.PetBattleHandler.OnPetBattleDeclineInvite += OnPetBattleInviteDeclined;

        GameGlobals.TradeHandler.OnTradeInvitation += OnTradeInvitation;
        GameGlobals.TradeHandler.OnTradeAcceptInvitation += OnTradeAcceptInvitation;
        GameGlobals.TradeHandler.OnTradeDeclineInvitation += OnTradeDeclineInvitation;
        GameGlobals.TradeHandler.OnTradeCancel += OnTradeCancel;

        GameGlobals.GroupHandler.OnGroupInvitation += OnGroupInvitation;
        GameGlobals.MinigameHandler.OnNewHighScoreReceived += OnNewHighScore;
    }

    public bool HasWaitingNotifications()
    {
        // Inside the pet masters arena this reports nothing waiting even when entries are queued,
        // so PopNextWaitingNotification returns null and the entries stay queued for later.
        if (GameFlow.InfoLevel.IsPetMastersArena())
        {
            return false;
        }
        return (_notitifiationQueue.Count != 0);
    }

    public void Remove(ToasterValueObject toasterValueObject)
    {
        // A null argument is ignored, so the UI is not advanced.
        if (toasterValueObject == null)
        {
            return;
        }

       // LinkedList.Remove drops only the first matching entry and does nothing if the entry is
       // not queued.
       _notitifiationQueue.Remove(toasterValueObject);

        UIToasterNotification toasterNotification = GetUIToasterNotification();
        if (toasterNotification != null)
        {
            ToasterValueObject currentToasterValueObject = toasterNotification.GetCurrentNotification();
            // If the withdrawn entry is the toast currently on screen, ShowNext moves the UI on so
            // the withdrawn toast does not stay visible.
            if (currentToasterValueObject == toasterValueObject)
            {
                toasterNotification.ShowNext();
            }
        }
    }

    public ToasterValueObject PopNextWaitingNotification()
    {
        if (!HasWaitingNotifications())
        {
            return null;
        }

        // Safe to read First here because HasWaitingNotifications has just confirmed the queue is
        // non-empty.
        ToasterValueObject notification = _notitifiationQueue.First.Value;
        _notitifiationQueue.RemoveFirst();
        return notification;
    }

    public void QueueToasterNotificationMenu(ToasterValueObject toasterValueObject, bool queueFirst = false, bool showImmediately = false)
    {   
        // Example: with A and B queued, queueFirst gives C, A, B; otherwise the order is A, B, C.
        if (queueFirst)
        {
            _notitifiationQueue.AddFirst(toasterValueObject);
        }
        else
        {
            _notitifiationQueue.AddLast(toasterValueObject);
        }

        UIToasterNotification toasterNotification = GetUIToasterNotification();
        // showImmediately only takes effect together with queueFirst and an instantiated toaster
        // UI. In every other case the HUD is asked to queue the toaster menu for opening.
        if (queueFirst && showImmediately && toasterNotification != null)
        {
            toasterNotification.ShowNext();
        }
        else
        {
            GameFlow.HUDWindow.QueueMenuToOpen(GameFlow.HUDWindow.ToasterEventNotification);
        }
    }

    public void ShowTextOnlyToasterNotification(string text)
    {
        ToasterValueObject toasterValueObject = new ToasterValueObject();
        toasterValueObject.Title = text;
        QueueToasterNotificationMenu(toasterValueObject);
    }

    public void ShowTextOnlyToasterWithPosition(string text, ToasterValueObject.ToasterPositionTypes toasterPosition)
    {
        ToasterValueObject toasterValueObject = new ToasterValueObject();
        toasterValueObject.Title = text;
        toasterValueObject.ToasterPosition = toasterPosition;
        QueueToasterNotificationMenu(toasterValueObject);
    }

    public void HandleAcceptDenyMessages(ToasterValueObject toasterValueObject)
    {
        // A callback on the object takes precedence, and the confirmation-type switch is then
        // skipped.
        if (toasterValueObject.OnAction != null)
        {
            toasterValueObject.OnAction(toasterValueObject);
            return;
        }

        // Confirmation types without a case here are answered with no action.
        switch (toasterValueObject.ConfirmationType)
        {
            case ConfirmationDefines.ConfirmationTypes.AddFriend:
                _friendRequestToaster.HandleAcceptDenyAddFriend(toasterValueObject);
                break;
            case ConfirmationDefines.ConfirmationTypes.Trading:
                _tradeToaster.HandleAcceptDenyTradeRequest(toasterValueObject);
                break;
            case ConfirmationDefines.ConfirmationTypes.GroupInvite:
                _groupsToaster.HandleAcceptDenyGroupRequest(toasterValueObject);
                break;
            case ConfirmationDefines.ConfirmationTypes.QuestAvailable:
                _questToaster.HandleAcceptDenyGroupRequest(toasterValueObject);
                break;
            case ConfirmationDefines.ConfirmationTypes.TravelToTimedEvent:
                _timedEventToaster.HandleAcceptDenyGroupRequest(toasterValueObject);
                break;
            case ConfirmationDefines.ConfirmationTypes.InventoryItemReady:
                // InventoryToaster is called statically; no instance of it is kept.
                InventoryToaster.HandleNotificationAction(toasterValueObject);
                break;
        }
    }

    private void OnAchievementProgressUpdate(string[] args)
    {
        _achievementToaster.OnAchievementProgressUpdate(args);
    }

    private void OnReceiveFriendInvitation(string senderCharName, string senderLevel)
    {
        _friendRequestToaster.OnReceiveFriendInvitation(senderCharName, senderLevel);
    }

    private void OnFriendRequestAccepted(string senderCharacName, FriendData friendData)
    {
        _friendRequestToaster.OnFriendRequestAccepted(senderCharacName, friendData);
    }

    public void OnFriendRequestDeclined(string decliner, int status)
    {
        _friendRequestToaster.OnFriendRequestDeclined(decliner, status);
    }

    /// <summary>
    /// Exposes the pet battle toaster so other code can reach it directly; the other toasters are
    /// only reachable through the forwarders.
    /// </summary>
    public PetBattleToaster PetBattleToaster
    {
        get { return _petBattleToaster; }
    }

    public void OnPetBattleInvite(string senderCharacName)
    {
        _petBattleToaster.OnPetBattleInvite(senderCharacName);
    }

    public void OnPetBattleInviteAccepted(string senderCharacName, string receiverCharacName)
    {
        _petBattleToaster.OnPetBattleInviteAccepted(senderCharacName, receiverCharacName);
    }

    public void OnPetBattleInviteDeclined(string decliner, int status)
    {
        _petBattleToaster.OnPetBattleInviteDeclined(decliner, status);
    }

    private void OnTradeInvitation(string trader)
    {
        _tradeToaster.OnTradeInvitation(trader);
    }

    private void OnTradeAcceptInvitation(string trader, CharacterLightData character)
    {
        _tradeToaster.OnTradeAcceptInvitation(trader, character);
    }

    private void OnTradeDeclineInvitation(string trader, int status)
    {
        _tradeToaster.OnTradeDeclineInvitation(trader, status);
    }

    private void OnTradeCancel(string trader)
    {
        _tradeToaster.OnTradeCancel(trader);
    }

    private void OnGroupInvitation(string leaderName)
    {
        _groupsToaster.OnGroupInvitation(leaderName);
    }

    public void OnGiftRecieved()
    {
        _giftToaster.OnGiftRecieved();
    }

    public void OnQuestAvailable(string questName, int questId)
    {
        _questToaster.OnActivityQuestAvailable(questName, questId);
    }

    public void OnNewHighScore(string levelName)
    {
        // An unknown level name only logs a warning and raises no toast.
        WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(levelName);
        if (levelInfo == null)
        {
            Debug.LogWarning("No level info for level " + levelName);
            return;
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("New high score for " + levelName);
        }

        // Example: a level whose InGameName is "Forest" gives "New High Score in Forest!" anchored
        // at the leaderboard icon.
        ShowTextOnlyToasterWithPosition("New High Score in " + levelInfo.InGameName + "!", ToasterValueObject.ToasterPositionTypes.LEADERBOARD_ICON);
    }

    public void OnTimedEventStarted(int timedEventId)
    {
        _timedEventToaster.ShowTimedEventStartedToaster(timedEventId);
    }

    public void OnTimedEventEnded(int timedEventId)
    {
        _timedEventToaster.ShowTimedEventEndedToaster(timedEventId);
    }

    /// <summary>
    /// Test hooks: each command fires the matching handler, using the handler's own name as the
    /// character name. The friend commands form one if chain and the rest a second chain, but
    /// because the command strings are distinct, at most one branch runs.
    /// </summary>
    public void CallFromSlashCommands(string command)
    {
        //TEST FRIEND REQUESTS
        if (command == "friendrec")
        {
            OnReceiveFriendInvitation("OnReceiveFriendInvitation", "2");
        }
        else if (command == "friendacc")
        {
            // friendacc deliberately passes a null FriendData to the accept handler.
            FriendData friendData = null;
            OnFriendRequestAccepted("OnFriendRequestAccepted", friendData);
        }
        else if (command == "frienddec")
        {
            OnFriendRequestDeclined("OnFriendRequestDeclined", 0);
        }
        //TEST TRADE REQUESTS
        if (command == "tradeinv")
        {
            OnTradeInvitation("OnTradeInvitation");
        }
        else if (command == "tradeacc")
        {
            // tradeacc reuses the local player's own character as the accepting trader.
            CharacterLightData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
            OnTradeAcceptInvitation("OnTradeAcceptInvitation", character);
        }
        else if (command == "tradedec")
        {
            OnTradeDeclineInvitation("OnTradeDeclineInvitation", 0);
        }
        else if (command == "tradecan")
        {
            OnTradeCancel("OnTradeCancel");
        }
        //TEST GROUP INVITATION
        else if (command == "groupinv")
        {
            OnGroupInvitation("OnGroupInvitation");
        }
        //TEST GIFT RECEIVED
        else if (command == "giftrec")
        {
            OnGiftRecieved();
        }
        //TEST QUEST AVAILABLE
        else if (command == "questAvailable")
        {
            OnQuestAvailable("Robin is amazing!", 801);
        }
    }

    /// <summary>
    /// Returns null until the HUD's toaster menu entry and its Menu object both exist; callers
    /// treat null as "toaster UI not instantiated" and skip ShowNext.
    /// </summary>
    private UIToasterNotification GetUIToasterNotification()
    {
        if (GameFlow.HUDWindow.ToasterEventNotification != null && GameFlow.HUDWindow.ToasterEventNotification.Menu != null)
        {
            return GameFlow.HUDWindow.ToasterEventNotification.Menu.GetComponent<UIToasterNotification>();
        }
        return null;
    }
}
