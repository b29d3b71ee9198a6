using UnityEngine;

using System.Collections.Generic;

[AddComponentMenu("UI/Tutorial/Interactions/ContainerInteraction")]
public class TutorialContainerInteraction : TutorialButtonInteraction
{
    public string				ChildName;								// usefull when the child does not have a button
    public bool					GetLastChild		= false;			// sometimes, button to interact with are last child of parent button

    public override Rect SetFocus()
    {
        // UIItem must be swapped for the child before base.SetFocus runs, because the highlight
        // and the rect are both built from UIItem.
        GetInteractionElement();

        Rect result		= base.SetFocus();

        return result;
    }

    /// <summary>
    /// Replaces UIItem with a button found under the container. If the container has no children,
    /// UIItem is left unchanged.
    /// </summary>
    private void GetInteractionElement()
    {
        if (UIItem && UIItem is UIContainer)
        {
            UIContainer container	= (UIContainer)UIItem;
            List<UIBaseComponent> childs	= container.GetChilds();

            // When ChildName is set, position is ignored. If no child has that name, UIItem is left
            // unchanged.
            if (childs.Count > 0)
            {
                UIBaseComponent childObject	= null;

                // try to find the child by it's name
                if (!string.IsNullOrEmpty(ChildName))
                {
                    foreach (UIBaseComponent child in childs)
                    {
                        if (child.name == ChildName)
                        {
                            childObject	= child;
                            break;
                        }
                    }
                }
                // or try to find it based on its position
                else
                {
                    // With three children, GetLastChild false picks index 0 and true picks index
                    // 2.
                    if (!GetLastChild)
                        childObject		= childs[0];
                    else
                        childObject		= childs[childs.Count - 1];
                }

                // associate our tutorial UI button to the child button
                if (childObject is UIButton)
                    UIItem = (UIButton)childObject;
                else if (childObject != null)
                    UIItem = childObject.GetComponentInChildren<UIButton>();
            }
        }
    }
}
