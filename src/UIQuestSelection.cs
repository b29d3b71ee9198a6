/*
 * Drives a four-tribe selection menu. Hovering a tribe shows its inspect panel. Selected swaps to
 * that tribe's confirm panel and locks the selection panel. Confirm or CancelTribeSelect then
 * closes the choice and shows a follow-up message. Confirm maps the tribe name to a quest id
 * through selectedTribeDatas and sends it to the object given to SetCallbackOnMenuQuit, so that
 * call must come before Confirm or nothing happens. Start must run first to find the child panels
 * and to replace the confirm and cancel keys with localized text. ConfirmDialogFirst ends the
 * interaction, but only if a tribe was confirmed, and then quits the menu.
 */
using A2m.Server;
using System.Collections.Generic;

[UnityEngine.AddComponentMenu("UI/Menu/UIQuestSelection")]
public class UIQuestSelection : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Pairs a tribe's quest id with its confirm text. ConfirmText holds a localization key until
    /// Start overwrites it with the localized string.
    /// </summary>
    class SelectedTribe
    {
        public int QuestId;
        public string ConfirmText;

        public SelectedTribe(int questId, string confirmText)
        {
            this.ConfirmText = confirmText;
            this.QuestId = questId;
        }
    }

    UnityEngine.GameObject _callbackObj;

    UIContainer _boneInspect;
    UIContainer _shadowInspect;
    UIContainer _outlawInspect;
    UIContainer _wildInspect;

    UIContainer _boneConfirm;
    UIContainer _shadowConfirm;
    UIContainer _outlawConfirm;
    UIContainer _wildConfirm;

    UIContainer _tribeSelection;
    UIContainer _followUp;

    /// <summary>
    /// Fixed table from tribe to quest id and confirm text. Confirm indexes it with the parsed
    /// tribe, so a name that is defined in TribeType but missing here makes that lookup throw.
    /// </summary>
    Dictionary<TribeType, SelectedTribe> selectedTribeDatas = new Dictionary<TribeType, SelectedTribe>()
    {
        { TribeType.Shadow,  new SelectedTribe(849, "SelectedTribeShadow")},
        { TribeType.Bone,  new SelectedTribe(851, "SelectedTribeBone")},
        { TribeType.Outlaw,  new SelectedTribe(850, "SelectedTribeOutlaw")},
        { TribeType.Wild,  new SelectedTribe(928, "SelectedTribeWild")},
    };

    /// <summary>
    /// Null until Confirm succeeds. ConfirmDialogFirst uses it to tell whether a tribe was chosen.
    /// </summary>
    SelectedTribe _selectedTribe;
    /// <summary>
    /// Holds a key at first. Start replaces it with its localized text, and CancelTribeSelect shows
    /// that text.
    /// </summary>
    string _cancelTribeSelect = "CancelTribeSelect";

    public void Start()
    {
        _boneInspect = transform.FindChild("BoneInspect").GetComponent<UIContainer>();
        _shadowInspect = transform.FindChild("ShadowInspect").GetComponent<UIContainer>();
        _outlawInspect = transform.FindChild("OutlawInspect").GetComponent<UIContainer>();
        _wildInspect = transform.FindChild("WildInspect").GetComponent<UIContainer>();

        _boneConfirm = transform.FindChild("BoneConfirm").GetComponent<UIContainer>();
        _shadowConfirm = transform.FindChild("ShadowConfirm").GetComponent<UIContainer>();
        _outlawConfirm = transform.FindChild("OutlawConfirm").GetComponent<UIContainer>();
        _wildConfirm = transform.FindChild("WildConfirm").GetComponent<UIContainer>();

        _tribeSelection = transform.FindChild("TribeSelection").GetComponent<UIContainer>();
        _followUp = transform.FindChild("FollowUp").GetComponent<UIContainer>();

        // Writing into each SelectedTribe's field during the loop works because only the stored
        // objects change, not the dictionary itself.
        foreach (KeyValuePair<TribeType, SelectedTribe> t in selectedTribeDatas)
        {
            GameGlobals.LocalizationHandler.GetUIText(t.Value.ConfirmText, out t.Value.ConfirmText);
        }

        GameGlobals.LocalizationHandler.GetUIText(_cancelTribeSelect, out _cancelTribeSelect);
    }


    public void SetCallbackOnMenuQuit(UnityEngine.GameObject callbackObj)
    {
        _callbackObj = callbackObj;
    }

    /// <summary>
    /// data is a tribe name. Any other string hides every confirm panel while still locking the
    /// selection panel until Back runs.
    /// </summary>
    public void Selected(string data)
    {
        _tribeSelection.SetEnableUI(false);
        _boneInspect.SetDisplay(false);
        _shadowInspect.SetDisplay(false);
        _outlawInspect.SetDisplay(false);
        _wildInspect.SetDisplay(false);

        _boneConfirm.SetDisplay(data == "Bone");
        _shadowConfirm.SetDisplay(data == "Shadow");
        _outlawConfirm.SetDisplay(data == "Outlaw");
        _wildConfirm.SetDisplay(data == "Wild");
    }

    /// <summary>
    /// Enum.IsDefined with a string is case-sensitive, so "bone" is ignored. A missing callback
    /// object also makes the whole call do nothing.
    /// </summary>
    public void Confirm(string data)
    {
        if (_callbackObj != null && System.Enum.IsDefined(typeof(TribeType), data))
        {
            TribeType type = (TribeType)System.Enum.Parse(typeof(TribeType), data);
            _selectedTribe = selectedTribeDatas[type];
            _callbackObj.SendMessage("SetActiveQuestReward", _selectedTribe.QuestId);

            if (GameFlow.LoadingScreen != null)
            {
                GameFlow.LoadingScreen.TribeSelectionReminderCount++;
            }

            _tribeSelection.SetDisplay(false);
            // Back re-enables the now hidden selection panel and hides every inspect and confirm
            // panel, so only the follow-up is visible.
            Back();
            UILabel followUpMessageLabel = _followUp.transform.FindChild("FollowUpMessage").GetComponent<UILabel>();
            string followUpMessage = followUpMessageLabel.GetText();
            // Replaces the SELECTED_TRIBE token in the label's current text. Once it is replaced,
            // a later call finds no token. For example, "You joined SELECTED_TRIBE" becomes "You
            // joined " followed by the localized tribe text.
            followUpMessage = followUpMessage.Replace("SELECTED_TRIBE", _selectedTribe.ConfirmText);
            followUpMessageLabel.SetText(followUpMessage);
            _followUp.SetDisplay(true);
        }
    }

    /// <summary>
    /// Leaves _selectedTribe untouched, so after a plain cancel ConfirmDialogFirst only quits the
    /// menu.
    /// </summary>
    public void CancelTribeSelect()
    {
        _tribeSelection.SetDisplay(false);
        Back();
        UILabel followUpMessageLabel = _followUp.transform.FindChild("FollowUpMessage").GetComponent<UILabel>();
        followUpMessageLabel.SetText(_cancelTribeSelect);
        _followUp.SetDisplay(true);
    }

    public void ConfirmDialogFirst()
    {
        if (_selectedTribe != null)
        {
            // _selectedTribe is only set inside Confirm after _callbackObj was checked non-null,
            // so the callback is present here unless SetCallbackOnMenuQuit replaced it since.
            _callbackObj.SendMessage("ContextualInteractionEnded", null);
        }

        GameFlow.HUDWindow.QuitMenu(gameObject);

    }

    public void Back()
    {
        _tribeSelection.SetEnableUI(true);
        _boneConfirm.SetDisplay(false);
        _shadowConfirm.SetDisplay(false);
        _outlawConfirm.SetDisplay(false);
        _wildConfirm.SetDisplay(false);
        _boneInspect.SetDisplay(false);
        _shadowInspect.SetDisplay(false);
        _outlawInspect.SetDisplay(false);
        _wildInspect.SetDisplay(false);
    }

    /// <summary>
    /// Each tribe name toggles only its own inspect panel. Other names are ignored.
    /// </summary>
    public void TribeHover(UIButton.MessageHoverChangedData changedData)
    {
        if (changedData.InfosOnHover == "Bone")
        {
            _boneInspect.SetDisplay(changedData.HoverOn);
        }
        else if (changedData.InfosOnHover == "Shadow")
        {
            _shadowInspect.SetDisplay(changedData.HoverOn);
        }
        else if (changedData.InfosOnHover == "Outlaw")
        {
            _outlawInspect.SetDisplay(changedData.HoverOn);
        }
        else if (changedData.InfosOnHover == "Wild")
        {
            _wildInspect.SetDisplay(changedData.HoverOn);
        }
    }
}
