using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class PetBattleHandler : Handler
	{
		public PetBattleHandler(GameClient client) : base(client) { }
	}
}
