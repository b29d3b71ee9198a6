/*
 * Keeps the played character's group in step with the server and turns group commands into C#
 * events. Outgoing requests are one-line sends of named fields. An incoming answer that carries a
 * "group" object replaces the character's Group through SetGroup before the matching event fires,
 * so listeners already see the new group. Leave and kick answers split on whether the named
 * character is the player: the player's own departure clears the group, while another member's
 * departure installs the updated one. The room calls the two Dispatch methods when members'
 * avatars enter or leave the level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The group (party): invitations, joining, leaving, kicking, promoting, the search of a group for
	// a game, and members entering or leaving the player's level. Keeps the played character's Group.
	public class GroupHandler : Handler
	{
		public delegate void OnGroupInvitationDelegate(string leaderName);
		public delegate void OnJoinGroupDelegate(string joiningMember);
		public delegate void OnNotJoiningGroupDelegate(string declinerName, int status);
		public delegate void OnLeaveGroupDelegate();
		public delegate void OnLeaveGroupMemberDelegate(string removedPlayerName);
		public delegate void OnKickPlayerDelegate(Group oldGroup);
		public delegate void OnKickGroupMemberDelegate(string removedPlayerName);
		public delegate void OnDisbandGroupDelegate(Group oldGroup);
		public delegate void OnPromotePlayerDelegate();
		public delegate void OnPromoteGroupMemberDelegate(string promotedPlayerName);
		public delegate void OnGroupRequestErrorDelegate(int errCode, string leaderName, string playerName);
		public delegate void OnGroupMemberJoinLevelDelegate(int userId, string charName);
		public delegate void OnGroupMemberLeaveLevelDelegate(string charName);
		public delegate void OnGroupByGameNameDelegate(string gameName, int timeleft, bool joinAsGroup);
		public delegate void OnJoinGameAsGroupDelegate(string gameName);

		public event OnGroupInvitationDelegate OnGroupInvitation;
		public event OnJoinGroupDelegate OnJoinGroup;
		public event OnNotJoiningGroupDelegate OnNotJoiningGroup;
		public event OnLeaveGroupDelegate OnLeaveGroup;
		public event OnLeaveGroupMemberDelegate OnLeaveGroupMember;
		public event OnKickPlayerDelegate OnKickPlayer;
		public event OnKickGroupMemberDelegate OnKickGroupMember;
		public event OnDisbandGroupDelegate OnDisbandGroup;
		public event OnPromotePlayerDelegate OnPromotePlayer;
		public event OnPromoteGroupMemberDelegate OnPromoteGroupMember;
		public event OnGroupRequestErrorDelegate OnGroupRequestError;
		public event OnGroupMemberJoinLevelDelegate OnGroupMemberJoinLevel;
		public event OnGroupMemberLeaveLevelDelegate OnGroupMemberLeaveLevel;
		public event OnGroupByGameNameDelegate OnQueueGroupByGameName;
		public event OnGroupByGameNameDelegate OnFoundGroupByGameName;
		public event OnJoinGameAsGroupDelegate OnJoinGameAsGroup;

		public GroupHandler(GameClient client) : base(client)
		{
			// Every event is checked for null before it is raised, since invoking an event with no
			// subscribers would throw.
			On(Commands.GroupInvitation, data => { if (OnGroupInvitation != null) OnGroupInvitation(Fields.Str(data, "leader")); });
			On(Commands.GroupJoin, OnJoinAnswer);
			On(Commands.GroupDeclined, data => { if (OnNotJoiningGroup != null) OnNotJoiningGroup(Fields.Str(data, "name"), Fields.Int(data, "status")); });
			On(Commands.GroupLeave, OnLeaveAnswer);
			On(Commands.GroupKick, OnKickAnswer);
			On(Commands.GroupPromote, OnPromoteAnswer);
			On(Commands.GroupDisband, OnDisbandAnswer);
			// A plain update changes the group silently and raises no event.
			On(Commands.GroupUpdate, data => SetGroup(Fields.Obj(data, "group")));
			On(Commands.GroupError, data => { if (OnGroupRequestError != null) OnGroupRequestError(Fields.Int(data, "code"), Fields.Str(data, "leader"), Fields.Str(data, "name")); });
			On(Commands.GroupQueue, data => { if (OnQueueGroupByGameName != null) OnQueueGroupByGameName(Fields.Str(data, "game"), Fields.Int(data, "time"), Fields.Bool(data, "asGroup")); });
			On(Commands.GroupFound, data => { if (OnFoundGroupByGameName != null) OnFoundGroupByGameName(Fields.Str(data, "game"), Fields.Int(data, "time"), Fields.Bool(data, "asGroup")); });
			On(Commands.GroupJoinGame, data => { if (OnJoinGameAsGroup != null) OnJoinGameAsGroup(Fields.Str(data, "game")); });
		}

		private CharacterData Character
		{
			// This is null while no player is synced, which turns every group change below into a
			// no-op.
			get { return _client.ClientState.Player != null ? _client.ClientState.Player.Character : null; }
		}

		private bool IsMe(string characterName)
		{
			// Returns false whenever there is no character, so answers received then take the
			// other-member branch.
			return Character != null && Character.Name == characterName;
		}

		// Replaces the character's group; returns the group it had.
		private Group SetGroup(IDictionary d)
		{
			CharacterData character = Character;
			if (character == null) return null;
			Group old = character.Group;
			// A group with no members counts as no group, so an update that lists zero members
			// clears it. Otherwise the previous group is handed to the new Group's constructor.
			character.Group = d != null && Fields.Objs(d, "members").Count > 0 ? new Group(d, old) : null;
			// The old group is returned so that kick and disband events can tell listeners which
			// group was lost.
			return old;
		}

		public void SendInvitePlayerRequest(string characterName)
		{
			Send(Commands.GroupInvite, "name", characterName);
		}

		public void SendJoinGroupRequest(string leaderName, bool accept, int status)
		{
			// The same command carries both an acceptance and a refusal; the two are told apart by
			// accept.
			Send(Commands.GroupJoin, "leader", leaderName, "accept", accept, "status", status);
		}

		public void SendLeaveGroupRequest()
		{
			Send(Commands.GroupLeave);
		}

		public void SendKickPlayerRequest(string characterName)
		{
			Send(Commands.GroupKick, "name", characterName);
		}

		public void SendPromotePlayerRequest(string characterName)
		{
			Send(Commands.GroupPromote, "name", characterName);
		}

		public void SendFindGroupByGameNameRequest(string gameName, bool joinAsGroup)
		{
			Send(Commands.GroupFind, "game", gameName, "asGroup", joinAsGroup);
		}

		// Called by the room when a group member's avatar enters the player's level.
		public void DispatchOnGroupMemberJoinLevel(int userId, string charName)
		{
			if (OnGroupMemberJoinLevel != null) OnGroupMemberJoinLevel(userId, charName);
		}

		// Called by the room when a group member's avatar leaves the player's level.
		public void DispatchOnGroupMemberLeaveLevel(string charName)
		{
			// Sets UserId to -1 to mark the member as absent from the level. A name that is not in
			// the group changes nothing, but the event still fires.
			GroupMember member = Character != null && Character.Group != null ? Character.Group.GetGroupMemberByCharName(charName) : null;
			if (member != null) member.UserId = -1;
			if (OnGroupMemberLeaveLevel != null) OnGroupMemberLeaveLevel(charName);
		}

		private void OnJoinAnswer(Hashtable data)
		{
			// The group is set before OnJoinGroup so that handlers of that event read the joined
			// group.
			SetGroup(Fields.Obj(data, "group"));
			if (OnJoinGroup != null) OnJoinGroup(Fields.Str(data, "name"));
		}

		private void OnLeaveAnswer(Hashtable data)
		{
			string name = Fields.Str(data, "name");
			if (IsMe(name))
			{
				// The player's own leave ignores any group in the answer and clears it outright.
				SetGroup(null);
				if (OnLeaveGroup != null) OnLeaveGroup();
			}
			else
			{
				SetGroup(Fields.Obj(data, "group"));
				if (OnLeaveGroupMember != null) OnLeaveGroupMember(name);
			}
		}

		private void OnKickAnswer(Hashtable data)
		{
			string name = Fields.Str(data, "name");
			if (IsMe(name))
			{
				// The old group is kept for OnKickPlayer, because the character's Group is already
				// null when that event fires.
				Group old = SetGroup(null);
				if (OnKickPlayer != null) OnKickPlayer(old);
			}
			else
			{
				SetGroup(Fields.Obj(data, "group"));
				if (OnKickGroupMember != null) OnKickGroupMember(name);
			}
		}

		private void OnPromoteAnswer(Hashtable data)
		{
			string name = Fields.Str(data, "name");
			// Unlike leave and kick, a promotion updates the group for the player and for others
			// alike, before deciding which event to raise.
			SetGroup(Fields.Obj(data, "group"));
			if (IsMe(name))
			{
				if (OnPromotePlayer != null) OnPromotePlayer();
			}
			else if (OnPromoteGroupMember != null)
			{
				OnPromoteGroupMember(name);
			}
		}

		private void OnDisbandAnswer(Hashtable data)
		{
			// Disbanding clears the group whatever the answer contains.
			Group old = SetGroup(null);
			if (OnDisbandGroup != null) OnDisbandGroup(old);
		}
	}
}
