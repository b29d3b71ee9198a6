using System;
using System.Collections.Generic;
using System.Xml;
using HintsMessageDefines;
using UnityEngine;

/**
 * This class gets the hints from the data files.
 * This belongs to the Architecture, and doesn't have any direct or indirect references to the UI classes.
 */
public class LoadingHintsXML : BundledXML
{
	// List of hints nodes.
	private List<HintsData> _hintsNodes = new List<HintsData>();
	// Constructor.
	public LoadingHintsXML() { }

	#region Life cycle.

	// Awake.
	protected override void Awake()
	{
		_rootXmlName = "LoadingScreenHint"; // The description XML tag depends on the file so it must be here.
		GameFlow.HintsMessages = this;
		base.Awake();
	}

	private void OnApplicationQuit()
	{
		GameFlow.HintsMessages = null;
	}

	#endregion

	/** 
	 * This method should be override by the child classes in order to implement their own description XML parsers.
	 */
	public override void ReadDescriptionXml(string filestr)
	{
		// Title and text are resolved through the localization dictionary, so it must be loaded
		// first; otherwise nothing is parsed.
		if( _localizationDict.Count == 0)
		{
			Debug.LogError("Localization dictionary xml must be read before description xml");
			return;
		}
		// Reparsing replaces the previous hints instead of appending to them.
		_hintsNodes.Clear();
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(filestr);

		foreach(XmlNode node1 in doc.ChildNodes)
		{
			if(node1.Name == "hints")
			{
				foreach(XmlNode hintNode in node1.ChildNodes)
				{
					if(hintNode.Name == "hint")
					{
						string title = string.Empty;
						string text = string.Empty;
						int minLevel = 1; // By default the hint will appear for user with level 1 or greater.
						int maxLevel = 65;
						foreach(XmlAttribute atribute in hintNode.Attributes)
						{
							if(atribute.Name == "title")
							{
								title = atribute.Value;
								// A non-numeric title is kept as literal text, and a numeric id
								// with no entry keeps the number as its text.
								try
								{
									int key = int.Parse(title);
									if(_localizationDict.ContainsKey(key))
									{
										title = _localizationDict[key];
									}
								}
								catch(Exception e)
								{
									GameFlow.Log("Don't contain the key "+e.Message);
								}
							}
							else if(atribute.Name == "textid")
							{
								// Unlike the title, a non-numeric textid throws here and aborts
								// the whole parse.
								int key = int.Parse(atribute.Value);
								if(_localizationDict.ContainsKey(key))
								{
									text = _localizationDict[key];
								}
							}
							else if(atribute.Name == "min_level")
							{
								minLevel = ParseInt(atribute.Value);
							}
							else if(atribute.Name == "max_level")
							{
								maxLevel = ParseInt(atribute.Value);
							}
						}

						List<int> includedLevelIDList = new List<int>();
						List<int> excludedLevelIDList = new List<int>();
						// Parse included and excluded levels
						// <included_level level_id="113" />
						// <excluded_level level_id="134" />
						foreach(XmlNode childNode in hintNode.ChildNodes)
						{
							if(childNode.Attributes == null)
							{
								continue;
							}
							// Only included_level and excluded_level children holding a level_id
							// are read; any other child or attribute is ignored.
							foreach(XmlAttribute atribute in childNode.Attributes)
							{
								if(atribute.Name == "level_id")
								{
									if(childNode.Name == "included_level")
									{
										includedLevelIDList.Add(ParseInt(atribute.Value));
									} 
									else if(childNode.Name == "excluded_level")
									{
										excludedLevelIDList.Add(ParseInt(atribute.Value));
									}
								}
							}
						}

						HintsData hint = new HintsData(title, text, minLevel, maxLevel, includedLevelIDList, excludedLevelIDList);
						_hintsNodes.Add(hint);
					}
				}
			}
		}
	}

	/**
	 * Returns all the parsed hints.
	 */
	public List<HintsData> GetHintsMessages()
	{
		return _hintsNodes;
	}
}
namespace HintsMessageDefines
{
	public class HintsData
	{
		public string Title;
		public string Text;
		public int MinLevel;
		public int MaxLevel;

		public List<int> IncludedLevelIDList;
		public List<int> ExcludedLevelIDList;

		public HintsData(string title, string text, int minLevel, int maxLevel, List<int> includedLevelIDList, List<int> excludedLevelIDList)
		{
			Title = title;
			Text = text;
			MinLevel = minLevel;
			MaxLevel = maxLevel;
			IncludedLevelIDList = includedLevelIDList;
			ExcludedLevelIDList = excludedLevelIDList;
		}
	}
}
