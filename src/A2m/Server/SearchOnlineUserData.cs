using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A character found by a name search, with its relation to the player.
	public class SearchOnlineUserData : FriendData
	{
		private readonly bool _friend;

		internal SearchOnlineUserData(IDictionary d) : base(d, false)
		{
			_friend = Fields.Bool(d, "friend");
		}

		public bool IsFriend() { return _friend; }
	}
}
