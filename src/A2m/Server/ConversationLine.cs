using System;

namespace A2m.Server
{
	// One line of an NPC's conversation: the localized text and the emote played with it.
	public class ConversationLine
	{
		public int TextId;
		public string Text = string.Empty;
		public int EmoteId;
	}
}
