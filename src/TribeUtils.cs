/*
 * Resolves which tribe a quest or level belongs to. Quests take the tribe of their quest line from
 * the game's quest catalog; levels take it from a three-letter alias in their name, read by a
 * regex and looked up in a fixed alias table. A missing quest line, or a level name that does not
 * match the pattern, yields All.
 */
using A2m.Server;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class TribeUtils
{
    /// <summary>
    /// Keys are the name segments captured by the level pattern; lookups are case-sensitive.
    /// </summary>
    private static Dictionary<string, TribeType> tribeLevelAliasMap = new Dictionary<string, TribeType>()
    {
        { "BON", TribeType.Bonez },
        { "CRS", TribeType.Brightvale },
        { "GRS", TribeType.Terra },
        { "OOK", TribeType.Ook },
        { "OUT", TribeType.Contested },
        { "R01", TribeType.Recruit },
        { "SHD", TribeType.Frosthold },
        { "WLD", TribeType.Wintertree },
    };

    /// <summary>
    /// Captures the text between a leading "LV_" and the next underscore, so "LV_OOK_Camp" gives
    /// "OOK" and then Ook. Matching is case-sensitive and needs that second underscore, so "LV_OOK"
    /// yields no alias.
    /// </summary>
    private static Regex traillevelInfixPattern = new Regex("^LV_([^_]+)_.*");

    public static TribeType getQuestTribe(QuestDescription quest)
    {
		QuestLineDescription questLineData = GameFlow.QuestCatalog.GetQuestLineData(quest.QuestLineId);
		// No quest line means no tribe to report, so All is returned after logging.
		if (questLineData == null) {
			Debug.Log("Could not get tribe for quest. No quest line found for quest " + quest.Name);
			return TribeType.All;
		}

        return questLineData.TribeType;
    }

    public static TribeType getLevelTribe(WorldGraphDefines.LevelInfo level)
    {
        string levelName = level.Name;
        // All stays when the name has no alias, such as "Hub".
        TribeType tribeType = TribeType.All;

        string levelTribeAlias = getLevelTribeAlias(levelName);
        if (levelTribeAlias != null)
        {
            tribeLevelAliasMap.TryGetValue(levelTribeAlias, out tribeType);
        }
        return tribeType;
    }

	public static string getLevelTribeAlias(string levelAlias)
	{
		Match match = traillevelInfixPattern.Match(levelAlias);
		if(match.Success)
		{
			return match.Groups[1].Value;
		}

		return null;
	}
}
