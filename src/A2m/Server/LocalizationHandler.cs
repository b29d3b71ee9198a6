using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace A2m.Server
{
	// The UI texts of the player's language. ReadLocalizationXml reads the texts by id
	// (<UITextDict><text id="n">...</text></UITextDict>, MiscTextDict likewise); ReadDescriptionXml
	// reads which texts name each UI key (<UIText><ui name="KEY" text="(text id)" description="(text id)"/></UIText>)
	// and makes the localization ready.
	public class LocalizationHandler : Handler
	{
		public delegate void OnLocalizationReadyDelegate();
		public event OnLocalizationReadyDelegate OnLocalizationReady;

		private readonly Dictionary<int, string> _texts = new Dictionary<int, string>();
		private readonly Dictionary<string, KeyValuePair<int, int>> _uiKeys = new Dictionary<string, KeyValuePair<int, int>>();
		private readonly List<LocalRequest.UiLocalizationRequest> _pending = new List<LocalRequest.UiLocalizationRequest>();
		private bool _ready;

		public LocalizationHandler(GameClient client) : base(client) { }

		public bool LocalizationReady
		{
			get { return _ready; }
		}

		public void ReadLocalizationXml(string filestr)
		{
			XmlDocument doc = ItemHandler.LoadXml(filestr);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement text = node as XmlElement;
				int id;
				if (text != null && text.Name == "text" && int.TryParse(text.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
				{
					_texts[id] = text.InnerText;
				}
			}
		}

		public void ReadDescriptionXml(string filestr)
		{
			XmlDocument doc = ItemHandler.LoadXml(filestr);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement ui = node as XmlElement;
				if (ui != null && ui.Name == "ui" && ui.HasAttribute("name"))
				{
					_uiKeys[ui.GetAttribute("name")] = new KeyValuePair<int, int>(ParseId(ui.GetAttribute("text")), ParseId(ui.GetAttribute("description")));
				}
			}
			_ready = true;
			List<LocalRequest.UiLocalizationRequest> pending = new List<LocalRequest.UiLocalizationRequest>(_pending);
			_pending.Clear();
			foreach (LocalRequest.UiLocalizationRequest request in pending)
			{
				RequestText(request);
			}
			if (OnLocalizationReady != null)
			{
				OnLocalizationReady();
			}
		}

		public string GetLocalizationTextById(int id)
		{
			string text;
			return _texts.TryGetValue(id, out text) ? text : string.Empty;
		}

		// An unknown key gives the key itself back and false.
		public bool GetUIText(string key, out string text)
		{
			string description;
			return GetUIText(key, out text, out description);
		}

		public bool GetUIText(string key, out string text, out string description)
		{
			KeyValuePair<int, int> ids;
			if (key != null && _uiKeys.TryGetValue(key, out ids))
			{
				text = GetLocalizationTextById(ids.Key);
				description = GetLocalizationTextById(ids.Value);
				return true;
			}
			text = key;
			description = string.Empty;
			return false;
		}

		// With keepWhenUnknown, leaves both strings as they are when the key is unknown (the extra
		// parameter keeps this overload apart from the out one).
		public bool GetUIText(string key, ref string text, ref string description, bool keepWhenUnknown = true)
		{
			string foundText, foundDescription;
			bool found = GetUIText(key, out foundText, out foundDescription);
			if (found || !keepWhenUnknown)
			{
				text = foundText;
				description = foundDescription;
			}
			return found;
		}

		// Fills the value of each key that is known; true when every key was.
		public bool GetUIText(ref Dictionary<string, string> keyValues)
		{
			bool all = true;
			foreach (string key in new List<string>(keyValues.Keys))
			{
				string text;
				if (GetUIText(key, out text))
				{
					keyValues[key] = text;
				}
				else
				{
					all = false;
				}
			}
			return all;
		}

		// The text of each key, in the keys' order (an unknown key stays as it is); true when every key was known.
		public bool GetUIText(List<string> keys, out string[] texts)
		{
			bool all = true;
			texts = new string[keys.Count];
			for (int i = 0; i < keys.Count; i++)
			{
				all &= GetUIText(keys[i], out texts[i]);
			}
			return all;
		}

		// Answers from the texts already read (later, once they are ready).
		public void RequestText(LocalRequest.UiLocalizationRequest request)
		{
			if (!_ready)
			{
				_pending.Add(request);
				return;
			}
			if (request.Callback != null)
			{
				request.Callback(request.UiName, GetLocalizationTextById(request.NameId), GetLocalizationTextById(request.DescriptionId));
			}
		}

		private static int ParseId(string value)
		{
			int id;
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : -1;
		}
	}
}
