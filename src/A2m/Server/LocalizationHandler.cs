using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class LocalizationHandler : Handler
	{
		public LocalizationHandler(GameClient client) : base(client) { }
	}
}
