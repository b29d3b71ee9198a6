using UnityEngine;

// Validates a tutorial step when the watched tutorial element reaches the given context (as told
// through its ContextChange event), e.g. a drag and drop that ends in "BuySucced".
[AddComponentMenu("UI/Tutorial/Validations/TurorialContextualValidation")]
public class TurorialContextualValidation : UIBaseTurorialValidation
{
    public TutorialElement TutorialElement;
    public string Context;

    public void ContextChange(string state)
    {
        if (state == Context)
            Validated = true;
    }

    protected override void OnEnable()
    {
        Validated = false;
        if (TutorialElement != null)
        {
            TutorialElement.ContextChange -= ContextChange;
            TutorialElement.ContextChange += ContextChange;
        }
    }

    protected override void OnDisable()
    {
        if (TutorialElement != null)
            TutorialElement.ContextChange -= ContextChange;
    }
}
