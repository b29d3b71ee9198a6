using UnityEngine;

/// <summary>
/// Aborts the tutorial as soon as this component starts.
/// </summary>
public class TutorialForceExitCondition : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        GameFlow.TutorialManager.AbortTutorial("Force Abort");
    }
}
