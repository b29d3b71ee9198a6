/*
 * Downloads the leaderboard game catalogue at startup and on each Fetch, and adds every game to
 * the manager, where an id already present keeps its first entry.
 */
using UnityEngine;
using LitJson;

public class LeaderBoardGamesParser : LeaderBoardAbstractParser
{
	public void Awake()
	{
		GameFlow.LeaderBoardManager.GameParser = this;
		Configure("leaderboards/api/games", true);
		base.Awake();
	}
	
	public void Fetch()
	{
		LoadXMLBundles();
	}
	
	public override void ReadDescriptionXml(string json)
	{
		LeaderBoardGameJson games = JsonMapper.ToObject<LeaderBoardGameJson>(json);
		foreach(LeaderBoardGameJson.Game jsonGame in games.games)
		{
			GameFlow.LeaderBoardManager.AddGame(new LeaderBoardGame(jsonGame.id, jsonGame.name, jsonGame.sortDirection, jsonGame.scoreType, jsonGame.maxScores));
		}
	}
}
