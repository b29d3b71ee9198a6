/*
 * Reports usage statistics to analytics functions on the hosting web page through
 * Application.ExternalCall in web player builds, and to the shared MQStats tracker in standalone
 * builds, with every report going through CallOmniture. Awake asks the page whether its MQStats
 * library is loaded, and only the page's callback to OnInitializationSuccess sets Active, which
 * gates the application-start and level-load reports. Start launches a coroutine that pushes
 * rounded ping and frame rate every few seconds, and it subscribes to character events to report
 * the monkey level once and banana earnings in batches. Callers must invoke OnLevelStartLoading
 * before OnLevelLoaded for the load time to be right. ReportApplicationError refreshes the
 * statistics, reports the error and sends debug logs, and it sends the fatal error on the first
 * call only.
 */
using System;
using System.Collections;
using System.Text;

using A2m.Server;


using UnityEngine;

using QualitySettings = UnityEngine.QualitySettings;

public class Omniture : MonoBehaviour
{
    /// <summary>
    /// Seconds between pushes in CollectStatisticsTask; it is read on each wait, so a change
    /// applies from the next tick.
    /// </summary>
    public static float StatisticsRefreshDelay = 5;

    /// <summary>
    /// Stays false when the page lacks the MQStats library, so the Active-gated reports never fire
    /// in that case.
    /// </summary>
    private static bool _active = false;
    public static bool Active
    {
        get
        {
            return _active;
        }
    }

    /// <summary>
    /// Time.time of the last OnLevelStartLoading; while it is still 0, OnLevelLoaded measures from
    /// startup.
    /// </summary>
    private static float _levelLoadStartTime = 0;

    /// <summary>
    /// Positive cash gains since the last bananasEarned report.
    /// </summary>
    private int _bananaEarnedCount = 0;
    /// <summary>
    /// Last known cash, used as the baseline for measuring the next gain.
    /// </summary>
    private int _bananaCurrentCount = 0;

    private bool _characterDataReceived = false;

    /// <summary>
    /// One-shot guard, so the analytics error and the fatal error go out only for the first
    /// reported error.
    /// </summary>
    private static bool hasSeenFatal = false;

    public static MQStats mqStats = new MQStats();

    public void Awake()
    {
        transform.parent = RoomManager.GetPermanentManagerFolder().transform;
        GameFlow.Log("Omniture.Awake()");
        // The page runs this script; if MQStats.applicationStarted is a function it sends
        // OnInitializationSuccess to a GameObject named Omniture, so this object must have that
        // name. The catch ignores errors, which leaves the component inactive.
        const string LIBS_ACCESSIBLE = "try {" +
                                       "    if( typeof(MQStats.applicationStarted) == \"function\" )" +
                                       "    {" +
                                       "        GetUnity().SendMessage(\"Omniture\", \"OnInitializationSuccess\", null);" +
                                       "   } " +
                                       "} catch(e) {}";
        Application.ExternalEval(LIBS_ACCESSIBLE);
    }

    /// <summary>
    /// Called by the page through SendMessage, not from C#.
    /// </summary>
    private void OnInitializationSuccess()
    {
        GameFlow.Log("Omniture initialized: javascript is accessible");
        _active = true;
        ApplicationStarted();
    }

    public void Start()
    {
        StartCoroutine(CollectStatisticsTask());

        // These handlers are removed again in OnApplicationQuit.
        GameGlobals.CharacterHandler.OnUpdateCash += OnUpdateCash;
        GameGlobals.CharacterHandler.OnCharacterData += OnCharacterData;
    }

    void OnApplicationQuit()
    {
        GameGlobals.CharacterHandler.OnUpdateCash -= OnUpdateCash;
        GameGlobals.CharacterHandler.OnCharacterData -= OnCharacterData;
    }

    // Application Events

    private void ApplicationStarted()
    {
        if (Active)
        {
            if (Configuration.IsWebPlayer)
            {
                // Seeds the page's frame rate and ping with 0 before the first statistics tick
                // replaces them.
                Application.ExternalCall("setFramerate", 0);
                Application.ExternalCall("setAvgPingTime", 0);
                Application.ExternalCall("setQuality",
                                         "QS_" + GameFlow.GetQualityLevel(QualitySettings.GetQualityLevel()));
            }

            LogOmniture("MQStats.applicationStarted", Configuration.LoginHost);

        }
    }

    // Level Events

    public static void OnLevelStartLoading()
    {
        _levelLoadStartTime = Time.time;
    }

    public static void OnLevelLoaded()
    {
        // Rounded to whole seconds with banker's rounding, e.g. a start at 12.0 and a load at 14.5
        // give 2.5, which rounds to 2.
        double loadTime = Math.Round(Time.time - _levelLoadStartTime);
        GameFlow.Log("Omniture.OnLevelLoaded(" + loadTime + ")");

        if (Active)
        {
            if (Configuration.IsWebPlayer)
            {
                Application.ExternalCall("setLevelLoadTime", loadTime);
            }
            // Spaces are removed from the level name before it is reported.
            LogOmniture("MQStats.enterLocation", GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.TribeName], GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.TribeId], GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserName], GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserId], GameFlow.InfoLevel.Tribe.ToString(), GameFlow.DisplayLevelName.Replace(" ", string.Empty));

            LogOmniture("mq.user.setGameZoneInfo", GameFlow.InfoLevel.Tribe.ToString(), GameFlow.DisplayLevelName.Replace(" ", string.Empty));
        }
    }

    //Application Error Events
    public static void ReportApplicationError(GameError.ErrorData errorData)
    {
        // Pushes fresh ping and frame rate first, so the page has current values when the error
        // arrives.
        UpdateStatistics();

        var errorCode = string.Format("{0}", errorData.ToString());

        LogOmniture("MQStats.applicationError", GameGlobals.LoginHostPort, GameFlow.DisplayLevelName, errorCode, errorData.Text);

        // The debug log goes out on every error, not only the first.
        SendDebugLog(errorCode);

        if (!hasSeenFatal)
        {
            hasSeenFatal = true;
            // need to report analytics error before sending fatal since
            // fatal error will eventually quit the game
            Analytics.Reporting.Error(errorData);
            SendFatalError();
        }
    }

    public static void SendDebugLog(string errorCode)
    {
        Debug.Log("Sending debug log");
        GameFlow.DebugToolsManager.StartCoroutine(
            GameFlow.DebugToolsManager.LogError(errorCode, GameFlow.DebugToolsManager.GetLogs()));
    }

    public static void SendFatalError()
    {
        Debug.Log("Sending fatal error tracking log");
        GameFlow.DebugToolsManager.StartCoroutine(GameFlow.DebugToolsManager.LogFatalError());
    }

    // Statistics Events

    private IEnumerator CollectStatisticsTask()
    {
        // Loops until the coroutine stops, as it does when the component is destroyed or its
        // object is deactivated.
        while (true)
        {
            yield return new WaitForSeconds(StatisticsRefreshDelay);
            UpdateStatistics();
        }
    }

    private static void UpdateStatistics()
    {
        var isLogged = false;

        // Average ping time
        var ping = GameGlobals.PingHandler.RoundTripMillis;
        // A negative round trip means no measurement yet, so nothing is reported.
        if (ping >= 0)
        {
            // Rounds to the nearest 10 ms: 87 gives 8.7, which becomes 9 and then 90; 85 gives
            // 8.5, which rounds to even 8 and then 80.
            var pO = Math.Round(ping / 10.0) * 10.0;
            mqStats.SetPing(pO);
            CallOmniture(isLogged, "setAvgPingTime", pO);
        }

        // Average frame rate
        if (GameFlow.DebugToolsManager.FrameRateMean > 0f)
        {
            var fO = Math.Round(GameFlow.DebugToolsManager.FrameRateMean);
            mqStats.SetFPS(fO);
            CallOmniture(isLogged, "setFramerate", fO);
        }
    }

    // Character Events

    private void OnCharacterData(int userId, SyncedPlayer player, CharacterLightData characterLightData, string levelName)
    {
        if (player != null)
        {
            if (!_characterDataReceived)
            {
                _characterDataReceived = true;
                // Sets the cash baseline, so only gains after this point count toward
                // bananasEarned.
                _bananaCurrentCount = GameGlobals.CharacterInfos.PlayerInfos.Character.Cash;

                var globalLevel = GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel;
                mqStats.SetMonkeyLevel(globalLevel);
                LogOmniture("mq.user.setMonkeyLevel", globalLevel);
            }
        }
    }

    private void OnUpdateCash(int cashAmount, int zenveLinAmount)
    {
        // Spending only moves the baseline and never lowers the count: from a baseline of 100,
        // cash 130 adds 30, cash 120 adds 0, and cash 145 adds 25 for a total of 55.
        _bananaEarnedCount += Mathf.Max(cashAmount - _bananaCurrentCount, 0);
        _bananaCurrentCount = cashAmount;

        if (_bananaEarnedCount >= 50)
        {
            // Reaching 55 triggers a report and the count resets to 0, so the 5 above the
            // threshold is dropped.
            _bananaEarnedCount = 0;
            LogOmniture("MQStats.bananasEarned", GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.TribeName], GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.TribeId], GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserName], GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserId], GameFlow.InfoLevel.Tribe.ToString(), GameFlow.DisplayLevelName.Replace(" ", string.Empty));
        }
    }

    // ----------------------------- Utilities ------------------------------

    public static void LogOmniture(string functionName, params object[] args)
    {
        CallOmniture(false, functionName, args);
    }

    private static void CallOmniture(bool isLogged, string functionName, params object[] args)
    {
        var enabled = true;

        if (enabled)
        {
            // args is null only when a caller passes an explicit null array, and then the function
            // is called with no arguments.
            if (args != null)
            {
                // The web player and standalone checks are independent, so both run if both flags
                // are set.
                if (Configuration.IsWebPlayer)
                {
                    Application.ExternalCall(functionName, args);
                }
                if (Configuration.IsStandalone)
                {
                    mqStats.track(functionName, ref args);
                }
            }
            else
            {
                if (Configuration.IsWebPlayer)
                {
                    Application.ExternalCall(functionName);
                }
                if (Configuration.IsStandalone)
                {
                    mqStats.track(functionName);
                }
            }
        }

        if (isLogged)
        {
            // Joins the arguments with commas, writing null ones as empty text.
            var sb_ = new StringBuilder();
            if (args != null)
            {
                foreach (var arg in args)
                {
                    if (sb_.Length > 0)
                        sb_.Append(',');
                    sb_.Append(arg != null ? arg.ToString() : string.Empty);
                }
            }
            // Keeps the periodic ping and frame-rate pushes out of the debug log.
            if (functionName != "setAvgPingTime" && functionName != "setFramerate")
            {
                LogFacade.debug(LogFacade.Context.Omniture, string.Format("CallOmniture[{2}]: {0}({1})", functionName, sb_,
                                                                           enabled ? "Enabled" : "Disabled"));
            }
        }
    }
}
