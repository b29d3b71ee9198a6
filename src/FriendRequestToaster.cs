/*
 * Answers incoming friend invitations and reports how the local player's own requests were
 * answered. A busy player auto-declines with code 2. A player whose friend-request interaction
 * status is active, and who is not grouped with the sender, auto-declines with code 3. Otherwise
 * the sender is remembered in _senderCharName and a 10-second AddFriend toaster is queued. When
 * the toaster is answered, HandleAcceptDenyAddFriend sends code 0 or 1 and clears the name. Only
 * one pending sender is kept.
 */
using System;
using A2m.Server;
using UnityEngine;

/**
 * Shows the request toaster and deals with responding to the request.
 */
public class FriendRequestToaster 
{
   	private const float QUIT_TOASTER_AFTER_SECONDS = 10f;

	/// <summary>
	/// An empty value means no request is waiting for an answer.
	/// </summary>
	private string _senderCharName = String.Empty;

	public void OnReceiveFriendInvitation(string senderCharName, string senderLevel)
	{
		CharacterData myCharInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
		// Group members are looked up by character name; sharing a group bypasses the
		// do-not-disturb check but not the busy check.
		bool inSameGroup = (myCharInfo.Group != null && myCharInfo.Group.GetGroupMembers().ContainsKey(senderCharName));


		// Busy is checked first, so it wins even for group members.
		if (GameFlow.HUDWindow.IsPlayerBusyForSocialInteraction())
		{
			// busy
			GameGlobals.FriendsHandler.SendFriendInvitationResponse(senderCharName, false, 2);
		}
		else if(myCharInfo.IsInteractionActive(CharacterLightData.InteractionStatus.FRIEND_REQUEST) && !inSameGroup)
		{
			// don't want to be disturbed
			GameGlobals.FriendsHandler.SendFriendInvitationResponse(senderCharName, false, 3);
		}
		else
		{
			// A second invitation before the first is answered overwrites this, so the response
			// goes to the newer sender.
			this._senderCharName = senderCharName;

			ToasterValueObject vo = new ToasterValueObject();
			vo.Title = senderCharName + "(Level " + senderLevel + ") sent you a friend request";
			vo.ConfirmationType = ConfirmationDefines.ConfirmationTypes.AddFriend;
			vo.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;
			vo.TtlSeconds = QUIT_TOASTER_AFTER_SECONDS;
			GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(vo);
		}
	}

	/// <summary>
	/// called by ToasterMediator dealing with responding to add friend request with accept or deny
	/// </summary>
	public void HandleAcceptDenyAddFriend(ToasterValueObject toasterValueObject)
	{
		// With no pending sender, or after an answer has already been sent, nothing is sent.
		if(!string.IsNullOrEmpty(this._senderCharName))
		{
			// DISMISS and IGNORE send no response, but the name is still cleared below.
			if(toasterValueObject.Action == ToasterValueObject.ToasterAction.ACCEPT)
			{
				GameGlobals.FriendsHandler.SendFriendInvitationResponse(this._senderCharName, true, 0);
			}
			else if(toasterValueObject.Action == ToasterValueObject.ToasterAction.DENY)
			{
				GameGlobals.FriendsHandler.SendFriendInvitationResponse(this._senderCharName, false, 1);
			}
			
			// reset sender char name
			this._senderCharName = string.Empty;
		}
	}

	public void OnFriendRequestAccepted(string senderCharacName, FriendData friendData)
	{
		CharacterData player = GameGlobals.CharacterInfos.PlayerInfos.Character;
		// Only a notice for a request sent by the local player shows a toaster.
		if(player.Name == senderCharacName)
		{
			ToasterValueObject vo = new ToasterValueObject();

			if(friendData == null)
			{
				vo.Title = "Friend request has been accepted!";
			}
			else
			{
				vo.Title = friendData.GetCharacName() + " has accepted your friend request!";
			}
			vo.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;
			GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(vo);
		}
	}
	
	public void OnFriendRequestDeclined(string decliner, int status)
	{
		ToasterValueObject vo = new ToasterValueObject();

		// Codes 2 and 3 match the auto-decline codes sent in OnReceiveFriendInvitation; 1 and any
		// other value read as a plain decline.
		switch(status)
		{
			case 2:
				vo.Title = decliner + " is currently busy!";
				break;
			case 3:
				vo.Title = decliner + " doesn't want to be disturbed now.";
				break;
			default:
				vo.Title = decliner + " has declined your friend invite";
				break;
		}

		vo.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;
		GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(vo);
	}
}
