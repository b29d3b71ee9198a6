using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for a set of named inputs polled once per frame in LateUpdate. Subclasses fill _inputStates
/// and then _inputNames in the same order before calling base.Start, because LateUpdate reads state
/// i through _inputNames[i].
/// </summary>
public abstract class InputController : MonoBehaviour
{
    /// <summary>
    /// A bool that will only be updated and checked in the late update of the InputController
    /// </summary>
    public bool EnterKeyReleased = false;

    /// <summary>
    /// Defaults to 0, so if no input is named "enter" the first registered input gets the Enter
    /// handling in LateUpdate.
    /// </summary>
    protected int _enterKeyPosInList;
    private bool _enterKeyDown;

    /// <summary>
    /// Multiplies only the horizontal D-pad value; a value of -1 mirrors left and right.
    /// </summary>
    protected int _viewSide = 1;

    protected Dictionary<string, InputStates> _inputStates = new Dictionary<string, InputStates>();
    protected List<string> _inputNames = new List<string>();

    private bool _usingFireFox;
    private bool _usingMac;
    private string _browserUsed = string.Empty;
    private GameObject _lastFocusHolder;
    private int _blockInputOnMacFirefox;

    // Input Blocking
    private HashSet<object> _blockList = new HashSet<object>();
    private List<string> _allowedInput = new List<string>();

    public string BrowserUsed
    {
        // Outside the web player there is no browser to ask, so a fixed label is returned.
        get { return Configuration.IsWebPlayer ? _browserUsed : "DLC"; }
    }

    public virtual void Start() 
    {
        RegisterEnterKey();
        DetermineBrowserType();
    }
	
    /// <summary>
    /// Must run after _inputNames is filled. The match ignores case, and the first match wins.
    /// </summary>
    public void RegisterEnterKey()
    {
        for (int i = 0; i < _inputNames.Count; ++i) 
        {
            if(_inputNames[i].ToLower() == "enter")
            {
                _enterKeyPosInList = i;
                return;
            }
        }
    }

    public void DetermineBrowserType()
    {
        // The Mac check uses the runtime platform, while the Firefox check waits for the browser's
        // reply. The Mac-Firefox workaround stays off until both are known.
        if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            _usingMac = true;
        }

        string goName = this.gameObject.name;
        // This asks the page to send navigator.userAgent back to this GameObject by name. If the
        // GameObject is renamed, the reply is lost and _usingFireFox stays false.
        Application.ExternalEval("GetUnity().SendMessage(\"" + goName + "\", \"OnBrowserTypeFromJavaScript\", navigator.userAgent);");
    }

    /// <summary>
    /// Called from the page's JavaScript through SendMessage, so this name must match the string
    /// passed in DetermineBrowserType.
    /// </summary>
    public void OnBrowserTypeFromJavaScript(string userAgent)
    {
        _browserUsed = userAgent;
        if (userAgent.ToLower().Contains("firefox"))
        {
            _usingFireFox = true;
        }
    }

    /// <summary>
    /// One step of each input's state machine per frame. Just-pressed and just-released states last
    /// exactly one frame, then become Pressed or Released.
    /// </summary>
    public void LateUpdate() 
    {
        if (_usingFireFox && _usingMac)
        {
            if (_blockInputOnMacFirefox > 0)
            {
                _blockInputOnMacFirefox--; 
            }
            // On Mac Firefox, a focus change of the text field suppresses every input except Enter
            // for 25 frames. The counter is set after the decrement, so the full 25 frames apply
            // starting with this frame.
            if (GameGlobals.FocusTextField != _lastFocusHolder)
            {
                _lastFocusHolder = GameGlobals.FocusTextField;
                _blockInputOnMacFirefox = 25;
            }
        }

        // This loops over _inputStates.Count but indexes _inputNames, so the two lists must hold
        // the same names in the same order.
        for (int i = 0; i < _inputStates.Count; ++i)
        {
            bool inputDown = Input.GetButton(_inputNames[i]);

            if (i == _enterKeyPosInList)
            {
                if (!_usingMac)
                {
                    // A consumer sets EnterKeyReleased to end the held state. Until then, Enter
                    // stays down once seen, even after the key itself is let go.
                    if (EnterKeyReleased)
                    {
                        _enterKeyDown = false;
                    }
                    else
                    {
                        // Cannot use Input.GetButton since 'Return' and 'Numpad Enter' are mapped to the same key (KeyCode.Enter)
                        _enterKeyDown = Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) || _enterKeyDown;
                    }
                    inputDown = _enterKeyDown;
                }
                else
                {
                    // On Mac only the external EnterKeyReleased flag drives Enter, so it reads as
                    // down for just the frame after the flag was set.
                    inputDown = EnterKeyReleased;
                }
                // The flag is cleared every frame, so each setting of it acts on a single
                // LateUpdate.
                EnterKeyReleased = false;
            }
            else if (_blockInputOnMacFirefox > 0)
            {
                inputDown = false;
            }

            // Blocking check
            if (IsInputBlocked() == true && _allowedInput.Contains(_inputNames[i]) == false)
            {
                inputDown = false;
            }

            if (inputDown == true)
            {
                // If before entering the state pressed, the state was on something else than pressed, then we are just pressing it down.
                if (_inputStates[_inputNames[i]].InputState != InputControllerDefines.InputStatesEnum.Pressed && _inputStates[_inputNames[i]].InputState != InputControllerDefines.InputStatesEnum.JustBeenPressed)
                {
                    _inputStates[_inputNames[i]].InputState = InputControllerDefines.InputStatesEnum.JustBeenPressed;
                }
                else
                {
                    _inputStates[_inputNames[i]].InputState = InputControllerDefines.InputStatesEnum.Pressed;
                    // PressTime is refreshed only on frames held after the first one. A one-frame
                    // tap leaves the old PressTime, so its release is not delayed.
                    _inputStates[_inputNames[i]].PressTime  = Time.time;
                }

                if (_inputStates[_inputNames[i]].InputStateHardware != InputControllerDefines.InputStatesEnum.Pressed && _inputStates[_inputNames[i]].InputStateHardware != InputControllerDefines.InputStatesEnum.JustBeenPressed)
                {
                    _inputStates[_inputNames[i]].InputStateHardware = InputControllerDefines.InputStatesEnum.JustBeenPressed;
                }
                else
                {
                    _inputStates[_inputNames[i]].InputStateHardware = InputControllerDefines.InputStatesEnum.Pressed;
                }
            }
            else
            {
                // It has not been pressed, but needs a little time reset before going into just released
                if (Time.time - _inputStates[_inputNames[i]].PressTime > _inputStates[_inputNames[i]].PressedTimeDelay)
                {
                    if(_inputStates[_inputNames[i]].InputState != InputControllerDefines.InputStatesEnum.Released && _inputStates[_inputNames[i]].InputState != InputControllerDefines.InputStatesEnum.JustBeenReleased)
                    {
                        _inputStates[_inputNames[i]].InputState = InputControllerDefines.InputStatesEnum.JustBeenReleased;
                    }
                    else
                    {
                        _inputStates[_inputNames[i]].InputState = InputControllerDefines.InputStatesEnum.Released;
                    }
                }

                if(_inputStates[_inputNames[i]].InputStateHardware != InputControllerDefines.InputStatesEnum.Released && _inputStates[_inputNames[i]].InputStateHardware != InputControllerDefines.InputStatesEnum.JustBeenReleased)
                {
                    _inputStates[_inputNames[i]].InputStateHardware = InputControllerDefines.InputStatesEnum.JustBeenReleased;
                }
                else
                {
                    _inputStates[_inputNames[i]].InputStateHardware = InputControllerDefines.InputStatesEnum.Released;
                }
            }
        }
    }

    /// <summary>
    /// Indicates if the button named sent as parameter has been pressed
    /// </summary>
    /// <param name="button">The button's name</param>
    /// <returns>Has been pressed</returns>
    public bool HasBeenPressed(string button)
    {
        // Looks up the dictionary directly, so an unregistered name throws KeyNotFoundException.
        // The same holds for the other per-button getters.
        return (_inputStates[button].InputState == InputControllerDefines.InputStatesEnum.JustBeenPressed);
    }

    /// <summary>
    /// Return the InputState enum value of the button sent as parameter
    /// </summary>
    /// <param name="button">The button's name</param>
    /// <returns>The button's inputstates state</returns>
    public InputControllerDefines.InputStatesEnum GetInputState(string button)
    {
        return _inputStates[button].InputState;
    }

    /// <summary>
    /// Return the hardware InputState enum value of the button sent as parameter
    /// </summary>
    /// <param name="button">The button's name</param>
    /// <returns>The button's inputstates state</returns>
    public InputControllerDefines.InputStatesEnum GetInputHardwareState(string button)
    {
        return _inputStates[button].InputStateHardware;
    }

    /// <summary>
    /// Sets the input state of the button
    /// </summary>
    /// <param name="button">The button's name</param>
    /// <param name="state">The input state to set on the button</param>
    public void SetInputState(string button, InputControllerDefines.InputStatesEnum state)
    {
        // Only the logical state is overwritten; the next LateUpdate moves on from the value set
        // here.
        _inputStates[button].InputState = state;
    }

    /// <summary>
    /// Indicates if the button named sent as parameter is pressed
    /// </summary>
    /// <param name="button">The button's name</param>
    /// <returns>Is pressed</returns>
    public bool IsPressed(string button)
    {
        // This is false on the first frame of a press, which reads as JustBeenPressed. Use
        // HasBeenPressed to catch that frame.
        if (_inputStates[button].InputState == InputControllerDefines.InputStatesEnum.Pressed)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Indicates if the button named sent as parameter has been released
    /// </summary>
    /// <param name="button">The button's name</param>
    /// <returns>Has been released</returns>
    public bool HasBeenReleased(string button)
    {
        if (_inputStates[button].InputState == InputControllerDefines.InputStatesEnum.JustBeenReleased)
        {
            return true;
        }
        return false;
    }

    public bool AnyKeyDown()
    {
        // Reads Unity directly, so it ignores input blocking.
        return Input.anyKeyDown;
    }

    public Vector2 GetDPad() 
    {
        if (IsInputBlocked() == true)
        {
            return new Vector2(0,0);
        }

        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");

        // Each axis is snapped to -1, 0 or 1, with a dead zone below 0.3. For example, a reading
        // of 0.45 becomes 1 and 0.2 becomes 0.
        if (Mathf.Abs(horizontal) < 0.3f)
        {
            horizontal = 0.0f;
        }
        else
        {
            horizontal = Mathf.Sign(horizontal);
        }

        if (Mathf.Abs(vertical) < 0.3f)
        {
            vertical = 0.0f;
        }
        else
        {
            vertical = Mathf.Sign(vertical);
        }

        // Some housing modes take over the D-pad and return zero. In hybrid mode with nothing
        // selected, a nonzero input also marks the housing manager as moving.
        if (HousingManager.Instance != null)
        {
            if (HousingManager.Instance.HousingMode != HousingManager.HousingEditModes.Mode_Play
                    && HousingManager.Instance.CubeSelectionMode == HousingManager.CubeSelectionModes.Keyboard_Mouse)
            {
                return new Vector2(0.0f, 0.0f);
            }
            else
            {
                if (HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Hybrid)
                {
                    if (HousingManager.Instance.SelectedItem != null)
                    {
                        return new Vector2(0.0f, 0.0f);
                    }
                    else
                    {
                        if (horizontal != 0 || vertical != 0)
                        {
                            HousingManager.Instance.IsMoving = true;
                        }
                    }
                }

                if (HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Edit)
                {
                    return new Vector2(0.0f, 0.0f);
                }
            }
        }

        return new Vector2(horizontal * _viewSide, vertical);
    }

    /// <summary>
    /// Allows input to be block for the requester identity
    /// </summary>
    /// <param name="block">Block or not block</param>
    /// <param name="requester">Object identity for the caller</param>
    public void BlockInput(bool block, object requester)
    {
        if(block == true)
        {
            _blockList.Add(requester);
        }
        else
        {
            _blockList.Remove(requester);
        }

        // Clear allowed input request
        if(IsInputBlocked() == false)
        {
            _allowedInput.Clear();
        }
    }

    /// <summary>
    /// Return if SOME input are blocked; the game's input also while a text field has the focus, so typing plays nothing
    /// </summary>
    /// <returns>Some input are blocked</returns>
    public bool IsInputBlocked()
    {
        return _blockList.Count > 0 || (this == GameFlow.InputController && GameGlobals.FocusTextField != null);
    }

    /// <summary>
    /// Return if input is blocked for a specific requester
    /// </summary>
    /// <param name="blocker">blocking requester</param>
    /// <returns>Input are blocked for this requester</returns>
    public bool IsInputBlocked(object blocker)
    {
        return _blockList.Contains(blocker);
    }

    /// <summary>
    /// Return current input request infos
    /// </summary>
    /// <returns>String detailling current input request</returns>
    public string GetInputBlockingInfos()
    {
        string infos = "Input blocking : " + _blockList.Count;

        foreach (object blocker in _blockList)
        {
            infos += "/" + blocker.GetType().ToString();
        }

        return infos;
    }

    /// <summary>
    /// Allow this button to be detected when the player input are blocked
    /// </summary>
    /// <param name="inputName">The name of the input</param>
    /// <param name="block">Block or not block</param>
    public void AllowedInputOnBlock(string inputName, bool block)
    {
        if (block == true && _inputNames.Contains(inputName) && _allowedInput.Contains(inputName) == false)
        {
            _allowedInput.Add(inputName);
        }
        else if(block == false && _allowedInput.Contains(inputName) == true)
        {
            _allowedInput.Remove(inputName);
        }
    }
}
