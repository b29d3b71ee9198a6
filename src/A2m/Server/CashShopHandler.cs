using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class CashShopHandler : Handler
	{
		public CashShopHandler(GameClient client) : base(client) { }
	}
}
