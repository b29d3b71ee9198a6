using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// The player's group (party): its leader and its members by character name, the player included.
	public class Group
	{
		private readonly string _leaderCharName;
		private readonly Dictionary<string, GroupMember> _members = new Dictionary<string, GroupMember>();

		// previous: the group before this update, whose members keep their bound user ids.
		internal Group(IDictionary d, Group previous)
		{
			_leaderCharName = Fields.Str(d, "leader");
			foreach (IDictionary m in Fields.Objs(d, "members"))
			{
				GroupMember member = new GroupMember(Fields.Str(m, "name"), Fields.Int(m, "level", -1), Fields.Str(m, "levelName"), Fields.Str(m, "room"));
				GroupMember old = previous != null ? previous.GetGroupMemberByCharName(member.CharacterName) : null;
				if (old != null) member.UserId = old.UserId;
				_members[member.CharacterName] = member;
			}
		}

		public string GetLeaderCharName()
		{
			return _leaderCharName;
		}

		public Dictionary<string, GroupMember> GetGroupMembers()
		{
			return _members;
		}

		public GroupMember GetGroupMemberByCharName(string characterName)
		{
			GroupMember member;
			return characterName != null && _members.TryGetValue(characterName, out member) ? member : null;
		}
	}
}
