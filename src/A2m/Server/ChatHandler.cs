/*
 * Sends chat messages and turns chat answers into events with ready-to-show lines. The two XML
 * readers build the canned chat state: ReadLocalizationXml fills the id-to-text map, then
 * ReadDescriptionXml builds the category, sentence and specific tree from it and refreshes the
 * favourite texts. ComposeSentence joins texts from that tree for incoming canned lines and for
 * favourites, which are kept by slot in a static map shared by all instances. The favourite
 * answers from the server replace or add entries in that map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Chat: canned sentences (sent as text ids, shown from the canned chat dictionary), free text,
	// quick chat icons and the favourite sentences. Lines arrive as "sender: text".
	public class ChatHandler : Handler
	{
		public delegate void OnMessageDelegate(CannedChatChannel channelId, string slaveName, string text);
		public delegate void OnMessageFreeDelegate(CannedChatChannel channelId, string slaveName, string text, bool isValidated);
		public delegate void OnQuickChatDelegate(int userId, int iconId);
		public delegate void OnChatServerStatusDelegate(bool chatServerAvailable);
		public delegate void OnFavoriteSavedDelegate(bool success, int errorCode);

		public event OnMessageDelegate OnMessage;
		public event OnMessageFreeDelegate OnMessageFree;
		public event OnQuickChatDelegate OnQuickChat;
		public event OnChatServerStatusDelegate OnChatServerStatus;
		public event OnFavoriteSavedDelegate OnFavoriteSaved;

		/// <summary>
		/// Static, so every ChatHandler reads and writes the same favourites, keyed by slot.
		/// </summary>
		private static readonly Dictionary<int, Chat.Sentence> _favorites = new Dictionary<int, Chat.Sentence>();
		/// <summary>
		/// Category id to category node, rebuilt by ReadDescriptionXml.
		/// </summary>
		private readonly Dictionary<int, CategoryNode> _cannedChatDict = new Dictionary<int, CategoryNode>();
		/// <summary>
		/// Text id to localized text, filled by ReadLocalizationXml.
		/// </summary>
		private readonly Dictionary<int, string> _dic = new Dictionary<int, string>();
		private readonly ItemHandler _items;

		public ChatHandler(GameClient client, ItemHandler items) : base(client)
		{
			_items = items;
			On(Commands.ChatCanned, OnCannedAnswer);
			On(Commands.ChatFree, OnFreeAnswer);
			On(Commands.ChatQuick, data => { if (OnQuickChat != null) OnQuickChat(Fields.Int(data, "user", -1), Fields.Int(data, "icon")); });
			On(Commands.ChatFavorites, OnFavoritesAnswer);
			On(Commands.ChatSaveFavorite, OnSaveFavoriteAnswer);
			// A remove answer without a slot removes key -1; a status answer without the field
			// counts as available.
			On(Commands.ChatRemoveFavorite, data => _favorites.Remove(Fields.Int(data, "slot", -1)));
			On(Commands.ChatStatus, data => { if (OnChatServerStatus != null) OnChatServerStatus(Fields.Bool(data, "available", true)); });
		}

		public Dictionary<int, CategoryNode> GetCannedChatDic
		{
			// Returns the live dictionary, which ReadDescriptionXml clears and refills.
			get { return _cannedChatDict; }
		}

		public static Dictionary<int, Chat.Sentence> GetFavorites()
		{
			return _favorites;
		}

		public void SendMessage(CannedChatChannel channel, int sentenceID, int specificID, int itemID, string whisperMonkey)
		{
			// A null recipient is sent as an empty string, as in the other sends.
			Send(Commands.ChatCanned, "channel", (int)channel, "sentence", sentenceID, "specific", specificID, "item", itemID, "to", whisperMonkey ?? string.Empty);
		}

		public void SendFavorite(CannedChatChannel channel, int slotId, string whisperMonkey)
		{
			Send(Commands.ChatSendFavorite, "channel", (int)channel, "slot", slotId, "to", whisperMonkey ?? string.Empty);
		}

		public void SendFreeMessage(CannedChatChannel channel, string msg, string whisperMonkey)
		{
			Send(Commands.ChatFree, "channel", (int)channel, "text", msg ?? string.Empty, "to", whisperMonkey ?? string.Empty);
		}

		public void SendQuickChat(int iconId)
		{
			Send(Commands.ChatQuick, "icon", iconId);
		}

		public void SaveToFavorite(int sentenceID, int specificID)
		{
			Send(Commands.ChatSaveFavorite, "sentence", sentenceID, "specific", specificID);
		}

		public void RemoveFromFavorite(int slotId)
		{
			// The slot is removed locally before the server answers; the remove answer removes it
			// again.
			_favorites.Remove(slotId);
			Send(Commands.ChatRemoveFavorite, "slot", slotId);
		}

		// The localized texts of the canned chat: <CannedChatDict><text id="..">..</text></CannedChatDict>.
		public void ReadLocalizationXml(string filestr)
		{
			XmlDocument d = new XmlDocument();
			// With no resolver, loading does not fetch external resources the markup refers to.
			d.XmlResolver = null;
			d.LoadXml(filestr);
			foreach (XmlNode l in d.ChildNodes)
			{
				if (l.Name != "CannedChatDict") continue;
				foreach (XmlNode n in l.ChildNodes)
				{
					XmlAttribute id = n.Name == "text" && n.Attributes != null ? n.Attributes["id"] : null;
					// A non-numeric id makes int.Parse throw and stops the read; a repeated id
					// keeps the last text.
					if (id != null) _dic[int.Parse(id.Value)] = n.InnerText;
				}
			}
		}

		// The canned chat tree: <CannedChat><category id><sentence id need_open_item><specifics id need_open_item/>.
		// The dictionary must be read first for the nodes to get their texts.
		public void ReadDescriptionXml(string filestr)
		{
			XmlDocument d = new XmlDocument();
			d.XmlResolver = null;
			d.LoadXml(filestr);
			// The old tree is dropped before parsing the new one; a missing id attribute becomes
			// -1, and an id absent from the text map gets an empty text.
			_cannedChatDict.Clear();
			foreach (XmlNode l in d.ChildNodes)
			{
				if (l.Name != "CannedChat") continue;
				foreach (XmlNode n in l.ChildNodes)
				{
					if (n.Name != "category") continue;
					CategoryNode cg = new CategoryNode();
					cg.TextId = IntAttribute(n, "id");
					cg.Text = Text(cg.TextId);
					foreach (XmlNode s in n.ChildNodes)
					{
						if (s.Name != "sentence") continue;
						SentenceNode sn = new SentenceNode();
						sn.TextId = IntAttribute(s, "id");
						sn.Text = Text(sn.TextId);
						sn.OpenInventory = BoolAttribute(s, "need_open_item");
						foreach (XmlNode p in s.ChildNodes)
						{
							if (p.Name != "specifics") continue;
							SpecificNode spn = new SpecificNode();
							spn.TextId = IntAttribute(p, "id");
							spn.Text = Text(spn.TextId);
							spn.OpenInventory = BoolAttribute(p, "need_open_item");
							sn.Specifics[spn.TextId] = spn;
						}
						cg.Sentences[sn.TextId] = sn;
					}
					_cannedChatDict[cg.TextId] = cg;
				}
			}
			// Favourites are walked over a copy so the map can be written during the loop; each
			// gets its text rebuilt from the new tree, without an item.
			foreach (KeyValuePair<int, Chat.Sentence> pair in new List<KeyValuePair<int, Chat.Sentence>>(_favorites))
			{
				_favorites[pair.Key] = new Chat.Sentence(pair.Value.SentenceTextId, pair.Value.SpecificTextId, ComposeSentence(pair.Value.SentenceTextId, pair.Value.SpecificTextId, -1));
			}
		}

		private static int IntAttribute(XmlNode node, string name)
		{
			XmlAttribute a = node.Attributes != null ? node.Attributes[name] : null;
			// A missing attribute gives -1; text that is not an integer throws.
			return a != null ? int.Parse(a.Value) : -1;
		}

		private static bool BoolAttribute(XmlNode node, string name)
		{
			XmlAttribute a = node.Attributes != null ? node.Attributes[name] : null;
			// A missing attribute gives false; bool.Parse accepts only true or false, in any case,
			// and throws otherwise.
			return a != null && bool.Parse(a.Value);
		}

		private string Text(int textId)
		{
			string text;
			return _dic.TryGetValue(textId, out text) ? text : string.Empty;
		}

		// The text of a canned sentence: the sentence, its specific and the item's name, space separated.
		private string ComposeSentence(int sentenceId, int specificId, int itemId)
		{
			string text = string.Empty;
			foreach (CategoryNode category in _cannedChatDict.Values)
			{
				SentenceNode sentence;
				if (!category.Sentences.TryGetValue(sentenceId, out sentence)) continue;
				text = sentence.Text;
				SpecificNode specific;
				if (sentence.Specifics.TryGetValue(specificId, out specific)) text += " " + specific.Text;
				break;
			}
			if (itemId != -1 && _items != null)
			{
				ItemDescription item = _items.GetItemFromId(itemId);
				if (item != null) text += " " + item.ItemName;
			}
			return text;
		}

		private void OnCannedAnswer(Hashtable data)
		{
			// Answers carrying an error field are dropped with no event.
			if (Fields.Has(data, "error")) return;
			string from = Fields.Str(data, "from");
			string text = ComposeSentence(Fields.Int(data, "sentence", -1), Fields.Int(data, "specific", -1), Fields.Int(data, "item", -1));
			if (OnMessage != null) OnMessage(Fields.Enum<CannedChatChannel>(data, "channel"), from, from + ": " + text);
		}

		private void OnFreeAnswer(Hashtable data)
		{
			if (Fields.Has(data, "error")) return;
			string from = Fields.Str(data, "from");
			// A missing valid field counts as validated.
			if (OnMessageFree != null) OnMessageFree(Fields.Enum<CannedChatChannel>(data, "channel"), from, from + ": " + Fields.Str(data, "text"), Fields.Bool(data, "valid", true));
		}

		private void OnFavoritesAnswer(Hashtable data)
		{
			// The full list replaces every favourite held.
			_favorites.Clear();
			foreach (IDictionary d in Fields.Objs(data, "favorites"))
			{
				AddFavorite(d);
			}
		}

		private void AddFavorite(IDictionary d)
		{
			int sentence = Fields.Int(d, "sentence", -1);
			int specific = Fields.Int(d, "specific", -1);
			_favorites[Fields.Int(d, "slot")] = new Chat.Sentence(sentence, specific, ComposeSentence(sentence, specific, -1));
		}

		private void OnSaveFavoriteAnswer(Hashtable data)
		{
			bool success = string.IsNullOrEmpty(Fields.Error(data));
			// On success the answer itself carries slot, sentence and specific; a failure without
			// a code reports -1.
			if (success) AddFavorite(data);
			if (OnFavoriteSaved != null) OnFavoriteSaved(success, success ? 0 : Fields.Int(data, "code", -1));
		}
	}
}
