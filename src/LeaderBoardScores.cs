/*
 * Top score lists per time span for one game; SetScores replaces any list already stored for a
 * span, and Get throws KeyNotFoundException for a span never set.
 */
using System.Collections.Generic;
using A2m.Server;

public class LeaderBoardScores
{
	public Dictionary<LeaderBoardTimeSpan, List<LeaderBoardTopScore>> Scores = new Dictionary<LeaderBoardTimeSpan, List<LeaderBoardTopScore>>();

	public void SetScores(LeaderBoardTimeSpan timeSpan, List<LeaderBoardTopScore> scores)
	{
		if(Scores.ContainsKey(timeSpan))
		{
			Scores[timeSpan] = scores;
		}
		else
		{
			Scores.Add(timeSpan, scores);
		}
	}

	public List<LeaderBoardTopScore> Get(LeaderBoardTimeSpan timeSpan)
	{
		return Scores[timeSpan];
	}
}
