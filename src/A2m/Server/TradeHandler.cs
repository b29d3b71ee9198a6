using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class TradeHandler : Handler
	{
		public TradeHandler(GameClient client) : base(client) { }
	}
}
