using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// An NPC's conversation of a dialog ("Once" dialogs are reported done after being shown), with the
	// prefab of its contextual menu.
	// Data: {dialogId:i, type:s, conversationId:i, prefab:s}; the lines come from the dialog files.
	public class Conversation
	{
		public int DialogId;
		public string DialogType;
		public int ConversationId;
		public string ContextualDialogPrefab;
		public List<ConversationLine> Lines;

		public Conversation(int dialogId, string dialogType, int conversationId, string contextualDialogPrefab, List<ConversationLine> lines)
		{
			DialogId = dialogId;
			DialogType = dialogType;
			ConversationId = conversationId;
			ContextualDialogPrefab = contextualDialogPrefab;
			Lines = lines ?? new List<ConversationLine>();
		}

		internal static Conversation Read(IDictionary d)
		{
			return d == null ? null : new Conversation(Fields.Int(d, "dialogId", -1), Fields.Str(d, "type"), Fields.Int(d, "conversationId", -1), Fields.Str(d, "prefab"), null);
		}
	}
}
