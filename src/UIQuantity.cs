using UnityEngine;
using A2m.Common;

/// <summary>
/// Handling of the UI window the player uses to select the amount of an item he wants to do something with
/// </summary>
[AddComponentMenu("UI/HUD/Windows/Others/UIQuantity")]
public class UIQuantity : MonoBehaviour
{
    private UITextField _textField;
    /// <summary>
    /// Upper bound set by SetStats; quantities are clamped between 1 and this value.
    /// </summary>
    private int _maxQuantity = 1;
    private int _currentQuantity = 1;

    private ConfirmationDefines.ConfirmationTypes _confirmationType = 0;
    private GameObject _confirmationTarget;

    private void Awake()
    {
        _textField = GetComponentInChildren<UITextField>();
    }

    private void ChangeQuantity(string number)
    {
        GameFlow.HUDWindow.PlayUISound("OnScroll");
        int Number;
        // Text that does not parse gives 0, so the quantity stays the same.
        int.TryParse(number, out Number);
        _currentQuantity += Number;

        // Check the new value
        if(_currentQuantity > _maxQuantity)
        {
            _currentQuantity = _maxQuantity;
        }

        // Check max length of text field
        int maxSize = (int)(Mathf.Pow(10, _textField.MaxTextLength)) - 1; // max - 1, we substract 1 so even over the max size, the '1' is ignored (-> it is like we reach a second time the max number)
        // Because of the else, the lower bound of 1 is only applied when this cap is not hit.
        if (_currentQuantity > maxSize)
        {
            _currentQuantity = maxSize;
        }
        // Check 0 or negative quantities
        else if (_currentQuantity < 1)
        {
            _currentQuantity = 1;
        }

        _textField.Text = _currentQuantity.ToString();
    }

    /// <summary>
    /// Get the value of the text field if it is valid, otherwise, correct it
    /// </summary>
    private void GrabTextField()
    {
        int currentValue;
        // Text that does not parse keeps the last valid quantity and is then rewritten in the
        // field.
        if (int.TryParse(_textField.Text, out currentValue))
        {
            _currentQuantity = currentValue;
        }

        // Check max value
        if (_currentQuantity > _maxQuantity)
        {
            _currentQuantity = _maxQuantity;
        }
        // Check 0 or negative quantities
        else if(_currentQuantity < 1)
        {
            _currentQuantity = 1;
        }

        // Update textfield
        _textField.Text = _currentQuantity.ToString();
    }

    private void LateUpdate()
    {
        // Don't do anything if it is not display
        if (!_textField.GetDisplay())
        {
            // A hidden dialog resets to 1, so the next time it opens it starts from one.
            _currentQuantity = 1;
            return;
        }
        else
        {
            GrabTextField();
        }
    }

    private int GetQuantity()
    {
        return _currentQuantity;
    }

    private void QuantityConfirmation(string boolean)
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");
        ConfirmationDefines.ConfirmationAnswer answer = new ConfirmationDefines.ConfirmationAnswer();
        // Throws if the argument is not "true" or "false", ignoring case.
        answer.IsAccepted = bool.Parse(boolean);
        answer.ConfirmationType = _confirmationType;
        answer.Quantity = _currentQuantity;

        // The menu closes before the target is told, so the target's handler can open another
        // menu.
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Quantity);

        if(_confirmationTarget != null)
        {
            _confirmationTarget.SendMessage("OnConfirmation", answer);
        }
    }

    public void SetStats(GameObject confirmationTarget, int maxQuantity, ConfirmationDefines.ConfirmationTypes confirmationType)
    {
        _maxQuantity = maxQuantity;
        _confirmationType = confirmationType;
        _confirmationTarget = confirmationTarget;
    }
}
