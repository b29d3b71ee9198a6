using System.Collections.Generic;
using System.Xml;

public class LootsInfoXML : BundledXML
{
	/// <summary>
	/// Keyed by loot ID; the first entry wins for duplicate IDs.
	/// </summary>
	private Dictionary<int, LootsInfoInfo> _lootsInfoXMLDict = new Dictionary<int, LootsInfoInfo>();

	#region Life Cycle ===========
	protected override void Awake()
	{
		_rootXmlName = "LootsInfo"; // The description XML tag depends on the file so it must be here.
		// This file carries only ids, so no localization dictionary is loaded for it.
		_hasLocalizationDict = false;
		GameFlow.LootsInfoXML = this;
		base.Awake();
	}

	private void OnEnable()
	{
		GameFlow.LootsInfoXML = this;
	}

	private void OnApplicationQuit()
	{
		GameFlow.LootsInfoXML = null;
	}

	#endregion
	#region Parsing ===========
	/** 
	 * This method should be override by the child classes in order to implement their own description XML parsers.
	 */
	public override void ReadDescriptionXml(string filestr)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(filestr);

		foreach (XmlNode nLootsInfo in doc.ChildNodes)
		{
			if (nLootsInfo.Name == "LootsInfo") //"<LootsInfo>"
			{
				foreach (XmlNode nLoot in nLootsInfo.ChildNodes)
				{
					if (nLoot.Name == "Loot") //"<Loot>"
					{
						// 0 means missing or unparsable, because TryParse writes 0 on failure.
						int lootID = 0;
						foreach (XmlAttribute atribute in nLoot.Attributes)
						{
							if (atribute.Name == "ID")
							{
								int.TryParse(atribute.Value, out lootID);
							}
						}

						int displayNameID = 0;
						foreach (XmlNode nParameter in nLoot.ChildNodes)
						{
							if (nParameter.Name == "DisplayName") //"<DisplayName ID="183"/>"
							{
								foreach (XmlAttribute atribute in nParameter.Attributes)
								{
									if (atribute.Name == "ID")
									{
										int.TryParse(atribute.Value, out displayNameID);
									}
								}
							}
						}

						// store the loot info
						if (lootID != 0 && displayNameID != 0 && !this._lootsInfoXMLDict.ContainsKey(lootID))
						{
							this._lootsInfoXMLDict.Add(lootID, new LootsInfoInfo(displayNameID));
						}
					}
				}
			}
		}
	}
	#endregion

	/**
	 * Returns the info of a loot, or null if it is unknown.
	 */
	public LootsInfoInfo GetLootsInfoInfo(int lootID)
	{
		return this._lootsInfoXMLDict.ContainsKey(lootID) ? this._lootsInfoXMLDict[lootID] : null;
	}

	public class LootsInfoInfo
	{
		public int DisplayNameID = -1;

		public LootsInfoInfo(int displayNameID)
		{
			DisplayNameID = displayNameID;
		}
	}
}
