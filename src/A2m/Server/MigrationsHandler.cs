using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class MigrationsHandler : Handler
	{
		public MigrationsHandler(GameClient client) : base(client) { }
	}
}
