using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// The instances (shards) of a level the player may join, by instance key.
	// Data: {instances:[{key:s (defaults to room)} + RoomInstanceInfo]}
	public class RoomInstanceList
	{
		public System.Collections.Hashtable roomInstanceList = new System.Collections.Hashtable();

		internal RoomInstanceList(IDictionary d)
		{
			foreach (IDictionary instance in Fields.Objs(d, "instances"))
			{
				roomInstanceList[Fields.Str(instance, "key", Fields.Str(instance, "room"))] = new RoomInstanceInfo(instance);
			}
		}
	}
}
