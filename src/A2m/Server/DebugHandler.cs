/*
 * Fetches the server's debug values on request and passes each answer on as events, with keys
 * matched to DebugVariables. GetDebugValues sends the query, OnValuesAnswer turns the reply's map
 * into a dictionary, and OnChangeAnswer relays a single changed key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The server's debug switches (services on or off), read at start and pushed when they change.
	public class DebugHandler : Handler
	{
		public enum DebugVariables
		{
			BUG_REPORT = 0,
			CHAT = 1,
			CRISP = 2,
			EWALLET = 3,
			SHARDER_ACTIVE = 4,
			SHARDER_V1 = 5,
			SHARDER_V2 = 6,
			TRADING_STATUS = 7
		}

		public delegate void OnGetDebugValuesDelegate(Dictionary<DebugVariables, string> values);
		public delegate void OnChangeDebugValueDelegate(DebugVariables key, string value);

		public event OnGetDebugValuesDelegate OnGetDebugValues;
		public event OnChangeDebugValueDelegate OnChangeDebugValue;

		public DebugHandler(GameClient client) : base(client)
		{
			On(Commands.DebugValues, OnValuesAnswer);
			On(Commands.DebugChange, OnChangeAnswer);
		}

		public void GetDebugValues()
		{
			Send(Commands.DebugValues);
		}

		private void OnValuesAnswer(Hashtable data)
		{
			// Starts empty, so a reply without a values map still raises OnGetDebugValues, with no
			// entries.
			Dictionary<DebugVariables, string> values = new Dictionary<DebugVariables, string>();
			IDictionary d = Fields.Obj(data, "values");
			if (d != null)
			{
				foreach (DictionaryEntry e in d)
				{
					DebugVariables key;
					// Names match case-insensitively and unknown ones are dropped; a numeric key
					// such as "3" also parses, here to EWALLET.
					if (Enum.TryParse(Convert.ToString(e.Key), true, out key)) values[key] = Convert.ToString(e.Value);
				}
			}
			if (OnGetDebugValues != null) OnGetDebugValues(values);
		}

		private void OnChangeAnswer(Hashtable data)
		{
			DebugVariables key;
			// A change whose key names no DebugVariables value is ignored without any event.
			if (Enum.TryParse(Fields.Str(data, "key"), true, out key) && OnChangeDebugValue != null)
			{
				OnChangeDebugValue(key, Fields.Str(data, "value"));
			}
		}
	}
}
