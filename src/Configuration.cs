/*
 * Holds the game's settings as a flat string map sorted by key. The static constructor fills it
 * once per process, and typed accessors read it from then on. On web-player builds the map comes
 * from the page URL's query string. On desktop and editor builds it comes from a shared XML file,
 * then from an optional local XML file whose entries override it. PostLoadConfig then fills every
 * missing core key with a built-in default. Later, the ReloadPublishConfig coroutine can download
 * a published XML file and merge its properties and per-asset XML version records into the same
 * shared state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Xml;
using System.Globalization;

public static class Configuration
{
    /// <summary>
    /// Records which loader last succeeded. NONE means neither the query string nor any XML file
    /// produced settings, so IsConfigured stays false.
    /// </summary>
    private enum ConfigType {NONE, WEBPLAYER, EDITOR}
    private const string _publishConfigKey = "unity.game.publishconfig";
    private const string _virtualGoodPublishConfigKey = "unity.game.vgmt.publishconfig";
    private const string _editorConfigPath = "BuildConfig.xml";
    private const string _editorLocalConfigPath = "LocalBuildConfig.xml"; // This file won't be commited into source control, it's just here incase we want to overwrite
	/// <summary>
	/// PostLoadConfig joins this with ":" and the default port to build the "login.host" default,
	/// in the same "server:port" shape that LoginHost and LoginPort split.
	/// </summary>
	private const string _defaultLoginHost = "devserver-02.example";
    private const string _defaultLoginPort = "9339"; // dev default
    private const string _defaultAssetBundle = "http://devserver-05.example/Client/Bundles"; // dev default
    private const string _defaultAssetAudio = "http://devserver-05.example/Client/Audio";
    private const string _defaultLogoutUrl = "http://www.game.example/index";
    private const string _defaultContactUsUrl = "http://www.game.example/en/report-a-bug";
    private const string _defaultMySQLDataSource = "localhost";
    private const string _defaultMySQLUserName = "django";
    private const string _defaultMySQLPassword = "<mysql-password>";
    private const string _defaultMySQLDatabase = "django_tools";
    private const string _defaultToolsUrlBase = "http://devserver-05.example/tools";
    private const string _defaultBranchName = "Mainline";
    private const string _defaultJbossAssetsUrl = "http://apps.game.example";
    private const string _defaultAustrialianJbossAssetsUrl = "http://apps.game-au.example/";

    // the so-called new configuration 
    public static SortedDictionary<string, string> _properties = new SortedDictionary<string, string>();
    // key is virtual good assetname
    private static Dictionary<string, AssetInfo> _xmls = new Dictionary<string, AssetInfo>();

    /// <summary>
    /// DownloadRetryDelay and DownloadMaxNumRetries look up the delay and retry-count names. Both
    /// loaders lowercase property names, so a key read here must be lowercase to match.
    /// </summary>
    private static string ConfigurationRetryDelayVariableName = "drararex.unity.downloadretrydelay";
    private static string ConfigurationRetryMaxVariableName = "drararex.unity.downloadretriesmax";
    private static string ConfigurationFailureMaxVariableName = "drararex.unity.downloadfailuresmax";

    public static string PublishConfigKey { get { return _publishConfigKey; } }

    public static string VirtualGoodsPublishConfigKey { get { return _virtualGoodPublishConfigKey; } }

    /// <summary>
    /// Returns the live dictionary. ReloadPublishConfig only merges into it, so a reference taken
    /// early still sees later records.
    /// </summary>
    public static Dictionary<string, AssetInfo> Xmls { get { return _xmls; } }

    /// <summary>
    /// Becomes true only after one of the loaders has read at least some settings; defaults from
    /// PostLoadConfig alone do not count.
    /// </summary>
    public static bool IsConfigured { get { return _configType != ConfigType.NONE; } }

    public static bool IsFromWebPlayer { get { return _configType == ConfigType.WEBPLAYER; } }

    public static bool IsFromEditor { get { return _configType == ConfigType.EDITOR; } }

    /// <summary>
    /// A non-empty value here, together with a web-player load, is what makes IsSharder true.
    /// </summary>
    public static string LoginSid { get { return GetProperty("login.sid"); } }

    public static string ToolsUrlBase { get { return GetProperty ("tools.urlbase"); } }

    public static string LogoutUrl { get { return GetProperty ("logout.url"); } }

    public static string ContactUsUrl{ get { return GetProperty ("contactus.url"); } }

    /// <summary>
    /// Cache behind Username. It is filled from "login.user" on the first read, and once set a
    /// later change to that property is not seen.
    /// </summary>
    private static string _username = null;

    /// <summary>
    /// Starts as NONE. Only LoadWebPlayerConfig, LoadEditorConfig and LoadLocalEditorConfig change
    /// it, and the XML loaders change it only after a file yielded properties.
    /// </summary>
    private static ConfigType _configType = ConfigType.NONE;

    /// <summary>
    /// Each half comes from its property or else the matching default below. The halves are joined
    /// with no separator, so the host part must end with "/" for the result to be a well-formed
    /// address.
    /// </summary>
    public static string ChatAppAdress
    {
        get
        {
            string chatAppDetail, chatHostNameDetails;
            chatHostNameDetails = GetProperty("drararex.unity.url.crisp.host");
            if (chatHostNameDetails == null)
            {
                chatHostNameDetails = _chatHostName;
            }
            chatAppDetail = GetProperty("drararex.unity.url.crisp.app");
            if (chatAppDetail == null)
            {
                chatAppDetail = _chatAppName;
            }
            return chatHostNameDetails + chatAppDetail;
        }
    }
    /// <summary>
    /// Makes sure the service part ends with "=", so a value can be appended directly. For example
    /// "WordList?group" becomes "WordList?group=", and the result is the chat app address plus "/"
    /// plus that.
    /// </summary>
    public static string ChatWhiteListAddress
    {
        get
        {
            string whitelistDetail = GetProperty("drararex.unity.url.crisp.service.whitelist");
            if (whitelistDetail == null)
            {
                whitelistDetail = _chatWhiteListServiceName;
            }
            if (whitelistDetail[whitelistDetail.Length-1] != '=') whitelistDetail = whitelistDetail+"=";
            return ChatAppAdress + "/" + whitelistDetail;
        }
    }
       /// <summary>
       /// Uses the same host and app prefix as ChatAppAdress, followed by "/" and the phrase-check
       /// service name from its property or the default.
       /// </summary>
       public static string ChatPhraseCheckAddress
    {
        get
        {
            string phraseCheckDetail;
            phraseCheckDetail = GetProperty("drararex.unity.url.crisp.service.phrasecheck");
            if (phraseCheckDetail == null)
            {
                phraseCheckDetail = _chatPhraseCheckService;
            }
            return ChatAppAdress + "/" + phraseCheckDetail;
        }
    }
    /// <summary>
    /// These fallbacks apply only when the matching chat property is absent.
    /// </summary>
    private static string _chatHostName = "http://chat.game.example/";
    private static string _chatAppName  = "CrispAutoSuggestProxy";
    private static string _chatWhiteListServiceName = "WordList?group=";
    private static string _chatPhraseCheckService = "PhraseCheck";

    /// <summary>
    /// Runs once, before any member of the class is first used, and picks the settings source by
    /// platform. Web players parse the page URL. Desktop players and editors read the shared XML
    /// and then the local XML, so local entries win. Unknown platforms load nothing. In every case
    /// PostLoadConfig runs afterwards, so core keys such as "login.host" and "asset.bundle" always
    /// exist after construction.
    /// </summary>
    static Configuration()
    {
        LogFacade.debug(LogFacade.Context.Configuration, "================= static Configuration() IN =========================");
        switch (Application.platform)
        {
            case RuntimePlatform.OSXWebPlayer:
            case RuntimePlatform.WindowsWebPlayer:
                Debug.Log("Loading webplayer configuration");
                try
                {
                    // Uri.Query includes the leading "?", which Substring(1) drops before parsing.
                    // An empty query leaves the map untouched. A malformed page URL is caught and
                    // logged, and the flow still reaches PostLoadConfig.
                    Uri absoluteUri = new Uri(Application.absoluteURL);
                    string tempQuery = absoluteUri.Query;
                    if (!string.IsNullOrEmpty(tempQuery))
                    {
                        LogFacade.debug(LogFacade.Context.Configuration, "=== Configuration.cs: loading config: Query string in base URL");
                        LoadWebPlayerConfig(tempQuery.Substring(1));
                    }
                }
                catch (UriFormatException e)
                {
                    GameFlow.LogWarning("Error Web player: Application.srcValue '" + Application.srcValue + "': " + e.Message);
                }
                break;

            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.OSXEditor:
                Debug.Log("Loading standalone configuration");
                // Order matters here. LoadEditorConfig replaces the whole map with the shared
                // file's entries, and LoadLocalEditorConfig then merges on top, so a local file
                // can override any single key.
                LoadEditorConfig();
                LoadLocalEditorConfig();
                break;

            default:
                Debug.Log("Loading no configuration");
                GameFlow.LogWarning("Configuration loader: unknown Application.platform " + Application.platform);
                break;
        }
        PostLoadConfig();
        LogFacade.debug(LogFacade.Context.Configuration, "================= static Configuration() OUT =========================");

    }

    // Helpers for properties
    public static string ResolveOldPropertyNameFromNewName(string name)
    {
        // this switch is here to resolve solve compatibility issues when changing property keys
        switch (name)
        {
            // Maps new-style URL keys to the short legacy keys that this class reads, so a query
            // string using the new names still sets "asset.bundle", "asset.audio" and
            // "asset.jboss". Unknown names come back unchanged, which is how LoadWebPlayerConfig
            // tells that no alias applies.
            case "drararex.unity.url.graphic":
            return "asset.bundle";
            case "drararex.unity.url.audio":
            return "asset.audio";
            case "drararex.unity.url.jboss":
            return "asset.jboss";
        }

        return name;
    }

    /// <summary>
    /// The reverse mapping. It also covers the text, level and media keys, which have no
    /// counterpart in ResolveOldPropertyNameFromNewName. Unknown names are returned unchanged.
    /// </summary>
    public static string ResolveNewPropertyNameFromOldName(string name)
    {
        switch (name)
        {
            case "asset.bundle":
            return "drararex.unity.url.graphic";
            case "asset.audio":
            return "drararex.unity.url.audio";
            case "asset.xml":
            return "drararex.unity.url.text";
            case "asset.jboss":
            return "drararex.unity.url.jboss";
            case "asset.level":
            return "drararex.unity.url.level";
            case "asset.media":
            return "drararex.unity.url.media";
        }

        return name;
    }

    /// <summary>
    /// HTML form values are applied first, so a form-supplied host is in place before any default
    /// is considered. Each later check writes a default only when the key is absent, so values
    /// loaded from any source are never replaced here. The method ends by logging the whole map
    /// with secret values masked.
    /// </summary>
    public static void PostLoadConfig()
    {
        ApplyConfigurationFromHTMLForm();

        if (GetProperty("login.host") == null)
        {
            _properties["login.host"] = _defaultLoginHost + ":" + _defaultLoginPort;
        }
        if (GetProperty("login.auto") == null)
        {
            _properties["login.auto"] = "false";
        }
        if (GetProperty("login.character") == null)
        {
            _properties["login.character"] = "-1";
        }
        if (GetProperty("login.devuser") == null)
        {
            _properties["login.devuser"] = "None";
        }
        if (GetProperty("asset.bundle") == null)
        {
            _properties["asset.bundle"] = _defaultAssetBundle;
        }
        if (GetProperty("asset.audio") == null)
        {
            _properties["asset.audio"] = _defaultAssetAudio;
        }
        if (GetProperty("logout.url") == null)
        {
            _properties["logout.url"] = _defaultLogoutUrl;
        }
        if (GetProperty("contactus.url") == null)
        {
            _properties["contactus.url"] = _defaultContactUsUrl;
        }
        if (GetProperty("setting.quality") == null)
        {
            _properties["setting.quality"] = "-1";
        }
        if (GetProperty("mysql.datasource") == null)
        {
            _properties["mysql.datasource"] = _defaultMySQLDataSource;
        }
        if (GetProperty("mysql.username") == null)
        {
            _properties["mysql.username"] = _defaultMySQLUserName;
        }
        if (GetProperty("mysql.password") == null)
        {
            _properties["mysql.password"] = _defaultMySQLPassword;
        }
        if (GetProperty("mysql.database") == null)
        {
            _properties["mysql.database"] = _defaultMySQLDatabase;
        }
        if (GetProperty("tools.urlbase") == null)
        {
            _properties["tools.urlbase"] = _defaultToolsUrlBase;
        }
        if (GetProperty("branch.name") == null)
        {
            _properties["branch.name"] = _defaultBranchName;
        }
        if (GetProperty("asset.jboss") == null)
        {
            _properties["asset.jboss"] = _defaultJbossAssetsUrl;
        }

        DebugLogProperties();
    }


    /// <summary>
    /// Acts only when both form keys are present. It unescapes them into the login host and user,
    /// then forces auto-login with character "-1", overriding whatever those keys held. For example
    /// "srv%3A9339" becomes "srv:9339".
    /// </summary>
    private static void ApplyConfigurationFromHTMLForm()
    {
        if (GetProperty("htmlform.user") != null && GetProperty("htmlform.server") != null)
        {
            _properties["login.host"] = Uri.UnescapeDataString(GetProperty("htmlform.server"));
            _properties["login.user"] = Uri.UnescapeDataString(GetProperty("htmlform.user"));
            
            _properties["login.auto"] = "true";
            _properties["login.character"] = "-1";
        }
    }
    /// <summary>
    /// Used when initiallizing the game to  build to login enpoint.
    /// </summary>
    /// <param name="sid"></param>
    public static void ApplyConfigurationLoginSID(string sid)
    {
        // This setter and the two below overwrite unconditionally and can run after loading; no
        // defaults are reapplied afterwards.
        _properties["login.sid"] = sid;
    }

    public static void ApplyConfigurationLoginHost(string shost)
    {
        _properties["login.host"] = shost;
    }

    public static void ApplyConfigurationLoginPort(string port)
    {
        _properties["login.port"] = port;
    }

    /// <summary>
    /// Builds a single log line in sorted key order, each entry written as two spaces plus
    /// key=value.
    /// </summary>
    private static void DebugLogProperties()
    {
        string outputStr = "Configuration properties:";
        foreach (string pName in _properties.Keys)
        {
            outputStr += "  " + pName + "=" + LogValue(pName, _properties[pName]);
        }
        GameFlow.Log(outputStr);
    }

    // Hides secret property values when they are written to the log
    private static string LogValue(string key, string value)
    {
        // The match is exact and case-sensitive. It still catches these keys because both loaders
        // lowercase names before storing them.
        return (key == "login.pw" || key == "login.pk" || key == "mysql.password") ? "***" : value;
    }

    /// <summary>
    /// Produces the same alternating key&amp;value layout that LoadWebPlayerConfig parses, in
    /// sorted key order. For example {a=1, b=2} gives "?a&amp;1&amp;b&amp;2".
    /// </summary>
    public static string QueryStr
    {
        get
        {
            string retStr = "?";
            bool isFirst = true;
            foreach (string pName in _properties.Keys)
            {
                if (!isFirst)
                {
                    retStr += "&";
                }
                retStr += pName + "&" + _properties[pName] ;
                isFirst = false;
            }
            return retStr;
        }
    }



    /// <summary>
    /// Matches "true" case-insensitively. Any other value, or a missing key, gives false.
    /// IsFullScreen follows the same rule.
    /// </summary>
    public static bool IsLoginAuto { get{ return  GetProperty("login.auto") != null && (GetProperty("login.auto").ToLower() == "true"); } }
    public static bool IsFullScreen{  get { return GetProperty("login.fullscreen") != null && (GetProperty("login.fullscreen").ToLower() == "true"); } }
    public static string GetDevUser(){ string vay = GetProperty("login.devuser"); return vay; }
    /// <summary>
    /// Calls int.Parse on "login.character", which PostLoadConfig defaults to "-1". A non-numeric
    /// value throws to the caller.
    /// </summary>
    public static int AutoCharacterSelect(){ return int.Parse (GetProperty("login.character"));}  



    /// <summary>
    /// True for desktop players and for any other platform that is neither the editor nor a web
    /// player.
    /// </summary>
    public static bool IsStandalone { get { return (!UnityEngine.Application.isEditor && !UnityEngine.Application.isWebPlayer);}   }

    /// <summary>
    /// The cache workaround uses the same case-insensitive "true" test as IsLoginAuto.
    /// </summary>
    public static bool IsCacheWorkaroundEnabled { get { return GetProperty("drararex.unity.enablecacheworkaround") != null && GetProperty("drararex.unity.enablecacheworkaround").ToLower() == "true";}   }
    /// <summary>
    /// Presence alone enables clock-drift prediction, so any value, even "false", yields true.
    /// </summary>
    public static bool IsEnableClockDriftPrediction { get { return GetProperty("drararex.unity.enableclockdriftprediction") != null;}   }

    private static float _defaultNetworkTimeout = 120f;
    /// <summary>
    /// The value is parsed as an integer and then widened. "90" gives 90f, while "90.5" throws
    /// inside the try, is logged, and the default of 120 stays.
    /// </summary>
    public static float NetworkTimeout {
        get{ 
            float ret = _defaultNetworkTimeout;
            try
            {
                string val = GetProperty("drararex.unity.networktimeout");
                if (val != null) ret = int.Parse(val, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return ret;
        }
    }

    /// <summary>
    /// Follows the same pattern as NetworkTimeout with a default of 1. A value that will not parse
    /// is logged and 1 is returned.
    /// </summary>
    public static int UnityCacheVersion {
        get
        {
            int ret = 1;
            try
            {
                string val = GetProperty("game.cacheversion");
                if (val != null) ret = int.Parse(val, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return ret;
        }
    }

    /// <summary>
    /// Unlike IsLoginAuto, this comparison is case-sensitive, so "True" gives false. IsChatDisabled
    /// below behaves the same way.
    /// </summary>
    public static bool IsAssetLogged { get {  string assetLog = GetProperty("asset.log"); return (assetLog!=null && assetLog=="true"); }}

    public static bool IsChatDisabled
    {
        get
        {
            string chatDisable = GetProperty("chat.disable"); return (chatDisable != null && chatDisable == "true");
        }
    }

    // Project Related info
    public static string ProjectName{
        // Falls back to a fixed name only when "project.name" is absent. An empty value is
        // returned as it is.
        get
        {
            string projectName = GetProperty("project.name");
            if (projectName == null) {
                return "DraraRexGame";
            }
            return projectName;
        }
    } // project name used to build auth header, and as app name when reporting asset version.

    /// <summary>
    /// Prefabs use "asset.bundle" and audio uses "asset.audio". Levels, nav meshes and XML rewrite
    /// the bundle URL's "Bundles" or "bundles" segment, so ".../Client/Bundles" becomes
    /// ".../Client/Levels" for levels. Every result, including the empty string left for an
    /// unhandled type, goes through GetAbsoluteUrl.
    /// </summary>
    public static string GetBundleUrl(AssetInfo.TypeAsset typeAsset)
    {
        string url = string.Empty;

        switch (typeAsset)
        {
            case AssetInfo.TypeAsset.Prefab:
                url = GetProperty("asset.bundle");
                break;

            case AssetInfo.TypeAsset.Audio:
                url = GetProperty("asset.audio");
                break;

            case AssetInfo.TypeAsset.Level:
                url = GetProperty("asset.bundle");
                url = url.Replace("Bundles", "Levels");
                url = url.Replace("bundles", "Levels");
                break;
            case AssetInfo.TypeAsset.NavMesh:
                url = GetProperty("asset.bundle");
                url = url.Replace("Bundles", "NavMesh" );
                url = url.Replace("bundles", "NavMesh");
                break;
            case AssetInfo.TypeAsset.XML:
                url = GetProperty("asset.bundle");
                url = url.Replace("Bundles", "XML");
                url = url.Replace("bundles", "XML");
                break;
            // When "login.host" contains ".au", the fixed Australian URL wins over "asset.jboss".
            // The chosen value is stored in GameGlobals.JBossHostUrl before normalization, so that
            // global holds the raw string.
            case AssetInfo.TypeAsset.JbossServer:
                

                //Checking to see if we should point at au or com (only for australians)
                if (IsConnectingToAustralia())
                {
                    url = _defaultAustrialianJbossAssetsUrl;
                }
                else
                {
                    url = GetProperty("asset.jboss");
                }
                
                // We don't have other config for the host url, so we have to set it here as a static variable for other parts to use.
                GameGlobals.JBossHostUrl = url;
            break;

            default:
            GameFlow.LogError("GetBundleUrl(): unmanaged AssetInfo.TypeAsset: " + typeAsset.ToString());
            break;
        }

        return GetAbsoluteUrl(url);        
    }

    /// <summary>
    /// A plain substring test, so ".au" anywhere in the host counts, not only as a suffix. It
    /// relies on "login.host" being set, which PostLoadConfig ensures.
    /// </summary>
    private static bool IsConnectingToAustralia()
    {
        string hostUrl = Configuration.GetProperty("login.host");

        if (hostUrl.Contains(".au"))
        {
            return true;
        }

        return false;
    }
    // The only thing special about this is that we dont have to use this value at runtime, we can just use it for this XML
    public static string VirtualGoodsXMLPath
    {
        // Gives the same value as GetBundleUrl for the XML type, that is the bundle URL with its
        // bundles segment swapped for "XML".
        get { 
            string url = GetBundleUrl(AssetInfo.TypeAsset.XML);
            return url;
        }
    }


    /// <summary>
    /// Reading this property also updates GameGlobals.JBossHostUrl as a side effect of
    /// GetBundleUrl.
    /// </summary>
    public static string JbossServerPath
    {
        get 
        {
            return GetBundleUrl(AssetInfo.TypeAsset.JbossServer);
        }
    }

    /// <summary>
    /// Resolution runs in this order. An Australian host comes first and ignores the property. A
    /// missing or empty property then falls back to JbossServerPath, which also updates the other
    /// global. Otherwise the property is normalized by GetAbsoluteUrl. Every branch writes
    /// GameGlobals.LeaderBoardsHostUrl before returning.
    /// </summary>
    public static string LeaderBoardsDomain
    {
        get
        {
            string url = GetProperty("leaderboard.domain");

            if (IsConnectingToAustralia())
            {
                GameGlobals.LeaderBoardsHostUrl = _defaultAustrialianJbossAssetsUrl;
                return _defaultAustrialianJbossAssetsUrl;
            }

            if (url == null || url == String.Empty)
            {
                Debug.LogError("Could not find property leaderboard.domain. Defaulting to JbossServerPath");
                GameGlobals.LeaderBoardsHostUrl = JbossServerPath;
                return JbossServerPath;
            }

            GameGlobals.LeaderBoardsHostUrl = GetAbsoluteUrl(url);
            return GetAbsoluteUrl(url);
        }
    }
    // Disables versioning: sets query string value to current time to ensure that the asset is never in browser cache.
    public static bool DisableVersioning {
        // The match is case-insensitive, and a missing key means versioning stays on.
        get {
            string disableVersioning = GetProperty("asset.disableversioning");
            if (disableVersioning == null) return false;
            if (disableVersioning.ToLower() == "true") return true;
            return false;
        }
    }

    // Login and chatbox settings (never use old host/port properties)
    public static string LoginHost{   get{ string host = GetProperty("login.host"); 
            // Returns the part before the first ":", so "srv:9339" gives "srv". Returns null when
            // "login.host" is unset.
            if (host == null) return host; string[] hostsplit =host.Split (new char[]{':'}); return hostsplit[0]; } 
    }
    /// <summary>
    /// Takes the last ":" segment, so "srv:9340" gives 9340. "srv" or "srv:*" use the default dev
    /// port.
    /// </summary>
    public static int LoginPort {get{ string port = null; string host = GetProperty("login.host"); // login.host = server:port or server:* to select default dev port
            if (host!=null) { string[] hostsplit =host.Split (new char[]{':'}); if (hostsplit.Length == 1 || hostsplit[hostsplit.Length-1].Equals("*")) {port = _defaultLoginPort;} else {port = hostsplit[hostsplit.Length-1];} } 
            return int.Parse(port); 
        }
    }

    /// <summary>
    /// Logs the user name each time the property is read.
    /// </summary>
    public static string LoginUser{ get{ string user = GetProperty("login.user"); LogFacade.debug(LogFacade.Context.Configuration, "==== get LoginUser="+user); return user;
        } }
    public static string Username{
        get {
            if (_username == null) {
                _username = LoginUser;
            }
            return _username;
        }
        set {
            _username = value;
        }
    
    }


    /// <summary>
    /// Both secrets pass through LogValue, so the logged text is masked while the returned value is
    /// raw. LoginAuthToken returns this same passkey.
    /// </summary>
    public static string LoginPassword{ get{ string pw = GetProperty("login.pw"); LogFacade.debug(LogFacade.Context.Configuration, "==== get LoginPassword="+LogValue("login.pw", pw)); return pw; } }
    public static string LoginPasskey       { get{ string pk = GetProperty("login.pk"); LogFacade.debug(LogFacade.Context.Configuration, "==== get LoginUPasskey="+LogValue("login.pk", pk)); return pk; } }
    public static string LoginAuthToken     { get { return LoginPasskey; }}


    /// <summary>
    /// True if the game URL contains the local datasource constant ("localhost"), the page URL
    /// mentions a dev server, or the game runs in the editor. GameUrl always returns a string
    /// because it falls back to one built from LoginHost.
    /// </summary>
    public static bool IsOnDebugServer()
    {
        string gameurl = GameUrl;
        return gameurl.ToLower().Contains(_defaultMySQLDataSource) || UnityEngine.Application.absoluteURL.ToLower().Contains("devserver") || 
               UnityEngine.Application.isEditor ;
    }

    /// <summary>
    /// An explicit "game.url" wins. Otherwise the URL is built from LoginHost with a "/Game" path.
    /// </summary>
    public static string GameUrl
    {
        get { if (GetProperty("game.url") != null)
                return GetProperty("game.url");

            return "http://"+LoginHost+"/Game";
        }
    }

    /// <summary>
    /// Checks in priority order: the explicit media property, then the bundle URL with "Bundles" or
    /// "bundles" replaced by "media", then a path built from LoginHost. The last branch applies
    /// only when "asset.bundle" is missing.
    /// </summary>
    public static string MediaUrl
    {
        get
        {
            string url = GetProperty("asset.bundle");

            if (GetProperty("drararex.unity.url.media") != null )
                return GetProperty("drararex.unity.url.media");

            if (url != null)
            {
                string _url = url.Replace("Bundles", "media");
                _url = _url.Replace("bundles", "media");
                return _url;
            }

            return "http://"+LoginHost+"/media";
        }
    }

    public static string DomainName
    {
        get
        {
            string _url =  GetBundleUrl(AssetInfo.TypeAsset.Prefab);
            _url= _url.Replace("Bundles",  string.Empty);
            _url= _url.Replace("www.",  string.Empty);
            return _url;
        }
    }


    /// <summary>
    /// An explicit property wins. Otherwise the production or staging address is chosen by whether
    /// DomainName contains the production domain, so every other host, dev servers included, gets
    /// staging.
    /// </summary>
    public static string ZenveLinHubUrl
    {
        get
        {
            // Try getting this host from the URL property
            string _url = GetProperty("drararex.unity.url.zenvelin");

            if (_url != null)
            {
                return _url;
            }
            // Depending on the domain we are visiting, we directly color, and do stage / production
            if (DomainName.Contains("game.example"))
            {
                return "http://nc.game.example/get-zenvelin";
            }
            else
            {
                return "http://nc.game-staging.example/get-zenvelin";
            }
        }
    }

    /// <summary>
    /// Uses the same selection rule as ZenveLinHubUrl: the property first, then production or
    /// staging by domain.
    /// </summary>
    public static string MembershipUrl
    {
        get
        {
            // Try getting this host from the URL property
            string _url = GetProperty("drararex.unity.url.membership");

            if (_url != null)
            {
                return _url;
            }
            // Depending on the domain we are visiting, we directly color, and do stage / production
            if (DomainName.Contains("game.example"))
            {
                return "http://nc.game.example/membership";
            }
            else
            {
                return "http://nc.game-staging.example/membership";
            }
        }
    }

    /// <summary>
    /// The base url for the website.
    /// </summary>
    public static string WebsiteRootUrl
    {
        // There is no property override here; the choice is made purely from DomainName.
        get
        {
            // Depending on the domain we are visiting, we directly color, and do stage / production
            if (DomainName.Contains("game.example"))
            {
                return "http://www.game.example/";
            }
            else
            {
                return "http://www.game-staging.example/";
            }
        }
    }


    /// <summary>
    /// Both choices from WebsiteRootUrl end with "/", so the community path is appended directly.
    /// </summary>
    public static string MemberExitUrl
    {
        get
        {
            // Community page on website.
            return WebsiteRootUrl + "en/community";
        }
    }

    /// <summary>
    /// Non-members are sent to the membership address, which follows its property or the domain
    /// rule.
    /// </summary>
    public static string NonMemberExitUrl
    {
        get
        {
            return  MembershipUrl;
        }
    }

    /// <summary>
    /// True on a real web-player platform, or when "simulate.webplayer" is "true"
    /// (case-insensitive).
    /// </summary>
    public static bool IsWebPlayer {
        get {
            string simulateString = GetProperty("simulate.webplayer");
            return Application.platform == RuntimePlatform.OSXWebPlayer
            || Application.platform == RuntimePlatform.WindowsWebPlayer
            || (simulateString != null && simulateString.ToLower() == "true"); // this one is for when we try to simulate webplayer state in the editor
        }
    }


    /// <summary>
    /// IsFromWebPlayer reflects how the settings were loaded, not the platform. So
    /// "simulate.webplayer" does not make this true; only a real web-player load with a non-empty
    /// sid, or the sharder simulate flag, does.
    /// </summary>
    public static bool IsSharder {
        get {
            string simulateString = GetProperty("simulate.sharder");
            return (
                (IsFromWebPlayer && !string.IsNullOrEmpty(LoginSid)) || // this case is for previous sharder, when they were sending sid and more hardcoded token
                (simulateString != null && simulateString.ToLower() == "true") // this one is for when we try to simulate sharder state in the editor
                );
        }
    }


    // Added DownloadRetryDelay and DownloadMaxNumRetries
    public static float DownloadRetryDelay
    {
        // Parsed as a float with the invariant culture, so "1.5" means one and a half whatever the
        // machine's locale. A bad value is logged and 1.0 is kept.
        get
        {
            float retryDelay = 1.0f; 
            string retryDelayStr = GetProperty(ConfigurationRetryDelayVariableName);
            if (retryDelayStr != null)
            {
                try
                {
                    retryDelay = float.Parse(retryDelayStr, CultureInfo.InvariantCulture);
                }
                catch
                {
                    GameFlow.LogWarning("Could not parse drararex.unity.downloadretrydelay. default delay of 1 second will be used.");
                }
            }
            return retryDelay;
        }
    }

    /// <summary>
    /// Defaults to 10, and a bad value is logged while 10 is kept. ReloadPublishConfig re-reads
    /// this on every pass of its loop.
    /// </summary>
    public static int DownloadMaxNumRetries
    {
        get
        {
            int maxNumRetries = 10;
            string maxNumRetriesStr = GetProperty(ConfigurationRetryMaxVariableName);
            if (maxNumRetriesStr != null)
            {
                try
                {
                    maxNumRetries = int.Parse(maxNumRetriesStr, CultureInfo.InvariantCulture);
                }
                catch
                {
                    GameFlow.LogWarning("Could not parse drararex.unity.downloadretriesmax. default value of " + maxNumRetries + " will be used.");
                }
            }
            return maxNumRetries;
        }
    }

    /// <summary>
    /// Exact, case-sensitive match; a missing key gives false.
    /// </summary>
    public static bool OnGameClosePopup {
        get {
            return GetProperty("ongameclosepopup") == "true";
        }
    }


    /// <summary>
    /// The single lookup point. It returns null for missing keys, which every getter treats as
    /// unset, while an empty string counts as set.
    /// </summary>
    public static string GetProperty(string propertyName)
    {
        return _properties.ContainsKey(propertyName) ? _properties[propertyName] : null;
    }

    /// <summary>
    /// Splits on "&amp;" and takes the pieces in pairs as key then value, so
    /// "login.host&amp;srv:9339&amp;login.auto&amp;true" sets two entries, and an odd trailing
    /// piece is ignored. Keys are trimmed and lowercased; values are only trimmed. A new-style URL
    /// key is also stored under its legacy name. Calling this again only warns, then merges over
    /// the existing entries.
    /// </summary>
    public static void LoadWebPlayerConfig(string configData)
    {
        LogFacade.debug(LogFacade.Context.Configuration, "=== Configuring from WebPlayer");
        if (IsConfigured)
        {
            Debug.LogWarning("Configuration has already been configured.");
        }

        string[] parts = configData.Split(new char[] { '&' });
        for (int i = 0; i < parts.Length - 1; i += 2)
        {
            string key = parts[i].Trim().ToLowerInvariant();
            string value = parts[i + 1].Trim();
            _properties[key] = value;
            LogFacade.debug(LogFacade.Context.Configuration, "LoadWebPlayerConfig: setting property " + key+"="+LogValue(key, value));
            // do the resolution for necessary old env variable settings
            string oldKey = ResolveOldPropertyNameFromNewName(key);
            if (oldKey != key)
            {
                LogFacade.debug(LogFacade.Context.Configuration, "LoadWebPlayerConfig: setting property "+key+"->"+oldKey+"="+LogValue(key, value));
                _properties[oldKey] = value;
                
            }
        }

        _configType = ConfigType.WEBPLAYER;
    }

    /// <summary>
    /// Reads BuildConfig.xml from the Config folder under the data path. Because it is loaded with
    /// overwrite true, the file's properties replace the whole map. A missing file, or one that
    /// yields no properties, leaves everything untouched and the type unset.
    /// </summary>
    public static void LoadEditorConfig()
    {
        string editorPath = Path.GetFullPath(Path.Combine(Application.dataPath + "/Config/", _editorConfigPath));
        LogFacade.debug(LogFacade.Context.Configuration, "Configuring from " + editorPath);

        if (IsConfigured)
        {
            GameFlow.LogWarning("Configuration has already been configured.");
        }
        if (File.Exists(editorPath))
        {
            LogFacade.debug(LogFacade.Context.Configuration, "LoadEditorConfig File.Exists:" + editorPath + ")");
            if (LoadXmlFromFile(editorPath, true))
            {
                LogFacade.debug(LogFacade.Context.Configuration, "LoadXmlFromFile(" + editorPath + ") OK");
                // do the resolution for necessary old env variable settings
                if (GetProperty("asset.bundle") == null && GetProperty("assetbundles path") !=null)
                {
                    _properties["asset.bundle"] = GetProperty("assetbundles path");
                }

                _configType = ConfigType.EDITOR;
            }
        }

    }

    /// <summary>
    /// Looks one directory above the data folder, or in the MacOS folder under it on macOS players.
    /// It merges with overwrite false, so it only adds or replaces individual keys from the shared
    /// file.
    /// </summary>
    public static void LoadLocalEditorConfig()
    {
        Debug.Log("LoadLocalEditorConfig");
        string relativeEditorPath =  Application.dataPath + "/../";
        
        //If application runs on a mac, we change the editor path.
        if(Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("On a mac, using alternative path");
            relativeEditorPath = Application.dataPath + "/MacOS/";
        }

        string localConfigpath = Path.Combine(relativeEditorPath, _editorLocalConfigPath);

        string editorPath = Path.GetFullPath(localConfigpath);

        Debug.Log("Relative configuration file: " + localConfigpath);
        Debug.Log("LoadLocalEditorConfig File.Exists:" + editorPath + ")");

        if (File.Exists(editorPath))
        {
            LogFacade.debug(LogFacade.Context.Configuration, "LoadLocalEditorConfig File.Exists:" + editorPath + ")");
            if (LoadXmlFromFile(editorPath, false))
            {
                LogFacade.debug(LogFacade.Context.Configuration, "LoadXmlFromFile(" + editorPath + ") OK");
                _configType = ConfigType.EDITOR;
            }
        }
    }


    /// <summary>
    /// Virtual goods come from a sibling location formed by appending ".vgmt" to the bundle base,
    /// so ".../Bundles" becomes ".../Bundles.vgmt".
    /// </summary>
    public static string GetBundlesPath(AssetInfo.SourceAsset assetSource)
    {
        string path = GetProperty("asset.bundle");
        if (assetSource == AssetInfo.SourceAsset.VirtualGoods) {
                path += ".vgmt";
        }
        return path;
    }


    /// <summary>
    /// For example, version "items.unity3d" gives "&lt;bundles path&gt;/items.xml".
    /// </summary>
    private static string GetPublishConfigPath(string version, AssetInfo.SourceAsset assetSource)
    {
        return GetBundlesPath(assetSource) + "/" + version.Replace(".unity3d", ".xml");
    }

    /// <summary>
    /// A coroutine that downloads, parses, and on success merges properties and/or XML versions as
    /// requested, then stops. Each failed pass waits DownloadRetryDelay before the next one. After
    /// DownloadMaxNumRetries passes without success it notifies once: the CDN-unavailable error
    /// when the last pass's code matches it, and the publish configuration error otherwise.
    /// </summary>
    public static IEnumerator ReloadPublishConfig(string fname, bool updateprop, bool updateXMLVersions, AssetInfo.SourceAsset assetSource)
    {
        string path = GetPublishConfigPath(fname, assetSource);
        GameError.TNNWCode errCode = null;

        for (int i = 0; i < DownloadMaxNumRetries; i++)
        {
            if(i > 0) LogFacade.debug(LogFacade.Context.Configuration, "ReloadPublishConfig(" + path +"), retry "+i);

            //Assigning to null if the loading fails below
            SortedDictionary<string, string> properties = null; 
            Dictionary<string, AssetInfo> xmls = null;
            // Stays false, so both merges below keep existing entries that the downloaded file
            // does not mention.
            bool overwrite = false;
            WWW publishDownloader = new WWW(path);
            yield return publishDownloader;

            if (publishDownloader.error == null)
            {
                try {
                    if (GetDataFromPublishConfigurationStr(publishDownloader.text, assetSource, out properties, out xmls)) {
                        if (updateprop)
                            UpdateProperties(overwrite, properties);
                        if (updateXMLVersions)
                            UpdateXMLVersions(overwrite, xmls);
                        yield break;
                    }
                    else
                    {
                        Debug.LogError("Failed to parse " + path);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Error processing:" + path + e.Message);
                    errCode = Notifier.PUBLISH_CONFIGURATION_ERROR;
                }
                
            }
            else
            {
                Debug.LogError("Failed to download " + path + " error=" + publishDownloader.error);
                errCode = Notifier.PUBLISH_CONFIGURATION_ERROR;
            }
            // This download-derived code replaces whatever was set above, so the final
            // notification depends on its value from the last pass.
            errCode = AssetBundleDownload.GetDownloadErrorCode(publishDownloader.error);
            yield return new WaitForSeconds(DownloadRetryDelay);
        }
        if(errCode.TNN == Notifier.CDN_UNAVAILABLE_ERROR.TNN)
        {
            GameGlobals.Notifier.Notify(Notifier.CDN_UNAVAILABLE_ERROR);
        }
        else
        {
            GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
        }
    }

    /// <summary>
    /// Success needs both a "publish.asset_dictionary" property and at least one xml_version
    /// record. An empty string fails early with null outputs. Malformed XML throws from LoadXml up
    /// to the caller, where ReloadPublishConfig catches it and retries.
    /// </summary>
    public static bool GetDataFromPublishConfigurationStr(string publishConfStr, AssetInfo.SourceAsset assetSource,
                                                          out SortedDictionary<string, string> properties, out Dictionary<string, AssetInfo> xmls)
    {
        LogFacade.debug(LogFacade.Context.Configuration, "GetDataFromPublishConfigurationStr()");
        bool ret = false;

        properties = null;
        xmls = null;

        XmlDocument doc = GetXMLDocumentFromString(publishConfStr);

        if (doc == null)
        {
            return false;
        }

        GetPropertiesFromXmlDocument(doc, assetSource, out properties, out xmls);

        if (properties.ContainsKey("publish.asset_dictionary") && xmls != null && xmls.Count > 0)
        {
            ret = true;
        }
        return ret;
    }



    /// <summary>
    /// Comments, whitespace and processing instructions are skipped, and with both resolvers null
    /// no external entities or DTDs are fetched. A malformed file throws to the caller.
    /// </summary>
    private static XmlDocument GetXMLDocumentFromFile(string fname)
    {
        // Load file
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreComments = true;
        settings.IgnoreWhitespace = true;
        settings.IgnoreProcessingInstructions = true;
        settings.XmlResolver = null;
        XmlReader reader = XmlReader.Create(fname, settings);

        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(reader);

        return doc;
    }

    /// <summary>
    /// Empty or null input returns null; any other text is parsed directly by LoadXml.
    /// </summary>
    private static XmlDocument GetXMLDocumentFromString(string xmlString)
    {
        if (string.IsNullOrEmpty(xmlString))
        {
            return null;
        }
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreComments = true;
        settings.IgnoreWhitespace = true;
        settings.IgnoreProcessingInstructions = true;

        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;

        doc.LoadXml(xmlString);

        return doc;
    }


    /// <summary>
    /// Returns true only when at least one property was read, and in that case also fills
    /// GameGlobals.DevUser when it is still empty.
    /// </summary>
    private static bool LoadXmlFromFile(string fname, bool overwrite)
    {
        bool ret = false;

        XmlDocument doc = GetXMLDocumentFromFile(fname);
        if (doc == null)
        {
            return false;
        }

        SortedDictionary<string, string> properties = null;
        Dictionary<string, AssetInfo> xmls = null;
        GetPropertiesFromXmlDocument(doc, AssetInfo.SourceAsset.DraraRexGame, out properties, out xmls);


        if (properties != null && properties.Count > 0)
        {
            ret = true;
            UpdateProperties(overwrite, properties);

            if (GameGlobals.DevUser == string.Empty)
                GameGlobals.DevUser = GetDevUser();
        }

        return ret;
    }

    /// <summary>
    /// Takes the document's second top-level node as the container and reads each of its children.
    /// An "xml_version" child lists per-asset records; any other child is a name/value property.
    /// Both outputs are always non-null. Any exception is logged and stops reading, so entries read
    /// earlier are kept and later ones are lost.
    /// </summary>
    private static void GetPropertiesFromXmlDocument(XmlDocument doc, AssetInfo.SourceAsset assetSource,
                                                     out SortedDictionary<string, string> properties, out Dictionary<string, AssetInfo> xmls)
    {
        properties = new SortedDictionary<string,string>();
        xmls = new Dictionary<string, AssetInfo>();
        // Get properties of config
        try {
            XmlNode node = doc.FirstChild.NextSibling;
            XmlNodeList propertyNodes = node.ChildNodes;
            for (int i = 0; i < propertyNodes.Count; i++) {
                XmlNode pnode = propertyNodes[i];
                // Each record needs "name" and "version". Size defaults to 11 when it is absent or
                // not an integer, and language to uint.MaxValue when absent. A later record with
                // the same name replaces the earlier one.
                if (pnode.Name == "xml_version")                        // Modify if publish naming conventions change..
                {
                    // if we encounter xml_version instead update the XML's version only
                    XmlNodeList xmlversions = pnode.ChildNodes;
                    for (int j = 0; j < xmlversions.Count; j++) {
                        XmlAttributeCollection xmlAttributeCollection = xmlversions[j].Attributes;
                        XmlNode xmlAssetNameNode = xmlAttributeCollection.GetNamedItem("name");
                        XmlNode xmlAssetVersionNode = xmlAttributeCollection.GetNamedItem("version");
                        XmlNode xmlLanguageNode = xmlAttributeCollection.GetNamedItem("language");
                        XmlNode xmlSizeNode = xmlAttributeCollection.GetNamedItem("size");
                        if (xmlAssetNameNode != null && xmlAssetVersionNode != null) {
                            string assetName = xmlAssetNameNode.Value.Trim();
                            string assetVersion = xmlAssetVersionNode.Value.Trim();
                            int assetSize = 11;
                            if (xmlSizeNode != null)
                            {
                                try
                                {
                                    assetSize = System.Convert.ToInt32(xmlSizeNode.Value);
                                } catch(Exception e) { 
                                    GameFlow.Log(e.ToString());
                                }
                            }
                            uint lang = uint.MaxValue;
                            if (xmlLanguageNode != null) {
                                // For example "en-US" becomes "en_us" before the lookup by enum
                                // name. An unknown name is logged and mapped to the enum's none
                                // value.
                                string languageStr = xmlLanguageNode.Value.Trim().ToLowerInvariant().Replace("-","_");
                                try {
                                    lang =  (uint)(int)Enum.Parse(typeof(RFC1766Locales.LanguageCodes),languageStr);
                                }
                                catch(Exception e) {
                                    GameFlow.Log(e.ToString());
                                    lang = (uint)RFC1766Locales.LanguageCodes.none;
                                }
                            }
                            xmls[assetName] = new AssetInfo(assetName, AssetInfo.TypeAsset.XML, assetSize, lang, assetVersion, false, assetSource);
                        }
                    }
                }    
                
                else { // overwrite/update general property
                    XmlAttributeCollection xmlAttributeCollection = pnode.Attributes;
                    XmlNode namenode = xmlAttributeCollection.GetNamedItem("name");
                    XmlNode valuenode = xmlAttributeCollection.GetNamedItem("value");
                    // Names are trimmed and lowercased. A "value" attribute wins. Without one, no
                    // children stores an empty string, and exactly one child stores the text of
                    // that child's first child, so <p name="k"><v>abc</v></p> gives "abc". Two or
                    // more children leave the key unset, and entries without a name are skipped.
                    if (namenode != null) {
                        string propertyName = namenode.Value.Trim().ToLowerInvariant();
                        if (valuenode != null)
                            properties[propertyName] = valuenode.Value.Trim();
                        else { // search for inner nodes
                            int childrencount = propertyNodes[i].ChildNodes.Count;
                            if (childrencount == 0) {
                                properties[propertyName] = string.Empty; // still set in case of overwriting/different properties
                                continue;
                            }

                            if (childrencount == 1) 
                            { 
                                properties[propertyName] = propertyNodes[i].FirstChild.FirstChild.Value.Trim(); 
                            }
                        }
                    }
                }
            }
        } catch (Exception e) {
            Debug.LogError("Could not load config file " + e.Message);
        }
    }

    /// <summary>
    /// With overwrite, the caller's dictionary instance itself becomes the store. Otherwise each
    /// incoming key adds or replaces a single entry. Either way GameGlobals.DevUser is filled from
    /// "login.devuser" if it is still empty.
    /// </summary>
    public static void UpdateProperties(bool overwrite, SortedDictionary<string, string> properties)
    {
        if (overwrite || _properties == null)
            _properties = properties;
        else
        {
            foreach (KeyValuePair<string, string> pair in properties)
            {
                _properties[pair.Key] = pair.Value;
            }
        }

        if (GameGlobals.DevUser == string.Empty)
            GameGlobals.DevUser = GetDevUser();

    }

    /// <summary>
    /// Works the same way as UpdateProperties, but for XML version records keyed by asset name.
    /// </summary>
    private static void UpdateXMLVersions(bool overwrite, Dictionary<string,AssetInfo> xmls) {
        if (overwrite || _xmls == null)
            _xmls = xmls;
        else {
            foreach (var pair in xmls) {
                _xmls[pair.Key] = pair.Value;
            }
        }
   }

    /// <summary>
    /// Normalizes through Uri.AbsoluteUri, which for example escapes spaces as "%20". Relative or
    /// malformed input is logged and returned unchanged.
    /// </summary>
    private static string GetAbsoluteUrl(string url) { 

        try {
            url = (new Uri(url)).AbsoluteUri;
        } catch (UriFormatException e) {
            GameFlow.LogError("Illegal bundle configuration: " + e.Message);
        }
        return url;
    }

    /// <summary>
    /// Maps Unity's systemMemorySize in megabytes to a quality cap: up to 3072 gives 0, up to 4096
    /// gives 1, and anything above gives 2. For example 4096 gives 1 and 8192 gives 2.
    /// </summary>
    public static int GetQualitySettingsMaximum()
    {
        if (SystemInfo.systemMemorySize <= 3072)
        {
            return 0;
        }

        if (SystemInfo.systemMemorySize <= 4096)
        {
            return 1;
        }

        return 2;
    }
}
