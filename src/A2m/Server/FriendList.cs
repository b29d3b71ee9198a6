using System;
using System.Collections.Generic;

namespace A2m.Server
{
	// The player's friends (or blocked characters) by character name.
	public class FriendList
	{
		public readonly Dictionary<string, FriendData> List = new Dictionary<string, FriendData>();

		public bool IsFriend(string characterName)
		{
			return characterName != null && List.ContainsKey(characterName);
		}
	}
}
