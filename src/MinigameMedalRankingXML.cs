/*
 * Parses the medal XML into a table from level name to minigame type to result threshold to medal,
 * and answers medal lookups from that table. ReadDescriptionXml rebuilds the table. It drops rows
 * lacking a level, a nonzero minigame id, a nonzero medal id or a result above -1. A row that
 * throws while parsing is logged, and only that row is lost. The level-only lookups use the last
 * minigame type enumerated for the level.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using A2m.Server;
using UnityEngine;

public class MinigameMedalRankingXML : BundledXML
{
    // minigame result medal ranking structure dictionary, the first key is level name, the second key is minigame type, the third key is result value.
	private Dictionary<string, Dictionary<MinigameType, Dictionary<float, MedalType>>> _minigameRankingStructure = new Dictionary<string, Dictionary<MinigameType, Dictionary<float, MedalType>>>();

    // Constructor.
    public MinigameMedalRankingXML() { }

    #region Life cycle.

    // Awake.
    protected override void Awake()
    {
        _rootXmlName = "MinigameMedalRewards";
        DownloadingMode = DownloadMode.UNITY3D;
		_hasLocalizationDict = false;
        // The parser is kept under the permanent XML folder before registering and running the
        // base Awake.
        gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
        GameFlow.MinigameRanking = this;
        base.Awake();
    }

    #endregion

    /**
 * This method should be override by the child classes in order to implement their own description XML parsers.
 */
	public override void ReadDescriptionXml(string filestr)
	{
        // Clearing first makes a second read replace the table instead of merging into it.
        _minigameRankingStructure.Clear();
	    XmlDocument doc = new XmlDocument();
		doc.LoadXml(filestr);

        foreach (XmlNode root in doc.ChildNodes)
        {
            // <MinigameMedalReward>
            if(root.Name == "MinigameMedalReward")
            {
                foreach (XmlNode medalRow in root.ChildNodes)
                {
                    // <MedalRow level="LV_CRS_Pre_pirates_Dialog06" minigame_id="96" result="2" medal_type_id="55" />
                    if (medalRow.Name == "MedalRow")
                    {
                        try
                        {
                            // parse values to variables
                            string     levelName = string.Empty;
                            // These defaults mark a field as not set. The validity check below
                            // rejects any row still holding them.
                            MinigameType  mgType = (MinigameType)0;
                            float result = -1f;
                            MedalType medalType = (MedalType)0;

                            foreach (XmlAttribute atribute in medalRow.Attributes)
                            {
                                switch (atribute.Name)
                                {
                                    case "level":
                                        levelName = atribute.Value.Trim();
                                        break;
                                    case "minigame_id":
                                        mgType = (MinigameType)BundledXML.ParseInt(atribute.Value.Trim());
                                        break;
                                    case "result":
                                        result = ParseFloat(atribute.Value.Trim());
                                        break;
                                    case "medal_type_id":
                                        medalType = (MedalType)BundledXML.ParseInt(atribute.Value.Trim());
                                        break;
                                }
                            }

                            // if all variables are correct
                            if (!string.IsNullOrEmpty(levelName) && (int)mgType != 0 && result > -1f && (int)medalType != 0)
                            {
                                if (!_minigameRankingStructure.ContainsKey(levelName))
                                {
                                    _minigameRankingStructure.Add(levelName, new Dictionary<MinigameType, Dictionary<float, MedalType>>());
                                }

                                if (!_minigameRankingStructure[levelName].ContainsKey(mgType))
                                {
                                    _minigameRankingStructure[levelName].Add(mgType, new Dictionary<float, MedalType>());
                                }

                                // A duplicate threshold keeps the first row's medal.
                                if (!_minigameRankingStructure[levelName][mgType].ContainsKey(result))
                                {
                                    _minigameRankingStructure[levelName][mgType].Add(result, medalType);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("An error happened during parsing the row <" + medalRow + "> : " + ex.ToString());
                        }
                    }
                }
            }
        }
	}

    /**
     * Returns a medal depending on levelName, minigameType and result.
     */
    public MedalType GetMedal(string levelName, MinigameType mgType, float result)
    {
        MedalType medalType = (MedalType)0;

        // An unknown level or minigame type returns medal value 0.
        if (_minigameRankingStructure.ContainsKey(levelName) && _minigameRankingStructure[levelName].ContainsKey(mgType))
        {
            // find the minigame ranking best fit the result.
            float bestfit = float.MaxValue;
            var dictionary = _minigameRankingStructure[levelName][mgType];
            foreach (var pair in dictionary)
            {
				// Here thresholds are lower bounds: any nonzero threshold below the result
				// matches, and the last one enumerated wins. For thresholds 100, 200 and 300
				// enumerated in that order, a result of 250 ends on 200's medal.
				if(levelName == "LV_CRS_Minigame_MonkeyBlast")
				{
					if(pair.Key!=0&&result>pair.Key)
					{
						medalType = pair.Value;
					}
				}
				else
				{
	                if (pair.Key < bestfit && pair.Key > result)
	                {
	                    bestfit = pair.Key;
	                    medalType = pair.Value;
	                }
				}
            }
        }

        return medalType;
    }

    public MedalType GetMedal(string levelName, float bestTime)
    {
        if (_minigameRankingStructure.ContainsKey(levelName) && _minigameRankingStructure[levelName].Count > 0)
        {
            MinigameType mgType = (MinigameType)0;
            // The loop leaves mgType holding the last key, which is the only key when a level has
            // a single minigame type.
            foreach (var minigameType in _minigameRankingStructure[levelName].Keys)
            {
                mgType = minigameType;
            }

            return GetMedal(levelName, mgType, bestTime);
        }

        return (MedalType)0;
    }

	/// <summary>
	/// Returns the first threshold mapped to the medal, or 0 when the medal or the level is absent.
	/// </summary>
	public float GetTimeForMedal(MedalType medalType, string levelName)
	{
		float bestTime = 0;
		
		if (_minigameRankingStructure.ContainsKey(levelName) && _minigameRankingStructure[levelName].Count > 0)
        {
            MinigameType mgType = (MinigameType)0;
            foreach (var minigameType in _minigameRankingStructure[levelName].Keys)
            {
                mgType = minigameType;
            }
			
			Dictionary<float, MedalType> aux = _minigameRankingStructure[levelName][mgType];
			foreach (KeyValuePair<float, MedalType> pair in aux)
			{
				if(pair.Value == medalType)
				{
					bestTime = pair.Key;
					break;
				}
			}
		}
		return bestTime;
	}
}
