/*
 * Periodically offers the player the next activity quest while they are in an ActivityHub level.
 * Awake registers the component on GameFlow, and Start subscribes to level loads. Each load calls
 * ResetAndRestartTimer, which cancels any running timer and, in an ActivityHub level only, starts
 * a coroutine that waits 300 seconds and then calls FindAvailableActivityQuests, over and over.
 * That search first force-accepts the tribe starting quest when the player is working on tribe
 * quests and that quest is untouched. Otherwise it walks the activity quest lines and accepts and
 * toasts the first eligible quest, and any offer starts the 300-second wait over.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;

public class ActivityQuestProxy : MonoBehaviour
{
    /// <summary>
    /// Seconds between automatic searches, so one search every five minutes.
    /// </summary>
    private const float WAIT_FOR_SECONDS = 300.0f;

    private void Awake()
    {
        GameFlow.ActivityQuestProxy = this;
    }

    private void Start()
    {
        // Removing before adding keeps a single subscription even if this handler is already
        // attached.
        GameFlow.OnLoadLevel -= this.OnLoadLevel;
        GameFlow.OnLoadLevel += this.OnLoadLevel;
    }

    private void OnLoadLevel(string levelName)
    {
        ResetAndRestartTimer();
    }

    public void ResetAndRestartTimer()
    {
        // Stops the previous wait loop so that at most one loop is running afterwards.
        StopAllCoroutines();

        WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName);
        // Outside ActivityHub levels no timer runs, so no quests are pushed until a later level
        // load or an explicit call.
        if (levelInfo.Type == LevelType.ActivityHub)
        {
            StartCoroutine(DisplayFirstAvailableActivityQuestToUser());
        }
    }

    public void FindAvailableActivityQuests()
    {
        // Tribe quests take priority: if the starting tribe quest is force-accepted here, the
        // activity quest lines are not scanned this round.
        if (GameFlow.QuestManager.IsWorkingOnTribeQuests())
        {
            bool tribeQuestStarted = ManuallyAcceptTribeQuestIfNotStarted();
            if (tribeQuestStarted)
            {
                // Offering a quest restarts the full 300-second wait; when this is reached from
                // the timer coroutine, that coroutine is stopped and a fresh one is started.
                ResetAndRestartTimer();
                return;
            }
        }

        foreach (KeyValuePair<int, QuestLineDescription> questLine in GameFlow.QuestCatalog.ActivityQuestLineCatalog)
        {
            // Stops at the first quest line that yields an offer, so at most one activity quest is
            // offered per call; line order follows the catalog dictionary's enumeration.
            bool displayed = UpdateQuestNodeState(questLine.Value);
            if (displayed)
            {
                ResetAndRestartTimer();
                break;
            }
        }
    }

    /// <summary>
    /// Scans one quest line in order and offers the first quest that is neither done nor accepted,
    /// passes CheckIfAvailableQuest and fits the player's tribe; returns true only when one was
    /// offered.
    /// </summary>
    private bool UpdateQuestNodeState(QuestLineDescription questLineDescription)
    {
        bool isDisplayed = false;

        List<QuestDescription> questLineList = GameFlow.QuestCatalog.GetQuestLine(questLineDescription);
        for (int i = 0; i < questLineList.Count; i++)
        {
            QuestDescription questDescription = questLineList[i];

            // A quest counts as done if it is in CompletedQuestsList or IsQuestCompleted reports
            // it; accepted quests are skipped too.
            if (GameFlow.QuestManager.CompletedQuestsList.Contains(questDescription.Id) ||
                GameFlow.QuestManager.IsQuestCompleted(questDescription.Id) ||
                GameFlow.QuestManager.IsQuestAccepted(questDescription.Id))
            {
                continue;
            }

            bool isAvailable = CheckIfAvailableQuest(questLineDescription, questDescription);

            if (isAvailable)
            {
                TribeType questTribe = questDescription.Tribe;
                TribeType playerTribe = GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance;
                // !! IGNORE tribe specific quests if the player is not in the matching tribe!
                if (questTribe != TribeType.All && questTribe != playerTribe)
                {
                    continue;
                }
            }

            // Unavailable quests fall through without an offer, so the loop moves on to the next
            // quest in the line.
            if (isAvailable)
            {
                //The next available quest console will display an available notifier
                GameGlobals.NpcHandler.AcceptQuest(questDescription.Id, requestPositionBonus: false);
                // The quest has just been accepted, so later scans skip it as accepted and move
                // further along the line.
                GameFlow.HUDWindow.ToasterEventsProxy.OnQuestAvailable(questDescription.Title, questDescription.Id);
                isDisplayed = true;
                break;
            }
        }

        return isDisplayed;
    }

    /// <summary>
    /// Available when GlobalLevel is at least LevelRequired and either the previous quest in the
    /// line is completed or, for the first quest, DoesQuestHaveRequirements passes; e.g.
    /// GlobalLevel 8 against LevelRequired 10 returns false without checking prerequisites.
    /// </summary>
    private bool CheckIfAvailableQuest(QuestLineDescription questLineDescription, QuestDescription questDescription)
    {
        QuestDescription previousQuest = GameFlow.QuestCatalog.GetPreviousQuestOnQuestLine(questLineDescription, questDescription);
        if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel >= questDescription.LevelRequired)
        {
            if (previousQuest != null)
            {
                // A previous quest that is only accepted, not yet in CompletedQuestsList, keeps
                // this one unavailable.
                if (GameFlow.QuestManager.CompletedQuestsList.Contains(previousQuest.Id))
                {
                    return true;
                }
            }
            else
            {
                return DoesQuestHaveRequirements(questLineDescription);
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true when the line lists no required quests, or when at least one listed required
    /// quest is completed; e.g. requirements {A, B} with only B completed gives true.
    /// </summary>
    private bool DoesQuestHaveRequirements(QuestLineDescription questLineDescription)
    {
        List<QuestDescription> questRequiredQuests = GameFlow.QuestCatalog.GetAllQuestLineRequiredQuest(questLineDescription);
        bool hasRequirements = questRequiredQuests.Count == 0;
        if (!hasRequirements && questRequiredQuests.Count > 0)
        {
            foreach (QuestDescription quest in questRequiredQuests)
            {
                if (GameFlow.QuestManager.CompletedQuestsList.Contains(quest.Id))
                {
                    hasRequirements = true;
                    break;
                }
            }
        }
        return hasRequirements;
    }

    private IEnumerator DisplayFirstAvailableActivityQuestToUser()
    {
        // The loop has no exit of its own; StopAllCoroutines in ResetAndRestartTimer is what ends
        // it.
        while (true)
        {
            // The first search happens only after a full wait, not at the moment the level loads.
            yield return new WaitForSeconds(WAIT_FOR_SECONDS);
            FindAvailableActivityQuests();
        }
    }

    /// <summary>
    /// Returns false when the tribe starting quest is already completed or accepted; otherwise
    /// accepts it without a position bonus, toasts it and returns true.
    /// </summary>
    private bool ManuallyAcceptTribeQuestIfNotStarted()
    {
        int startingTribeQuest = GameFlow.QuestManager.GetStartingTribeQuestForTribe();
        if (GameFlow.QuestManager.CompletedQuestsList.Contains(startingTribeQuest) ||
            GameFlow.QuestManager.IsQuestCompleted(startingTribeQuest) ||
            GameFlow.QuestManager.IsQuestAccepted(startingTribeQuest))
        {
            return false;
        }

        //Forcepull the quest
        GameGlobals.NpcHandler.AcceptQuest(startingTribeQuest, false);
        QuestDescription questDescription = GameFlow.QuestCatalog.GetQuestData(startingTribeQuest);
        GameFlow.HUDWindow.ToasterEventsProxy.OnQuestAvailable(questDescription.Title, questDescription.Id);
        return true;
    }
}
