/*
 * Entry condition that passes only when the assigned TutorialElement accepts Condition; with no
 * element assigned it reports false.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/EntryConditions/TutorialContextualCondition")]
public class TutorialContextualCondition : UIBaseTurorialEntryCondition 
{
    public string Condition;
    public TutorialElement TutorialElement;
    
    public virtual bool isValided() 
    {
        bool valid = false;
        if (TutorialElement != null)
        {
            valid = TutorialElement.TutorialConditionValidated(Condition);
        }
        return valid;
    }

}
