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
		public string TotalPopulation;
		public string CountFriends;
		public string CountGroup;

		internal RoomInstanceInfo(IDictionary d)
		{
			LevelName = Fields.Str(d, "level");
			HostId = Fields.Int(d, "hostId");
			RoomName = Fields.Str(d, "room");
			TotalPopulation = Fields.Str(d, "population");
			CountFriends = Fields.Str(d, "friends");
			CountGroup = Fields.Str(d, "group");
		}
	}
}
