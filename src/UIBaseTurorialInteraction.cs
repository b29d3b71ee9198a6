/*
 * Base for tutorial steps the player completes by acting on a UI element or by waiting. SetFocus
 * localizes the description, focuses the target items and subscribes InteractionEvent to their
 * buttons. A matching event validates the step, sends OnValidation upwards and unsubscribes.
 * Update ends Wait steps on input, a dialog skip or a timeout, and for other types aborts if the
 * focused item becomes unusable. The timeout and skip rely on SetTimeStarted and
 * SetTutorialDisplay having been called.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UIBaseTurorialInteraction : UIBaseTurorialValidation
{
    /// <summary>
    /// Seconds a Wait step must run before a rightward Horizontal input can skip it.
    /// </summary>
    protected const float DELAY_BEFORE_SKIP = 0.75f;

    [System.Serializable]
    public enum UIValidation
    {
        Click,
        DoubleClick,
        Drag,
        Drop,
        Wait,
        NoneWithInteraction,
        NoInteraction
    }

    // Public Member Fields
    public string Description;
    public UIBaseComponent UIItem;
    public Vector2 UIOffset;
    public bool OffsetAsAbsolute;
    public UIValidation ConditionType;

    /// <summary>
    /// Items focused along with UIItem; SetFocus appends UIItem only if absent, so repeated calls
    /// add no duplicate.
    /// </summary>
    public List<UIBaseComponent> UIInteractableItems = new List<UIBaseComponent>();

    public float TimeToWait;
    //Displays a hint arrow at the position specified above.
    public bool ShowHintArrow;

    protected float _timeStarted;
    protected bool _localized = false;

    protected UITutorialDialog _tutorialDialog;

    // The config info for the description text
    protected TutorialMessageXML.TutorialMessageInfos _tutorialDialogInfo;
    public TutorialMessageXML.TutorialMessageInfos TutorialDialogInfo 
    {
        get { return _tutorialDialogInfo;}
    }

    protected virtual void Awake()
    {
    }

    protected override void Update()
    {
        //Forwards keyboard to the validation step
        if (ConditionType == UIValidation.Wait)
        {
            // With a start of 10 and TimeToWait 3, right input can skip from 10.75 and the step
            // ends on its own after 13; the timeout branch needs a non-zero start.
            if ((Input.GetAxisRaw("Horizontal") > 0f && _timeStarted + DELAY_BEFORE_SKIP < Time.time) || (_tutorialDialog != null && _tutorialDialog.Skipped) || (_timeStarted != 0f && ((_timeStarted + TimeToWait < Time.time))))
            {
                InteractionEvent(UIValidation.Wait.ToString());
            }
        }
        else if (UIItem != null && TutorialData.TutorialFocus.Contains(UIItem.gameObject))
        {
            if (!UIItem.enabled || !UIItem.GetDisplay() || !UIItem.IsGUIEnabled())
            {
                GameFlow.TutorialManager.AbortTutorial(string.Format("Unexpected behavior leading to key ui item to be uninteractable : {0} for {1}", UIItem.name, name));
            }
        }
    }

    public virtual void InteractionEvent(string interactionType)
    {
        // Events are compared by enum name, such as "Click"; Update sends "Wait" for Wait steps.
        if (interactionType == ConditionType.ToString())
        {
            Validated = true;
            SendMessageUpwards("OnValidation", null, SendMessageOptions.DontRequireReceiver);
            // Calls OnDisable directly to drop the subscriptions while the component stays
            // enabled.
            OnDisable();
        }
    }

    public virtual Rect SetFocus()
    {
        LocalizeDescription();

        if (UIItem != null)
        {
            if (!UIInteractableItems.Contains(UIItem))
                UIInteractableItems.Add(UIItem);
            // Wait and NoInteraction steps focus only this step's own object; other types focus
            // all interactable items and listen to their buttons.
            if (ConditionType != UIValidation.Wait && ConditionType != UIValidation.NoInteraction)
            {
                bool hasUIButton = false;
                TutorialData.SetTutorialFocus(UIInteractableItems);
                foreach (UIBaseComponent itemComponent in UIInteractableItems)
                {
                    if (itemComponent != null && itemComponent is UIButton)
                    {
                        hasUIButton = true;
                        UIButton uiButton = (UIButton)itemComponent;
                        uiButton.UIInteractionEvent -= InteractionEvent;
                        uiButton.UIInteractionEvent += InteractionEvent;
                    }

                }
                // Without any button no event can arrive, so the step aborts unless it is a Drop
                // step.
                if (!(hasUIButton) && ConditionType != UIValidation.Drop)
                {
                    GameFlow.TutorialManager.AbortTutorial(string.Format("Interaction step was put on non-interactive items {0}", name));
                }
            }
            else
            {
                TutorialData.SetTutorialFocus(this.gameObject);
            }
        }
        else
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("Invalid interaction item {0} causing tutorial failure", name));
        }

        return GetUIRect(UIItem);
    }

    protected void LocalizeDescription()
    {
        // Description is overwritten with the localized text, so the flag keeps the lookup from
        // running on its own output.
        if (!_localized)
        {
            _localized = true;

            // Extract the info we need from the UI description.
            _tutorialDialogInfo = GameFlow.TutorialMessageXML.GetTutorialMessageInfos(Description);
            Description = _tutorialDialogInfo == null ? string.Empty : _tutorialDialogInfo.LocalizedText;


            if (!string.IsNullOrEmpty(Description) && GameFlow.TutorialManager.CurrentTutorial != null && GameFlow.TutorialManager.CurrentTutorial.ProcessDialogText && GameFlow.TutorialManager.CurrentTutorial.TutorialElement != null)
            {
                _tutorialDialogInfo.LocalizedText = GameFlow.TutorialManager.CurrentTutorial.TutorialElement.ProcessText(Description);
            }
        }
    }

    public virtual void SetTimeStarted(float time)
    {
        _timeStarted = time;
    }

    public virtual void SetTutorialDisplay(UITutorialDialog tutorialDialog)
    {
        _tutorialDialog = tutorialDialog;
    }

    protected Rect GetUIRect(UIBaseComponent uiComponent)
    {
        Rect rect = new Rect();

        if (uiComponent != null)
        {
            // Absolute mode returns a zero-size rect at UIOffset. Otherwise position (100,50),
            // window origin (20,10) and offset (5,5) give (125,65), and the size comes from the
            // window.
            if (OffsetAsAbsolute)
            {
                rect.x = UIOffset.x;
                rect.y = UIOffset.y;
                rect.width = 0;
                rect.height = 0;
            }
            else
            {
                rect.x = uiComponent.ParentedWindowPos.x + uiComponent.RenderWindow.WindowParams.x + UIOffset.x;
                rect.y = uiComponent.ParentedWindowPos.y + uiComponent.RenderWindow.WindowParams.y + UIOffset.y;

                rect.width = uiComponent.RenderWindow.WindowParams.width;
                rect.height = uiComponent.RenderWindow.WindowParams.height;
            }
        }

        return rect;
    }

    public void OnMenuInstantiated(string menuName, object data)
    {
        // Chat and zone title menus are ignored; any other menu opening while the item is focused
        // and unvalidated aborts the tutorial.
        if (menuName != GameFlow.HUDWindow.Chat.MenuName && menuName != GameFlow.HUDWindow.ZoneTitle.MenuName && UIItem != null && TutorialData.TutorialFocus.Contains(UIItem.gameObject) && Validated == false)
        {
            //Tutorial will abort if a unplanned menu is opening during a tutorial step where user initiation is required (not wait type).
            GameFlow.TutorialManager.AbortTutorial(string.Format("Unexpected menu opening while interaction was required {0} {1}", name, UIItem.name));
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Removed then added, so the handler stays single when OnEnable runs from both Start and
        // Unity.
        GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated;
        GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiated;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated;
        }

        foreach (UIBaseComponent itemInteractable in UIInteractableItems)
        {
            if (itemInteractable != null && itemInteractable is UIButton)
            {
                itemInteractable.UIInteractionEvent -= InteractionEvent;
            }
        }
    }
}
