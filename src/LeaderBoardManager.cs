/*
 * Holds the leaderboard game catalogue by id and the three parsers, which register themselves in
 * their own Awake. Score requests are passed to the matching parser, whose results reach the
 * leaderboard window only while it is open.
 */
using A2m.Server;
using UnityEngine;
using System.Collections.Generic;

public class LeaderBoardManager
{
	/// <summary>
	/// Year-month-day, a literal T, 24-hour time and a zzz offset such as +02:00, read with the
	/// invariant culture by the score classes.
	/// </summary>
	public const string DATETIME_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'sszzz";

	public LeaderBoardGamesParser GameParser;

	public LeaderBoardCharacterScoresParser CharacterScoresParser;

	public LeaderBoardTopScoresParser TopScoresParser;

	private Dictionary<short, LeaderBoardGame> _games = new Dictionary<short, LeaderBoardGame>();
	
	public void EnsureStaticData()
	{
		// Only an empty catalogue triggers a fetch; a partly filled one is left as is.
		if(_games.Count == 0)
		{
			Debug.Log("missing static data. fetching");
			GameParser.Fetch();
		}
	}

	/// <summary>
	/// The first game added with an id wins; later ones with that id are ignored.
	/// </summary>
	public void AddGame(LeaderBoardGame game)
	{
		if(!_games.ContainsKey(game.Id))
		{
			_games.Add(game.Id, game);
		}
	}

	public Dictionary<short, LeaderBoardGame> GetGames()
	{
		return _games;
	}

	/// <summary>
	/// Linear scan; returns the first game with this name, or null.
	/// </summary>
	public LeaderBoardGame GetGame(string gameName)
	{
		foreach(LeaderBoardGame game in _games.Values)
		{
			if(game.Name == gameName)
			{
				return game;
			}
		}
		return null;
	}
	
	public LeaderBoardGame GetGame(short id)
	{
		if(_games.ContainsKey(id))
		{
			return _games[id];
		}
		return null;
	}
	
	public void GetScores(CharacterLightData character)
	{
		CharacterScoresParser.Fetch(character);
	}

	public void GetScores(LeaderBoardGame game)
	{
		TopScoresParser.Fetch(game);
	}

	public bool IsWindowOpen()
	{
		// Needs GameFlow.HUDWindow to be set.
		return GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.LeaderBoard);
	}
	
	public UILeaderBoard GetWindow()
	{
		if(IsWindowOpen())
		{
			return GameFlow.HUDWindow.LeaderBoard.Menu.GetComponentInChildren<UILeaderBoard>();
		}
		return null;
	}
}
