/*
 * Asks TutorialElement to resolve the button for Context and Item, then highlights that button
 * through the button interaction.
 */
using UnityEngine;


[AddComponentMenu("UI/Tutorial/Interactions/TutorialContextualUIInteraction")]
public class TutorialContextualUIInteraction : TutorialButtonInteraction
{
    public TutorialElement		TutorialElement;
    public string				Context;
    public string				Item;
		
    public override Rect SetFocus()
    {
        UIItem	= TutorialElement.GetContextualInteractionElement(Context, Item);
        return base.SetFocus();
    }
}
