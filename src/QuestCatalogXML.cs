/*
 * Builds the quest catalog from the "QuestCatalog" XML. Quests and quest lines are indexed by id,
 * each quest line gets an ordered list of its quests, and GraphQuestLine elements form a tree of
 * QuestLineGraph nodes. ReadDescriptionXml fills these in document order, so questline rows must
 * precede the quests that name them, and both must precede the graph rows that order them. Query
 * methods walk the ordered lists and each quest's previous-quest links to find neighbouring quests
 * and lines. UpdateQuestLinesForCharacter trims neutral lines to the player's tribe.
 */
using System.Collections.Generic;

using A2m.Server;
using System.Xml;
using UnityEngine;
using System;

/// <summary>
/// Tree node: a quest line plus the secondary quest lines nested under its GraphQuestLine element.
/// </summary>
public class QuestLineGraph
{
	public QuestLineDescription Description;
	public List<QuestLineGraph> SecondaryQuestLines = new List<QuestLineGraph>();
	
	public QuestLineGraph(QuestLineDescription questLine)
	{
		Description = questLine;
	}
}

public class QuestCatalogXML : BundledXML
{
	private Dictionary<int, QuestDescription> _questCatalog = new Dictionary<int, QuestDescription>();
	private Dictionary<int, QuestLineDescription> _questLineCatalog = new Dictionary<int, QuestLineDescription>();
	private Dictionary<int, QuestLineDescription> _activityQuestLineCatalog = new Dictionary<int, QuestLineDescription>();
	/// <summary>
	/// Top-level graph nodes, sorted by QuestLineMapSorter at the end of loading.
	/// </summary>
	private List<QuestLineGraph> _sortedQuestLine = new List<QuestLineGraph>();
	/// <summary>
	/// Quest list for each quest line, with keys ordered by QuestLineSorter; only quests that pass
	/// HasToBeValidated are added.
	/// </summary>
	private SortedDictionary<QuestLineDescription, List<QuestDescription>> _questLines = new SortedDictionary<QuestLineDescription, List<QuestDescription>>(new QuestLineSorter());
	
	public Dictionary<TribeType, GameObject> QuestLineMap = new Dictionary<TribeType, GameObject>();

	public List<QuestLineGraph> SortedQuestLine 
	{
		get 
		{
			return _sortedQuestLine;
		}
	}
	
	public SortedDictionary<QuestLineDescription, List<QuestDescription>> QuestLines
	{
		get
		{
			return _questLines;
		}
	}
	
	public Dictionary<int, QuestLineDescription> ActivityQuestLineCatalog
	{
		get
		{
			return _activityQuestLineCatalog;
		}
	}
	
    protected override void Awake()
    {
        _rootXmlName = "QuestCatalog";
        _hasLocalizationDict = false;
        this.gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
        GameFlow.QuestCatalog = this;
        base.Awake();
    }

    public override void ReadDescriptionXml(string filestr)
    {		
        // The id catalogs and line lists start empty on each load.
        _questCatalog.Clear();
		_questLineCatalog.Clear();
		_questLines.Clear();
		_activityQuestLineCatalog.Clear();
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;

        doc.LoadXml(filestr);
    	
        foreach (XmlNode n in doc.ChildNodes)
        {
            if (n.Name == "QuestCatalog")
            {
				foreach (XmlNode child in n.ChildNodes)
				{
					// Each child is parsed in its own try block, so a failing row is logged and
					// skipped while later rows still load.
					try
					{
	                    if (child.Name == "questline")
	                    {
							QuestLineDescription questLine = new QuestLineDescription(child);
							// Rows with id 0 are dropped, so 0 never appears as a key and can
							// serve as a not-found result.
							if ( questLine.Id != 0 )
							{
								_questLineCatalog[questLine.Id] = questLine;
								if (questLine.IsActivityQuestLine)
								{
									_activityQuestLineCatalog[questLine.Id] = questLine;
								}								
								_questLines[questLine] = new List<QuestDescription>();
							}
						}
						else if (child.Name == "quest")
						{
							QuestDescription quest = new QuestDescription(child);
							if ( quest.Id != 0 )
							{
								_questCatalog[quest.Id] = quest;
								
								// A quest joins its line's list only if that questline row was
								// read earlier. A quest listed before its questline stays in
								// _questCatalog but is in no list.
								if (quest.QuestLineId != 0 && _questLineCatalog.ContainsKey(quest.QuestLineId))
								{
									QuestLineDescription questLine = _questLineCatalog[quest.QuestLineId];
									if (_questLines.ContainsKey(questLine) && quest.HasToBeValidated())
									{
										_questLines[questLine].Add(quest);
									}
								}
							}
						}
						else if (child.Name == "GraphQuestLine")
						{
							AddGraphQuestLine(child, _sortedQuestLine);
						}
					}
					catch (Exception ex)
					{
						Debug.LogError("An error happened during parsing the row <" + child + "> : " + ex.ToString());
					}
                }
            }
        }
		
		// Only top-level nodes are sorted here; nested lists were already sorted in
		// AddGraphQuestLine.
		_sortedQuestLine.Sort(new QuestLineMapSorter());
    }

	/// <summary>
	/// Reads one GraphQuestLine element recursively, and any missing attribute stays 0. An unknown
	/// questline id skips the whole element, including its GraphQuest children and nested lines.
	/// Otherwise the shared QuestLineDescription gets its joint and sort order, and each listed
	/// quest gets its order within the line. Nested GraphQuestLine elements become secondary
	/// children, and this node is appended to currentQuestLines only after its subtree is done.
	/// </summary>
	private void AddGraphQuestLine(XmlNode graphQuestLineNode, List<QuestLineGraph> currentQuestLines)
	{
		int questLineId = 0;
		int jointOrder = 0;
		int sortOrder = 0;

		foreach (XmlAttribute a in graphQuestLineNode.Attributes)
		{                                                
			switch (a.Name)
			{
				case "questline_id":
					questLineId = ParseInt(a.Value);
					break;
				case "joint_order":
					jointOrder = ParseInt(a.Value);
					break;
				case "sort_order":
					sortOrder = ParseInt(a.Value);
					break;
			}
		}
		
		if (_questLineCatalog.ContainsKey(questLineId))
		{
			QuestLineDescription questLine = _questLineCatalog[questLineId];
			QuestLineGraph questLineGraph = new QuestLineGraph(questLine);
			questLine.JointOrder = jointOrder;
			questLine.SortOrder = sortOrder;
			
			foreach (XmlNode childNode in graphQuestLineNode.ChildNodes)
			{
				if (childNode.Name == "GraphQuest")
				{
					int questId = 0;
					int questOrder = 0;
					
					foreach (XmlAttribute a in childNode.Attributes)
					{                                                
						switch (a.Name)
						{
							case "quest_id":
								questId = ParseInt(a.Value);
								break;
							case "quest_order":
								questOrder = ParseInt(a.Value);
								break;
						}
					}
					
					if (_questCatalog.ContainsKey(questId))
					{	
						QuestDescription quest = _questCatalog[questId];
						// This changes the shared QuestDescription, so every holder of that quest
						// sees the new order.
						quest.QuestLineOrder = questOrder;
					}
				}
				else if (childNode.Name == "GraphQuestLine")
				{
					AddGraphQuestLine(childNode, questLineGraph.SecondaryQuestLines);
				}
			}
		
			// We have to do this for each created node because we need the JointOrder to be set
			// This could be done more effeciently, but readability is more important here...
			questLineGraph.SecondaryQuestLines.Sort(new QuestLineGraphSorter());
			// The line's quest list is re-sorted only after the GraphQuest orders above are
			// assigned.
			if ( _questLines.ContainsKey( questLine ) )
			   _questLines[questLine].Sort(new InnerQuestLineSorter());
			   
			currentQuestLines.Add(questLineGraph);
		}	
	}

    public QuestDescription GetQuestData(int questId)
    {
        return _questCatalog.ContainsKey(questId) ? _questCatalog[questId] : null;
	}

	public QuestLineDescription GetQuestLineData(int questLineId)
	{
		return _questLineCatalog.ContainsKey(questLineId) ? _questLineCatalog[questLineId] : null;
	}
	
	/// <summary>
	/// Matches names case-insensitively and returns the first hit in dictionary order, or 0 when
	/// none match.
	/// </summary>
	public int GetQuestIdFromName(string questName)
	{
		foreach(QuestDescription questDescr in _questCatalog.Values)
		{
			if (String.Compare(questDescr.Name,questName,true) == 0)
				return questDescr.Id;
		}
		return 0;
	}
	
	public List<QuestDescription> GetQuestLine(QuestLineDescription questLine)
	{
		if (questLine != null && _questLines.ContainsKey(questLine))
		{
			return _questLines[questLine];
		}
		return null;
	}
		
	/// <summary>
	/// Returns a 1-based position: the third quest in the list gives 3, and 0 means the quest is
	/// not in the line. questLine must not be null, because SortedDictionary rejects null keys.
	/// </summary>
	public int GetQuestLineOrder(QuestDescription quest, QuestLineDescription questLine)
	{
		if (_questLines.ContainsKey(questLine) && _questLines[questLine].Contains(quest))
		{
			return _questLines[questLine].IndexOf(quest) + 1; //index start to 0, line enumeration start to 1
		}
		
		return 0;
	}
			
	public int GetQuestLineTotalQuestCount(QuestLineDescription questLine)
	{
		int count = 0;
		
		if (_questLines.ContainsKey(questLine))
		{
			count = _questLines[questLine].Count;
		}
		
		return count;
	}
	
	/// <summary>
	/// Returns the previous quests required by the line's first quest; the list is empty when the
	/// line has no quests.
	/// </summary>
	public List<QuestDescription> GetAllQuestLineRequiredQuest(QuestLineDescription questLine)
	{
	    QuestDescription firstQuestToDisplay = GameFlow.QuestCatalog.GetFirstQuestToDisplay(questLine);		
        List<QuestDescription> prevQuests = GetListOfPreviousQuests(firstQuestToDisplay);
		
		return prevQuests;
	}
	
	/// <summary>
	/// Walks quest.PreviousQuests (previous-quest id to rank), keeping entries that pass
	/// ValidPreviousQuest and whose quest line is known. For a player-level quest, the walk ends
	/// after the first kept quest whose line shows in the journal; entries kept before it stay in
	/// the list.
	/// </summary>
	public List<QuestDescription> GetListOfPreviousQuests(QuestDescription quest)
	{		
		List<QuestDescription> prevQuests = new List<QuestDescription>();
		
		if (quest != null)
		{
	        foreach (KeyValuePair<int, int> entry in quest.PreviousQuests)
	        {
				if(ValidPreviousQuest(quest, entry.Value))
				{
		            // A previous-quest id missing from the catalog makes prevQuest null, and the
		            // entry is skipped.
		            QuestDescription prevQuest = GameFlow.QuestCatalog.GetQuestData(entry.Key);
					QuestLineDescription prevQuestLine = prevQuest != null ? GameFlow.QuestCatalog.GetQuestLineData(prevQuest.QuestLineId) : null;
					
					if (prevQuestLine != null)
		            {	
						if (quest.QuestConditionType == (int) QuestConditionType.PlayerLevel && prevQuestLine.ShowInJournal == true)
						{	
							//We only want the quest required for the level so we need to stop at first we see
							prevQuests.Add(prevQuest);
						   	break;
						}
						else
						{
						    prevQuests.Add(prevQuest);
						}
			   		}
				}
	        }
		}

        return prevQuests;
	}
	
	/// <summary>
	/// Returns the line of the first valid previous quest of this line's first quest that shows in
	/// the journal and has the same tribe, or null if there is none.
	/// </summary>
	public QuestLineDescription GetPreviousQuestLine(QuestLineDescription questLine)
	{
		QuestDescription firstQuestToDisplay = GameFlow.QuestCatalog.GetFirstQuestToDisplay(questLine);
		
		if (firstQuestToDisplay != null)
		{
	        foreach (KeyValuePair<int, int> entry in firstQuestToDisplay.PreviousQuests)
	        {
				if(ValidPreviousQuest(firstQuestToDisplay, entry.Value))
				{
		            QuestDescription prevQuest = GameFlow.QuestCatalog.GetQuestData(entry.Key);
					QuestLineDescription prevQuestLine = prevQuest != null ? GameFlow.QuestCatalog.GetQuestLineData(prevQuest.QuestLineId) : null;
						
					if ((prevQuestLine != null) && (prevQuestLine.ShowInJournal == true) && (prevQuestLine.TribeType == questLine.TribeType))
					{
				    	return prevQuestLine;
					}
				}
	        }
		}
		
		return null;
	}
	
	/// <summary>
	/// This and GetLastQuest read the first and last entries of the ordered list; both return null
	/// when the line is unknown or empty.
	/// </summary>
	public QuestDescription GetFirstQuestToDisplay(QuestLineDescription questLine)
	{
		if (_questLines.ContainsKey(questLine) && _questLines[questLine].Count > 0)
		{
			return _questLines[questLine][0];
		}
		
		return null;
	}
	
	public QuestDescription GetLastQuest(QuestLineDescription questLine)
	{
		if (_questLines.ContainsKey(questLine) && _questLines[questLine].Count > 0)
		{
			return _questLines[questLine][_questLines[questLine].Count - 1]; //the last quest
		}
		
		return null;
	}
	
	/// <summary>
	/// Scans _sortedQuestLine from this line's own index down to index 1. It looks for a line whose
	/// first quest lists this line's last quest as a valid previous quest, shows in the journal and
	/// has the same tribe. A line missing from the list gives index -1, so the loop does not run
	/// and the result is null.
	/// </summary>
	public QuestLineGraph GetNextMainQuestLine(QuestLineGraph questLine)
	{
		QuestDescription lastQuest = GetLastQuest(questLine.Description);

		int indexQuestLine = _sortedQuestLine.IndexOf(questLine); //should be always contain, but to be safe...
	
		for(int i = indexQuestLine; i > 0; i--)
		{
			QuestLineGraph tempQuestLine = _sortedQuestLine[i];
			QuestDescription firstQuestToDisplay = GetFirstQuestToDisplay(tempQuestLine.Description);

      		if (lastQuest != null && firstQuestToDisplay != null && firstQuestToDisplay.PreviousQuests.ContainsKey(lastQuest.Id)
						  && ValidPreviousQuest(firstQuestToDisplay, firstQuestToDisplay.PreviousQuests[lastQuest.Id])
							&& tempQuestLine.Description.ShowInJournal == true && tempQuestLine.Description.TribeType == questLine.Description.TribeType)
			{		
					return tempQuestLine;
			}
		}

		return null;
	}
	
	/// <param name="quest">should be at least the first quest to display</param>
	public QuestDescription GetPreviousQuestOnQuestLine(QuestLineDescription questLine, QuestDescription quest)
	{
		if (_questLines.ContainsKey(questLine))
		{
			// Current before the first MoveNext is the default, null here, so the first quest in
			// the list gets null. A quest not in the list also gets null. quest must not be null.
			IEnumerator<QuestDescription> i = _questLines[questLine].GetEnumerator();
			QuestDescription lastQuestDescription = i.Current;
			while(i.MoveNext())
			{
				QuestDescription currQuestDescription = i.Current;
				if (currQuestDescription.Id == quest.Id)
				{
					return lastQuestDescription;
				}
				
				lastQuestDescription = currQuestDescription;
			}
		}
		
		return null; 
	}
	
	/// <summary>
	/// Does nothing for players with no tribe, the Lost tribe or the Guest tribe. In neutral quest
	/// lines only, it removes quests that belong to another non-neutral tribe; the removal lasts
	/// until the next ReadDescriptionXml.
	/// </summary>
	public void UpdateQuestLinesForCharacter()
	{
		TribeType playerTribe = GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance;

				if(playerTribe == TribeType.TribeType_None || playerTribe == TribeType.TribeType_Lost || playerTribe == TribeType.TribeType_Guest)
				{
						return;
				}

				foreach(var questLine in _questLines)
        {
            QuestLineDescription questLineDescription = questLine.Key;
			List<QuestDescription> quests = questLine.Value;
			
			if (questLineDescription.TribeType != TribeType.TribeType_Neutral)
			{
				continue;
			}
			
			// Quests are collected first and removed after the loop, so removals do not shift the
			// indices being read.
			List<QuestDescription> questsToRemove = new List<QuestDescription>();
                    
			for (ushort j = 0; j < quests.Count; j++)
			{
				QuestDescription questDescription = _questLines[questLineDescription][j];
				if (questDescription.Tribe != TribeType.TribeType_Neutral && questDescription.Tribe != playerTribe)
				{
					questsToRemove.Add(questDescription);
				}		
			}
			
			foreach(QuestDescription q in questsToRemove) 
                    {
                        quests.Remove(q);
			}
		}
	}

	/// <summary>
	/// Rejects only an unknown condition type paired with rank 0; every other rank and type passes.
	/// </summary>
	private bool ValidPreviousQuest(QuestDescription quest, int prevQuestRank)
	{
		//quest id is valid for a previous and conditionType is equal to 6 then prevQuestRank can not be 0
		if(quest.QuestConditionType == (int) QuestConditionType.ConditionUnknown && prevQuestRank == 0)
		{
			return false;
		}
		return true;
	}
}

/// <summary>
/// Orders graph nodes by tribe descending, then quest type ascending, then Order descending, then
/// Id descending. Example: two lines with the same tribe and type and Order 2 and 5 put the Order 5
/// line first.
/// </summary>
public class QuestLineMapSorter : IComparer<QuestLineGraph>
{
	/// <returns>positive if b after a</returns>
	public virtual int Compare(QuestLineGraph a, QuestLineGraph b)
	{
		int index = ((int) b.Description.TribeType).CompareTo((int) a.Description.TribeType);
		
		if (index == 0)
		{
			index = a.Description.QuestType.CompareTo(b.Description.QuestType);

            if (index == 0)
            {
                index = b.Description.Order.CompareTo(a.Description.Order);

                if (index == 0)
                {
                    index = b.Description.Id.CompareTo(a.Description.Id);
                }
            }
		}
		
		return index;
	}
}
