/*
 * Turns the server's character answers into events and sends the client's character requests. The
 * constructor ties each command to a handler; requests go out through Send, and answers come back
 * as Hashtables read through Fields into CharacterLightData or CharacterData before the matching
 * event fires, and only when it has subscribers. The local player's CharacterData, reached through
 * _client.ClientState.Player, is the shared state: several answers update it in place before
 * raising their event. ChooseCharacter must come before the character.data answer it expects,
 * since the _chosen flag it sets decides whether that answer builds a new SyncedPlayer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SmartFoxClientAPI.Data;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Characters of the account: list, create, select, delete, names, and the played character's data.
	public partial class CharacterInfoHandler : Handler
	{
		/// <summary>
		/// Keys of the external params answer are matched to these names by Enum.TryParse,
		/// case-sensitively, so UserID and UserId are distinct entries; a numeric key such as "9"
		/// also parses and maps to CharacterName.
		/// </summary>
		public enum ExternalProperties
		{
			A2MName = 0,
			AGE = 1,
			AccessID = 2,
			AccountID = 3,
			Affiliate = 4,
			AgentId = 5,
			AvatarID = 6,
			BIRTH_DATE = 7,
			CharacterID = 8,
			CharacterName = 9,
			DOB = 10,
			DOMESTICLANGUAGE = 11,
			EmailAddress = 12,
			ExternalId = 13,
			GUID = 14,
			Game = 15,
			GameType = 16,
			Gender = 17,
			GroupID = 18,
			IGA = 19,
			LOCALE = 20,
			LoginId = 21,
			MALE_FEMALE = 22,
			MagicAge = 23,
			NETWORK = 24,
			Name = 25,
			PARTNERID = 26,
			PLAYERID = 27,
			PUBLIC_ID = 28,
			PlayerId = 29,
			PlayerName = 30,
			RelayStatsClass = 31,
			RelayStatsRace = 32,
			SERVERTYPE = 33,
			Sex = 34,
			SubscriberId = 35,
			TRIBE_NAME = 36,
			TRIBE_NUMBER = 37,
			Tribe = 38,
			TribeId = 39,
			TribeName = 40,
			UID = 41,
			UPN = 42,
			USER_LEVEL = 43,
			UserClassID = 44,
			UserID = 45,
			UserId = 46,
			UserName = 47,
			VisitorName = 48,
			World = 49,
			WorldId = 50,
			Zone = 51,
			languageText = 52,
			Admin = 53,
			SubscriptionStatus = 54
		}
		/// <summary>
		/// Each event below is raised by the answer handler registered for it, after any local
		/// player data has been updated.
		/// </summary>
		public delegate void OnCharacterListDelegate(string proto, List<CharacterLightData> list);
		public delegate void OnCharacterDataDelegate(int userId, SyncedPlayer player, CharacterLightData characterLightData, string levelName);
		public delegate void OnCharacterDeleteDelegate();
		public delegate void OnCharacterDeleteFailedDelegate();
		public delegate void OnCharacterNameReservedDelegate();
		public delegate void OnNameReservationFailedDelegate(string reason, List<string[]> nameSuggestions);
		public delegate void OnRandomCharacterNameReceivedDelegate(string[] randomName);
		public delegate void OnLevelUpDelegate(LevelUpData levelUpData, int userID);
		public delegate void OnChangeAllegianceDelegate(TribeType newAllegiance, int userID);
		public delegate void OnUpdateCashDelegate(int cashAmount, int zenveLinAmount);
		public delegate void OnExternalParamsReceivedDelegate(Dictionary<ExternalProperties, string> externalProperties);
		public delegate void OnRegistrationUpdateDelegate(bool registered);
		public delegate void OnEwSubscriptionStatusChangeDelegate(bool subscriptionStatus);
		public delegate void OnGuestPassExpireDelegate(long expirationTime);
		public delegate void OnCraftDoneDelegate(int recipeId, int result);
		public delegate void OnEventCompletedDelegate(List<int> completedEvents);
		public delegate void OntRecipeListUpdateDelegate(Recipe newRecipe);
		public delegate void OnUpdateReputationDelegate(CharacterData character);
		public delegate void OnAssignBadgePointsDelegate(CharacterData characterData, bool auto);
		public delegate void OnChangeInvincibilityDelegate(bool invincibilityStatus);
		public delegate void OnLevelRewardUpgradeDelegate(int zenveLin);

		public event OnCharacterListDelegate OnCharacterList;
		public event OnCharacterDataDelegate OnCharacterData;
		public event OnCharacterDeleteDelegate OnCharacterDelete;
		public event OnCharacterDeleteFailedDelegate OnCharacterDeleteFailed;
		public event OnCharacterNameReservedDelegate OnCharacterNameReserved;
		public event OnNameReservationFailedDelegate OnNameReservationFailed;
		public event OnRandomCharacterNameReceivedDelegate OnRandomCharacterNameReceived;
		public event OnLevelUpDelegate OnLevelUp;
		public event OnChangeAllegianceDelegate OnChangeAllegiance;
		public event OnUpdateCashDelegate OnUpdateCash;
		public event OnExternalParamsReceivedDelegate OnExternalParamsReceived;
		public event OnRegistrationUpdateDelegate OnRegistrationUpdate;
		public event OnEwSubscriptionStatusChangeDelegate OnEwSubscriptionStatusChange;
		public event OnGuestPassExpireDelegate OnGuestPassExpire;
		public event OnCraftDoneDelegate OnCraftDone;
		public event OnEventCompletedDelegate OnEventCompleted;
		public event OntRecipeListUpdateDelegate OnRecipeListUpdate;
		public event OnUpdateReputationDelegate OnUpdateReputation;
		public event OnAssignBadgePointsDelegate OnAssignBadgePoints;
		public event OnChangeInvincibilityDelegate OnChangeInvincibility;
		public event OnLevelRewardUpgradeDelegate OnLevelRewardUpgrade;

		private bool _chosen;   // a character was chosen: the character.data that answers makes a new local player
		private readonly LocalizationHandler _localization;
		private readonly ItemHandler _items;

		/// <summary>
		/// Two commands share a handler: the create answer is read as a full character list. The
		/// inline handlers raise their event straight from one field and change no local state.
		/// </summary>
		public CharacterInfoHandler(GameClient client, LocalizationHandler localization, ItemHandler items) : base(client)
		{
			_localization = localization;
			_items = items;
			On(Commands.CharacterList, OnCharacterListAnswer);
			On(Commands.CharacterCreate, OnCharacterListAnswer);
			On(Commands.CharacterData, OnCharacterDataAnswer);
			On(Commands.CharacterDelete, OnCharacterDeleteAnswer);
			On(Commands.CharacterReserveName, OnReserveNameAnswer);
			On(Commands.CharacterRandomName, OnRandomNameAnswer);
			On(Commands.CharacterLevelUp, OnLevelUpAnswer);
			On(Commands.CharacterAllegiance, OnAllegianceAnswer);
			On(Commands.CharacterCash, OnCashAnswer);
			On(Commands.CharacterExternalParams, OnExternalParamsAnswer);
			On(Commands.CharacterRegistration, OnRegistrationAnswer);
			On(Commands.CharacterSubscription, data => { if (OnEwSubscriptionStatusChange != null) OnEwSubscriptionStatusChange(Fields.Bool(data, "subscribed")); });
			On(Commands.CharacterGuestPass, data => { if (OnGuestPassExpire != null) OnGuestPassExpire(Fields.Long(data, "expire")); });
			On(Commands.CharacterCraft, OnCraftAnswer);
			On(Commands.CharacterRecipeAdd, OnRecipeAddAnswer);
			On(Commands.CharacterEvents, data => { if (OnEventCompleted != null) OnEventCompleted(Fields.Ints(data, "events")); });
			On(Commands.CharacterReputation, OnReputationAnswer);
			On(Commands.CharacterTribes, OnTribesAnswer);
			On(Commands.CharacterInvincible, data => { if (OnChangeInvincibility != null) OnChangeInvincibility(Fields.Bool(data, "on")); });
			On(Commands.CharacterLevelReward, data => { if (OnLevelRewardUpgrade != null) OnLevelRewardUpgrade(Fields.Int(data, "zenveLin")); });
		}

		// Item side of the character (equipment, inventory, hotbar, recipes) and a recipe from its
		// data: written by the item side of the library.
		partial void ReadItems(CharacterLightData character, IDictionary d);
		/// <summary>
		/// If no part of the class implements these, calls to them do nothing: equipment is left
		/// empty and ReadRecipe leaves recipe null, so OnRecipeAddAnswer returns without adding.
		/// </summary>
		partial void ReadRecipe(IDictionary d, ref Recipe recipe);

		/// <summary>
		/// Null when there is no local player yet, so every caller checks it before writing.
		/// </summary>
		private CharacterData Player
		{
			get { return _client.ClientState.Player != null ? _client.ClientState.Player.Character : null; }
		}

		public void RequestCharacterList()
		{
			Send(Commands.CharacterList);
		}

		/// <summary>
		/// The three name parts are joined with no separator, nulls counting as empty: "Big", null,
		/// "Fox" gives "BigFox". Only when all three are empty is the template's Name used. Without
		/// a template the avatar is empty, the sex 0 and the customization an empty Hashtable. The
		/// answer comes back through OnCharacterListAnswer.
		/// </summary>
		public void CreateCharacter(string name1, string name2, string name3, CharacterLightData character, TribeType tribe)
		{
			string name = string.Concat(name1 ?? string.Empty, name2 ?? string.Empty, name3 ?? string.Empty);
			if (string.IsNullOrEmpty(name) && character != null)
			{
				name = character.Name;
			}
			Send(Commands.CharacterCreate, "name", name, "avatar", character != null ? character.Avatar : string.Empty,
				"tribe", (int)tribe, "sex", character != null ? character.Gender : 0,
				"custom", character != null ? character.Customization.ToData() : new Hashtable());
		}

		/// <summary>
		/// The flag is set before sending so that the character.data answer to this selection
		/// always builds a new SyncedPlayer instead of keeping the current one.
		/// </summary>
		public void ChooseCharacter(string name, TribeType tribe)
		{
			_chosen = true;
			Send(Commands.CharacterSelect, "name", name, "tribe", (int)tribe);
		}

		public void DeleteCharacter(string name)
		{
			Send(Commands.CharacterDelete, "name", name);
		}

		public void ReserveCharacterName(int gender, string[] nameParts)
		{
			// The parts are joined with no separator, as in CreateCharacter.
			Send(Commands.CharacterReserveName, "sex", gender, "name", string.Concat(nameParts));
		}

		public void GetRandomCharacterName(int gender)
		{
			Send(Commands.CharacterRandomName, "sex", gender);
		}

		public void ChangeAllegiance(TribeType tribe)
		{
			Send(Commands.CharacterAllegiance, "tribe", (int)tribe);
		}

		public void RefreshNcBalance()
		{
			Send(Commands.CharacterCash);
		}

		public void ChangeInvincibility(bool invincible)
		{
			Send(Commands.CharacterInvincible, "on", invincible);
		}

		public void GuestPassExpirePopupAnswer(bool becomeMember, bool guestPassEnding)
		{
			Send(Commands.CharacterGuestPassAnswer, "member", becomeMember, "ending", guestPassEnding);
		}

		public void CraftRecipe(int recipeId, int quantity)
		{
			Send(Commands.CharacterCraft, "recipeId", recipeId, "quantity", quantity);
		}

		/// <summary>
		/// The list goes out as an ArrayList copy; the caller's list is not changed.
		/// </summary>
		public void SaveEvent(List<int> completedEvents)
		{
			Send(Commands.CharacterEvents, "events", new ArrayList(completedEvents));
		}

		public void RemoveFreezingEffect()
		{
			Send(Commands.CharacterRemoveEffect, "effect", "freeze");
		}

		public void RemoveSpiderWebEffect()
		{
			Send(Commands.CharacterRemoveEffect, "effect", "spiderWeb");
		}

		// Rewards already granted by the server, shown at once on the client.
		public void ClientReputationUpdate(int reputation, int reputationForNextLevel)
		{
			// Both values replace the stored ones rather than add to them; nothing happens and no
			// event fires while there is no local player.
			CharacterData player = Player;
			if (player == null) return;
			player.Reputation = reputation;
			player.ReputationForNextLevel = reputationForNextLevel;
			if (OnUpdateReputation != null) OnUpdateReputation(player);
		}

		public void ClientCashUpdate(int cash)
		{
			CharacterData player = Player;
			if (player == null) return;
			// Cash is a delta here: 100 held plus 25 gives 125. ZenveLin is passed on unchanged.
			// OnCashAnswer, by contrast, sets absolute amounts.
			player.Cash += cash;
			if (OnUpdateCash != null) OnUpdateCash(player.Cash, player.ZenveLin);
		}

		public void DiscoverLeader(TribeType tribe)
		{
			Send(Commands.CharacterDiscoverLeader, "tribe", (int)tribe);
		}

		public void DiscoverStat(int stat)
		{
			CharacterData player = Player;
			// The stat is added locally only once, but the request is sent every time, even for a
			// stat already known or with no local player.
			if (player != null && !player.DiscoveredStats.Contains(stat)) player.DiscoveredStats.Add(stat);
			Send(Commands.CharacterDiscoverStat, "stat", stat);
		}

		public void SendAcknowledgeTribeDiscovered(TribeType tribe)
		{
			CharacterData player = Player;
			// Only a tribe already in TribesDiscovered is marked acknowledged; the request is sent
			// either way.
			if (player != null && player.TribesDiscovered.ContainsKey(tribe)) player.TribesDiscovered[tribe] = false;
			Send(Commands.CharacterAcknowledgeTribe, "tribe", (int)tribe);
		}

		public void SendAssignBadges(Dictionary<TribeType, TribeData> badges)
		{
			// One entry per tribe with its badge points; an empty dictionary sends an empty list.
			ArrayList list = new ArrayList();
			foreach (KeyValuePair<TribeType, TribeData> tribeBadges in badges)
			{
				Hashtable entry = new Hashtable();
				entry["tribe"] = (int)tribeBadges.Key;
				entry["badges"] = tribeBadges.Value.BadgePoints;
				list.Add(entry);
			}
			Send(Commands.CharacterAssignBadges, "badges", list);
		}

		public void ShowPopupWarning(string setting, bool show)
		{
			Send(Commands.CharacterSetting, "key", setting, "value", show);
		}

		public void UpdateLastAutoPopupClick(int eventId)
		{
			Send(Commands.CharacterAutoPopupClick, "event", eventId);
		}

		private void OnRegistrationAnswer(Hashtable data)
		{
			// The flag is stored on the local player when there is one, and the event fires either
			// way.
			bool registered = Fields.Bool(data, "registered");
			if (Player != null) Player.Registered = registered;
			if (OnRegistrationUpdate != null) OnRegistrationUpdate(registered);
		}

		private void OnCraftAnswer(Hashtable data)
		{
			// A missing recipeId comes through as -1.
			if (OnCraftDone != null) OnCraftDone(Fields.Int(data, "recipeId", -1), Fields.Int(data, "result"));
		}

		private void OnRecipeAddAnswer(Hashtable data)
		{
			// recipe starts null so that an answer ReadRecipe cannot read leaves nothing added and
			// no event raised.
			Recipe recipe = null;
			ReadRecipe(Fields.Obj(data, "recipe"), ref recipe);
			if (recipe == null) return;
			if (Player != null) Player.RecipeList.List.Add(recipe);
			if (OnRecipeListUpdate != null) OnRecipeListUpdate(recipe);
		}

		private void OnReputationAnswer(Hashtable data)
		{
			CharacterData player = Player;
			if (player == null) return;
			// Each field missing from the answer keeps the player's current value; the event fires
			// after all three are set.
			player.Reputation = Fields.Int(data, "xp", player.Reputation);
			player.ReputationForCurrentLevel = Fields.Int(data, "xpLevel", player.ReputationForCurrentLevel);
			player.ReputationForNextLevel = Fields.Int(data, "xpNext", player.ReputationForNextLevel);
			if (OnUpdateReputation != null) OnUpdateReputation(player);
		}

		private void OnTribesAnswer(Hashtable data)
		{
			CharacterData player = Player;
			if (player == null) return;
			// The badge event gets the whole player after ReadTribes has updated it; "auto" is
			// passed along as read.
			player.ReadTribes(data);
			if (OnAssignBadgePoints != null) OnAssignBadgePoints(player, Fields.Bool(data, "auto"));
		}

		private void OnCharacterListAnswer(Hashtable data)
		{
			List<CharacterLightData> list = new List<CharacterLightData>();
			// Each entry is read into its own CharacterLightData, items included, in the server's
			// order; the protocol string goes with the list.
			foreach (IDictionary d in Fields.Objs(data, "characters"))
			{
				CharacterLightData light = new CharacterLightData(d);
				ReadItems(light, d);
				list.Add(light);
			}
			if (OnCharacterList != null)
			{
				OnCharacterList(Fields.Str(data, "proto"), list);
			}
		}

		private void OnCharacterDataAnswer(Hashtable data)
		{
			// A missing user field means the answer is about the local player.
			int userId = Fields.Int(data, "user", _client.myUserId);
			IDictionary d = Fields.Obj(data, "character");
			SyncedPlayer player = null;
			CharacterLightData light;
			if (userId == _client.myUserId)
			{
				// A fresh CharacterData is always built from the data; it is what the event
				// receives as light data, even when the current player object is kept.
				CharacterData character = new CharacterData(d);
				// The local player stays one object for its chosen character: the level's character.data of it keeps the one the game
				// holds (CharacterInfosManager takes the first), so its group, friends and inventory are read where they are set.
				SyncedPlayer current = _client.ClientState.Player;
				// The current player is kept only when no selection is pending and the names
				// match: with _chosen false and "Fox" both held and received, current stays; after
				// ChooseCharacter a new SyncedPlayer always replaces it.
				player = !_chosen && current != null && current.Character.Name == character.Name ? current : new SyncedPlayer(new User(userId, _client.myUserName), character);
				if (player == current)
				{
					current.Character.Read(d);   // the kept one takes the new data (its spawn position in the level first)
				}
				// The flag is cleared after any own character.data answer, so only the first
				// answer after ChooseCharacter forces a new player.
				_chosen = false;
				_client.ClientState.Player = player;
				light = character;
			}
			else
			{
				// For another user no SyncedPlayer is made, so the event receives null for player.
				light = new CharacterLightData(d);
			}
			ReadItems(light, d);
			if (OnCharacterData != null)
			{
				OnCharacterData(userId, player, light, Fields.Str(data, "level"));
			}
		}

		private void OnCharacterDeleteAnswer(Hashtable data)
		{
			// Success is a null or empty error; the failure event carries no reason.
			if (string.IsNullOrEmpty(Fields.Error(data)))
			{
				if (OnCharacterDelete != null) OnCharacterDelete();
			}
			else if (OnCharacterDeleteFailed != null)
			{
				OnCharacterDeleteFailed();
			}
		}

		private void OnReserveNameAnswer(Hashtable data)
		{
			string error = Fields.Error(data);
			if (string.IsNullOrEmpty(error))
			{
				if (OnCharacterNameReserved != null) OnCharacterNameReserved();
				return;
			}
			// Each suggestion is either a list of name parts or a single value: ["Big","Fox"]
			// becomes {"Big","Fox"}, and "BigFox" becomes {"BigFox"}.
			List<string[]> suggestions = new List<string[]>();
			foreach (object o in Fields.List(data, "suggestions"))
			{
				IList parts = o as IList;
				string[] name = new string[parts != null ? parts.Count : 1];
				for (int i = 0; i < name.Length; i++) name[i] = Convert.ToString(parts != null ? parts[i] : o);
				suggestions.Add(name);
			}
			if (OnNameReservationFailed != null) OnNameReservationFailed(error, suggestions);
		}

		private void OnRandomNameAnswer(Hashtable data)
		{
			List<string> parts = Fields.Strs(data, "parts");
			// When the answer has no parts, the whole name becomes a one-element array.
			if (parts.Count == 0) parts.Add(Fields.Str(data, "name"));
			if (OnRandomCharacterNameReceived != null) OnRandomCharacterNameReceived(parts.ToArray());
		}

		private void OnLevelUpAnswer(Hashtable data)
		{
			// Without a user field, the level up here and the allegiance change below are taken as
			// the local player's.
			if (OnLevelUp != null) OnLevelUp(new LevelUpData(data), Fields.Int(data, "user", _client.myUserId));
		}

		private void OnAllegianceAnswer(Hashtable data)
		{
			if (OnChangeAllegiance != null) OnChangeAllegiance(Fields.Enum<TribeType>(data, "tribe"), Fields.Int(data, "user", _client.myUserId));
		}

		private void OnCashAnswer(Hashtable data)
		{
			// Both amounts replace the stored ones, and the event fires even when there is no
			// local player to store them on.
			int cash = Fields.Int(data, "cash");
			int nc = Fields.Int(data, "nc");
			SyncedPlayer player = _client.ClientState.Player;
			if (player != null && player.Character != null)
			{
				player.Character.Cash = cash;
				player.Character.ZenveLin = nc;
			}
			if (OnUpdateCash != null) OnUpdateCash(cash, nc);
		}

		private void OnExternalParamsAnswer(Hashtable data)
		{
			// Keys that name no ExternalProperties value are dropped, a later key parsing to the
			// same value overwrites the earlier one, and a missing params object still raises the
			// event with an empty dictionary.
			Dictionary<ExternalProperties, string> properties = new Dictionary<ExternalProperties, string>();
			IDictionary p = Fields.Obj(data, "params");
			if (p != null)
			{
				foreach (DictionaryEntry e in p)
				{
					ExternalProperties key;
					if (Enum.TryParse(Convert.ToString(e.Key), out key)) properties[key] = Convert.ToString(e.Value);
				}
			}
			if (OnExternalParamsReceived != null) OnExternalParamsReceived(properties);
		}
	}
}
