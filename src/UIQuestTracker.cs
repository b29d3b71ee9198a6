/*
 * Shows the current quest's objectives in a big panel and a small panel that slide in and out, and
 * feeds the objectives now due to the HUD objective tracker. NewQuest rebuilds one stacked row per
 * objective, while ObjectiveCompleted, QuestObjectiveUpdate and QuestCompleted edit those rows,
 * the last replacing them with a single turn-in row. TurnIn then drops the quest. Hide calls only
 * start a slide: Update polls the transition handlers and, when one panel finishes hiding, shows
 * the other, or hides the whole tracker when no quest is set. _questId gates every quest-id
 * handler, so updates for other quests are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;
using A2m;

/// <summary>
/// One tracked objective: its row widgets (set by AddNewObjective), its static description and its
/// live status.
/// </summary>
public class QuestObjective
{
    public GameObject   Objective;
    public UILabel      Text;
    public UILabel      CheckBox;

    /// <summary>
    /// id of the objective in the quest
    /// </summary>
    public int Id;  
    public string QuestTrackerText;

    // Quest info and logic
    public ObjectiveDescription Infos;
    public QuestStatus.Objective Status;
    /// <summary>
    /// For MULTISCORE objectives, these hold the prefab names and ids of the other MULTISCORE
    /// objectives sharing its Order, filled by SetMultiscoreObjectives. ObjectiveCompleted also
    /// completes this objective when any of these ids completes.
    /// </summary>
    public List<string> MultiScorePrebas = new List<string>();
    public List<int> MultiScoreIds = new List<int>();


    public override string ToString()
    {
        return string.Format("QuestObjective=ID: {0}, Text: '{1}', QuestTrackerText: '{2}'", 
            Id, Text, QuestTrackerText);
    }
}

// Implements a comparison (Order) between 2 QuestObjective objects
public class ObjectiveSorter : IComparer<QuestObjective>
{
    /// <summary>
    /// Orders by Infos.Order, then DisplayPriority, then DescriptionText; both arguments need a
    /// non-null Infos.
    /// </summary>
    public int Compare(QuestObjective a, QuestObjective b)
    {
		var compare = 0;
		compare = a.Infos.Order.CompareTo(b.Infos.Order);

		if (compare == 0)
		{
			compare = a.Infos.DisplayPriority.CompareTo(b.Infos.DisplayPriority);

			if (compare == 0)
			{
				compare = a.Infos.DescriptionText.CompareTo(b.Infos.DescriptionText);
			}
		}

		return compare;
    }
}

public class UIQuestTracker : MonoBehaviour 
{
    // Text of the objectif
    public Texture  CheckBox;

    public Texture  CheckBoxChecked;

    public Color    ObjectifColor;

    public Color    ObjectifCompletedColor;

	public float    OffSetYObjectives;

    public GameObject ObjectifPrefab;

    // -----------------------------------
    // PUBLIC METHODES
    // -----------------------------------

    public List<QuestObjective> CurrentObjectives
    {
        // Returns the live list of objectives currently due, not a copy, so callers see later
        // changes.
        get { return _currentOrderObjectives; }
    }

    public QuestStatus CurrentQuest                        
    {
        get { return _currentQuest; }
    }

	public List<QuestObjective> CurrentQuestObjectives
	{
		// Every row of the current quest, including the turn-in row after QuestCompleted.
		get { return _objectives; }
	}

    /// <summary>
    /// Only gates the SetDisplay calls in NewQuest and TriggerQuestTrackerPopup; setting it false
    /// does not hide a tracker that is already visible.
    /// </summary>
    public bool CanDisplayOnScreen
    {
        get
        {
            return _canDisplayOnScreen;
        }
        set
        {
            _canDisplayOnScreen = value;
        }
    }

    /// <summary>
    /// True when the big panel is shown or is about to be shown once a pending small-panel slide
    /// ends.
    /// </summary>
    public bool BigQuestTrackerOnScreen
    {
        get
        {
            return _bigQuestTrackerOnScreen;
        }
    }

	/// <summary>
	/// Child paths must match the prefab. The default bottom y and objectives height recorded here
	/// are the values NewQuest and QuestCompleted reset the layout to. The final
	/// HideBigQuestTracker starts a slide whose end, with no quest set, makes Update hide the main
	/// container.
	/// </summary>
	public void Start()
	{
		_objectivesContainer = transform.FindChild("1_BigQuestTracker/2_BQT_ObjectivesContainer").GetComponent<UIContainer>();
		_bottomContainer = transform.FindChild("1_BigQuestTracker/3_BQT_BottomContainer").GetComponent<UIContainer>();
		_topContainer = transform.FindChild("1_BigQuestTracker/1_BQT_TopContainer").GetComponent<UIContainer>();
		_title = transform.FindChild("1_BigQuestTracker/4_BQT_QuestTitle").GetComponent<UILabel>();
		_mainContainer = GetComponent<UIContainer>();
        _bigQuestTrackerTransHandler = transform.FindChild("1_BigQuestTracker").gameObject.GetComponent<UITransitionHandler>();
        _smallQuestTrackerTransHandler = transform.FindChild("2_SmallQuestTracker").gameObject.GetComponent<UITransitionHandler>();

        _defaultBottomYPos = _bottomContainer.RenderWindow.WindowParams.y;
        _defaultObjContainerHeight = _objectivesContainer.RenderWindow.WindowParams.height;
        
        HideBigQuestTracker();
	}
    
    public void Update()
    {
        // Auto-close countdown: after NewQuest sets 2, the big panel starts hiding on the first
        // frame where the summed frame times exceed 2 seconds.
        if (_delayedBigQuestTrackerClosing)
        {
            _delayClosingStartTime -= Time.deltaTime;

            if (_delayClosingStartTime < 0)
            {
                _delayedBigQuestTrackerClosing = false;

                if (_bigQuestTrackerOnScreen)
                {
                    HideBigQuestTracker();
                }
            }
        }

        // Transition on/off is done.
        if (_bigQuestTrackerHiding && !_bigQuestTrackerTransHandler.IsInTransition())
        {
            // Both big-panel flags are cleared only here, once its slide-out ends; until then
            // ShowBigQuestTracker will not start another slide.
            _bigQuestTrackerHiding = false;
            _bigQuestTrackerAppearing = false;
            
            if (_currentQuest == null)
            {
                _mainContainer.SetDisplay(false);
            }
            else
            {
                ShowSmallQuestTracker();
            }
        }
        // Mirrors the block above: after the small panel slides out, the big one slides in, or
        // everything hides if the quest has been cleared.
        if (_smallQuestTrackerHiding && !_smallQuestTrackerTransHandler.IsInTransition())
        {
            _smallQuestTrackerHiding = false;
            _smallQuestTrackerAppearing = false;

            if (_currentQuest == null)
            {
                _mainContainer.SetDisplay(false);
            }
            else
            {
                ShowBigQuestTracker();
            }
        }
    }

    /// <summary>
    /// The hiding flag keeps repeated calls from restarting the slide and replaying the sound;
    /// Update clears it.
    /// </summary>
    public void HideBigQuestTracker()
    {
        _bigQuestTrackerOnScreen = false;

        if (!_bigQuestTrackerHiding)
        {
            _bigQuestTrackerHiding = true;
            _bigQuestTrackerTransHandler.SetTransitionSlide(_bigQuestTrackerShownPosition, _bigQuestTrackerHiddenPosition);
            GameFlow.HUDWindow.PlayUISound("OnUISlideClose");
        }
    }

    private void ShowBigQuestTracker()
    {
        _bigQuestTrackerOnScreen = true;

        if (!_bigQuestTrackerAppearing)
        {
            _bigQuestTrackerAppearing = true;
            _bigQuestTrackerTransHandler.SetTransitionSlide(_bigQuestTrackerHiddenPosition, _bigQuestTrackerShownPosition);
            GameFlow.HUDWindow.PlayUISound("OnUISlideOpen");
        }
    }

    /// <summary>
    /// Sets _bigQuestTrackerOnScreen to true in advance, because Update shows the big panel once
    /// this slide finishes.
    /// </summary>
    public void HideSmallQuestTracker()
    {
        _bigQuestTrackerOnScreen = true;

        if (!_smallQuestTrackerHiding)
        {
            _smallQuestTrackerHiding = true;
            _smallQuestTrackerTransHandler.SetTransitionSlide(_smallQuestTrackerShownPosition, _smallQuestTrackerHiddenPosition);
            GameFlow.HUDWindow.PlayUISound("OnUISlideClose");
        }
    }

    private void ShowSmallQuestTracker()
    {
        _bigQuestTrackerOnScreen = false;

        if (!_smallQuestTrackerAppearing)
        {
            _smallQuestTrackerAppearing = true;
            _smallQuestTrackerTransHandler.SetTransitionSlide(_smallQuestTrackerHiddenPosition, _smallQuestTrackerShownPosition);
            GameFlow.HUDWindow.PlayUISound("OnUISlideOpen");
        }
    }

    /// <summary>
    /// Swaps panels by hiding whichever is visible; Update shows the other one when the slide ends.
    /// </summary>
    public void ToggleQuestTrackerOnScreen()
    {
        if (_bigQuestTrackerOnScreen)
        {
            HideBigQuestTracker();
        }
        else
        {
            HideSmallQuestTracker();
        }
    }

	// Called when we receive the updated QuestsComplete from the server
	public void NewQuest(QuestStatus quest)
	{
	    // Cleared first because GetObjectivesToComplete appends to this list rather than replacing
	    // it.
	    _currentOrderObjectives.Clear();
	    
	    _currentQuest = quest;

	    // -1 marks no quest; the handlers below compare incoming quest ids against it.
	    _questId = _currentQuest == null
            ? -1
	        : _currentQuest.Id;

		// Get quest data
		var questDescription = GameFlow.QuestCatalog.GetQuestData(_questId);
        // While a loading screen is up the panels are left as they are. Otherwise the small panel
        // hides so the big one follows, or the big panel is shown directly if the tracker was not
        // displayed at all. The big panel then auto-closes after 2 seconds via Update.
        if (_currentQuest != null && !GameFlow.IsLoadingScreenEnable())
        {
            HideSmallQuestTracker();

            if (!_mainContainer.GetDisplay())
            {
                ShowBigQuestTracker();
            }

            _mainContainer.SetDisplay(true && _canDisplayOnScreen);
            _delayedBigQuestTrackerClosing = true;
            _delayClosingStartTime = 2f;
        }
		_objectivesWindowHeight = 0;
        _objectivesContainer.RenderWindow.WindowParams.height = _defaultObjContainerHeight;
        _bottomContainer.RenderWindow.WindowParams.y = _defaultBottomYPos;

		// Remove all old objectives
		for (var i = _objectives.Count - 1; i >= 0; i--)
		{
			// Rows are removed back to front and their GameObjects destroyed at once, so no stale
			// rows remain under the objectives container.
			var obj = _objectives[i];
			_objectives.Remove(_objectives[i]);
			GameObject.DestroyImmediate(obj.Objective);
			obj = null;
		}
		_objectives.Clear();
		
		if (questDescription != null)
		{
			//Title
			_title.SetText(questDescription.Title);
            
            // If objectives are still to complete, add them to the quest tracker
		    var completed = GameFlow.QuestManager.GetObjectiveDescription(questDescription, out _objectives);

		    // GetObjectiveDescription replaced _objectives through its out argument. Rows are
		    // created in that list order because AddNewObjective places each row below its
		    // predecessor in the list.
		    foreach (var obj in _objectives)
		    {
		        AddNewObjective(obj);
		    }
		    
            // Set objectives with same order as child objectives
		    SetMultiscoreObjectives(questDescription);

		    _objectivesContainer.UpdateChilds();

			if (completed)
			{
                // Set quest as completed
                QuestCompleted(_questId);
			}
			else
			{
                // Sorting happens after the rows are laid out, so it changes which objectives
                // GetObjectivesToComplete picks, not the row order on screen.
                _objectives.Sort(new ObjectiveSorter());
                GetObjectivesToComplete(-1);

                if (_currentOrderObjectives.Count > 0)
                {
                    GameFlow.HUDWindow.ObjectiveTracker.NewObjective(_currentOrderObjectives);
                }

		        _mainContainer.SetDisplay(true && _canDisplayOnScreen);
			}
		}
		else
		{
            // With no quest data, the HUD tracker is told there is nothing to follow.
            GameFlow.HUDWindow.ObjectiveTracker.NewObjective(null);
            _mainContainer.SetDisplay(false);
		}
	}

    /// <summary>
    /// Example: given MULTISCORE objectives A, B and C, all with Order 2 and item descriptions, A
    /// ends up with the prefab names and ids of B and C, and likewise for the others. Only
    /// objectives present in _objectives are filled, and only siblings that have an ItemDescription
    /// are recorded.
    /// </summary>
    private void SetMultiscoreObjectives(QuestDescription questDescription)
    {
        foreach (var curObjective in questDescription.Objectives.Values)
        {
            if (curObjective.Type == ObjectiveEnum.MULTISCORE)
            {
                foreach (var obj in _objectives)
                {
                    if (obj.Infos.Type == ObjectiveEnum.MULTISCORE &&
                        obj.Infos != curObjective && 
                        obj.Infos.Order == curObjective.Order &&
                        curObjective.ItemDescription != null)
                    {
                        obj.MultiScorePrebas.Add(curObjective.ItemDescription.PrefabName);
                        obj.MultiScoreIds.Add(curObjective.Id);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one row: its label height is measured from the text at the label's width. The row
    /// sits directly below the previous entry of _objectives, or at 0 when the objective is first
    /// or not yet in the list (IndexOf returns -1, as for the turn-in row in QuestCompleted).
    /// </summary>
    private void AddNewObjective(QuestObjective objective)
    {
        var objectifParam = (GameObject)Instantiate(ObjectifPrefab);
        objectifParam.name = "Quest " + _questId;
        var container = objectifParam.GetComponent<UIContainer>();
        var objectifLabel = objectifParam.transform.FindChild("Objective").GetComponent<UILabel>();
        var checkBoxLabel = objectifParam.transform.FindChild("CheckBox").GetComponent<UILabel>();

        objectifLabel.RenderWindow.WindowParams.height = UIUtilities.CalculateRect(objective.QuestTrackerText,
             objectifLabel.Style, objectifLabel.RenderWindow.WindowParams.width, 5).height;

        var id = _objectives.IndexOf(objective);
        if (id > 0)
        {
            var lastContainer = _objectives[id - 1].Objective.GetComponent<UIContainer>();
            container.RenderWindow.WindowParams.y = lastContainer.RenderWindow.WindowParams.y + lastContainer.RenderWindow.WindowParams.height;
        }
        else
        {
            container.RenderWindow.WindowParams.y = 0;
        }

        container.RenderWindow.WindowParams.height = objectifLabel.RenderWindow.WindowParams.height;
        // The running height grows the objectives container and pushes the bottom container down,
        // never below their defaults; e.g. rows of 20 and 30 with a default height of 40 give a
        // container of 50 and a bottom y of at least 50 plus the top container's height.
        _objectivesWindowHeight += container.RenderWindow.WindowParams.height;
        _objectivesContainer.RenderWindow.WindowParams.height = Mathf.Max(_objectivesWindowHeight, _defaultObjContainerHeight);
        _bottomContainer.RenderWindow.WindowParams.y = Mathf.Max(_objectivesWindowHeight + _topContainer.RenderWindow.WindowParams.height, _defaultBottomYPos);
        checkBoxLabel.Content.image = CheckBox;
        objectifLabel.Content.text = objective.QuestTrackerText;
        
        objectifParam.transform.parent = _objectivesContainer.transform;
        objective.Objective = objectifParam;
        objective.Text = objectifLabel;
        objective.CheckBox = checkBoxLabel;


        // Rows start unchecked; a row is shown checked only when its objective is completed and
        // its description allows it. The turn-in row has no Status, so it always starts unchecked.
        if (objective != null && objective.Status != null && objective.Status.Completed && objective.Infos.CanBeSetAsCompleted())
        {
            objective.CheckBox.Content.image = CheckBoxChecked;
            objective.Text.Style.normal.textColor = ObjectifCompletedColor;
        }
    }

    /// <summary>
    /// Handles a completion for one objective id. MULTISCORE objectives listing that id among their
    /// siblings are marked completed as well. Checked rows show the full count, e.g. TotalCount 5
    /// gives "text 5/5", and leave the due list; once that list is empty it is refilled from the
    /// next pending Order and forwarded to the HUD.
    /// </summary>
    public void ObjectiveCompleted(int questId, int questObjID)
    {
        if (questId != _questId)
        {
            return;
        }

        for (var i = 0; i < _objectives.Count; i++)
        {
            var isMultiScore = false;
            if (_objectives[i].Infos != null && _objectives[i].Infos.Type == ObjectiveEnum.MULTISCORE && _objectives[i].MultiScoreIds.Count > 0)
            {
                isMultiScore = _objectives[i].MultiScoreIds.Contains(questObjID);
                if (isMultiScore)
                {
                    _objectives[i].Status.Completed = true;
                }
            }

            if (_objectives[i].Id == questObjID  || isMultiScore)
            {
                if (_objectives[i].Infos != null && _objectives[i].Infos.CanBeSetAsCompleted())
                {
                    _objectives[i].CheckBox.Content.image = CheckBoxChecked;
                    _objectives[i].Text.Style.normal.textColor = ObjectifCompletedColor;

                    var displayText = _objectives[i].Infos.DescriptionText;
                    if (_objectives[i].Infos.TotalCount > 1)
                    {
                        displayText += " " + _objectives[i].Infos.TotalCount + "/" + _objectives[i].Infos.TotalCount;
                    }

                    _objectives[i].Text.Content.text = displayText;

                    if (_currentOrderObjectives.Contains(_objectives[i]))
                    {
                        _currentOrderObjectives.Remove(_objectives[i]);
                    }

                }
            }
        }

        if (_currentOrderObjectives.Count == 0)
        {
            GetObjectivesToComplete(-1);
        }

        if (_currentOrderObjectives.Count > 0)
        {
            GameFlow.HUDWindow.ObjectiveTracker.NewObjective(_currentOrderObjectives);
        }
    }

    /// <summary>
    /// Rewrites the progress on matching rows. The number shown is TotalCount minus currentCount,
    /// omitted when currentCount is 0; e.g. TotalCount 10 with currentCount 3 shows "text 7/10".
    /// The text colour is reset to the normal objective colour.
    /// </summary>
    public void QuestObjectiveUpdate(int questId, int questObjectiveID, int currentCount)
	{
		if (questId != _questId)
        {
            return;
        }

        foreach (var obj in _objectives)
        {
            var isMultiScore = false;
            if (obj.Infos != null && obj.Infos.Type == ObjectiveEnum.MULTISCORE && obj.MultiScoreIds.Count > 0)
            {
                isMultiScore = obj.MultiScoreIds.Contains(questObjectiveID);
            }

            if (obj.Id == questObjectiveID || isMultiScore)
            {
                var displayText = obj.Infos.DescriptionText;

                if (obj.Infos.TotalCount - currentCount != obj.Infos.TotalCount)
                {
                    displayText += " " + (obj.Infos.TotalCount - currentCount) + "/" + obj.Infos.TotalCount;
                }

                obj.Text.Content.text = displayText;
                obj.Text.Style.normal.textColor = ObjectifColor;
            }
        }
    }

    /// <summary>
    /// Marks the quest COMPLETE but returns early, keeping the rows, if any objective cannot be
    /// shown as completed. Otherwise every row is replaced by a single turn-in row built from the
    /// quest description; that row becomes the only due objective and is passed to the HUD through
    /// QuestComplete.
    /// </summary>
    public void QuestCompleted(int questId)
    {
        if (questId != _questId)
        {
            return;
        }

		_currentQuest.Status = QuestStatus.QuestState.COMPLETE;

		for (var i = _objectives.Count - 1; i >= 0; i--)
		{
			var obj = _objectives[i];
			if (!obj.Infos.CanBeSetAsCompleted())
			{
				return;
			}
		}
		_objectivesWindowHeight = 0;
        _objectivesContainer.RenderWindow.WindowParams.height = _defaultObjContainerHeight;
        _bottomContainer.RenderWindow.WindowParams.y = _defaultBottomYPos;
		// Remove all old objectives
		for (var i = _objectives.Count - 1; i >= 0; i--)
		{
			var obj = _objectives[i];
			_objectives.Remove(_objectives[i]);
			GameObject.DestroyImmediate(obj.Objective);
			obj = null;
		}

        // We need to turn in the quest      
        var questDescription = GameFlow.QuestCatalog.GetQuestData(_currentQuest.Id);
        _currentOrderObjectives.Clear();
        // The turn-in row keeps the default Id of 0, which is the id TurnIn passes to
        // ObjectiveCompleted to check it.
        var turnInObj = new QuestObjective();
        turnInObj.Infos = ObjectiveDescription.GetTurnInObjective(questDescription);
        var prefix = UIQuestDescription.GetTurnInQuestPrefix(questDescription);
        turnInObj.QuestTrackerText = prefix + " " + questDescription.ValidatorName;
        AddNewObjective(turnInObj);
        _objectives.Add(turnInObj);
        _currentOrderObjectives.Add(turnInObj);

        GameFlow.HUDWindow.ObjectiveTracker.QuestComplete(_currentOrderObjectives);
		_objectivesContainer.UpdateChilds();
    }

    /// <summary>
    /// Appends pending objectives (not completed, or never checkable) of the lowest Order reached
    /// while walking the list, where -1 means no Order chosen yet. Since NewQuest sorts _objectives
    /// by Order, pending Orders 1, 1 and 2 add the two Order 1 objectives. Callers clear the list
    /// first or call this only when it is empty.
    /// </summary>
    private void GetObjectivesToComplete(int currentOrder)
    {
        foreach (var obj in _objectives)
        {
            if (obj.Infos != null)
            {
                if (!obj.Status.Completed || !obj.Infos.CanBeSetAsCompleted())
                {
                    if (currentOrder == -1 || obj.Infos.Order <= currentOrder )
                    {
                        currentOrder = obj.Infos.Order;

                        if (obj.Infos.Order < currentOrder)
                        {
                            _currentOrderObjectives.Clear();
                        }

                        _currentOrderObjectives.Add(obj);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks the turn-in row, clears the quest and the HUD tracking, then swaps panels; because
    /// _currentQuest is now null, Update hides the whole tracker once the slide ends.
    /// </summary>
    public void TurnIn(int questId)
    {
        if (questId == _questId)
        {
            ObjectiveCompleted(questId, 0);

            _currentQuest = null;
            _currentOrderObjectives.Clear();

            GameFlow.HUDWindow.ObjectiveTracker.ResetTracking();

			ToggleQuestTrackerOnScreen();
        }
    }

    /// <summary>
    /// Matches an objective by Order and a case-insensitive prefab name and returns its live list
    /// of sibling prefab names, or null if none matches.
    /// </summary>
    public List<string> GetMultiScoreOtherTargets(int order, string mainPrefabName)
    {
        foreach (var c in _objectives)
        {
            if ( c.Infos.Order == order && c.Infos.ItemDescription != null && string.Compare(c.Infos.ItemDescription.PrefabName.ToLower(), mainPrefabName.ToLower()) == 0)
            {
                return c.MultiScorePrebas;
            }
        }
        return null;
    }

	// Use this function when user press on a special button
	public void TriggerQuestTrackerPopup()
	{
		// Acts only while the small panel is the one shown, bringing up the big panel for 2
		// seconds.
		if (_currentQuest != null && !_bigQuestTrackerOnScreen)
		{
			_mainContainer.SetDisplay(true && _canDisplayOnScreen);
            HideSmallQuestTracker();
	        _delayedBigQuestTrackerClosing = true;
	        _delayClosingStartTime = 2f;
		}
	}

    // Check if a NPC is needed for a quest
    public bool IsCurrentObjective(int objectiveId)
    {
        // Returns true only when the objective id belongs to the lowest Order still pending; it is
        // always false with no quest or once the quest is COMPLETE.
        var currentOrder = 9999;

        if (_currentQuest != null && _currentQuest.Status != QuestStatus.QuestState.COMPLETE)
        {
            foreach (var obj in CurrentQuestObjectives)
            {
                if (obj.Infos != null)
                {
                    if (!obj.Status.Completed || !obj.Infos.CanBeSetAsCompleted())
                    {

                        if (obj.Infos.Order < currentOrder)
                        {
                            currentOrder = obj.Infos.Order;
                        }
                    }
                }
            }

            foreach (var obj in CurrentQuestObjectives)
            {
                if (obj.Infos != null && obj.Id == objectiveId && obj.Infos.Order == currentOrder)
                {
                    return true;
                }
            }
        }

        return false;
    }
  
	// -----------------------------------
	// PRIVATE
	// -----------------------------------
	
	// Reference on the current quest and all relevant information
	private int							_questId						= -1;
	private QuestStatus					_currentQuest;
    
    // Reference to all objectives of the current quest & Reference on relevant objectives
    private List<QuestObjective>        _objectives                     = new List<QuestObjective>();
    /// <summary>
    /// Subset of _objectives that is due now (the lowest pending Order), forwarded to the HUD
    /// objective tracker.
    /// </summary>
    private List<QuestObjective>        _currentOrderObjectives         = new List<QuestObjective>();

	// Container
	private UIContainer					_mainContainer					= null;
	private UIContainer					_topContainer					= null;
	private UIContainer					_objectivesContainer			= null;
	private UIContainer					_bottomContainer				= null;

	private UILabel						_title							= null;

    // Infos about UIContainer
    private float                       _defaultBottomYPos;
    private float                       _defaultObjContainerHeight;
	/// <summary>
	/// Sum of row heights added since the last layout reset.
	/// </summary>
	private float						_objectivesWindowHeight			= 0;
    
    private UITransitionHandler         _bigQuestTrackerTransHandler = null;
    private UITransitionHandler         _smallQuestTrackerTransHandler = null;
    private bool                        _bigQuestTrackerHiding = false;
    private bool                        _smallQuestTrackerHiding = false;
    private bool                        _bigQuestTrackerAppearing = false;
    private bool                        _smallQuestTrackerAppearing = false;
    /// <summary>
    /// Slide endpoints passed to SetTransitionSlide for each panel.
    /// </summary>
    private Vector2                     _bigQuestTrackerShownPosition = Vector2.zero;
    private Vector2                     _bigQuestTrackerHiddenPosition = Vector2.zero;
    private Vector2                     _smallQuestTrackerShownPosition = Vector2.zero;
    private Vector2                     _smallQuestTrackerHiddenPosition = Vector2.zero;
    private bool                        _bigQuestTrackerOnScreen = false;
    private bool                        _delayedBigQuestTrackerClosing = false;
    /// <summary>
    /// Seconds left before the big panel auto-closes, counted down in Update.
    /// </summary>
    private float                       _delayClosingStartTime = 0;
    private bool                        _canDisplayOnScreen = true;

}
