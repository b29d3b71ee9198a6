#region HEADERS

using System.Collections.Generic;
using UnityEngine;

#endregion

[AddComponentMenu("UI/Tutorial/TutorialTriggerController")]
public class TutorialTriggerController : MonoBehaviour
{
	#region Types

		public enum TutorialTriggerType {OnTriggerZone, OnDailyXPBoost}

	#endregion

	private void Awake()
	{
        // Re-parents the controller under the permanent manager folder and registers it in
        // GameFlow so other systems can reach this single instance.
        gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
        GameFlow.TutorialTriggerController = this;
	}

	/// <summary>
	/// Returns true only when the tutorial manager accepts the trigger; validatorFound reports
	/// whether a validator with the resolved name exists at all.
	/// </summary>
	public bool ValidateTutorialTriggerCondition(int tutorialId, TutorialTriggerType type, string validatorName, out bool validatorFound)
	{
        string vName = validatorName;
        validatorFound = false;
        // With no validator name given, the name is built as "CategoryName_Name" from the tutorial
        // infos, e.g. category "Shop" and name "Buy" give "Shop_Buy". If the infos lookup fails,
        // vName stays null or empty and is passed on as is.
        if (string.IsNullOrEmpty(vName))
        {
            TutorialDefines.TutorialInfos tutorialInfos = new TutorialDefines.TutorialInfos();
            if (GameFlow.TutorialsXML.GetTutorialInfos(tutorialId, ref tutorialInfos))
            {
                vName = tutorialInfos.CategoryName + "_" + tutorialInfos.Name;
            }
        }

		if (!GameFlow.TutorialManager.Trigger(vName, type, out validatorFound))
        {
            return false;
        }
		return true;
	}

    /// <summary>
    /// The returned delegate records completion only for persistent events; non-persistent events
    /// leave the character's completed list untouched.
    /// </summary>
    public CompanionDefines.OnEventCompletedDelegate GetTutorialCompletionDelegate(CompanionDefines.CompanionEvent companionEvent)
    {
        return
        delegate
        {
            if (companionEvent.IsPersistent)
            {
                // The event's own id always comes first, followed by any related events, so the
                // local list and the saved list stay in the same order.
                List<int> completedEvents = new List<int>() { companionEvent.EventId };

                // Complete all related tutorial's event
                if (companionEvent.TutorialId != -1)
                {
                    completedEvents.AddRange(GameFlow.CompanionEvents.GetRelatedCompanionEvent(companionEvent));
                }

                // The in-memory character list is updated before the save call, so
                // IsEventCompleted reflects the completion right away.
                GameGlobals.CharacterInfos.UpdateCompletedEventList(completedEvents);
                GameGlobals.CharacterHandler.SaveEvent(completedEvents);
            }
        };
    }

    /// <summary>
    /// Starts the tutorial and display the tutorial dialog with the dialog data based on the companion event param.
    /// </summary>
    /// <param name="companionEvent">The tutorial events info that contains all the information regarding the dialog.</param>
    /// <param name="completed">A callback for when the dialog is completed.</param>
    /// <param name="deactivateCompanionEventTrigger">A callback for when the dialog is deactivated.</param>
    public void StartTutorial(CompanionDefines.CompanionEvent companionEvent, CompanionDefines.OnEventCompletedDelegate completed, CompanionDefines.DeactivateEventDelegate deactivateCompanionEventTrigger)
    {
        StartTutorial(companionEvent, completed, deactivateCompanionEventTrigger, false);
    }

    /// <summary>
    /// Starts the tutorial and display the tutorial dialog with the dialog data based on the companion event param.
    /// </summary>
    /// <param name="companionEvent">The tutorial events info that contains all the information regarding the dialog.</param>
    /// <param name="completed">A callback for when the dialog is completed.</param>
    /// <param name="deactivateCompanionEventTrigger">A callback for when the dialog is deactivated.</param>
    /// <param name="forceShow">Setting this to true will show the tutorial event dialog regardless if it has been shown before.</param>
    public void StartTutorial(CompanionDefines.CompanionEvent companionEvent, CompanionDefines.OnEventCompletedDelegate completed, CompanionDefines.DeactivateEventDelegate deactivateCompanionEventTrigger, bool forceShow)
    {
        // A persistent event that is already completed is skipped unless forceShow is set;
        // non-persistent events always pass this check.
        if (forceShow || !companionEvent.IsPersistent || !GameGlobals.CharacterInfos.IsEventCompleted(companionEvent.EventId))
        {
            TutorialDefines.TutorialInfos tutorialInfos = new TutorialDefines.TutorialInfos();
            // The tutorial starts only if its infos are found and its category menu exists in the
            // HUD; otherwise nothing happens and the deactivate callback is not called.
            if (GameFlow.TutorialsXML.GetTutorialInfos(companionEvent.TutorialId, ref tutorialInfos) && GameFlow.HUDWindow.MenuExist(tutorialInfos.CategoryName))
            {
                if (deactivateCompanionEventTrigger != null)
                {
                    deactivateCompanionEventTrigger();
                }

                TutorialData.SetTutorialData(tutorialInfos.CategoryName, tutorialInfos.Name, true, completed);
                GameFlow.TutorialManager.StartTutorial(false);
            }
        }
    }

	public void CheckAutoTriggeredTutorial(TutorialTriggerType type)
	{
		// Only tutorials registered under the tutorial bank menu are checked, in the order
		// GetTutorials returns them.
		List<TutorialDefines.TutorialInfos> tutorials = GameFlow.TutorialsXML.GetTutorials(GameFlow.HUDWindow.TutorialBank.MenuName);
        foreach (var item in tutorials)
        {
			bool isFound = false;
			// Both the trigger result and isFound must be true, so a tutorial without a matching
			// validator is never auto-started.
			if (ValidateTutorialTriggerCondition(item.Id, type, string.Empty, out isFound) && isFound)
			{
                CompanionDefines.CompanionEvent companionEvent = GameFlow.CompanionEvents.GetCompanionEvent(item.Id);
                CompanionDefines.OnEventCompletedDelegate completed = GameFlow.TutorialTriggerController.GetTutorialCompletionDelegate(companionEvent);
                StartTutorial(companionEvent, completed, null);
				// At most one tutorial is started per call; the first match wins.
				break;
			}
        }
	}
}
