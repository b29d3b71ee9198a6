/*
 * Drives an NPC quest turn-in as a small state machine. Closing the greeting dialog starts a
 * victory emote, camera shot and music. Update then advances on timers to fireworks and reputation
 * orbs. Next the Hands menu and the QuestTurnIn menu open in turn, and closing the last one plays
 * the interaction ending. Quests that need no validation go straight to the ending from Start. The
 * chosen rewards are sent to the server when the contextual interaction ends.
 */
using UnityEngine;
using A2m.Server;

public class QuestValidatorInteraction : INPCInteraction
{
	/// <summary>
	/// States run in declaration order: Greeting leaves when the dialog closes, AnimVictory and
	/// FireWorks leave on the _animTime timer in Update, and QuestCompleted and TurnIn leave when
	/// their menu closes.
	/// </summary>
	enum QuestCompletedState
	{
		Greeting,
		AnimVictory,
		FireWorks,
		TurnIn,
		QuestCompleted,
		Finished
	};

	private const int QUEST_COMPLETE_TEXTURE_INDEX = 0;
	private const float VICTORY_ANIM_DURATION = 1.4f;
	private const float FIREWORKS_DURATION = 0.9f;

    private   QuestCompletedState _interactionState;
	private   QuestStatus         _quest         = null;
	private   QuestDescription    _questDesc     = null;
	/// <summary>
	/// Time.time deadline for the current timed state, set on entering AnimVictory or FireWorks and
	/// compared in Update.
	/// </summary>
	private   float               _animTime      = 0f;
	/// Select only one reward between all possibilities
	private   int                 _rewardSelected = -1;
	/// Select only one reward between all possibilities
	private   int                 _questRewardSelected = -1;

	public QuestDescription QuestDesc
	{
		get { return _questDesc; }
	}

	public QuestValidatorInteraction(NPCController npcController, QuestStatus quest, Conversation conversation)
		: base(npcController, conversation)
	{
        _interactionState = QuestCompletedState.Greeting;
		_quest     = quest;
		_questDesc = GameFlow.QuestCatalog.GetQuestData(quest.Id);

		ResetObjectiveTracker();
	}

    public override void Start()
    {
		// Quests that must be validated go through the base dialog first; the others jump to the
		// ending, but only if StartInteraction succeeds.
		if (_questDesc.HasToBeValidated())
		{
            base.Start();
		}
		else if (StartInteraction())
		{
			SkipValidation();
		}
    }

    public override void OnNpcDialogClose()
	{
		// Change menu
		if (_interactionState == QuestCompletedState.Greeting)
		{
			ChangeQuestCompletedState(QuestCompletedState.AnimVictory);
		}
	}

	public override void OnNpcInteractionMenuClose(int rewardIndex)
	{
		GameFlow.HUDWindow.PlayUISound ("OnAccept");
		_rewardSelected = rewardIndex;
		OnNpcInteractionMenuClose();
	}

	// Called by UIQuestTurnIn when closed
	public override void OnNpcInteractionMenuClose()
	{
		if (_interactionState == QuestCompletedState.TurnIn)
		{
			ChangeQuestCompletedState(QuestCompletedState.Finished);
		}
		else if (_interactionState == QuestCompletedState.QuestCompleted)
		{
			ChangeQuestCompletedState(QuestCompletedState.TurnIn);
		}
	}

	public override void Update()
	{
		base.Update();
		// Example: entering AnimVictory at Time.time 10 sets _animTime to 11.4, so FireWorks
		// starts on the first frame after 11.4 and QuestCompleted about 0.9 s after that.
		if (_interactionState == QuestCompletedState.AnimVictory && _animTime < Time.time)
		{
			ChangeQuestCompletedState(QuestCompletedState.FireWorks);
		}
		else if (_interactionState == QuestCompletedState.FireWorks && _animTime < Time.time)
		{
			ChangeQuestCompletedState(QuestCompletedState.QuestCompleted);
		}
	}

    private void ChangeQuestCompletedState(QuestCompletedState state)
    {
        // Re-entering the same state would replay its effects, such as reopening a menu or
        // restarting the timer, so it is ignored.
        if (_interactionState == state)
            return;

        _interactionState = state;

        switch (state)
        {
            case QuestCompletedState.TurnIn:
				_menuWanted = GameFlow.HUDWindow.QuestTurnIn.MenuName;
				// Removing before adding keeps exactly one subscription of the handler.
				GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_QuestTurnIn;
				GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiated_QuestTurnIn;
				if (!GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.QuestTurnIn))
				{
					// If the menu cannot be opened the interaction ends here, which also restores
					// the HUD.
					Stop();
				}
            	break;

            case QuestCompletedState.AnimVictory:
				_menuWanted = string.Empty;
				HideHUDElements(true);
				GameFlow.StateActEmote.SetEmoteChosen("Victory", -1.0f);
				_animTime = Time.time + VICTORY_ANIM_DURATION;
				_npcController.SetCameraMode(FollowCamDefines.FollowCamModes.NPCTurnIn, FollowCamDefines.FollowCamPriority.Highest, GameFlow.Player.transform, true);
				if (GameFlow.MusicController != null)
				{
					GameFlow.MusicController.PlayBattleEndMusic(true, MusicDefines.MusicPlayMode.Once, MusicDefines.PlayingPriority.Lowest);
				}
            	break;

			case QuestCompletedState.FireWorks:
				_menuWanted = string.Empty;
				_animTime = Time.time + FIREWORKS_DURATION;
				if (_npcController.FireworkFXPrefab != null)
				{
					GameObject fireworks = (GameObject)Object.Instantiate(
					(Object)_npcController.FireworkFXPrefab, _npcController.transform.position, Quaternion.identity);
					// Parenting to the NPC makes the effect follow that NPC and be destroyed with
					// it.
					fireworks.transform.parent = _npcController.transform;
				}
				int reputation = _questDesc.ReputationReward;
				if (reputation > 0)
				{
					var prefabName = GameFlow.HUDWindow.TribeOrb;
					InstantiateOrbs(prefabName, reputation);
				}
				break;

            case QuestCompletedState.QuestCompleted:
				_menuWanted = GameFlow.HUDWindow.Hands.MenuName;
				GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuHands;
				GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuHands;
				if (!GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Hands))
				{
					Stop();
				}
                break;

			case QuestCompletedState.Finished:
				PlayCustomIteractionEnding();
				break;
        }
    }

	public void OnMenuInstantiated_QuestTurnIn(string menuName, object data)
	{
		// MenuInstantiateDone fires for every menu, so the handler waits for its own menu name,
		// then detaches itself before passing the quest to the menu.
		if (menuName == GameFlow.HUDWindow.QuestTurnIn.MenuName)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_QuestTurnIn;
			GameFlow.HUDWindow.QuestTurnIn.Menu.GetComponent<UIQuestTurnIn>().SetQuestDescription(_npcController.gameObject, _quest);
		}
	}

	private void OpenMenuHands(string menuName, object data)
	{
		if (menuName == GameFlow.HUDWindow.Hands.MenuName)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuHands;
			UIHands uiHands	= GameFlow.HUDWindow.Hands.Menu.GetComponent<UIHands>();
			uiHands.Initialize(_npcController.gameObject, 0);
		}
	}

	public void SetActiveQuestReward(int questId)
	{
		_questRewardSelected = questId;
	}

	public override void ContextualInteractionEnded()
	{
		// Reports both selections, each -1 if never set, before the base class finishes the
		// interaction.
		GameGlobals.NpcHandler.SendChooseQuestReward(_questDesc.ValidatorGoId, _quest.Id, _rewardSelected, _questRewardSelected);
		
		base.ContextualInteractionEnded();
	}

    public override void Stop()
    {
		base.Stop();

		// Restore hud
		HideHUDElements(false);
		// Both handlers are detached here too, since Stop can run before either menu has been
		// instantiated.
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuHands;
		GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated_QuestTurnIn;
    }

	private void HideHUDElements(bool hide)
	{
		GameFlow.HUDWindow.UILevelUp.Hide(hide);
		GameFlow.HUDWindow.InteractionKey.LockDisplay(hide, this);
	}

	private void ResetObjectiveTracker()
	{
		// Tracking is reset only when this quest is the one the tracker follows.
		if (GameFlow.HUDWindow.ObjectiveTracker != null && _quest.Id == GameFlow.QuestManager.ActiveQuestID)
		{
			GameFlow.HUDWindow.ObjectiveTracker.SendMessage("ResetTracking", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void SkipValidation()
	{
		PlayCustomIteractionEnding();
	}

	private void InstantiateOrbs(string prefabName, int reward)
	{
		// The reward count travels as the download's user data and comes back as data in
		// OnOrbsDownloaded.
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnOrbsDownloaded, reward, prefabName, false);
	}

	private void OnOrbsDownloaded(string prefabName, object data)
	{
		GameObject prefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
		// Orbs start only if the bundle's main asset loaded, and the count is unboxed from data.
		if (prefab != null)
		{
			OrbController.StartReputationOrb(GameFlow.Player, GameFlow.Player.transform.position, (int)data);
		}
	}
}
