/*
 * Companion-event tutorial triggers, one class per event, each a lazily created singleton that
 * reads global player, quest and pet state to decide whether its event may start. OnTriggerZone
 * returns that decision. ExcuteExitTask, present in most classes, signals completion through the
 * passed callback. Most exit tasks call it at once. TutorialBank_PetTutorialCmpEventDone01 instead
 * stores the callback and subscribes to pet events, and calls it only when a "DailyBoost" pet
 * event arrives. Apart from that stored callback and event subscription, the singletons keep no
 * state of their own.
 */
using System;

//////////////////
// PowerJewelMenu/BadgeTutorial01

public class PowerJewelMenu_BadgeTutorial01
{
	static PowerJewelMenu_BadgeTutorial01 _instance;
	
	/// <summary>
	/// Creates the instance on the first call and returns that same object on every later call; the
	/// other classes repeat this pattern.
	/// </summary>
	public static PowerJewelMenu_BadgeTutorial01 GetInstance()
	{
		if (_instance == null)
		{
			_instance = new PowerJewelMenu_BadgeTutorial01();
		}
		
		return _instance;
	}

	/// <summary>
	/// Finishes synchronously: the done callback runs before this method returns.
	/// </summary>
	public void ExcuteExitTask(CompanionTriggerController.ExitTaskDoneDelegate exitTaskDoneCB)
	{
        exitTaskDoneCB();
	}
	
	/// <summary>
	/// Returns true only when the player belongs to the level's tribe, still has unspent badge
	/// points, and has fewer than 40 badge points in that tribe; for example, 39 points passes and
	/// 40 fails.
	/// </summary>
	public bool OnTriggerZone()
	{
		// Tribe check
		if (GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance != GameFlow.InfoLevel.Tribe)
			return false;

		// Available badge points check
		if (GameGlobals.CharacterInfos.PlayerInfos.Character.AvailableBadgePoints() == 0)
			return false;

		int maxBadgePoints = 40;

		// The allegiance check above guarantees that this progression entry is the player's own
		// tribe.
		int currentBadgePoints = GameGlobals.CharacterInfos.PlayerInfos.Character.getTribeProgression()[GameFlow.InfoLevel.Tribe].BadgePoints;
		
		if (currentBadgePoints >= maxBadgePoints)
			return false;

		return true;
	}
	
	public string ProcessText( string text )
	{
        string tribeNamePlural = null;
        // The lookup key is the allegiance name followed by the suffix. If tribeNamePlural ends up
        // null, String.Replace removes the token rather than substituting text.
        GameGlobals.LocalizationHandler.GetUIText(GameGlobals.CharacterInfos.PlayerInfos.Character.Allegiance + "_TRIBE_NAME_PLURAL", out tribeNamePlural);
		return text.Replace("<TOKEN_TRIBE_NAME_PLURAL>", tribeNamePlural);
	}
}

//////////////////
// QuestPending/QuestJournalTutorial01

public class QuestPending_QuestJournalTutorial01
{
	static QuestPending_QuestJournalTutorial01 _instance;
	static int T0CR_10_00 = 831;
	
	public static QuestPending_QuestJournalTutorial01 GetInstance()
	{
		if (_instance == null)
		{
			_instance = new QuestPending_QuestJournalTutorial01();
		}
		
		return _instance;
	}
	
	public void ExcuteExitTask(CompanionTriggerController.ExitTaskDoneDelegate exitTaskDoneCB)
	{
        exitTaskDoneCB();
	}
	
	/// <summary>
	/// True only when quest 831 is in the quest list and at least one listed quest belongs to a
	/// Barbarian quest line of type FinalQuest.
	/// </summary>
	public bool OnTriggerZone()
	{
        bool hasMissingTutorialQuest = (GameFlow.QuestManager.QuestsList.ContainsKey(T0CR_10_00));
		bool hasTribalQuest = false;
		// Quests without a catalog description or quest line are skipped. The loop stops at the
		// first match.
		foreach (int questID in GameFlow.QuestManager.QuestsList.Keys)
		{
			QuestDescription questDescription = GameFlow.QuestCatalog.GetQuestData(questID);
			if (questDescription != null)
			{
				QuestLineDescription questLine = GameFlow.QuestCatalog.GetQuestLineData(questDescription.QuestLineId);
				if ((questLine != null) &&
				    (questLine.TribeType == A2m.Server.TribeType.Barbarian) &&
				    (questLine.QuestType == A2m.Server.QuestType.FinalQuest))
				{
					hasTribalQuest = true;
					break;
				}
			}
		}
		
		return (hasMissingTutorialQuest && hasTribalQuest);
	}
}

//////////////////
// QuestPending/QuestJournalTutorial02

public class QuestPending_QuestJournalTutorial02
{
	static QuestPending_QuestJournalTutorial02 _instance;
	
	public static QuestPending_QuestJournalTutorial02 GetInstance()
	{
		if (_instance == null)
		{
			_instance = new QuestPending_QuestJournalTutorial02();
		}
		
		return _instance;
	}
	
	public void ExcuteExitTask(CompanionTriggerController.ExitTaskDoneDelegate exitTaskDoneCB)
	{
        exitTaskDoneCB();
	}
	
	/// <summary>
	/// Returns false only when the active quest resolves to a Barbarian quest line. If either
	/// catalog lookup returns null, the trigger fires.
	/// </summary>
	public bool OnTriggerZone()
	{
		QuestDescription questDescription = GameFlow.QuestCatalog.GetQuestData(GameFlow.QuestManager.ActiveQuestID);
		if (questDescription != null)
		{
			QuestLineDescription questLine = GameFlow.QuestCatalog.GetQuestLineData(questDescription.QuestLineId);
			if ((questLine != null) && (questLine.TribeType == A2m.Server.TribeType.Barbarian))
			{
				return false;
			}
		}
		return true;
	}
}

//////////////////
// TutorialBank/PetTutorial01

public class TutorialBank_PetTutorial01
{
    static TutorialBank_PetTutorial01 _instance;

    public static TutorialBank_PetTutorial01 GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TutorialBank_PetTutorial01();
        }

        return _instance;
    }
        
 	public void ExcuteExitTask(CompanionTriggerController.ExitTaskDoneDelegate exitTaskDoneCB)
	{
        exitTaskDoneCB();
	}
	
	/// <summary>
	/// Requires that "Pet_Tutorial01" is a completed event and that the pet's current state is
	/// exactly PetStateIdle.
	/// </summary>
	public bool OnTriggerZone()
	{
		bool isCompletedEvent = false;
		bool hasIdleState = false;
		
		isCompletedEvent = GameGlobals.CharacterInfos.CompletedEvents.Contains(GameFlow.CompanionEvents.GetCompanionEvent("Pet_Tutorial01").EventId);

		if (GameFlow.SlaveController.PetInformation != null)
		{
			// The GetType comparison is exact, so a subclass of PetStateIdle does not match.
			if (GameFlow.SlaveController.PetInformation.StateMachine.GetCurrentState().GetType() == typeof(PetStateIdle))
			{
				hasIdleState = true;
			}
		}
		
		return (isCompletedEvent && hasIdleState);
	}
}

//////////////////
// TutorialBank/PetTutorial02

public class TutorialBank_PetTutorial02
{
    static TutorialBank_PetTutorial02 _instance;

    public static TutorialBank_PetTutorial02 GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TutorialBank_PetTutorial02();
        }

        return _instance;
    }
        
 	public void ExcuteExitTask(CompanionTriggerController.ExitTaskDoneDelegate exitTaskDoneCB)
	{
        exitTaskDoneCB();
	}
	
	/// <summary>
	/// Same shape as PetTutorial01, but it uses the "Pet_Tutorial02" event and requires the state
	/// to be exactly PetStateCoopJump.
	/// </summary>
	public bool OnTriggerZone()
	{
		bool isCompletedEvent = false;
		bool hasCoopJumpState = false;
		
		isCompletedEvent = GameGlobals.CharacterInfos.CompletedEvents.Contains(GameFlow.CompanionEvents.GetCompanionEvent("Pet_Tutorial02").EventId);

		if (GameFlow.SlaveController.PetInformation != null)
		{
			if (GameFlow.SlaveController.PetInformation.StateMachine.GetCurrentState().GetType() == typeof(PetStateCoopJump))
			{
				hasCoopJumpState = true;
			}
		}
		
		return (isCompletedEvent && hasCoopJumpState);
	}
}

//////////////////
// TutorialBank/PetTutorial05

public class TutorialBank_PetTutorial05
{
    static TutorialBank_PetTutorial05 _instance;

    public static TutorialBank_PetTutorial05 GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TutorialBank_PetTutorial05();
        }

        return _instance;
    }
        
	/// <summary>
	/// Needs only the "Pet_Tutorial03" completion and pet information; the pet's state is not
	/// checked. This class has no exit task.
	/// </summary>
	public bool OnTriggerZone()
	{
		bool isCompletedEvent = false;
		bool hasJokerModifier = false;
		
		isCompletedEvent = GameGlobals.CharacterInfos.CompletedEvents.Contains(GameFlow.CompanionEvents.GetCompanionEvent("Pet_Tutorial03").EventId);

		hasJokerModifier = (GameFlow.SlaveController.PetInformation != null);
		
		return (isCompletedEvent && hasJokerModifier);
	}

	/// <summary>
	/// Same test as OnTriggerZone, but it keys on the "Pet_Tutorial01" event instead.
	/// </summary>
	public bool OnDailyXPBoost()
	{
		bool isCompletedEvent = false;
		bool hasJokerModifier = false;
		
		isCompletedEvent = GameGlobals.CharacterInfos.CompletedEvents.Contains(GameFlow.CompanionEvents.GetCompanionEvent("Pet_Tutorial01").EventId);
		
		hasJokerModifier = (GameFlow.SlaveController.PetInformation != null);
		
		return (isCompletedEvent && hasJokerModifier);
	}
}

//////////////////
// TutorialBank/PetTutorialCmpEvent01

public class TutorialBank_PetTutorialCmpEvent01
{
    static TutorialBank_PetTutorialCmpEvent01 _instance;

    public static TutorialBank_PetTutorialCmpEvent01 GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TutorialBank_PetTutorialCmpEvent01();
        }

        return _instance;
    }
	
	public void ExcuteExitTask(CompanionTriggerController.ExitTaskDoneDelegate exitTaskDoneCB)
	{
        exitTaskDoneCB();
	}
	
	public bool OnTriggerZone()
	{
		// Short-circuiting null-checks SlaveController itself before reading PetInformation.
		return (GameFlow.SlaveController != null && GameFlow.SlaveController.PetInformation != null);
	}
}

//////////////////
// TutorialBank/PetTutorialCmpEvent02

public class TutorialBank_PetTutorialCmpEvent02
{
    static TutorialBank_PetTutorialCmpEvent02 _instance;

    public static TutorialBank_PetTutorialCmpEvent02 GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TutorialBank_PetTutorialCmpEvent02();
        }

        return _instance;
    }
	
	public void ExcuteExitTask(CompanionTriggerController.ExitTaskDoneDelegate exitTaskDoneCB)
	{
        exitTaskDoneCB();
	}
	
	public bool OnTriggerZone()
	{
		bool isCompletedEvent = false;
		bool hasIdleState = false;
		
		isCompletedEvent = GameGlobals.CharacterInfos.CompletedEvents.Contains(GameFlow.CompanionEvents.GetCompanionEvent("Pet_Tutorial01").EventId);

		// Reads GameFlow.Pet rather than SlaveController.PetInformation. The && chain stops before
		// GetCurrentState when the pet or its state machine is null.
		if ((GameFlow.Pet != null) && (GameFlow.Pet.StateMachine != null) && (GameFlow.Pet.StateMachine.GetCurrentState().GetType() == typeof(PetStateIdle)))
		{
			hasIdleState = true;
		}

		return (isCompletedEvent && hasIdleState);
	}
}

//////////////////
// TutorialBank/PetTutorialCmpEventDone01

public class TutorialBank_PetTutorialCmpEventDone01
{
    static TutorialBank_PetTutorialCmpEventDone01 _instance;

    public static TutorialBank_PetTutorialCmpEventDone01 GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TutorialBank_PetTutorialCmpEventDone01();
        }

        return _instance;
    }

	public bool OnTriggerZone()
	{
		// Always fires; the completion work happens in the exit task.
		return true;
	}
	
	/// <summary>
	/// Holds the callback between ExcuteExitTask and the matching pet event. Each call overwrites
	/// it.
	/// </summary>
	CompanionTriggerController.ExitTaskDoneDelegate _exitTaskDoneCB;
	public void ExcuteExitTask(CompanionTriggerController.ExitTaskDoneDelegate exitTaskDoneCB)
	{
		_exitTaskDoneCB = exitTaskDoneCB;
		
		// The handler is attached before CheckPetDailyBoost so that a DailyBoost event raised by
		// that call can reach OnPetEvent. Without a pet, the method logs an error and completes
		// immediately so the caller is not left waiting.
		if (GameFlow.Pet != null)
		{
			GameFlow.Pet.OnPetEvent += OnPetEvent;
			
			GameGlobals.PetHandler.CheckPetDailyBoost();
		}
		else
		{
			UnityEngine.Debug.LogError("Missing end task requirement : TutorialBank_PetTutorialCmpEventDone01");
			_exitTaskDoneCB();
		}
	}
	
	/// <summary>
	/// Other pet events are ignored. On "DailyBoost" the handler detaches before invoking the
	/// callback, so one subscription completes the task once.
	/// </summary>
	public void OnPetEvent(string petEvent)
	{
		if (petEvent == "DailyBoost")
		{
			GameFlow.Pet.OnPetEvent -= OnPetEvent;
			
			_exitTaskDoneCB();
		}
	}
}
