using UnityEngine;


public abstract class TutorialElement : MonoBehaviour
{
    // delegate called when the tutorial context changes from one to another
    public delegate void	ContextChangeEventHandler(string state);
    public event ContextChangeEventHandler ContextChange;

    /// <summary>
    /// The base class returns null, so a contextual UI step focuses nothing unless a subclass
    /// overrides this.
    /// </summary>
    public virtual UIBaseComponent GetContextualInteractionElement(string context, string item)
    {
        return null;
    }

    // change tutorial state
    public virtual void TutorialContextChange(string state)
    {
        if (ContextChange != null)
            ContextChange(state);
    }

    // true if the element has actions than must be performed to validate a tutorial
    public virtual bool TutorialConditionValidated(string condition)
    {
        return false;
    }

    // usefull if we want to create element on demand for a tutorial
    public virtual bool TutorialEntrySetting(string setting, string context)
    {
        return false;
    }

    /// <summary>
    /// The base class returns an empty string, so a subclass has to override this when
    /// ProcessDialogText is enabled, or the dialog text is erased.
    /// </summary>
    public virtual string ProcessText(string text)
    {
        return string.Empty;
    }
}
