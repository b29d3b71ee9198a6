/*
 * Adds the objective tracker's distance meter renderer to the flashed scene objects, then runs the
 * base object-interaction focus, and places the message from the first object.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/Interactions/TutorialContextualObjectInteraction")]
public class TutorialContextualObjectInteraction : TutorialObjectInteraction
{
    [System.Serializable]
    public enum	ContextualType
    {
        ObjectiveTracker
    }

    public ContextualType			InteractionType;
    public string					Context;

    public override Rect SetFocus()
    {
        GetInteractionElement();

        base.SetFocus();

        return GetUIRect();
    }

    private void GetInteractionElement()
    {
        switch (InteractionType)
        {
            case ContextualType.ObjectiveTracker:

                // The Contains check keeps repeated SetFocus calls from adding the renderer twice,
                // and a null renderer is skipped.
                if (GameFlow.HUDWindow.ObjectiveTracker.DistancMeterRenderer != null && !_tutorialObjects.Contains(GameFlow.HUDWindow.ObjectiveTracker.DistancMeterRenderer))
                {
                    _tutorialObjects.Add(GameFlow.HUDWindow.ObjectiveTracker.DistancMeterRenderer);
                }
                    
				break;
		    }
    }
}
