using System;
using SmartFoxClientAPI.Data;

namespace A2m.Server
{
	// The local player: the server user and the character played.
	public class SyncedPlayer
	{
		public User User;
		public CharacterData Character;

		public SyncedPlayer(User user, CharacterData character)
		{
			User = user;
			Character = character;
		}
	}
}
