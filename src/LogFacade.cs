/*
 * Routes log calls to one static ILogger with per-level and per-context filtering. The short
 * overloads default to Context.Any and a null object context, then reach the four full methods.
 * error and warn always forward when a logger is set. info and debug also need logLevel to be low
 * enough and the context to be Any or enabled through setEnable.
 */
using System;

public class LogFacade
{
    /// <summary>
    /// Members run from 0 upward with no gaps, which the flag array indexing relies on. A member
    /// added here grows the array automatically because its size comes from GetNames, but explicit
    /// values that leave gaps would break the indexing.
    /// </summary>
    public enum Context
    {
	    None = 0,
	    Any,
	    AIStateMachine,
	    SceneBuilder,
	    SceneData,
	    WebConfigurationLoader,
	    ServerManager,
	    Configuration,
	    AssetBundleDownloadManager,
	    UILoading,
	    GoogleAnalytics,	
	    GameFlow,
	    Omniture,	
	    Plugins,
	    AssetBundleDownload,
	    PrefabLibrary,	
	    XMLBundleManager,
	    CustomizationGUI,
	    CharacterInfosManager,
	    UIOptionWindow,
	    ErrorMessagesXML,
	    SetupBatching,
	    AIStateTrollEntrance,
	    IceTrollOutroController,
	    InventoryManager,
	    HousingEditor,
	    GameFlowManager,
	    HUDWindow,
	    Helpers,
	    MeshCombineBuildProcessAndMenus,
	    AIStateTrollDeactivated,
	    LEData,
	    XMLExtractor,
	    SlashCommands,
	    SkinnedMeshCombiner,
	    TriggerCoopController,
	    IceTrailController,
	    AI_Behavior_Patrol,
	    AI_State,
	    Weather,
	    Breakable,
	    AIUtilities,
	    RoomManager,
	    Trigger,
	    Quest,
	    Idol,
	    Drake,
	    CollisionSolver,
	    Visibility,
    };

    /// <summary>
    /// Declaration order gives DEBUG &lt; INFO &lt; WARN &lt; ERROR, and the filters in info and
    /// debug compare with &lt;=.
    /// </summary>
    public enum Level
    {
	    DEBUG,
	    INFO,
	    WARN,
	    ERROR
    };

    /// <summary>
    /// Clears every flag in the shared static map, so creating a LogFacade disables any contexts
    /// enabled earlier through setEnable.
    /// </summary>
    public LogFacade()
    {
        foreach (Context ctx in Enum.GetValues(typeof(Context)))
        {
            _enabledContextMap[(int)ctx] = false;
        }
    }

    /// <summary>
    /// While this is null, every logging call is a no-op.
    /// </summary>
    protected static ILogger _logger = null;

    private static bool[] _enabledContextMap = new bool[System.Enum.GetNames(typeof(Context)).Length];

    /// <summary>
    /// With the default WARN, info and debug are dropped until setLogLevel lowers the level.
    /// </summary>
    protected static Level logLevel = Level.WARN;

    public static void setLogLevel(Level level)
    {
        logLevel = level;
    }

    public static void setLogger(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// A context cast from an int beyond the last member throws IndexOutOfRangeException.
    /// </summary>
    public static void setEnable(Context context, bool enable)
    {
        _enabledContextMap[(int)context] = enable;
    }

    public static void pluginLog(string str)
    {
        // Shown only when the level is DEBUG and setEnable(Context.Plugins, true) has been called.
        debug(Context.Plugins, str);
    }

    public static void error(string str, object objectContext)
    {
        error(Context.Any, str, objectContext);
    }

    public static void warn(string str, object objectContext)
    {
        warn(Context.Any, str, objectContext);
    }

    public static void info(string str, object objectContext)
    {
        info(Context.Any, str, objectContext);
    }

    public static void debug(string str, object objectContext)
    {
        debug(Context.Any, str, objectContext);
    }

    public static void error(string str)
    {
        error(Context.Any, str);
    }

    public static void warn(string str)
    {
        warn(Context.Any, str);
    }

    public static void info(string str)
    {
        info(Context.Any, str);
    }

    public static void debug(string str)
    {
        debug(Context.Any, str);
    }

    public static void error(Context context, string str)
    {
        error(context, str, null);
    }

    public static void warn(Context context, string str)
    {
        warn(context, str, null);
    }

    public static void info(Context context, string str)
    {
        info(context, str, null);
    }

    public static void debug(Context context, string str)
    {
        debug(context, str, null);
    }

    /// <summary>
    /// Neither context nor logLevel is checked, so errors are never filtered.
    /// </summary>
    public static void error(Context context, string str, object objectContext)
    {
        if(_logger != null)
        {
            _logger.error(str, objectContext);
        }
    }

    public static void warn(Context context, string str, object objectContext)
    {
        if (_logger != null)
        {
            _logger.warn(str, objectContext);
        }        
    }

    public static void info(Context context, string str, object objectContext) 
    {
        // Example: at WARN, WARN <= INFO is false and the message is dropped. After
        // setLogLevel(INFO), info passes, but debug still needs DEBUG.
        if (_logger != null && (logLevel <= Level.INFO))
        {
            // Context.Any bypasses the per-context flags.
            if (context == Context.Any || _enabledContextMap[(int)context])
            {
                _logger.info(str, objectContext);
            }
        }
    }

    public static void debug(Context context, string str, object objectContext)
    {
        if (_logger != null && (logLevel <= Level.DEBUG))
        {
            if (context == Context.Any || _enabledContextMap[(int)context])
            {
                _logger.debug(str, objectContext);
            }
        }        
    }    
}
