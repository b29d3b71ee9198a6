using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class NpcHandler : Handler
	{
		public NpcHandler(GameClient client) : base(client) { }
	}
}
