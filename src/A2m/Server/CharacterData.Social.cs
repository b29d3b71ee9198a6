using System;

namespace A2m.Server
{
	// The played character's social data, kept up to date by FriendsHandler and GroupHandler.
	public partial class CharacterData
	{
		public readonly FriendList FriendList = new FriendList();
		public readonly FriendList BlockList = new FriendList();
		public Group Group;
	}
}
