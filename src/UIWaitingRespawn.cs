/*
 * Runs the death and revive window. OnPlayerDead picks one of two paths: subscribers get the
 * revive button at once, while non-subscribers get a timed meter whose label width is animated
 * over WAITING_TIME seconds. For non-subscribers, Update turns that width back into the seconds
 * left and calls OnDeathTimerElapsed when the count reaches zero. That call shows the button with
 * the texture set chosen earlier and tells StateDead to wait for a revive answer. Revive,
 * PlayerWasHealed and a per-frame check that the player is alive again all close the window
 * through HideReviveUI.
 */
using A2m.Server;
using UnityEngine;
 
 
[AddComponentMenu("UI/HUD/Windows/Others/UIWaitingRespawn")]
public class UIWaitingRespawn : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Seconds a non-subscriber waits before the revive button appears; it is also the meter
    /// transition's duration.
    /// </summary>
    private const  float WAITING_TIME = 5f;
    private const float MEMBER_BUTTON_TEXT_OFFSET = 25f;
    /// <summary>
    /// Indexes into the two texture arrays, and COUNT sizes them, so each array holds three
    /// textures (normal, hover, click); ButtonMouseClick is implicitly 2.
    /// </summary>
    private enum TextureType : int
    {
        ButtonNormal = 0,
        ButtonMouseOver = 1,
        ButtonMouseClick,
        COUNT
    }
    public Texture2D[] NonMemberTexture = new Texture2D[(int)TextureType.COUNT];

    public Texture2D[] MemberTexture = new Texture2D[(int)TextureType.COUNT];

    public Color GrayColor;

    /// <summary>
    /// True only while the non-subscriber countdown runs; Update recomputes the timer only while it
    /// is set.
    /// </summary>
    private bool _increase = false;

    /// <summary>
    /// Full meter width captured in Awake; it is the reference for converting the current width
    /// back into seconds.
    /// </summary>
    private float _startWidth;
    private float _waitingTime;
    private float _currentTimer;

    private GameObject _waitingMeterOff;
    private Texture2D[] textureArrayInUse;
    private UIButton _reviveButton;
    private UIContainer _waitingRevive;
    private UILabel _buttonText;
    private UILabel _countDown;
    private UILabel _waitingLabel;
    private UITransitionHandler _waitingTransition;
    private Vector2 _windowOriginalSize;



    /// <summary>
    /// These hold localization keys until Awake replaces each one with the text that GetUIText
    /// returns through its out argument.
    /// </summary>
    private string _reviveMe = "UI_Revive_Me";
    private string _reviveIn = "UI_Revive_In";
    private string _second = "UI_SECOND";

    private string _reviveMember = "UI_Revive_Member";
    /// <summary>
    /// Awake overwrites this with the literal "Revive" instead of looking up the key.
    /// </summary>
    private string _reviveNotMember = "UI_Revive_Not_Member";

    #endregion

    #region Life Cycle

    void Awake()
    {
        _waitingRevive = transform.GetComponent<UIContainer>();
        // Each lookup depends on this child path existing in the prefab; a missing child makes the
        // chained call fail here.
        _waitingMeterOff = transform.FindChild("4_WaitingRespawnBar/WaitingMeterOff").gameObject;
        _countDown = transform.FindChild("2_Time").GetComponent<UILabel>();
        _reviveButton = transform.FindChild("4_WaitingRespawnBar/ReviveButton").GetComponent<UIButton>();
        _buttonText = transform.FindChild("4_WaitingRespawnBar/ButtonText").GetComponent<UILabel>();

        _waitingTransition = _waitingMeterOff.GetComponent<UITransitionHandler>();
        _waitingLabel = _waitingMeterOff.GetComponent<UILabel>();

        // Kept so the subscriber path can restore the window's scale.
        _windowOriginalSize = _waitingRevive.GetScale();
        _startWidth = _waitingLabel.RenderWindow.WindowParams.width;

        GameGlobals.LocalizationHandler.GetUIText(_reviveMe,out _reviveMe);
        GameGlobals.LocalizationHandler.GetUIText(_reviveIn,out _reviveIn);
        GameGlobals.LocalizationHandler.GetUIText(_second, out _second);

        GameGlobals.LocalizationHandler.GetUIText(_reviveMember, out _reviveMember);
        _reviveNotMember = "Revive";
    }

    void Update()
    {
        // Nothing below runs while the window is hidden, so the countdown and the alive check
        // pause then.
        if (_waitingRevive.GetDisplay())
        {
            if (_increase)
            {
                // Remaining seconds, rounded up. Example: with _startWidth 200, _waitingTime 5 and
                // a width of -100, the result is ceil(100*5/200) = ceil(2.5) = 3.
                _currentTimer = Mathf.Ceil((-_waitingLabel.RenderWindow.WindowParams.width * _waitingTime) / _startWidth);
                _countDown.Content.text = string.Format("{1} " + _second , _currentTimer, _reviveIn);
                
                

                // _increase is cleared before the callback so the button setup runs once per
                // countdown.
                if (_currentTimer <= 0)
                {
                    _increase = false;
                    OnDeathTimerElapsed();
                }
            }

            // Closes the window once the player is no longer dead, for example after being healed
            // by other means.
            if (GameFlow.PlayerStatus != null && !GameFlow.PlayerStatus.Dead())
                HideReviveUI();
        }
        
    }

    #endregion

    #region Callback

    /// <summary>
    /// Called when the character is dead.
    /// Display a button the player click to revive.
    /// </summary>
    private void OnDeathTimerElapsed()
    {
        // textureArrayInUse must already be set; OnPlayerDead assigns it in both branches before
        // this can run.
        _countDown.Content.text = string.Empty;
        _reviveButton.SetDisplay(true);
        _reviveButton.ChangeNormalBackground(textureArrayInUse[(int)TextureType.ButtonNormal]);
        _reviveButton.ChangeHoverBackground(textureArrayInUse[(int)TextureType.ButtonMouseOver]);
        _reviveButton.ChangeFlashOnClickBackground(textureArrayInUse[(int)TextureType.ButtonMouseClick]);
        // Dark label colour (50, 39, 39 out of 255) for the clickable button.
        _buttonText.Style.normal.textColor = new Color(50f / 255f, 39f / 255f, 39f / 255f,1);
        GameFlow.Player.GetComponent<StateDead>().WaitingReviveAnswer();

        _buttonText.SetText(_reviveMe);
        _buttonText.Style.font = GameFlow.TextProcessor.Fonts[4];
    }
    
    /// <summary>
    /// Called when player get killed.
    /// Initialize the UI and wait for the player to revive.
    /// </summary>
    public void OnPlayerDead()
    {
        // Subscriber path. OnDeathTimerElapsed runs first, and the lines after it then override
        // its label text, offset, font and colour with the member versions.
        if (GameFlow.Subscribe)
        {
            textureArrayInUse = MemberTexture;
            OnDeathTimerElapsed();
            _waitingRevive.SetScale(_windowOriginalSize);
            // With the wait at 0, HideReviveUI later resets _currentTimer to 0.
            _waitingTime = 0;
            _waitingLabel.RenderWindow.WindowParams.width = 0;
            _buttonText.Style.contentOffset = new Vector2(Vector2.zero.x + MEMBER_BUTTON_TEXT_OFFSET, Vector2.zero.y);
            _buttonText.SetText(_reviveMember);
            _buttonText.Style.font = GameFlow.TextProcessor.Fonts[4];
            _buttonText.Style.normal.textColor = GrayColor;
        }
        else
        {
            // Non-subscriber path: reset the meter, start its transition, and hide the button
            // until Update finds the timer at zero.
            _waitingTime = WAITING_TIME;
            _waitingLabel.RenderWindow.WindowParams.width = _startWidth;
            _waitingTransition.Duration = WAITING_TIME;
            _waitingTransition.SetScaleXTransition(_waitingLabel.RenderWindow.WindowParams.width, -1, 0);
            _increase = true;
            _buttonText.Style.normal.textColor =  GrayColor;
            _buttonText.Style.contentOffset = Vector2.zero;
            _buttonText.SetText(_reviveNotMember);
            _buttonText.Style.font = GameFlow.TextProcessor.Fonts[2];
            _reviveButton.SetDisplay(false);

            // Stored for OnDeathTimerElapsed, which runs later from Update.
            textureArrayInUse = NonMemberTexture;


            Omniture.LogOmniture("MQStats.trackInstantRevivePopup");
        }

        _waitingRevive.SetDisplay(true);
    }

    /// <summary>
    /// Called when player is healed.
    /// </summary>
    public void PlayerWasHealed()
    {
        HideReviveUI();
        // Besides hiding the window, the first party-member entry has its water timer reset, and
        // any running countdown is stopped.
        UIPartyMember player1 = GameFlow.HUDWindow.GroupParty.PartyMembers[0];
        _increase = false;
        player1.ResetWaterTimer();
    }

    /// <summary>
    /// Called when the player click the button.
    /// </summary>
    public void Revive()
    {
        HideReviveUI();
       
        if (GameFlow.RoomManager != null)
        {
            // The request carries the player's instance ID as a string. It is queued only when a
            // room manager exists; otherwise the window just closes.
            RequestRespawn_SyncEvent respawn = new RequestRespawn_SyncEvent(GameFlow.Player.GetInstanceID().ToString(), 0);
            GameFlow.RoomManager.PushEventInServerQueue(respawn);
        }
    }

    /// <summary>
    /// Set the display of the UI to false.
    /// </summary>
    public void HideReviveUI()
    {
        // _waitingRevive is set in Awake, so this check lets the method be called before then
        // without failing.
        if (_waitingRevive != null)
        {
            _waitingRevive.SetDisplay(false);
            // Puts the countdown value back to the last wait duration.
            _currentTimer = _waitingTime;
        }
    }

    #endregion

}
