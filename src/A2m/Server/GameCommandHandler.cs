using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// Slash commands typed in the chat, run by the server; the answer is a line of text.
	public class GameCommandHandler : Handler
	{
		public delegate void OnSlashCommandResultDelegate(string resultStr);

		public event OnSlashCommandResultDelegate OnSlashCommandResult;

		public GameCommandHandler(GameClient client) : base(client)
		{
			On(Commands.CommandSlash, data => { if (OnSlashCommandResult != null) OnSlashCommandResult(Fields.Str(data, "result", Fields.Error(data))); });
		}

		public void SlashCommand(string command)
		{
			Send(Commands.CommandSlash, "text", command);
		}
	}
}
