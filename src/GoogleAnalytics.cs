/*
 * Forwards tracking calls to a JavaScript function in the hosting web page through
 * Application.ExternalCall, tagging each event label with an environment suffix chosen from the
 * login host. CallGoogleAnalytics rewrites the label in args[0] and builds a _trackEvent array
 * string with convertArgsToJSON. It then makes the external call and optionally logs the
 * arguments, and LogGoogleAnalytics is the shortcut with logging on. The component itself only
 * moves its object under the permanent manager folder in Awake.
 */
using A2m.Server;
using UnityEngine;
using System.Text;
public class GoogleAnalytics : MonoBehaviour
{
    /// <summary>
    /// Name of the page-side JavaScript function; each call passes it either one string argument or
    /// none.
    /// </summary>
    private const string _GAfunctionName = "MQStats.gaq";

    private static bool _active = false;
    public static bool Active
    {
        get
        {
            return _active;
        }
    }

    /// <summary>
    /// Nothing in this class changes it, so a label without #Env always gets an underscore and an
    /// environment suffix.
    /// </summary>
    private static bool _appendEnvironmentID = true;

    public GoogleAnalytics()
    {
    }

    public void Awake()
    {
        gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
    }
	// Use this for initialization
	public void Start ()
	{
	}

    void OnApplicationQuit()
    {

    }

    void ApplicationStarted()
    {
        if (Active)
        {
        }
    }

    public static void LogGoogleAnalytics(params object[] args)
    {
        CallGoogleAnalytics(true, args);
    }

    /// <summary>
    /// When args is not null it needs at least four entries, read at indexes 0 to 3 below and in
    /// convertArgsToJSON: label, category, action and a numeric value.
    /// </summary>
    public static void CallGoogleAnalytics(bool isLogged, params object[] args)
    {
        bool activeRuntime = Active && !(GameFlow.AccessRights == UserAccessRight.CSR);
        activeRuntime = true;
        if (activeRuntime)
        {
            if (args != null)
            {
                string label = args[0].ToString();

                if (label.Contains("#Env"))
                {
                   
                    // The rewritten label is written back into args, so a caller that passes its
                    // own array sees the change. Login#Env keeps only the text before '#' plus the
                    // suffix, such as LoginLive, while a plain Login becomes Login_NA when no host
                    // substring matches.
                    args[0] = getEnvironment(label);
                }
                else if (_appendEnvironmentID)
                {
                    // append environment
                    args[0] = getEnvironment(label + "_");
                }
                string json = convertArgsToJSON(args);
                // The whole array string goes to the page function as a single argument.
                Application.ExternalCall(_GAfunctionName, json);
                LogFacade.debug(LogFacade.Context.GoogleAnalytics,
                "LDI:CallGoogleAnalytics host = " +  Configuration.LoginHost + " json = " + json + " = "
                + args[0] + " category=" + args[1] + " action=" + args[2] + " label " + args[3]  );           
            }
            else
            {
                Application.ExternalCall(_GAfunctionName);
            }
        }

        if (isLogged)
        {
            // Builds a comma-separated trace of the arguments after any label rewrite, writing
            // null entries as empty text.
            StringBuilder sb = new StringBuilder();
            if (args != null)
            {
                foreach (object arg in args)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(',');
                    }
                    sb.Append(arg != null ? arg.ToString() : string.Empty);
                }
            }
            LogFacade.debug(LogFacade.Context.GoogleAnalytics,
                string.Format("CallGoogleAnalytics[{2}]: {0}({1})", _GAfunctionName, sb, (activeRuntime) ? "Enabled" : "Disabled"));
        }
    }

    /// <summary>
    /// Keeps the text before the first '#' and appends Live, Dev, QA2, QA or NA, whichever host
    /// substring matches first. The checks run in that order, and NA covers any host that matches
    /// none of them.
    /// </summary>
    static string getEnvironment(string url)
    {

        string hostURL = Configuration.LoginHost;
        string setting = url.Split('#')[0];

        if (hostURL.Contains("livegame.example"))
        {
            setting = setting + "Live";
        }
        else if (hostURL.Contains("-d.melnomex"))
        {
            setting = setting + "Dev";
        }
        else if (hostURL.Contains("-019.1515.melnomex"))
        {
            setting = setting + "QA2";
        }
        else if (hostURL.Contains("-010.1515.melnomex") || hostURL.Contains("-009.1515.melnomex"))
        {
            setting = setting + "QA";
        }
        else
        {
            setting = setting + "NA";
        }

        return setting;
    }

    /// <summary>
    /// Produces a JavaScript array literal with single-quoted strings rather than strict JSON, for
    /// example ['_trackEvent','Login_NA','Menu','Open',3].
    /// </summary>
    static string convertArgsToJSON(params object[] args)
    {
        string json = string.Empty;
        if (args != null)
        {

            json = json + "[";
            json = json + "'_trackEvent',";
            json = json + "'" + args[0].ToString() + "',";
            json = json + "'" + args[1].ToString() + "',";
            json = json + "'" + args[2].ToString() + "'";
            if (args[3] != null)
            {
                float value = 0;
                
                // The fourth argument is added only when its text parses as a float, truncated to
                // int, so 3.9 gives 3 and a non-numeric value is left out.
                if(float.TryParse(args[3].ToString(),out value))
                {
                    json = json + "," + (int)value + "";
                }

            }

            json = json + "]";
        }
       
        return json;
    }
}
