using System.Collections.Generic;
using A2m.Server;
using LitJson;
using UnityEngine;

// A character's achievement progress as stored by the game's web service at the end of the
// previous session: {"achievements":[{"id":..,"progress":..,"completedConditions":[..]}]}.
// Fetched on request; the showcase, if open, or else the achievement window is then refreshed.
public class AchievementCharacterJson : BundledXML
{
	private const string URL_FORMAT = "achievements/api/character/{0}/{1}?{2}";

	public class CharacterAchievement
	{
		public int id;
		public int progress;
		public List<int> completedConditions = new List<int>();
	}

	public class CharacterJson
	{
		public List<CharacterAchievement> achievements;
	}

	private bool _requestIsForLocalPlayer;

	protected override void Awake()
	{
		DownloadingMode = DownloadMode.JBOSSSERVER;
		_hasLocalizationDict = false;
		// Nothing is fetched at startup, so the loader does not wait on this one.
		_descriptionDownloadedAndParsed = true;
		GameFlow.AchievementCharacterJson = this;
		AttachToParent();
	}

	public void GetPreviousSessionCharacterAchievementData()
	{
		CharacterLightData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
		Fetch(character.UserUuid, character.CharacterId, true);
	}

	public void GetPreviousSessionCharacterAchievementData(string uuid, int characterId)
	{
		Fetch(uuid, characterId, false);
	}

	private void Fetch(string uuid, int characterId, bool isLocalPlayer)
	{
		_requestIsForLocalPlayer = isLocalPlayer;
		_rootXmlName = string.Format(URL_FORMAT, uuid, characterId, Time.time);
		LoadXMLBundles();
	}

	public override void ReadDescriptionXml(string json)
	{
		CharacterJson data = JsonMapper.ToObject<CharacterJson>(json);
		GameFlow.AchievementProxy.SetCharacterData(data.achievements, _requestIsForLocalPlayer);
		RefreshOpenMenus();
	}

	private void RefreshOpenMenus()
	{
		if (GameFlow.HUDWindow == null)
		{
			return;
		}
		int heroScore = GameFlow.AchievementProxy.GetHeroScore();
		GameObject showCaseMenu = GameFlow.HUDWindow.AchievementShowCase.Menu;
		if (showCaseMenu != null)
		{
			UIAchievementShowCase showCase = showCaseMenu.GetComponent<UIAchievementShowCase>();
			showCase.UpdateHeroScoreLabel(heroScore);
			showCase.AchievementShowCaseGrid.SetupAchievementIconGrid();
			return;
		}
		// The category buttons can be built once per window, from the first answer.
		GameObject windowMenu = GameFlow.HUDWindow.AchievementWindow.Menu;
		if (windowMenu != null)
		{
			windowMenu.GetComponent<UIAchievement>().UpdateHeroScoreLabel(heroScore);
			UIAchievementCategory categories = windowMenu.GetComponentInChildren<UIAchievementCategory>();
			if (categories != null)
			{
				categories.SetupCategoryButtons();
			}
		}
	}
}
