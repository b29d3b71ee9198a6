/*
 * Turn-in variant of the quest description menu: it marks every objective completed, lets the
 * player pick one reward from the choose-reward buttons, and reports the pick to the object that
 * opened the menu when it closes. The chosen reward id lives in _rewardSelected. ChooseReward sets
 * it, and TurnIn and CloseMenu default it from the first reward button while it is still -1. The
 * Jump input in Update goes through TurnIn, and CloseMenu broadcasts the id as OnMenuCloseData.
 */
using UnityEngine;

/// <summary>
/// UI Quest turn in menu used when turning in quest.
/// </summary>
public class UIQuestTurnIn : UIQuestDescription
{
    const float QuestCompleteCenteredY = 280f;

    public UnityEngine.Texture2D PremiumHighlight;
    UILabel _uiBackgroundHighlight;
    UnityEngine.Transform _target;
    /// <summary>
    /// -1 means no reward was picked. It stays -1 at close when the quest has no rewards to choose.
    /// </summary>
    int _rewardSelected = -1;

    string _msgChooseRewardError = "Choose_Reward";

    public UnityEngine.Transform Target
    {
        get
        {
            return _target;
        }
        set
        {
            _target = value;
        }
    }

    protected override void Init()
    {
        // _init guards against repeated calls. The first reward button is only highlighted below;
        // _rewardSelected stays -1 until a click or until the default in TurnIn or CloseMenu fills
        // it.
        if (!_init)
        {
            GameGlobals.LocalizationHandler.GetUIText(_msgChooseRewardError, out _msgChooseRewardError);

            UIContainer chooseRewardContainer = transform.FindChild("4_ChooseReward").GetComponent<UIContainer>();
            base.Init();

            if (_questInfos.RewardItemsToChoose.Count > 0)
            {
                _uiRewardSelectionIcon[0].ButtonSelection(true);
            }

        }
    }

    protected override void Update()
    {
        if (GameFlow.HUDWindow.InputController.HasBeenPressed("Jump"))
        {
            GameFlow.InputController.SetInputState(
                "Jump",
                InputControllerDefines.InputStatesEnum.Pressed);
            TurnIn();
        }
    }

    public void ChooseReward(string itemId)
    {
        // int.Parse throws on a non-numeric id. Buttons are matched by exact string, so "07"
        // highlights no button while _rewardSelected becomes 7.
        _rewardSelected = int.Parse(itemId);
        int cnt = 0;
        foreach (UIButton button in _uiRewardSelectionIcon)
        {
            if (button.MessageDataOnClick == itemId)
            {
                button.ButtonSelection(true);
                ++cnt;
            }
            else
            {
                button.ButtonSelection(false);
            }
        }
    }

    protected override void SetPremiumUI()
    {
        _questBackground = QuestBackgrounds.Premium;
        _uiQuitButton.FlashOnClick = ElementPremium[0];
        _uiQuitButton.HoverFX = ElementPremium[1];
    }

    public void TurnIn()
    {
        // With a choice pending, the first press only takes the first button's id and leaves the
        // menu open. The next press finds _rewardSelected set and quits.
        if ((_rewardSelected == -1) && (_questInfos.RewardItemsToChoose.Count > 0))
        {
            _rewardSelected = int.Parse(_uiRewardSelectionIcon[0].MessageDataOnClick);
        }
        else
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.QuestTurnIn);
        }
    }

    public override void CloseMenu()
    {
        if (_openedByObj != null)
        {
            // Same default as TurnIn, so closing without a pick still sends the first reward's id.
            if ((_rewardSelected == -1) && (_questInfos.RewardItemsToChoose.Count > 0))
            {
                _rewardSelected = int.Parse(_uiRewardSelectionIcon[0].MessageDataOnClick);
            }

            // DontRequireReceiver keeps the broadcast from raising an error when nothing under the
            // opener handles OnMenuCloseData.
            _openedByObj.BroadcastMessage("OnMenuCloseData", _rewardSelected, UnityEngine.SendMessageOptions.DontRequireReceiver);
        }
    }

    protected override void SetObjectivesDescriptionList()
    {
        // Runs after the base list is built so every objective is restyled as completed.
        base.SetObjectivesDescriptionList();
        foreach (QuestObjective objective in _objectives)
        {
            objective.CheckBox.Content.image = CheckBoxChecked;
            objective.Text.Style.normal.textColor = ObjectifCompletedColor;
        }
    }

    public override void SetQuestDescription(UnityEngine.GameObject openedByObj, A2m.Server.QuestStatus quest)
    {
        base.SetQuestDescription(openedByObj, quest);

        // Only x changes; the button keeps its current y.
        _uiGoThereButton.SetPosition(202f, _uiGoThereButton.GetPosition().y);

        float questObjectiveBottomPos = _uiObjectivesContainer.RenderWindow.WindowParams.y + _objectivesWindowHeight + OBJECTIVE_INITIAL_OFFSET;
        // Objectives whose bottom edge would pass 240 are hidden entirely. For example, a window
        // at y 150 with height 80 plus an offset of 20 gives 250, which hides them.
        if (questObjectiveBottomPos > 240f)
        {
            _uiObjectivesContainer.SetDisplay(false);
        }
    }

    public override void SetQuestDescription(UnityEngine.GameObject openedByObj, int questId, bool openedFromQuesLog)
    {
        base.SetQuestDescription(openedByObj, questId, openedFromQuesLog);
        // This overload always hides the objectives.
        _uiObjectivesContainer.SetDisplay(false);
    }
}
