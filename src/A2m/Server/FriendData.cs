/*
 * One character on the friend or block list, read from a server dictionary; afterwards only the
 * online state, level and interaction status change, through FriendsHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A friend or blocked character as the server lists it.
	public class FriendData
	{
		private readonly int _charId;
		private readonly string _charName;
		private int _level;
		private bool _online;
		private bool _blocked;
		private int _interactionStatus;

		internal FriendData(IDictionary d, bool blocked)
		{
			_charId = Fields.Int(d, "id", -1);
			_charName = Fields.Str(d, "name");
			// Missing fields give id -1, level 1 and status 0; a blocked flag in the dictionary
			// wins over the one passed in.
			_level = Fields.Int(d, "level", 1);
			_online = Fields.Bool(d, "online");
			_blocked = Fields.Bool(d, "blocked", blocked);
			_interactionStatus = Fields.Int(d, "status");
		}

		public int GetCharId() { return _charId; }
		public string GetCharacName() { return _charName; }
		public int GetLevel() { return _level; }
		public bool IsOnline() { return _online; }
		public bool IsBlocked() { return _blocked; }
		public int GetInteractionStatus() { return _interactionStatus; }

		internal void SetOnline(bool online, int level)
		{
			_online = online;
			// A level of zero or less, as from an answer without one, keeps the known level.
			if (level > 0) _level = level;
		}

		internal void SetInteractionStatus(int interactionStatus)
		{
			_interactionStatus = interactionStatus;
		}
	}
}
