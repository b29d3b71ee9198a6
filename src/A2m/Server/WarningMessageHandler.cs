using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Warnings that the server sends to the player, as error codes.
	public class WarningMessageHandler : Handler
	{
		public delegate void OnWarningMessageDelegate(string msgID);
		public event OnWarningMessageDelegate OnWarningMessage;

		public WarningMessageHandler(GameClient client) : base(client)
		{
			On(Commands.WarningMessage, data => { if (OnWarningMessage != null) OnWarningMessage(Fields.Str(data, "msg")); });
		}
	}
}
