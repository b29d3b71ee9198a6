using UnityEngine;

/// <summary>
/// Base for tasks checked or applied before a tutorial starts; Validated is runtime state and is
/// not saved with the scene.
/// </summary>
public abstract class UIBaseTurorialEntryTask : MonoBehaviour
{

    [System.NonSerialized]
    public bool Validated = false;

    /// <summary>
    /// This method is used by the dialog to check if the entry condition was met.
    /// </summary>
    /// <returns></returns>
    public virtual bool Validate()
    {
        return false;
    }

}
