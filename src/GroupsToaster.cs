/*
 * Handles group invitations in the same way as friend requests. A busy player declines with code
 * 2. An active friend-request interaction status declines with code 3. Otherwise the leader name
 * is stored on PartyManager and a 10-second GroupInvite toaster is queued. The answer is sent
 * through GroupHandler using that stored name.
 */
using System;
using A2m.Server;


public class GroupsToaster
{
	public GroupsToaster()
	{
	}
	
	public void OnGroupInvitation(string leaderName)
	{
		ToasterValueObject vo = new ToasterValueObject();

		if (GameFlow.HUDWindow.IsPlayerBusyForSocialInteraction())
		{
			// busy
			GameGlobals.GroupHandler.SendJoinGroupRequest(leaderName, false, 2);
		}
		else if(GameGlobals.CharacterInfos.PlayerInfos.Character.IsInteractionActive(CharacterData.InteractionStatus.FRIEND_REQUEST))
		{
			// don't want to be disturbed
			GameGlobals.GroupHandler.SendJoinGroupRequest(leaderName, false, 3);
		}
		else
		{
			GameFlow.PartyManager.GroupInviteLeaderNameInvitation = leaderName;
			vo.Title = leaderName + " has invited you to join a group";
			vo.ConfirmationType = ConfirmationDefines.ConfirmationTypes.GroupInvite;
			vo.ToasterPosition = ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK;
			vo.TtlSeconds = 10f;
			GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(vo);
		}

	}
	
	/// <summary>
	/// called by ToasterMediator dealing with responding to GroupJoin request with accept or deny
	/// </summary>
	public void HandleAcceptDenyGroupRequest(ToasterValueObject toasterValueObject)
	{
		if(!string.IsNullOrEmpty(GameFlow.PartyManager.GroupInviteLeaderNameInvitation))
		{
			if(toasterValueObject.Action == ToasterValueObject.ToasterAction.ACCEPT)
			{
				GameGlobals.GroupHandler.SendJoinGroupRequest(GameFlow.PartyManager.GroupInviteLeaderNameInvitation, true, 0);
			}
			else
			{
				GameGlobals.GroupHandler.SendJoinGroupRequest(GameFlow.PartyManager.GroupInviteLeaderNameInvitation, false, 1);
			}
		}		
	}	
}
