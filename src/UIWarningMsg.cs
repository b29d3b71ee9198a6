using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using A2m.Diagnostics;

[AddComponentMenu("UI/HUD/Windows/Others/UIWarningMsg")]
public class UIWarningMsg : MonoBehaviour
{
#region Variables
    
    public Texture2D Background;
    public List<Texture2D> OrangeButtonTexture = new List<Texture2D>(2);
    public List<Texture2D> YellowButtonTexture = new List<Texture2D>(2);

    float _warningTimer;
    float _warningTimeLimit = 30;
    UIContainer _mainContainer;
    UILabel _warningText;
    UIButton _exitButton;
    UILabel _yellowLabel;
    UILabel _orangeLabel;
    bool _resetRequired;
    bool _init = false;

    private Queue<GameError.ErrorData> _receivedErrorMessage = new Queue<GameError.ErrorData>();
    private string _lastErrorMessage = string.Empty;

#endregion

#region Life Cycle

    public bool IsShuttingDown 
    {
        get { return _resetRequired; }
    }

    /// <summary>
    /// Reparenting under the permanent UI folder keeps this popup alive across room changes, and it
    /// registers itself as the global warning window.
    /// </summary>
    void Awake()
    {
        gameObject.transform.parent = RoomManager.GetPermanentUIFolder().transform;

        GameFlow.WarningMsg = this;
    }
    // Use this for initialization
    void Start()
    {
        Init();
    }
    void Init()
    {
        if (!_init)
        {
            _mainContainer = GetComponent<UIContainer>();

            _warningText = transform.FindChild("Title").gameObject.GetComponent<UILabel>();
            _exitButton = transform.FindChild("Quit").gameObject.GetComponent<UIButton>();
            _yellowLabel = transform.FindChild("YellowBG").gameObject.GetComponent<UILabel>();
            _orangeLabel = transform.FindChild("OrangeBG").gameObject.GetComponent<UILabel>();

            _init = true;
        }
    }

    // Update is called once per frame
	void Update ()
    {
        // Queued errors are shown only after the error texts finish downloading, at most one per
        // frame, and through the notifier rather than this popup.
        if (GameFlow.ErrorMessages != null && GameFlow.ErrorMessages.ErrorMessageDownloaded)
        {
            if (_receivedErrorMessage.Count > 0)
            {
                GameError.ErrorData errorData = _receivedErrorMessage.Dequeue();
                _lastErrorMessage = errorData.Text;
                GameGlobals.Notifier.Notify(errorData.Get3DigitForm());

                _lastErrorMessage = string.Empty;
            }
        }

	    // A running timer means a reset-required popup is up; when it expires the client logs out
	    // and quits even if the user never clicks.
	    if (_warningTimer > 0)
	    {
	        _warningTimer -= Time.deltaTime;
	        if(_warningTimer <= 0)
                LogOut();
	    }
	}

#endregion

#region Public

    public void RemoveAfkWarning()
    {
    }

    /// <summary>
    /// Errors that arrive before the texts are downloaded are queued as general messages without
    /// reset, so a queued error never forces logout.
    /// </summary>
    public void InitializeWarningMsg(GameError.ErrorData error)
    {
        // in some cases, the warning msg won't exist yet (just wait a bit and call the function again)
        Init();

        if (!GameFlow.ErrorMessages.ErrorMessageDownloaded && error.NeedToWaitForDownload)
        {
            _receivedErrorMessage.Enqueue(new GameError.ErrorData(error.T, error.NN, GameGlobals.Notifier.When, GameError.ErrorData.WindowType.GeneralMessage, false, string.Empty));
        }
        else
        {
            _resetRequired = error.Reset;

            DisplayWarningPopup(error);

            // If the popup doesn't actually appear, this log followed by a set of corresponding server logs will help track it.
            // note that elsewhere the details of exceptions are filtered out, but it's useful here.
            UnityEngine.Debug.LogWarning("UIWarningMsg.InitializeWarningMsg: ErrorData(" + error.ToString() + "," + error.WindowSkin + "," + error.Reset + ",\"" + error.Text + "\", lastMsg=" + _lastErrorMessage);
        }
    }

    private void DisplayWarningPopup(GameError.ErrorData errorData)
    {
        //Need to format message: Message from Errors.tsv (" Code ") Error Number (" ") Debug Info
        var errorMsg = string.Format("{0} Code {1}.{2}", errorData.Text, errorData.ToString(), string.IsNullOrEmpty(errorData.DebugInfo) ? string.Empty : " " + errorData.DebugInfo);

        // Some issues with popup messages not appearing while the code runs through this function.
        // It may be that the state of UI elements isn't up to date at the time, so a log trace is left here.
        // Client logs User Message & Code later, as is server side. So no need to log those here.

        A2m.Diagnostics.Debug.Log("DisplayWarningPopup " + errorData.WindowSkin + " " + errorMsg + " " + errorData.Reset);

        _warningText.SetText(errorMsg);

        _exitButton.SetDisplay(true);
        _mainContainer.SetDisplay(true);
        _resetRequired = errorData.Reset;
        // Disconnection errors use the orange skin and everything else uses yellow; each texture
        // list needs at least two entries, hover then click.
        switch (errorData.WindowSkin)
        {
            case GameError.ErrorData.WindowType.Disconnection:
                _orangeLabel.SetDisplay(true);
                _exitButton.ChangeHoverBackground(OrangeButtonTexture[0]);
                _exitButton.FlashOnClick = OrangeButtonTexture[1]; 
                break;
            default:
                _yellowLabel.SetDisplay(true);
                _exitButton.ChangeHoverBackground(YellowButtonTexture[0]);
                _exitButton.FlashOnClick = YellowButtonTexture[1];
                break;
           
        }
        if (errorData.Reset)
        {
            // Only reset errors start the logout countdown, 30 seconds by default.
            _warningTimer = _warningTimeLimit;
            _mainContainer.Style.normal.background = Background;
        }
        else
        {
            _mainContainer.Style.normal.background = null;
        }
    }

    void QuitMenu()
    {
        _orangeLabel.SetDisplay(false);
        _yellowLabel.SetDisplay(false);
        _mainContainer.SetDisplay(false);
        GameFlow.Manager.RestartAFKTraking();
        // Stopping the timer here prevents a second logout from Update.
        _warningTimer = 0;
        if (_resetRequired) LogOut();
    }

    void ContactUs()
    {
        _orangeLabel.SetDisplay(false);
        _yellowLabel.SetDisplay(false);
        _mainContainer.SetDisplay(false);
        Application.OpenURL(Configuration.ContactUsUrl);
    }
    void LogOut()
    {
        GameGlobals.ConnectionManager.Logout();
        Application.Quit();
    }
#endregion


    public bool IsWarningMsgOnScreen()
    {
        // False before Init has run.
        return _mainContainer != null && _mainContainer.GetDisplay();
    }
}
