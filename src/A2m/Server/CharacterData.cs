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
		public bool Registered;
		public bool PetAutonomous;
		public int ActiveQuestId;
		public float SpawnPositionX;
		public float SpawnPositionY;
		public bool SpawnOnBackPlane;
		public List<int> DiscoveredStats = new List<int>();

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
			Registered = Fields.Bool(d, "registered");
			PetAutonomous = Fields.Bool(d, "petAuto");
			ActiveQuestId = Fields.Int(d, "activeQuest", -1);
			SpawnPositionX = Fields.Float(d, "x");
			SpawnPositionY = Fields.Float(d, "y");
			SpawnOnBackPlane = Fields.Bool(d, "backPlane");
			DiscoveredStats = Fields.Ints(d, "discoveredStats");
		}

		public int getReputation()
		{
			return Reputation;
		}
	}
}
