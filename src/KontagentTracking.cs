/*
 * Configures the tracker from login data and configuration properties, then sends its one-time
 * user events and starts the keep-alive coroutine. Setup returns false without marking itself done
 * whenever a prerequisite is missing, so a later call can try again. Once it succeeds, isSetup
 * makes further calls return true at once.
 */
using UnityEngine;
using System;
using A2m.Server;

public class KontagentTracking : AbstractKontagentTracking
{
    public static readonly bool DEBUG_KONTAGENT = false;
    /// <summary>
    /// Only accounts created at or after this moment go through the first-login application-added
    /// check.
    /// </summary>
    private static DateTime APA_CUTOFF = new DateTime(2013, 10, 9, 14, 0, 0);
    /// <summary>
    /// Configuration keys Setup reads for the application-added event: the short tracking id sent
    /// with it, and the flag that marks a first login.
    /// </summary>
    public const string KEY_SHORT_TRACKING_ID = "analytics.trackingshortid";
    public const string KEY_FIRST_LOGIN = "analytics.firsttimelogin";

    /// <summary>
    /// Set only at the end of a complete Setup, so a finished setup does not start KeepAlive or
    /// resend the user info event.
    /// </summary>
    private bool isSetup;

    public KontagentTracking() : base(null)
    {
    }

    public KontagentTracking(MonoBehaviour del) : base(del)
    {
    }

    private void WebPlayerLog(string message)
    {
        if (!Configuration.IsWebPlayer) return;
        Debug.Log("Kontagent setup: " + message);
    }

    protected override bool Setup()
    {
        if (isSetup)
        {
            return true;
        }

        bool isDevClone = (Configuration.GetProperty("analytics.devclone") != null);
        // In the editor, setup goes on only when the analytics.devclone property exists.
        if (Application.isEditor && !isDevClone)
        {
            Debug.Log("non-devclone");
            return false;
        }
        // GameFlow.Manager becomes the MonoBehaviour that runs KeepAlive, replacing any host
        // passed to the constructor.
        del = GameFlow.Manager;
        if (del == null)
        {
            return false;
        }

        // The external parameters come from the server after a successful login; until then (a refused
        // login) there is nothing to set up, and the next call retries.
        string gender, birthday;
        if (!GameGlobals.SSOInfo.TryGetValue(CharacterInfoHandler.ExternalProperties.MALE_FEMALE, out gender) ||
            !GameGlobals.SSOInfo.TryGetValue(CharacterInfoHandler.ExternalProperties.BIRTH_DATE, out birthday))
        {
            return false;
        }

        DateTime dob;
        try
        {
            // A birthday that fails to parse falls back to the current time instead of stopping
            // setup.
            dob = DateTime.Parse(birthday);
        }
        catch
        {
            dob = DateTime.Now;
        }

        string baseUrl = Configuration.GetProperty("analytics.baseurl");
        string apiKey = Configuration.GetProperty("analytics.apikey");
        bool enabled = Configuration.GetProperty("analytics.enabled") == "true";
        string sessionId = Configuration.GetProperty("analytics.sessionId"); // from properties file    
        // The session id and account creation properties are each tried in camel case first, then
        // in lower case.
        if (string.IsNullOrEmpty(sessionId))
        {
            sessionId = Configuration.GetProperty("analytics.sessionid");
        }
        string accountCreated = Application.isEditor ? "2000-01-01" : Configuration.GetProperty("analytics.accountCreated");        //Hard-coding 2000 to avoid wasting time with pre-KTN exports
        if (string.IsNullOrEmpty(accountCreated))
        {
            accountCreated = Configuration.GetProperty("analytics.accountcreated");
            Debug.Log("Using lower case account created: '" + accountCreated + "'");

            // If both keys are empty, the fixed fallback date is used so the parse below has a
            // value.
            if (string.IsNullOrEmpty(accountCreated))
            {
                Debug.Log("Account created is still nul.. Defaulting to 2000-01-1 to fix bugs");
                accountCreated = "2000-01-01";
            }
        }

        Debug.Log("Account created is " + accountCreated + " " + accountCreated.Replace('T', ' '));
        DateTime dateAccountCreated;
        try
        {
            // The T between date and time is replaced by a space before parsing; if parsing fails,
            // the current time is used.
            dateAccountCreated = DateTime.Parse(accountCreated.Replace('T', ' '));
        }
        catch
        {
            Debug.Log("Defaulting account created date to now");
            dateAccountCreated = DateTime.Now;
        }

        Debug.Log("Pre-Kontagent configuration: " + baseUrl + " " + enabled + " " + sessionId);

        // Without a base URL and an API key there is nowhere to send events, so setup stops and
        // can retry later.
        if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(apiKey))
        {
            return false;
        }

        // These fields are set before the session id is parsed, so a bad session id leaves them
        // assigned while isSetup stays false.
        this.apiKey = apiKey;
        this.baseUrl = baseUrl;
        this.enabled = enabled;
        this.debug = true;

        Debug.Log("Kontagent configured: " + baseUrl + " " + enabled + " " + sessionId);
        try
        {
            // A missing or non-numeric session id makes ulong.Parse throw, and setup reports
            // failure.
            this.sessionId = ulong.Parse(sessionId);
        }
        catch
        {
            return false;
        }

        //Proceed with 'Application Added' attribution check
        if (dateAccountCreated.CompareTo(APA_CUTOFF) >= 0)
        {
            string isFirstLogin = Configuration.GetProperty(KEY_FIRST_LOGIN);
            // Only the text true, in any letter case, counts as a first login.
            bool firstLogin = (isFirstLogin != null && isFirstLogin.ToLower() == "true") ? true : false;

            if (firstLogin)
            {
                string shortId = Configuration.GetProperty(KEY_SHORT_TRACKING_ID);
                TrackApplicationAdd(shortId);
            }
            else
            {
                Debug.Log("Not first login. Skipping APA event");
            }
        }
        else
        {
            Debug.Log("Not sending apa event for existing user");
        }

        // Any gender value other than m or M is sent as 'f'.
        TrackUserInfo(dob, gender.ToLower() == "m" ? 'm' : 'f');
        del.StartCoroutine(KeepAlive());

        isSetup = true;

        return true;
    }
}
