/*
 * JSON shape of the games list; maxScores is what the parser passes as a game's MaxRanks.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LeaderBoardGameJson
{
	public bool status;
	public List<Game> games;

	[Serializable]
	public class Game
	{
		public short id;
		public string name;
		public string sortDirection;
		public string scoreType;
		public short maxScores;
		public bool ranked;
	}
}
