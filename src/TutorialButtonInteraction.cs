/*
 * Highlights the interactable buttons of a tutorial step while it has focus, and removes the
 * highlight when the component is disabled. SetFocus and OnDisable walk the same
 * UIInteractableItems list. Steps that wait on the player (UIValidation.Wait) get a glow and are
 * forced visible; other steps get a flash. The focus rectangle comes from UIItem.
 */
using UnityEngine;


[AddComponentMenu("UI/Tutorial/Interactions/TutorialButtonInteraction")]
public class TutorialButtonInteraction : UIBaseTurorialInteraction
{
    /// <summary>
    /// When true, disabling the step also hides the glowing buttons. The same flag is passed to
    /// SetTutorialGlow both when the glow is switched on and when it is switched off.
    /// </summary>
    public bool					HideOnDisable =	true;

    protected override void OnDisable()
    {
        base.OnDisable();

        if (UIItem)
        {
            foreach (UIBaseComponent element in UIInteractableItems)
            {
                if (element && element is UIButton)
                {
                    UIButton button	= (UIButton)element;

                    if (ConditionType == UIValidation.Wait)
                    {
                        button.SetTutorialGlow(false, TutorialData.GLOW_SPEED, HideOnDisable);
                        if (HideOnDisable)
                            button.SetDisplay(false);
                    }
                    else
                        button.SetTutorialFlash(false);
                }
            }
        }
    }

    public override Rect SetFocus()
    {
        base.SetFocus();

        if (UIItem)
        {
            foreach (UIBaseComponent element in UIInteractableItems)
            {
                if (element && element is UIButton)
                {
                    UIButton button	= (UIButton)element;
							
                    if (ConditionType == UIValidation.Wait)
                    {
                        button.SetDisplay(true);
                        button.SetTutorialGlow(true, TutorialData.GLOW_SPEED, HideOnDisable);
                    }
                    else
                        button.SetTutorialFlash(true);
                }
            }
        }

        return GetUIRect(UIItem);
    }
}
