/*
 * Turns a button tutorial step into a drag-and-drop step. On focus it subscribes to the drag
 * events of the items' mouse handlers and, when allowed, to their button interaction events;
 * OnDisable removes those subscriptions. A "Drag" event hands control up to DropInteraction. A
 * "Drop" validates both steps when DragAndDropValidation passes; otherwise it shows the failure
 * message and re-activates this step. A double click validates both steps directly.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("UI/Tutorial/Interactions/TutorialButtonInteraction")]
public class TutorialDragDropInteraction : TutorialButtonInteraction
{
    public bool			AllowDoubleClick	= true;
    public string		FailedDragMessage;						// message to be displayed if drag failed
    public TutorialButtonInteraction 					DropInteraction;						// other UI interaction that should be activated after the drag action is done
    public TurorialContextualValidation 				DragAndDropValidation;

    private	bool		_failedLocalized;
    private TutorialMessageXML.TutorialMessageInfos 	_failedTutorialDialogInfo;
    /// <summary>
    /// Holds the handlers subscribed in SetFocus, so OnDisable can unsubscribe exactly those and
    /// then clear the list.
    /// </summary>
    private	List<UIMouseEventsHandler>	_mouseEventHandlers		= new List<UIMouseEventsHandler>();


    protected override void Start()
    {
        base.Start();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        foreach (UIMouseEventsHandler handler in _mouseEventHandlers)
        {
            handler.UIDragEvent	-= UIDragEvent;

            UIButton button		= handler.GetComponent<UIButton>();

            if (AllowDoubleClick && button != null)
                button.UIInteractionEvent	-= UIInteractionEvent;
        }

        _mouseEventHandlers.Clear();
    }

    public override Rect SetFocus()
    {
        Rect result		= base.SetFocus();

        foreach (UIBaseComponent component in UIInteractableItems)
        {
            UIMouseEventsHandler mouseEventHandler	= component.GetComponent<UIMouseEventsHandler>();

            if (mouseEventHandler != null && !_mouseEventHandlers.Contains(mouseEventHandler))
            {
                _mouseEventHandlers.Add(mouseEventHandler);
                mouseEventHandler.UIDragEvent	+= UIDragEvent;
            }

            UIButton button		= component.GetComponent<UIButton>();

            if (AllowDoubleClick && button != null)
            {
                // Removing before adding keeps one subscription per button even when SetFocus runs
                // several times; mouse handlers rely on the list check instead.
                button.UIInteractionEvent	-= UIInteractionEvent;
                button.UIInteractionEvent	+= UIInteractionEvent;
            }
        }

        return result;
    }

    public virtual void UIDragEvent(string DragEvent)
    {
        if (DragEvent == "Drag")
        {
            // SetInteraction travels up the hierarchy so a parent can switch the active step to
            // DropInteraction; no receiver is required.
            SendMessageUpwards("SetInteraction", DropInteraction, SendMessageOptions.DontRequireReceiver);
            return;
        }
        else if (DragEvent == "Drop")
        {
            if (DragAndDropValidation.Validated)
            {
                Validated					= true;
                DropInteraction.Validated	= true;

                SendMessageUpwards("OnValidation", null, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                // localize tutorial
                if (!_failedLocalized)
                {
                    // The failure message is looked up and processed only once; later failed drops
                    // reuse the cached info.
                    _failedLocalized		= true;
                    _failedTutorialDialogInfo	= GameFlow.TutorialMessageXML.GetTutorialMessageInfos(FailedDragMessage);
                    string text				= (_failedTutorialDialogInfo == null) ? string.Empty : _failedTutorialDialogInfo.LocalizedText;

                    // The text goes through the current tutorial element only when it is non-empty
                    // and the tutorial asks for dialog processing.
                    if (!string.IsNullOrEmpty(text) && GameFlow.TutorialManager.CurrentTutorial != null && GameFlow.TutorialManager.CurrentTutorial.ProcessDialogText && GameFlow.TutorialManager.CurrentTutorial.TutorialElement != null)
                        _failedTutorialDialogInfo.LocalizedText	= GameFlow.TutorialManager.CurrentTutorial.TutorialElement.ProcessText(text);
                }

                _tutorialDialogInfo			= _failedTutorialDialogInfo;


                // Sending this step as the interaction shows it again, now with the failure text
                // in _tutorialDialogInfo.
                SendMessageUpwards("SetInteraction", this, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public virtual void UIInteractionEvent(string interactionType)
    {
        if (AllowDoubleClick && interactionType == "DoubleClick")
        {
            Validated					= true;
            DropInteraction.Validated	= true;

            SendMessageUpwards("OnValidation", null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
