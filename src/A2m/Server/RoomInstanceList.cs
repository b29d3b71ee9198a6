using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// The instances of the player's level, RoomInstanceInfo by room name.
	public class RoomInstanceList
	{
		public Hashtable roomInstanceList = new Hashtable();

		internal RoomInstanceList(IDictionary d)
		{
			foreach (IDictionary i in Fields.Objs(d, "instances"))
			{
				RoomInstanceInfo info = new RoomInstanceInfo(i);
				roomInstanceList[info.RoomName] = info;
			}
		}
	}
}
