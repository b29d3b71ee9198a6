/*
 * Handles trade invitations for the local player. An incoming invitation is either declined
 * automatically or queued as an accept/deny toast, and the class then acts on the player's answer
 * and on the other side's accept, decline or cancel. _trader keeps the sender of the most recent
 * invitation, and HandleAcceptDenyTradeRequest answers that stored name, so a newer invitation
 * replaces the one an older toast was raised for. Outgoing declines carry a status: 1 when the
 * player refuses, 2 when busy, 3 in the interaction-and-group case. OnTradeDeclineInvitation turns
 * an incoming 2 or 3 into a specific message and any other status into a generic one.
 */
using System;
using A2m.Server;
using UnityEngine;
public class TradeToaster
{
    /// <summary>
    /// Copied into TtlSeconds on the invitation toast, giving it a lifetime of 10 seconds.
    /// </summary>
    private const float QUIT_TOASTER_AFTER_SECONDS = 10f;

    private string _trader = string.Empty;

    public void HandleAcceptDenyTradeRequest(ToasterValueObject toasterValueObject)
    {
        // An empty _trader means no invitation has been recorded, so nothing is sent; actions
        // other than ACCEPT and DENY are ignored.
        if (!string.IsNullOrEmpty(_trader))
        {
            if (toasterValueObject.Action == ToasterValueObject.ToasterAction.ACCEPT)
            {
                GameGlobals.TradeHandler.AcceptTrade(_trader);
            }
            else if (toasterValueObject.Action == ToasterValueObject.ToasterAction.DENY)
            {
                GameGlobals.TradeHandler.DeclineTrade(_trader, 1);
            }
        }
    }

    public void OnTradeInvitation(string trader)
    {
        // The sender is stored both on the HUD and in _trader, which is what the later accept or
        // deny answers.
        GameFlow.HUDWindow.Trader = trader;
        _trader = trader;

        CharacterData characterData = GameGlobals.CharacterInfos.PlayerInfos.Character;

        // True when the player's Trading interaction is active and the trader is not in the
        // player's group. Having no group counts as "not a member".
        bool traderIsFriend = characterData.IsInteractionActive(CharacterData.InteractionStatus.Trading)
            && (characterData.Group == null || !characterData.Group.GetGroupMembers().ContainsKey(trader));

        // The busy check comes first, so a busy player always declines with status 2, even when
        // the condition for status 3 also holds.
        if (GameFlow.HUDWindow.IsPlayerBusyForSocialInteraction())
        {
            GameGlobals.TradeHandler.DeclineTrade(_trader, 2);
        }
        else if (traderIsFriend)
        {
            GameGlobals.TradeHandler.DeclineTrade(_trader, 3);
        }
        else
        {
            ToasterValueObject toasterData = new ToasterValueObject();
            toasterData.Title = trader + " wants to trade with you";
            toasterData.ConfirmationType = ConfirmationDefines.ConfirmationTypes.Trading;
            toasterData.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;
            toasterData.TtlSeconds = QUIT_TOASTER_AFTER_SECONDS;

            GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterData);
        }
    }

    public void OnTradeAcceptInvitation(string trader, CharacterLightData character)
    {
        // Closes the confirmation window and whichever social notebook version is in use before
        // the trade window opens.
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ConfirmationMsg);
        if (UISocialNoteBook.USE_VERSION_2)
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.SocialNoteBookV2);
        }
        else
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.SocialNoteBook);   
        }

        GameFlow.HUDWindow.TraderCharacter = character;

        // Subscribing before OpenMenu means the handler is already attached if MenuInstantiateDone
        // fires during that call.
        GameFlow.HUDWindow.MenuInstantiateDone += GameFlow.HUDWindow.OpenMenuTradeDownloaded;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.TradeP2P);
    }

    public void OnTradeDeclineInvitation(string trader, int status)
    {
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ConfirmationMsg);

        // No toast is shown when the named trader is the local player, so only the other party's
        // decline produces a message.
        if (!trader.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
        {
            ToasterValueObject toasterData = new ToasterValueObject();
            switch (status)
            {
                case 2:
                    toasterData.Title = trader + " is busy right now.";
                    break;
                case 3:
                    toasterData.Title = trader + " is not accepting trade invites at this time.";
                    break;

                default:
                    toasterData.Title = trader + " has declined your trade invite.";
                    break;
            }
            toasterData.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;
            GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterData);
        }
    }

    public void OnTradeCancel(string trader)
    {
        // The trade window closes no matter who cancelled; only a cancel by someone else plays a
        // sound and shows a toast.
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.TradeP2P);

        if (trader != GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
        {
            GameFlow.HUDWindow.PlayUISound("OnSelect");
            ToasterValueObject toasterData = new ToasterValueObject();

            toasterData.Title = trader + " has cancelled the trade.";
            toasterData.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;

            GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(toasterData);
        }
    }
}
