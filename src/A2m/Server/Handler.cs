using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Base of the feature handlers: sends requests and registers for the answers of the client.
	public abstract class Handler
	{
		protected readonly GameClient _client;

		protected Handler(GameClient client)
		{
			_client = client;
		}

		protected void On(string cmd, GameClient.ResponseDelegate responder)
		{
			_client.Register(cmd, responder);
		}

		protected void Send(string cmd, params object[] keysAndValues)
		{
			_client.Send(cmd, keysAndValues);
		}

		// items: item id -> count, as the list of {itemId, count} that buying and selling send
		protected static ArrayList ItemCounts(Dictionary<int, int> items)
		{
			ArrayList list = new ArrayList();
			foreach (KeyValuePair<int, int> item in items)
			{
				Hashtable entry = new Hashtable();
				entry["itemId"] = item.Key;
				entry["count"] = item.Value;
				list.Add(entry);
			}
			return list;
		}
	}
}
