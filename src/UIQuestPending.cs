/*
 * Quest journal list: shows the player's quests for one tribe at a time in a scroll view, lets the
 * player pick the active quest and opens the quest description menu. SetTribe changes
 * _currentTribe through UpdateSelectedTribe, which raises _redrawQuest so that the next Update
 * calls DrawQuests. DrawQuests rebuilds every list item from the prefab and asks _uiQuestLineMap
 * to draw that tribe's quest lines. The selection lives in _currentActiveQuestID and reaches the
 * quest manager only through CloseMenu after a click. Tutorial hooks return items or tabs by
 * context string and can fill _overrideQuestList to reorder what is drawn.
 */
using System.Collections.Generic;

using System;

using UnityEngine;
using A2m.Server;

public partial class UIQuestPending : TutorialElement
{
	/// <summary>
	/// Tribe to display name for the _tribeName label; UpdateSelectedTribe leaves the label
	/// unchanged for a tribe with no entry.
	/// </summary>
	private Dictionary<TribeType, string> _tribeNames = new Dictionary<TribeType, string>();
	/// <summary>
	/// Inspector-editable pair of tribe and background texture; SetTribe searches TribeBackgrounds
	/// by Tribe.
	/// </summary>
	[System.Serializable]
	public class TribeBackground
	{
		public TribeType Tribe;
		public Texture2D Background;
	}
	public List<TribeBackground> TribeBackgrounds = new List<TribeBackground>();
	
	/// <summary>
	/// Added to each item's height when stacking, so items overlap by one unit: with height 60,
	/// items sit at y 0, 59, 118.
	/// </summary>
	private const float OFFSET_BETWEEN_QUESTS = -1.0f;
	/// <summary>
	/// Above this many drawn items the scroll buttons appear; it also sets how far below the active
	/// item the initial scroll target lies.
	/// </summary>
	private const int MAX_QUEST_PER_PAGE = 4;
	/// <summary>
	/// Seconds put on _questInspectTimer when the hovered quest changes.
	/// </summary>
	private const float DELAY_BEFORE_QUEST_INSPECT = 0.4f;
	
	/// <summary>
	/// Quest that TutorialEntrySetting moves within _overrideQuestList.
	/// </summary>
	private const int TUTORIAL_QUEST_ID = 803;
	
	/// <summary>
	/// Item objects currently shown, in draw order; SetSelectedQuest and
	/// GetContextualInteractionElement scan it.
	/// </summary>
	private List<GameObject> _uiQuestsLists = new List<GameObject>();
	/// <summary>
	/// Staging list for ClearQuests, so items leave the scroll view before being destroyed; it is
	/// emptied at the end of each clear.
	/// </summary>
	private List<GameObject> _uiQuestItemToDelete = new List<GameObject>();
	public UIButton[] TabButton;
	
	public GameObject 	QuestScrollView;
	public GameObject 	QuestPrefab;
	
	public Texture2D 	QuestCompleteIcon;
	
	private UIScrollViewContainer _questScrollView;
	private UIQuestLineMap 		_uiQuestLineMap;
	
	public Texture2D 			CompassIcon;
	public Texture2D[]			MonkeysNeeded;
	/// <summary>
	/// Quest selected in this menu; it can differ from the manager's active quest until CloseMenu.
	/// </summary>
	private int 				_currentActiveQuestID;
	private UIContainer 		_uiContainer;
	/// <summary>
	/// Read once per Update, so several tribe changes within one frame cause a single redraw.
	/// </summary>
	private bool				_redrawQuest = false;
	
	private UIButton			_scrollUpButton;
	private UIButton			_scrollDownButton;
	
	private UILabel			    _tribeName;
	private UILabel				_background;
	
	private UILabel				_legendImage;
	private UILabel				_monkeyLabel;
	private UILabel				_monkeyBackground;
	
	private TribeType			_currentTribe;
	/// <summary>
	/// When non-empty, DrawQuests shows this list instead of the manager's sorted list.
	/// </summary>
	private List<QuestStatus>	_overrideQuestList		= new List<QuestStatus>();
	/// <summary>
	/// Set only by QuestSelected, so selections made by DrawQuests or the tutorial never change the
	/// manager's active quest on close.
	/// </summary>
	private bool				_setActiveQuestOnClose 	= false;
	private bool				_initialized 			= false;
	
	private Dictionary<TribeType, UIButton>	_tribeTabs	= new Dictionary<TribeType, UIButton>();
	
	/// <summary>
	/// -1 means no quest is waiting to be inspected.
	/// </summary>
	private int		_questToInspect 	= -1;
	private float 	_questInspectTimer 	= -1;
	

	/// <summary>
	/// The timer counts down by frame time and resets to -1 once it reaches zero; any value at or
	/// below zero is idle.
	/// </summary>
	public void Update()
	{
		if(_redrawQuest)
		{
			_redrawQuest = false;
			DrawQuests();
		}
		
		if(_questInspectTimer > 0.0f)
		{
			_questInspectTimer -= Time.deltaTime;		
			if(_questInspectTimer <= 0.0f)
			{
				_questInspectTimer = -1;		
			}
		}
		
	}
	
	public void ScrollUp()
	{
		// RequireReceiver makes Unity log an error when nothing under the scroll view handles
		// ScrollButton.
		_questScrollView.BroadcastMessage("ScrollButton", "Up", SendMessageOptions.RequireReceiver);
	}
	
	public void ScrollDown()
	{
		_questScrollView.BroadcastMessage("ScrollButton", "Down", SendMessageOptions.RequireReceiver);
	}
	
	/// <summary>
	/// The local selection is pushed to the manager only after a click and only when it differs
	/// from the current active quest.
	/// </summary>
	public void CloseMenu()
	{
		_uiQuestLineMap.CloseMenu();
		
		if(_setActiveQuestOnClose && _currentActiveQuestID != GameFlow.QuestManager.ActiveQuestID)
			GameFlow.QuestManager.NewActiveQuest(_currentActiveQuestID);
	}
	
	/// <summary>
	/// Walks backwards because entries are removed during the loop; each item is detached from the
	/// scroll view before DestroyImmediate destroys it.
	/// </summary>
	public void ClearQuests()
	{
		for(int i = _uiQuestsLists.Count - 1; i >= 0; --i)
		{
			_uiQuestItemToDelete.Add( _uiQuestsLists[i] );
			
			UIBaseComponent uiQuest = _uiQuestsLists[i].GetComponent<UIBaseComponent>();
			_questScrollView.RemoveChild(uiQuest);
			
			_uiQuestsLists.Remove(_uiQuestsLists[i]);
		}
		
		if(_uiQuestItemToDelete.Count != 0)
		{
			for(int i = 0; i < _uiQuestItemToDelete.Count; ++i)
			{	
				UnityEngine.Object.DestroyImmediate (_uiQuestItemToDelete[i]);
			}
			
			_uiQuestItemToDelete.Clear();
		}
	
	}
	
	public void DrawQuests()
	{
		ClearQuests();
		
		_uiQuestLineMap.DrawQuestLines(_currentTribe);

		_monkeyLabel.SetDisplay(false);
		_monkeyBackground.SetDisplay(false);
		
		float questPositionY = 0;
		float activeQuestPositionY = 0;
		
		QuestType prevQuestType = 	QuestType.QuestNone;
		
		// The override list wins whenever it holds at least one entry.
		List<QuestStatus> questToDrawn = _overrideQuestList.Count > 0 ? _overrideQuestList : GameFlow.QuestManager.GetSortedQuestList();
		
		foreach(QuestStatus status in questToDrawn)
		{
			QuestDescription questDesc = GameFlow.QuestCatalog.GetQuestData(status.Id);
			QuestLineDescription questLine = GameFlow.QuestCatalog.GetQuestLineData(questDesc.QuestLineId);
			// Quests with a null line are drawn under every tribe; only quests whose known line
			// belongs to another tribe are skipped.
			if(questLine != null && _currentTribe != questLine.TribeType)
				continue;
			
			GameObject uiQuest = Instantiate(QuestPrefab) as GameObject;
			uiQuest.name = "Quest_" + status.Id;
			uiQuest.transform.parent = _questScrollView.gameObject.transform;
			UIContainer uiQuestContainer = uiQuest.GetComponent<UIContainer>();
			_questScrollView.UpdateChilds();
			
			uiQuestContainer.RenderWindow.WindowParams.y = questPositionY;
			
			// Stacking: each item takes the running y, then the y grows by its height minus one.
			questPositionY += (uiQuestContainer.RenderWindow.WindowParams.height + OFFSET_BETWEEN_QUESTS);
			
			UIQuestItem uiQuestItem = uiQuest.GetComponent<UIQuestItem>();
			uiQuestItem.QuestInfos = questDesc;
			uiQuestItem.QuestLineInfos = questLine;
			
			QuestType currentQuestType = questLine != null ? questLine.QuestType : QuestType.QuestNone;
			
			// A type header background is set only when the line type differs from the last
			// non-empty type, so a sorted list gets one header per run of equal types.
			if(currentQuestType != QuestType.QuestNone &&
				currentQuestType != prevQuestType)
			{
				prevQuestType = currentQuestType;
				uiQuestItem.SetNewQuestTypeBackground(currentQuestType);
			}
			
			uiQuestItem.SetTitle(questDesc.Title, currentQuestType);
			
			// Only quests needing more than one player get an icon, indexed by players minus one:
			// 3 players uses MonkeysNeeded[2].
			Texture2D icon = questDesc.PlayersRequired > 1 ? MonkeysNeeded[questDesc.PlayersRequired - 1] : null;
			uiQuestItem.SetMonkeyNeeded(icon);
			
			if(_currentActiveQuestID == status.Id)
			{
				uiQuestItem.SetDetailIcon(CompassIcon);
				activeQuestPositionY = uiQuestContainer.RenderWindow.WindowParams.y;
				
				// Runs before this item joins _uiQuestsLists, so its loop only updates items drawn
				// earlier, and it also updates the quest-line map.
				SetSelectedQuest(_currentActiveQuestID.ToString());
			}
			else
			{
				uiQuestItem.SetDetailIcon(null);
				
				uiQuestItem.ActivateButton.Style.normal.background = null; 
			}
			
			uiQuestItem.SetActiveQuest(_currentActiveQuestID == status.Id);
			
			// Items send these message names with the quest id as text; they match QuestSelected
			// and QuestInfos below.
			uiQuestItem.ActivateButton.MessageOnClick = "QuestSelected";
			uiQuestItem.ActivateButton.MessageDataOnClick = status.Id.ToString();
			
			uiQuestItem.DetailsButton.MessageOnClick = "QuestInfos";
			uiQuestItem.DetailsButton.MessageDataOnClick = status.Id.ToString();
			
			bool isPremium = UIQuestHelper.IsQuestPremium(questDesc);
			uiQuestItem.SetBackground(isPremium);
			uiQuestItem.SetViewDetailHighlight(isPremium);
			uiQuestItem.SetActivateButton(isPremium);
			uiQuestItem.SetHighlight(isPremium);
			
			_uiQuestsLists.Add(uiQuest);
		}
		
		if(_uiQuestsLists.Count > MAX_QUEST_PER_PAGE)
		{
			_scrollDownButton.SetDisplay(true);
			_scrollUpButton.SetDisplay(true);
		}
		else
		{
			_scrollDownButton.SetDisplay(false);
			_scrollUpButton.SetDisplay(false);
		}
		
		UIContainer prefabContainer = QuestPrefab.GetComponent<UIContainer>();
		// Height comes from the prefab, not the instances: with height 60 and six items the view
		// is 6 × 59 = 354 high.
		float questHeight = prefabContainer.RenderWindow.WindowParams.height + OFFSET_BETWEEN_QUESTS;
		
		_questScrollView.ViewWindow.width  = 270;
		_questScrollView.ViewWindow.height = questHeight * _uiQuestsLists.Count;
		
		// The scroll target is the active item's y plus four item heights, capped at the view
		// height: an active item at 59 gives min(354, 295) = 295.
		float scrollPositionY = Mathf.Min(_questScrollView.ViewWindow.height, 
											activeQuestPositionY + questHeight * MAX_QUEST_PER_PAGE);
		
		_questScrollView.BroadcastMessage("SetScrollPositionY", scrollPositionY, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Hovering a quest other than the active one starts the delay with that quest pending.
	/// </summary>
	public void InspectQuestInfos(string questId)
	{
		int a_QuestId = int.Parse(questId);
		
		if(a_QuestId != _currentActiveQuestID)
		{	
			_questInspectTimer = DELAY_BEFORE_QUEST_INSPECT;
			_questToInspect = a_QuestId;
		}
	}
	
	/// <summary>
	/// Leaving the pending quest restarts the delay with the active quest pending again.
	/// </summary>
	public void ReleaseQuestInfos(string questId)
	{
		int a_QuestId = int.Parse(questId);
		
		if(a_QuestId == _questToInspect)
		{
			_questInspectTimer = DELAY_BEFORE_QUEST_INSPECT;
			_questToInspect = _currentActiveQuestID;
		}
	}
	
	/// <summary>
	/// User click path: marks the selection to be applied to the manager when the menu closes.
	/// </summary>
	public void QuestSelected(string questID)
	{
		_setActiveQuestOnClose = true;
		
		SetSelectedQuest(questID);
	}
	
	/// <summary>
	/// Ignored unless the quest is in the manager's QuestsList; Convert.ToInt32 throws on
	/// non-numeric text. It cancels any pending inspect and refreshes the icons and active state of
	/// all drawn items.
	/// </summary>
	public void SetSelectedQuest(string questID)
	{
		int a_QuestId = System.Convert.ToInt32(questID);
		
		if(GameFlow.QuestManager.QuestsList.ContainsKey(a_QuestId))
		{	
			_currentActiveQuestID = a_QuestId;
		
		 	_questInspectTimer = -1;
		
			foreach(GameObject gameUIQuestObject in _uiQuestsLists)
			{
				UIQuestItem uiquestItemComponent = gameUIQuestObject.transform.GetComponent<UIQuestItem>();
				
				if(uiquestItemComponent.QuestInfos.Id == _currentActiveQuestID)
				{
					uiquestItemComponent.SetDetailIcon(CompassIcon);
					uiquestItemComponent.SetActiveQuest(true);
				}
				else
				{
					uiquestItemComponent.SetDetailIcon(null);
					uiquestItemComponent.SetActiveQuest(false);
		
					uiquestItemComponent.ActivateButton.Style.normal.background = null; 
				}
			}
		
			_uiQuestLineMap.UpdateActiveQuest(_currentActiveQuestID);
		}
	}
	
	/// <summary>
	/// The handler is removed before it is added, so repeated clicks leave one subscription; the id
	/// is kept for the callback.
	/// </summary>
	public void QuestInfos(string questID)
	{
		_questDescRequested = int.Parse(questID);
		
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenQuestDescription;
		GameFlow.HUDWindow.MenuInstantiateDone += OpenQuestDescription;
		GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.QuestDescription);
	}
	
	int _questDescRequested = -1;
	/// <summary>
	/// Unsubscribes itself so it runs once per request. If the quest has left the journal it closes
	/// the menu just opened; otherwise it disables this UI until OnMenuClose.
	/// </summary>
	private void OpenQuestDescription(string menuToOpen, object data)
	{
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenQuestDescription;
	
		if(GameFlow.QuestManager.QuestsList.ContainsKey(_questDescRequested))
		{
			QuestStatus status = GameFlow.QuestManager.QuestsList[_questDescRequested];
		
			GameFlow.HUDWindow.QuestDescription.Menu.GetComponent<UIQuestDescription>().SetQuestDescription(gameObject, status, true);
		
			_uiContainer.SetEnableUI(false);
		}
		else
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.QuestDescription);
		}
	}
	
	public void OnMenuClose()
	{
		_uiContainer.SetEnableUI(true);
	}
	
	/// <summary>
	/// Same one-shot pattern for the active quest, but when the quest is missing the menu is left
	/// open and this UI stays enabled.
	/// </summary>
	private void OpenQuestTurnIn(string menuToOpen, object data)
	{
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenQuestTurnIn;
		
		if(GameFlow.QuestManager.QuestsList.ContainsKey(_currentActiveQuestID))
		{
			QuestStatus status = GameFlow.QuestManager.QuestsList[_currentActiveQuestID];
			
			GameFlow.HUDWindow.QuestTurnIn.Menu.GetComponent<UIQuestTurnIn>().SetQuestDescription(gameObject, status);
			
			_uiContainer.SetEnableUI(false);
		}
	}
	
	/// <summary>
	/// Tabs whose name matches a discovered tribe or the tribe of a journal quest lose their normal
	/// background. Every tab that still has one is then disabled, so the order of the three passes
	/// matters.
	/// </summary>
	private void SetTabState()
	{
		List<TribeType> discoveredTribes = new List<TribeType>(GameGlobals.CharacterInfos.PlayerInfos.Character.TribesDiscovered.Keys);
		foreach(TribeType tribeType in discoveredTribes)
		{
			foreach(UIButton tabButton in TabButton)
			{
				if(tabButton.name == tribeType.ToString())
				{
					tabButton.ChangeNormalBackground(null);
				}
			}
		}
		
		foreach(QuestStatus questStatus in GameFlow.QuestManager.GetSortedQuestList())
		{
			QuestDescription questDesc = GameFlow.QuestCatalog.GetQuestData(questStatus.Id);
			QuestLineDescription questlineDesc = GameFlow.QuestCatalog.GetQuestLineData(questDesc.QuestLineId);
			if(questlineDesc != null)
			{
				foreach(UIButton tabButton in TabButton)
				{
					if(tabButton.Style.normal.background != null)
					{
						if(tabButton.name == questlineDesc.TribeType.ToString())
						{
							tabButton.ChangeNormalBackground(null);
						}
					}
				}
			}
		}
		
		foreach(UIButton tabButton in TabButton)
		{
			if(tabButton.Style.normal.background != null)
				tabButton.enabled = false;
		}
		
	}
	
	/// <summary>
	/// Names that are not TribeType members are ignored. A tribe without a background becomes
	/// TribeMysterious, and if that has none TribeBackgrounds[0] is used; tabs match by button name
	/// equal to the enum name.
	/// </summary>
	public void SetTribe(string tribeType)
	{
		TribeType tribe = TribeType.TribeNone;
		if(Enum.IsDefined(typeof(TribeType),tribeType))
		{
			tribe = (TribeType)Enum.Parse(typeof(TribeType),tribeType);

			TribeBackground tribeBackground = TribeBackgrounds.Find
			(
				delegate(TribeBackground bckgound)
				{
					return bckgound.Tribe == tribe;
				}
			);
			if(tribeBackground == null)
			{
				tribe = TribeType.TribeMysterious;
				tribeBackground = TribeBackgrounds.Find
				(
					delegate(TribeBackground bckgound)
					{
						return bckgound.Tribe == tribe;
					}
				);
			}
			GameFlow.HUDWindow.PlayUISound("OnScroll");
			_background.Style.normal.background = tribeBackground != null ? tribeBackground.Background : TribeBackgrounds[0].Background;
			foreach(UIButton tabButton in TabButton)
			{
				if(tabButton.name == tribe.ToString())
				{
					tabButton.ButtonSelection(true);
					tabButton.ChangeNormalBackground(null);
				}
				else if(tabButton.name == _currentTribe.ToString())
				{
					tabButton.ButtonSelection(false);
				}
			}
			UpdateSelectedTribe(tribe);
		}
	}
	
	/// <summary>
	/// Nothing happens when the tribe is unchanged, which is why the tutorial resets _currentTribe
	/// before calling SetTribe.
	/// </summary>
	private void UpdateSelectedTribe(TribeType tribe)
	{
		if(_currentTribe != tribe)
		{
			if(_tribeNames.ContainsKey(tribe))
			{
				_tribeName.SetText(_tribeNames[tribe]);
			}
			
			_currentTribe = tribe;
			
			_redrawQuest = true;
		}
	}
	
	/// <summary>
	/// The legend image shows only while the hovered button reports HoverOn.
	/// </summary>
	private void SetLegendImageDisplay(UIButton.MessageHoverChangedData changedData)
	{
		_legendImage.SetDisplay(changedData.HoverOn);
	}
	
	/// <summary>
	/// Uses the active quest's line tribe, else the current level's tribe converted by enum name;
	/// returns TribeNone when neither gives a tribe.
	/// </summary>
	private TribeType GetCurrentTribe()
	{
		TribeType	tribe			= TribeType.TribeNone;
	
		// Set tribe info from current quest
		if(_currentActiveQuestID != -1)
		{
			QuestDescription questData = GameFlow.QuestCatalog.GetQuestData(_currentActiveQuestID);
			if(questData != null)
			{
				QuestLineDescription questLine = GameFlow.QuestCatalog.GetQuestLineData (questData.QuestLineId);
				
				if(questLine != null)
				{
					tribe = questLine.TribeType;
				}
			}
		}
		
		// If there is no quest, set info from current level
		if(tribe == TribeType.TribeNone)
		{
			WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName);
			if(levelInfo != null)
			{
				if(Enum.IsDefined(typeof(TribeType),levelInfo.Tribe.ToString()))
				{
					tribe = (TribeType)Enum.Parse(typeof(TribeType),levelInfo.Tribe.ToString());
				}
			}
			else
			{
				Debug.LogError("No info for current Level : " + GameFlow.LevelName);
			}
		}
		
		return tribe;
	}
	
	/// <summary>
	/// Returns null when nothing matches. For SelectableQuest, "Main" matches the first drawn item
	/// whose line is a main quest, and any other item string matches a quest id.
	/// </summary>
	public override UIBaseComponent GetContextualInteractionElement (string context, string item)
	{	
		if(context == "ActiveQuest")
		{
			foreach(GameObject gameUIQuestObject in _uiQuestsLists)
			{
				UIQuestItem uiquestItemComponent = gameUIQuestObject.transform.GetComponent<UIQuestItem>();
				
				if(uiquestItemComponent.QuestInfos.Id == _currentActiveQuestID)
				{
					if(item == "QuestDetail")
						return uiquestItemComponent.DetailsButton;
					else if(item == "Compass")
					{
						return uiquestItemComponent.ActivateButton;
					}
					
						
				}
			}
		}
		else if(context == "SelectableQuest")
		{
		
			foreach(GameObject gameUIQuestObject in _uiQuestsLists)
			{
				UIQuestItem uiquestItemComponent = gameUIQuestObject.transform.GetComponent<UIQuestItem>();
				
				if(item == "Main" &&
					uiquestItemComponent.QuestLineInfos != null && 
					uiquestItemComponent.QuestLineInfos.QuestType == QuestType.QuestMain)
				{
					return uiquestItemComponent.ActivateButton;

				}
				else if(uiquestItemComponent.QuestInfos.Id.ToString() == item)
				{
					return uiquestItemComponent.ActivateButton;
				}			
			}
			
		}
		else if(context == "Tabs")
		{
			if(item == "ActiveQuest")
			{
				QuestDescription questData = GameFlow.QuestCatalog.GetQuestData(_currentActiveQuestID);
				QuestLineDescription questLine = GameFlow.QuestCatalog.GetQuestLineData(questData.QuestLineId);
				
				if(_tribeTabs.ContainsKey(questLine.TribeType))
				{
					return _tribeTabs[questLine.TribeType];
				}
			}
		}
				
		return null;
	}
	
	/// <summary>
	/// Copies the sorted list, places the tutorial quest right after the first main quest of its
	/// tribe, switches to that tribe and selects that main quest. Returns true only when that
	/// reordering happened.
	/// </summary>
	public override bool TutorialEntrySetting (string setting, string context)
	{
		if(setting == "Setup_QuestJournalTutorial01")
		{
			if(!_initialized)
			{
				OpenMenu(GameFlow.HUDWindow.QuestPending.MenuName);
			}
			
			if(GameFlow.QuestManager.QuestsList.ContainsKey(TUTORIAL_QUEST_ID))
			{
				QuestStatus tuto01 = null;
				QuestStatus tutoBase = GameFlow.QuestManager.QuestsList[TUTORIAL_QUEST_ID];
				QuestDescription tutoQuestDesc = GameFlow.QuestCatalog.GetQuestData(tutoBase.Id);
				QuestLineDescription tutoQuestLine = GameFlow.QuestCatalog.GetQuestLineData(tutoQuestDesc.QuestLineId);
				
				_overrideQuestList.Clear();
				_overrideQuestList.AddRange(GameFlow.QuestManager.GetSortedQuestList());
				
				foreach(QuestStatus status in _overrideQuestList)
				{
					QuestDescription questDesc = GameFlow.QuestCatalog.GetQuestData(status.Id);
					QuestLineDescription questLine = GameFlow.QuestCatalog.GetQuestLineData(questDesc.QuestLineId);
					if(questLine != null &&
						(tutoQuestLine.TribeType == questLine.TribeType &&
						   questLine.QuestType == QuestType.QuestMain))
					{
						tuto01 = status;
						break;
					}
				}
				
				if(tuto01 != null)
				{
					// The index is taken after removal so the insert lands right after the main
					// quest: [A, T, B] with B as main gives [A, B] and then [A, B, T].
					_overrideQuestList.Remove(tutoBase);
					int tuto01Index = _overrideQuestList.IndexOf(tuto01);
					_overrideQuestList.Insert(tuto01Index+1,tutoBase);
					
					_currentTribe = TribeType.TribeNone;
					SetTribe(tutoQuestLine.TribeType.ToString());
					SetSelectedQuest(tuto01.Id.ToString());
					
					return true;
				}
				
			}
		}

		return false;
	}
	
	/// <summary>
	/// The lookup key is the tribe's enum name plus "_TRIBE_NAME_SINGULAR", so TribeNone also
	/// builds a key.
	/// </summary>
	public override string ProcessText (string text)
	{
		string currentTribeName;
		
		GameGlobals.LocalizationHandler.GetUIText(GetCurrentTribe()+"_TRIBE_NAME_SINGULAR", out currentTribeName);
	
		return text.Replace("<TOKEN_TRIBE_NAME_SINGULAR>", currentTribeName);
	}
}
