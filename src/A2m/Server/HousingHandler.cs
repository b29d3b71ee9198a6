using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The player's house: the item on each node (by node path). Edits are kept by the server as a
	// draft until Save, and shown to visitors after Publish.
	public class HousingHandler : Handler
	{
		public delegate void OnInitHousingLevelDelegate(List<KeyValuePair<string, HousingItem>> bindings);
		public event OnInitHousingLevelDelegate OnInitHousingLevel;

		public HousingHandler(GameClient client) : base(client)
		{
			On(Commands.HousingInit, OnInitAnswer);
		}

		public void SetNode(string path, int itemId, string extraData)
		{
			Send(Commands.HousingSetNode, "path", path, "itemId", itemId, "extra", extraData ?? string.Empty);
		}

		public void DelNode(string path)
		{
			Send(Commands.HousingDelNode, "path", path);
		}

		public void Save()
		{
			Send(Commands.HousingSave);
		}

		public void Publish()
		{
			Send(Commands.HousingPublish);
		}

		private void OnInitAnswer(Hashtable data)
		{
			List<KeyValuePair<string, HousingItem>> bindings = new List<KeyValuePair<string, HousingItem>>();
			foreach (IDictionary node in Fields.Objs(data, "nodes"))
			{
				bindings.Add(new KeyValuePair<string, HousingItem>(Fields.Str(node, "path"), new HousingItem(Fields.Int(node, "itemId"), Fields.Str(node, "extra"))));
			}
			if (OnInitHousingLevel != null)
			{
				OnInitHousingLevel(bindings);
			}
		}
	}
}
