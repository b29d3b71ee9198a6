using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class SupergiveHandler : Handler
	{
		public SupergiveHandler(GameClient client) : base(client) { }
	}
}
