/*
 * Holds client-side character state: avatar data by name, a map from user id to name, the local
 * player, the pet profile and completed event ids. The constructor subscribes to character, pet
 * and level events, and Dispose removes the same handlers, so an instance keeps receiving events
 * until it is disposed. Pet energy regenerates over time: SetNextPetRegainEnergy schedules the
 * next tick, UpdatePetEnergyRegain adds one point when it is due, and SetPetEnergy clamps every
 * write to the current maximum.
 */
using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

public class CharacterInfosManager : IDisposable
{
	public Dictionary<string, CharacterLightData> AvatarsInfos = new Dictionary<string, CharacterLightData>();
	public Dictionary<int, string> UserIds = new Dictionary<int, string>();
	public SyncedPlayer PlayerInfos;
	public PetProfile PetProfile;
	public List<int> CompletedEvents = new List<int>();
	public bool autoMode;
	private bool _characterDataReceived;
	/// <summary>
	/// Time.time at which the next regen point is due; 0 means nothing is scheduled.
	/// </summary>
	private float _NextPetEnergyRegainTick;

	public int PetMaximumEnergy
	{
		get
		{
			int result = 0;
			if (GameGlobals.CharacterInfos != null && GameGlobals.CharacterInfos.PlayerInfos != null)
			{
				// The 0.01 protects the int cast from float error, e.g. 9.9999 becomes 10 instead
				// of 9. With no player the result is 0.
				result = (int)(GameFlow.StatisticData.GetValue(ItemEffectType.MaximumPetEnergyCount, WorldStatisticsGroup.Level, GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel) + 0.01f);
			}
			return result;
		}
	}

	public int PetAbilityCost
	{
		get
		{
			int result = 0;
			int petMaximumEnergy = PetMaximumEnergy;
			if (GameGlobals.CharacterInfos != null && GameGlobals.CharacterInfos.PetProfile != null)
			{
				PetDefines.PetAbilityParams abilityData = GameFlow.PetAbilitiesXML.GetAbilityData(GameGlobals.CharacterInfos.PetProfile.getItemId());
				if (abilityData != null && petMaximumEnergy != 0)
				{
					// E.g. a maximum of 10 and a UseCount of 3 give 3.33, rounded to 3. The result
					// stays 0 without a profile, without ability data, or with a maximum of 0.
					result = Mathf.RoundToInt((float)petMaximumEnergy / abilityData.UseCount);
				}
			}
			return result;
		}
	}

	public CharacterInfosManager()
	{
		GameGlobals.CharacterHandler.OnCharacterData += OnCharacterData;
		GameGlobals.CharacterHandler.OnEventCompleted += OnEventCompleted;
		GameGlobals.PetHandler.OnPetProfile += OnPetProfile;
		GameGlobals.PetHandler.OnPetSetEnergy += OnPetSetEnergy;
		GameGlobals.PetHandler.OnEquipedPet += OnEquipedPet;
		GameGlobals.PetHandler.OnPetOutOfEnergy += OnPetOutOfEnergy;
		GameGlobals.PetHandler.OnUpdatePetMode += OnUpdatePetMode;
		GameFlow.OnLoadLevel += OnLoadLevel;
		GameFlow.LevelUpUpdated += LevelUpUpdated;
	}

	public void Dispose()
	{
		GameGlobals.CharacterHandler.OnCharacterData -= OnCharacterData;
		GameGlobals.CharacterHandler.OnEventCompleted -= OnEventCompleted;
		GameGlobals.PetHandler.OnPetProfile -= OnPetProfile;
		GameGlobals.PetHandler.OnPetSetEnergy -= OnPetSetEnergy;
		GameGlobals.PetHandler.OnEquipedPet -= OnEquipedPet;
		GameGlobals.PetHandler.OnPetOutOfEnergy -= OnPetOutOfEnergy;
		GameGlobals.PetHandler.OnUpdatePetMode -= OnUpdatePetMode;
		GameFlow.OnLoadLevel -= OnLoadLevel;
		GameFlow.LevelUpUpdated -= LevelUpUpdated;
	}

	private void OnCharacterData(int userId, SyncedPlayer player, CharacterLightData characterLightData, string levelName)
	{
		if (characterLightData != null)
		{
			UserIds[userId] = characterLightData.Name;
			AvatarsInfos[characterLightData.Name] = characterLightData;
		}
		// Only the first non-null player is kept as PlayerInfos; later player data is ignored.
		// Free chat needs ChatLevel 2 or more.
		if (player != null && !_characterDataReceived)
		{
			_characterDataReceived = true;
			PlayerInfos = player;
			if (GameFlow.ChatManager != null)
			{
				GameFlow.ChatManager.FreeChatActive = PlayerInfos.Character.ChatLevel >= 2;
				LogFacade.debug(LogFacade.Context.CharacterInfosManager, "ChatLevel is :" + PlayerInfos.Character.ChatLevel + " Is FreeChatActive? :" + GameFlow.ChatManager.FreeChatActive);
			}
			LocalPlayerSessionRegister.GetInstance().RecordPlayerSessionVisit();
			LocalPlayerSessionRegister.GetInstance().RecordPlayerNonMemberSessionVisit();
		}
	}

	private void OnUpdatePetMode(int userID, bool autoMode)
	{
		// Requires PlayerInfos to have been received already.
		if (PlayerInfos.User.GetId() == userID)
		{
			PlayerInfos.Character.PetAutonomous = autoMode;
			SlaveController slaveController = GetSlaveController(userID);
			if (slaveController != null)
			{
				slaveController.UpdatePetMode();
			}
		}
	}

	private void OnEquipedPet(int userID, int itemId, bool equip)
	{
		if (UserIds.ContainsKey(userID))
		{
			// Unequipping stores -1. Unknown user ids skip this step but still reach the slave
			// controller.
			AvatarsInfos[UserIds[userID]].PetItemId = ((!equip) ? (-1) : itemId);
		}
		SlaveController slaveController = GetSlaveController(userID);
		if (slaveController != null)
		{
			slaveController.OnEquipedPet(userID, itemId, equip);
		}
	}

	private void OnPetOutOfEnergy(int userID)
	{
		SlaveController slaveController = GetSlaveController(userID);
		if (slaveController != null)
		{
			slaveController.OnPetOutOfEnergy(userID);
		}
	}

	/// <summary>
	/// Returns null when there is no room manager or the user has no avatar in the room.
	/// </summary>
	private SlaveController GetSlaveController(int userID)
	{
		SlaveController result = null;
		if (GameFlow.RoomManager != null && GameFlow.RoomManager.Avatars.ContainsKey(userID))
		{
			result = GameFlow.RoomManager.Avatars[userID].GetComponent<SlaveController>();
		}
		return result;
	}

	public void OnPetSetEnergy(int userID, int petCurrentEnergy)
	{
		// A value from the server restarts the interval, so the next point comes a full interval
		// later.
		SetNextPetRegainEnergy(0f);
		SetPetEnergy(petCurrentEnergy);
	}

	public void OnPetProfile(int userId, PetProfile petProfile)
	{
		PetProfile = petProfile;
		SetNextPetRegainEnergy(0f);
	}

	private void LevelUpUpdated(bool mainPlayer, LevelUpData levelUpData)
	{
		if (mainPlayer)
		{
			SetNextPetRegainEnergy(0f);
			// Refills the pet to the maximum for the new level.
			SetPetEnergy(PetMaximumEnergy);
			Analytics.Avatar.LevelUp(levelUpData);
		}
	}

	private void SetNextPetRegainEnergy(float deltaTime)
	{
		if (PetProfile != null)
		{
			int petMaximumEnergy = PetMaximumEnergy;
			// A maximum of 0 leaves the tick unscheduled, so UpdatePetEnergyRegain tries again on
			// each call.
			if (petMaximumEnergy != 0)
			{
				float globalStat = GameFlow.StatisticData.GetGlobalStat(Globals.PetRegainTime);
				// E.g. a stat of 30 and a maximum of 10 give 30 * 60 / 10 = 180 per point.
				// Subtracting deltaTime carries any overshoot into the next interval.
				float secondsPerPoint = globalStat * 60f / petMaximumEnergy;
				_NextPetEnergyRegainTick = Time.time + secondsPerPoint - deltaTime;
			}
			else
			{
				_NextPetEnergyRegainTick = 0f;
			}
		}
	}

	public void UpdatePetEnergyRegain()
	{
		if (PetProfile != null)
		{
			if (_NextPetEnergyRegainTick == 0f)
			{
				SetNextPetRegainEnergy(0f);
			}
			else if (Time.time >= _NextPetEnergyRegainTick)
			{
				float deltaTime = Time.time - _NextPetEnergyRegainTick;
				SetNextPetRegainEnergy(deltaTime);
				SetPetEnergy(PetProfile.getEnergy() + 1);
			}
		}
	}

	public void SetPetEnergy(int energy)
	{
		if (PetProfile != null)
		{
			// With a maximum of 0, the energy is forced to 0.
			PetProfile.setEnergy(Mathf.Clamp(energy, 0, PetMaximumEnergy));
		}
	}

	/// <summary>
	/// Merges ids and skips duplicates; OnEventCompleted instead replaces the whole list with the
	/// one it receives.
	/// </summary>
	public void UpdateCompletedEventList(List<int> completedEventIds)
	{
		foreach (int completedEventId in completedEventIds)
		{
			if (!CompletedEvents.Contains(completedEventId))
			{
				CompletedEvents.Add(completedEventId);
			}
		}
	}

	public bool IsEventCompleted(int eventId)
	{
		return CompletedEvents.Contains(eventId);
	}

	private void OnEventCompleted(List<int> completedEvents)
	{
		CompletedEvents = completedEvents;
	}

	private void OnLoadLevel(string levelName)
	{
		// Keys are copied first, because removing from a dictionary while enumerating it throws.
		// Every avatar except the local player is dropped, along with only the first user id
		// mapped to that name.
		List<string> avatarNames = new List<string>();
		avatarNames.AddRange(AvatarsInfos.Keys);
		for (int i = 0; i < avatarNames.Count; i++)
		{
			if (PlayerInfos == null || avatarNames[i] != PlayerInfos.Character.Name)
			{
				AvatarsInfos.Remove(avatarNames[i]);
				int userIdToRemove = -1;
				foreach (int key in UserIds.Keys)
				{
					if (UserIds[key] == avatarNames[i])
					{
						userIdToRemove = key;
						break;
					}
				}
				if (userIdToRemove != -1)
				{
					UserIds.Remove(userIdToRemove);
				}
			}
		}
	}

	public bool HasLevelNeeded(ItemDescription item)
	{
		return HasLevelNeeded(item.LevelRequired);
	}

	public bool HasLevelNeeded(int levelRequired)
	{
		return GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel >= levelRequired;
	}

	/// <summary>
	/// Checks the inventory count first, then the equipped slots by prefab name.
	/// </summary>
	public bool HasItem(ItemDescription item)
	{
		int itemCountFromInventory = GameFlow.InventoryManager.GetItemCountFromInventory(item.PrefabName);
		if (itemCountFromInventory > 0)
		{
			return true;
		}
		return HasItemInEquipment(item.PrefabName);
	}

	public bool HasItemInEquipment(string prefabName)
	{
		CharacterData character = PlayerInfos.Character;
		foreach (ItemDescription equippedItem in character.Equipment.EquipedItems.Values)
		{
			if (equippedItem != null && equippedItem.PrefabName == prefabName)
			{
				return true;
			}
		}
		return false;
	}
}
