using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class AchievementsHandler : Handler
	{
		public AchievementsHandler(GameClient client) : base(client) { }
	}
}
