using UnityEngine;
using A2m.Server;

/// <summary>
/// Keeps counters and the last pet selection in PlayerPrefs. Each key is built by filling a format
/// template with the account or character tag and, for popups and levels, the given name. The same
/// name therefore always maps to the same counter.
/// </summary>
public class LocalPlayerSessionRegister
	{
		// keep a instance to be accessed as a Singletone
		static LocalPlayerSessionRegister _instance;

		// keyname for session visits
		static string PLAYER_NUMBER_OF_LOCAL_GAME_SESSIONS = "game.session.number.{0}";

		// keyname for non member session visits
		static string PLAYER_NUMBER_OF_NONMEMBER_SESSIONS = "game.session.nonmember.number.{0}";

		// keyname for interacted popups
		static string LOCAL_PLAYER_POPUP_INTERACTION = "game.user.{0}.popup.{1}.interactions";

		// keyname for last used pet item Ids
		static string LOCAL_PLAYER_PET_BATTLE_SELECTED_PETS = "game.player.{0}.petItemIds";

		// keyname for the number of visits to each level by the logged in User
		static string LOCAL_PLAYER_NUMBER_OF_VISITS_LEVEL_USER = "game.player.{0}.levelName.{1}";
		
		/// <summary>
		/// Singletone access
		/// </summary>
		/// <returns></returns>
		public static LocalPlayerSessionRegister GetInstance ()
		{
			// Created on first request. All callers share this one instance, which holds no state
			// of its own beyond the key templates.
			if (_instance == null) {
			_instance= new LocalPlayerSessionRegister();
			}

			return _instance;		
		}

		/// <summary>
		/// Record a player visit to the game
		/// </summary>
		public void RecordPlayerSessionVisit()
		{
			// create string with account tag
			string key = string.Format(PLAYER_NUMBER_OF_LOCAL_GAME_SESSIONS, GetPlayerPrefsAccountTag());

			// store value
			IncrementSessionIntValueForKey (key);
		}	
		
		/// <summary>
		/// Get total number of session visits
		/// </summary>
		/// <returns></returns>
		public int GetTotalSessionVisits()
		{
			// create string with account tag
			string key = string.Format(PLAYER_NUMBER_OF_LOCAL_GAME_SESSIONS, GetPlayerPrefsAccountTag());
			return GetIntValueForKey (key);
		}
		
		/// <summary>
		/// Record a player visit to the game as a non-member
		/// </summary>
		public void RecordPlayerNonMemberSessionVisit()
		{
			// Only non-subscribers are counted here; for subscribers the call does nothing and the
			// stored count stays as it was.
			if (GameFlow.Subscribe == false) {
				// create string with account tag
				string key = string.Format (PLAYER_NUMBER_OF_NONMEMBER_SESSIONS, GetPlayerPrefsAccountTag ());
				
				// store value
				IncrementSessionIntValueForKey (key);
			}
		}	
		
		/// <summary>
		/// Get total number of non member session visits
		/// </summary>
		/// <returns></returns>
		public int GetTotalNonMemberSessionVisits()
		{
			// create string with account tag
			string key = string.Format(PLAYER_NUMBER_OF_NONMEMBER_SESSIONS, GetPlayerPrefsAccountTag()) ;
			return GetIntValueForKey (key);
		}
		
		/// <summary>
		/// Records an interaction with a named popup
		/// </summary>
		/// <param name="popupName"></param>
		public void RecordPopupInteraction(string popupName)
		{
			// create key
			string key = string.Format(LOCAL_PLAYER_POPUP_INTERACTION, GetPlayerPrefsAccountTag(), popupName);
			
			// store value
			IncrementSessionIntValueForKey (key);			
		}
		
		/// <summary>
		/// Gets the number of interactions.
		/// </summary>
		/// <returns>The number of interactions.</returns>
		/// <param name="popupName">Popup name.</param>
		public int GetNumberOfPopupInteractions(string popupName)
		{
			// create key
			string key = string.Format(LOCAL_PLAYER_POPUP_INTERACTION, GetPlayerPrefsAccountTag(), popupName);
			
			// get value
			return GetIntValueForKey (key);						
		}
		
		/// <summary>
		/// Records the pet battle pet ids that were used.
		/// </summary>
		/// <param name="petItemIds">Pet item identifiers.</param>
		public void RecordPetBattlePetsSelected(string petItemIds)
		{
			// create key
			string key = string.Format(LOCAL_PLAYER_PET_BATTLE_SELECTED_PETS, GetPlayerPrefsCharacterNameTag());
			
			// store value
			SetSessionStringValueForKey (key, petItemIds);						
		}
		
		/// <summary>
		/// Gets the pet battle pet identifiers.
		/// </summary>
		/// <returns>The pet battle pet identifiers.</returns>
		public string GetPetBattlePetsSelected()
		{
			// create key
			string key = string.Format(LOCAL_PLAYER_PET_BATTLE_SELECTED_PETS, GetPlayerPrefsCharacterNameTag());
			
			// get value
			return GetSessionStringValueForKey (key);						
		}
		
		/// <summary>
		/// Records the number of times a user has visited a top-level level.
		/// </summary>
		/// <param name="levelName">Level name.</param>
		public void RecordNumberOfVisitsInLevel(string levelName)
		{
			// create key
			string key = string.Format(LOCAL_PLAYER_NUMBER_OF_VISITS_LEVEL_USER, GetPlayerPrefsAccountTag (), levelName);
			
			// store value
			IncrementSessionIntValueForKey (key);						
		}
	
		/// <summary>
		/// Retrieves the number of times a user has visited a top-level level.
		/// </summary>
		/// <returns>The number of visits.</returns>
		public int GetNumberOfVisitsInLevel(string levelName)
		{
			// create key
			string key = string.Format(LOCAL_PLAYER_NUMBER_OF_VISITS_LEVEL_USER, GetPlayerPrefsAccountTag (), levelName);
			
			// get value
			return GetIntValueForKey (key);						
		}
	
	/// <summary>
	/// Increments the value of a game session key
	/// </summary>
	/// <param name="key">Key name.</param>
	void IncrementSessionIntValueForKey (string key)
	{
		int value = GetIntValueForKey (key);
		// The counter saturates instead of wrapping: a value already at int.MaxValue (2147483647)
		// is stored again unchanged rather than overflowing to a negative number.
		if (value < int.MaxValue) {
			value++;
		}
		PlayerPrefs.SetInt (key, value);
	}
	
	/// <summary>
	/// Sets the value of a game session key
	/// </summary>
	/// <param name="key">Key name.</param>
		void SetSessionStringValueForKey (string key, string value)
		{
			PlayerPrefs.SetString (key, value);
		}
		
		/// <summary>
		/// Gets the value of a game session key
		/// </summary>
		/// <returns>The stored string, or an empty string.</returns>
		/// <param name="key">Key name.</param>
		string GetSessionStringValueForKey (string key)
		{
			// An empty string means no pets were recorded for the current character tag.
			return PlayerPrefs.GetString (key, string.Empty);
		}
		
		/// <summary>
		/// Get value for a key
		/// </summary>
		/// <returns>The stored value, or 0.</returns>
		/// <param name="key">Key name.</param>
		int GetIntValueForKey (string key)
		{
			int value = 0;
			// A key that was never written reads as 0, so the first increment stores 1.
			if (PlayerPrefs.HasKey (key)) {
				value = PlayerPrefs.GetInt (key);
			}

			return value;
		}
		
		/// <summary>
		/// Generates a PlayerPrefs safe account string to be added to PlayerPrefs string keynames to be unique to a player
		/// </summary>
		/// <returns>The player prefs account tag.</returns>
		string GetPlayerPrefsAccountTag()
		{
			// Until both CharacterInfos and PlayerInfos are set, every counter is keyed with
			// "account", so all such visits share one set of counters. For example, the session
			// key becomes "game.session.number.account". These counts are never merged into the
			// named account's keys later.
			string accountTag = "account";
			if (GameGlobals.CharacterInfos != null && GameGlobals.CharacterInfos.PlayerInfos != null) {
				accountTag = GameGlobals.CharacterInfos.PlayerInfos.User.GetName ();
			}
			return accountTag;				
		}

		/// <summary>
		/// Generates a PlayerPrefs safe character name string to be added to PlayerPrefs string keynames to be unique to a character.
		/// </summary>
		/// <returns>The player prefs character name tag.</returns>
		string GetPlayerPrefsCharacterNameTag()
		{
			// Pet selections are kept per character name rather than per account. They fall back
			// to the shared "monkey" tag while character data is missing.
			string monkey = "monkey";
			if (GameGlobals.CharacterInfos != null && GameGlobals.CharacterInfos.PlayerInfos != null) {
				monkey = ((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).Name;
			}
			return monkey;				
		}
	}
