using UnityEngine;

// Runs the tutorials. A tutorial (UITutorial) lives in a tutorial category menu of the HUD:
// StartTutorial opens the category chosen in TutorialData, starts the tutorial of that name in it,
// and closes the menu again when the tutorial completes or is aborted. A manager inside a tutorial
// menu runs that menu's own tutorials as a sub-tutorial of a running step.
public class UITutorialManager : MonoBehaviour
{
	public delegate void TutorialCompletionEventHandler();
	public event TutorialCompletionEventHandler TutorialCompletionEvent;

	public Material FlashableShaderMat;

	private UITutorial _currentTutorial;
	private string _categoryMenu = string.Empty;

	public UITutorial CurrentTutorial { get { return _currentTutorial; } }

	void Awake()
	{
		if (GameFlow.TutorialManager == null)
			GameFlow.TutorialManager = this;
	}

	void OnDestroy()
	{
		if (GameFlow.TutorialManager == this)
			GameFlow.TutorialManager = null;
	}

	public void StartTutorial(bool subTutorial)
	{
		if (subTutorial)
		{
			foreach (UITutorial tutorial in GetComponentsInChildren<UITutorial>(true))
			{
				if (!tutorial.Completed)
				{
					Run(tutorial);
					return;
				}
			}
			OnTutorialComplete();
			return;
		}

		_categoryMenu = TutorialData.TutorialCategory;
		UIMenu menu = GameFlow.HUDWindow.GetMenu(_categoryMenu);
		if (menu == null)
		{
			AbortTutorial("No tutorial menu " + _categoryMenu);
			return;
		}
		GameFlow.HUDWindow.MenuInstantiateDone -= OnCategoryMenuOpened;
		GameFlow.HUDWindow.MenuInstantiateDone += OnCategoryMenuOpened;
		if (!GameFlow.HUDWindow.OpenMenu(menu))
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OnCategoryMenuOpened;
			AbortTutorial("Tutorial menu " + _categoryMenu + " failed to open");
		}
	}

	private void OnCategoryMenuOpened(string menuName, object data)
	{
		UIMenu menu = GameFlow.HUDWindow.GetMenu(_categoryMenu);
		if (menu == null || menuName != menu.MenuName || menu.Menu == null)
			return;
		GameFlow.HUDWindow.MenuInstantiateDone -= OnCategoryMenuOpened;
		foreach (UITutorial tutorial in menu.Menu.GetComponentsInChildren<UITutorial>(true))
		{
			if (tutorial.Name == TutorialData.TutorialContext || tutorial.name == TutorialData.TutorialContext)
			{
				Run(tutorial);
				return;
			}
		}
		AbortTutorial("No tutorial " + TutorialData.TutorialContext + " in " + _categoryMenu);
	}

	private void Run(UITutorial tutorial)
	{
		_currentTutorial = tutorial;
		tutorial.Completed = false;
		TutorialData.SetTutorialFocus(tutorial.gameObject);
		tutorial.StartTutorial();
	}

	// A trigger starts a tutorial when this manager holds an active validator object of that name; such a validator answers its
	// companion event's zone (OnTriggerZone), not the check of every tutorial that a pet's daily boost makes (OnDailyXPBoost).
	public bool Trigger(string validatorName, TutorialTriggerController.TutorialTriggerType type, out bool validatorFound)
	{
		Transform validator = string.IsNullOrEmpty(validatorName) ? null : transform.FindChild(validatorName);
		validatorFound = validator != null;
		return validatorFound && type == TutorialTriggerController.TutorialTriggerType.OnTriggerZone && validator.gameObject.activeSelf && !TutorialData.IsTutorialInProgress();
	}

	public void OnTutorialComplete()
	{
		bool keepMenu = _currentTutorial != null && _currentTutorial.LeavingTutorialMenuOpened;
		_currentTutorial = null;
		if (TutorialData.OnTutorialCompleted != null)
			TutorialData.OnTutorialCompleted();
		if (TutorialCompletionEvent != null)
			TutorialCompletionEvent();
		if (this == GameFlow.TutorialManager)
		{
			if (!keepMenu && !string.IsNullOrEmpty(_categoryMenu))
				GameFlow.HUDWindow.QuitMenu(_categoryMenu);
			TutorialData.ResetTutorial();
		}
	}

	// Runs a companion event's exit task, named like "TutorialBank/PetTutorialCmpEventDone01": the
	// class of that name ('/' read as '_') does the work and calls done when it is finished. With no
	// task, or an unknown one, done is called at once.
	public void ExcuteExitTask(string exitTask, CompanionTriggerController.ExitTaskDoneDelegate done)
	{
		System.Type type = string.IsNullOrEmpty(exitTask) ? null : System.Type.GetType(exitTask.Replace('/', '_'));
		System.Reflection.MethodInfo getInstance = type == null ? null : type.GetMethod("GetInstance");
		System.Reflection.MethodInfo execute = type == null ? null : type.GetMethod("ExcuteExitTask");
		if (getInstance == null || execute == null)
		{
			if (!string.IsNullOrEmpty(exitTask))
				Debug.LogWarning("Unknown exit task: " + exitTask);
			done();
			return;
		}
		execute.Invoke(getInstance.Invoke(null, null), new object[] { done });
	}

	public void AbortTutorial(string reason)
	{
		Debug.LogWarning("Tutorial aborted: " + reason);
		_currentTutorial = null;
		GameFlow.HUDWindow.MenuInstantiateDone -= OnCategoryMenuOpened;
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.TutorialDialog);
		if (!string.IsNullOrEmpty(_categoryMenu))
			GameFlow.HUDWindow.QuitMenu(_categoryMenu);
		TutorialData.ResetTutorial();
	}
}
