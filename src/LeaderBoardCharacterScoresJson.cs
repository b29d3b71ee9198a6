/*
 * JSON shape of a character's scores, keyed by game id written as a string.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LeaderBoardCharacterScoresJson
{
	public bool status;
	public Dictionary<string, Score> scores;

	[Serializable]
	public class Score
	{
		public int score;
		public string time;
	}
}
