/*
 * Immediate-mode GUI button that turns clicks into events and Unity messages, with optional
 * double-click detection, hold-to-repeat, hover and selection textures, and timed flash and glow
 * effects. Awake runs Init, which snapshots the normal background that every effect later
 * restores. Update drives repeat firing, hover swaps, hover-changed notifications and the flash or
 * glow animation each frame. Draw renders the button and refreshes mouse-over state. OnClick and
 * OnDoubleClick dispatch to subscribers and message targets. Selection, flash and glow all write
 * Style.normal.background, so whichever runs last in a frame decides the visible texture.
 */
using UnityEngine;
using System;

/** Button component

Set RepeatButton to true to repeat OnClick while the player holds the mouse button
*/
[AddComponentMenu("UI/Components/Buttons/Button")]
public class UIButton : UIBaseComponent
{
    /// <summary>
    /// OnClick passes MessageDataOnClick as the message, while OnDoubleClick passes
    /// MessageOnDoubleClick itself, not its data string.
    /// </summary>
    public delegate void OnClickDelegate(UIButton button, string message);
    public event OnClickDelegate OnClickEvents;
    public event OnClickDelegate OnDoubleClickEvents;
    public GUIContent Content = new GUIContent();

    public bool RepeatButton = false;
    public bool ClickOnRelease = false;

    /// <summary>
    /// Click messages go to ObjectToMessage if set, up the parent chain if MessageToParent, and to
    /// the parent and all its descendants if MessageToContainer. A target can receive a message
    /// more than once when these overlap.
    /// </summary>
    public bool MessageToParent = true;
    public bool MessageToContainer = false;
    public GameObject ObjectToMessage = null;

    public string MessageOnClick = String.Empty;
    public string MessageDataOnClick = String.Empty;
    public string MessageOnDoubleClick = String.Empty;
    public string MessageDataOnDoubleClick = String.Empty;

    /// <summary>
    /// Method name sent to ObjectToMessage with a MessageHoverChangedData when hover starts or
    /// ends; InfosOnHover travels in that payload.
    /// </summary>
    public string MessageHoverChanged = String.Empty;
    public string InfosOnHover = String.Empty;

    public string SoundOnClick = String.Empty;

    /// <summary>
    /// Seconds allowed between two clicks for TriggerClickAction to treat the second as a double
    /// click.
    /// </summary>
    private const float _doubleClickElapseTime = 0.5f;

    /// <summary>
    /// Set by Init from MessageOnDoubleClick; without it every TriggerClickAction is a plain click.
    /// </summary>
    private bool _useDoubleClick = false;
    public bool UseDoubleClick { get { return _useDoubleClick; } set { _useDoubleClick = value; } }

    /// <summary>
    /// Set while a tutorial glow runs and cleared when the glow ends, either at once or after the
    /// closing blink.
    /// </summary>
    private bool _interactionBlocked = false;
    public bool InteractionBlocked { get { return _interactionBlocked; } set { _interactionBlocked = value; } }

    private string _localizationText = string.Empty;

    /// <summary>
    /// Time of the last OnClick; repeat firing in Update waits _delayRepeatInput seconds past it.
    /// </summary>
    private float _lastOnClickTime = 0.0f;

    private bool _flashClick = false;
    /// <summary>
    /// Set when a glow ends with a blink, so the button is hidden and its glow settings reset once
    /// the blink finishes.
    /// </summary>
    private bool _endGlow = false;
    public Texture2D FlashOnClick = null;
    public Texture2D HoverFX = null;
    public Texture2D SelectionFX = null;
    public bool SendHoverEventWhenSelected = false;
    private bool _selected = false;
    private bool _buttonPressed = false;
    private float _lastFlashClickTime = 0.0f;
    private int _flashFrameCount = 0;
    /// <summary>
    /// Period in seconds of the glow alpha ping-pong; SetTutorialGlow overrides it, and the end of
    /// a blink restores the default.
    /// </summary>
    private float _glowSpeed = DEFAULT_GLOW_SPEED;
    public static float DEFAULT_GLOW_SPEED = 0.75f;
    /// <summary>
    /// Frame thresholds for one flash cycle (flash up to 01, normal up to 02, flash up to 03) and,
    /// in 04, seconds between automatic tutorial flashes. SetTutorialFlash switches between two
    /// sets of values.
    /// </summary>
    private int _flashParameter01 = 3;
    private int _flashParameter02 = 6;
    private int _flashParameter03 = 10;
    private float _flashParameter04 = 2.5f;
    /// <summary>
    /// Number of flash cycles per flash and the countdown of those remaining.
    /// </summary>
    private int _flashCycles = 1;
    private int _flashCycleCount = 0;
    /// <summary>
    /// Background captured in Init, restored whenever hover, flash or glow ends and the button is
    /// not selected.
    /// </summary>
    private Texture2D _normalStyle;

    private bool _initButton = false;
    private bool _tutorialFlash = false;
    private bool _tutorialGlow = false;
    private float _glowStartTime = 0.0f;
    private bool isSelectionHovered = false;

    /// <summary>
    /// Hold-to-repeat intervals: 0.2 s at first, 0.15 s once the summed intervals pass 3 s, and
    /// 0.075 s once they pass 9 s.
    /// </summary>
    private static float DEFAULT_DELAY_REPEAT_INPUT = 0.2f;
    private static float FIRST_DELAY_REPEAT_INPUT = 0.15f;	
    private static float SECOND_DELAY_REPEAT_INPUT = 0.075f;	
    private static float FIRST_INCREASE_TIME = 3.0f;
    private static float SECOND_INCREASE_TIME = 9.0f;

    /// <summary>
    /// Double-click state: time of the first click and whether one click is pending.
    /// </summary>
    private float _lastClickedTime = -1;
    private int _clickCount = 0;
    private float _holdingTime = 0.0f;
    private float _delayRepeatInput = DEFAULT_DELAY_REPEAT_INPUT;

	/// <summary>
	/// Payload of hover-changed messages: whether hover started, the sending button and its
	/// InfosOnHover text.
	/// </summary>
	public class MessageHoverChangedData
	{
		public bool HoverOn;
		public UIButton Button;
		public string InfosOnHover = String.Empty;

		public MessageHoverChangedData( bool hoverOn, UIButton button, string infosOnHover )
		{
			this.HoverOn = hoverOn;
			this.Button = button;
			this.InfosOnHover = infosOnHover;
		}
	}

    public override void ChangeHoverBackground(Texture2D texture)
    {
        HoverFX = texture;
    }

    public void ChangeFlashOnClickBackground(Texture2D texture)
    {
        FlashOnClick = texture;
    }

    public void ChangeSelectionBackground(Texture2D texture)
    {
        SelectionFX = texture;
    }

    /// <summary>
    /// Formatting markup is stripped before the text is stored, so localized strings cannot inject
    /// styles.
    /// </summary>
    public virtual void SetText(string text)
    {
        UIUtilities.RemoveTextStyles(ref text);
        Content.text = text;
    }

    public bool IsSelected()
    {
        return _selected;
    }

    /// <summary>
    /// Init is guarded so the normal-background snapshot is taken only once.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if ( !_initButton )
        {
            Init();
        }
    }

    /// <summary>
    /// Must run before any effect or selection restores _normalStyle. Double click is enabled only
    /// when MessageOnDoubleClick is neither null, empty nor a single space.
    /// </summary>
    private void Init()
    {
        _normalStyle = Style.normal.background;
        UseDoubleClick = !( MessageOnDoubleClick == " " || string.IsNullOrEmpty( MessageOnDoubleClick ) );
        _initButton = true;
    }

    /// <summary>
    /// Worked case with double click enabled: a click at 1.0 s stores the time, sets the count to 1
    /// and fires OnClick. A second at 1.3 s is within 0.5 s, so the count resets and only
    /// OnDoubleClick fires. A second at 1.6 s is instead treated as a new first click. Update
    /// clears the pending count on every frame this object is not the tooltip object.
    /// </summary>
    public void TriggerClickAction()
    {
        if (!UseDoubleClick)
        {
            OnClick();
        }
        else
        {
            float now = Time.time;
            if (_clickCount == 1 && now - _lastClickedTime <= _doubleClickElapseTime)
            {
                _clickCount = 0;
                this.OnDoubleClick();
            }
            else
            {
                _lastClickedTime = now;
                _clickCount = 1;
                OnClick();
            }
        }
    }

    public override void Start()
    {
        base.Start();

        // The built-in hover background is cleared because hover is shown by swapping HoverFX into
        // the normal background in Update.
        Style.hover.background = null;
        InitLocalization();
    }

    /// <summary>
    /// Text containing "#UI_" is treated as a localization key once that marker is removed. If the
    /// lookup fails, the text is blanked rather than showing the key.
    /// </summary>
    private void InitLocalization()
    {
        if (Content.text.Contains("#UI_"))
        {
            _localizationText = Content.text.Replace("#UI_", String.Empty);
            string res = string.Empty;
            if(GameGlobals.LocalizationHandler.GetUIText(_localizationText, out res))
                SetText(res);
            else
            {
                Content.text = String.Empty;
            }
        }
    }

    public override void Update()
    {
        base.Update();

        // Repeat firing needs the left mouse still held, the GUI enabled and a prior OnClick
        // having set _buttonPressed. Releasing resets the hold time and interval, which ends the
        // repeat.
        if ( Input.GetMouseButton( 0 ) && IsGUIEnabled() )
        {
            if ( _buttonPressed && RepeatButton )
            {
                if ( _lastOnClickTime + _delayRepeatInput < Time.time )
                {
                    OnClick();
                    // Hold time grows by the interval just waited, not by real elapsed time, so
                    // the speed-up thresholds count repeats. For example, 16 repeats at 0.2 s pass
                    // the 3 s mark.
                    _holdingTime += _delayRepeatInput;
                    if ( _holdingTime > SECOND_INCREASE_TIME )
                    {
                        _delayRepeatInput = SECOND_DELAY_REPEAT_INPUT;			
                    }
                    else if ( _holdingTime > FIRST_INCREASE_TIME )
                    {
                        _delayRepeatInput = FIRST_DELAY_REPEAT_INPUT;
                    }
                }
            }
        }
        else
        {
            _buttonPressed = false;
            _holdingTime = 0.0f;
            _delayRepeatInput = DEFAULT_DELAY_REPEAT_INPUT;
        }

        // Hover and pending double clicks are tracked against the object GameGlobals.GetToolTip
        // returns.
        bool isToolTip = this.gameObject == GameGlobals.GetToolTip();

        if (!isToolTip)
        {
            _clickCount = 0;
        }

        bool isSelectButton = false;

        // Hover swapping applies only to unselected buttons with a HoverFX. Comparing the current
        // background with the target texture makes each hover-changed message fire once per
        // transition rather than every frame.
        if ( HoverFX != null && _selected == false )
        {
			isSelectButton = true;
            if ( isToolTip  && IsGUIEnabled())
            {
                if ( Style.normal.background != HoverFX && ObjectToMessage != null && MessageHoverChanged != string.Empty )
                {
					ObjectToMessage.SendMessage( MessageHoverChanged, new MessageHoverChangedData( true, this, InfosOnHover ), SendMessageOptions.DontRequireReceiver );
                }

                Style.normal.background = HoverFX;
            }
            else if ( !isToolTip )
            {
                if ( Style.normal.background != _normalStyle && ObjectToMessage != null && MessageHoverChanged != string.Empty )
                {
					ObjectToMessage.SendMessage( MessageHoverChanged, new MessageHoverChangedData( false, this, InfosOnHover ), SendMessageOptions.DontRequireReceiver );
                }

                Style.normal.background = _normalStyle;
            }
        }

        // Selected buttons that opt in report hover through isSelectionHovered, which makes enter
        // and leave each send one message.
        bool isSelectionButton = SendHoverEventWhenSelected && _selected;

        //SELECTION BUTTON
        if ( isSelectionButton && isToolTip && isSelectionHovered == false )
        {
			ObjectToMessage.SendMessage( MessageHoverChanged, new MessageHoverChangedData( true, this, InfosOnHover ), SendMessageOptions.DontRequireReceiver );
            isSelectionHovered = true;
        }
        else if ( isSelectionButton && isToolTip == false && isSelectionHovered )
        {
			ObjectToMessage.SendMessage( MessageHoverChanged, new MessageHoverChangedData( false, this, InfosOnHover ), SendMessageOptions.DontRequireReceiver );
            isSelectionHovered = false;
        }

        // During a tutorial flash a new flash starts once _flashParameter04 seconds have passed
        // since the last one began.
        if ( _tutorialFlash && _flashClick == false )
        {
            if ( Time.time - _lastFlashClickTime > _flashParameter04 )
            {
                _flashClick = true;
                _flashFrameCount = 0;
                _flashCycleCount = _flashCycles;
            }
        }

        if ( _flashClick )
        {
            // The start time is recorded only on the first frame of the first cycle, so later
            // cycles do not push the next tutorial flash back.
            if ( _flashFrameCount == 0 && _flashCycleCount == _flashCycles )
            {
                _lastFlashClickTime = Time.time;
            }

            UpdateClickFlash();
        }
        else if ( _tutorialGlow )
        {
            Style.normal.background = (FlashOnClick != null)? FlashOnClick : SelectionFX;
            SetAlpha(Mathf.PingPong(Time.time - _glowStartTime, _glowSpeed) / _glowSpeed);
        }
    }

    /// <summary>
    /// Cancels any running flash and restores the resting background. The restore waits until Init
    /// has captured _normalStyle.
    /// </summary>
    public override void CheckComponentEnabled()
    {
        base.CheckComponentEnabled();
        _flashClick = false;
        if ( _initButton )
        {
            Style.normal.background = _selected ? SelectionFX : _normalStyle;
        }
    }

    public override bool Draw()
    {
        if (base.Draw())
        {
            GUI.Button(RenderWindow.WindowParams, Content, Style);
        }
        // Mouse-over state is refreshed only on Repaint events, after the button is drawn. Draw
        // reports true even when base.Draw declines to draw.
        if (Event.current.type == EventType.Repaint) UpdateMouseOverState();
        return true;
    }

    /// <summary>
    /// During a tutorial, only buttons in the tutorial focus react. Subscribers are notified before
    /// the empty-message check, so group listeners see clicks on buttons without a MessageOnClick.
    /// Message sending, the click flash and the sound happen only when a message is set. Setting
    /// _buttonPressed is what lets Update start repeating while the mouse stays down.
    /// </summary>
    public virtual void OnClick()
    {
        if (TutorialData.IsTutorialInProgress() && !TutorialData.TutorialFocus.Contains(this.gameObject))
        {
            return;
        }

        if (OnClickEvents != null)
        {
            OnClickEvents.Invoke(this, MessageDataOnClick);
        }

        _lastOnClickTime = Time.time;
            
        _buttonPressed = true;
        Interact("Click");

        if (MessageOnClick == String.Empty)
        {
            return;
        }

        if (ObjectToMessage != null)
            ObjectToMessage.SendMessage(MessageOnClick, MessageDataOnClick, SendMessageOptions.DontRequireReceiver);
        
        if (MessageToParent)
            SendMessageUpwards(MessageOnClick, MessageDataOnClick, SendMessageOptions.DontRequireReceiver);

        // Broadcasting through the parent reaches this button and all its siblings, and needs the
        // button to have a parent.
        if (MessageToContainer)
            transform.parent.BroadcastMessage(MessageOnClick, MessageDataOnClick, SendMessageOptions.DontRequireReceiver);
        

        if (FlashOnClick != null)
        {
            _flashClick = true;
            _flashFrameCount = 0;
            _flashCycleCount = _flashCycles;
        }

        if (SoundOnClick != null && SoundOnClick != string.Empty)
        {
            GameFlow.HUDWindow.PlayUISound(SoundOnClick);
        }
    }

    /// <summary>
    /// Unlike OnClick there is no tutorial-focus check. A "DoubleClick" message also goes to this
    /// object's own components before the configured targets.
    /// </summary>
    public virtual void OnDoubleClick()
    {
        if (OnDoubleClickEvents != null)
        {
            OnDoubleClickEvents.Invoke(this, MessageOnDoubleClick);
        }

        if (MessageOnDoubleClick == String.Empty)
        {
            return;
        }

        Interact("DoubleClick");

        SendMessage("DoubleClick", null, SendMessageOptions.DontRequireReceiver);

        if (ObjectToMessage != null)
            ObjectToMessage.SendMessage(MessageOnDoubleClick, MessageDataOnDoubleClick, SendMessageOptions.DontRequireReceiver);

        if (MessageToParent)
            SendMessageUpwards(MessageOnDoubleClick, MessageDataOnDoubleClick, SendMessageOptions.DontRequireReceiver);

        if (MessageToContainer)
            transform.parent.BroadcastMessage(MessageOnDoubleClick, MessageDataOnDoubleClick, SendMessageOptions.DontRequireReceiver);
    }

    public virtual void ButtonSelection(bool isSelected)
    {
        SetSelected(isSelected);
    }

    /// <summary>
    /// Without a SelectionFX, selection changes only the flag and the look stays as it is.
    /// </summary>
    public virtual void SetSelected( bool isSelected )
    {
        _selected = isSelected;
        if ( SelectionFX != null )
        {
            Style.normal.background = _selected ? SelectionFX : _normalStyle;
        }
    }

    public override void UpdateStyle(GUISkin skin)
    {
        if (!CustomStyle)
        {
            Style = skin.button;
        }
    }

    /// <summary>
    /// Also updates the snapshot, so later hover, flash and selection restores use the new texture.
    /// </summary>
    public override void ChangeNormalBackground(Texture2D texture)
    {
        _normalStyle = texture;
        Style.normal.background = texture;
    }

    /// <summary>
    /// Tutorial values give a slower, longer flash: frames 1–10 flash, 11–20 normal, 21–30 flash,
    /// repeated every 1 s instead of every 2.5 s.
    /// </summary>
    public void SetTutorialFlash(bool flash)
    {
        _tutorialFlash = flash;
        if (_tutorialFlash)
        {
            _flashParameter01 = 10;
            _flashParameter02 = 20;
            _flashParameter03 = 30;
            _flashParameter04 = 1.0f;
        }
        else
        {
            _flashParameter01 = 3;
            _flashParameter02 = 6;
            _flashParameter03 = 10;
            _flashParameter04 = 2.5f;
        }
    }

    /// <summary>
    /// Called once per frame while flashing. With the defaults 3, 6 and 10, frames 1–3 show the
    /// flash texture, 4–6 the resting one, 7–10 the flash again, and frame 11 ends a cycle. When
    /// more cycles remain, the frame counter restarts. After the last cycle the resting background
    /// returns, and a blink that ends a glow also hides the button and resets the glow speed, cycle
    /// count and interaction block.
    /// </summary>
    private void UpdateClickFlash()
    {
        _flashFrameCount++;

        if (_flashFrameCount <= _flashParameter01)
        {
            Style.normal.background = (FlashOnClick != null) ? FlashOnClick : SelectionFX;
        }
        else if (_flashFrameCount > _flashParameter01 && _flashFrameCount <= _flashParameter02)
        {
            Style.normal.background = _selected ? SelectionFX : _normalStyle;
        }
        else if (_flashFrameCount > _flashParameter02 && _flashFrameCount <= _flashParameter03)
        {
            Style.normal.background = (FlashOnClick != null) ? FlashOnClick : SelectionFX;
        }
        else
        {
            _flashCycleCount--;
            if (_flashCycleCount == 0)
            {
                Style.normal.background = _selected ? SelectionFX : _normalStyle;
                _flashClick = false;
                if (_endGlow)
                {
                    _endGlow = false;
                    _glowSpeed = DEFAULT_GLOW_SPEED;
                    _flashCycles = 1;
                    _interactionBlocked = false;
                    SetDisplay(false);
                }
            }
            else
            {
                _flashFrameCount = 0;
            }
        }
    }

    /// <summary>
    /// Starting a glow blocks interaction and restarts the alpha cycle at the given speed. Stopping
    /// restores full alpha. With blink, three flash cycles run and UpdateClickFlash then hides the
    /// button and unblocks it; without blink, the background and interaction are restored at once.
    /// </summary>
    public void SetTutorialGlow(bool glow, float speed, bool blink)
    {
        _tutorialGlow = glow;

        if (glow)
        {
            _interactionBlocked = true;
            _glowStartTime = Time.time;
            _glowSpeed = speed;
        }
        else
        {
            SetAlpha(1.0f);
            _flashFrameCount = 0;
            _flashClick = false;
            if (blink)
            {
                _flashClick = true;
                _flashCycles = 3;
                _flashCycleCount = _flashCycles;
                _endGlow = true;
            }
            else
            {
                Style.normal.background = _selected ? SelectionFX : _normalStyle;
                _interactionBlocked = false;
            }
        }
    }
}
