/*
 * Runs the pet battle invitation and PvP match-making prompts through queued toasts. An incoming
 * invite is either answered at once with a status code or shown as a toast whose handler sends the
 * response, and replies from the other player become plain notices. Match-making sends a request
 * and shows a cancellable searching toast; on timeout it offers a retry toast that can restart the
 * cycle. Two static slots, shared by every instance, remember the live invite and match-making
 * toasts so that RemovePendingNotifications can withdraw them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using A2m.Server;

public class PetBattleToaster {


    #region member variables

    private const string GAME_NAME = "Pet Masters";
    private const float DIRECT_INVITE_TTL = 10f;
    private const float FAILED_MATCH_MAKING_TTL = 10f;
    private const float PVP_MATCH_MAKING_TTL = 30f;

    /// <summary>
    /// Holds whichever searching or retry toast was queued last; each action handler clears it once
    /// its toast is answered.
    /// </summary>
    private static ToasterValueObject _matchMakingToasterValueObject = null;
    /// <summary>
    /// Holds the last invite toast queued by OnPetBattleInvite until OnPetBattleInviteRequestAction
    /// runs for it.
    /// </summary>
    private static ToasterValueObject _duelToasterValueObject;

    #endregion


    #region member functions

    public PetBattleToaster() {
    }

    /// <summary>
    /// Cancels server-side match-making first if it is still pending, then passes both remembered
    /// toasts to the proxy's Remove.
    /// </summary>
    public void RemovePendingNotifications() {
        if (PetBattleHandler.IsWaitingForMatchMaking()) {
            GameGlobals.PetBattleHandler.SendPetBattleCancelPvPOpponent();
        }
        GameFlow.HUDWindow.ToasterEventsProxy.Remove(_matchMakingToasterValueObject);
        GameFlow.HUDWindow.ToasterEventsProxy.Remove(_duelToasterValueObject);
    }

    public void OnPetBattleInvite(string senderCharName) {

        // The checks run in order: a self-sent invite is accepted with status 0, a busy player
        // declines with 2, a player taking the avatar test declines with 3, and a toast is shown
        // only when none of these apply. OnPetBattleInviteDeclined maps 2 and 3 to their own
        // messages.
        CharacterData characterData = GameGlobals.CharacterInfos.PlayerInfos.Character;

        //answer right away if the sender is yourself
        if (senderCharName == characterData.Name) {
            GameGlobals.PetBattleHandler.sendPetBattleInvitationResponse(senderCharName, true, 0);
        }

        //you can't participate in a pvp match if you are busy
        else if (GameFlow.HUDWindow.IsPlayerBusyForSocialInteraction()) {
            GameGlobals.PetBattleHandler.sendPetBattleInvitationResponse(senderCharName, false, 2);
        }
        else if (characterData.IsInteractionActive(CharacterData.InteractionStatus.TAKING_AVATAR_TEST)) {
            GameGlobals.PetBattleHandler.sendPetBattleInvitationResponse(senderCharName, false, 3);
        }
        //otherwise show the challenge request
        else {
            ToasterValueObject toasterValueObject = new ToasterValueObject();
            toasterValueObject.Title = senderCharName + " sent you a Pet Masters request";
            toasterValueObject.ConfirmationType = ConfirmationDefines.ConfirmationTypes.PetBattle;
            toasterValueObject.ToasterPosition = ToasterValueObject.ToasterPositionTypes.GAMES_ICON;
            toasterValueObject.TtlSeconds = DIRECT_INVITE_TTL;
            // The sender name rides on the toast so that OnPetBattleInviteRequestAction knows whom
            // to answer.
            toasterValueObject.PassThruData = senderCharName;
            toasterValueObject.OnAction += OnPetBattleInviteRequestAction;

            // Remembered so that RemovePendingNotifications can withdraw it.
            _duelToasterValueObject = toasterValueObject;
            GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterValueObject, true);
        }
    }

    public void OnPetBattleInviteAccepted(string senderCharacName, string receiverCharacName) {
        CharacterData characterData = GameGlobals.CharacterInfos.PlayerInfos.Character;
        // Only the inviter sees this notice. A self-invite, already auto-accepted in
        // OnPetBattleInvite, gets neither the notice nor the analytics event.
        if (characterData.Name == senderCharacName && receiverCharacName != characterData.Name) {
            ToasterValueObject toasterValueObject = new ToasterValueObject();
            toasterValueObject.Title = receiverCharacName + " has accepted your request!";
            toasterValueObject.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;
            GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterValueObject, true, true);
            GameGlobals.PetBattleArena.SendAnalyticEvent("matchInvite", "accept");
        }
    }

    public void OnPetBattleInviteDeclined(string decliner, int status) {
        ToasterValueObject toasterValueObject = new ToasterValueObject();
        // Statuses 2 and 3 are the busy and avatar-test codes from OnPetBattleInvite. Status 1,
        // sent when the invite toast is declined, and any other value get the default text. The
        // analytics event is sent for every status.
        switch (status) {
            case 2:
                toasterValueObject.Title = decliner + " is currently busy!";
                break;
            case 3:
                toasterValueObject.Title = decliner + " doesn't want to be disturbed now.";
                break;
            default:
                toasterValueObject.Title = decliner + " has declined your Pet Masters invite";
                break;
        }
        GameGlobals.PetBattleArena.SendAnalyticEvent("matchInvite", "decline");
        toasterValueObject.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;
        GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterValueObject, true);
    }

    public void OnPetBattleRequestPvPOppponent() {
        // The literal 30 equals PVP_MATCH_MAKING_TTL, the lifetime of the searching toast queued
        // below.
        GameGlobals.PetBattleHandler.SendPetBattleRequestPvPOpponent(30);

        ToasterValueObject toasterValueObject = new ToasterValueObject();
        toasterValueObject.Title = "Pet Masters: Searching for a player...";
        toasterValueObject.ButtonTextDeny = "Cancel";
        // The Deny-only type makes UIToasterNotification show a single centred button, labelled
        // Cancel here.
        toasterValueObject.ConfirmationType = ConfirmationDefines.ConfirmationTypes.Deny;
        toasterValueObject.ToasterPosition = ToasterValueObject.ToasterPositionTypes.GAMES_ICON;
        toasterValueObject.OnAction += OnPetBattleRequestPvPOppponentAction;
        toasterValueObject.TextAlignment = TextAnchor.MiddleCenter;
        toasterValueObject.TtlSeconds = PVP_MATCH_MAKING_TTL;
        _matchMakingToasterValueObject = toasterValueObject;
        GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterValueObject, true, true);
    }

    #endregion


    #region action handlers

    /// <summary>
    /// Clears the invite slot first so RemovePendingNotifications no longer targets a toast that
    /// has been answered. Every action other than ACCEPT, including a timed-out IGNORE or a
    /// DISMISS, declines with status 1.
    /// </summary>
    private void OnPetBattleInviteRequestAction(ToasterValueObject toasterValueObject) {
        PetBattleToaster._duelToasterValueObject = null;
        string senderName = toasterValueObject.PassThruData as string;
        if (string.IsNullOrEmpty(senderName)) {
            Debug.LogWarning("Could not find sender character name on " + toasterValueObject);
            return;
        }
        if (toasterValueObject.Action == ToasterValueObject.ToasterAction.ACCEPT) {
            GameGlobals.PetBattleHandler.sendPetBattleInvitationResponse(senderName, true, 0);
        } else {
            GameGlobals.PetBattleHandler.sendPetBattleInvitationResponse(senderName, false, 1);
        }
    }

    private void OnPetBattleRequestPvPOppponentAction(ToasterValueObject toasterValueObject) {
        PetBattleToaster._matchMakingToasterValueObject = null;
        // DENY and DISMISS both stop match-making on the server. IGNORE, which
        // UIToasterNotification sets when the 30-second TTL runs out, is answered with a retry
        // prompt instead.
        if (toasterValueObject.Action == ToasterValueObject.ToasterAction.DENY ||
            toasterValueObject.Action == ToasterValueObject.ToasterAction.DISMISS) {
            if (Debug.isDebugBuild)
                Debug.Log("Cancelling PvP request");
            GameGlobals.PetBattleHandler.SendPetBattleCancelPvPOpponent();
        } else if (toasterValueObject.Action == ToasterValueObject.ToasterAction.IGNORE) {
            // Queue up a toaster that asks the player if they want to retry their PvP request, once
            // they dismiss our previous toaster
            ToasterValueObject vo = new ToasterValueObject();
            vo.Title = "Pet Masters: Match not found, try again?";
            vo.ButtonTextDeny = "Not Now";
            vo.ButtonTextAccept = "Yes";
            vo.ConfirmationType = ConfirmationDefines.ConfirmationTypes.AcceptDeny;
            vo.ToasterPosition = ToasterValueObject.ToasterPositionTypes.GAMES_ICON;
            vo.OnAction += OnPetBattleRequestPvPRetry;
            vo.TextAlignment = TextAnchor.MiddleCenter;
            vo.TtlSeconds = 10f;
            // The retry toast takes over the match-making slot, so RemovePendingNotifications can
            // withdraw it too.
            _matchMakingToasterValueObject = vo;
            GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(vo, true);
        }
    }

    private void OnPetBattleRequestPvPRetry(ToasterValueObject toasterValueObject) {
        PetBattleToaster._matchMakingToasterValueObject = null;
        // Accepting restarts the whole request, so the search, timeout and retry loop repeats each
        // time the player accepts. Every other action, expiry included, is logged as a cancel and
        // ends the loop.
        if (toasterValueObject.Action == ToasterValueObject.ToasterAction.ACCEPT) {
            GameGlobals.PetBattleArena.SendAnalyticEvent("matchNotFound", "Retry");
            OnPetBattleRequestPvPOppponent();
        }
        else {
            GameGlobals.PetBattleArena.SendAnalyticEvent("matchNotFound", "Cancel");
        }
    }

    #endregion action handlers
}
