/*
 * Defines game error codes and routes error notifications to analytics reporting and the on-screen
 * warning window. A TNNWCode holds an error type, a two-digit number and a game phase (When). Its
 * TNN string is the type as one hex digit followed by the zero-padded number, and ToString appends
 * the phase. ErrorData adds display text, window style, a reset flag and debug info. Notifier
 * turns server errors, zone-control and warning messages, e-wallet failures and wake-from-sleep
 * events into ErrorData, choosing built-in or downloaded text in GetErrorFromCode; DispatchError
 * then stamps the current phase, swaps in sleep variants and hands the result to Omniture and
 * GameFlow.WarningMsg.
 */
using System;
using System.Collections.Generic;

using A2m.Diagnostics;
using A2m.Server;

using GameError;

namespace GameError
{
    // FORMAT: TNNW
    //
    // T - TYPE TABLE
    // 0  - Unknown
    // 1  - Connection
    // 2  - Asset (please only use this for 404 errors)
    // 3  - Service (server suppllied service, e.g. chat, friendlist)
    // 5  - Admin (zoneControl)
    // 6  - Users (behaviour dependent)
    //
    // NN - 11-99 ERROR NUMBERs - 2 digit unique number per individual errors
    // W  - WHEN table
    // 0 - Unknown
    // 1 - Config
    // 2 - Login
    // 3 - ChangeHost
    // 4 - Character Selection
    // 5 - Load
    // 6 - Play


    public class TNNWCode
    {
        public enum ErrorType
        {
            Unknown = 0,
            Connection = 1,
            Asset = 2,
            Service = 3,
            Admin = 5,
            User = 6
        }
		
        public enum When
        {
            Unknown = 0,
            Config = 1,
			Login = 2,
            ChangeHost = 3,
            CharSelect = 4,
            Load = 5,
			Play = 6
        }

        /// <summary>
        /// _when stays When.Unknown (0) unless set through W or an ErrorData constructor; the (T,
        /// NN) constructor leaves it untouched.
        /// </summary>
        protected ErrorType _type;
        protected When _when;

        public int _number;

        public TNNWCode(ErrorType T, int NN){
            _type = T;
            _number = NN;
        }

        /// <summary>
        /// Parses exactly three characters: the first as a hex digit for the type and the next two
        /// as a decimal number, so "312" gives Service and 12. Any other length, a null string or a
        /// non-digit ends in ArgumentException, because every parse failure is caught and turned
        /// into that one exception. W is not read from the string and stays Unknown.
        /// </summary>
        public TNNWCode(string code)
        {
            bool success = false;

            try
            {
                if (code.Length == 3)
                {
                    _type = (ErrorType)Convert.ToInt32(code.Substring(0, 1), 16);

                    int errorNumber = Convert.ToInt32(code.Substring(1, 2), 10);
                    // A two-character string such as "-5" parses to a negative value, which this
                    // range check rejects.
                    if (errorNumber >= 0 && errorNumber <= 99)
                    {
                        _number = errorNumber;

                        success = true;
                    }
                }
            }
            catch (Exception)
            {
                success = false;
            }

            if (!success)
            {
                throw new ArgumentException("Invalid TNN code " + code);                
            }
        }

        /// <summary>
        /// Decimal key used for downloaded messages: type times 100 plus the number, so Connection
        /// (1) with 23 gives 123. Types here are at most 6, so the hex digit in TNN reads the same
        /// and TNN "123" matches this form.
        /// </summary>
        public int Get3DigitForm(){
            return (((int)T * 100) + NN);
        }

        public ErrorType T
        {
            get { return _type; }
        }

        public int NN
        {
            get { return _number; }
        }

        public When W
        {
            get { return _when; }
            set { _when = value; }
        }

        public string TNN
        {
            get
            {
                return String.Format("{0:X1}{1:D2}", ((int)T), NN);
            }
        }

		/// <summary>
		/// Appends the phase as a hex digit, so TNN "123" with When.Play gives "1236".
		/// </summary>
		public override string ToString(){
			return String.Format("{0}{1:X1}", TNN, ((int)W));
        }
    }

    public class ErrorData : TNNWCode
    {
        public enum WindowType
        {
            None,
            Disconnection,
            TechnicalIssue,
            GeneralMessage,
        };

        private bool _reset;

		private string _debugInfo = string.Empty;
		private string _text = string.Empty;
        /// <summary>
        /// This initializer never survives, since every constructor chains to the six-argument one,
        /// which assigns _window.
        /// </summary>
        private WindowType _window = WindowType.GeneralMessage; 

        private bool _needToWaitForDownload;

        /// <summary>
        /// Uses WindowType.None and no reset.
        /// </summary>
        public ErrorData(TNNWCode code, When when, string text)
            : this(code.T, code.NN, when, WindowType.None, false, text)
        {
        }

        public ErrorData(TNNWCode code, WindowType windowType, bool reset, string text)	
            : this(code.T, code.NN, When.Unknown, windowType, reset, text)		
        {
        }

		public ErrorData(TNNWCode code, When when, WindowType windowType, bool reset, string text)		
			: this(code.T, code.NN, when, windowType, reset, text)
		{			
		}
		
		/// <summary>
		/// Rebuilds an error under a new code while keeping its phase, window, reset flag and text.
		/// DebugInfo and NeedToWaitForDownload are not carried over. ConvertToSleepError uses this
		/// to swap in the sleep codes.
		/// </summary>
		public ErrorData(TNNWCode code, ErrorData error) 
			: this(code.T, code.NN, error.W, error.WindowSkin, error.Reset, error.Text)
		{
		}

        public ErrorData(ErrorType type, int number, WindowType windowType, bool reset, string text)
            : this(type, number, When.Unknown, windowType, reset, text)
        {
        }

        public ErrorData(ErrorType type, int number, When when, WindowType windowType, bool reset, string text)
            : base(type, number)
        {
            _when = when;
            _text = text;
            _reset = reset;
            _window = windowType;
        }

        public string DebugInfo
        {
            get { return _debugInfo; }
            set { _debugInfo = value; }
        }

        public string Text
        {
            get { return _text; }
        }

        public WindowType WindowSkin
        {
            get { return _window; }
        }

        public bool Reset
        {
            get { return _reset; }
        }

        public bool NeedToWaitForDownload
        {
            get
            {
                return _needToWaitForDownload;
            }

            set
            {
                _needToWaitForDownload = value;
            }
        }
    }
}

/// <summary>
/// Each Notify overload ends in DispatchError, with GetErrorFromCode choosing the message text.
/// </summary>
public class Notifier
{
    /// <summary>
    /// Each server Error.Code is dispatched at most this many times over the Notifier's life,
    /// counted in _serverErrorCounts.
    /// </summary>
    private const int MAX_ERROR_REPORTS = 1;

    #region Disconnection Error Messages
    /// <summary>
    /// Built-in messages used before the downloadable error text arrives. GetErrorFromCode returns
    /// these very instances, so any W, DebugInfo or flag set on a returned message stays on the
    /// shared field.
    /// </summary>
    public static readonly ErrorData LOADING_TIMEOUT_ERROR = new ErrorData(Code.CONNECTION_LOADING_TIMEOUT, ErrorData.WindowType.Disconnection, true, "Unable to enter the World of Ook, please try again later.");
    public static readonly ErrorData CONNECTION_FAILED_ERROR = new ErrorData(Code.CONNECTION_CONNECT_REFUSED, ErrorData.WindowType.Disconnection, true, "Sorry, unable to access Ook. Please try again later.");
	public static readonly ErrorData SECURITY_PROBLEM_ERROR = new ErrorData(Code.CONNECTION_CONNECT_SECURITY, ErrorData.WindowType.Disconnection, true, "Sorry, unable to access Ook. Please try again later.");
	#endregion

	#region Technical Issue Error Messages
	public static readonly ErrorData CDN_UNAVAILABLE_ERROR = new ErrorData(Code.ASSET_CDN_UNAVAILABLE, ErrorData.WindowType.TechnicalIssue, true, "Due to a technical difficulty, the game is not available at this moment. Please try again later.");
	public static readonly ErrorData PUBLISH_CONFIGURATION_ERROR = new ErrorData(Code.ASSET_VERSION, ErrorData.WindowType.TechnicalIssue, true, "The publish configuration file or asset couldn't be loaded.");
	public static readonly ErrorData INVALID_BUNDLE_ERROR = new ErrorData(Code.ASSET_BUNDLE_INVALID, ErrorData.WindowType.TechnicalIssue, true, "Due to a technical difficulty please close the game, clear your browser cache and log-in again.");
	public static readonly ErrorData NOT_FOUND_404_ERROR = new ErrorData(Code.ASSET_BUNDLE_DOWNLOAD, ErrorData.WindowType.TechnicalIssue, true, "Due to a technical difficulty, a game asset could not be downloaded. Please try again later.");
	#endregion

	#region General Message Error Messages
	public static readonly ErrorData PLAYER_ALREADY_CONNECTED_ERROR = new ErrorData(Code.USER_LOGIN_AGAIN, ErrorData.WindowType.Disconnection, true, "You are logged in to DraraRex from another location. This session has ended.");
	#endregion
	
    /// <summary>
    /// Per server code, how many times Notify(Error) has seen it, including the occurrences it
    /// skipped.
    /// </summary>
    private Dictionary<Error.Code, int> _serverErrorCounts;
    /// <summary>
    /// Every code passed to Notify(Error), except DISCONNECT_SOCKET, must have an entry here;
    /// otherwise the indexer throws KeyNotFoundException.
    /// </summary>
    private Dictionary<Error.Code, TNNWCode> _serverMappedError;

    /// <summary>
    /// Maps an HTTP status to a game code for e-wallet failures. It starts empty, and any status
    /// without an entry falls back to the default e-wallet error.
    /// </summary>
    private Dictionary<int, TNNWCode> _eWalletMappedError;
	
	/// <summary>
	/// The current game phase. DispatchError stamps it into each error as W before reporting.
	/// </summary>
	private TNNWCode.When _when;
	
    public Notifier()
    {
        _serverErrorCounts = new Dictionary<Error.Code, int>();
        
        Dictionary<Error.Code, TNNWCode> map = new Dictionary<Error.Code, TNNWCode>();			
		
		map.Add(Error.Code.DISCONNECT, Code.CONNECTION_DISCONNECT);
		map.Add(Error.Code.DATA_BAD, Code.CONNECTION_UNKNOWN);
		
		map.Add(Error.Code.CONNECT_SECURITY, Code.CONNECTION_CONNECT_SECURITY);
		map.Add(Error.Code.CONNECT_REFUSED, Code.CONNECTION_CONNECT_REFUSED);
		map.Add(Error.Code.CONNECT_TIMEOUT, Code.CONNECTION_CONNECT_TIMEOUT);
		map.Add(Error.Code.CONNECT_UNKNOWN, Code.CONNECTION_CONNECT_EXCEPTION);
		map.Add(Error.Code.CONNECT_DNS, Code.CONNECTION_CONNECT_DNS);
		map.Add(Error.Code.CONNECT_ABORT, Code.CONNECTION_CONNECT_ABORT);              

        map.Add(Error.Code.READ_EMPTY, Code.CONNECTION_READ_MESSAGE);
		map.Add(Error.Code.READ_EXCEPTION, Code.CONNECTION_READ_EXCEPTION);
		map.Add(Error.Code.READ_DISPOSE, Code.CONNECTION_READ_DISPOSE);
		
		map.Add(Error.Code.WRITE_EMPTY, Code.CONNECTION_WRITE_MESSAGE);
		map.Add(Error.Code.WRITE_EXCEPTION, Code.CONNECTION_WRITE_EXCEPTION);

		map.Add(Error.Code.DISCONNECT_EXCEPTION, Code.CONNECTION_DISCONNECT_EXCEPTION);		
        _serverMappedError = map;

        _eWalletMappedError = new Dictionary<int, TNNWCode>();
    }

    public TNNWCode.When When
    {
        get { return _when; }
        set
        {
            Debug.Log("Omniture.When " + _when + "->" + value);
            _when = value;
        }
    }

	public void Start()
	{
		// Start must run before these events fire. OnApplicationQuit removes the same three
		// handlers.
		GameGlobals.WarningMessageHandler.OnWarningMessage += OnWarningMessage;
        GameGlobals.CashShopHandler.OnEwalletError += OnEwalletError;
        GameGlobals.PingHandler.OnAwake += OnSleepAwake;
	}
	
	public void OnApplicationQuit()
	{
		GameGlobals.WarningMessageHandler.OnWarningMessage -= OnWarningMessage;
        GameGlobals.CashShopHandler.OnEwalletError -= OnEwalletError;
        GameGlobals.PingHandler.OnAwake -= OnSleepAwake;
	}		

    /// <summary>
    /// When the ping handler reports a sleep, a disconnect becomes USER_SLEEP_DISCONNECT, any other
    /// connection error becomes USER_SLEEP_CONNECTION and asset errors become USER_SLEEP_ASSET.
    /// Other types, or no sleep, return the same object.
    /// </summary>
    private ErrorData ConvertToSleepError(ErrorData error)
    {           
        ErrorData returnedError = error;

        bool wasAsleep = GameGlobals.PingHandler.WasAsleep(60L, 30L);

        if (wasAsleep)
        {
            switch (error.T)
            {
                case TNNWCode.ErrorType.Connection:
                    // Compared by TNN string because these are distinct objects; the phase is not
                    // part of TNN.
                    if (error.TNN == Code.CONNECTION_DISCONNECT.TNN)
                    {
                        returnedError = new ErrorData(Code.USER_SLEEP_DISCONNECT, error);
                    }
                    else
                    {
                        returnedError = new ErrorData(Code.USER_SLEEP_CONNECTION, error);
                    }
                    break;
                case TNNWCode.ErrorType.Asset:
                    returnedError = new ErrorData(Code.USER_SLEEP_ASSET, error);
                    break;

            }
        }
        Debug.Log(string.Format("ConvertToSleepError wasAsleep={0} {1} -> {2}", wasAsleep, error, returnedError));
        return returnedError;
    }

    private void DispatchError(ErrorData error)
    {
        DispatchError(error, null);
    }

	/// <summary>
	/// errorOmniture is always reported to analytics. It is also shown when errorWarning is null;
	/// otherwise the player sees errorWarning. Each goes through ConvertToSleepError separately,
	/// after W is set, so the replacement copies the phase.
	/// </summary>
	private void DispatchError(ErrorData errorOmniture, ErrorData errorWarning)
	{
        // Dont push error if game is shutting down
        if (GameFlow.WarningMsg.IsShuttingDown) return;
		
		// Errors of type Unknown are dropped entirely: neither reported nor shown.
		if ( errorOmniture.T != TNNWCode.ErrorType.Unknown ) {
			// Mutates the passed object, which may be one of the shared static messages.
			errorOmniture.W = _when;
            
            ErrorData convertedError = ConvertToSleepError(errorOmniture);

			Omniture.ReportApplicationError(convertedError);
            if (errorWarning == null)
            {
                GameFlow.WarningMsg.InitializeWarningMsg(convertedError);
            }
            else
            {
                errorWarning.W = _when;
                GameFlow.WarningMsg.InitializeWarningMsg(ConvertToSleepError(errorWarning));
            }
        }			
	}
	
	/// <summary>
	/// Uses the text before the first space as a TNN code, so "521 Server restarting" uses "521".
	/// Returns true when the code was dispatched, or when the code is unparseable and the action is
	/// LEVEL_CLOSED in any case. A numeric but malformed code such as "1234" is logged as an error;
	/// non-numeric text is ignored silently.
	/// </summary>
	public bool ZoneControlNotify(string action, string message){
		string[] messages = message.Split(new char[]{' '}, 2);
		string TNN = messages[0];
		
		bool processed = false;
		
		try {
			Notify(new TNNWCode(TNN));
			processed = true;
		}
		catch (ArgumentException) {
			if (String.Compare(action, "LEVEL_CLOSED", true) == 0) {
				// Convert legacy zonecontrol messages into new format
				GameGlobals.Notifier.Notify(GameError.Code.ADMIN_LIVETOOLS_CLOSELEVEL);
				processed = true;
			}
			
			// int.Parse only tests whether the token is numeric; its value is discarded.
			try {
				int.Parse(TNN);
				UnityEngine.Debug.LogError("Invalid ZoneControl error number in " + message);
			}
			catch (FormatException){}
		}
		
		return processed;
	}

    /// <summary>
    /// Logs and returns false, instead of throwing, when code is not a valid three-character TNN.
    /// </summary>
    public bool DebugNotify(string code){
		try {
			Notify(new TNNWCode(code));
			return true;
		}
		catch (ArgumentException e) {
            Debug.Log("DebugNotify: " + e.Message);
			return false;
		}
    }		
	
	// INTERNAL NOTIFIERS
	public void Notify(ErrorData error)
	{
        DispatchError(error);
	}
	
	/// <summary>
	/// Appends to, rather than replaces, the DebugInfo of the looked-up message.
	/// </summary>
	public void Notify(TNNWCode code, string msg)
	{
		ErrorData errorMsg = GetErrorFromCode(code);

		errorMsg.DebugInfo += msg;
		Notify(errorMsg);
	}
	
	public void Notify(TNNWCode code)
	{
		ErrorData errorMsg = GetErrorFromCode(code);
		Notify(errorMsg);
	}
	
	/// <summary>
	/// Splits a decimal three-digit code, so 312 gives type 3 (Service) and number 12. The result
	/// carries no phase; DispatchError fills it in.
	/// </summary>
	public void Notify(int codeTNNInt)
	{
        TNNWCode.ErrorType type       = (TNNWCode.ErrorType)(codeTNNInt / 100);
        int                errorNumber = codeTNNInt % 100;

	    Notify(new TNNWCode(type, errorNumber));
	}

    // Specialized Notifiers
	public void Notify(Error error)
	{
        // DISCONNECT_SOCKET errors are ignored and never counted.
        if (error.ErrorCode != Error.Code.DISCONNECT_SOCKET)
        {
            int count = 0;

            // TryGetValue leaves count at 0 for a code not seen before.
            _serverErrorCounts.TryGetValue(error.ErrorCode, out count);

            if (count < MAX_ERROR_REPORTS)
            {
                TNNWCode code = _serverMappedError[error.ErrorCode];
                // serverError carries the raw server message and goes to analytics.
                // backgroundError is the player-facing text looked up for the mapped code.
                ErrorData serverError = new ErrorData(code, _when, ErrorData.WindowType.Disconnection, true, error.Message);
                ErrorData backgroundError = GetErrorFromCode(serverError);

                // Clears the flag on whatever GetErrorFromCode returned, which may be a shared
                // static message or a downloaded one.
                backgroundError.NeedToWaitForDownload = false;
                backgroundError.W = _when;

                DispatchError(serverError, backgroundError);
            }

            // Incremented even when the report was skipped, so with MAX_ERROR_REPORTS at 1 only
            // the first occurrence of each code is dispatched.
            _serverErrorCounts[error.ErrorCode] = count + 1;
        }
	}
	
	/// <summary>
	/// Matches by TNN only, ignoring the phase. Publish-configuration and CDN errors always use
	/// their built-in message. The other built-ins are used only until GameFlow.ErrorMessages has
	/// downloaded its table; after that, every code is looked up there.
	/// </summary>
	public ErrorData GetErrorFromCode(TNNWCode code)
	{
        ErrorData msg;
		
		// Reduce the number of user disconnects before ErrorMessages is download
		string TNN = code.TNN;
		if (TNN == PUBLISH_CONFIGURATION_ERROR.TNN)
		{
			msg = PUBLISH_CONFIGURATION_ERROR;
		}
		else if (TNN == CDN_UNAVAILABLE_ERROR.TNN)
		{
			msg = CDN_UNAVAILABLE_ERROR;
		}
		else if (TNN == INVALID_BUNDLE_ERROR.TNN && !GameFlow.ErrorMessages.ErrorMessageDownloaded)
		{
			msg = INVALID_BUNDLE_ERROR;
		}
		else if (TNN == NOT_FOUND_404_ERROR.TNN && !GameFlow.ErrorMessages.ErrorMessageDownloaded)
		{
			msg = NOT_FOUND_404_ERROR;
		}
		else if (TNN == CONNECTION_FAILED_ERROR.TNN && !GameFlow.ErrorMessages.ErrorMessageDownloaded)
		{
			msg = CONNECTION_FAILED_ERROR;
		}
		else if (TNN == SECURITY_PROBLEM_ERROR.TNN && !GameFlow.ErrorMessages.ErrorMessageDownloaded)
		{
			msg = SECURITY_PROBLEM_ERROR;
		}
		else if (TNN == LOADING_TIMEOUT_ERROR.TNN && !GameFlow.ErrorMessages.ErrorMessageDownloaded)
		{
			msg = LOADING_TIMEOUT_ERROR;
		}
		else if (TNN == PLAYER_ALREADY_CONNECTED_ERROR.TNN && !GameFlow.ErrorMessages.ErrorMessageDownloaded)
		{
			msg = PLAYER_ALREADY_CONNECTED_ERROR;
		}
		else
		{	
			// Looked up by decimal form, so TNN "123" becomes 123, and flagged as coming from the
			// downloaded table.
			msg = GameFlow.ErrorMessages.GetErrorMessage(code.Get3DigitForm());
            msg.NeedToWaitForDownload = true;
		}

		return msg;
	}

    public void OnSleepAwake(DateTime start, TimeSpan duration)
    {
        // Fires on every wake the ping handler reports.
        Notify(GetErrorFromCode(Code.USER_SLEEP_AWAKE));
    }

    public void OnWarningMessage(string msgID)
	{
		// Parsed before any comparison, so a non-numeric msgID throws FormatException here.
		int warningMsgIdAsInt = int.Parse(msgID);
		// Compared as strings, so msgID must match the TNN form exactly.
		if(msgID == Code.SERVICE_CHAT.TNN)
		{
			GameFlow.ChatManager.SetServerMessage(GameFlow.ErrorMessages.GetErrorMessage(warningMsgIdAsInt).Text, true);
		}
        else if (msgID == Code.SERVICE_EWALLET.TNN)
        {
            // Ewallet warnings are not shown here.
        }
        else
        {
            // Any other ID is treated as a decimal three-digit code and dispatched through the
            // global Notifier.
            GameGlobals.Notifier.Notify(warningMsgIdAsInt);
        }
	}

    public void OnEwalletError(int httpError)
    {
        if (_eWalletMappedError.ContainsKey(httpError))
        {
            Notify(_eWalletMappedError[httpError]);
        }
        else
        {
            Notify(Code.SERVICE_EWALLET_DEFAULT_ERROR);
        }
    }
}
