/*
 * Rollover menu that shows an activity quest's title and a button for travelling to the quest's
 * object. Update watches UIContainer.MouseInsideUI every frame: leaving the menu starts a
 * one-second delayed close, and coming back cancels it. SetupActivityHubQuestTracker builds the
 * accept button's click data, and TravelToGameObjectInLevel reads it to make the quest active and
 * call GoToGameObjectInLevel.
 */
using UnityEngine;
using A2m.Server;
using System.Collections;

public class UIActivityHubQuestTrackerRollOver : MonoBehaviour
{
    public UILabel QuestTitle;
    public UIButton AcceptButton;

    private QuestDescription _questDescription;
    private UIContainer _parentContainer;
    private UIButton _acceptButton;
    private bool _mouseInsideUi;


    private void Start()
    {
        _parentContainer = transform.GetComponent<UIContainer>();
        // Starting as inside means that if the pointer is not over the menu on the first frame,
        // the close timer starts at once.
        _mouseInsideUi = true; 
    }

    private void Update()
    {
        if (_parentContainer.MouseInsideUI)
        {
            // Re-entering after leaving cancels the pending close.
            if (!_mouseInsideUi)
            {
                StopAllCoroutines();
            }

            _mouseInsideUi = true;
        }
        else
        {
            if (_mouseInsideUi)
            {
                _mouseInsideUi = false;
                StartCoroutine(QuitMenuActivityHubQuestTrackerRollOver());
            }
        }
    }

    public void SetupActivityHubQuestTracker(QuestDescription questDescription)
    {
        _questDescription = questDescription;
        QuestTitle.SetText(_questDescription.Title);

        AcceptButton.MessageOnClick = "TravelToGameObjectInLevel";
        // The data has the form "level|object", e.g. level 12 and object 345 give "12|345"; when
        // either id is -1 the data is empty and the click does nothing.
        if (questDescription.ActivityQuestLevelId != -1 && questDescription.ActivityQuestGameObjectId != -1)
        {
            AcceptButton.MessageDataOnClick = questDescription.ActivityQuestLevelId + "|" + questDescription.ActivityQuestGameObjectId;
        }
        else
        {
            AcceptButton.MessageDataOnClick = string.Empty;
        }
    }

    private void CloseNotification()
    {
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ActivityHubQuestTrackerRollOver);
    }

    private IEnumerator QuitMenuActivityHubQuestTrackerRollOver()
    {
        yield return new WaitForSeconds(1.0f);
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ActivityHubQuestTrackerRollOver);
    }

    private void TravelToGameObjectInLevel(string levelPipeGameObjectId)
    {
        if (!string.IsNullOrEmpty(levelPipeGameObjectId))
        {
            // Stops the delayed close before closing directly, then makes this quest the active
            // one before travelling.
            StopAllCoroutines();
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ActivityHubQuestTrackerRollOver);
            GameFlow.QuestManager.NewActiveQuest(_questDescription.Id);
            GameGlobals.ExtLevelEditor.GoToGameObjectInLevel(levelPipeGameObjectId);
        }
    }
}
