/*
 * Parses a "statistics" XML document into three lookup tables and answers numeric queries from
 * them. ReadDescriptionXml reads "stats" rows into integers keyed by effect, group and level,
 * "GLOBAL_ATTRIBUTE" rows into floats keyed by Globals, and "VULNERABILITY_RULE" rows into ratios
 * keyed by attack type and then defense type. GetValue, GetGlobalStat and GetVulnerabilityRatio
 * return 0 for any missing key, while GetReputationForNextLevel indexes the table directly. Awake
 * sets up the BundledXML base, parents the object under the permanent XML folder and publishes the
 * instance as GameFlow.StatisticData before calling base.Awake.
 */
using A2m.Server;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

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
		base.gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
		GameFlow.StatisticData = this;
		base.Awake();
	}

	public override void ReadDescriptionXml(string filestr)
	{
		// Only the statistics table is cleared here. Global attributes and vulnerability entries
		// from an earlier read are overwritten key by key but otherwise kept.
		this._statisticStructure.Clear();
		XmlDocument xmlDocument = new XmlDocument();
		// A null XmlResolver stops XmlDocument from resolving external entities or DTDs while
		// loading.
		xmlDocument.XmlResolver = null;
		xmlDocument.LoadXml(filestr);
		foreach (XmlNode xmlNode in xmlDocument.ChildNodes)
		{
			if (xmlNode.Name == "statistics")
			{
				foreach (XmlNode rowNode in xmlNode.ChildNodes)
				{
					if (rowNode.Name == "stats")
					{
						try
						{
							// COUNT means "not given or not recognized": a row with a missing or
							// unknown effect_type or group still stores its entries, under COUNT.
							ItemEffectType itemEffectType = ItemEffectType.COUNT;
							WorldStatisticsGroup worldStatisticsGroup = WorldStatisticsGroup.COUNT;
							foreach (XmlAttribute xmlAttribute in rowNode.Attributes)
							{
								string name = xmlAttribute.Name;
								if (name != null)
								{
									if (!(name == "effect_type"))
									{
										if (name == "group")
										{
											// Spaces are stripped first. Enum.IsDefined matches
											// names case-sensitively, so a value is accepted only
											// when it spells a member in its exact casing, even
											// though Parse is then told to ignore case.
											if (Enum.IsDefined(typeof(WorldStatisticsGroup), xmlAttribute.Value.Replace(" ", string.Empty)))
											{
												worldStatisticsGroup = (WorldStatisticsGroup)Enum.Parse(typeof(WorldStatisticsGroup), xmlAttribute.Value.Replace(" ", string.Empty), true);
												// A group of ITEM is stored as WEAPON, so entries
												// written with group ITEM are read back through
												// WEAPON.
												worldStatisticsGroup = ((worldStatisticsGroup != WorldStatisticsGroup.ITEM) ? worldStatisticsGroup : WorldStatisticsGroup.WEAPON);
											}
										}
									}
									else if (Enum.IsDefined(typeof(ItemEffectType), xmlAttribute.Value.Replace(" ", string.Empty)))
									{
										itemEffectType = (ItemEffectType)Enum.Parse(typeof(ItemEffectType), xmlAttribute.Value.Replace(" ", string.Empty), true);
									}
								}
							}
							foreach (XmlNode entryNode in rowNode.ChildNodes)
							{
								if (entryNode.Name == "st")
								{
									// A missing level or value attribute counts as 0, and a
									// repeated level in the same effect and group overwrites the
									// earlier value.
									int level = 0;
									int value = 0;
									foreach (XmlAttribute xmlAttribute in entryNode.Attributes)
									{
										if (xmlAttribute.Name == "level")
										{
											level = BundledXML.ParseInt(xmlAttribute.Value);
										}
										else if (xmlAttribute.Name == "value")
										{
											value = BundledXML.ParseInt(xmlAttribute.Value);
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
									this._statisticStructure[itemEffectType][worldStatisticsGroup][level] = value;
								}
							}
						}
						catch (Exception ex)
						{
							// The error skips only the rest of this row. Entries already stored
							// from the row stay, and parsing goes on with the next row.
							Debug.LogError(string.Concat(new object[] { "An error happened during parsing the row <", rowNode, "> : ", ex.ToString() }));
						}
					}
					else if (rowNode.Name == "GLOBAL_ATTRIBUTE")
					{
						string globalName = string.Empty;
						float globalValue = 0f;
						foreach (XmlAttribute xmlAttribute in rowNode.Attributes)
						{
							string name = xmlAttribute.Name;
							if (name != null)
							{
								if (!(name == "name"))
								{
									if (name == "value")
									{
										globalValue = BundledXML.ParseFloat(xmlAttribute.Value);
									}
								}
								else
								{
									globalName = xmlAttribute.Value;
								}
							}
						}
						// Spaces and parentheses are removed before the enum lookup, so a name
						// such as "A (B)" is looked up as "AB".
						globalName = globalName.Replace(" ", string.Empty);
						globalName = globalName.Replace("(", string.Empty);
						globalName = globalName.Replace(")", string.Empty);
						// Every unrecognized name is stored under Globals.COUNT, so the last
						// unknown row decides that slot's value.
						Globals globals = Globals.COUNT;
						if (Enum.IsDefined(typeof(Globals), globalName))
						{
							globals = (Globals)Enum.Parse(typeof(Globals), globalName);
						}
						this._globalAttribute[globals] = globalValue;
					}
					else if (rowNode.Name == "VULNERABILITY_RULE")
					{
						ItemEffectType attackType = ItemEffectType.COUNT;
						ItemEffectType defenseType = ItemEffectType.COUNT;
						int ratio = 0;
						foreach (XmlAttribute xmlAttribute in rowNode.Attributes)
						{
							string name = xmlAttribute.Name;
							if (name != null)
							{
								if (!(name == "attack_type"))
								{
									if (!(name == "defense_type"))
									{
										if (name == "ratio")
										{
											ratio = BundledXML.ParseInt(xmlAttribute.Value);
										}
									}
									else
									{
										// Unlike the "stats" rows, attack and defense types here
										// are given as numeric enum values, not as names.
										defenseType = (ItemEffectType)BundledXML.ParseInt(xmlAttribute.Value);
									}
								}
								else
								{
									attackType = (ItemEffectType)BundledXML.ParseInt(xmlAttribute.Value);
								}
							}
						}
						// A rule that lacks either type is dropped; a rule without a ratio is
						// stored as 0.
						if (attackType != ItemEffectType.COUNT && defenseType != ItemEffectType.COUNT)
						{
							if (!this._vulnerabilityTable.ContainsKey(attackType))
							{
								this._vulnerabilityTable[attackType] = new Dictionary<ItemEffectType, int>();
							}
							this._vulnerabilityTable[attackType][defenseType] = ratio;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns 0 when the effect, group or level is absent, so a stored 0 and a missing entry look
	/// the same.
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

	/// <summary>
	/// Returns 0 for an unknown pair. Lookup is directional, so (A, B) and (B, A) are separate
	/// entries.
	/// </summary>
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
	/// Walks the REPUTATION/LEVEL entries in dictionary enumeration order and returns the first
	/// threshold above reputation among levels up to 64. If none qualifies, it returns level 64's
	/// threshold. It throws KeyNotFoundException when the REPUTATION or LEVEL table is absent, or
	/// when the fallback needs level 64 and it is missing. Example: with {1:0, 2:100, 3:250}
	/// enumerated in that order, reputation 120 gives 250.
	/// </summary>
	public int GetReputationForNextLevel(int reputation)
	{
		foreach (int level in this._statisticStructure[ItemEffectType.REPUTATION][WorldStatisticsGroup.LEVEL].Keys)
		{
			if (level <= 64 && this._statisticStructure[ItemEffectType.REPUTATION][WorldStatisticsGroup.LEVEL][level] > reputation)
			{
				return this._statisticStructure[ItemEffectType.REPUTATION][WorldStatisticsGroup.LEVEL][level];
			}
		}
		return this._statisticStructure[ItemEffectType.REPUTATION][WorldStatisticsGroup.LEVEL][64];
	}

	/// <summary>
	/// Effect type, then group, then level, then the integer value.
	/// </summary>
	private Dictionary<ItemEffectType, Dictionary<WorldStatisticsGroup, Dictionary<int, int>>> _statisticStructure = new Dictionary<ItemEffectType, Dictionary<WorldStatisticsGroup, Dictionary<int, int>>>();

	private Dictionary<Globals, float> _globalAttribute = new Dictionary<Globals, float>();

	/// <summary>
	/// Attack type, then defense type, then the ratio.
	/// </summary>
	private Dictionary<ItemEffectType, Dictionary<ItemEffectType, int>> _vulnerabilityTable = new Dictionary<ItemEffectType, Dictionary<ItemEffectType, int>>();
}
