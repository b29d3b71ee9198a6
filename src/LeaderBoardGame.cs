/*
 * Leaderboard game definition; the constructor turns the sort direction and score type strings
 * into enum members by exact, case-sensitive name, and Enum.Parse throws ArgumentException for an
 * unknown name.
 */
using System;

public class LeaderBoardGame
{
	public short Id;
	public string Name;
	public LeaderBoardSortDirection SortDirection;
	public LeaderBoardScoreType ScoreType;
	public short MaxRanks;

	public LeaderBoardGame()
	{
	}

	public LeaderBoardGame(short id, string name, string sortDirection, string scoreType, short maxRanks)
	{
		Id=id;
		Name=name;
		SortDirection = (LeaderBoardSortDirection)Enum.Parse(typeof(LeaderBoardSortDirection), sortDirection);
		ScoreType = (LeaderBoardScoreType)Enum.Parse(typeof(LeaderBoardScoreType), scoreType);
		MaxRanks=maxRanks;
	}

	public override string ToString()
	{
		return string.Format("LeaderBoardGame [id: {0}, name: {1}, sortDirection: {2}, scoreType: {3}, maxRanks{4}]", Id, Name, SortDirection, ScoreType, MaxRanks);
	}
}
