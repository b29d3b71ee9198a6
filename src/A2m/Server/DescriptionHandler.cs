using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class DescriptionHandler : Handler
	{
		public DescriptionHandler(GameClient client) : base(client) { }

		public class SecondaryEventInfo
		{
		}
	}
}
