using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class DebugHandler : Handler
	{
		public DebugHandler(GameClient client) : base(client) { }

		public enum DebugVariables
		{
			BUG_REPORT = 0,
			CHAT = 1,
			CRISP = 2,
			EWALLET = 3,
			SHARDER_ACTIVE = 4,
			SHARDER_V1 = 5,
			SHARDER_V2 = 6,
			TRADING_STATUS = 7
		}
	}
}
