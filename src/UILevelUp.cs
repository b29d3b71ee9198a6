/*
 * Event handlers only record pending work: LevelUpUpdated stores the main player's level data,
 * OnLevelRewardUpgrade stores a nonzero ZenveLin amount, and OnChangeInvincibility mirrors the
 * invincibility state. Once Time.time passes _waitingTime, Update turns those flags into one
 * sequence at a time: Waiting, WaitForAck, then either MonkeyAnim and LabelFade or OpenZenveLin,
 * then WaitForMenu, WaitGracePeriod and WaitForEndAck back to Waiting. Start must run first, since
 * it subscribes the handlers and caches the child components the states use. While shown, the
 * label and button containers are pinned above GameFlow.Slave every frame.
 */
using UnityEngine;
using A2m.Server;

/// <summary>
/// State machine for the level-up celebration and the ZenveLin reward. It blocks input and requests
/// invincibility, then shows the animation and the menus, and after a grace period releases both.
/// </summary>
public class UILevelUp : MonoBehaviour
{
    /// <summary>
    /// Holds the last nonzero reward. A later nonzero call overwrites it, and nothing here clears
    /// it.
    /// </summary>
    private int _zenveLinGift;

    public enum UILevelUpState
    {
        Waiting,
        WaitForAck,
        MonkeyAnim,
        LabelFade,
        OpenMenu,
        OpenZenveLin,
        WaitForMenu,
        WaitGracePeriod,
        WaitForEndAck
    };

    /// <summary>
    /// These two names are passed on to the FX event and the emote state in PlayLevelUp.
    /// </summary>
    public string Fx = "FX_LevelUp";
    public string AnimationEmote = "VictoryLevelUp";
    /// <summary>
    /// Starts as the localization key, and Start replaces it with the translated text.
    /// </summary>
    private string _level = "LevelUpLevel";
    /// <summary>
    /// Pending level-up, pending ZenveLin reward, and whether the current pass plays the level-up
    /// branch.
    /// </summary>
    private bool _playLevelUp;
    private bool _playZenveLin;
    private bool _isPlayingLevelUp;
    /// <summary>
    /// Counts seconds of eligible frames in Waiting. _unblockTimer, by contrast, is an absolute
    /// Time.time deadline.
    /// </summary>
    private float _unblockTime;
    /// <summary>
    /// An absolute Time.time value. The state machine runs only on frames after it.
    /// </summary>
    private float _waitingTime;
    private A2m.Server.LevelUpData _levelUpData;
    private UIAnimation _levelUpButtonAnimation;

    private UIContainer _mainContainer;
    private UIContainer _buttonContainer;
    private UIContainer _levelUpLabelContainer;
    private UILabel _levelUpLabelLabel;
    private UILabel _levelLabel;

    /// <summary>
    /// Captured in Start and restored by ResetSequence, so each run scales from the original size
    /// and place.
    /// </summary>
    private Vector2 _initialLevelUpLabelScale;
    private Vector2 _initialLevelUpLabelPosition;

    private UILevelUpState _currentState;
    /// <summary>
    /// Records that Hide, not the sequence, hid the container.
    /// </summary>
    private bool _hidden;

    private bool _isInvicible;
    private float _unblockTimer;

    public int ZenveLinGift
    {
        get { return _zenveLinGift; }
    }

    public A2m.Server.LevelUpData LevelUpData
    {
        get { return _levelUpData; }
    }

    public UILevelUpState State
    {
        get { return _currentState; }
    }

    private void Start()
    {
        GameGlobals.LocalizationHandler.GetUIText(_level, out _level);
        GameFlow.LevelUpUpdated += LevelUpUpdated;
        
        GameGlobals.CharacterHandler.OnChangeInvincibility += OnChangeInvincibility;
        GameGlobals.CharacterHandler.OnLevelRewardUpgrade += OnLevelRewardUpgrade;
        _mainContainer = transform.GetComponent<UIContainer>();
        _levelLabel = transform.FindChild("LabelContainer/LevelLabel").GetComponent<UILabel>();
        _levelUpLabelContainer = transform.FindChild("LabelContainer").GetComponent<UIContainer>();
        _levelUpLabelLabel = transform.FindChild("LabelContainer/LevelUpLabel").GetComponent<UILabel>();
        _initialLevelUpLabelScale = _levelUpLabelLabel.GetScale();
        _initialLevelUpLabelPosition = _levelUpLabelLabel.GetPosition();
        _buttonContainer = transform.FindChild("ButtonContainer").GetComponent<UIContainer>();
        _levelUpButtonAnimation = transform.FindChild("ButtonContainer/LevelUpButton").GetComponent<UIAnimation>();
    }

    protected void OnChangeInvincibility(bool invicibilityStatus)
    {
        _isInvicible = invicibilityStatus;
    }

    /// <summary>
    /// A zero amount is ignored, so it never starts a ZenveLin sequence.
    /// </summary>
    protected void OnLevelRewardUpgrade(int zenveLin)
    {
        if (zenveLin != 0)
        {
            _playZenveLin = true;
            _zenveLinGift = zenveLin;
        }
    }

    private void LevelUpUpdated(bool mainPlayer, A2m.Server.LevelUpData levelUpData)
    {
        if (mainPlayer)
        {
            _levelUpData = levelUpData;
            _playLevelUp = true;
            if(_levelLabel != null)
            {
                // For level 7, the label reads the translated text, a space, 7, then " !".
                _levelLabel.SetText(string.Format("{0} {1} !", _level, LevelUpData.Level.ToString()));
            }

            Omniture.LogOmniture("mq.user.setMonkeyLevel", new object[] { levelUpData.Level });
        }

    }

    private void PlayLevelUp()
    {
        _mainContainer.SetDisplay(true);
        GameFlow.StateActEmote.SetEmoteChosen(AnimationEmote);

        // play music
        if (GameFlow.MusicController != null)
        {
            GameFlow.MusicController.PlayEventMusic("MU_Level_Up", MusicDefines.PlayingPriority.Lowest);
        }
        GameFlow.HUDWindow.PlayUISound("OnLevelUp");

        // play FX
        GameFlow.Player.GetComponent<AvatarSyncEventGenerator>().GenerateFXEvent(Fx, GameFlow.Player.transform.position.x, GameFlow.Player.transform.position.y, true);
        _levelUpLabelLabel.SetDisplay(true);
        // The label is shown and scaled here, and LabelFade then starts its flash.
        _levelUpLabelLabel.StartScaling(1, 1, 2, 0.5f, ScaleableObject.ScaleFromLocation.Center, true, true);
    }

    private void Update()
    {
        if (_waitingTime < Time.time)
        {
            switch (_currentState)
            {
                case UILevelUpState.Waiting:
                    // An eligible frame has a pending flag, no minigame, an input controller and
                    // unblocked input. At 60 fps, about 30 such frames in a row pass the 0.5 s
                    // threshold, and any ineligible frame resets the count to zero.
                    if ((_playLevelUp == true || _playZenveLin == true)
                        && GameFlow.IsInMinigame == false
                        && GameFlow.InputController != null
                        && GameFlow.InputController.IsInputBlocked() == false)
                        _unblockTime += Time.deltaTime;
                    else
                        _unblockTime = 0;    //  get back to default cause movement and menu openning is not an issue

                    if (_unblockTime > 0.5f)
                    {
                        // ResetParams calls ResetSequence, which clears _playLevelUp, so the flag
                        // is saved and restored around it. _playZenveLin is untouched by the
                        // reset.
                        bool pendingLevelUp = _playLevelUp;
                        ResetParams();
                        _playLevelUp = pendingLevelUp;
                        _currentState = UILevelUpState.WaitForAck;
                        GameFlow.InputController.BlockInput(true, this);
                        // The ack must arrive within 10 s, or WaitForAck proceeds anyway.
                        _unblockTimer = Time.time + 10;

                        // Clearing the mirror first means that only a fresh true notification, or
                        // the timeout, moves WaitForAck on.
                        _isInvicible = false;
                        GameGlobals.CharacterHandler.ChangeInvincibility(true);

                        // A pending ZenveLin reward is handled before the level-up. Each pass
                        // consumes one flag, so both can play one after the other.
                        _isPlayingLevelUp = !_playZenveLin;
                        // With both flags pending, the first pass plays ZenveLin and leaves
                        // _playLevelUp true. Once the sequence returns to Waiting, a second pass
                        // plays the level-up.
                        if (_playZenveLin)
                        {
                            _playZenveLin = false;
                        }
                        else
                        {
                            _playLevelUp = false;   // set this here as there is a gap between _playLevelUp = false & _currentState becoming WaitForAck because of blockage
                        }
                    }
                    break;

                case UILevelUpState.WaitForAck:
                    if (_isInvicible == true || Time.time > _unblockTimer)
                    {
                        // The flag is saved and restored around ResetSequence here for the same
                        // reason as in Waiting.
                        bool keepLevelUp = _playLevelUp;
                        ResetSequence();
                        _playLevelUp = keepLevelUp;
                        if (_isPlayingLevelUp == true)
                        {
                            _currentState = UILevelUpState.MonkeyAnim;
                        }
                        else
                        {
                            _currentState = UILevelUpState.OpenZenveLin;
                        }
                    }
                    break;

                case UILevelUpState.MonkeyAnim:
                    // Delays the LabelFade state by 3.8 s after the animation starts.
                    _waitingTime = Time.time + 3.8f;
                    PlayLevelUp();
                    _currentState = UILevelUpState.LabelFade;
                    break;

                case UILevelUpState.LabelFade:
                    _waitingTime = Time.time + 2;
                    _levelUpLabelLabel.SetDisplay(true);
                    _levelUpLabelLabel.StartFlashing(1, Color.white, new Color(1, 1, 1, 0), 2, true, false);
                    _currentState = UILevelUpState.WaitForMenu;
                    // Zero replaces the 2 s set above, so WaitForMenu runs on the next frame while
                    // the flash continues on its own.
                    _waitingTime = 0f;
                    _mainContainer.SetDisplay(false);
                    break;

                case UILevelUpState.OpenMenu:
                    // Retries every frame until no tutorial runs and no menu is open. Level data
                    // with no ZenveLin and no item skips the menu and goes straight to the grace
                    // period.
                    if (TutorialData.IsTutorialInProgress() == false && GameFlow.HUDWindow.IsMenuOpen() == false)
                    {
                        if (LevelUpData.ZenveLin == 0 && LevelUpData.ItemId == 0)
                        {
                            GameFlow.InputController.BlockInput(false, this);
                            _currentState = UILevelUpState.WaitGracePeriod;
                            _unblockTimer = Time.time + 3;
                        }
                        else
                        {
                            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.LevelUpMenu);
                            _currentState = UILevelUpState.WaitForMenu;
                        }
                    }
                    break;

                // Retried every frame until no tutorial runs and no menu is open.
                case UILevelUpState.OpenZenveLin:
                    _waitingTime = 0f;

                    _mainContainer.SetDisplay(false);
                    if (TutorialData.IsTutorialInProgress() == false && GameFlow.HUDWindow.IsMenuOpen() == false)
                    {
                        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.ZenveLin);
                        _currentState = UILevelUpState.WaitForMenu;
                    }
                    break;

                // This state does not wait for the menu to close. It releases input at once and
                // starts a 3 s grace period.
                case UILevelUpState.WaitForMenu:
                    GameFlow.InputController.BlockInput(false, this);
                    _currentState = UILevelUpState.WaitGracePeriod;
                    _unblockTimer = Time.time + 3;
                    break;    

                case UILevelUpState.WaitGracePeriod:
                    // Invincibility is turned off 3 s after input is released, and a 10 s deadline
                    // starts for its ack.
                    if (Time.time > _unblockTimer)
                    {
                        _currentState = UILevelUpState.WaitForEndAck;
                        GameGlobals.CharacterHandler.ChangeInvincibility(false);
                        _unblockTimer = Time.time + 10f;
                    }
                    break;

                case UILevelUpState.WaitForEndAck:
                    // The off request is repeated every 10 s until the mirror reports false.
                    if (Time.time > _unblockTimer)
                    {       // Just in case there is something wrong with the serveur/client communication, we force the state to be normal
                        GameGlobals.CharacterHandler.ChangeInvincibility(false);
                        _unblockTimer = Time.time + 10f;
                    }

                    if (_isInvicible == false)
                    {
                        _currentState = UILevelUpState.Waiting;
                    }
                    break;
            }

        }

        // The label is centred above the followed object, with 20 more to the left. A width of 200
        // gives an x offset of -120.
        if (_levelUpLabelContainer != null && _levelUpLabelContainer.GetDisplay())
        {
            _levelUpLabelContainer.SetObjectToFollow(GameFlow.Slave, new Vector3(0, 3, 0), new Vector2(-_levelUpLabelContainer.RenderWindow.WindowParams.width / 2 - 20, -_levelUpLabelContainer.RenderWindow.WindowParams.height + 40), new Vector2(0, 50));
        }
        if (_buttonContainer && _buttonContainer.GetDisplay())
        {
            // The button is centred horizontally and sits its own height above the anchor. A width
            // of 100 gives -50.
            _buttonContainer.SetObjectToFollow(GameFlow.Slave, new Vector3(0, 1.5f, 0), new Vector2(-_buttonContainer.RenderWindow.WindowParams.width / 2, -_buttonContainer.RenderWindow.WindowParams.height));
        }
    }

    /// <summary>
    /// Re-shows only what Hide itself hid, so unhiding never reveals a container the sequence had
    /// closed.
    /// </summary>
    public void Hide(bool hide)
    {
        if (hide && _mainContainer.GetDisplay() == true)
        {
            _hidden = true;
            _mainContainer.SetDisplay(false);
        }
        else if (!hide && _hidden == true)
        {
            _hidden = false;
            _mainContainer.SetDisplay(true);
        }
    }

    /// <summary>
    /// Only the "LevelUpMenu" name restarts the animation. Input blocking and invincibility are
    /// left as they are.
    /// </summary>
    public void TriggerSequence(string objName)
    {
        if (objName == "LevelUpMenu")
        {
            ResetSequence();
            _currentState = UILevelUpState.MonkeyAnim;
        }
    }



    /// <summary>
    /// Clears _playLevelUp, so any caller that must keep a pending level-up saves it first.
    /// </summary>
    private void ResetSequence()
    {
        _buttonContainer.SetDisplay(false);
        _levelUpButtonAnimation.ResetAnimation();
        _levelUpLabelLabel.SetAlpha(1);
        _waitingTime = 0;
        _unblockTime = 0;
        _playLevelUp = false;
        _levelUpLabelLabel.StopScaling();
        _levelUpLabelLabel.StopFlashing();
        _levelUpLabelLabel.SetScale(_initialLevelUpLabelScale);
        _levelUpLabelLabel.SetPosition(_initialLevelUpLabelPosition);
    }

    /// <summary>
    /// Hides the container, returns to Waiting and clears the sequence state. _playZenveLin is not
    /// reset.
    /// </summary>
    private void ResetParams()
    {
        _mainContainer.SetDisplay(false);
        _currentState = UILevelUpState.Waiting;
        ResetSequence();
    }

    private void OnDisable()
    {
    }

    /// <summary>
    /// Waiting is the only state with no sequence, input block or invincibility request in
    /// progress.
    /// </summary>
    public bool InAStableState()
    {
        return State == UILevelUpState.Waiting;
    }
}
