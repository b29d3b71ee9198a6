/*
 * Entry task that shows or hides a chosen UI component, first clearing a button's click and
 * double-click message names. It validates only when a component is assigned.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/EntrySettings/UIInteraction")]
public class TutorialUIInteractionEntrySetting : UIBaseTurorialEntryTask
{
    [System.Serializable]
    public enum UISetting
    {
        Activate,
        Deactivate,
    }

    public UISetting SettingType;
    public UIBaseComponent UIItem;

    public override bool Validate()
    {
        if (UIItem != null)
        {

            Validated = true;

            if (UIItem is UIButton)
            {
                ((UIButton)UIItem).MessageOnClick = string.Empty;
                ((UIButton)UIItem).MessageOnDoubleClick = string.Empty;

            }
            if (SettingType == UISetting.Activate)
            {

                UIItem.SetDisplay(true);
            }
            else
            {
                UIItem.SetDisplay(false);
            }
        }
        return Validated;
    }

}
