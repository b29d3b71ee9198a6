/*
 * Fetches the top scores of one leaderboard game. Fetch builds the request path from the game id,
 * with Time.time as its query, and starts the download. ReadDescriptionXml turns the JSON into a
 * LeaderBoardScores per time span, linking each score to a character from the same reply, and
 * gives it to the window only if it is open.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;
using A2m.Server;

public class LeaderBoardTopScoresParser : LeaderBoardAbstractParser
{
	private const string URL_ROOT = "leaderboards/api/top/scores/";

	public void Awake()
	{
		GameFlow.LeaderBoardManager.TopScoresParser = this;
		Configure(URL_ROOT, false);
		AttachToParent();
	}
	
	public void Fetch(LeaderBoardGame game)
	{
		_rootXmlName = URL_ROOT + game.Id +"?" + Time.time;
		LoadXMLBundles();
	}
	
	public override void ReadDescriptionXml(string json)
	{
		// Times only the JSON mapping step and logs it.
		DateTime startTime = DateTime.Now;
		LeaderBoardTopScoresJson topScoresJson = JsonMapper.ToObject<LeaderBoardTopScoresJson>(json);
		Debug.Log("Parsing duration: " + (DateTime.Now-startTime).TotalSeconds);

		Dictionary<int, CharacterLightData> characters = new Dictionary<int, CharacterLightData>();
		// Null when the game id is not yet in the manager's catalogue.
		LeaderBoardGame game = GameFlow.LeaderBoardManager.GetGame(topScoresJson.game.id);
		LeaderBoardScores leaderBoardScores = new LeaderBoardScores();

		foreach(LeaderBoardTopScoresJson.Character jsonCharacter in topScoresJson.characters)
		{
			CharacterLightData character = new CharacterLightData();
			character.CharacterId=jsonCharacter.id;
			character.Name=jsonCharacter.name;
			character.Gender = jsonCharacter.gender;
			character.GlobalLevel=jsonCharacter.level;
			// Tribe names must match TribeType members exactly, or Enum.Parse throws.
			character.Allegiance=(TribeType)Enum.Parse(typeof(TribeType), jsonCharacter.tribe);
			// Add throws if the reply lists a character id twice.
			characters.Add(character.CharacterId, character);
		}
		
		foreach(KeyValuePair<string, List<LeaderBoardTopScoresJson.Score>> entry in topScoresJson.scores)
		{
			// Keys are upper-cased before parsing, so a lower-case key must match an upper-case
			// LeaderBoardTimeSpan member name.
			LeaderBoardTimeSpan timeSpan = (LeaderBoardTimeSpan)Enum.Parse(typeof(LeaderBoardTimeSpan), entry.Key.ToUpper());
			List<LeaderBoardTopScore> topScores = new List<LeaderBoardTopScore>();
			foreach(LeaderBoardTopScoresJson.Score score in entry.Value)
			{
				// A score whose characterId is not among the reply's characters throws
				// KeyNotFoundException.
				topScores.Add(new LeaderBoardTopScore(characters[score.characterId], score));
			}
			leaderBoardScores.SetScores(timeSpan, topScores);
		}

		if(GameFlow.LeaderBoardManager.IsWindowOpen())
		{
			GameFlow.LeaderBoardManager.GetWindow().SetTopScores(game, leaderBoardScores);
		}
	}
}
