/*
 * Turns the server's pet messages into events and sends the two pet requests, the daily boost
 * check and the mode toggle. Every answer names its user through User, so one handler serves both
 * the local character's pet and other players' pets. Only the mode answer also changes local
 * state: it writes the autonomous flag into the local player's character before listeners hear of
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The characters' pets: profile, energy, equipping and the autonomous mode.
	public class PetHandler : Handler
	{
		public delegate void OnPetProfileDelegate(int userId, PetProfile petProfile);
		public delegate void OnPetSetEnergyDelegate(int userId, int petCurrentEnergy);
		public delegate void OnEquipedPetDelegate(int userId, int itemId, bool equip);
		public delegate void OnPetOutOfEnergyDelegate(int userId);
		public delegate void OnUpdatePetModeDelegate(int userId, bool autoMode);

		public event OnPetProfileDelegate OnPetProfile;
		public event OnPetSetEnergyDelegate OnPetSetEnergy;
		public event OnEquipedPetDelegate OnEquipedPet;
		public event OnPetOutOfEnergyDelegate OnPetOutOfEnergy;
		public event OnUpdatePetModeDelegate OnUpdatePetMode;

		public PetHandler(GameClient client) : base(client)
		{
			On(Commands.PetProfile, data => { if (OnPetProfile != null) OnPetProfile(User(data), new PetProfile(data)); });
			On(Commands.PetEnergy, data => { if (OnPetSetEnergy != null) OnPetSetEnergy(User(data), Fields.Int(data, "energy")); });
			On(Commands.PetEquip, data => { if (OnEquipedPet != null) OnEquipedPet(User(data), Fields.Int(data, "itemId", -1), Fields.Bool(data, "equip")); });
			On(Commands.PetOutOfEnergy, data => { if (OnPetOutOfEnergy != null) OnPetOutOfEnergy(User(data)); });
			On(Commands.PetMode, OnPetModeAnswer);
		}

		/// <summary>
		/// Reads the "user" field with the local user's id passed as the fallback, so answers that
		/// leave it out are taken as being about the local player.
		/// </summary>
		private int User(Hashtable data)
		{
			return Fields.Int(data, "user", _client.myUserId);
		}

		public void CheckPetDailyBoost()
		{
			Send(Commands.PetDailyBoost);
		}

		public void RequestPetModeToggle()
		{
			Send(Commands.PetMode);
		}

		private void OnPetModeAnswer(Hashtable data)
		{
			int user = User(data);
			bool auto = Fields.Bool(data, "auto");
			SyncedPlayer player = _client.ClientState.Player;
			// Only the local character is changed, and only once both the player and its character
			// exist. The event fires after the change, so a listener that reads PetAutonomous
			// already sees the new value.
			if (user == _client.myUserId && player != null && player.Character != null) player.Character.PetAutonomous = auto;
			if (OnUpdatePetMode != null) OnUpdatePetMode(user, auto);
		}
	}
}
