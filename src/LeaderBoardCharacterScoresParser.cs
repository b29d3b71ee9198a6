/*
 * Fetches one character's scores across the leaderboard games. Awake registers the parser with the
 * manager and configures it without a startup download; Fetch builds the request path for the
 * signed-in account and the character and starts the download. ReadDescriptionXml maps each
 * entry's game id to a known LeaderBoardGame and hands the result to the leaderboard window only
 * if it is open.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using A2m.Server;

public class LeaderBoardCharacterScoresParser : LeaderBoardAbstractParser
{
	/// <summary>
	/// Placeholders: external account id, character id, then the query string.
	/// </summary>
	private const string URL_FORMAT = "leaderboards/api/character/{0}/{1}/scores?{2}";

	public void Awake ()
	{
		GameFlow.LeaderBoardManager.CharacterScoresParser = this;
		Configure(URL_FORMAT, false);
		AttachToParent();
	}

	public void Fetch(CharacterLightData character)
	{
		string externalId = GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.ExternalId];
		// Time.time as the query makes each request path differ from the previous one.
		_rootXmlName = string.Format(URL_FORMAT, externalId, character.CharacterId, Time.time);
		LoadXMLBundles();
	}

	public override void ReadDescriptionXml (string json)
	{
		LeaderBoardCharacterScoresJson scoresJson = JsonMapper.ToObject<LeaderBoardCharacterScoresJson>(json);
		Dictionary<LeaderBoardGame, LeaderBoardCharacterScore> gameScores = new Dictionary<LeaderBoardGame,LeaderBoardCharacterScore>();
		foreach(KeyValuePair<string, LeaderBoardCharacterScoresJson.Score> entry in scoresJson.scores)
		{
			// Keys are game ids as strings; GetGame returns null for an id not yet in the
			// manager's catalogue.
			LeaderBoardGame leaderBoardGame = GameFlow.LeaderBoardManager.GetGame((short)ParseInt(entry.Key));
			gameScores.Add(leaderBoardGame, new LeaderBoardCharacterScore(entry.Value));
		}
		// When the window is closed, the parsed scores are discarded.
		if(GameFlow.LeaderBoardManager.IsWindowOpen())
		{
			GameFlow.LeaderBoardManager.GetWindow().SetCharacterScores(gameScores);
		}
	}
}
