using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// UI manager for the Idol Windows
/// </summary>
[AddComponentMenu("UI/HUD/Windows/Others/UIIdolZone")]
public class UIIdolZone : MonoBehaviour
{
    /// <summary>
    /// Parent idol label of the idol count text.
    /// </summary>
    public GameObject IdolCounter;

    /// <summary>
    /// Parent idol label of the idol icon.
    /// </summary>
    public GameObject IdolIcon;

    /// <summary>
    /// Window the IdolIcon is attached to
    /// </summary>
    public GameObject IdolCounterBack;

    /// <summary>
    /// An image representing the idol, used for a flash effect.
    /// </summary>
    public Texture2D FlashIdol;

    /// <summary>
    /// True while the counter slides in, flashes and slides out.
    /// </summary>
    private bool _updateCash = false;

    private string _idolCountString = "0";

    /// <summary>
    /// Grabs the label of specified widgets
    /// </summary>
    private UILabel _uiIdolCountLabel;
    private UILabel _uiIdolIconLabel;

    private UITransitionHandler _uiIdolTransHandler;

    /// <summary>
    /// Has the UI idol been shown yet.
    /// </summary>
    private bool _showIdolOnSpawn;

    private UIContainer _uiIdolContainer;

    private Vector2 _shownPosition;
    private Vector2 _hiddenPosition;

    private bool _idolShowing;

    private int _flashUpdateCount;

    private void Awake()
    {
    }

    private void Start()
    {
        GameFlow.HUDWindow.CollectIdol += IncrementIdolNumber;

        _uiIdolCountLabel = IdolCounter.GetComponent<UILabel>();
        _uiIdolIconLabel = IdolIcon.GetComponent<UILabel>();

        _uiIdolTransHandler = this.transform.FindChild("IdolZone").gameObject.GetComponent<UITransitionHandler>();
        _uiIdolContainer = _uiIdolTransHandler.transform.GetComponent<UIContainer>();

        _updateCash = true;
        string tempIdol = GameFlow.IdolCollectedCount.ToString();
        // Counts are padded to two digits, so 7 becomes "07"; values of 100 or more keep all their
        // digits.
        _idolCountString = tempIdol.PadLeft(2, '0');

        _shownPosition = new Vector2(_uiIdolContainer.RenderWindow.WindowParams.x,
            _uiIdolContainer.RenderWindow.WindowParams.y);
        // The hidden position is one full width to the right, just off its shown place.
        _hiddenPosition = new Vector2(_uiIdolContainer.RenderWindow.WindowParams.x +_uiIdolContainer.RenderWindow.WindowParams.width,
            _uiIdolContainer.RenderWindow.WindowParams.y);

        _uiIdolContainer.SetDisplay(false);
        // The zone starts hidden off screen so the first show slides in.
        _uiIdolContainer.RenderWindow.WindowParams.x = _hiddenPosition.x;
    }

    private void Update()
    {
        if (_updateCash)
        {
            string dipiclosCount = _idolCountString + "/" +
                GameFlow.IdolTotalCount.ToString().PadLeft(2, '0');
            _uiIdolCountLabel.Content.text = dipiclosCount;


            // Showing starts a slide in from the hidden to the shown position.
            if (!_uiIdolContainer.GetDisplay() || (!_idolShowing && _flashUpdateCount == 0))
            {
                _uiIdolContainer.SetDisplay(true);
                _uiIdolTransHandler.SetTransitionSlide(_hiddenPosition, _shownPosition);
                _idolShowing = true;
            }
            if (_idolShowing && !_uiIdolTransHandler.IsInTransition())
            {
                _idolShowing = false;
                _flashUpdateCount = 1;
            }
            // Frame counting starts once the slide ends; the count is counted in frames, not
            // seconds.
            if (_flashUpdateCount != 0)
            {
                ++_flashUpdateCount;

                // Frames 6 to 9 show the flash image and 10 to 14 clear it; frame 40 starts the
                // slide out.
                if(_flashUpdateCount > 5 && _flashUpdateCount < 10)
                {
                    _uiIdolIconLabel.Style.normal.background = FlashIdol;
                }
                else if(_flashUpdateCount >= 10 && _flashUpdateCount < 15)
                {
                    _uiIdolIconLabel.Style.normal.background = null;
                }
                else if (_flashUpdateCount >= 40)
                {
                    _uiIdolTransHandler.SetTransitionSlide(_shownPosition, _hiddenPosition);
                    _updateCash = false;
                    _flashUpdateCount = 0;
                }
            }
        }
        else if (_uiIdolIconLabel.Style.normal.background != null)
        {
            _uiIdolIconLabel.Style.normal.background = null;
        }

        // After sliding out, the container is hidden once it reaches the hidden x.
        if(_uiIdolContainer.GetDisplay() && _uiIdolContainer.RenderWindow.WindowParams.x == _hiddenPosition.x 
            && !_showIdolOnSpawn && !_updateCash)
        {
            _uiIdolContainer.SetDisplay(false);
        }
    }

    /// <summary>
    /// Called by the delegate function in the "Start" message loop.
    /// </summary>
    public void IncrementIdolNumber()
    {
        // Each collection restarts the show, slide and flash sequence.
        _updateCash = true;
        string tempIdol = GameFlow.IdolCollectedCount.ToString();
        _idolCountString = tempIdol.PadLeft(2, '0');   
    }

    /// <summary>
    /// Called when disabled
    /// </summary>
    private void OnDisable()
    {
    }

    private void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Public IEnabled UI call for hiding this UI manager.
    /// </summary>
    /// <param name="enable">should this UI manager be enabled?</param>
    public void EnableUI(bool enable)
    {
        if (enable)
        {
            // update idolcout on respawn
            string tempIdol = GameFlow.IdolCollectedCount.ToString();
            _idolCountString = tempIdol.PadLeft(2, '0'); 

            if (_uiIdolContainer != null)
            {
                // On respawn the zone jumps straight to hidden with no slide.
                _uiIdolContainer.RenderWindow.WindowParams.x = _hiddenPosition.x;
                _uiIdolContainer.SetDisplay(false);
            }

            // On levels whose name contains "trail", the counter is shown on respawn.
            if(GameFlow.LevelName.ToLower().Contains("trail"))
            {
                _updateCash = true;
            }
        }
    }
}
