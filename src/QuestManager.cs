/*
 * Keeps the client-side quest log: statuses of accepted quests keyed by id, ids of quests turned
 * in, and the id of the quest shown as active, where -1 means none. Awake registers the component
 * globally and Start subscribes to character and NPC handler events. The first character data with
 * a player seeds all of this state, and later events add quests, update objective counts, mark
 * completions and remove turned-in quests. Each change also drives the HUD trackers, analytics
 * logging and the public completion events. The active quest is chosen by SetActiveQuest, and
 * SetNextActiveQuest picks a fallback whenever the current one is gone.
 */
using System.Collections.Generic;
using System.Linq;
using A2m.Server;
using UnityEngine;
public class QuestManager : MonoBehaviour {
  public delegate void OnQuestAdded(int questId);
  public delegate void OnQuestCompletedHandler(int questId);
  public event OnQuestCompletedHandler OnQuestCompleted;
  public delegate void OnQuestObjectiveCompletedHandler(int questId, int objectiveId);
  public event OnQuestObjectiveCompletedHandler OnQuestObjectiveCompleted;

	#region Private Fields
	/// <summary>
	/// Makes sure only the first character data that carries a player seeds the log; later
	/// character data is ignored.
	/// </summary>
	private bool _characterDataReceived;
	/// <summary>
	/// After character data arrives, this points at the character data's own CompletedQuests list
	/// object, so ids added in OnQuestComplete go into that same list.
	/// </summary>
	private List<int> _completedQuestsList						= new List<int>();
	/// <summary>
	/// Holds only quests that are accepted and not yet turned in. OnQuestComplete removes an entry,
	/// so a status marked completed stays here until the turn-in.
	/// </summary>
	private Dictionary<int, QuestStatus> _questsLists			= new Dictionary<int, QuestStatus>();
	private int _activeQuestID									= -1;

	/// <summary>
	/// Starts as a localization key that Start replaces with the localized text through the out
	/// parameter. It is then put directly in front of an objective's description, with no
	/// separator.
	/// </summary>
	private string _completedText								= "COMPLETED";
	#endregion
	#region Public Fields

	/// <summary>
	/// Invoked at the end of every AddQuest call, including calls for a quest that was already in
	/// the log.
	/// </summary>
	public OnQuestAdded OnQuestAddedNotify;
  #endregion

  #region Getters/Setters

  public int ActiveQuestID { get { return _activeQuestID; } }

  public List<int> CompletedQuestsList { get { return _completedQuestsList; } }

  public Dictionary<int, QuestStatus> QuestsList { get { return _questsLists; } }

  /// <summary>
  /// Check if the quest has been completed (server side at least)
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public bool IsQuestCompleted(int id) {
    // Reads the server-set completed flag, so it is true only while the quest is still in the log.
    // After the turn-in the entry is gone and this returns false.
    if (_questsLists.ContainsKey(id))
      return _questsLists[id].Completed;
    return false;
  }

  /// <summary>
  /// Check if the quest has been completed (server side at least)
  /// And then validated by the NPC (removed from it's list)
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public bool IsQuestCompletedAndValidated(int id) {
    return _completedQuestsList.Contains(id);
  }

  /// <summary>
  /// Character is already working on tribe quest if he has validated quest 938
  /// </summary>
  /// <returns></returns>
  public bool IsWorkingOnTribeQuests() {
    return IsQuestCompletedAndValidated(938);
  }

  /// <summary>
  /// Maps the player's allegiance to a fixed starting quest id. Any other tribe value leaves -1.
  /// </summary>
  public int GetStartingTribeQuestForTribe() {
    TribeType playerTribeType         = GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance;
    int questId                       = -1;

    switch (playerTribeType) {
      case TribeType.Pyromancers: {
        questId = 978;
      } break;

      case TribeType.Geomancers: {
        questId = 831;
      } break;

      case TribeType.Hydromancers: {
        questId = 976;
      } break;

      case TribeType.Aeromancers: {
        questId = 977;
      } break;
    }

    return questId;
  }
  #endregion

  #region Public Methods

  public void Awake() {
    // Reparents under the permanent manager folder, then registers itself as the global quest
    // manager.
    gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
    GameFlow.QuestManager = this;
  }

  public void Start() {
    // Handlers are attached here and removed in OnApplicationQuit. Both lists have to stay in step
    // when events are added.
    GameGlobals.CharacterHandler.OnCharacterData += OnCharacterData;
    GameGlobals.NpcHandler.OnAllObjectivesComplete += OnAllObjectivesComplete;
    GameGlobals.NpcHandler.OnQuestComplete += OnQuestComplete;
    GameGlobals.NpcHandler.OnQuestObjectiveUpdate += OnQuestObjectiveUpdate;
    GameGlobals.NpcHandler.OnQuestObjectiveComplete += OnQuestObjectiveComplete;
    GameGlobals.NpcHandler.OnNewQuest += OnNewQuest;
    GameGlobals.ExtLevelEditor.OnGoToEventSuccess += OnGoToEventSuccess;
    GameGlobals.LocalizationHandler.GetUIText(_completedText, out _completedText);
  }

  public bool IsNewbPlayerWithInGameQuests() {
    // Returns true for players above level 1 and for allegiances other than the four listed. At
    // level 1 or below it returns true only when the tribe's quest is in the log, completed, or
    // turned in.
    if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel <= 1) {
      // Player is level 1, check if it finished the tribe specific quests.
      TribeType playerTribeType = GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance;
      if (playerTribeType == TribeType.Pyromancers) {
        return IsQuestAcceptedOrCompletedOrValidated(972);
      }
      else if(playerTribeType == TribeType.Hydromancers) {
        return IsQuestAcceptedOrCompletedOrValidated(970);
      }
      else if(playerTribeType == TribeType.Aeromancers) {
        return IsQuestAcceptedOrCompletedOrValidated(971);
      }
      else if(playerTribeType == TribeType.Geomancers) {
        return IsQuestAcceptedOrCompletedOrValidated(965);
      }
    }

    return true;
  }

  /// <summary>
  /// Helper that checks if the quest is being working on
  /// </summary>
  /// <param name="questId"></param>
  /// <returns></returns>
  private bool IsQuestAcceptedOrCompletedOrValidated(int questId) {
    return IsQuestAccepted(questId) || IsQuestCompleted(questId) || IsQuestCompletedAndValidated(questId);
  }

  /// <summary>
  /// Add the quest to the player instance
  /// </summary>
  /// <param name="quest"></param>
  public void AddQuest(QuestStatus quest) {
    // A duplicate id is neither stored nor logged, but the added-notification below still fires
    // for it.
    if (!_questsLists.ContainsKey(quest.Id)) {
      _questsLists.Add(quest.Id, quest);

      Omniture.LogOmniture("MQStats.startQuest2",
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UPN],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.RelayStatsClass],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.RelayStatsRace],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.LoginId],
                           GameFlow.QuestCatalog.GetQuestData(quest.Id).Title.Replace(" ", string.Empty),
                           quest.Id,
                           GameFlow.InfoLevel.Tribe);
      QuestDescription theQuest = GameFlow.QuestCatalog.GetQuestData(quest.Id);

      // Analytics failures are swallowed so they cannot stop the notification that follows.
      try {
        Analytics.Quests.OnAccept(theQuest);
      }
      catch {
      }
    }
    if (OnQuestAddedNotify != null)
      OnQuestAddedNotify(quest.Id);
  }

  /// <summary>
  /// Delegated method from the npchandler to notify that a quest is completed
  /// </summary>
  /// <param name="questID"></param>
  public void OnQuestComplete(int questID) {
    // The entry is removed before SetNextActiveQuest runs. That removal is what lets its "active
    // quest no longer in the log" check pick a replacement.
    if (_questsLists.ContainsKey(questID)) {
				_questsLists.Remove(questID);
      Omniture.LogOmniture("MQStats.completeQuest2",
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UPN],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.RelayStatsClass],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.RelayStatsRace],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.LoginId],
                           GameFlow.QuestCatalog.GetQuestData(questID).Title.Replace(" ", string.Empty),
                           questID,
                           GameFlow.InfoLevel.Tribe);
      QuestDescription theQuest = GameFlow.QuestCatalog.GetQuestData(questID);

      try {
        Analytics.Quests.OnCompleted(theQuest);
      }
      catch {
      }
      if (questID == _activeQuestID)
				SetNextActiveQuest(theQuest);
    }

    // The tracker turn-in, the completed-list append and the event run even when the id was not in
    // the log.
    GameFlow.HUDWindow.QuestTracker.TurnIn(questID);

    _completedQuestsList.Add(questID);
    NotifyQuestCompleted(questID);
  }

  public void SetNextActiveQuest(QuestDescription validatedQuest) {
    // Takes the tribe from the finished quest's quest line. A null quest or a missing line leaves
    // None, and then no tribe is preferred.
    TribeType tribeType                 = TribeType.None;

    if (validatedQuest != null)
    {
      QuestLineDescription questLine    = GameFlow.QuestCatalog.GetQuestLineData(validatedQuest.QuestLineId);
      if (questLine != null)
        tribeType                       = questLine.TribeType;
    }

    SetNextActiveQuest(tribeType);
  }

  public void SetNextActiveQuest(TribeType tribe) {
    // Acts only when there is no valid active quest. It takes the first quest in sorted order
    // whose line belongs to the given tribe, and otherwise the first key of the dictionary, which
    // follows dictionary enumeration order rather than the sort. An empty log clears the active
    // quest.
    if (_activeQuestID == -1 || !_questsLists.ContainsKey(_activeQuestID))
    {
      if (_questsLists.Count > 0)
      {
        int nextQuestId = -1;

        if (tribe != TribeType.None)
        {
          // Set as active the first quest from the same quest line as the quest that just got validated
          foreach (QuestStatus questStatus in GameFlow.QuestManager.GetSortedQuestList()) {
            QuestDescription quest          = GameFlow.QuestCatalog.GetQuestData(questStatus.Id);
            QuestLineDescription questLine  = GameFlow.QuestCatalog.GetQuestLineData(quest.QuestLineId);

            if (questLine != null && tribe == questLine.TribeType)
            {
              nextQuestId = quest.Id;
              break;
            }
          }
        }

        // If no quest from the same tribe was found, take the first one available.
        nextQuestId                         = (nextQuestId == -1) ? _questsLists.Keys.ElementAt(0) : nextQuestId;
        SetActiveQuest(nextQuestId);
      }
      else
        SetActiveQuest(-1);
    }
  }

  public void SetActiveQuest(int questId) {
    // A known id updates both HUD trackers, records the id and tells the NPC handler. Any other
    // id, including -1, clears the tracker, stores -1 and sends 0 to the NPC handler.
    if (questId != -1 && _questsLists.ContainsKey(questId))
    {
      Debug.Log("questId : " + questId);
      GameFlow.HUDWindow.QuestTracker.NewQuest(_questsLists[questId]);
      GameFlow.HUDWindow.ObjectiveTracker.UpdateQuestInfo(_questsLists[questId]);
      GameFlow.HUDWindow.ObjectiveTracker.StartQuestTitleFade();
      _activeQuestID = questId;
      GameGlobals.NpcHandler.SetActiveQuest(questId);
      GameFlow.HUDWindow.UIActivityHubQuestTracker.UpdateQuestTrackerButtons();
    }
    else
    {
      GameFlow.HUDWindow.QuestTracker.NewQuest(null);
      _activeQuestID = -1;
      GameGlobals.NpcHandler.SetActiveQuest(0); // request for no quest !!!
      GameFlow.HUDWindow.UIActivityHubQuestTracker.UpdateQuestTrackerButtons();
    }

    // For Omniture logging
    if(GameFlow.QuestCatalog != null && GameFlow.QuestCatalog.GetQuestData(questId) != null && !string.IsNullOrEmpty(GameFlow.QuestCatalog.GetQuestData(questId).Title))
      Omniture.LogOmniture("mq.user.setActiveQuest", questId, GameFlow.QuestCatalog.GetQuestData(questId).Title.Replace(" ", string.Empty));
  }

  public bool IsQuestAccepted(int questID) {
    return _questsLists.ContainsKey(questID);
  }

  private void OnApplicationQuit() {
    GameGlobals.CharacterHandler.OnCharacterData -= OnCharacterData;
    GameGlobals.NpcHandler.OnAllObjectivesComplete -= OnAllObjectivesComplete;
    GameGlobals.NpcHandler.OnQuestComplete -= OnQuestComplete;
    GameGlobals.NpcHandler.OnQuestObjectiveUpdate -= OnQuestObjectiveUpdate;
    GameGlobals.NpcHandler.OnQuestObjectiveComplete -= OnQuestObjectiveComplete;
    GameGlobals.NpcHandler.OnNewQuest -= OnNewQuest;
    GameGlobals.ExtLevelEditor.OnGoToEventSuccess -= OnGoToEventSuccess;
  }

  private void OnEnable() {
    // The global reference follows the component's enabled state: set on enable, cleared on
    // disable.
    GameFlow.QuestManager = this;
  }

  private void OnDisable() {
    GameFlow.QuestManager = null;
  }

  public void OnCharacterData(int userId, SyncedPlayer player, CharacterLightData characterLightData, string levelName) {
    if (player != null && !_characterDataReceived)
    {
      _characterDataReceived = true;
      // The light data must actually be a CharacterData, or this cast throws.
      CharacterData characterData = (CharacterData) characterLightData;


      _completedQuestsList = characterData.CompletedQuests;
      // Clears the log and rebuilds it from the server's quest log, replacing any earlier
      // contents.
      _questsLists.Clear();

      foreach (QuestStatus questStat in characterData.QuestLog)
      {
          _questsLists.Add(questStat.Id, questStat);
      }

      // The server's active quest is restored only if it is in the log. Otherwise a quest is
      // chosen with the player's allegiance as the preferred tribe.
      if (_questsLists.ContainsKey(characterData.ActiveQuestId))
        SetActiveQuest(characterData.ActiveQuestId);

      if (_activeQuestID == -1)
        SetNextActiveQuest(characterLightData.Allegiance);
    }
  }

  public void NewActiveQuest(int newQuestID) {
    // Switches to the given quest if it is known. Otherwise the current active quest, if there is
    // one, is turned in on the tracker and the active quest is cleared.
    if (newQuestID != -1 && _questsLists.ContainsKey(newQuestID))
    {
      SetActiveQuest(newQuestID);
    }
    else
    {
      if (_activeQuestID != -1)
        GameFlow.HUDWindow.QuestTracker.TurnIn(_activeQuestID);
      SetActiveQuest(-1);
    }
  }

  public void OnNewQuest(QuestStatus quest, bool setAsActive) {
    // Adds first, so NewActiveQuest can find the quest in the log when it is asked to activate it.
    AddQuest(quest);
    GameFlow.HUDWindow.UIActivityHubQuestTracker.UpdateQuestTrackerButtons();
    if (setAsActive)
      NewActiveQuest(quest.Id);
  }

  public void OnAllObjectivesComplete(int id) {
    // Marks the stored status Completed and updates the tracker. The quest stays in the log until
    // OnQuestComplete.
    if (_questsLists.ContainsKey(id)) {
      GameFlow.HUDWindow.QuestTracker.QuestCompleted(id);
      _questsLists[id].Status = QuestStatus.QuestState.Completed;
    }
  }

  public void OnQuestObjectiveUpdate(int questId, int objectiveId, int currentCount) {
    string message									= string.Empty;
    // currentCount is the number still left. Zero is ignored here, and completion arrives through
    // OnQuestObjectiveComplete.
    if (currentCount != 0) {
      if (_questsLists.ContainsKey(questId) && _questsLists[questId].Objectives.ContainsKey(objectiveId)) {
        ObjectiveDescription objective				= GameFlow.QuestCatalog.GetQuestData(questId).Objectives[objectiveId];
        _questsLists[questId].Objectives[objectiveId].CountLeft			= currentCount;

        // When a description is empty or contains "None", the stored count is updated but the HUD
        // is left alone.
        if (!string.IsNullOrEmpty(objective.DescriptionText) && !objective.DescriptionText.Contains("None")) {
          message += objective.DescriptionText;
          // The progress suffix appears only after some progress. With TotalCount 5 and
          // currentCount 3 the message ends with ": 2/5"; with currentCount 5 there is no suffix.
          if (objective.TotalCount - currentCount != objective.TotalCount)
            message += string.Format(": {0}/{1}", objective.TotalCount - currentCount, objective.TotalCount);

					GameFlow.HUDWindow.QuestTracker.QuestObjectiveUpdate(questId, objectiveId, currentCount);
					GameFlow.HUDWindow.PlayUISound("OnObjectiveCompleted");
					GameFlow.HUDWindow.ObjectiveTracker.TempQuestInfo(_questsLists[questId], objectiveId);
					GameFlow.HUDWindow.PopupMessage(message);
        }
      }
    }
  }

  public void OnQuestObjectiveComplete(int questId, int objectiveId) {
    LogFacade.debug(LogFacade.Context.Quest, "QuestManager.OnQuestObjectiveComplete questId=" + questId + " objectiveId=" + objectiveId);
    string message									= "Objective completed !";

    // An unknown quest or objective id is ignored entirely, so no logging, sound or event happens.
    if (_questsLists.ContainsKey(questId) && _questsLists[questId].Objectives.ContainsKey(objectiveId)) {
      _questsLists[questId].Objectives[objectiveId].Completed		= true;

			QuestDescription questDesc	= GameFlow.QuestCatalog.GetQuestData(questId);

      Omniture.LogOmniture("MQStats.questStep2",
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UPN],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.RelayStatsClass],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.RelayStatsRace],
                           GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.LoginId],
                           questDesc.Title.Replace(" ", string.Empty),
                           questDesc.Objectives[objectiveId].Type.ToString(),
                           questId,
                           GameFlow.InfoLevel.Tribe);

      Analytics.Quests.OnObjectiveComplete( questDesc, questDesc.Objectives[objectiveId] );

			ObjectiveDescription objective	= questDesc.Objectives[objectiveId];
      // The localized completed text is placed directly before the objective's description.
      message						= _completedText + objective.DescriptionText;

      GameFlow.HUDWindow.PlayUISound("OnQuestCompleted");
      GameFlow.HUDWindow.QuestTracker.ObjectiveCompleted(questId, objectiveId);
      GameFlow.HUDWindow.ObjectiveTracker.TempQuestInfo(_questsLists[questId], objectiveId);

      // Subscribers are called only after the stored objective has been marked completed and the
      // HUD has been updated.
      if(OnQuestObjectiveCompleted != null)
      {
        LogFacade.debug(LogFacade.Context.Quest, "QuestManager.OnQuestObjectiveComplete COUNT=" + OnQuestObjectiveCompleted.GetInvocationList().GetLength(0));
        OnQuestObjectiveCompleted(questId, objectiveId);
      }
    }
  }

  private void OnGoToEventSuccess(bool changeLevelSuccess, bool snapCharacterSuccess, int eventLevelId) {
    if (!changeLevelSuccess && snapCharacterSuccess) {
    }
  }

  #endregion

  #region Private Methods

  /// <summary>
  /// Generates the objective list of the desired quest
  /// Returns true if the quest is completed, otherwise false
  /// </summary>
  /// <returns></returns>
  public bool GetObjectiveDescription(QuestDescription questDescription, out List<QuestObjective> questObjectives) {
    // Generate the objective list
    questObjectives = new List<QuestObjective>();

    List<QuestObjective> tempQuestObjective	  = new List<QuestObjective>();
    List<int> completedObjectives			    	= new List<int>();
    List<int> setObjectives                   = new List<int>();

    foreach (KeyValuePair<int, ObjectiveDescription> objective in questDescription.Objectives) {
      QuestObjective objDesc					= new QuestObjective();

      objDesc.Objective						    = null;
      objDesc.Text							      = null;
      objDesc.CheckBox						    = null;
      objDesc.Id							        = objective.Key;
      objDesc.Infos							      = objective.Value;

      if (!_questsLists.ContainsKey(questDescription.Id)) { continue; }

      if (_questsLists[questDescription.Id].Objectives.ContainsKey(objDesc.Id))
        objDesc.Status						      = _questsLists[questDescription.Id].Objectives[objDesc.Id];
      else
        objDesc.Status						      = new QuestStatus.Objective(objDesc.Infos.TotalCount);

      objDesc.QuestTrackerText                = objDesc.Infos.DescriptionText;

      tempQuestObjective.Add(objDesc);
    }

    // Sorting comes first so that the first objective of each SET_SCOPE order value is the one
    // kept and shown.
    tempQuestObjective.Sort(new ObjectiveSorter());

    foreach (QuestObjective sortedObjective in tempQuestObjective) {
      bool skipObjective							      = false;

      if (!string.IsNullOrEmpty(sortedObjective.Infos.DescriptionText.Trim())) {
        // Descriptions containing "None" are hidden, except for ENTER_COMBAT_WITH objectives.
        if (sortedObjective.Infos.DescriptionText.Contains("None") && sortedObjective.Infos.Type != ObjectiveEnum.ENTER_COMBAT_WITH) {
          skipObjective							          = true;
        }

        if (sortedObjective.Infos.Type == ObjectiveEnum.SET_SCOPE) {
          // Later SET_SCOPE objectives with the same order are hidden. If they have progress, it
          // is folded into the kept entry: the lowest count left wins, and a completed duplicate
          // sets the count to 0 and marks the kept entry completed. For example, with the kept
          // entry at 3 left and a duplicate at 1 left, the kept entry becomes 1.
          if (!setObjectives.Contains(sortedObjective.Infos.Order)) {
            setObjectives.Add(sortedObjective.Infos.Order);
          }
					else {
            if (sortedObjective.Status.CountLeft != sortedObjective.Infos.TotalCount) {
              foreach (QuestObjective questObjective in questObjectives) {
                if (questObjective.Infos.Type == ObjectiveEnum.SET_SCOPE && questObjective.Infos.Order == sortedObjective.Infos.Order) {
                  int countLeft                 = sortedObjective.Status.CountLeft;
                  if (sortedObjective.Status.Completed) {
                    countLeft                   = 0;
                    questObjective.Status.Completed = true;
                    if (completedObjectives.Contains(questObjective.Infos.Id))
                      completedObjectives.Remove(questObjective.Infos.Id);
                  }

                  if (countLeft < questObjective.Status.CountLeft) {
                    questObjective.Status.CountLeft = countLeft;
                  }
                }
              }
            }
            skipObjective                       = true;
          }
        }

        if (!skipObjective) {
          questObjectives.Add(sortedObjective);
        }
      }

      // Objectives with a blank description are not shown but can still count as outstanding. An
      // objective counts as done only if it is completed and CanBeSetAsCompleted allows it.
      if (!skipObjective) {
        if (!sortedObjective.Status.Completed || !sortedObjective.Infos.CanBeSetAsCompleted())
          completedObjectives.Add(sortedObjective.Id);
      }
    }

    // Check the objective status from the server
    foreach (QuestObjective questObjective in questObjectives) {

      // If over 1 objective to complete... add the number of objective
      if (questObjective.Infos.TotalCount > 1 && questObjective.Infos.Type != ObjectiveEnum.ENTER_COMBAT_WITH) {
        int count							 = 0;
        int max								 = 0;
        if (questObjective.Status.Completed)
        {
          count              = questObjective.Infos.TotalCount;
          max                  = count;
        }
        else
        {
          count           = questObjective.Infos.TotalCount - questObjective.Status.CountLeft;
          max															 = questObjective.Infos.TotalCount;
        }
        questObjective.QuestTrackerText		+= string.Format(": {0}/{1}", count, max);
      }
    }
    return completedObjectives.Count == 0;
  }

  #endregion

  #region Notifiers

  public void NotifyQuestCompleted(int questId) {
    // Raises the public completion event only when there are subscribers.
    if (OnQuestCompleted != null)
      OnQuestCompleted(questId);
  }

    #endregion

    public List<QuestStatus> GetSortedQuestList()
    {
      // Returns a new list each call, so sorting it never reorders the dictionary.
      List<QuestStatus> questList			= _questsLists.Values.ToList();
      questList.Sort(new QuestSorter());

      return questList;
    }
}
/// <summary>
/// Orders quests by the tribe, quest type, order and case-insensitive name of their quest line,
/// then by position within the line, then by title. If a's quest or quest line is missing from the
/// catalog the result is 1; otherwise, if only b's is missing, it is -1.
/// </summary>
public class QuestSorter : IComparer<QuestStatus> {
    /// <summary>
    /// return -1 if a quest comes first|| 0 if they are in the samer quest line || 1 if b comes first in the list
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public virtual int Compare(QuestStatus a, QuestStatus b)
    {
        int ret                    = 0;
        QuestDescription questA    = GameFlow.QuestCatalog.GetQuestData(a.Id);
        QuestDescription questB    = GameFlow.QuestCatalog.GetQuestData(b.Id);

        if (questA != null && questB != null)
        {
            QuestLineDescription questLineA    = GameFlow.QuestCatalog.GetQuestLineData(questA.QuestLineId);
            QuestLineDescription questLineB    = GameFlow.QuestCatalog.GetQuestLineData(questB.QuestLineId);

            if (questLineA != null && questLineB != null)
            {
                ret    = questLineA.TribeType.CompareTo(questLineB.TribeType);
                if (ret == 0)
                {
                    ret    = questLineA.QuestType.CompareTo(questLineB.QuestType);
                    if (ret == 0)
                    {
                        ret    = questLineA.Order.CompareTo(questLineB.Order);
                        if (ret == 0)
                        {
                            ret    = questLineA.InGameName.ToLower().CompareTo(questLineB.InGameName.ToLower());
                            if (ret == 0)
                            {
                                ret    = GameFlow.QuestCatalog.GetQuestLineOrder(questA, questLineA).CompareTo(GameFlow.QuestCatalog.GetQuestLineOrder(questB, questLineB));
                                if (ret == 0)
                                {
                                    ret    = questA.Title.ToLower().CompareTo(questB.Title.ToLower());
                                }
                            }
                        }
                    }
                }
            }
            else if (questLineA == null)
                ret    = 1;
            else if (questLineB == null)
                ret    = -1;
        }
        else if (questA == null)
            ret    = 1;
        else if (questB == null)
            ret    = -1;

        return ret;
    }
}
