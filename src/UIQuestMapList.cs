/*
 * Keeps the labels drawn on the quest map for each quest line and quest, and fills the inspector's
 * hover content when one of those quest nodes is inspected. QuestLineNodes maps a quest-line id to
 * a UIQuestLine, whose QuestNodes map quest ids to node labels. GetQuestNode follows the catalog
 * from quest to line id and then through both dictionaries. When an inspected object's name parses
 * as a quest id, PreProcessInspectorContent picks an icon and a description. It uses the quest
 * manager's state first, then the background texture already set on the node label. Start must run
 * before any inspection, because it turns each description field from a localization key into text
 * whose placeholders are then filled for each quest.
 */
using System.Collections.Generic;

using UnityEngine;

using A2m.Server;

/// <summary>
/// The two labels drawn for one quest; this file reads only Node, whose normal background decides
/// the inspector state.
/// </summary>
public class UIQuestNode
{
	public UILabel	Node;
	public UILabel	NodeJoint;
}

public class GraphQuestLineInfo
{
	public int firstQuestGraphIndex;
	public int QuestGraphDepth;
	public int QuestChildGraphDepth;
	public int ChildJointIndex;
}

/// <summary>
/// Display state and labels of one quest line; QuestNodes is keyed by quest id, which is how
/// GetQuestNode looks nodes up.
/// </summary>
public class UIQuestLine
{
	public bool InProgress;
	public bool Completed;
	
	public GraphQuestLineInfo GraphInfo = new GraphQuestLineInfo();
	
	public UIContainer Container;
	public UILabel Reward;
	public UILabel Title;
	
	public UILabel	SplitLabel;
	public List<UILabel> SplitStraightLabel = new List<UILabel>();
	
	public Dictionary<int, UIQuestNode> QuestNodes = new  Dictionary<int, UIQuestNode>();
}

[AddComponentMenu("UI/Menu/UIQuestMapList")]
public class UIQuestMapList : MonoBehaviour, IInspectable
{
	/// <summary>
	/// Read by fixed index both as icons and as values compared against node backgrounds: indices
	/// 2, 4 and 9 to 14 are used, so the order must stay and the array needs at least 15 entries.
	/// </summary>
	public Texture2D[] QuestLineElements;
	
	/// <summary>
	/// Keyed by quest-line Id; GetQuestNode returns null for any quest whose line is missing here.
	/// </summary>
	public Dictionary<int, UIQuestLine> QuestLineNodes = new Dictionary<int, UIQuestLine>();
	
	/// <summary>
	/// Each field starts as a localization key and Start overwrites it with the looked-up text,
	/// which may carry placeholders such as &lt;LOCATION&gt; that are replaced per inspection.
	/// </summary>
	private string _inspectQuestInJournal			= "QJ_QuestInJournal";
	private string _inspectQuestCompleted			= "QJ_QuestCompleted";
	private string _inspectQuestToBeValidated		= "QJ_QuestToBeValidated";
	private string _inspectQuestLock				= "QJ_QuestLock";
	private string _inspectQuestLevelRequiredLock	= "QJ_QuestLevelRequiredLock";
	private string _inspectQuestAvailable			= "QJ_QuestAvailable";
	private string _inspectQuestLockByQuest			= "QJ_QuestLockByQuest";
	
	/// <summary>
	/// Names that don't parse as an int, unknown quests and quests without a node leave
	/// inspectorInfos unchanged. The branches are tested in order: completed, in the journal,
	/// completed list or finished texture, available texture, locked texture, then any other state.
	/// </summary>
	void IInspectable.PreProcessInspectorContent (ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		int questId = -1;
		if(int.TryParse(inspectorInfos.InspectedObject.name, out questId))
		{
			QuestDescription questDesc = GameFlow.QuestCatalog.GetQuestData(questId);
			if(questDesc == null)
				return;
			QuestLineDescription questLine = GameFlow.QuestCatalog.GetQuestLineData(questDesc.QuestLineId);
				
			UIQuestNode uiQuestNode = GetQuestNode(questId);
			if(uiQuestNode == null)
				return;
			UILabel questNode = uiQuestNode.Node;
			
			inspectorInfos.InspectedName = questDesc.Title;
			if(GameFlow.QuestManager.IsQuestCompleted(questId))
			{
				// This branch wins whenever IsQuestCompleted is true, before the journal is
				// checked; the text names the validator and the validator's level, or an empty
				// location if the level is unknown.
				inspectorInfos.InspectedIcon = QuestLineElements[10]; // Quest_Enabled_Complete
					
				inspectorInfos.Description = _inspectQuestToBeValidated;
				inspectorInfos.Description = inspectorInfos.Description.Replace("<QUEST_VALIDATOR>", questDesc.ValidatorName);
				WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(questDesc.ValidatorLevelId);
				inspectorInfos.Description = inspectorInfos.Description.Replace("<LOCATION>", (levelInfo != null ? levelInfo.InGameName : string.Empty));
			}
			else if(GameFlow.QuestManager.QuestsList.ContainsKey(questId))
			{
				// If no objective qualifies, only the inspected name is set in this branch and
				// icon and description keep their earlier values.
				QuestObjective currentObjective = null;
				
				List<QuestObjective> objectives;
				GameFlow.QuestManager.GetObjectiveDescription(questDesc, out objectives);
				
				// Takes the first objective that is either not completed or cannot be set as
				// completed.
				foreach(QuestObjective objective in objectives)
				{
					if(!objective.Status.Completed || !objective.Infos.CanBeSetAsCompleted())
					{
						currentObjective = objective;
						break;
					}
				}
				
				if(currentObjective != null)
				{
					inspectorInfos.Description =  _inspectQuestInJournal;
					inspectorInfos.InspectedIcon =  QuestLineElements[9]; // Quest_Enabled_WithQuestFleche
						
					string objectiveDescription = currentObjective.Infos.DescriptionText;
					// Progress is appended only for counted objectives: TotalCount 5 with
					// CountLeft 2 gives ": 3/5".
					if(currentObjective.Infos.TotalCount > 1)
					{
						objectiveDescription += string.Format(": {0}/{1}", (currentObjective.Infos.TotalCount - currentObjective.Status.CountLeft), currentObjective.Infos.TotalCount);
					}
				
					inspectorInfos.Description = inspectorInfos.Description.Replace("<OBJECTIVE>", objectiveDescription);
				
					WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(currentObjective.Infos.LevelId);
					inspectorInfos.Description = inspectorInfos.Description.Replace("<LOCATION>", (levelInfo != null ? levelInfo.InGameName : string.Empty));
				}
			}
			else if(GameFlow.QuestManager.CompletedQuestsList.Contains(questId) || 
					questNode.Style.normal.background == QuestLineElements[4]) // Quest_Graph_Jalon_Enabled_OK
			{		
				// Reached for quests not in the journal that are in the completed list or whose
				// node already shows the index-4 texture.
				inspectorInfos.InspectedIcon = QuestLineElements[12];
				inspectorInfos.Description = _inspectQuestCompleted;
			}
			else if(questNode.Style.normal.background == QuestLineElements[11]) // Available
			{
				// From here on the state is read back from the node's background, so it depends on
				// whatever set that texture; this case names the quest giver and the giver's
				// level.
				inspectorInfos.Description = _inspectQuestAvailable;
				inspectorInfos.InspectedIcon = QuestLineElements[11];  // Quest_Enabled
					
				inspectorInfos.Description = inspectorInfos.Description.Replace("<QUEST_GIVER>", questDesc.QuestgGiverName);

				WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(questDesc.QuestGiverLevelId);
				inspectorInfos.Description = inspectorInfos.Description.Replace("<LOCATION>", (levelInfo != null ? levelInfo.InGameName : string.Empty));
				
			}
			else if(questNode.Style.normal.background == QuestLineElements[2])
			{
				// The level rule is checked first: a level 7 character and LevelRequired 10 get
				// the level message with "10". Otherwise the text names the previous quest on the
				// same line or, for a line's first quest, the last quest of the previous line.
				inspectorInfos.InspectedIcon = QuestLineElements[14];
				if(GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel < questDesc.LevelRequired)
				{
					inspectorInfos.Description = _inspectQuestLevelRequiredLock;	
					inspectorInfos.Description = inspectorInfos.Description.Replace("<LEVEL_REQUIRED>", questDesc.LevelRequired.ToString());
				}
				else	
				{
					QuestDescription prevQuestInQuestLine = GameFlow.QuestCatalog.GetPreviousQuestOnQuestLine(questLine, questDesc);
					if(prevQuestInQuestLine != null)
					{
						inspectorInfos.Description = _inspectQuestLockByQuest;
						inspectorInfos.Description = inspectorInfos.Description.Replace("<QUEST_NAME>", prevQuestInQuestLine.Title);
					}
					else
					{
						QuestLineDescription parentQuestLine = GameFlow.QuestCatalog.GetPreviousQuestLine(questLine);
						QuestDescription prevQuest = GameFlow.QuestCatalog.GetLastQuest(parentQuestLine);
						inspectorInfos.Description = _inspectQuestLockByQuest;
						inspectorInfos.Description = inspectorInfos.Description.Replace("<QUEST_NAME>", prevQuest.Title);
					}
				}
			}
			else
			{
				// Any other node background gives the generic locked text with its own icon.
				inspectorInfos.InspectedIcon = QuestLineElements[13];
				inspectorInfos.Description = _inspectQuestLock;	
			}
		}
	}
	
	/// <summary>
	/// Only the pre-process step fills content; these two hooks do no work.
	/// </summary>
	void IInspectable.PostProcessInspectorContent (ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}
	
	void IInspectable.UpdateInspectorContent (ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}
	
	/// <summary>
	/// Each call passes a key and receives the text back into the same field, so the fields hold
	/// keys until Start has run.
	/// </summary>
	public void Start()
	{	
		GameGlobals.LocalizationHandler.GetUIText(_inspectQuestInJournal, out _inspectQuestInJournal);
		GameGlobals.LocalizationHandler.GetUIText(_inspectQuestCompleted, out _inspectQuestCompleted);
		GameGlobals.LocalizationHandler.GetUIText(_inspectQuestToBeValidated, out _inspectQuestToBeValidated);
		GameGlobals.LocalizationHandler.GetUIText(_inspectQuestLock, out _inspectQuestLock);
		GameGlobals.LocalizationHandler.GetUIText(_inspectQuestAvailable, out _inspectQuestAvailable);
		GameGlobals.LocalizationHandler.GetUIText(_inspectQuestLockByQuest, out _inspectQuestLockByQuest);
		GameGlobals.LocalizationHandler.GetUIText(_inspectQuestLevelRequiredLock, out _inspectQuestLevelRequiredLock);
	}
	
	/// <summary>
	/// Returns null when the quest or its line is unknown, the line has no entry in QuestLineNodes,
	/// or the line has no node for that quest.
	/// </summary>
	public UIQuestNode GetQuestNode(int questId)
	{
		QuestDescription questDesc = GameFlow.QuestCatalog.GetQuestData(questId);
		if(questDesc != null)
		{
			QuestLineDescription questLine = GameFlow.QuestCatalog.GetQuestLineData(questDesc.QuestLineId);
			
			if(questLine != null && 
			   QuestLineNodes.ContainsKey(questLine.Id) &&
			   QuestLineNodes[questLine.Id].QuestNodes.ContainsKey(questDesc.Id))
			{
				return QuestLineNodes[questLine.Id].QuestNodes[questDesc.Id];
			}
		}
		
		return null;
	}
	
}
