/*
 * One character's score for a game, built from its JSON form; the time string must match
 * LeaderBoardManager.DATETIME_FORMAT exactly, or ParseExact throws FormatException.
 */
using System;
using System.Globalization;

public class LeaderBoardCharacterScore
{
	public int Score;
	public DateTime Time;

	public LeaderBoardCharacterScore(LeaderBoardCharacterScoresJson.Score score)
	{
		Score = score.score;
		Time = DateTime.ParseExact(score.time, LeaderBoardManager.DATETIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
	}

	public override string ToString()
	{
		return string.Format("LeaderBoardCharacterScore [score: {0}, time: {1}]", Score, Time);
	}
}
