/*
 * One leaderboard row: character, score, rank and time. It is built from a bare character with
 * zero score and rank and a default time, from a top-score JSON entry, or from a character's own
 * score, which carries no rank, so 0 is used. ToString reads Character, so it must not be null.
 */
using System;
using A2m.Server;
using System.Globalization;

public class LeaderBoardTopScore
{
	public CharacterLightData Character;
	public int Score;
	public short Rank;
	public DateTime Time;

	public LeaderBoardTopScore(CharacterLightData character)
	{
		Character=character;
		Score = 0;
		Rank = 0;
	}

	public LeaderBoardTopScore(CharacterLightData character, LeaderBoardTopScoresJson.Score score)
	{
		Character=character;
		Score = score.score;
		Rank = score.rank;
		Time = DateTime.ParseExact(score.time, LeaderBoardManager.DATETIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
	}

	public LeaderBoardTopScore(CharacterLightData character, LeaderBoardCharacterScore score)
	{
		Character=character;
		Score = score.Score;
		Time = score.Time;
		Rank = 0;
	}

	public override string ToString()
	{
		return string.Format("LeaderBoardTopScore [rank: {0}, score: {1}, time: {2}, character: {3}, tribe: {4}]",
		                     Rank, Score, Time, Character.Name, Character.Allegiance);
	}
}
