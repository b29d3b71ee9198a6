/*
 * Sends friend, block and search requests and applies each answer to the played character's
 * FriendList and BlockList, dictionaries keyed by character name, before raising the matching
 * event. Player and Character are read from the client state on every use, so the lists touched
 * belong to the character played when the answer arrives. Without a character, list updates are
 * skipped but most events still fire; only the full list answer and SetInteractionStatus stop
 * early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Friends, blocked characters, friend invitations, the name search and the interaction status.
	// Keeps the played character's FriendList and BlockList up to date.
	public class FriendsHandler : Handler
	{
		public delegate void OnInteractionStatusChangedDelegate(string characterName, int interactionStatus);
		public delegate void OnAddFriendDelegate(SyncedPlayer player, FriendData friendData, bool responseCode);
		public delegate void OnAcceptInviteDelegate(string senderCharacName, FriendData friendData);
		public delegate void OnDeclineInviteDelegate(string decliner, int status);
		public delegate void OnDeleteFriendDelegate(SyncedPlayer player, string friendCharacName, bool responseCode);
		public delegate void OnBlockCharacterDelegate(SyncedPlayer player, FriendData friendData);
		public delegate void OnUnblockCharacterDelegate(SyncedPlayer player, string characName);
		public delegate void OnReceiveFriendInvitationDelegate(string senderCharName, string senderLevel);
		public delegate void OnSearchOnlineUsersDelegate(SyncedPlayer player, List<SearchOnlineUserData> characters);
		public delegate void OnFriendOnlineChangedDelegate();

		public event OnInteractionStatusChangedDelegate OnInteractionStatusChanged;
		public event OnAddFriendDelegate OnAddFriend;
		public event OnAcceptInviteDelegate OnAcceptInvite;
		public event OnDeclineInviteDelegate OnDeclineInvite;
		public event OnDeleteFriendDelegate OnDeleteFriend;
		public event OnBlockCharacterDelegate OnBlockCharacter;
		public event OnUnblockCharacterDelegate OnUnblockCharacter;
		public event OnReceiveFriendInvitationDelegate OnReceiveFriendInvitation;
		public event OnSearchOnlineUsersDelegate OnSearchOnlineUsers;
		public event OnFriendOnlineChangedDelegate OnFriendOnlineChanged;

		public FriendsHandler(GameClient client) : base(client)
		{
			On(Commands.FriendsList, OnListAnswer);
			// A missing level is reported as "1", passed on as a string.
			On(Commands.FriendsInvitation, data => { if (OnReceiveFriendInvitation != null) OnReceiveFriendInvitation(Fields.Str(data, "name"), Fields.Str(data, "level", "1")); });
			On(Commands.FriendsAccepted, OnAcceptedAnswer);
			On(Commands.FriendsDeclined, data => { if (OnDeclineInvite != null) OnDeclineInvite(Fields.Str(data, "name"), Fields.Int(data, "status")); });
			On(Commands.FriendsAdd, OnAddAnswer);
			On(Commands.FriendsDelete, OnDeleteAnswer);
			On(Commands.FriendsBlock, OnBlockAnswer);
			On(Commands.FriendsUnblock, OnUnblockAnswer);
			On(Commands.FriendsSearch, OnSearchAnswer);
			On(Commands.FriendsOnline, OnOnlineAnswer);
			On(Commands.FriendsStatus, OnStatusAnswer);
		}

		private SyncedPlayer Player
		{
			get { return _client.ClientState.Player; }
		}

		private CharacterData Character
		{
			get { return Player != null ? Player.Character : null; }
		}

		public void SendFriendInvitation(string characterName)
		{
			Send(Commands.FriendsInvite, "name", characterName);
		}

		public void SendFriendInvitationResponse(string senderCharName, bool accept, int status)
		{
			Send(Commands.FriendsRespond, "name", senderCharName, "accept", accept, "status", status);
		}

		public void SendAddFriendRequest(string characterName)
		{
			Send(Commands.FriendsAdd, "name", characterName);
		}

		public void SendDeleteFriendRequest(string characterName)
		{
			Send(Commands.FriendsDelete, "name", characterName);
		}

		public void SendBlockPlayerRequest(string characterName)
		{
			Send(Commands.FriendsBlock, "name", characterName);
		}

		public void SendUnblockPlayerRequest(string characterName)
		{
			Send(Commands.FriendsUnblock, "name", characterName);
		}

		public void SendSearchOnlineUsers(string namePart)
		{
			Send(Commands.FriendsSearch, "name", namePart ?? string.Empty);
		}

		// Sets or clears one interaction flag of the played character; sendToServer tells the others.
		public void SetInteractionStatus(CharacterLightData.InteractionStatus flag, bool active, bool sendToServer)
		{
			CharacterData character = Character;
			if (character == null) return;
			// The flag is merged into the character's status, so listeners and the server get the
			// combined value, not the single flag.
			character.SetInteractionStatus(flag, active);
			int status = character.GetInteractionStatus();
			if (sendToServer)
			{
				Send(Commands.FriendsStatus, "status", status);
			}
			// Raised whether or not the change was sent.
			if (OnInteractionStatusChanged != null) OnInteractionStatusChanged(character.Name, status);
		}

		private void OnListAnswer(Hashtable data)
		{
			CharacterData character = Character;
			if (character == null) return;
			// Each list answer replaces both lists whole; duplicate names keep the last entry.
			character.FriendList.List.Clear();
			character.BlockList.List.Clear();
			foreach (IDictionary d in Fields.Objs(data, "friends"))
			{
				FriendData friend = new FriendData(d, false);
				character.FriendList.List[friend.GetCharacName()] = friend;
			}
			foreach (IDictionary d in Fields.Objs(data, "blocked"))
			{
				FriendData blocked = new FriendData(d, true);
				character.BlockList.List[blocked.GetCharacName()] = blocked;
			}
			if (OnFriendOnlineChanged != null) OnFriendOnlineChanged();
		}

		private FriendData AddToFriends(IDictionary d)
		{
			FriendData friend = new FriendData(d, false);
			CharacterData character = Character;
			if (character != null)
			{
				// A new friend leaves the block list, so the name does not stay in both.
				character.BlockList.List.Remove(friend.GetCharacName());
				character.FriendList.List[friend.GetCharacName()] = friend;
			}
			return friend;
		}

		private void OnAcceptedAnswer(Hashtable data)
		{
			FriendData friend = AddToFriends(Fields.Obj(data, "friend"));
			// The reported sender name falls back to the friend's own name when the answer lacks
			// one.
			if (OnAcceptInvite != null) OnAcceptInvite(Fields.Str(data, "name", friend.GetCharacName()), friend);
		}

		private void OnAddAnswer(Hashtable data)
		{
			IDictionary d = Fields.Obj(data, "friend");
			// Success needs both a friend entry and an empty error.
			bool ok = d != null && string.IsNullOrEmpty(Fields.Error(data));
			if (!ok)
			{
				// On failure, a dictionary holding just the asked name still gives the listener a
				// FriendData with that name, id -1 and level 1, while the lists stay untouched.
				Hashtable unknown = new Hashtable();
				unknown["name"] = Fields.Str(data, "name");
				d = unknown;
			}
			FriendData friend = ok ? AddToFriends(d) : new FriendData(d, false);
			if (OnAddFriend != null) OnAddFriend(Player, friend, ok);
		}

		private void OnDeleteAnswer(Hashtable data)
		{
			string name = Fields.Str(data, "name");
			bool ok = string.IsNullOrEmpty(Fields.Error(data));
			// The friend is removed only on success; the event fires either way with the result.
			if (ok && Character != null) Character.FriendList.List.Remove(name);
			if (OnDeleteFriend != null) OnDeleteFriend(Player, name, ok);
		}

		private void OnBlockAnswer(Hashtable data)
		{
			IDictionary d = Fields.Obj(data, "blocked");
			// An error or a missing entry ends here without any event.
			if (d == null || !string.IsNullOrEmpty(Fields.Error(data))) return;
			FriendData blocked = new FriendData(d, true);
			CharacterData character = Character;
			if (character != null)
			{
				// Blocking moves the character from friends to blocked.
				character.FriendList.List.Remove(blocked.GetCharacName());
				character.BlockList.List[blocked.GetCharacName()] = blocked;
			}
			if (OnBlockCharacter != null) OnBlockCharacter(Player, blocked);
		}

		private void OnUnblockAnswer(Hashtable data)
		{
			string name = Fields.Str(data, "name");
			// Removed from the block list whatever the answer says about errors.
			if (Character != null) Character.BlockList.List.Remove(name);
			if (OnUnblockCharacter != null) OnUnblockCharacter(Player, name);
		}

		private void OnSearchAnswer(Hashtable data)
		{
			List<SearchOnlineUserData> users = new List<SearchOnlineUserData>();
			foreach (IDictionary d in Fields.Objs(data, "users"))
			{
				users.Add(new SearchOnlineUserData(d));
			}
			if (OnSearchOnlineUsers != null) OnSearchOnlineUsers(Player, users);
		}

		private void OnOnlineAnswer(Hashtable data)
		{
			FriendData friend;
			// Names not on the friend list are ignored, yet OnFriendOnlineChanged still fires.
			if (Character != null && Character.FriendList.List.TryGetValue(Fields.Str(data, "name"), out friend))
			{
				// A missing level reads as 0, which SetOnline ignores.
				friend.SetOnline(Fields.Bool(data, "online"), Fields.Int(data, "level"));
			}
			if (OnFriendOnlineChanged != null) OnFriendOnlineChanged();
		}

		private void OnStatusAnswer(Hashtable data)
		{
			string name = Fields.Str(data, "name");
			int status = Fields.Int(data, "status");
			FriendData friend;
			if (Character != null && Character.FriendList.List.TryGetValue(name, out friend)) friend.SetInteractionStatus(status);
			// Raised for any name, friend or not.
			if (OnInteractionStatusChanged != null) OnInteractionStatusChanged(name, status);
		}
	}
}
