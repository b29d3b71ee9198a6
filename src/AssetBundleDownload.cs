using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;

using UnityEngine;


/// <summary>
/// Based on our own modifications of unity's wwww module
/// </summary>
public class AssetBundleDownload : UnityEngine.Object
{

    #region static unity cache
    static bool _cacheHasBeenCleaned = false;
    public static bool CacheHasBeenCleaned
    {
        get { return _cacheHasBeenCleaned; }
        set { _cacheHasBeenCleaned = value; }
    }

    static bool _useUnityCache = false;
    public static bool UseUnityCache { get { return _useUnityCache; } }

    #endregion
    public const int DefaultFlags = 0;

    #region Vars

    // Asset for game - not an interface :(
    UnityEngine.Object _mainAsset;
    UnityEngine.AssetBundle _assetBundle;
    bool _isLoading;

    int _failures = 0;
    public int Failures { get { return _failures; } }
    bool _invalidUnityWebFile = false;

    float _lastAccessed = 0f;
    bool _cached;

    RFC1766Locales.LanguageCodes _locale = RFC1766Locales.LanguageCodes.en_us;
    public RFC1766Locales.LanguageCodes Locale
    {
        get { return _locale; }
        set { _locale = value; }
    }

    #endregion

    public AssetBundleDownload()
    {
        // The locale starts from the system language. It can be changed through Locale before
        // Init, because Init reads it when building the URL.
        _locale = RFC1766Locales.GetRFC1766(Application.systemLanguage);

        Reset();
    }


    #region callbacks
    //-------------
    // CALLBACKS
    //-------------
    public delegate void OnAssetBundleDownloadCompleteDelegate(String prefabName);
    public OnAssetBundleDownloadCompleteDelegate OnAssetBundleDownloadComplete;

    public delegate void OnAssetBundleDownloadCachedDelegate(String prefabName);
    public OnAssetBundleDownloadCachedDelegate OnAssetBundleDownloadCached;

    public delegate void OnAssetBundleDownloadFailedDelegate(String prefabName, string error);
    public OnAssetBundleDownloadFailedDelegate OnAssetBundleDownloadFailed;
    public OnAssetBundleDownloadFailedDelegate OnAssetBundleDownloadFailedFatally;
    #endregion

    // Download flags

    public enum Flags
    {
        PRIORITY_NORMAL = 0,                                                                                               
        PRIORITY_BELOWNORMAL = 1,
        PRIORITY_HIGH = 2,
        PRIORITY_LOW = 4,
        ASYNCHRONOUS = 8,
        CACHE_ONLY = 16,
        USE_UNITY_CACHE = 32,
        /// <summary>
        /// These values are bit flags that are combined into a uint for Init. The priority values
        /// are tested as bits, not compared as whole values.
        /// </summary>
        UNLOAD_ON_LEVEL_CHANGE = 64
    }

    /// <summary>
    /// Determines the type of error a download produced. 
    /// </summary>
    /// <param name="error">Unity www.error string </param>
    /// <returns>TNN Error code(except error codes 1 and 2)</returns>
    public static GameError.TNNWCode GetDownloadErrorCode(string error)
    {
        if (error == null)
        {
            return null;
        }

        string loweredError = error.ToLower();

        // Matching is done on substrings of the lowercased Unity error text, so the order of these
        // checks decides which code wins when a message contains more than one phrase. Anything
        // that matches nothing falls through to the invalid-bundle code and can therefore be
        // retried.
        if (loweredError.Contains("no crossdomain.xml policy") || loweredError.Contains("couldn't connect to host"))
        {
            return Notifier.CDN_UNAVAILABLE_ERROR;
        }
        if (loweredError.Contains("couldn't open file") || loweredError.Contains("failed downloading") || loweredError.Contains("404"))
        {
            return Notifier.NOT_FOUND_404_ERROR;
        }
        if (loweredError.Contains("unknown error") || loweredError.Contains("invalid unity web file"))
        {
            return Notifier.INVALID_BUNDLE_ERROR;
        }

        return Notifier.INVALID_BUNDLE_ERROR;
    }

    public static bool IsRetryAllowedForError(GameError.TNNWCode error)
    {
        // Only invalid-bundle and not-found errors are retried. Every other code, including CDN
        // unavailable, is treated as fatal by the callers. The error must not be null, which
        // GetDownloadErrorCode returns for a null string.
        return error.TNN == Notifier.INVALID_BUNDLE_ERROR.TNN || error.TNN == Notifier.NOT_FOUND_404_ERROR.TNN ? true : false;
    }

    public void DebugLogWWWError(WWW www)
    {
        if (www.error != null)
        {
            Debug.LogError("DebugLogWWWError, www.error='" + www.error + "'");
        }
    }

    private static bool _hardUnload = true;

    public bool AllCallbacksConnected
    {
        get
        {
            bool allCallbacksConnected = true;
            if (OnAssetBundleDownloadComplete == null)
            {
                GameFlow.LogWarning("OnAssetBundleDownloadComplete == null");
                allCallbacksConnected = false;
            }
            if (OnAssetBundleDownloadCached == null)
            {
                GameFlow.LogWarning("OnAssetBundleDownloadCached == null");
                allCallbacksConnected = false;
            }
            if (OnAssetBundleDownloadFailed == null)
            {
                GameFlow.LogWarning("OnAssetBundleDownloadFailed == null");
                allCallbacksConnected = false;
            }
            if (OnAssetBundleDownloadFailedFatally == null)
            {
                GameFlow.LogWarning("OnAssetBundleDownloadFailedFatally == null");
                allCallbacksConnected = false;
            }
            return allCallbacksConnected;
        }
    }


    /// <summary>
    /// This is the list of authorized domains for the unity cache. Comparisons are made with os.Contains to determine if the domain is allowed
    /// </summary>
    public static Dictionary<string, UnityCacheInfo> CacheLicenseDictionary
    {
        get 
        {
            Dictionary<string, UnityCacheInfo> CacheLicenseDictionary = new Dictionary<string, UnityCacheInfo>();
            // game root domain license - this is for testing
            CacheLicenseDictionary["gamesite.example"] = new UnityCacheInfo("http://gamesite.example/", "<UNITY_CACHE_LICENSE_KEY_1>", 2147483647);
            // root network license
            CacheLicenseDictionary["parentnetwork.example"] = new UnityCacheInfo("http://parentnetwork.example/", "<UNITY_CACHE_LICENSE_KEY_2>", 2147483647);
            // root license for all child games
            CacheLicenseDictionary["studio.example"] = new UnityCacheInfo("http://studio.example/", "<UNITY_CACHE_LICENSE_KEY_3>", 2147483647, 0, 0);

            return CacheLicenseDictionary;
        }
    }

    static UnityCacheInfo GetUnityCacheLicenseForDomain(string domainName)
    {
        Dictionary<string, UnityCacheInfo> cacheLicenseDictionary = CacheLicenseDictionary;
        if (domainName == null)
        {
            return null;
        }
        // since a licensed root domain is legal for all subdomains we just want to look for a key that is contained within the domain
        foreach (KeyValuePair<string, UnityCacheInfo> kp in cacheLicenseDictionary)
        {
            // The first key that occurs anywhere in the domain wins, so a subdomain such as
            // "cdn.studio.example" matches "studio.example". The dictionary is rebuilt on every
            // call and its enumeration order is not guaranteed, so overlapping keys should not be
            // relied on.
            if (domainName.Contains(kp.Key))
            {
                return kp.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// GetUnityCacheLicenseFromQueryString looks for license parameters in the query string.
    /// </summary>
    /// <returns></returns>
    public static UnityCacheInfo GetUnityCacheLicenseFromQueryString()
    {
        UnityCacheInfo devCacheLicense = null;
        try
        {
            // look for expected parameters
            string domain = Configuration.GetProperty("drararex.unity.cache.domain");
            string key = Configuration.GetProperty("drararex.unity.cache.license");
            // Parsing fails with an exception when a value is missing or not numeric. The catch
            // below turns that into a null license, and the caller then falls back to the domain
            // license.
            long size = long.Parse(Configuration.GetProperty("drararex.unity.cache.size"));
            int expiration = (int.Parse(Configuration.GetProperty("drararex.unity.cache.expiration")));
            if (domain == null || key == null)
            {
                throw new Exception("domain == null || license == null");
            }

            devCacheLicense = new UnityCacheInfo(domain, key, size, expiration, 0);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Unity Cache could not be Initialized from query string." + ex.Message + " " + ex.StackTrace);
        }
        return devCacheLicense;
    }

    /// <summary>
    /// Call standard unity caching authorization and return result
    /// </summary>
    /// <param name="cacheInfo"></param>
    /// <returns></returns>
    public static bool AttempCacheAuthorization(UnityCacheInfo cacheInfo)
    {
        // standalone unified installer BUDNLE 4381 - the standalone installer should always download the game
        // it is difficult to sent to the standalone client which regions of files should be cached,
        // cache expiration must also be controlled. 
        if (Configuration.IsStandalone)
        {
            return true;
        }

        bool useUnityCache = false;
        if (cacheInfo != null)
        {
            // An expiration of zero uses the Authorize overload that takes no expiration argument.
            // Any other value passes the expiration through.
            if (cacheInfo.Expiration == 0)
            {
                useUnityCache = Caching.Authorize("DraraRex", cacheInfo.Domain, cacheInfo.Size, cacheInfo.Key);
            }
            else
            {
                useUnityCache = Caching.Authorize("DraraRex", cacheInfo.Domain, cacheInfo.Size, cacheInfo.Expiration, cacheInfo.Key);
            }
            LogFacade.debug(LogFacade.Context.AssetBundleDownload, cacheInfo.ToString());
        }
        else
        {
            Debug.LogWarning("=== Unity Cache Authorization failed. cacheInfo == null Domain='" + Configuration.DomainName + "'===");
            return false;
        }

        return useUnityCache;
    }

    /// <summary>
    //  Attempts to authorize the caching domain of the active game page.
    //  If the game is not being played from a domain that has a unity cache license, then we will continue to download the XAPs
    /// </summary>
    /// BUDNLE 772
    public static void InititalizeCache()
    {
        _useUnityCache = false;
        UnityCacheInfo devCacheLicense = null;
        if (!Application.isEditor)
        {
            // Check query string first to allow for specific binary testing
            devCacheLicense = GetUnityCacheLicenseFromQueryString();
            bool useUnityCache = AttempCacheAuthorization(devCacheLicense);

            // if we did not pass a query string var or the attempt failed, then we will determine if we are a licensed domain
            if (devCacheLicense == null || !useUnityCache)
            {
                devCacheLicense = GetUnityCacheLicenseForDomain(Configuration.DomainName);
                useUnityCache = AttempCacheAuthorization(devCacheLicense);
            }

            if (!useUnityCache)
            {
                _useUnityCache = false;
                Debug.LogWarning("=== Unity Cache Authorization failed (!Caching.Authorize) ===");
            }
            else
            {
                _useUnityCache = true;
            }
        }

        // In the editor _useUnityCache stays false, so this branch always logs that caching is
        // disabled. _usedCacheLicense is only set when caching is actually turned on.
        if (Caching.enabled && _useUnityCache)
        {
            _usedCacheLicense = devCacheLicense;
            long totalSpace = Caching.spaceFree + Caching.spaceOccupied;
            LogFacade.debug(LogFacade.Context.AssetBundleDownload, "=== Unity Caching enabled for domain: '" + _usedCacheLicense.Domain + " " + Caching.spaceOccupied + " used/'" + totalSpace + "  ===");
        }
        else
        {
            _useUnityCache = false;
            LogFacade.debug(LogFacade.Context.AssetBundleDownload, "=== Unity Caching disabled ===");
        }
    }

    public void Reset()
    {
        _isLoading = false;
        _mainAsset = null;
    }

    public void ResetFailures()
    {
        _failures = 0;
    }

    public virtual bool InvalidUnityWebFile
    {
        get { return _invalidUnityWebFile; }
    }
    public virtual bool IsLoaded
    {
        get { return _mainAsset != null; }
    }

    public virtual bool IsCached
    {
        get { return _cached; }
    }

    public virtual bool IsLoading
    {
        get { return _isLoading; }
    }
    static bool _debugging = false;

    private void InvalidateBundle(string error)
    {
        _invalidUnityWebFile = true;
        _mainAsset = null;
        _isLoading = false;
        // Each invalidation raises the failure count. That count feeds both the retry query string
        // and the cache version bump, so it must only go up once per failed attempt.
        _failures++;
        _cached = false;
    }

    /*
     Unity Priority Order NormalPriority, BelowNormalPriority, HighPriority, LowPriority
     Bundles use a bit mask to increase the number of possible states without increasing the payload
     */
    UnityEngine.ThreadPriority GetPriorityFromFlags(uint flags)
    {
        // The checks run from highest to lowest priority, so the highest bit that is set wins.
        // PRIORITY_HIGH together with PRIORITY_LOW gives High. PRIORITY_NORMAL is zero and can
        // never be tested as a bit, so it is what remains when no priority bit is set.
        if ((flags & (uint)Flags.PRIORITY_HIGH) != 0)
        {
            return UnityEngine.ThreadPriority.High;
        }
        else if ((flags & (uint)Flags.PRIORITY_BELOWNORMAL) != 0)
        {
            return UnityEngine.ThreadPriority.BelowNormal;
        }
        else if ((flags & (uint)Flags.PRIORITY_LOW) != 0)
        {
            return UnityEngine.ThreadPriority.Low;
        }

        return UnityEngine.ThreadPriority.Normal;
    }

    public void CallBundleFailDelegate(string bundleName, string error, Exception ex)
    {
        InvalidateBundle(error);
        if (OnAssetBundleDownloadFailed != null)
        {
            string exMessage = string.Empty;
            if (ex != null)
            {
                exMessage = ex.Message;
            }

            OnAssetBundleDownloadFailed(bundleName, error + " " + exMessage);
        }
    }

    public void CallBundleFailDelegate(string bundleName, string error)
    {
        CallBundleFailDelegate(bundleName, error, null);
    }

    public string RetryString
    {
        get
        {
            return "retry=" + _failures.ToString();
        }
    }
    #region coroutine
    public virtual IEnumerator Init(string fnameAssetBundle, uint flags, string version)
    {
        // Calls made while a download is in progress or already loaded are ignored. To download
        // the bundle again, Unload it first or create a new instance.
        if (_isLoading || IsLoaded)
        {
            if (_debugging)
            {
                GameFlow.LogWarning("Spamming call to AssetBundleDownload.Init() for bundle:" + fnameAssetBundle.ToString() + " if you want to reset it, reallocate it with new.");
            }
            yield break;
        }

        string assetURLVersioned = fnameAssetBundle;

        if (!AllCallbacksConnected)
        {
            GameFlow.LogWarning("AssetBundleDownload not fully connected to callbacks!: '" + ToString() + "'");
        }

        bool async = ((flags & (uint)Flags.ASYNCHRONOUS) != 0);
        bool cache_only = ((flags & (uint)Flags.CACHE_ONLY) != 0);
        UnityEngine.ThreadPriority priority = GetPriorityFromFlags(flags);

        // This is set before the local-mode early exit. That exit sets _mainAsset, so IsLoaded
        // becomes true and later calls to Init are still blocked.
        _isLoading = true;

        string assetName = System.IO.Path.GetFileNameWithoutExtension(fnameAssetBundle);

        assetURLVersioned = GetURLtoDownload(assetName, _locale, version);

        // In the editor, a local-mode entry with an object skips the download and completes
        // immediately. An entry with an override URL downloads from that URL instead. An entry
        // without either leaves the normal URL in place.
        if (Application.isEditor && GameFlow.AssetsInLocalMode != null)
        {
            AssetsInLocalMode.AssetEntry entry = GameFlow.AssetsInLocalMode.GetEntry(fnameAssetBundle);
            if (entry != null)
            {
                if (string.IsNullOrEmpty(entry.OverrideUrl))
                {
                    UnityEngine.Object AssetObj = entry.Obj;
                    if (AssetObj != null)
                    {
                        LogFacade.debug(LogFacade.Context.AssetBundleDownload, "AssetsInLocalMode: Using local asset '" + fnameAssetBundle + "' instead of downloading");
                        _mainAsset = AssetObj;
                        _cached = true;
                        if (OnAssetBundleDownloadComplete != null)
                        {
                            OnAssetBundleDownloadComplete(fnameAssetBundle);
                        }
                        yield break;
                    }
                }
                else
                {
                    LogFacade.debug(LogFacade.Context.AssetBundleDownload, "AssetsInLocalMode: Using Override Url on asset '" + fnameAssetBundle + "' will download from '" + entry.OverrideUrl + "' instead of '" + assetURLVersioned + "'");
                    assetURLVersioned = entry.OverrideUrl;
                }
            }
        }
        if (Configuration.IsCacheWorkaroundEnabled && _invalidUnityWebFile)
        {
            // The retry counter changes the URL on each failed attempt, for example "?retry=2"
            // after two failures, so caches keyed by URL cannot return the bad copy again.
            assetURLVersioned = assetURLVersioned + "?" + RetryString;
        }
        WWW www = null;
        // BUNDLE 772 - add support for unity cache
        if (_useUnityCache && Caching.enabled)
        {
            // Bumping the cache version by the failure count gives a bundle that previously failed
            // a new cache key, so Unity downloads it again instead of serving the bad cached copy.
            // With version 5 and two failures the key is 7; once the flag is cleared, the plain
            // configured version is used again.
            int assetUnityCacheVersion = _invalidUnityWebFile ? _failures + Configuration.UnityCacheVersion : Configuration.UnityCacheVersion;

            www = WWW.LoadFromCacheOrDownload(assetURLVersioned, assetUnityCacheVersion);
        }
        else
        {
            www = new WWW(assetURLVersioned);
        }
        www.threadPriority = priority;
        yield return www;

        // This is set even when the download failed. InvalidateBundle clears it on the retryable
        // path, but on the fatal path it stays true.
        _cached = true;

        if (www.error != null)
        {
            GameError.TNNWCode errCode = GetDownloadErrorCode(www.error);
            DebugLogWWWError(www);

            // Fatal errors only notify the user. They do not call InvalidateBundle or the failed
            // delegate, so _failures and _isLoading are left as they are.
            if (!IsRetryAllowedForError(errCode))
            // this is a fatal error, there is something wrong with the server - notify the user
            // for our custom ux game error notification
            {
                GameGlobals.Notifier.Notify(errCode, assetName);
            }
            // try a re-download - user gets an SD error - user may never know about the problem except for a larger asset cache
            else
            {
                CallBundleFailDelegate(assetName, www.error);
            }
            www.Dispose();
            www = null;
            yield break;
        }

        // Cache-only downloads just prime the cache. _mainAsset is never set here, so IsLoaded
        // stays false and the cached callback fires instead of the complete callback.
        if (!cache_only)
        {
            if (async)
            {
                // Unity 3.5+ - Asynchronous asset loading
                // non cache only
                AssetBundleRequest request = null;
                try
                {
                    request = www.assetBundle.LoadAsync(assetName, typeof(GameObject));
                }
                catch (Exception ex)
                {
                    CallBundleFailDelegate(assetName, www.error, ex);
                    www.Dispose();
                    www = null;
                    yield break;
                }
                yield return request;
                _mainAsset = request.asset;
            }
            else
            {
                // Deprecated synchronous method - the documentation says it freezes the swf - BUT - we need to verify that the object has
                // been downloaded correctly.  This is not described well all over the unity documentation nor in the examples.  So we hide the webfile refactor in a try catch
                // and if it fails - then we can transparently detect and re-download the bundle
                try
                {
                    _mainAsset = www.assetBundle.mainAsset;
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message);
                    DebugLogWWWError(www);

                    string err = "Unknown download error";
                    if (www.error != null)
                    {
                        err = www.error;
                    }
                    GameError.TNNWCode errCode = GetDownloadErrorCode(err);
                    if (IsRetryAllowedForError(errCode))
                    {
                        CallBundleFailDelegate(assetName, err, ex);

                    }
                    else
                    {
                        // that 404 obviously means that the asset cannot be found on the server - it is fatal!
                        Debug.LogError("Fatal error downloading asset:" + assetName);
                        GameGlobals.Notifier.Notify(errCode, assetName);
                    }
                    www.Dispose();
                    www = null;
                    yield break;
                }
            }

            _assetBundle = www.assetBundle;
            //A previous download fails - we added this because unity would occasionally not download the bundle because a previous one failed.
            {
                // Clearing the flag after a success makes the next Init use the plain URL and the
                // configured cache version again.
                _invalidUnityWebFile = false;
            }

            GameFlow.LoadingScreen.AddItemDownloadedCount(fnameAssetBundle);
            if (OnAssetBundleDownloadComplete != null)
            {
                OnAssetBundleDownloadComplete(assetName);
            }
        }
        else
        {
            GameFlow.LoadingScreen.AddItemDownloadedCount(fnameAssetBundle);
            if (OnAssetBundleDownloadCached != null)
            {
                OnAssetBundleDownloadCached(assetName);
            }

        }

        www.Dispose();
        www = null;
        AssetBundleDownloadManager.LogAssetDownloadDone(fnameAssetBundle);

    }

    #endregion

    #region outside-api
    //--------------
    // OUTSIDE API    
    //--------------


    public UnityEngine.Object GetObject(string objectName)
    {
        if (_mainAsset == null)
        {
            GameFlow.LogError("Local AssetBundleDownload: GetObject(" + objectName + ") MainAsset is null");
            return null;
        }

        UpdateLastAccessed();

        if (_mainAsset.name == objectName)
        {
            return _mainAsset;
        }

        return RecursiveFind(_mainAsset, objectName);
    }

    /// <summary>
    /// We want to get the name of any object which is built on a path.  Unity3d compiles
    /// objects with a uniqueID : gameobject? , transform, etc.
    /// </summary>
    /// <param name="from"></param>
    /// <param name="objectName"></param>
    /// <returns></returns>
    public UnityEngine.Object RecursiveFind(/*NOT A UNITY3D INTERFACE, so dont need TYPE*/ UnityEngine.Object from, string objectName)
    {
        // Only GameObjects are walked, depth-first. The first child found with a matching name is
        // returned, so duplicate names resolve to the earliest match in transform order. The root
        // itself is not compared here; GetObject checks it first.
        if (from.GetType() == typeof(GameObject))
        {
            GameObject go = (GameObject)from;

            foreach (Transform child in go.transform)
            {
                if (child.gameObject.name == objectName)
                {

                    return child.gameObject;
                }
                UnityEngine.Object res = RecursiveFind(child.gameObject, objectName);
                if (res != null)
                {
                    return res;
                }
            }
        }

        return null;
    }
    public virtual UnityEngine.Object GetMainAsset()
    {
        UpdateLastAccessed();

        return _mainAsset;
    }

    public void Unload()
    {
        // This uses the static default, which is always true here, so loaded objects are destroyed
        // together with the bundle.
        Unload(_hardUnload);
    }

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (IsLoaded)
        {
            // The name is recorded at most once. It is kept even if the bundle reference is
            // missing and cannot be unloaded.
            if (!GameFlow.Unloaded.Contains(_mainAsset.name))
            {
                GameFlow.Unloaded.Add(_mainAsset.name);
            }

            if (GameFlow.SceneBuilder != null && GameFlow.HUDWindow != null && GameFlow.HUDWindow.StartedLevel)
            {
                GameFlow.Log("Unloading asset : " + _mainAsset.name);
            }

            if (_assetBundle != null)
            {
                _assetBundle.Unload(unloadAllLoadedObjects);
            }
            else
            {
                Debug.LogWarning("Cannot unload asset bundle of : " + _mainAsset.name);
            }

        }
        // This state is cleared even when nothing was loaded, so calling Unload also resets the
        // failure count and allows a fresh Init.
        _mainAsset = null;
        _isLoading = false;
        _assetBundle = null;
        Reset();
        ResetFailures();
    }

    private void UpdateLastAccessed()
    {
        _lastAccessed = Time.time;
    }

    public float LastAccessed
    {
        get
        {
            return _lastAccessed;
        }
    }
    #endregion

    protected virtual void Instantiate()
    {
    }
    #region static

    static UnityCacheInfo _usedCacheLicense = null;

    /// <summary>
    /// AssetBundleDownload.GetURLtoDownload - builds the versioned, optionally localized download url of a bundle
    /// </summary>
    /// <param name="assetName"></param>
    /// <param name="lc"></param>
    /// <param name="version"></param>
    /// <returns></returns>
    public static string GetURLtoDownload(string assetName, RFC1766Locales.LanguageCodes lc, string version)
    {
        string assetType = Configuration.GetBundleUrl(AssetInfo.TypeAsset.Prefab);
        bool supportsLocales = false;
        if (GameFlow.SceneData != null && GameFlow.SceneData.LevelData != null && GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.ContainsKey(assetName))
        {
            AssetInfo assetInfo = GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects[assetName];
            supportsLocales = assetInfo.IsLocaleSupported(lc);
            assetType = Configuration.GetBundleUrl(assetInfo.AssetType);
            if (assetInfo.AssetSource == AssetInfo.SourceAsset.VirtualGoods)
            {
                // This is the only place we need to make a modification for the returned url - the configured path should work - however
                // the player expects a .zip - however this extension is our virtual goods definition file .vgmt
                assetType = assetType + ".vgmt";
            }
        }

        Uri downloadUrl;
        // en_us, or an asset that does not support the requested locale, uses the root path. Other
        // locales add a language folder, for example ".../de_de/Name.3.unity3d" for version "3".
        // Assets that are not found in the level's prefab library never use a locale folder and
        // keep the default prefab URL.
        if (lc == RFC1766Locales.LanguageCodes.en_us || !supportsLocales)
        {
            downloadUrl = new Uri(assetType + "/" + assetName + "." + version + ".unity3d");
        }
        else
        {
            string langString = RFC1766Locales.GetRFC1766String(lc);
            downloadUrl = new Uri(assetType + "/" + langString + "/" + assetName + "." + version + ".unity3d");
        }

        string urlString = downloadUrl.AbsoluteUri;
        if (Configuration.IsAssetLogged)
        {
            GameFlow.Log("Downloading asset from url:" + urlString);
        }
        return urlString;
    }
    #endregion
}
