/*
 * Extends CharacterLightData with the fields only the owner receives, and fills them from a server
 * dictionary. The dictionary constructor calls Read, which reads the base fields first and then
 * reads each field by its key. A second Read replaces the lists and maps instead of merging into
 * them. ReadTribes can also run on its own for a partial update; it changes badge points and
 * tribes only when those keys are present.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// The played character's full data, as only its owner receives it.
	public partial class CharacterData : CharacterLightData
	{
		public int Cash;
		public int ZenveLin;
		public int Reputation;
		public int ChatLevel;
		public bool PetAutonomous;
		public int ActiveQuestId;
		public float SpawnPositionX;
		public float SpawnPositionY;
		public bool SpawnOnBackPlane;
		public List<int> DiscoveredStats = new List<int>();
		public int ReputationForCurrentLevel;
		public int ReputationForNextLevel;
		public int AbilityPower;
		public bool ShouldExpireGuestPass;
		public ResistanceData Resistances = new ResistanceData();
		// Tribes met so far; true while the discovery is not yet acknowledged (shown as new).
		public Dictionary<TribeType, bool> TribesDiscovered = new Dictionary<TribeType, bool>();
		public Dictionary<int, int> IdolCountPerLevel = new Dictionary<int, int>();
		public List<QuestStatus> QuestLog = new List<QuestStatus>();
		public List<int> CompletedQuests = new List<int>();
		// Item side (filled by the item side of the library).
		public HotbarController Hotbar = new HotbarController();
		public RecipeBook RecipeList = new RecipeBook();
		public ItemStore Inventory = new ItemStore();
		private int _badgePoints;
		private Dictionary<TribeType, TribeData> _tribeProgression = new Dictionary<TribeType, TribeData>();

		// The indexes of the creation screen's choices.
		public enum CustomizeIndexes
		{
			/// <summary>
			/// The numbers are not contiguous: FACE is 1 and BCOLOR is 3, and no member has the
			/// value 2.
			/// </summary>
			FACE = 1,
			BCOLOR = 3,
			HAIR = 4,
			HCOLOR = 5
		}

		public class ResistanceData
		{
			public int StandardDamageResistPoints;
		}

		public class RecipeBook
		{
			public readonly List<Recipe> List = new List<Recipe>();
		}

		// The inventory's items by item id.
		public class ItemStore
		{
			public readonly Dictionary<int, Item> Items = new Dictionary<int, Item>();
		}

		public CharacterData()
		{
		}

		internal CharacterData(IDictionary d)
		{
			Read(d);
		}

		internal override void Read(IDictionary d)
		{
			base.Read(d);
			Cash = Fields.Int(d, "cash");
			ZenveLin = Fields.Int(d, "nc");
			Reputation = Fields.Int(d, "xp");
			ChatLevel = Fields.Int(d, "chatLevel");
			PetAutonomous = Fields.Bool(d, "petAuto");
			ActiveQuestId = Fields.Int(d, "activeQuest", -1);
			SpawnPositionX = Fields.Float(d, "x");
			SpawnPositionY = Fields.Float(d, "y");
			SpawnOnBackPlane = Fields.Bool(d, "backPlane");
			// The list that Fields.Ints returns is assigned to the field, which replaces it;
			// IdolCountPerLevel and QuestLog are instead cleared and refilled in place.
			DiscoveredStats = Fields.Ints(d, "discoveredStats");
			ReputationForCurrentLevel = Fields.Int(d, "xpLevel");
			ReputationForNextLevel = Fields.Int(d, "xpNext");
			AbilityPower = Fields.Int(d, "abilityPower");
			ShouldExpireGuestPass = Fields.Bool(d, "guestPassExpire");
			Resistances.StandardDamageResistPoints = Fields.Int(d, "resist");
			// This sets _badgePoints even when the key is missing; ReadTribes then sets it again,
			// but only when the key is present.
			_badgePoints = Fields.Int(d, "badgePoints");
			ReadTribes(d);
			IdolCountPerLevel.Clear();
			// Each entry is {level, count}. If two entries share a level, the later one wins.
			foreach (IDictionary idols in Fields.Objs(d, "idols")) IdolCountPerLevel[Fields.Int(idols, "level")] = Fields.Int(idols, "count");
			QuestLog.Clear();
			foreach (IDictionary quest in Fields.Objs(d, "quests")) QuestLog.Add(new QuestStatus(quest));
			CompletedQuests = Fields.Ints(d, "completedQuests");
		}

		public int getReputation()
		{
			return Reputation;
		}

		public int getReputationForCurrentLevel()
		{
			return ReputationForCurrentLevel;
		}

		public int getReputationForNextLevel()
		{
			return ReputationForNextLevel;
		}

		// Badge points not yet assigned to a tribe.
		public int AvailableBadgePoints()
		{
			return _badgePoints;
		}

		/// <summary>
		/// This returns the live dictionary. ReadTribes swaps in a new one whenever "tribes"
		/// arrives, so a reference kept from before that update no longer changes.
		/// </summary>
		public Dictionary<TribeType, TribeData> getTribeProgression()
		{
			return _tribeProgression;
		}

		// tribes: [{tribe:i, badges:i, unlocked:b, discovered:b (met), fresh:b (not yet acknowledged)}]
		internal void ReadTribes(IDictionary d)
		{
			if (Fields.Has(d, "badgePoints")) _badgePoints = Fields.Int(d, "badgePoints");
			// Without "tribes", both the progression and TribesDiscovered keep their old contents.
			if (!Fields.Has(d, "tribes")) return;
			// The progression gets a new dictionary, while TribesDiscovered is cleared in place.
			_tribeProgression = new Dictionary<TribeType, TribeData>();
			TribesDiscovered.Clear();
			foreach (IDictionary t in Fields.Objs(d, "tribes"))
			{
				TribeType tribe = Fields.Enum<TribeType>(t, "tribe");
				TribeData data = new TribeData(tribe, Fields.Int(t, "badges"));
				data.IsUnlocked = Fields.Bool(t, "unlocked");
				_tribeProgression[tribe] = data;
				// A tribe with discovered false is left out of TribesDiscovered. With discovered
				// true and fresh false, it is stored as false. When a tribe appears twice, its
				// last entry wins in both maps.
				if (Fields.Bool(t, "discovered")) TribesDiscovered[tribe] = Fields.Bool(t, "fresh");
			}
		}
	}
}
