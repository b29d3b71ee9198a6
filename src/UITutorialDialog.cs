/*
 * Positions and sizes a tutorial hint bubble and its pointing arrow around a target area. Init
 * caches the child widgets and their design sizes once; each entry point calls it, so the result
 * doesn't depend on whether Start ran first. SetTutorialDisplay sets the message, requests
 * voice-over, enables the dialog and calls PlaceUIElements. PlaceUIElements places the arrow and
 * window, then SetDimension grows the middle background to fit the text and moves the bottom piece
 * and skip button with it. The main container is shown only when the voice-over callback runs, and
 * Skipped is cleared for each new dialog and set by OnSkip.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UITutorialDialog")]
public class UITutorialDialog : MonoBehaviour
{
    private UIContainer _hintWindowContainer;
    /// <summary>
    /// The initial heights and offsets are captured once, so every layout is computed from the
    /// design sizes rather than from the previous layout's values.
    /// </summary>
    private float _arrowInitialHeigth;
    private float _backgroundMiddleInitialHeight;
    private float _backgroundBottomInitialY;
    private float _uiSkipOffsetY;
    private UIText _message;
    private UILabel _arrow;
    private UILabel _backgroundTop;
    private UILabel _backgroundMiddle;
    private UILabel _backgroundBottom;
    private UIButton _uiSkip;
    private UIContainer _mainContainer;
    /// <summary>
    /// True when the window sits below the arrow or was placed absolutely; SetDimension then skips
    /// lifting the window by the bubble's height.
    /// </summary>
    private bool _reversed;
    private bool _init;

    public bool Skipped { get; set; }


    private void Start()
    {
        Init();
    }

    private void Init()
    {
        if (!_init)
        {
            _mainContainer = transform.GetComponent<UIContainer>();
            _hintWindowContainer = transform.FindChild("HintWindow").gameObject.GetComponent<UIContainer>();

            _uiSkip = _hintWindowContainer.transform.FindChild("HintSkip").gameObject.GetComponent<UIButton>();
            _uiSkipOffsetY = _uiSkip.RenderWindow.WindowParams.y;

            _backgroundTop = _hintWindowContainer.transform.FindChild("HintBackgroung_top").gameObject.GetComponent<UILabel>();

            _backgroundMiddle = _hintWindowContainer.transform.FindChild("HintBackgroung_mid").gameObject.GetComponent<UILabel>();
            _backgroundMiddleInitialHeight = _backgroundMiddle.RenderWindow.WindowParams.height;

            _backgroundBottom = _hintWindowContainer.transform.FindChild("HintBackgroung_bottom").gameObject.GetComponent<UILabel>();
            _backgroundBottomInitialY = _backgroundBottom.RenderWindow.WindowParams.y;

            _message = _hintWindowContainer.transform.FindChild("HintText").gameObject.GetComponent<UIText>();

            _arrow = transform.FindChild("HintArrow").gameObject.GetComponent<UILabel>();
            _arrowInitialHeigth = _arrow.RenderWindow.WindowParams.height;

            _init = true;
        }

    }

    public void SetTutorialDisplay(UIBaseTurorialInteraction turorialInteraction, Rect area, bool displaySkip, bool displayArrow, bool areaAsAbsoluteCoordinate)
    {
        Init();

        // A null interaction or null info falls back to id 0 and empty text. Empty text keeps the
        // hint window hidden in EnableDialog.
        int id = turorialInteraction == null ? 0 : turorialInteraction.TutorialDialogInfo == null ? 0 : turorialInteraction.TutorialDialogInfo.Id;
        string messgae = turorialInteraction == null ? string.Empty : turorialInteraction.TutorialDialogInfo == null ? string.Empty : turorialInteraction.TutorialDialogInfo.LocalizedText;
        // The interaction travels as callback data, so VODownloadedCB can stamp its start time.
        GameFlow.VoiceOverController.DownloadVO(VoiceOverController.VOContext.tuto, id, VODownloadedCB, turorialInteraction);
        _message.SetText(messgae);

        Skipped = false;
        EnableDialog(true, displayArrow);
        PlaceUIElements(area, displaySkip, displayArrow, areaAsAbsoluteCoordinate);
    }

    /// <summary>
    /// Shows the main container even when no voice-over prefab name arrives; the name is only
    /// needed to play audio.
    /// </summary>
    void VODownloadedCB(string prefabName, object data)
    {
        if (!string.IsNullOrEmpty(prefabName))
        {
            GameFlow.VoiceOverController.PlayVO(prefabName);
        }
        if (data != null)
        {
            UIBaseTurorialInteraction turorialInteraction = data as UIBaseTurorialInteraction;
            if (turorialInteraction != null)
                turorialInteraction.SetTimeStarted(Time.time);
        }

        _mainContainer.SetDisplay(true);
        _uiSkip.SetDisplay(_uiSkip.GetDisplay());
    }

    private void SetDimension()
    {
        // The middle background keeps its design height unless the text needs more. For example,
        // with design height 30, TextHeight 50 and LineHeight 15, the value is 65 - (40 - 30) =
        // 55, so hDiff is 25 and the bottom piece moves down 25.
        _backgroundMiddle.RenderWindow.WindowParams.height = Mathf.Max(_backgroundMiddleInitialHeight, (_message.TextHeight + _message.LineHeight) - (40 - _backgroundMiddleInitialHeight));
        float hDiff = _backgroundMiddle.RenderWindow.WindowParams.height - _backgroundMiddleInitialHeight;
        _backgroundBottom.RenderWindow.WindowParams.y = _backgroundBottomInitialY + hDiff;

        if (_reversed == false)
        {
            // In the non-reversed case the window sits above the arrow, so it is lifted by the
            // whole bubble height (top, middle and bottom). PlaceUIElements resets y first, so
            // this subtraction applies once per layout.
            _hintWindowContainer.RenderWindow.WindowParams.y -= _backgroundTop.RenderWindow.WindowParams.height + _backgroundMiddle.RenderWindow.WindowParams.height + _backgroundBottom.RenderWindow.WindowParams.height;
        }

        if (_uiSkip.GetDisplay())
        {
            // The skip button follows the bottom piece and keeps its original vertical offset.
            _uiSkip.RenderWindow.WindowParams.y = _backgroundBottom.RenderWindow.WindowParams.y + _uiSkipOffsetY;
            _uiSkip.UpdateUIParents();
        }

        _message.CalculateFirstDraw();
    }

    private void PlaceUIElements(Rect area, bool displaySkip, bool displayArrow, bool areaAsAbsoluteCoordinate)
    {
        if (displaySkip)
        {
            TutorialData.TutorialFocus.Add(_uiSkip.gameObject);

        }
        _uiSkip.SetDisplay(displaySkip);

        // Absolute mode puts the window at the area's corner and leaves the arrow unplaced. It
        // counts as reversed, so SetDimension won't lift the window.
        if (areaAsAbsoluteCoordinate)
        {
            _reversed = true;
            _hintWindowContainer.RenderWindow.WindowParams.x = area.x;
            _hintWindowContainer.RenderWindow.WindowParams.y = area.y;
        }
        else
        {
            // Centres the arrow on the area, then clamps it inside 0..800 minus its width. For
            // example, area.x 780 with width 40 and arrow width 30 gives 785, which is clamped to
            // 770.
            _arrow.RenderWindow.WindowParams.x = area.x + area.width / 2 - _arrow.RenderWindow.WindowParams.width / 2;
            _arrow.RenderWindow.WindowParams.x = Mathf.Clamp(_arrow.RenderWindow.WindowParams.x, 0, 800 - _arrow.RenderWindow.WindowParams.width);
            _arrow.RenderWindow.WindowParams.y = area.y;

            // Centres the window on the arrow using the middle background's width, clamped the
            // same way.
            _hintWindowContainer.RenderWindow.WindowParams.x = _arrow.RenderWindow.WindowParams.x + _arrow.RenderWindow.WindowParams.width / 2f - _backgroundMiddle.RenderWindow.WindowParams.width / 2;
            _hintWindowContainer.RenderWindow.WindowParams.x = Mathf.Clamp(_hintWindowContainer.RenderWindow.WindowParams.x, 0, 800 - _backgroundMiddle.RenderWindow.WindowParams.width);

            // Targets near the top (arrow y below 300) get the bubble underneath them with the
            // arrow flipped; otherwise the bubble goes above the area.
            if (_arrow.RenderWindow.WindowParams.y < 300)
            {
                _reversed = true;
                // A negative height flips the arrow. Shifting y by its height plus area.height
                // moves it below the area so it points up at it.
                _arrow.RenderWindow.WindowParams.height = -1 * _arrowInitialHeigth;
                _arrow.RenderWindow.WindowParams.y += _arrowInitialHeigth;
                _arrow.RenderWindow.WindowParams.y += area.height;

                _hintWindowContainer.RenderWindow.WindowParams.y = _arrow.RenderWindow.WindowParams.y;
                if (displayArrow == false)
                {
                    // With no arrow, the window moves up into the space the arrow would use and
                    // touches the area's bottom edge.
                    _hintWindowContainer.RenderWindow.WindowParams.y -= _arrowInitialHeigth;
                }
            }
            else
            {
                _reversed = false;
                _arrow.RenderWindow.WindowParams.height = _arrowInitialHeigth;
                // The arrow moves up by its own height so it ends at the area's top edge.
                _arrow.RenderWindow.WindowParams.y -= _arrowInitialHeigth;

                _hintWindowContainer.RenderWindow.WindowParams.y = _arrow.RenderWindow.WindowParams.y;
                if (displayArrow == false)
                {
                    // With no arrow, the window starts at the area's top edge; SetDimension then
                    // lifts it by the bubble height.
                    _hintWindowContainer.RenderWindow.WindowParams.y += _arrowInitialHeigth;
                }
            }
        }
        // DontRequireReceiver means no error is raised if nothing on the arrow handles
        // PlayAnimation.
        _arrow.SendMessage("PlayAnimation", true, SendMessageOptions.DontRequireReceiver);
        // The text is measured here because SetDimension reads TextHeight.
        _message.CalculateFirstDraw();
        SetDimension();
    }

    public void EnableDialog(bool enable, bool displayArrow)
    {
        Init();
        // The hint window shows only when text is set, and the arrow needs both enable and
        // displayArrow.
        _hintWindowContainer.SetDisplay(enable && string.IsNullOrEmpty(_message.GetText()) == false);
        _arrow.SetDisplay(enable && displayArrow);
    }

    public void OnSkip()
    {
        Skipped = true;
    }
}
