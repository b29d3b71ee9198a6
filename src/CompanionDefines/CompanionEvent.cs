/*
 * Plain data record describing one companion event: its id, whether it persists, the quest and
 * sub-quest ids it requires, a completion flag, a message and a linked tutorial. The constructor
 * copies each argument into the public field of matching name without checks.
 */
using UnityEngine;

namespace CompanionDefines 
{
    public class CompanionEvent
    {
        public int EventId;
        public bool IsPersistent;
        public int QuestRequiredId;
        public bool Completed;
        public int SubQuestRequiredId;
        public string EventMessage;
        public int TutorialId;
        public string TutorialName; // TutorialCategory

        public CompanionEvent(int eventId, bool isPersistent, int questRequiredId, bool completed,
                              int subQuestRequiredId, string eventMessage,
                              int tutorialId, string tutorialName)
        {
            EventId = eventId;
            IsPersistent = isPersistent;
            QuestRequiredId = questRequiredId;
            Completed = completed;
            SubQuestRequiredId = subQuestRequiredId;
            EventMessage = eventMessage;
            TutorialId = tutorialId;
            TutorialName = tutorialName;
        }

    }
}
