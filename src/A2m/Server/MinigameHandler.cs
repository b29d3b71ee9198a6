using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class MinigameHandler : Handler
	{
		public MinigameHandler(GameClient client) : base(client) { }

		public enum AvailablePlaysSource
		{
		}
	}
}
