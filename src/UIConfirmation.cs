using A2m.Server;
using System.Linq;
using UnityEngine;

/// <summary>
/// Yes/no dialog. The answer goes by SendMessage "OnConfirmation" to the target, which is cleared
/// after sending, so each target gets at most one answer.
/// </summary>
[AddComponentMenu("UI/HUD/Windows/Others/UIConfirmation")]
public class UIConfirmation : MonoBehaviour
{
    /// <summary>
    /// Input delay time.
    /// </summary>
    public const float INPUT_DELAY        = 0.75f;

    public Texture2D[] Backgrounds; 

    // The data from the window confirmation
    private object                  _confirmationData;
    // The game object we send the answer of the confirmation
    private GameObject              _confirmationTarget;
    // The type of the confirmation
    private ConfirmationDefines.ConfirmationTypes _confirmationType;

    // Label for the msg on the confirmation
    private UIText                   _confirmationMsgLabel;
    private UIButton                 _confirmButton;
    private UIButton                 _cancelButton;
    private UILabel                  _background;
    // The answer of the confirmation
    private ConfirmationDefines.ConfirmationAnswer _answer;

    // The time that the confirmation started.
    private float                   _confirmationDisplayTime;

    /// <summary>
    /// Get the type of the confirmation
    /// </summary>
    public ConfirmationDefines.ConfirmationTypes ConfirmationType
    {
        get { return _confirmationType; }
    }


    /// <summary>
    /// Awake function
    /// </summary>
    void Awake()
    {
        _background = transform.FindChild("Background").GetComponent<UILabel>();
        _confirmButton = transform.FindChild("Yes").GetComponent<UIButton>();
        _confirmButton.SetText("YES");
        _cancelButton = transform.FindChild("No").GetComponent<UIButton>();
        _cancelButton.SetText("NO");
    }

    /// <summary>
    /// Sends a refusal only if no answer was given. This answer carries no ConfirmationData.
    /// </summary>
    private void Quit()
    {
        // If we never got an answer when leaving
        if (_answer == null)
        {
            _answer = new ConfirmationDefines.ConfirmationAnswer();
            _answer.IsAccepted = false;
            _answer.ConfirmationType = _confirmationType;
            _answer.Quantity = 1;
            if (_confirmationTarget != null)
            {
                _confirmationTarget.SendMessage("OnConfirmation", _answer);
                _confirmationTarget = null;
            }
        }
    }

    /// <summary>
    /// Send the information back to the caller
    /// </summary>
    /// <param name="boolean">The boolean converted into a string. It is converted
    /// back to bool in the function.</param>
    public void Confirmation(string boolean)
    {
        if (GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.PlayUISound("OnSelect");
        }
        _answer = new ConfirmationDefines.ConfirmationAnswer();
        // The argument must be "true" or "false"; any other text throws.
        _answer.IsAccepted = bool.Parse(boolean);
        _answer.ConfirmationType = _confirmationType;
        _answer.Quantity = 1;
        _answer.ConfirmationData = _confirmationData;
        if (_confirmationTarget != null)
        {
            _confirmationTarget.SendMessage("OnConfirmation", _answer);
            _confirmationTarget = null;
        }
        // If we don't have a target, the function is from a HUD button, so we must close this confirmation window
        else
        {
            GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(_answer.ConfirmationType);
        }
    }

    /// <summary>
    /// Called when we need to receive information about a confirmation window
    /// </summary>
    /// <param name="confirmationTarget">The target that the confirmation comes from. It will
    /// send an answer message back to that target.</param>
    /// <param name="confirmationType">The type of the confirmation window.</param>
    /// <param name="msg">The confirmation message.</param>
    /// <param name="confirmationData">Additional data that can be attached to the confirmation window
    /// so that it can be returned to the confirmationTarget in the confirmation data (ex. used for the 
    /// trading process to mark the confirmed items as unconfirmed).</param>
    public void SetStats(GameObject confirmationTarget, ConfirmationDefines.ConfirmationTypes confirmationType, string msg, object confirmationData)
    {
        _confirmationDisplayTime = Time.time;
        _confirmationType = confirmationType;
        _confirmationTarget = confirmationTarget;
        _confirmationData = confirmationData;
        if (confirmationType == ConfirmationDefines.ConfirmationTypes.VendorIndication)
        {
            _cancelButton.SetDisplay(false);
            // This is the same object as _confirmButton.
            UIButton yesButton = transform.FindChild("Yes").GetComponent<UIButton>();
            yesButton.SetText("OK");
        }
        else if (confirmationType == ConfirmationDefines.ConfirmationTypes.OptionNotAvailable)
        {
            _cancelButton.SetDisplay(true);
            _confirmButton.SetDisplay(false);
            _cancelButton.SetText("OK");
        }
        _confirmationMsgLabel = transform.FindChild("Title").GetComponent<UIText>();
        _confirmationMsgLabel.SetText(msg);

        // SetDimension adds its height to the current sizes, so calling SetStats twice on one
        // dialog grows it twice.
        SetDimension();
    }

    /// <summary>
    /// This will check the jump button.
    /// Every update
    /// </summary>
    public void Update()
    {
        if (TutorialData.IsTutorialInProgress()==false)
        {
            if (_confirmButton != null && _confirmButton.GetDisplay()
                && GameFlow.HUDWindow != null && GameFlow.HUDWindow.InputController != null
                && GameFlow.HUDWindow.InputController.HasBeenPressed("Jump"))
            {
                // A Jump press within 0.75 s of showing is ignored, so the press that opened the
                // dialog does not also confirm it.
                if (Time.time > this._confirmationDisplayTime + INPUT_DELAY) // Prevent an insta close
                {
                    // The Jump press is marked as handled so it does not also make the player
                    // jump.
                    GameFlow.InputController.SetInputState("Jump", InputControllerDefines.InputStatesEnum.Pressed);
                    Confirmation("true");
                }
            }
        }
    }

    private void SetDimension()
    {
        float diff = 0;
        _confirmationMsgLabel.CalculateFirstDraw();
        if (_confirmationMsgLabel.LineHeight != 0)
        {
            // The line count is whole-number division only if these heights are integers. More
            // than 3 lines uses the tallest background and adds 100 px; 2 or 3 lines add 50 px; a
            // single line keeps the default.
            if (_confirmationMsgLabel.TextHeight / _confirmationMsgLabel.LineHeight > 3)
            {
                _background.Style.normal.background = Backgrounds[2];
                diff = 100;
            }
            else if (_confirmationMsgLabel.TextHeight / _confirmationMsgLabel.LineHeight > 1)
            {
                _background.Style.normal.background = Backgrounds[1];
                diff = 50;
            }

            _background.RenderWindow.WindowParams.height += diff;
            _confirmButton.RenderWindow.WindowParams.y += diff;
            _cancelButton.RenderWindow.WindowParams.y += diff;
            _cancelButton.UpdateUIParents();
            _confirmButton.UpdateUIParents();
        }
    }
}
