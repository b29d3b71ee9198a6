/*
 * Fires a one-shot interaction when the player's collider is inside this trigger and up to three
 * quest conditions all pass. A non-local interaction queues a Trigger_SyncEvent for the server,
 * keyed by InteractionId. A local one sends LocalInteractionMsg to the scene object registered
 * under that id. Firing can also block HUD input, and Update releases it once LockHUDInputTime
 * seconds have passed.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/LocalInteractionController")]
public class LocalInteractionController : DataComponentAccessor
{
	[MQ]
    public bool LocalInteraction;
	[MQ]
    public int InteractionId = -1;
	[MQ]
    public int ActiveQuestIdRequired = -1;
	[MQ]
    public int QuestInProgressIdRequired = -1;
	[MQ]
    public int QuestNotInJournalOrCompleted = -1;
	[MQ]
    public string LocalInteractionMsg = string.Empty;
	[MQ]
    public float LockHUDInputTime;

	/// <summary>
	/// Set when the interaction fires and never cleared here, so each instance fires at most once
	/// even though OnTriggerStay keeps calling in.
	/// </summary>
	private bool _interactionSent;
	/// <summary>
	/// Time.time when HUD input was blocked. A value of 0 means no block is waiting to be released.
	/// </summary>
	private float _lockHUDInputTime;
	
	
    public void Update()
    {
        // Example: input blocked at 10.0 with LockHUDInputTime 2 is released on the first frame
        // after 12.0. Resetting to 0 makes the release happen only once.
        if(_lockHUDInputTime != 0 && Time.time - _lockHUDInputTime > LockHUDInputTime)
        {
            GameFlow.HUDWindow.InputController.BlockInput(false, this);
            _lockHUDInputTime = 0;
        }
    }
	
	
    private void OnTriggerEnter(Collider hit)
    {
        if(!_interactionSent && hit.gameObject == GameFlow.Player)
        {
            // The active quest's description feeds both the active-quest check and the in-progress
            // check below.
            QuestDescription activeQuest = GameFlow.QuestCatalog.GetQuestData(GameFlow.QuestManager.ActiveQuestID);
            QuestDescription questNotInJournal = GameFlow.QuestCatalog.GetQuestData(QuestNotInJournalOrCompleted);

            // Each requirement treats -1 as "not configured", so a trigger with all three left at
            // -1 fires on the player's first contact.
            if (ActiveQuestRequirementValidated(activeQuest) && QuestNotInJournalRequirementValidated(questNotInJournal) && QuestInProgressRequirementValidated(activeQuest))
            {
                _interactionSent = true;

                // A LockHUDInputTime of zero skips input blocking entirely.
                if (LockHUDInputTime != 0)
                {
                    _lockHUDInputTime = Time.time;
                    GameFlow.HUDWindow.InputController.BlockInput(true, this);
                }

                if(!LocalInteraction)
                {
                    // The interaction id is sent as a string through the room manager's server
                    // queue.
                    Trigger_SyncEvent receivedEvent = new Trigger_SyncEvent(InteractionId.ToString(), Clock.time, false, string.Empty, true);
                    GameFlow.RoomManager.PushEventInServerQueue(receivedEvent);
                }
                else
                {
                    // The local path looks up the same id as a scene object. A missing object is
                    // skipped, and DontRequireReceiver avoids an error when no method matches
                    // LocalInteractionMsg.
                    GameObject referenceObject = GameFlow.GetSceneObject(InteractionId.ToString());

                    if(referenceObject != null)
                    {
                        referenceObject.SendMessage(LocalInteractionMsg, null, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }

    private bool QuestNotInJournalRequirementValidated(QuestDescription questInfos)
    {
        // Passes when no quest is configured. Otherwise the quest must exist in the catalog and
        // appear in neither the journal (QuestsList) nor CompletedQuestsList.
        return (QuestNotInJournalOrCompleted == -1 || (QuestNotInJournalOrCompleted != -1 && questInfos != null && 
                    (!GameFlow.QuestManager.QuestsList.ContainsKey(QuestNotInJournalOrCompleted) &&
                    !GameFlow.QuestManager.CompletedQuestsList.Contains(QuestNotInJournalOrCompleted))));

    }

    private bool ActiveQuestRequirementValidated(QuestDescription questInfos)
    {
        // With a requirement set, the active quest must match it. If its description says it can
        // be set as completed, its journal entry must already be Completed.
        return (ActiveQuestIdRequired == -1 || (ActiveQuestIdRequired != -1 && questInfos != null && 
                GameFlow.QuestManager.ActiveQuestID == ActiveQuestIdRequired &&
                (!questInfos.CanBeSetAsCompleted() || GameFlow.QuestManager.QuestsList[GameFlow.QuestManager.ActiveQuestID].Completed)));
    }

    private bool QuestInProgressRequirementValidated(QuestDescription questInfos)
    {
        // Same shape as the active-quest check, but a completable quest must not yet have reached
        // the Completed status.
        return (QuestInProgressIdRequired == -1 || (QuestInProgressIdRequired != -1 && questInfos != null && 
                GameFlow.QuestManager.ActiveQuestID == QuestInProgressIdRequired &&
                (!questInfos.CanBeSetAsCompleted() || GameFlow.QuestManager.QuestsList[GameFlow.QuestManager.ActiveQuestID].Status != A2m.Server.QuestStatus.QuestState.Completed)));
    }

    /// <summary>
    /// Re-running the entry check on stay lets the interaction fire as soon as quest state changes
    /// while the player stays inside.
    /// </summary>
    private void OnTriggerStay(Collider hit)
    {
        OnTriggerEnter(hit);
    }
}
