/*
 * Forwards the server's create-object message as a single event. It carries the room id (with -1
 * passed as the fallback), the plane, the prefab name, the object id and the x, y, z position, and
 * nothing is read when no listener is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Objects that the server creates in the room at run time.
	public class RoomHandler : Handler
	{
		public delegate void OnCreateGameObjectDelegate(int roomId, int plane, string prefabName, string goid, float x, float y, float z);
		public event OnCreateGameObjectDelegate OnCreateGameObject;

		public RoomHandler(GameClient client) : base(client)
		{
			On(Commands.RoomCreateObject, OnCreateObjectAnswer);
		}

		private void OnCreateObjectAnswer(Hashtable data)
		{
			if (OnCreateGameObject != null)
			{
				OnCreateGameObject(Fields.Int(data, "roomId", -1), Fields.Int(data, "plane"), Fields.Str(data, "prefab"), Fields.Str(data, "id"),
					Fields.Float(data, "x"), Fields.Float(data, "y"), Fields.Float(data, "z"));
			}
		}
	}
}
