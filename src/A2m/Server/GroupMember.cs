using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A member of the player's group: its level, where it plays, and its user id once it is in the
	// same room (-1 until then).
	public class GroupMember
	{
		public string CharacterName;
		public int Level;
		public string LevelName;
		public string RoomName;
		public int UserId = -1;

		public GroupMember(string characterName, int level, string levelName, string roomName)
		{
			CharacterName = characterName ?? string.Empty;
			Level = level;
			LevelName = levelName ?? string.Empty;
			RoomName = roomName ?? string.Empty;
		}
	}
}
