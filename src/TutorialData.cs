/*
 * Holds the global state of the running tutorial: its category, context, completion callback, and
 * the set of game objects that currently have tutorial focus. A tutorial counts as in progress
 * exactly while that set is non-empty. Each focus change sends that state to the input
 * controller's BlockInput, together with the tutorial manager. ResetTutorial clears the names and
 * the focus but leaves OnTutorialCompleted as it was set.
 */
using System.Collections.Generic;

using UnityEngine; 

public static class TutorialData
{
    public static bool							EventTutorial;
    public static string						TutorialCategory;
    public static string						TutorialContext;
    public static CompanionDefines.OnEventCompletedDelegate			OnTutorialCompleted;

    public static CameraZone					TutorialCamera					= null;
    public static HashSet <GameObject>			TutorialFocus					= new HashSet<GameObject>();

    /// <summary>
    /// Sentinel rectangle with every component at float.MaxValue, usable as a "no area" value.
    /// </summary>
    public static Rect NO_AREA			= new Rect(float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue);

    public static float GLOW_SPEED		= 0.3f;

    public static void SetTutorialData(string toturialCategory, string tutorialName, bool eventTutorial, CompanionDefines.OnEventCompletedDelegate completed)
    {
        TutorialCategory		= toturialCategory;
        TutorialContext			= tutorialName;
        EventTutorial			= eventTutorial;
        OnTutorialCompleted		= completed;
    }

    public static void SetTutorialData(string toturialCategory, string tutorialName, bool eventTutorial)
    {
        // An empty lambda is stored, so OnTutorialCompleted is non-null after this overload runs.
        SetTutorialData(toturialCategory, tutorialName, eventTutorial, () => {});
    }

    public static void ResetTutorial()
    {
        EventTutorial		= false;
        TutorialCategory	= string.Empty;
        TutorialContext		= string.Empty;

        ResetTutorialFocus();
    }

    public static void SetTutorialFocus(GameObject focusedObject)
    {
        // Clearing first makes Set replace the focus, while AddTutorialFocus extends it; the
        // HashSet ignores duplicates.
        TutorialFocus.Clear();
        AddTutorialFocus(focusedObject);
    }

    public static void SetTutorialFocus(List<GameObject> focusedObjects)
    {
        TutorialFocus.Clear();

        foreach (GameObject gameObject in focusedObjects)
        {
            AddTutorialFocus(gameObject);
        }
    }

    public static void SetTutorialFocus(List<UIBaseComponent> focusedUIElements)
    {
        TutorialFocus.Clear();

        foreach (UIBaseComponent component in focusedUIElements)
        {
            AddTutorialFocus(component.gameObject);
        }
    }

    public static void AddTutorialFocus(GameObject focusedObject)
    {
        TutorialFocus.Add(focusedObject);

        // Passing IsTutorialInProgress keeps the input controller in step with the focus set;
        // after any add, the value is true.
        if (GameFlow.InputController != null)
            GameFlow.InputController.BlockInput(IsTutorialInProgress(), GameFlow.TutorialManager);
    }

    public static void ResetTutorialFocus()
    {
        TutorialFocus.Clear();

        if (GameFlow.InputController != null)
            GameFlow.InputController.BlockInput(IsTutorialInProgress(), GameFlow.TutorialManager);
    }

    public static bool IsTutorialInProgress()
    {
        return TutorialFocus.Count > 0;
    }

    public static void SetDialogFocus()
    {
        List<GameObject> focusedObjects = new List<GameObject>();

        // Only the dialog's previous, next and exit buttons become the focus, and they replace any
        // earlier set.
        focusedObjects.Add(GameFlow.HUDWindow.CompanionDialog.Menu.GetComponent<UIDialogBox>().PreviousButton.gameObject);
        focusedObjects.Add(GameFlow.HUDWindow.CompanionDialog.Menu.GetComponent<UIDialogBox>().NextButton.gameObject);
        focusedObjects.Add(GameFlow.HUDWindow.CompanionDialog.Menu.GetComponent<UIDialogBox>().ExitButton.gameObject);

        SetTutorialFocus(focusedObjects);
    }
}
