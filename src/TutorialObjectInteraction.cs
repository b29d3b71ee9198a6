/*
 * Drives a tutorial step that points at scene objects rather than UI. SetFocus turns object ids
 * into scene objects and aborts the tutorial if none are found or if the step is not a Wait step.
 * It then adds a TutorialFlash to each object and makes this component's game object the only
 * tutorial focus. OnDisable destroys those flashes. The message is placed from the first object's
 * screen position, or from UIOffset when there is no object.
 */
using UnityEngine;

using System.Collections.Generic;

[AddComponentMenu("UI/Tutorial/Interactions/TutorialObjectInteraction")]
public class TutorialObjectInteraction : UIBaseTurorialInteraction
{
    public int[]		ObjectId;							// scene object ids
    /// <summary>
    /// Grows across SetFocus calls and is shared with subclasses, which may add objects of their
    /// own.
    /// </summary>
    protected List<GameObject>	_tutorialObjects		= new List<GameObject>();

    protected override void OnDisable()
    {
        base.OnDisable();

        foreach (GameObject gameObject in _tutorialObjects)
        {
            if (gameObject != null && gameObject.GetComponent<TutorialFlash>() != null)
            {
                TutorialFlash flash		= gameObject.GetComponent<TutorialFlash>();
                Destroy(flash);
            }
        }
    }

    public override Rect SetFocus()
    {
        LocalizeDescription();

        GetInteractionElement();

        ValidateInteractionParameters();

        foreach (GameObject gameObject in _tutorialObjects)
        {
            // Adding the flash only when it is missing avoids stacking flash components on
            // repeated focus.
            if (gameObject != null && gameObject.GetComponent<TutorialFlash>() == null)
                gameObject.AddComponent<TutorialFlash>();
        }

        TutorialData.SetTutorialFocus(base.gameObject);

        return GetUIRect();
    }

    /// <summary>
    /// Using the object's screen position or the offset as tutorial message bubble position
    /// </summary>
    protected virtual Rect GetUIRect()
    {
        Rect result;

        // is a gameObject is linked to interaction, deduct UI position from object position
        if (_tutorialObjects.Count > 0 && _tutorialObjects[0] != null)
        {
            Vector3 position	= _tutorialObjects[0].transform.position;
            Vector3 screenPos	= UIUtilities.CalculateScreenPosition(position, new Vector3(UIOffset.x, UIOffset.y, 0f));
            // The screen position is clamped to 0–800 horizontally and 0–600 vertically; for
            // example, an object projected to (950, -20) gives (800, 0). Width and height stay
            // zero, so the rect marks a single point.
            screenPos.x			= Mathf.Clamp(screenPos.x, 0f, 800f);
            screenPos.y			= Mathf.Clamp(screenPos.y, 0f, 600f);
            result				= new Rect(screenPos.x, screenPos.y, 0f, 0f);
        }
        // or just use offset
        else
        {
            result				= new Rect(UIOffset.x, UIOffset.y, 0f, 0f);
        }

        return result;
    }

    private void GetInteractionElement()
    {
        foreach (int id in ObjectId)
        {
            // Ids are looked up as strings, and ids that do not resolve are skipped.
            GameObject tutorialObject	= GameFlow.GetSceneObject(id.ToString());

            if (tutorialObject != null && !_tutorialObjects.Contains(tutorialObject))
                _tutorialObjects.Add(tutorialObject);
        }
    }

    private void ValidateInteractionParameters()
    {
        if (_tutorialObjects.Count == 0)
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("No tutorial objects were found for interaction step {0}", name));
        }

        if (ConditionType != UIValidation.Wait)
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("Object interaction step configure without setting UIValidation.Wait {0}", name));
        }
    }
}
