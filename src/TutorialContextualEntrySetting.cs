/*
 * Entry task that passes ForcedSetting and ForcedContext to the assigned TutorialElement and
 * stores its answer; with no element, Validated keeps its previous value.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/EntrySettings/ContextualEntrySetting")]
public class TutorialContextualEntrySetting : UIBaseTurorialEntryTask
{
    public string ForcedSetting;
    public string ForcedContext;
    public TutorialElement TutorialElement;

    public override bool Validate()
    {
        if (TutorialElement != null)
        {
            Validated = TutorialElement.TutorialEntrySetting(ForcedSetting, ForcedContext);
        }
        return Validated;
    }
}
