/*
 * Holds inspector settings for a UI component: names, icons, colour and tooltip mode. When
 * UseDefaultImage is set, Start fills InspectIcon only if none was assigned. It tries the content
 * image of a sibling UILabel, or of a UIButton when there is no label, then the style's normal
 * background.
 */
using UnityEngine;
using System.Collections.Generic;

//Add this on any UI component to use the inspector manager
[AddComponentMenu("UI/Inspector/UIInspectable")]
public class UIInspector : UIInspectable
{
    public bool IsPremiumInspect = false;
    public bool UseSimpleTooltip = false;
    public string InspectName;
    public Texture InspectIcon;
    public bool UseDefaultImage = true;
    public Color InspectNameColor = Color.white;
    public List<Texture> InspectIcons = new List<Texture>();

    // Use this for initialization
    void Start()
    {
        if (UseDefaultImage)
        {
            //This method will get the data from this GO.
            UILabel labelComponent = GetComponent<UILabel>();
            UIButton buttonComponent = GetComponent<UIButton>();
            UIBaseComponent uiComponent = GetComponent<UIBaseComponent>();
            GUIContent labelContent = null;
            GUIStyle uiStyle = null;

            if (labelComponent != null)
            {
                labelContent = labelComponent.Content;
            }
            else if (buttonComponent != null)
            {
                labelContent = buttonComponent.Content;
            }

            if (uiComponent != null)
            {
                uiStyle = uiComponent.Style;
            }

            if (InspectIcon == null && labelContent != null)
                InspectIcon = labelContent.image;

            // The style background is used only when the content supplied no image.
            if (InspectIcon == null && uiStyle != null)
                InspectIcon = uiStyle.normal.background;
        }
    }
}
