/*
 * Completes a tutorial step by running another tutorial held in a named menu. On enable, if that
 * menu is open, the step finds the menu's tutorial manager, subscribes to its completion event and
 * starts it. Completion validates the step, sends OnValidation upwards and unsubscribes.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/Steps/SubTutorialStep")]

public class SubTutorialStep : UIBaseTurorialValidation
{
    public string TutorialMenu;
    public string TutorialName;

    private UITutorialManager _tutorialManager;

    protected override void OnDisable()
    {
        base.OnDisable();

        if (GameFlow.HUDWindow.IsMenuOpen(TutorialMenu) && _tutorialManager != null)
        {
            _tutorialManager.TutorialCompletionEvent -= TutorialCompletion;
        }
    }

    protected override void OnEnable()
    {
        if (GameFlow.HUDWindow.IsMenuOpen(TutorialMenu))
        {
            _tutorialManager = GameFlow.HUDWindow.Menus[TutorialMenu].Menu.GetComponentInChildren<UITutorialManager>();
            // Removing before adding keeps a single subscription, since OnEnable also runs from
            // the base Start.
            _tutorialManager.TutorialCompletionEvent -= TutorialCompletion;
            _tutorialManager.TutorialCompletionEvent += TutorialCompletion;
            _tutorialManager.StartTutorial(true);
        }
    }

    public void TutorialCompletion()
    {
        Validated = true;
        SendMessageUpwards("OnValidation", null, SendMessageOptions.DontRequireReceiver);
        OnDisable();
    }

    
}
