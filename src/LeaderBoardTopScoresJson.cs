/*
 * JSON shape of a top-scores reply: the characters, the game, and score lists keyed by time-span
 * name, each score naming its character by characterId from the characters list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LeaderBoardTopScoresJson
{
	public bool status;
	public List<Character> characters;
	public LeaderBoardGameJson.Game game;
	public Dictionary<string, List<Score>> scores;

	[Serializable]
	public class Character
	{
		public int id;
		public string name;
		public short gender;
		public short level;
		public string tribe;
	}

	[Serializable]
	public class Score
	{
		public int score;
		public short rank;
		public int characterId;
		public string time;
	}
}
