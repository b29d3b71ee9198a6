using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class HotbarHandler : Handler
	{
		public HotbarHandler(GameClient client) : base(client) { }
	}
}
