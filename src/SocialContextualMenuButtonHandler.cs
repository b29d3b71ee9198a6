/*
 * Handles the button clicks of the social contextual menu for one selected player, turning each
 * click into a popup, a menu, a confirmation window or a request to the friends, group, trade, pet
 * battle or chat systems. The selected name, the blocked flag and the menu to close come from
 * properties that use either UISocialContextualMenu or UISocialContextualMenuVersion2, whichever
 * is on the same GameObject. For menus that load asynchronously, the handler subscribes to
 * HUDWindow.MenuInstantiateDone just before OpenMenu and unsubscribes in the callback. Actions
 * that need consent open a confirmation window, and OnConfirmation later acts on the answer by its
 * type and closes both windows.
 */
using UnityEngine;

public class SocialContextualMenuButtonHandler : MonoBehaviour
{
    #region Private localized strings 
    /// <summary>
    /// Each field starts as a localization key, and Localization overwrites it with the text
    /// returned for that key, so until Start runs the handlers would format the raw keys.
    /// </summary>
    private string _isDNDFriendMsg = "DO_NOT_DISTURB";
    private string _inviteFriendPopup = "SOC_INVITEFRIENDPOPUP";
    private string _isBusyMsg = "T_BUSY";
    private string _theGroupIscomplete = "ErrorGroup505";
    private string _inviteGroupPopup = "SOC_INVITEGROUPPOPUP";
    private string _tradeWaitResponse = "SOC_TRADEWAITRESPONSE";
    private string _blockConfirmation = "SOC_BLOCKCONFIRMATION";
    private string _unblockConfirmation = "SOC_UNBLOCKCONFIRMATION";
    private string _deleteFriendConf = "SOC_DELETEFRIEND";
    private string _partyRemoveWarning = "SOC_PARTYREMOVE";
    #endregion Private localized strings

    #region Private methods
    /// <summary>
    /// Prefers UISocialContextualMenu and falls back to UISocialContextualMenuVersion2, so the
    /// GameObject must carry one of them or the fallback read throws on a null component. The value
    /// is read afresh on each access, so handlers see the name that is selected at that moment.
    /// </summary>
    private string CurrentMonkeySelected
    {
        get
        {
            UISocialContextualMenu contextualMenu = gameObject.GetComponent<UISocialContextualMenu>();
            if (contextualMenu == null)
            {
                return (gameObject.GetComponent<UISocialContextualMenuVersion2>().CurrentMonkeySelected);
            }
            else
            {
                return (contextualMenu.CurrentMonkeySelected);
            }
        }
    }

    /// <summary>
    /// Uses the same component fallback as CurrentMonkeySelected, and OnConfirmation uses it to
    /// choose between a block and an unblock request.
    /// </summary>
    private bool characterBlocked
    {
        get
        {
            UISocialContextualMenu contextualMenu = gameObject.GetComponent<UISocialContextualMenu>(); 
            if (contextualMenu == null)
            {
                return (gameObject.GetComponent<UISocialContextualMenuVersion2>().GetCharacterInfo.IsBlocked);
            }
            else
            {
                return (contextualMenu.GetCharacterInfo.IsBlocked);
            }
        }
    }

    /// <summary>
    /// Picks the HUD menu entry that matches the component present, so QuitMenu and the comparison
    /// in OpenMenuLoadedAchievementShowCase address the variant actually shown.
    /// </summary>
    private UIMenu socialContextualMenu
    {
        get
        {
            UISocialContextualMenu contextualMenu = gameObject.GetComponent<UISocialContextualMenu>();
            if (contextualMenu == null)
            {
                return GameFlow.HUDWindow.SocialContextualMenuV2;
            }
            else 
            {
               return GameFlow.HUDWindow.SocialContextualMenu;
            }
        }
    } 
    #endregion Private methods

    #region Public Region

    public void Start()
    {
        Localization();
    }
    #endregion Public methods

    #region Localization

    /// <summary>
    /// The out argument writes back into the same field that supplied the key, so a second call
    /// would pass the already translated text as the key.
    /// </summary>
    private void Localization()
    {
        GameGlobals.LocalizationHandler.GetUIText(_isDNDFriendMsg, out _isDNDFriendMsg);
        GameGlobals.LocalizationHandler.GetUIText(_inviteFriendPopup, out _inviteFriendPopup);
        GameGlobals.LocalizationHandler.GetUIText(_isBusyMsg, out _isBusyMsg);
        GameGlobals.LocalizationHandler.GetUIText(_theGroupIscomplete, out _theGroupIscomplete);
        GameGlobals.LocalizationHandler.GetUIText(_inviteGroupPopup, out _inviteGroupPopup);
        GameGlobals.LocalizationHandler.GetUIText(_tradeWaitResponse, out _tradeWaitResponse);
        GameGlobals.LocalizationHandler.GetUIText(_blockConfirmation, out _blockConfirmation);
        GameGlobals.LocalizationHandler.GetUIText(_unblockConfirmation, out _unblockConfirmation);
        GameGlobals.LocalizationHandler.GetUIText(_deleteFriendConf, out _deleteFriendConf);
        GameGlobals.LocalizationHandler.GetUIText(_partyRemoveWarning, out _partyRemoveWarning);
    }

    #endregion Localization

    #region Button Inspect

    private void OnInspectButton()
    {
        // Three guards apply: a non-empty selection, an entry for it in AvatarsInfos, and no
        // confirmation window instantiated or open. If any of them fails, the click does nothing.
        if (!string.IsNullOrEmpty(CurrentMonkeySelected))
        {
            if (GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(CurrentMonkeySelected))
            {
                if ((GameFlow.HUDWindow.ConfirmationMsg.Menu == null) && (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg)))
                {
                    // Subscribing before OpenMenu registers the handler before the menu finishes
                    // instantiating.
                    GameFlow.HUDWindow.MenuInstantiateDone += OnInspectMenuLoaded;
                    GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.InspectMenu, CurrentMonkeySelected);
                }
            }
        }
    }

    private void OnInspectMenuLoaded(string menuToOpen, object data)
    {
        // Unsubscribes on the first event it receives, then checks the menu name because the event
        // is shared across menus.
        GameFlow.HUDWindow.MenuInstantiateDone -= OnInspectMenuLoaded;
        if (menuToOpen == GameFlow.HUDWindow.InspectMenu.MenuName)
        {
            UIInspectMenu uiInspectMenu = GameFlow.HUDWindow.InspectMenu.Menu.GetComponent<UIInspectMenu>();
            // The event data is cast to string and used as the name of the player to inspect.
            uiInspectMenu.SetInspectPlayer((string)data);
        }
    }
    
    #endregion Button Inspect

    #region Button Friend

    private void OnFriendInviteButton()
    {
        // requestAlreadySendTo blocks a second request to the same player. addSocialRequest
        // records this request before the invitation goes out, so a repeated click lands in the
        // busy branch.
        if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(CurrentMonkeySelected))
        {
            GameFlow.HUDWindow.GroupParty.addSocialRequest(CurrentMonkeySelected);
            // string.Format fills the {0} placeholder in the localized text with the selected
            // name.
            GameFlow.HUDWindow.PopupMessage(string.Format(_inviteFriendPopup, CurrentMonkeySelected));
            GameGlobals.FriendsHandler.SendFriendInvitation(CurrentMonkeySelected);
        }
        else
        {
            GameFlow.HUDWindow.PopupMessage(string.Format(_isBusyMsg, CurrentMonkeySelected));
        }
    }

    private void OnFriendRemoveButton()
    {
        // Opens the confirmation only when no confirmation window exists. If the player accepts,
        // the deletion is sent from the RemoveFriend branch of OnConfirmation.
        if ((GameFlow.HUDWindow.ConfirmationMsg.Menu == null) && (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg)))
        {
            GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.RemoveFriend,
                                                                    gameObject, string.Format(_deleteFriendConf, CurrentMonkeySelected), null, null);
        }
    }

    #endregion Button Friend

    #region Button Group

    private void OnGroupInviteButton()
    {
        // A party of 4 or more counts as full: with 4 members the error popup shows and no
        // invitation is sent, but the menu still closes below.
        if (GameFlow.HUDWindow.GroupParty.GetNbPartyMembers() >= 4)
        {
            GameFlow.HUDWindow.PopupMessage(_theGroupIscomplete);
        }
        else if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(CurrentMonkeySelected))
        {
            GameFlow.HUDWindow.GroupParty.addSocialRequest(CurrentMonkeySelected);
            GameFlow.HUDWindow.PopupMessage(string.Format(_inviteGroupPopup, CurrentMonkeySelected));
            GameGlobals.GroupHandler.SendInvitePlayerRequest(CurrentMonkeySelected);
        }
        else
        {
           GameFlow.HUDWindow.PopupMessage(string.Format(_isBusyMsg, CurrentMonkeySelected));
        }
        // Runs after every branch, so the contextual menu closes whether the invite was sent or
        // refused as full or busy.
        GameFlow.HUDWindow.QuitMenu(socialContextualMenu);
    }

    private void OnGroupRemoveButton()
    {
        A2m.Server.CharacterData characterDataRef = GameGlobals.CharacterInfos.PlayerInfos.Character;
        bool shouldShowWarning = false;
        // The flag selects which notebook class evaluates the removal, and its result decides
        // whether a warning is needed.
        if (UISocialNoteBook.USE_VERSION_2)
        {
            shouldShowWarning = UISocialNoteBookVersion2.InstanceReloadOnRemove(CurrentMonkeySelected, characterDataRef.Group);
        }
        else
        {
            shouldShowWarning = UISocialNoteBook.InstanceReloadOnRemove(CurrentMonkeySelected, characterDataRef.Group);
        }
        if (shouldShowWarning)    // If there are other members
        {
            // The kick is deferred to the RemovePartyMember branch of OnConfirmation and is sent
            // only if the player accepts.
            GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.RemovePartyMember,
                                                                        gameObject, _partyRemoveWarning, null, null);
        }
        else
        {
            // No warning is needed, so the kick request goes out at once.
            GameGlobals.GroupHandler.SendKickPlayerRequest(CurrentMonkeySelected);
        }

        GameFlow.HUDWindow.QuitMenu(socialContextualMenu);  // Close contextual menu
    }

    #endregion Button Group

    #region Button Trade

    private void OnTradeButton()
    {
        // When trading is unavailable, the click only raises a notifier error. Otherwise the
        // invite needs no confirmation window to be present and no pending request to this player.
        if (!GameFlow.HUDWindow.GetTradeAvailable)
        {
            GameGlobals.Notifier.Notify(GameError.Code.ADMIN_LIVETOOLS_CLOSETRADE);
        }
        else if ((GameFlow.HUDWindow.ConfirmationMsg.Menu == null) && (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg)))
        {
            if (!GameFlow.HUDWindow.GroupParty.requestAlreadySendTo(CurrentMonkeySelected))
            {
                GameGlobals.TradeHandler.InviteToTrade(CurrentMonkeySelected);
                // Trader records the invited name on the HUD. The Trading confirmation that
                // follows is answered through OnConfirmation, which passes the answer to
                // HUDWindow.OnTradingConfirmation.
                GameFlow.HUDWindow.Trader = CurrentMonkeySelected;
                    
                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Trading, 
                                                                            this.gameObject, _tradeWaitResponse, null, null);

            }
            else
            {
                GameFlow.HUDWindow.PopupMessage(string.Format(_isBusyMsg, CurrentMonkeySelected));
            }
        }
    }

    #endregion Button Trade

    #region Button Report

    private void OnReportButton()
    {
        // No selection or confirmation checks guard the report, and the callback uses the event
        // data as the name to report.
        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuAbuseReportDownloaded;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.AbuseReport, CurrentMonkeySelected);
    }

    private void OpenMenuAbuseReportDownloaded(string menuToOpen, object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuAbuseReportDownloaded;
        if (menuToOpen == GameFlow.HUDWindow.AbuseReport.MenuName)
        {
            GameFlow.HUDWindow.AbuseReport.Menu.GetComponent<UIAbuseReport>().SetMonkey((string)data);
        }
    }


    #endregion Button Report

    #region Button Chat

    private void OnChatButton()
    {
        // A closed chat must be instantiated first, so the whisper setup waits for
        // OpenMenuChatDownloaded. When the chat is already open, Chat.Menu exists and the whisper
        // opens at once.
        if (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.Chat))
        {
            GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuChatDownloaded;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Chat);
        }
        else
        {
            OpenWhisperMonkeyChannel();
        }
    }

    #endregion Button Chat

    #region Button Achievements

    private void OnAchievementsButton()
    {
        // The AvatarsInfos check here is what lets the load callback index AvatarsInfos by the
        // selected name.
        if (string.IsNullOrEmpty(CurrentMonkeySelected) || !GameGlobals.CharacterInfos.AvatarsInfos.ContainsKey(CurrentMonkeySelected))
        {
            return;
        }
        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedAchievementShowCase;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.AchievementShowCase);
    }

   

    #endregion achievements button

    #region Button Pet Arena
    private void OnPetArenaButton()
    {
        // Sends the invitation, clears pending pet battle toaster notifications and closes the
        // menu, with no checks on the selection.
        GameGlobals.PetBattleHandler.sendPetBattleInvitation(CurrentMonkeySelected);
        GameFlow.HUDWindow.ToasterEventsProxy.PetBattleToaster.RemovePendingNotifications();
        GameFlow.HUDWindow.QuitMenu(socialContextualMenu);
    }

   
    #endregion Button Pet Arena

    #region Button Invite to Home

    private void OnInviteHomeButton()
    {
    }

    #endregion Button Invite to Home

    #region Button Visit Home

    private void OnVisitHomeButton()
    {
    }

    #endregion Button Visit Home

    #region Button Achievements and Chat helpers

    private void OpenMenuLoadedAchievementShowCase(string menuToOpen, object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedAchievementShowCase;
        if (menuToOpen == GameFlow.HUDWindow.AchievementShowCase.MenuName)
        {
            UIAchievementShowCase achievementShowcase = GameFlow.HUDWindow.AchievementShowCase.Menu.GetComponent<UIAchievementShowCase>();
            // should set the content here (send request)
            A2m.Server.CharacterLightData character = GameGlobals.CharacterInfos.AvatarsInfos[CurrentMonkeySelected];
            // Passes the UserUuid, CharacterId, Name and GlobalLevel stored in AvatarsInfos for
            // the name selected at load time.
            achievementShowcase.GetAchievementDataForPlayer(character.UserUuid, character.CharacterId, character.Name, character.GlobalLevel);
            // Comparing against SocialContextualMenu tells which component variant is present, so
            // the snapshot request goes to the matching one.
            if (socialContextualMenu == GameFlow.HUDWindow.SocialContextualMenu)
            {
                gameObject.GetComponent<UISocialContextualMenu>().RequestCustomMonkeySnapShot();
            }
            else
            {
                gameObject.GetComponent<UISocialContextualMenuVersion2>().RequestCustomMonkeySnapShot();
            }
        }
    }

    private void OpenMenuChatDownloaded(string menuToOpen, object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuChatDownloaded;
        if (menuToOpen == GameFlow.HUDWindow.Chat.MenuName)
        {
            OpenWhisperMonkeyChannel();
        }
    }

    private void OpenWhisperMonkeyChannel()
    {
        // Reads Chat.Menu directly, so this is only called when the chat is open or has just been
        // instantiated.
        UIChatLog uiChatLog = GameFlow.HUDWindow.Chat.Menu.GetComponent<UIChatLog>();
        uiChatLog.ChangeChannel("3", false);
        uiChatLog.ChangeWhisperMonkey(CurrentMonkeySelected);
        GameFlow.HUDWindow.QuitMenu(socialContextualMenu);
    }

    #endregion Button Achievements and Chat helpers

    #region Button Block

    private void OnBlockButton()
    {
        // Block and unblock both open a confirmation of type Block with different text, and
        // OnConfirmation decides the action from characterBlocked when the answer arrives.
        GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Block, gameObject,
            string.Format(_blockConfirmation, CurrentMonkeySelected), null, null);
    }

    private void OnUnblockButton()
    {
        GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Block, gameObject,
            string.Format(_unblockConfirmation, CurrentMonkeySelected), null, null);
    }

    #endregion Button Block

    #region Confirmation

    /// <summary>
    /// Dispatches on ConfirmationType. Each handled type closes its confirmation window and the
    /// contextual menu after acting, even on a refusal. An unhandled type only logs a warning and
    /// returns, leaving both windows open.
    /// </summary>
    private void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
    {
        if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Trading)
        {
            // Trading answers, accepted or not, are passed whole to the HUD.
            GameFlow.HUDWindow.OnTradingConfirmation(answer);
        }
        else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.RemoveFriend)
        {
            if(answer.IsAccepted)
            {
                GameGlobals.FriendsHandler.SendDeleteFriendRequest(CurrentMonkeySelected);
            }
        }
        else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Block)
        {
            if (answer.IsAccepted)
            {
                // A blocked player is unblocked and any other player is blocked, so one
                // confirmation type serves both buttons.
                if (characterBlocked)
                {
                    GameGlobals.FriendsHandler.SendUnblockPlayerRequest(CurrentMonkeySelected);
                }
                else
                {
                    GameGlobals.FriendsHandler.SendBlockPlayerRequest(CurrentMonkeySelected);
                }
            }
        }
        else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.LeaveGroup)
        {
            if (answer.IsAccepted)
            {
                GameGlobals.GroupHandler.SendLeaveGroupRequest();
            }
        }
        else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.RemovePartyMember) // Remove member
        {
            if (answer.IsAccepted)
            {
                GameGlobals.GroupHandler.SendKickPlayerRequest(CurrentMonkeySelected);
            }
        }
        else
        {
            Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
            return;
        }
        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
        GameFlow.HUDWindow.QuitMenu(socialContextualMenu);
    }

    #endregion Confirmation
}
