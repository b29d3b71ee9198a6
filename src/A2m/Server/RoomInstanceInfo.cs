using System;
using System.Collections;

namespace A2m.Server
{
	// One instance (shard) of a level: where it runs and who is in it.
	// Data: {level:s, hostId:i, room:s, population:i, friends:i, group:i}
	public class RoomInstanceInfo
	{
		public string LevelName;
		public int HostId;
		public string RoomName;
		public int TotalPopulation;
		public int CountFriends;
		public int CountGroup;

		internal RoomInstanceInfo(IDictionary d)
		{
			LevelName = Fields.Str(d, "level");
			HostId = Fields.Int(d, "hostId");
			RoomName = Fields.Str(d, "room");
			TotalPopulation = Fields.Int(d, "population");
			CountFriends = Fields.Int(d, "friends");
			CountGroup = Fields.Int(d, "group");
		}
	}
}
