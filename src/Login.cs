/*
 * A Unity component that logs a player in to the game server through the shared connection
 * manager. StartLogin reads the user and host from Configuration, takes the manager from
 * GameGlobals, hooks its login, error, disconnect and join-room events, and then, in sharder or
 * auto-login mode, calls OnLoginClick, which resolves the host and calls Login. A login counts as
 * complete only when the manager raises OnJoinRoom while _processingLogin is still set, and Update
 * gives up with a timeout notice once Configuration.NetworkTimeout passes. StartDLCLogin is a
 * separate synchronous path: it posts credentials to two HTTP JSON endpoints, flattens each reply
 * and stores the returned sid and host in Configuration.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Collections.Generic;
using A2m.Server;
using LitJson;
using UnityEngine;

public class Login : MonoBehaviour 
{
	public delegate void OnErrorCB(string err);
	public delegate void OnLoginCompleteCB(string loginName);
	/// <summary>
	/// Raised with the server-assigned name by OnJoinRoom, or by derived classes through
	/// Superclass_OnLoginComplete.
	/// </summary>
	public event OnLoginCompleteCB OnLoginComplete;
	/// <summary>
	/// Fed by ReportErrors, which OnLoginClick calls on every path, so subscribers also receive
	/// empty or null messages after a success or a logout.
	/// </summary>
	public event OnErrorCB OnErrorDelegate;

	/// <summary>
	/// Zone passed as the first argument of every Login call.
	/// </summary>
	public string ServerZone = "MonkeyQ";

	protected string _monkeyName = string.Empty;
	protected string _monkeyServer = string.Empty;
	protected string _monkeyPassword = string.Empty;
	protected string _serverErrorMessage = string.Empty;
	protected A2m.Server.ConnectionManager _connManager;
	protected bool _loggedIn = false;
	protected float _loginStartTime = 0.0f;
	/// <summary>
	/// Set by StartLogin and cleared either by OnJoinRoom or by the Update timeout, whichever comes
	/// first, so only one of them takes effect.
	/// </summary>
	protected bool _processingLogin = false;

	private bool gettingProperties = false;
	private bool settingProperties = false;
	/// <summary>
	/// Set by either fetch method on a WebException, after which both return null; StartDLCLogin
	/// resets it before its first request.
	/// </summary>
	private bool httpFailure = false; 

	/// <summary>
	/// Both collections are replaced on each OnJsonPropertiesReceived call, so after StartDLCLogin
	/// they hold only the shard reply.
	/// </summary>
	private List<Property> _properties = new List<Property>();
	private Dictionary<string, string> _propDict = new Dictionary<string, string>();
	private static string SEPARATOR = "[";
	private static string POST_ATTR = "attributes";
	private static string GetPropUrl;

	/// <summary>
	/// Milliseconds, used for both Timeout and ReadWriteTimeout by each fetch.
	/// </summary>
	private static int TIMEOUT_GET  = 5000;
	private static int TIMEOUT_POST = 10000;

	/// <summary>
	/// Lets derived classes raise OnLoginComplete, since C# only lets the declaring class invoke an
	/// event.
	/// </summary>
	protected void Superclass_OnLoginComplete( string loginName )
	{
		if( OnLoginComplete !=null )
			OnLoginComplete( loginName  );
	}

	/// <summary>
	/// Awake is called before Start().
	/// </summary>
	protected virtual void Awake()
	{

	}
	
	/// <summary>
	/// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
	/// </summary>
	protected virtual void Start()
	{
	}

	/// <summary>
	/// GrabNameAndSever on click
	/// </summary>
	protected virtual void GrabNameAndServer()
	{
	}

	protected virtual void DisableLoginMechanism()
	{

	}

	//This is used to hook up events to the proper connection manager
	protected virtual void SetConnectionManagerHooks()
	{
		_connManager = GameGlobals.ConnectionManager;
		// The raw host string set here is replaced by a resolved IP address in OnLoginClick.
		_connManager.socketHost = this._monkeyServer;
	}

	public void AddDelegates()
	{
		// Each handler is removed before it is added, so the repeated calls made by every
		// StartLogin leave one subscription per handler rather than stacking duplicates.
		_connManager.OnLogin -= this.OnLogin;
		_connManager.OnLogin      += this.OnLogin;
		_connManager.OnError -= this.OnError;
		_connManager.OnError      += this.OnError;
		_connManager.OnDisconnect -= this.OnDisconnect;
		_connManager.OnDisconnect += this.OnDisconnect;
		_connManager.OnJoinRoom -= this.OnJoinRoom;
		_connManager.OnJoinRoom   += this.OnJoinRoom;
	}

	protected virtual void OnDisable()
	{
		if( _connManager != null )
		{
			_connManager.OnLogin      -= this.OnLogin;
			_connManager.OnError      -= this.OnError;
			_connManager.OnDisconnect -= this.OnDisconnect;
			_connManager.OnJoinRoom   -= this.OnJoinRoom;
			// Dropping the reference means StartLogin must run again, which fetches the manager
			// through SetConnectionManagerHooks, before OnLoginClick can be used.
			_connManager = null;
		}
	}

	public void StartLogin()
	{
		_processingLogin = true;
		_loginStartTime = Time.time;
		// A missing user becomes ".", which OnLoginClick treats as a passkey login that uses
		// Configuration.LoginSid.
		_monkeyName = Configuration.LoginUser != null ? Configuration.LoginUser : ".";
		_monkeyServer = Configuration.LoginHost;

		SetConnectionManagerHooks();
		AddDelegates();

		// Must come after SetConnectionManagerHooks, because it writes the port on _connManager.
		ConfigureAndWaitForLogin();
	}

	public bool ValidateDLCLogin(string host, string username, string passkey) 
	{
		// Returns false only when both the passkey and the stored sid are null; otherwise it
		// returns true, and a non-null passkey that differs from the stored sid replaces it.
		if(passkey == null && Configuration.LoginSid == null)
		{
			return false;  // This means we're not logged in
		}
		else
		{
			if(Configuration.LoginSid != passkey && passkey != null)
			{
				// Configuration.LoginSid has the latest.
				Configuration.ApplyConfigurationLoginSID(passkey); // Update with the newest value 
			}
			return true;
		}
	}

	public bool StartDLCLogin(string host, string username, string password)
	{
		string json = string.Empty;
		bool ret = true;
		httpFailure = false;

		try
		{ 
			json = FetchSSOLoginInfo(host, username, password);

			if(json != null)
			{
				OnJsonPropertiesReceived(json);

				// The shard request needs uuid and authToken as leaf keys of the SSO reply; a
				// missing key, or a null shard reply, raises an exception that the general handler
				// below turns into false.
				json = FetchShardLoginInfo(host, username, _propDict["uuid"], _propDict["authToken"]);
				OnJsonPropertiesReceived(json);

				// The shard reply is also scanned as raw text, with each comma-separated fragment
				// checked for the two keys.
				string[] parms = json.Split(',');

				for(int i = 0; i < parms.Length; i++)
				{
					if(parms[i].Contains("login.sid"))
					{
						string[] mini = parms[i].Split(':');
						// For example, the fragment "login.sid":"abc"} splits on ':' into mini[1]
						// = "abc"}, which trims to abc. A configured LoginPasskey overrides the
						// server's value.
						string sid = mini[1].Trim(' ', '"', '{', '}', '\r', '\n', '\t');
						if(Configuration.LoginPasskey != null)
						{
					    	sid = Configuration.LoginPasskey;
						}
					
						Configuration.ApplyConfigurationLoginSID(sid);
					}
					else if(parms[i].Contains("login.host"))
					{
						string[] mini = parms[i].Split(':');
						// The host value carries its own colon, so "login.host":"srv:9339" splits
						// into three parts; rejoining parts 1 and 2 and stripping the quotes gives
						// srv:9339.
						string loginHost = mini[1] + ":" + mini[2];
						loginHost = loginHost.Replace("\"", string.Empty);
						Configuration.ApplyConfigurationLoginHost(loginHost);
					}
				}
			}
			else
			{
				httpFailure = true;
				ret = false;
			}
		}
		catch (System.Threading.ThreadAbortException tae)
		{
            // This path returns false without setting httpFailure.
            Debug.LogError(string.Format("Thread Abort Exception: {0}", tae));
			ret = false;
		}
		catch(Exception e)
		{
           	Debug.LogError(string.Format("Exception: {0}", e));
            httpFailure = true;
            gettingProperties = false;
			ret = false;
		}
        finally
        {
            // Clears the flag on every path, including the success path.
            gettingProperties = false;
        }

		return ret;
	}

    /// <summary>
    /// Walks the JSON tokens while tracking object depth. Depth-1 names are components, a depth-2
    /// name starts a new Property, depth-3 names pick a field, and depth-3 scalar values fill that
    /// field. For {"c":{"p":{"type":"System.Int32","value":"5"}}}, one Property is added when the
    /// innermost object closes: Component c, Name p, Type Int32, Value 5.
    /// </summary>
    private void OnJsonPropertiesReceived(string json)
    {
        var reader = new JsonReader(json);
        _properties = new List<Property>();
        _propDict = new Dictionary<string, string>();

        int depth = 0;
        string lastName = string.Empty;
        string lastComponent = string.Empty;
        var lastProp = new Property();
        lastProp.Name = string.Empty;

        while (reader.Read())
        {
            string token = reader.Token.ToString();
            // A null token value becomes an empty string.
            string value = reader.Value == null ? string.Empty : reader.Value.ToString();

            if (token == "ObjectStart")
            {
                depth++;
            }
            else if (token == "PropertyName")
            {
                if (depth == 1)
                {
                    lastName = value;
                }
                else if (depth == 2)
                {
                    lastProp = new Property();
                    lastProp.Component = lastName;
                    lastProp.Name = value;
                }
                else if (depth == 3)
                {
                    lastComponent = value;
                }
            }
            else if (token == "ObjectEnd")
            {
                if (depth == 3)
                {
                    _properties.Add(lastProp);
                }
                --depth;
            }
            else if (depth == 3)
            {
                // The key is the field name alone, so when several properties share a key such as
                // "value", the last one read wins.
                _propDict[lastComponent] = value;
                if (lastComponent == "type")
                {
                    lastProp.Type = System.Type.GetType(value);
                }
                else if (lastComponent == "value")
                {
                    // Relies on the property's "type" field having been read before its "value".
                    // The value is then normalised: "True" becomes "true", "3.0" becomes "3", ".5"
                    // becomes "0.5" and "-.5" becomes "-0.5".
                    if (lastProp.Type.ToString().Equals("System.Boolean"))
                        value = value.ToLower();
                    else if (value.EndsWith(".0"))
                        value = value.Substring(0, value.Length - 2);
                    else if (value.StartsWith("."))
                        value = "0" + value;
                    else if (value.StartsWith("-."))
                        value = "-0." + value.Substring(2);
                    lastProp.Value = value;
                    lastProp.EditValue = value;
                }
            }
        }
        gettingProperties = false;
    }

	/// <summary>
	/// Posts a form-encoded username and password, reads the reply in 8 KB chunks decoded as ASCII,
	/// and returns null when httpFailure is set. Exceptions from opening the request stream are
	/// outside the try and reach the caller.
	/// </summary>
	private string FetchSSOLoginInfo(string host, string username, string password)
	{
		string url =  "http://" + host + "/api/json/dlc/login ";
		StringBuilder json = new StringBuilder();
        byte[] buffer = new byte[8192];
		ASCIIEncoding encoding = new ASCIIEncoding();
		string parms = "username=" + Uri.EscapeDataString(username);
		parms += "&password="+ Uri.EscapeDataString(password);
		byte[] data = encoding.GetBytes(parms);

		HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(url);
		myReq.Method = "POST";
		myReq.ContentType ="application/x-www-form-urlencoded"; 
		myReq.ContentLength = data.Length;
		myReq.KeepAlive = false;
		myReq.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
		myReq.Timeout = TIMEOUT_GET;
		myReq.ReadWriteTimeout = TIMEOUT_GET;

		Stream reqstream = myReq.GetRequestStream();
		reqstream.Write(data, 0, data.Length);

		try
		{
			using (HttpWebResponse resp = (HttpWebResponse)myReq.GetResponse())
			{
				if (resp != null)
				{
					using(Stream stream = resp.GetResponseStream())
					{
						string tempString = null;
						int count = 0;

						do
						{
							// Read returns 0 at the end of the stream, which ends the loop.
							count = stream.Read(buffer, 0, buffer.Length);
							if (count != 0)
							{
								tempString = Encoding.ASCII.GetString(buffer, 0, count);
								json.Append(tempString);
							}
						}
						while (count > 0);
					}
				}

			}
		}
		catch(WebException wex)
		{
			Debug.LogWarning(wex);

			if (wex.Response != null)
			{
				wex.Response.Close();
			}

			httpFailure = true;
		}

		if (httpFailure)
		{
			return null;
		}
		return json.ToString();
	}

	/// <summary>
	/// Works the same way as FetchSSOLoginInfo but sends the username, uuid and authToken from the
	/// first reply.
	/// </summary>
	private string FetchShardLoginInfo(string host, 
		string username,
		string uuid,
		string authtoken)
	{
		string url =  "http://" + host + "/api/json/dlc/shard ";
		Debug.Log("LDI:SlashCommands.FetchShardLoginInfo username = " + username + " uuid " + uuid);
		StringBuilder json = new StringBuilder();
        byte[] buffer = new byte[8192];
		ASCIIEncoding encoding = new ASCIIEncoding();

		string parms = "username=" + Uri.EscapeDataString(username);
		parms += "&uuid=" + uuid;
		parms += "&authToken=" + authtoken;

		byte[] data = encoding.GetBytes(parms);

		HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(url);
		myReq.Method = "POST";
		myReq.ContentType ="application/x-www-form-urlencoded"; 
		myReq.ContentLength = data.Length;
		myReq.KeepAlive = false;
		myReq.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
		myReq.Timeout = TIMEOUT_GET;
		myReq.ReadWriteTimeout = TIMEOUT_GET;

		Stream reqstream = myReq.GetRequestStream();
		reqstream.Write(data, 0, data.Length);

		try
		{
			using (HttpWebResponse resp = (HttpWebResponse)myReq.GetResponse())
			{
				if (resp != null)
				{
					using(Stream stream = resp.GetResponseStream())
					{
						string tempString = null;
						int count = 0;

						do
						{
							count = stream.Read(buffer, 0, buffer.Length);
							if (count != 0)
							{
								tempString = Encoding.ASCII.GetString(buffer, 0, count);
								json.Append(tempString);
							}
						}
						while (count > 0);
					}
				}

			}
		}
		catch(WebException wex)
		{
			Debug.LogWarning(wex);

			if (wex.Response != null)
			{
				wex.Response.Close();
			}

			httpFailure = true;
		}

		if (httpFailure)
		{
			return null;
		}
		return json.ToString();
	}

	/// <summary>
	/// Update is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	protected virtual void Update()
	{
		// Compares seconds since StartLogin with NetworkTimeout. For example, a start at 10.0 with
		// a timeout of 30 notifies on the first frame after 40.0. Clearing the flag makes the
		// notice fire once and means a later OnJoinRoom no longer completes the login.
		if( _processingLogin )
		{
			var elapsedTime = Time.time - _loginStartTime;
			if( elapsedTime > Configuration.NetworkTimeout  )
			{
				_processingLogin = false;
				GameGlobals.Notifier.Notify( Notifier.LOADING_TIMEOUT_ERROR );
			}
		}
	}

	protected virtual void ConfigureAndWaitForLogin()
	{
		// Set before OnLoginClick runs, so a port written in the host string can still override it
		// there.
		_connManager.socketPort = Configuration.LoginPort;

		string sid = Configuration.LoginSid;
		if(sid != null)
		{
			// A stored sid becomes the password for a normal-name login.
			_monkeyPassword = sid;  // login with just sid for auto, joinme
		}
		
		// In any other mode nothing more happens here, and the login waits for another caller of
		// OnLoginClick.
		if(Configuration.IsSharder || Configuration.IsLoginAuto)
		{
			OnLoginClick();
		}
	}
	
	protected virtual void ReportErrors( string errorMessage )
	{
		if (OnErrorDelegate != null)
		{
			OnErrorDelegate(errorMessage);
		}
	}

	//This is on click, but not really tied to mouse clicks
	protected void OnLoginClick()
	{
		// The loading screen is hidden again below only when there is an error; on success it
		// stays up until the room join.
		GameFlow.EnableLoadingScreen(true, false);

		//Set the game error notifier to the login time before doing anything with the server
		GameGlobals.Notifier.When = GameError.TNNWCode.When.Login;
		
		GrabNameAndServer();
		
		string errorMessage = null;
		
		try
		{
			// Acts as a toggle: an already logged-in component logs out instead of logging in.
			if(_loggedIn)
			{
				_connManager.Logout();
			}
			else
			{
				try
				{
					string hostPart = _monkeyServer;
					string[] hostAndPort = _monkeyServer.Split(new Char[] {':'});
					if (hostAndPort.Length == 2)
					{
						hostPart = hostAndPort[0].Trim();
						// "srv:9339" gives host srv and port 9339. A port that fails to parse
						// writes 0 through the out parameter. With no colon, the port from
						// Configuration stays; with several colons, the whole string is kept as
						// the host.
						int.TryParse(hostAndPort[1].Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _connManager.socketPort);
					}
					GameGlobals.LoginHostPort = hostPart + ":" + _connManager.socketPort;

                    // Only the first resolved address is used. An unknown host surfaces as the
                    // SocketException handled below.
                    System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry( hostPart );
                    System.Net.IPAddress  address    = hostEntry.AddressList[0];
                    
                    _connManager.socketHost = string.Format("{0}", address);

					_connManager.useHttpTunnel = false;
		
					string trimmedName = _monkeyName.Trim();
					// A name starting with a dot is sent as the password with "." as the user. A
					// bare "." uses the stored sid when one exists.
					if (trimmedName.StartsWith("."))
					{
						string passKey = trimmedName; // When the name starts with a dot ... the server treats the string after the dot as the key
						if (trimmedName == "." && !string.IsNullOrEmpty(Configuration.LoginSid))
						{
							passKey = Configuration.LoginSid;
						}
						_connManager.Login(ServerZone, ".", passKey, A2m.Server.ConnectionManager.AuthType.Password);
					}
					else
					{
						_connManager.Login(ServerZone, trimmedName, _monkeyPassword, A2m.Server.ConnectionManager.AuthType.Password); 
					}
					// Set as soon as Login returns, before the server confirms. OnError and
					// OnDisconnect clear it again.
					_loggedIn = true;
					errorMessage = string.Empty;
					DisableLoginMechanism();
				}
				catch( A2m.Server.ConnectionManagerError e)
				{
					GameFlow.Log(e.Message); 
					errorMessage = e.Message;
					if (errorMessage.ToLower().Contains("must be numeric"))
					{
						errorMessage = "Server address must be numeric";
					}
				}
				catch( System.Net.Sockets.SocketException e)
				{
					GameFlow.Log(e.Message); 
					errorMessage = e.Message;
					if (errorMessage.ToLower().Contains("no such host"))
					{
						errorMessage = string.Format("Host '{0}' is unknown", _monkeyServer);
					}
				}
			}
		}
		catch( A2m.Server.ConnectionManagerError e)
		{
			errorMessage = e.Message;
		}
		
		if (!string.IsNullOrEmpty(errorMessage))
			GameFlow.EnableLoadingScreen(false, false);
		// Called on every path: with an empty string after a login, null after a logout, or the
		// error text.
		ReportErrors(errorMessage);
	}
	
	protected virtual void OnLogin()
	{
		//Cache the _monkeyName
		_monkeyName = GameGlobals.Connection.myUserName;
		GameFlow.Log( string.Format("Logged in as {0} ...joining lobby", _monkeyName) );	
	}
	
	protected virtual void OnJoinRoom()
	{
		// Only the lobby join that ends a login completes it; the level rooms joined later are the RoomManager's.
		if (!_processingLogin)
			return;
		_processingLogin = false;
		GameFlow.Log( "Joined room as: " + _monkeyName );

        if (OnLoginComplete != null)
			OnLoginComplete( _monkeyName );
	}
	
	protected virtual void OnError( A2m.Server.Error error )
	{
		GameFlow.Log( "Server error: " + error );
		
		string errorMessage = error.Message;		
		// Only this exact server text is reworded; every other message passes through unchanged.
		if (errorMessage == "This user name is already taken.")
		{
			errorMessage = "That name is already taken.";
		}
		
		//Stash the errorMessage for later, when we disconnect
		GameGlobals.LastLoginError = errorMessage;

		_loggedIn = false;		
		ReportErrors(errorMessage);
	}
	
	protected virtual void OnDisconnect()
	{
		GameFlow.Log( "Server has disconnected" );
		string errorMessage = "Server has disconnected.";
		if (!string.IsNullOrEmpty(GameGlobals.LastLoginError))
		{
			errorMessage += "  " + GameGlobals.LastLoginError;
		}
		// Clearing the flag makes the next OnLoginClick log in rather than out.
		_loggedIn = false;		
	}

    /// <summary>
    /// One leaf property read from a JSON reply. ToString joins Component, Name and EditValue with
    /// SEPARATOR, so c, p and 5 give "c[p[5"; Value and EditValue start out as the same string.
    /// </summary>
    public class Property
    {
        public string Component;
        public string Name;
        public Type Type;
        public string Value;
        public string EditValue;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Component);
            sb.Append(SEPARATOR);
            sb.Append(this.Name);
            sb.Append(SEPARATOR);
            sb.Append(this.EditValue);
            return sb.ToString();
        }
    }
}
