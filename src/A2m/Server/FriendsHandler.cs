using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class FriendsHandler : Handler
	{
		public FriendsHandler(GameClient client) : base(client) { }
	}
}
