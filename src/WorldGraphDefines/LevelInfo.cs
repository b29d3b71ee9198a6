/*
 * Holds the description of one level and answers questions about its type.
 */
using A2m.Server;

namespace WorldGraphDefines
{
	// One level of the world graph. A default LevelInfo (LevelId -1) stands for an unknown level.
	public class LevelInfo
	{
		public string Name = string.Empty;
		public string InGameName = string.Empty;
		public string LevelDescription = string.Empty;
		public int LevelId = -1;
		public int Difficulty;
		public int UseconditionID = -1;
		public LevelType Type = LevelType.Town;
		public TribeType Tribe = TribeType.None;

		public LevelInfo() { }

		public LevelInfo(string name, string inGameName, string levelDescription, int levelId, int difficulty, int useConditionId, LevelType type, TribeType tribe)
		{
			Name = name;
			InGameName = inGameName;
			LevelDescription = levelDescription;
			LevelId = levelId;
			Difficulty = difficulty;
			UseconditionID = useConditionId;
			Type = type;
			Tribe = tribe;
		}

		/// <summary>
		/// Any level built with id -1 also counts as invalid, not only a default one.
		/// </summary>
		public bool IsValid() { return LevelId != -1; }

		public bool IsATrailLevel() { return Type == LevelType.Trail; }

		public bool IsMonkeyBlast() { return Type == LevelType.MonkeyBlast; }

		public bool IsPetMastersArena() { return Type == LevelType.PetMastersArena; }

		/// <summary>
		/// MonkeyBlast levels count as mini-games here too, so IsMonkeyBlast being true implies
		/// IsAMiniGame.
		/// </summary>
		public bool IsAMiniGame() { return Type == LevelType.MAP_MINIGAME || Type == LevelType.MonkeyBlast; }
	}
}
