/*
 * Binds the login flow to an on-screen form. Awake takes the connection manager, and Start finds
 * the form's children, fills the user and host fields from Configuration, subscribes the server
 * manager to login completion and then runs the auto-login check. Each frame, Return or keypad
 * Enter starts OnLoginClick, which reads the fields through GrabNameAndServer. The connection
 * callbacks hide or restore the login button and icon and write status or errors into the message
 * label instead of raising events.
 */
using System;
using LitJson;
using A2m.Server;
using UnityEngine;

public class LoginGUI : Login
{
	private UIContainer _LoginScreen;
	private UIButton _LoginButton;
	private UILabel _loginIcon;

	private UILabel _uiErrorMessageArea;

	/// <summary>
	/// Awake is called before Start().
	/// </summary>
	protected override void Awake()
	{
		// Done in Awake so that _connManager is already set when Start calls AddDelegates.
		SetConnectionManagerHooks();
	}
	
	/// <summary>
	/// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
	/// </summary>
	protected override void Start()
	{
		GameFlow.EnableLoadingScreen(false, false);
		AddDelegates();
		_LoginScreen = GetComponent<UIContainer>();
		GameObject errorMessageArea = transform.FindChild("1_SelectionScreen/5_ErrorMessageArea").gameObject;
		_uiErrorMessageArea = errorMessageArea.GetComponent<UILabel>();
		GameObject loginButton = transform.FindChild("2_LoginButton").gameObject;
		_loginIcon = transform.FindChild("3_LoginIcon").GetComponent<UILabel>();

		if (loginButton != null)
		{
			_LoginButton = loginButton.GetComponent<UIButton>();
		}
		
		if (_LoginButton == null)
		{
			GameFlow.LogError("Could not find the LoginButton");
		}
		
		UITextField userNameTextArea = transform.FindChild("1_SelectionScreen/6_UserNameTextArea").GetComponent<UITextField>();
		UITextField hostTextArea = transform.FindChild("1_SelectionScreen/4_HostTextArea").GetComponent<UITextField>();
		// If during a DLC session, set the defaults to the last logged in username and host
		String defHost=Configuration.LoginHost;
		String defUser=Configuration.LoginUser;

		if(defUser != null)
			userNameTextArea.SetText(defUser);
		if(defHost != null)
			hostTextArea.SetText(defHost);

		// A stored sid overrides the user name with ".", which OnLoginClick turns into a login
		// with that sid.
		if(Configuration.LoginSid != null)
		{
			userNameTextArea.SetText(".");
		}
		
		OnLoginComplete += GameFlow.ServerManager.OnLoginComplete;	

		// Delayed Start Until Login Screen Is Up
		_processingLogin = true;
		// Setting the flag starts the base Update timeout, which measures from _loginStartTime;
		// this path does not set that time.
		ConfigureAndWaitForLogin();
	}
	
	/// <summary>
	/// Update is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// Support Main and Keypad Enter keys for Login
		if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
		{
			OnLoginClick();
		}
	}

	//On click
	protected override void GrabNameAndServer()
	{
		GameObject userNameTextArea = transform.FindChild("1_SelectionScreen/6_UserNameTextArea").gameObject;
		UITextField userNameTextField = userNameTextArea.GetComponent<UITextField>();
		// The name is stored untrimmed because OnLoginClick trims it; the field is then rewritten
		// in trimmed form.
		_monkeyName = userNameTextField.GetText();
		userNameTextField.SetText( userNameTextField.GetText().Trim() );
		
		GameObject hostTextArea = transform.FindChild("1_SelectionScreen/4_HostTextArea").gameObject;
		UITextField hostTextField = hostTextArea.GetComponent<UITextField>();
		_monkeyServer = hostTextField.GetText();
		
		// Clearing the stored error keeps an older failure from being appended to the next
		// disconnect message.
		GameGlobals.LastLoginError = null;     // return to select login screen
	}
	
	protected override void DisableLoginMechanism()
	{
		_LoginButton.SetDisplay(false);
		_loginIcon.SetDisplay(false);
	}

	protected override void ReportErrors( string errorMessage )
	{
		// Errors go to the label; OnErrorDelegate is not raised in this subclass.
		_uiErrorMessageArea.SetText( errorMessage );
	}
	
	protected override void OnLogin()		// Logically Connected to Shard ...join the lobby waiting for the join room event
	{
		GameFlow.SendAnalytics("MQStats.sfsConnection", "OnLogin", true);
		GameFlow.MarkUserEvent("LoginToJoinRoom");
		_monkeyName = GameGlobals.Connection.myUserName;  // Smart Fox May Return a Variant Name
		GameFlow.Log( string.Format("Logged in as {0} ...joining lobby", _monkeyName) );
		
		_uiErrorMessageArea.SetText( "Logged in as: " + _monkeyName );  // overwrite error not visible during lobby connection
	}

	//This is used to login to a game room
	protected override void OnJoinRoom()	// Joined Lobby...give SLInit control 
	{
		// Unlike the base version, this does not check or clear _processingLogin, so every room
		// join hides the screen and raises login completion.
		GameFlow.Log( "Joined room as: " + _monkeyName );
		
		_uiErrorMessageArea.SetText( "Joined room as: " + _monkeyName );   // overwrite error not visible during lobby connection
		_LoginScreen.SetDisplay(false);
		Superclass_OnLoginComplete(_monkeyName);
	}
	
	protected override void OnError(A2m.Server.Error error)
	{
		// The base call stores the error and clears _loggedIn before the button and icon are shown
		// again for a retry.
		base.OnError(error);
		_LoginButton.SetDisplay(true);
		_loginIcon.SetDisplay(true);
		GameFlow.SendAnalytics("MQStats.sfsConnection", "LoginGUI.OnError" + error.ToString(), true);
	}
	
	protected override void OnDisconnect()
	{
		GameFlow.Log( "Server has disconnected" );
		string errorMessage = "Server has disconnected.";
		if (!string.IsNullOrEmpty(GameGlobals.LastLoginError))
		{
			errorMessage += "  " + GameGlobals.LastLoginError;
		}
		// Shows the disconnect text with the last login error appended, then re-enables the login
		// controls.
		_uiErrorMessageArea.SetText(errorMessage);
		_loggedIn = false;
		_LoginButton.SetDisplay(true);
		_loginIcon.SetDisplay(true);
	}
}
