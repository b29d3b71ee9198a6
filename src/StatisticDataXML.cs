using A2m.Server;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Loads the world statistics XML into three lookups: per effect, group and level values; global
/// attributes; and attack-versus-defense vulnerability ratios.
/// </summary>
public class StatisticDataXML : BundledXML
{
	public StatisticDataXML()
	{
	}

	protected override void Awake()
	{
		this._rootXmlName = "WorldStatistics";
		base.DownloadingMode = BundledXML.DownloadMode.UNITY3D;
		this._hasLocalizationDict = false;
		// Parents this object under the permanent XML folder and registers it on GameFlow before
		// base.Awake starts loading.
		base.gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
		GameFlow.StatisticData = this;
		base.Awake();
	}

	public override void ReadDescriptionXml(string filestr)
	{
		// Only the statistics table is cleared; global attributes and vulnerability entries from
		// an earlier read stay and are overwritten key by key.
		this._statisticStructure.Clear();
		XmlDocument xmlDocument = new XmlDocument();
		// A null resolver stops the parser from fetching external entities or DTDs.
		xmlDocument.XmlResolver = null;
		xmlDocument.LoadXml(filestr);
		foreach (XmlNode xmlNode in xmlDocument.ChildNodes)
		{
			if (xmlNode.Name == "statistics")
			{
				foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
				{
					if (xmlNode2.Name == "stats")
					{
						try
						{
							// COUNT marks an attribute that was missing or unrecognised; such rows
							// are still stored under the COUNT key.
							ItemEffectType itemEffectType = ItemEffectType.COUNT;
							WorldStatisticsGroup worldStatisticsGroup = WorldStatisticsGroup.COUNT;
							foreach (XmlAttribute xmlAttribute in xmlNode2.Attributes)
							{
								string name = xmlAttribute.Name;
								if (name != null)
								{
									if (!(name == "effect_type"))
									{
										if (name == "group")
										{
											// Spaces are stripped before matching, and IsDefined
											// is case-sensitive even though Parse is told to
											// ignore case.
											if (Enum.IsDefined(typeof(WorldStatisticsGroup), xmlAttribute.Value.Replace(" ", string.Empty)))
											{
												worldStatisticsGroup = (WorldStatisticsGroup)((int)Enum.Parse(typeof(WorldStatisticsGroup), xmlAttribute.Value.Replace(" ", string.Empty), true));
												// ITEM rows are stored under WEAPON, so lookups by
												// ITEM never find data.
												worldStatisticsGroup = ((worldStatisticsGroup != WorldStatisticsGroup.ITEM) ? worldStatisticsGroup : WorldStatisticsGroup.WEAPON);
											}
										}
									}
									else if (Enum.IsDefined(typeof(ItemEffectType), xmlAttribute.Value.Replace(" ", string.Empty)))
									{
										itemEffectType = (ItemEffectType)((int)Enum.Parse(typeof(ItemEffectType), xmlAttribute.Value.Replace(" ", string.Empty), true));
									}
								}
							}
							foreach (XmlNode xmlNode3 in xmlNode2.ChildNodes)
							{
								if (xmlNode3.Name == "st")
								{
									// A missing level or value attribute defaults to 0; a repeated
									// level overwrites the earlier value.
									int num = 0;
									int num2 = 0;
									foreach (XmlAttribute xmlAttribute2 in xmlNode3.Attributes)
									{
										if (xmlAttribute2.Name == "level")
										{
											num = BundledXML.ParseInt(xmlAttribute2.Value);
										}
										else if (xmlAttribute2.Name == "value")
										{
											num2 = BundledXML.ParseInt(xmlAttribute2.Value);
										}
									}
									if (!this._statisticStructure.ContainsKey(itemEffectType))
									{
										this._statisticStructure[itemEffectType] = new Dictionary<WorldStatisticsGroup, Dictionary<int, int>>();
									}
									if (!this._statisticStructure[itemEffectType].ContainsKey(worldStatisticsGroup))
									{
										this._statisticStructure[itemEffectType][worldStatisticsGroup] = new Dictionary<int, int>();
									}
									this._statisticStructure[itemEffectType][worldStatisticsGroup][num] = num2;
								}
							}
						}
						catch (Exception ex)
						{
							// A failing stats row is logged and skipped; other rows still load.
							Debug.LogError(string.Concat(new object[] { "An error happened during parsing the row <", xmlNode2, "> : ", ex.ToString() }));
						}
					}
					else if (xmlNode2.Name == "GLOBAL_ATTRIBUTE")
					{
						string text = string.Empty;
						float num3 = 0f;
						foreach (XmlAttribute xmlAttribute3 in xmlNode2.Attributes)
						{
							string name2 = xmlAttribute3.Name;
							if (name2 != null)
							{
								if (!(name2 == "name"))
								{
									if (name2 == "value")
									{
										num3 = BundledXML.ParseFloat(xmlAttribute3.Value);
									}
								}
								else
								{
									text = xmlAttribute3.Value;
								}
							}
						}
						// "Max Speed (x)" becomes "MaxSpeedx" before enum matching; unknown names
						// all share the COUNT slot, the last one winning.
						text = text.Replace(" ", string.Empty);
						text = text.Replace("(", string.Empty);
						text = text.Replace(")", string.Empty);
						Globals globals = Globals.COUNT;
						if (Enum.IsDefined(typeof(Globals), text))
						{
							globals = (Globals)Enum.Parse(typeof(Globals), text);
						}
						this._globalAttribute[globals] = num3;
					}
					else if (xmlNode2.Name == "VULNERABILITY_RULE")
					{
						ItemEffectType itemEffectType2 = ItemEffectType.COUNT;
						ItemEffectType itemEffectType3 = ItemEffectType.COUNT;
						int num4 = 0;
						foreach (XmlAttribute xmlAttribute4 in xmlNode2.Attributes)
						{
							string name3 = xmlAttribute4.Name;
							if (name3 != null)
							{
								if (!(name3 == "attack_type"))
								{
									if (!(name3 == "defense_type"))
									{
										if (name3 == "ratio")
										{
											num4 = BundledXML.ParseInt(xmlAttribute4.Value);
										}
									}
									else
									{
										// Attack and defense types are numeric enum values here,
										// not names as in stats rows.
										itemEffectType3 = (ItemEffectType)BundledXML.ParseInt(xmlAttribute4.Value);
									}
								}
								else
								{
									itemEffectType2 = (ItemEffectType)BundledXML.ParseInt(xmlAttribute4.Value);
								}
							}
						}
						// Rules missing either type are dropped; a missing ratio stores 0.
						if (itemEffectType2 != ItemEffectType.COUNT && itemEffectType3 != ItemEffectType.COUNT)
						{
							if (!this._vulnerabilityTable.ContainsKey(itemEffectType2))
							{
								this._vulnerabilityTable[itemEffectType2] = new Dictionary<ItemEffectType, int>();
							}
							this._vulnerabilityTable[itemEffectType2][itemEffectType3] = num4;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns 0 when any of effect, group or level is absent, so a zero entry and a missing one
	/// look the same.
	/// </summary>
	public int GetValue(ItemEffectType effect, WorldStatisticsGroup group, int level)
	{
		int result = 0;
		if (this._statisticStructure.ContainsKey(effect))
		{
			if (this._statisticStructure[effect].ContainsKey(group))
			{
				if (this._statisticStructure[effect][group].ContainsKey(level))
				{
					result = this._statisticStructure[effect][group][level];
				}
			}
		}
		return result;
	}

	public float GetGlobalStat(Globals globalsEnumValue)
	{
		float result = 0f;
		if (this._globalAttribute.ContainsKey(globalsEnumValue))
		{
			result = this._globalAttribute[globalsEnumValue];
		}
		return result;
	}

	public int GetVulnerabilityRatio(ItemEffectType attackSourceType, ItemEffectType defenseType)
	{
		int result = 0;
		if (this._vulnerabilityTable.ContainsKey(attackSourceType))
		{
			if (this._vulnerabilityTable[attackSourceType].ContainsKey(defenseType))
			{
				result = this._vulnerabilityTable[attackSourceType][defenseType];
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the first stored reputation threshold above the given value among levels up to 64,
	/// in dictionary key order, so the file should list levels in ascending order. Throws if the
	/// REPUTATION/LEVEL table or level 64 is missing.
	/// </summary>
	public int GetReputationForNextLevel(int reputation)
	{
		foreach (int num in this._statisticStructure[ItemEffectType.REPUTATION][WorldStatisticsGroup.LEVEL].Keys)
		{
			if (num <= 64 && this._statisticStructure[ItemEffectType.REPUTATION][WorldStatisticsGroup.LEVEL][num] > reputation)
			{
				return this._statisticStructure[ItemEffectType.REPUTATION][WorldStatisticsGroup.LEVEL][num];
			}
		}
		return this._statisticStructure[ItemEffectType.REPUTATION][WorldStatisticsGroup.LEVEL][64];
	}

	private Dictionary<ItemEffectType, Dictionary<WorldStatisticsGroup, Dictionary<int, int>>> _statisticStructure = new Dictionary<ItemEffectType, Dictionary<WorldStatisticsGroup, Dictionary<int, int>>>();

	private Dictionary<Globals, float> _globalAttribute = new Dictionary<Globals, float>();

	private Dictionary<ItemEffectType, Dictionary<ItemEffectType, int>> _vulnerabilityTable = new Dictionary<ItemEffectType, Dictionary<ItemEffectType, int>>();
}
