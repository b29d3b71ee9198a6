/*
 * Fills the activity hub's row of quest tracker slots from the player's sorted quest list, keeping
 * only quests whose line is an activity quest line. Start builds button and icon lists
 * index-aligned with QuestTrackerIcons and refreshes the slots on every level load. A slot click
 * carries the quest id to OpenQuestDescriptionWindow. That method opens the quest description menu
 * and, through a one-shot instantiate handler, fills it with the quest's current status or closes
 * it when the id is missing or unknown.
 */
using UnityEngine;
using A2m.Server;
using System.Collections.Generic;

public class UIActivityHubQuestTracker : MonoBehaviour 
{
	public GameObject[] QuestTrackerIcons;

    private int _currentActiveQuestId;
    private List<QuestStatus> _currentActiveQuests;
    private List<UIButton> _questTrackerButtons;
	private List<UIActivityHubQuestIcon> _activityHubQuestIcons;

    private void Start()
    {
        _questTrackerButtons = new List<UIButton>();
		_activityHubQuestIcons = new List<UIActivityHubQuestIcon>();

        // Each entry of QuestTrackerIcons must carry both a UIButton and a UIActivityHubQuestIcon,
        // since index i in both lists refers to the same slot.
        for (int i=0; i <QuestTrackerIcons.Length; i++)
        {
            _questTrackerButtons.Add(QuestTrackerIcons[i].GetComponent<UIButton>());
			_activityHubQuestIcons.Add(QuestTrackerIcons[i].GetComponent<UIActivityHubQuestIcon>());
        }

        GameFlow.OnLoadLevel -= this.OnLoadLevel;
        GameFlow.OnLoadLevel += this.OnLoadLevel;
    }
    
    public void UpdateQuestTrackerButtons()
    {
        _currentActiveQuestId = GameFlow.QuestManager.ActiveQuestID;
		_currentActiveQuests = GameFlow.QuestManager.GetSortedQuestList();
		
        // Each slot takes the next activity quest in sorted order; slots left over are hidden.
        for (int i=0, max = QuestTrackerIcons.Length; i<max; i++)
        {
            if (_currentActiveQuests != null &&
                _currentActiveQuests.Count > i)
            {
                QuestStatus questStatus = _currentActiveQuests[i] ;
				
				int questID = questStatus.Id;
                if (Debug.isDebugBuild)
                    Debug.Log ("questStatus.Id : " + questStatus.Id + " questStatus.Status : " + questStatus.Status);

                QuestDescription questData = GameFlow.QuestCatalog.GetQuestData(questID);
                QuestLineDescription questLineData = GameFlow.QuestCatalog.GetQuestLineData(questData.QuestLineId);
                if (questLineData.IsActivityQuestLine)
                {
					// The click sends the quest id as a string to OpenQuestDescriptionWindow.
					_questTrackerButtons[i].MessageOnClick = "OpenQuestDescriptionWindow";
					_questTrackerButtons[i].MessageDataOnClick = questID.ToString();
					_activityHubQuestIcons[i].UpdateQuestDescriptionForIcon(questData);
                }
                else
                {
					// Removing the non-activity quest and stepping i back makes the same slot
					// retry with the next quest; e.g. sorted [A activity, B other, C activity]
					// over three slots gives slot 0 = A, slot 1 = C after B is removed, and slot 2
					// hidden.
					_currentActiveQuests.RemoveAt(i);
					--i;
					continue;
                }
            }
            else
            {
				_activityHubQuestIcons[i].NoQuestAvailableYet();
            }
        }
    }
    public void OpenQuestDescriptionWindow(string questId)
    {
		// Cancels pending hover delays on every icon so the rollover does not open over the
		// description window.
		for (int i=0; i<_activityHubQuestIcons.Count; i++)
			_activityHubQuestIcons[i].StopAllCoroutines();
        GameFlow.HUDWindow.MenuInstantiateDone -= this.OnQuestDescriptionWindowOpen;
        GameFlow.HUDWindow.MenuInstantiateDone += this.OnQuestDescriptionWindowOpen;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.QuestDescription, questId);
    }

    private void OnLoadLevel(string levelName)
    {
        UpdateQuestTrackerButtons();
    }

    private void OnQuestDescriptionWindowOpen(string menuToOpen, object stringQuestId)
    {
        if (menuToOpen == GameFlow.HUDWindow.QuestDescription.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= this.OnQuestDescriptionWindowOpen;
            if (Debug.isDebugBuild) 
                Debug.Log ("stringQuestId : " + stringQuestId);
            // A null or empty id closes the window at once.
            if (stringQuestId == null || string.IsNullOrEmpty(stringQuestId.ToString()))
            {
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.QuestDescription);
                return;
            }
            // Expects the decimal id string set on the button by UpdateQuestTrackerButtons.
            int questId = int.Parse((string)stringQuestId);
            // A quest no longer present in QuestsList closes the window instead of filling it.
            if (GameFlow.QuestManager.QuestsList.ContainsKey(questId))
            {
                QuestStatus questStatus = GameFlow.QuestManager.QuestsList[questId];
                GameFlow.HUDWindow.QuestDescription.Menu.GetComponent<UIQuestDescription>().SetQuestDescription(
                    this.gameObject, 
                    questStatus,
                    true);
            }
            else
            {
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.QuestDescription);
            }
        }
    }
}
