/*
 * Aborts the running tutorial when the linked TutorialElement reports the state named by
 * ExitCondition. The handler is attached on enable and detached on disable or right after it
 * fires, so one subscription aborts at most once.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/ExitConditions/TurorialExitCondition")]
public class TurorialExitCondition : MonoBehaviour {

    public string ExitCondition;

    [System.NonSerialized]
    public TutorialElement TutorialElement;

    public void ContextChange(string state)
    {
        if (state == ExitCondition)
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("Unexpected behavior leading to a tutorial exit condition {0}", ExitCondition));
            OnDisable();
        }
    }

    protected void OnDisable()
    {
        if (TutorialElement != null)
        {
            TutorialElement.ContextChange -= ContextChange;
        }

    }

    protected void OnEnable()
    {
        if (TutorialElement != null)
        {
            TutorialElement.ContextChange -= ContextChange;
            TutorialElement.ContextChange += ContextChange;
        }

    }
}
