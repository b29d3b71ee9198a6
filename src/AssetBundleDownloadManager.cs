/*
 * Queues asset bundle downloads by name, caps how many run at once, and tells requesters when each
 * bundle and its dependency bundles are ready. Every public start method goes through
 * FilterDownloadsAskedAndHandleDelegates, which notifies at once for loaded bundles, registers
 * callers for the rest and returns the names still to fetch. StartDownloadOfTheseBundlesPriv then
 * waits for a free slot and starts each AssetBundleDownload.Init coroutine. Bundles report back
 * through OnAssetBundleDownloadComplete, OnAssetBundleDownloadFailed and
 * OnAssetBundleDownloadCached, which free slots; on completion the main asset is also scanned for
 * particle and sound dependencies. A prefab with dependencies is held in
 * _objectsWithDepsByDepType, and its requesters are notified only once internal batches for those
 * dependencies finish.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class AssetBundleDownloadManager : MonoBehaviour
{
	public enum DownloadStatus {Idle, Busy, Paused}
	private DownloadStatus _status = DownloadStatus.Idle;
	public DownloadStatus Status { get { return _status; } }

	/// <summary>
	/// Returns the same dictionary as GameFlow.SceneData.AssetBundleObjects, which other methods
	/// here also index directly. A name passed to those indexers must already have an entry, or the
	/// lookup throws KeyNotFoundException.
	/// </summary>
	public Dictionary<string,AssetBundleDownload> AssetBundleDownloads
	{
		get { return GameFlow.SceneData.AssetBundleObjects; }
	}

	public delegate void OnPrefabReadyToInstantiateDelegate(string prefabName, object data);
	public delegate void OnBatchOfPrefabsReadyToInstantiateDelegate(List<string> prefabNames, object data);
	public delegate void OnJbossDataReadyToInstantiateDelegate(string prefabName, object data);
	
	private HashSet<string> requestedBundleNames = new HashSet<string>();

	/// <summary>
	/// These inspector settings, together with ThreadPriority, are packed by
	/// ParamsToAssetBundleFlags into the flags passed to Init.
	/// </summary>
	public bool AsynchronousDownload;
	public ThreadPriority ThreadPriority = ThreadPriority.Normal;
	public bool JustDownloadPrefabsToCache;
	public bool UseUnityCache;
	public bool UnloadBundlesOnLevelChange;

	/// <summary>
	/// Invoked for each successful download of a bundle this manager queued, before the counters
	/// change; an exception from it is logged and not passed on.
	/// </summary>
	public delegate void OnNotifySystemPrefabBundleDownloadCompleteDelegate(AssetInfo ainfo,AssetBundleDownload bundle);
	public OnNotifySystemPrefabBundleDownloadCompleteDelegate OnNotifySystemPrefabBundleDownloadComplete;

	/// <summary>
	/// Maps a prefab name to interface listeners waiting for that bundle; an entry is removed as
	/// soon as its listeners have been notified, so each registration fires at most once.
	/// </summary>
	private Dictionary<string,List<IPrefabDownloader>> _prefabDownloadersToNotifyByPrefab = null;
	/// <summary>
	/// Same as the map above, but for delegate wrappers, each carrying its own data object.
	/// </summary>
	private Dictionary<string,List<IPrefabDownloaderNotify>> _prefabDownloadersToCallbackNotifyByPrefab = null;
	/// <summary>
	/// Names this manager has queued. A completion for any other name is ignored, and a name leaves
	/// the list only on successful completion. The list is created lazily by either helper that
	/// reads it.
	/// </summary>
	private List<string> _objectsRequestedByAssetBundleDownloadManager = null;
		
	/// <summary>
	/// Named batches waiting for all their prefabs, keyed by a caller-chosen key; internal
	/// dependency batches use keys made of internal_particle_ or internal_sound_ plus the prefab
	/// name.
	/// </summary>
	private Dictionary<string,BatchDownloadNotify> _batchesToNotify = null;
	
	/// <summary>
	/// IsBundleToDebug checks names against this list to turn on extra warnings for those bundles
	/// only.
	/// </summary>
	public static List<string> SpecificAssetNamesToDebug = new List<string>();
	
	
	private static bool _debugging = true;
	private static bool _debugging_outsidecalls = false;
	private static bool _debugCoroutines = true;
	private static bool _heavyDebugging = true;
	private static bool _debugAssetDownloads = false;
	/// <summary>
	/// True only when the static switch is on, a DebugToolsManager exists and it is in debug mode;
	/// it gates the per-callback log lines.
	/// </summary>
	public static bool HeavyDebugging
	{
		get
		{
			return  _heavyDebugging && GameFlow.DebugToolsManager && GameFlow.DebugToolsManager.DebugMode;
		}
	}
	
	private int _startDownloadCoroutineCount = 0;//*** This is not the number of bundles downloading in parallel, it is just the number of concurrent calls to StartDownloadOfTheseBundlesPriv
	public int StartDownloadCoroutineCount { get { return _startDownloadCoroutineCount; } }
	/// <summary>
	/// Slots in use. It goes up when StartDownloadOfTheseBundlesPriv starts an Init and down, never
	/// below 0, on completion, cache or failure. MonitorActivity forces it to 0 after idle time,
	/// and so does the last start coroutine when it ends.
	/// </summary>
	public int CurrentNumberOfParalelDownloads = 0;

	/// <summary>
	/// Names currently handed to Init; a name is removed only on successful completion.
	/// </summary>
	private List<string> CurrentDownloadBundleNames = new List<string>();
	/// <summary>
	/// For each dependency type, the prefab names whose dependency batch has not finished yet;
	/// HaveUnfinishedDeps reads this to hold back notifications.
	/// </summary>
	private Dictionary<IPrefabDependenciesDefines.PrefabDependencyType,List<string>> _objectsWithDepsByDepType = new Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>>();
	
	/// <summary>
	/// Profiling record per bundle. loadResult uses the 0/1/2 codes set in
	/// FilterDownloadsAskedAndHandleDelegates, and count is the number of repeat requests after the
	/// first.
	/// </summary>
	struct BundleLoad
	{
		public string bundleName;
		public int bundleSize;
		public float startLoad;
		public float endLoad;
		public int loadResult;
		public int count;
	}
	
	/// <summary>
	/// Profiling tables filled by FilterDownloadsAskedAndHandleDelegates: the first-request record
	/// per bundle, and the time of its latest request.
	/// </summary>
	Dictionary<string,BundleLoad>	_bundleLoads = new Dictionary<string,BundleLoad>();
	Dictionary<string,float>		_bundleLoadTimes = new Dictionary<string,float>();
	
	
	private int _requestedKB = 0; // number of kB requested for download
	private int _requestedFiles = 0; // number of files requested

	
	private int _downloadedKB = 0; // number of kB downloaded

	private int _downloadedFiles = 0; // number of files downloaded
	public int DownloadedFiles { get { return _downloadedFiles; }}
	public int RequestedFiles  { get { return _requestedFiles;  }}

	/// <summary>
	/// The multiplication is done in int, so counts above 2,097,151 kB overflow.
	/// </summary>
	public int DownloadedBytes {get { return _downloadedKB * 1024;}}
	public int RequestedBytes {get { return _requestedKB * 1024;}}

	public int DownloadedKB {get { return _downloadedKB;}}
	
	
	/// <summary>
	/// When set, each completion logs the running kB total.
	/// </summary>
	private bool _statisticsEnabled = false;
	
	/// <summary>
	/// Wraps a multicast callback with one shared Data object. Each RegisterDelegate call
	/// overwrites Data, and the one-argument overload sets it to null.
	/// </summary>
	private class IPrefabDownloaderNotify
	{		
		public OnPrefabReadyToInstantiateDelegate OnPrefabReadyToinstantiate;
		public object Data;
		
		public IPrefabDownloaderNotify(OnPrefabReadyToInstantiateDelegate callbackfunc, object data)
		{
			RegisterDelegate(callbackfunc,data);
		}
		
		public void RegisterDelegate(OnPrefabReadyToInstantiateDelegate callbackfunc)
		{
			RegisterDelegate(callbackfunc,null);
		}

		/// <summary>
		/// Casts the target to MonoBehaviour to get its object name. A target of another type, or a
		/// null target from a static method, throws, and the log line is skipped silently.
		/// </summary>
		public void LogDelegate(OnPrefabReadyToInstantiateDelegate callbackfunc,string prefabName)
		{
			try
			{
				MonoBehaviour mb = (MonoBehaviour)callbackfunc.Target;
				GameFlow.Log("Notify: " + mb.gameObject.name + "." + callbackfunc.Method.Name.ToString() + "(" + prefabName + ")");
			}
			catch
			{
				
			}
		}
		
		public void RegisterDelegate(OnPrefabReadyToInstantiateDelegate callbackfunc, object data)
		{
			OnPrefabReadyToinstantiate += callbackfunc;
			
			Data = data;
		}
		
		public void UnregisterDelegate(OnPrefabReadyToInstantiateDelegate callbackfunc)
		{
			OnPrefabReadyToinstantiate -= callbackfunc;
		}
		
		/// <summary>
		/// Invokes every subscribed callback with the stored Data. An exception from one subscriber
		/// stops the rest of the multicast chain; it is logged rather than passed on.
		/// </summary>
		public void Notify(string prefabName)
		{	
			if(OnPrefabReadyToinstantiate != null)
			{					
				if(AssetBundleDownloadManager.HeavyDebugging)
					LogDelegate(OnPrefabReadyToinstantiate,prefabName);
				try
				{
					OnPrefabReadyToinstantiate(prefabName,Data);						
				}
				catch(System.Exception ex)
				{
					Debug.LogError("There was an exception inside the registered callback: OnPrefabReadyToInstantiateDelegate("  + prefabName+ "):" + ex.Message + " " + ex.StackTrace);
				}
			}
		}
	}

	/// <summary>
	/// Tracks a named set of prefabs and fires either an IPrefabDownloader or a chain of batch
	/// delegates once all of them are loaded and no longer wait on dependencies.
	/// </summary>
	private class BatchDownloadNotify
	{
		private List<string> _prefabNames;
		
		private IPrefabDownloader _downloaderToNotify = null;
		
		private OnBatchOfPrefabsReadyToInstantiateDelegate _onBatchReadydelegate = null;
		
		public BatchDownloadNotify(IPrefabDownloader downloader,List<string> prefabNames)
		{
			InitPrefabList(prefabNames);
			
			_downloaderToNotify = downloader;		
		}
		
		public BatchDownloadNotify(OnBatchOfPrefabsReadyToInstantiateDelegate onBatchReadydelegate,List<string> prefabNames)
		{
			InitPrefabList(prefabNames);
			
			_downloaderToNotify = null;
			
			_onBatchReadydelegate += onBatchReadydelegate;
		}
		
		public void AddDelegate(OnBatchOfPrefabsReadyToInstantiateDelegate onBatchReadydelegate)
		{
			_onBatchReadydelegate += onBatchReadydelegate;
		}
		
		/// <summary>
		/// Keeps only names already in the shared bundle dictionary; unknown names are dropped so
		/// they cannot keep the batch pending. An empty or fully unknown list makes IsDone true at
		/// once.
		/// </summary>
		public void InitPrefabList(List<string> prefabNames)
		{
			_prefabNames = new List<string>();
						
			foreach(string prefab in prefabNames)
			{
				AssetBundleDownload abd = null;
				if(GameFlow.SceneData.AssetBundleObjects.TryGetValue(prefab,out abd))
				{
					_prefabNames.Add(prefab);
				}
				else if(_debugging) GameFlow.LogWarning("Batch Notify: Skipping prefab named \"" + prefab + "\"");				
			}			
		}		
		
		public bool Notified = false;
		/// <summary>
		/// Recomputed on every read, and false as soon as one prefab is not loaded or still waits
		/// for dependencies. Example: with names A and B, where A is loaded and B is loading, this
		/// gives false; once B loads with no dependencies it gives true.
		/// </summary>
		public bool IsDone
		{
			get
			{
				foreach(string prefabName in _prefabNames)
				{
					AssetBundleDownload abd = null;
					
					if(GameFlow.SceneData.AssetBundleObjects.TryGetValue(prefabName,out abd))
					{											
						if(!abd.IsLoaded || GameFlow.SceneData.AssetBundleDownloadManager.HaveUnfinishedDeps(prefabName))
						{
							return false;
						}
					}
					else
					{
						Debug.LogError("AssetBundleDownloadManager: Not a prefab:" + prefabName);
					}	
				}
				return true;
			}			
		}
		
		/// <summary>
		/// Notified is set first, so CleanBatchesNotifications can drop the batch even if a
		/// callback throws. The key is passed as the delegates' data, and the internal dependency
		/// handlers use it to recover the prefab name.
		/// </summary>
		public void Notify(string key)
		{
			Notified = true;			
			GameFlow.Log("=== Batch Notify '" + key + "'");
			try
			{
				if(_downloaderToNotify != null)
				{					
					_downloaderToNotify.OnPrefabsDownloadComplete();
				}	
				if(_onBatchReadydelegate != null)
				{	
					_onBatchReadydelegate(_prefabNames, key);
				}
			}
			catch(System.Exception ex)
			{
				Debug.LogError(ex.Message);
			}
		}

	}

	/// <summary>
	/// Removes a pending batch without notifying it; an unknown key does nothing.
	/// </summary>
	public void UnregisterBatchDownloadFinished(string key)
	{
		if (_batchesToNotify.ContainsKey(key))
		{
			_batchesToNotify.Remove(key);
		}
	}
	
	private DateTime _lastCyclicDebugPrintTimeStamp;
	/// <summary>
	/// Takes the milliseconds component of the time since the last status print, divides it by 1000
	/// and compares it with _cyclicDebugPrintTime. The timestamp moves only when
	/// PrintDownloadStatusInfo runs.
	/// </summary>
	public bool IsTimeToDebugPrint
	{
		get
		{
			TimeSpan sinceLastDebugPrint = DateTime.Now - _lastCyclicDebugPrintTimeStamp;
			float milisecFromLast = (float) (sinceLastDebugPrint.Milliseconds/1000.0f);
			
			if ( milisecFromLast > _cyclicDebugPrintTime)
			{
				return true; // don't reset it, just let it be called again
			}
			return false;
		}
	}
	private float _cyclicDebugPrintTime = 0.5f;
	/// <summary>
	/// Example: 3 of 8 slots in use with one start coroutine running gives "Parallel Bundles
	/// Dl=3/8, CoRoutine count=1".
	/// </summary>
	public string CyclicDebugStatusString
	{
		get
		{
			return "--- AssetBundleDownloadManager --- : " +
			"Parallel Bundles Dl=" + CurrentNumberOfParalelDownloads.ToString() + "/" + NumberOfParalelDownloads.ToString() +
			", CoRoutine count=" + _startDownloadCoroutineCount.ToString()
			;
		}
	}
	
	/// <summary>
	/// Printing also refreshes the timestamp that IsTimeToDebugPrint measures from.
	/// </summary>
	public void PrintDownloadStatusInfo()
	{	
		if(_debugCoroutines)
		{
			_lastCyclicDebugPrintTimeStamp = DateTime.Now;	
			
			GameFlow.Log(CyclicDebugStatusString);			
		}
	}
	
	/// <summary>
	/// Upper bound on the Init coroutines that StartDownloadOfTheseBundlesPriv will start at once;
	/// it is read again for each bundle before that bundle waits.
	/// </summary>
	public int NumberOfParalelDownloads = 8;
	/// <summary>
	/// Seconds without any download callback after which MonitorActivity frees all slots.
	/// </summary>
	public float ClearDownloadCounterAfterIdleTime = 15.0f;
	
	private DateTime _lastActivityTime = DateTime.Now;

	/// <summary>
	/// Called by the start coroutine and by every bundle callback, so the idle timer measures time
	/// since the last download event.
	/// </summary>
	public void RecordActivity()
	{
		_lastActivityTime = DateTime.Now;
	}
	
	/// <summary>
	/// Runs every frame while a start coroutine waits for a slot. It compares the Seconds component
	/// of the elapsed TimeSpan, which ranges 0 to 59, with the threshold. Above it, the slot count
	/// is cleared so waiting coroutines can go on; otherwise the status is Busy. Example: with a 15
	/// s threshold and 20 s since the last callback, the slots drop to 0.
	/// </summary>
	public void MonitorActivity()
	{
		TimeSpan sinceLastActivity = DateTime.Now - _lastActivityTime ;
		
		if ( sinceLastActivity.Seconds > ClearDownloadCounterAfterIdleTime )
		{
			_status = DownloadStatus.Idle;
			Debug.Log("Number of concurrent downloads reset because timeout elapsed (was " + CurrentNumberOfParalelDownloads + ")");
			CurrentNumberOfParalelDownloads = 0;
		}
		else
		{
			_status = DownloadStatus.Busy;
		}
	}
	
	private PrefabLibrary PrefabLibrary { get { return GameFlow.SceneData.LevelData.PrefabLibs; }}	
	private bool _paused = false;
	
	/// <summary>
	/// StartDownloadOfTheseBundlesPriv checks this before starting each new download, so setting it
	/// holds back bundles not yet started but not ones already running.
	/// </summary>
	public bool Paused
	{ 
		get{return _paused;}
		set{_paused = value;}
	}
	
	/// <summary>
	/// Based only on the slot counter, so it can read false while Init coroutines are still running
	/// after the counter was reset.
	/// </summary>
	public bool Downloading
	{
		get
		{
			return CurrentNumberOfParalelDownloads > 0;
		}
	}
	
	
		
	/// <summary>
	/// Moves this object under the folder returned by RoomManager.GetPermanentManagerFolder. The
	/// locale lookup only logs the system language and its code.
	/// </summary>
	public void Awake()
	{
		_prefabDownloadersToNotifyByPrefab = new Dictionary<string,List<IPrefabDownloader>>();
		_prefabDownloadersToCallbackNotifyByPrefab = new Dictionary<string,List<IPrefabDownloaderNotify>>();
		_batchesToNotify = new Dictionary<string, BatchDownloadNotify>();
		_lastCyclicDebugPrintTimeStamp = DateTime.Now;
		ResetTrackDownloadData();
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
		RFC1766Locales.LanguageCodes language = RFC1766Locales.GetRFC1766(Application.systemLanguage);
		GameFlow.Log(Application.systemLanguage.ToString() + "=" + RFC1766Locales.GetRFC1766String(language));
		
		
	}	

	/// <summary>
	/// Drops every pending per-prefab listener and batch without notifying any of them; slot counts
	/// and the requested list are left as they are.
	/// </summary>
	public void ClearNotifyLists()
	{
		LogFacade.debug(LogFacade.Context.AssetBundleDownloadManager, "ClearNotifyLists()");
		_prefabDownloadersToNotifyByPrefab.Clear();
		_prefabDownloadersToCallbackNotifyByPrefab.Clear();
		_batchesToNotify.Clear();
	}

	/// <summary>
	/// Replaces the listener maps with new empty ones and zeroes both counters; the requested list
	/// and the dependency map are not touched.
	/// </summary>
	private void ResetTrackDownloadData()
	{
		_prefabDownloadersToNotifyByPrefab = new Dictionary<string,List<IPrefabDownloader>>();
		_prefabDownloadersToCallbackNotifyByPrefab = new Dictionary<string,List<IPrefabDownloaderNotify>>();
		_batchesToNotify = new Dictionary<string, BatchDownloadNotify>();
		_startDownloadCoroutineCount = 0;
		CurrentNumberOfParalelDownloads = 0;
		_startDownloadCoroutineCount = 0;
		_lastCyclicDebugPrintTimeStamp = DateTime.Now;
		CurrentDownloadBundleNames = new List<string>();
	}

	/// <summary>
	/// Clears the bundle's state, and frees a slot only if this manager queued the bundle. The name
	/// stays in the requested list and its listeners stay registered. A later request for it
	/// therefore takes the already-requested branch of FilterDownloadsAskedAndHandleDelegates, and
	/// is queued again if its Failures count is above 0.
	/// </summary>
	public void OnAssetBundleDownloadFailed(string bundleName, string error)
	{
		RecordActivity();
		
		AssetBundleDownload loadedBundle = null;
		if(AssetBundleDownloads.TryGetValue(bundleName, out loadedBundle))
		{
			bool wasLoading = loadedBundle.IsLoading;
			
			Debug.LogWarning(managerIdStr + " AssetBundleDownloadManager.OnAssetBundleDownloadFailed("+ bundleName + ") isLoading=" + wasLoading.ToString() + " error=" + error);
			loadedBundle.Reset();
			AssetInfo aInfo = null;
			bool hasAInfo = this.PrefabLibrary.AssetObjects.TryGetValue(bundleName,out aInfo);
			if(hasAInfo && aInfo != null)
			{
				if(IsBundleRequestedByAssetBundleDownloadManager(bundleName))
				{
					CurrentNumberOfParalelDownloads--;	
					if(CurrentNumberOfParalelDownloads < 0)
						CurrentNumberOfParalelDownloads = 0;
				}
				else
				{
					Debug.LogError(managerIdStr+ " OnAssetBundleDownloadFailed " + this.gameObject.name + " '" + bundleName + "'");
				}
			}
			
			
		}
		else
		{
			Debug.LogError(managerIdStr + "OnAssetBundleDownloadFailed: The Asset: '" + bundleName + "' is NOT in the AssetInfoDictionary. You need to rebuild the AssetInfoDictionary.");
		}
		
	}
	
	/// <summary>
	/// Counts a cache hit as a finished download and frees a slot, without checking the requested
	/// list or notifying listeners.
	/// </summary>
	public void OnAssetBundleDownloadCached(string bundleName)
	{		
		RecordActivity();
		
		GameFlow.Log(this.gameObject.name + " OnAssetBundleDownloadCached(" + bundleName + ")");
		AssetInfo aInfo = null;
		bool hasAInfo = this.PrefabLibrary.AssetObjects.TryGetValue(bundleName,out aInfo);
		if(hasAInfo && aInfo != null)
		{
			
			_downloadedKB += aInfo.BundleFileSizeKb;
			_downloadedFiles++;
			CurrentNumberOfParalelDownloads--;	
			if(CurrentNumberOfParalelDownloads < 0)
				CurrentNumberOfParalelDownloads = 0;
		}
	}
	
	/// <summary>
	/// Handles success only for names this manager queued. The order matters: dependencies are
	/// scanned first, so HaveUnfinishedDeps can hold back direct listeners until the dependency
	/// batches finish, and batches are checked after the per-prefab notices.
	/// </summary>
	public void OnAssetBundleDownloadComplete(string bundleName)
	{
		GameFlow.Log("SceneBuilder.OnAssetBundleDownloadComplete(" + bundleName + ")");
		RecordActivity();
		if(!IsBundleRequestedByAssetBundleDownloadManager(bundleName)) 
		{
			if(_debugging_outsidecalls)
				GameFlow.LogWarning("Bundle downloaded from outside AssetBundleDownloadManager:  " + bundleName);
			return;
		}
		
		AssetInfo aInfo = null;
		bool hasAAInfo = this.PrefabLibrary.AssetObjects.TryGetValue(bundleName,out aInfo);
		
		
		if(hasAAInfo && aInfo != null)
		{			
			AssetBundleDownload abd;
			if(GameFlow.SceneData.AssetBundleObjects.TryGetValue(bundleName,out abd))
			{
				
				// Scanning may register internal dependency batches and start their downloads. If
				// all dependencies are already loaded, the batch fires inside this call and
				// notifies the listeners registered under the main asset's name.
				UnityEngine.Object mainAsset = abd.GetMainAsset();
				try 
				{
					if(mainAsset != null && mainAsset is GameObject)
					{
						ProcessObjectDependencies(mainAsset as GameObject);
					}
				}
				catch(Exception ex)
				{
					Debug.LogError(ex.Message);
				}				
			}
			
			if(CurrentDownloadBundleNames.Contains(bundleName))
				CurrentDownloadBundleNames.Remove(bundleName);
			
			if(OnNotifySystemPrefabBundleDownloadComplete != null)
			{
				AssetBundleDownload bundle = AssetBundleDownloads[bundleName];
				try
				{
					OnNotifySystemPrefabBundleDownloadComplete(aInfo,bundle);
				}
				catch(Exception ex)
				{
					Debug.LogError(ex.Message);
				}
			}
			
			// Adds to the totals that FilterDownloadsAskedAndHandleDelegates reset at the latest
			// request.
			_downloadedKB += aInfo.BundleFileSizeKb;
			_downloadedFiles++;
				
			
			
			if(_bundleLoads.ContainsKey(bundleName))				
			{
				BundleLoad bl = _bundleLoads[bundleName];
				bl.endLoad = Time.time;
				
				float tot = bl.endLoad - bl.startLoad;
			}
			
			// Uses the indexer directly, so the bundle must be in the shared dictionary; the
			// TryGetValue above does not guard this line.
			AssetBundleDownloads[bundleName].ResetFailures();
			if(_statisticsEnabled)
				GameFlow.Log("AssetBundleDownloadManager Stats: Downloaded " + _downloadedKB.ToString ()  + "kB so far");
		
			// Once the name leaves the list, a later completion callback for it is ignored until
			// it is requested again.
			_objectsRequestedByAssetBundleDownloadManager.Remove(bundleName);
			
			CurrentNumberOfParalelDownloads--;	
			if(CurrentNumberOfParalelDownloads < 0)
				CurrentNumberOfParalelDownloads = 0;
			
			if(_debugging && CurrentNumberOfParalelDownloads == 0)
				GameFlow.Log("AssetBundleDownloadManager idle.");
			
		
			// Listeners wait here while dependencies are pending; OnBatchOfParticlesDependencies
			// or OnBatchOfSoundDependencies notifies them later.
			if(! HaveUnfinishedDeps(bundleName))
			{
				NotifyPrefabBundleDownloadComplete(bundleName);
			}
						
			//Notify batches
			HandleBatchesNotifications();
			
			//Clean batches
			CleanBatchesNotifications();
			
			PrintDownloadStatusInfo();
			
		}
		else
		{
			GameFlow.LogError("OnAssetBundleDownloadComplete(" + bundleName + ") Not in AssetLibrary!");
		}
	}
	
	/// <summary>
	/// Notifies the interface listeners, then the delegate listeners, for one name, and removes
	/// both entries. A second call for the same name therefore finds nothing.
	/// </summary>
	private void NotifyPrefabBundleDownloadComplete(string bundleName)
	{
		List<IPrefabDownloader> downloaders = null;
		if(_prefabDownloadersToNotifyByPrefab.TryGetValue(bundleName,out downloaders))
		{
			foreach(IPrefabDownloader notify in downloaders)
			{
				
				if(HeavyDebugging)
				{
					string callername = string.Empty;
					try
					{
						MonoBehaviour mb = (MonoBehaviour)notify;										
						callername = mb.gameObject.name;
					}
					catch
					{
						
					}
					
					GameFlow.Log("Notify: " + callername + ".IPrefabDownloader.OnPrefabReadyToInstanciate(" + bundleName + ")");
				}
				try
				{
					notify.OnPrefabReadyToInstanciate(bundleName);						
				}
				catch(System.Exception ex)
				{
					Debug.LogError("There was an exception inside the registered callback: OnPrefabReadyToInstantiateDelegate(" + bundleName + "):" + ex.Message + " " + ex.StackTrace);
				}
			}
			_prefabDownloadersToNotifyByPrefab.Remove(bundleName);
		}
			
		List<IPrefabDownloaderNotify> callbacks = null;
		if(_prefabDownloadersToCallbackNotifyByPrefab.TryGetValue(bundleName,out callbacks))
		{
			foreach(IPrefabDownloaderNotify notify in callbacks)
			{
				try
				{
					notify.Notify(bundleName);						
				}
				catch(System.Exception ex)
				{
					Debug.LogError("There was an exception inside the registered callback: OnPrefabReadyToInstantiateDelegate(" + bundleName + "):" + ex.Message + " "+ ex.StackTrace);
				}	
			}
			_prefabDownloadersToCallbackNotifyByPrefab.Remove(bundleName);
		}
	}
	
	
	/// <summary>
	/// Fires each stored batch that is done and not yet notified. If a callback adds or removes a
	/// batch while this loop runs, the enumerator throws; the catch logs it, and the remaining
	/// batches wait for the next call.
	/// </summary>
	public void HandleBatchesNotifications()
	{
		try
		{
			foreach(KeyValuePair<string,BatchDownloadNotify> kv in _batchesToNotify)
			{
				if(kv.Value.IsDone)
				{
					if(!kv.Value.Notified)
					{	
						kv.Value.Notify(kv.Key);
					}
				}
			}
		}
		catch(System.Exception ex)
		{
			Debug.LogError("Error in HandleBatchesNotifications()" + ex.ToString());
		}
	}
	
	/// <summary>
	/// The keys are copied first because removing from a dictionary during its own enumeration
	/// throws.
	/// </summary>
	public void CleanBatchesNotifications()
	{
		List<string> toClean = new List<string>();
		foreach(string key in _batchesToNotify.Keys)
		{
			toClean.Add(key);
		}
		foreach(string key in toClean)
		{
			if(_batchesToNotify.ContainsKey(key) && _batchesToNotify[key].Notified)
				_batchesToNotify.Remove(key);
		}
		
	}
	
	/// <summary>
	/// An unknown key counts as not busy. That covers batches never registered, batches already
	/// cleaned, and batches notified at registration and never stored.
	/// </summary>
	private bool BusyDownloading(string batchKey)
	{
		BatchDownloadNotify batch = null;
		if(_batchesToNotify.TryGetValue(batchKey, out batch))
		{
			if(batch.IsDone)
			{
				if(_debugging) GameFlow.Log("NOT BusyDownloading: batch is done");
				return false;
			}
			else
			{
				if(_debugging) GameFlow.Log("BusyDownloading: batch is NOT done");
				return true;	
			}
		}
		return false;
	}
	
	/// <summary>
	/// An empty list returns without ever notifying. A new batch that is already done is notified
	/// at once and not stored; otherwise it is stored under the key. An existing batch gains the
	/// new delegate and is notified at once if it is done by now.
	/// </summary>
	public void RegisterForBatchOfDownloadsFinished(string key, OnBatchOfPrefabsReadyToInstantiateDelegate onBatchReadydelegate, List<string> prefabNames)
	{
		if(prefabNames.Count == 0)
			return;
		
		BatchDownloadNotify batch = null;
		
		if(!_batchesToNotify.TryGetValue(key, out batch))
		{
			batch = new BatchDownloadNotify(onBatchReadydelegate,prefabNames);
		}
		else
		{
			batch.AddDelegate(onBatchReadydelegate);
		}
		
			
		if(batch.IsDone) // This exists to treat the case where the bundle was loaded in the past.
		{
			batch.Notify(key);
		}
		else
		{
			_batchesToNotify[key] = batch;
		}

		
	}
		
	/// <summary>
	/// This overload skips a downloader already in the list, so repeated requests still notify it
	/// once per completion.
	/// </summary>
	private void RegisterForPrefabDownloadFinished(string prefabName,IPrefabDownloader downloader)
	{
		List<IPrefabDownloader> list = null;
		if(_prefabDownloadersToNotifyByPrefab.TryGetValue(prefabName,out list))
		{	
			if(!list.Contains(downloader))
				list.Add(downloader);
		}
		else
		{
			_prefabDownloadersToNotifyByPrefab[prefabName] = new List<IPrefabDownloader>();
			_prefabDownloadersToNotifyByPrefab[prefabName].Add(downloader);
		}
	}
	
	/// <summary>
	/// This overload always appends a new wrapper, so each call adds a separate notification.
	/// </summary>
	private void RegisterForPrefabDownloadFinished(string prefabName,OnPrefabReadyToInstantiateDelegate callbackFunc, object data)
	{
		List<IPrefabDownloaderNotify> list = null;
		if(_prefabDownloadersToCallbackNotifyByPrefab.TryGetValue(prefabName,out list))
		{	
			list.Add(new IPrefabDownloaderNotify(callbackFunc, data));
		}
		else
		{
			_prefabDownloadersToCallbackNotifyByPrefab[prefabName] = new List<IPrefabDownloaderNotify>();
			_prefabDownloadersToCallbackNotifyByPrefab[prefabName].Add(new IPrefabDownloaderNotify(callbackFunc, data));
		}
	}
	
	/// <summary>
	/// Coroutine that yields one frame at a time while the batch under the key is stored and not
	/// done.
	/// </summary>
	public IEnumerator WaitForDownloadToFinish(string downloadBatchKey)
	{			
		while(BusyDownloading(downloadBatchKey))
		{
			if(_debugging)GameFlow.Log("Busy with: " + downloadBatchKey);
			yield return null;
		}
		if(_debugging)GameFlow.Log("WaitForDownloadToFinish... Finished " + downloadBatchKey);		
	}
	
	/// <summary>
	/// The coroutine receives only names that still need fetching. If none remain and one of the
	/// names is on the debug list, a warning is logged.
	/// </summary>
	public void StartDownloadOfTheseBundles(IPrefabDownloader downloader, List<string> bundleNames, bool persistent)
	{
		if(_debugging)GameFlow.Log("StartDownloadOfTheseBundles() " + bundleNames.Count.ToString() + " bundles ");
				
		List<string> validBundleNames = FilterDownloadsAskedAndHandleDelegates(downloader,null,null,bundleNames,persistent);
				
		if(validBundleNames.Count > 0)
			StartCoroutine(StartDownloadOfTheseBundlesPriv(validBundleNames,persistent));
		else if(IsBundleToDebug(bundleNames))
			GameFlow.LogWarning("Not downloading any of:" + StringListToString(bundleNames));
	}

	public void StartDownloadOfThisBundle(IPrefabDownloader downloader, string bundleName, bool persistent)
	{		
		List<string> bundleNames = new List<string>();
		bundleNames.Add(bundleName);
		
		List<string> validBundleNames = FilterDownloadsAskedAndHandleDelegates(downloader,null,null,bundleNames,persistent);
		
		if(validBundleNames.Count > 0)
		{
			if(_debugging)GameFlow.LogWarning("StartDownloadOfTheseBundlesPriv");
			StartCoroutine(StartDownloadOfTheseBundlesPriv(validBundleNames,persistent));
		}
		else if(IsBundleToDebug(bundleNames))
			GameFlow.LogWarning("Not downloading any of:" + StringListToString(bundleNames));
	}

	public static bool IsBundleToDebug(string bundleName)
	{
		return SpecificAssetNamesToDebug.Contains(bundleName);
	}
	public static bool IsBundleToDebug(List<string> bundleNames)
	{
		foreach(string name in bundleNames)
		{
			if(SpecificAssetNamesToDebug.Contains(name))
				return true;
		}	
		return false;
	}
	public static string StringListToString(List<string> strlist)
	{
		string ret = string.Empty;
		foreach(string s in strlist)
		{
			ret += s + ", ";
		}
		return ret;
	}
	
	/// <summary>
	/// Delegate variant: the data object is handed back to the callback along with each prefab
	/// name.
	/// </summary>
	public void StartDownloadOfTheseBundles(OnPrefabReadyToInstantiateDelegate prefabReadyCallback, object data, List<string> bundleNames,bool persistent = false)
	{
		
		List<string> validBundleNames = FilterDownloadsAskedAndHandleDelegates(null,prefabReadyCallback,data,bundleNames,persistent);
		
		if(validBundleNames.Count > 0)
			StartCoroutine(StartDownloadOfTheseBundlesPriv(validBundleNames,persistent));
		else if(IsBundleToDebug(bundleNames))
			GameFlow.LogWarning("Not downloading any of:" + StringListToString(bundleNames));
	}
		
	public void StartDownloadOfThisBundle(OnPrefabReadyToInstantiateDelegate prefabReadyCallback, object data, string bundleName,bool persistent = false)
	{		
		List<string> bundleNames = new List<string>();
		bundleNames.Add(bundleName);
		
		List<string> validBundleNames = FilterDownloadsAskedAndHandleDelegates(null,prefabReadyCallback,data,bundleNames,persistent);
		
		if(validBundleNames.Count > 0)
		{
			if(_debugging)GameFlow.Log("StartDownloadOfTheseBundlesPriv " + validBundleNames.Count + " bundles");
			StartCoroutine(StartDownloadOfTheseBundlesPriv(validBundleNames,persistent));
		}
		else if(IsBundleToDebug(bundleNames))
			GameFlow.LogWarning("Not downloading any of:" + StringListToString(bundleNames));
	}
	
	/// <summary>
	/// Yields until the single bundle's Init finishes, using flags 0 and without taking a parallel
	/// slot. Nothing is yielded for a name that is loaded, missing from the library, or already
	/// requested with no failures.
	/// </summary>
	public IEnumerator BlockingDownLoadOfThisBundle(string bundleName,bool persistentAsset)
	{
		List<string> bundleNames = new List<string>();
		bundleNames.Add(bundleName);
		
		List<string> validBundleNames = FilterDownloadsAskedAndHandleDelegates(null,null,null,bundleNames,persistentAsset);
		
		if(validBundleNames.Count > 0)
		{
			AssetInfo ainfo = null;
			bool hasAsset = this.PrefabLibrary.AssetObjects.TryGetValue(bundleName,out ainfo);
			
			if(!hasAsset || ainfo == null)
			{
				Debug.LogError("Error in BlockingDownLoadOfThisBundle: No asset in library for :" + bundleName + " IGNORING");
				GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
			}
			else
			{
				if(_debugCoroutines)
					GameFlow.Log("StartCoroutine( AssetBundleDownloads[" + bundleName + "].Init(bundleName, 0));");
				
				AssetInfo assetInfo = GameFlow.SceneData.PrefabLibrary.AssetObjects[bundleName];
				
				// Scene-built, non-persistent bundles are recorded in GameFlow.Downloaded once.
				if(!GameFlow.Downloaded.Contains(bundleName) && GameFlow.SceneBuilder != null && ! persistentAsset)
					GameFlow.Downloaded.Add(bundleName);
				
				yield return StartCoroutine(AssetBundleDownloads[bundleName].Init( bundleName, 0, assetInfo.Version)); 
			}
		}
	}
	
	public string managerIdStr
	{
		get
		{
			return this.gameObject.name;
		}
	}
	
	/// <summary>
	/// Unlike the nested version, a null target from a static method logs NULL; a target that is
	/// not a MonoBehaviour still throws and is ignored.
	/// </summary>
	public static void LogDelegate(OnPrefabReadyToInstantiateDelegate callbackfunc,string prefabName)
	{
		try
		{
			MonoBehaviour mb = (MonoBehaviour)callbackfunc.Target;
			var gameObjectName = mb == null ? "NULL" : mb.gameObject.name;
			GameFlow.Log(" Notify: " + gameObjectName + "." + callbackfunc.Method.Name.ToString() + "(" + prefabName + ")");
		}
		catch
		{
			
		}
	}
	
	//Filter out the invalid names and route the rest to the appropriate download
	private List<string> FilterDownloadsAskedAndHandleDelegates(IPrefabDownloader downloader, OnPrefabReadyToInstantiateDelegate callbackfunc,object data,List<string> bundleNamesToFilter, bool persistent)
	{		

		// Every call restarts the request counters, so the public totals describe only the latest
		// request. Empty names are skipped, and names missing from the library log an error unless
		// CheckDebugLoad accepts them. Loaded bundles notify the caller at once, and bundles
		// already requested register the caller and are retried only after a failure. All others
		// are queued, and queued names are then registered for the caller and added to the
		// requested list.
		_requestedKB = 0;
		_requestedFiles = bundleNamesToFilter.Count;
		_downloadedKB = 0;
		
		List<string> pendingList = new List<string>();
		foreach(string bundleName in bundleNamesToFilter)
		{	
			try
			{
				AssetInfo ainfo = null;
				int loadingType = 0;//0 is loaded, 1 is loading, 2 is not
				
				bool hasAsset = this.PrefabLibrary.AssetObjects.TryGetValue(bundleName,out ainfo);
				
				// Checked after the library lookup, so an empty name is simply skipped and never
				// raises the configuration error.
				if(bundleName.Length == 0)
				{
					//Skip this bundle
				}
				else if(!hasAsset || ainfo == null)
				{
					if ( GameFlow.SlashCommands.CheckDebugLoad(bundleName) )
					{
						Debug.Log("Non critical load failure of " + bundleName );
						continue;
					}
					{
						Debug.LogError("Fatal Download Error: No asset in AssetInfoDictionary for  '" + bundleName + "'");
						GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
					}
				}
				else
				{			
					_requestedKB += ainfo.BundleFileSizeKb;
		
					// Applies only to scene-built, non-persistent requests.
					if (GameFlow.SceneBuilder != null && ! persistent) 
						GameFlow.SceneData.ResetAssetBundleUsage(bundleName);
					
					// Indexing throws when the library knows the name but the shared bundle
					// dictionary does not; the catch below logs it and moves on to the next name.
					if(AssetBundleDownloads[bundleName].IsLoaded)
					{
						loadingType = 0;//LOADED
						_downloadedKB += ainfo.BundleFileSizeKb;
						
						// The bundle is already loaded, so callers are notified synchronously,
						// before the start method returns.
						if(downloader != null)
						{
							if(HeavyDebugging)
							{
								string callername = string.Empty;
								try
								{
									MonoBehaviour mb = (MonoBehaviour)downloader;										
									callername = mb.gameObject.name;
								}
								catch
								{
									
								}
								
								GameFlow.Log(" Notify: " + callername + ".IPrefabDownloader.OnPrefabReadyToInstanciate(" + bundleName + ")");
							}
							try
							{
								downloader.OnPrefabReadyToInstanciate(bundleName);						
							}
							catch(System.Exception ex)
							{
								Debug.LogError("There was an exception inside the registered callback: OnPrefabReadyToInstantiateDelegate("  + bundleName+ "):" + ex.Message + " " + ex.StackTrace);
							}						
						}
						if(callbackfunc != null)
						{
							if(HeavyDebugging)
								LogDelegate(callbackfunc,bundleName);
							try
							{
								callbackfunc(bundleName, data);
							}
							catch(System.Exception ex)
							{
								Debug.LogError("There was an exception inside the registered callback: OnPrefabReadyToInstantiateDelegate(" + bundleName + "):" + ex.Message + " " + ex.StackTrace);
							}								
						}
					}
					// A bundle that the other manager is loading is queued here too (the download coroutine does not start it twice),
					// so it enters this manager's requested list and its completion reaches this manager's requesters and counts.
					else if(IsBundleRequestedByAssetBundleDownloadManager(bundleName))
					{
						loadingType = 1;//LOADING 
						
						if(downloader != null)
						{						
							RegisterForPrefabDownloadFinished(bundleName,downloader);
						}
						if(callbackfunc != null)
						{						
							RegisterForPrefabDownloadFinished(bundleName,callbackfunc,data);
						}
						//This is to cover the situation when we ask for something that has already failed to download once
						//However since the AssetBundleDownload chunk handles its behaviour internally it will not send 
						//you a notification on the failure. I.e. if you didn't register for complete after a failure can guarantee
						//that you won't get the notification back.
						if(AssetBundleDownloads[bundleName].Failures > 0)
							pendingList.Add(bundleName); //Add it to the list of bundles to try again						
					}
					else
					{
						loadingType = 2; //DOWNLOADING

						pendingList.Add(bundleName);
					}
					
					
					//saving bundle loading profiling info
					BundleLoad bl;
					// The whole record is filled so the struct is definitely assigned before it is
					// stored.
					bl.bundleName = bundleName;
					bl.bundleSize = ainfo.BundleFileSizeKb;
					bl.startLoad = Time.time;
					bl.endLoad = 0.0f;
					bl.count = 0;
					bl.loadResult = loadingType;
					// A repeat request keeps the first record, including its startLoad and
					// loadResult, and only raises count. Example: the third request for a name
					// leaves count at 2. The time of the latest request goes into
					// _bundleLoadTimes.
					if(_bundleLoads.ContainsKey(bundleName))
					{
						bl = _bundleLoads[bundleName];
						bl.count++;
						_bundleLoads[bundleName] = bl;
						_bundleLoadTimes[bundleName] = Time.time;
					}
					else
					{
						_bundleLoads.Add(bundleName,bl);
						_bundleLoadTimes.Add(bundleName,Time.time);
					}
				}
			}
			catch(Exception ex)
			{				
				Debug.LogError("Error with:" + bundleName + " " + ex.ToString());
				Debug.LogError(" manager has control of " + AssetBundleDownloads.Count.ToString() + " bundles.");
			}
		}	
			
		// Queued names, including retries after a failure, register the caller here; for a retry,
		// the already-requested branch has registered it once before.
		if(downloader != null || callbackfunc != null)
		{
			if(pendingList.Count > 0)
			{
				foreach(string bundleName in pendingList)
				{	
					if(downloader != null) RegisterForPrefabDownloadFinished(bundleName,downloader);
					if(callbackfunc != null) RegisterForPrefabDownloadFinished(bundleName,callbackfunc,data);
				}
			}
		}
		
		// Marks the queued names so their completion callbacks are accepted.
		UpdateRequestedBundlesList(pendingList);
		return pendingList;
	}
	
	/// <summary>
	/// Adds each name only once, so the list stays free of duplicates.
	/// </summary>
	private void UpdateRequestedBundlesList(List<string> requested)
	{
		if(_objectsRequestedByAssetBundleDownloadManager == null)
			_objectsRequestedByAssetBundleDownloadManager = new List<string>();
		
		foreach(string prefabName in requested)
		{
			if(!_objectsRequestedByAssetBundleDownloadManager.Contains(prefabName))
				_objectsRequestedByAssetBundleDownloadManager.Add(prefabName);
				
		}
	}
	
	/// <summary>
	/// Linear search of the requested list; it creates the list if needed, so it never sees null.
	/// </summary>
	private bool IsBundleRequestedByAssetBundleDownloadManager(string name)
	{
		if(_objectsRequestedByAssetBundleDownloadManager == null)
			_objectsRequestedByAssetBundleDownloadManager = new List<string>();
		
		return _objectsRequestedByAssetBundleDownloadManager.Contains(name);
	}

	/// <summary>
	/// Packs the inspector settings into the flags passed to AssetBundleDownload.Init. Example:
	/// asynchronous on, Unity cache on and High priority give 8 | 32 | 2 = 42. Bit 16 is never set
	/// in the editor, and Normal priority adds no bit.
	/// </summary>
	public uint ParamsToAssetBundleFlags()
	{
		uint val = 0;
		if(AsynchronousDownload)
			val |= 8u;
		if(JustDownloadPrefabsToCache && !Application.isEditor)
			val |= 16u;
		if(UseUnityCache)
			val |= 32u;
		
		//Thread priority
		if(ThreadPriority == ThreadPriority.Low)
			val |= 4u;
		else if(ThreadPriority == ThreadPriority.High)
			val |= 2u;
		else if(ThreadPriority == ThreadPriority.BelowNormal)
			val |= 1u;
		
		return val;
	}
	
	
	/// <summary>
	/// Both entry points do nothing unless _debugAssetDownloads is set.
	/// </summary>
	public static void LogAssetDownloadStarted(string name)
	{
		if (!_debugAssetDownloads)
			return;
		
		LogAssetDownload(name, false);
	}
	
	public static void LogAssetDownloadDone(string name)
	{
		if (!_debugAssetDownloads)
			return;
		
		LogAssetDownload(name, true);
	}
	
	/// <summary>
	/// Writes one tab-separated line with the time, the name, the phase, the bundle count, the
	/// managed heap size (without forcing a collection) and the system memory size times 1000.
	/// </summary>
	private static void LogAssetDownload(string name, bool done)
	{
		int numBundles = GameFlow.SceneData.AssetBundleObjects.Count;
		long bytes = ((long) SystemInfo.systemMemorySize) * 1000;
		long totMem = System.GC.GetTotalMemory(/* forceFullCollection= */false);
		string phase = done ? "Done" : "Started";
		Debug.Log("AssetMemoryMonitor:\t" + Time.time + '\t' + name + '\t' + phase + '\t' + numBundles + '\t' + totMem + '\t' + bytes);
	}

	/// <summary>
	/// Each bundle that is neither loaded nor loading waits for a free slot and an unpaused state,
	/// then starts its Init coroutine without waiting for it. The loop therefore ends once every
	/// bundle has started, and bundles already loading from another request are skipped.
	/// </summary>
	private IEnumerator StartDownloadOfTheseBundlesPriv(List<string> validBundleNames,bool persistentAsset)
	{
		RecordActivity();
		
		_startDownloadCoroutineCount++;
		
		// 64 is only a warning threshold; no download is refused.
		if(_startDownloadCoroutineCount > 64)
			GameFlow.LogWarning("AssetBundleDownloadManager: StartDownloadOfTheseBundlesPriv started too many times (" + _startDownloadCoroutineCount.ToString() + ")");
		
		foreach(string bundleName in validBundleNames)
		{	
	
			LogAssetDownloadStarted(bundleName);

			AssetBundleDownload ad = GameFlow.SceneData.AssetBundleObjects[bundleName];
			
			if(!ad.IsLoaded && !ad.IsLoading)
			{			
				int numParallel = NumberOfParalelDownloads;
				
				//If there are too many download slots used, or we're paused, we wait
				while( CurrentNumberOfParalelDownloads >= numParallel || Paused)
				{
					// On each waiting frame, MonitorActivity may clear the slot count after idle
					// time, which unblocks this loop if callbacks stop arriving. Example: with 8
					// of 8 slots busy, a completion drops the count to 7, and on the next frame
					// this bundle takes the slot.
					MonitorActivity();	
					yield return null;
				}			
				
				// The slot is taken before Init starts and released by
				// OnAssetBundleDownloadComplete, OnAssetBundleDownloadCached or
				// OnAssetBundleDownloadFailed.
				CurrentNumberOfParalelDownloads++;
				if(!CurrentDownloadBundleNames.Contains(bundleName))
					CurrentDownloadBundleNames.Add(bundleName);

				if(IsBundleToDebug(bundleName))
				{
					GameFlow.LogWarning("Bundle to Debug:" + bundleName + " StartCoroutine()");
				}
				
				AssetInfo assetInfo = GameFlow.SceneData.PrefabLibrary.AssetObjects[bundleName];
				
				if(!GameFlow.Downloaded.Contains(bundleName) && GameFlow.SceneBuilder != null && ! persistentAsset)
					GameFlow.Downloaded.Add(bundleName);
				
				GameFlow.LoadingScreen.AddItemToDownloadCount(bundleName);
				
				// Started without yield, so later bundles in the list can claim free slots in the
				// same frame.
				StartCoroutine( AssetBundleDownloads[bundleName].Init( bundleName, ParamsToAssetBundleFlags(), assetInfo.Version));
					
			}
			else if(IsBundleToDebug(bundleName))
			{
				GameFlow.LogWarning("SKIPPED Bundle to Debug:" + bundleName + "because of: if (!ad.IsLoaded && !ad.IsLoading)");
			}
		}
		// When the last concurrent start coroutine finishes its loop, status and slot count are
		// reset, even though the Init coroutines it started may still be running.
		_startDownloadCoroutineCount--;
		
		if(_startDownloadCoroutineCount == 0)
		{
			_status = DownloadStatus.Idle;
			CurrentNumberOfParalelDownloads = 0;
		}
	}
	
	/// <summary>
	/// Built fresh on each read from the bundles flagged InvalidUnityWebFile.
	/// </summary>
	public List<string> FailedBundleNames {
		get
		{
			List<string> failedBundleNames = new List<string>();
			foreach(var keyValuePair in AssetBundleDownloads)
			{
				if (keyValuePair.Value.InvalidUnityWebFile)
				{
					failedBundleNames.Add(keyValuePair.Key);
				}
			}
			return failedBundleNames;
		}
	}

	
	/// <summary>
	/// Returns null for an unknown name instead of throwing.
	/// </summary>
	public AssetBundleDownload GetBundle(string prefabName)
	{
		if(AssetBundleDownloads.ContainsKey(prefabName))
		{
			return AssetBundleDownloads[prefabName];
		}
		return null;
	}
	
	public UnityEngine.Object GetMainAsset(string prefabName)
	{
		if(AssetBundleDownloads.ContainsKey(prefabName))
		{
			return AssetBundleDownloads[prefabName].GetMainAsset();
		}
		return null;
	}
	
	/// <summary>
	/// This is a direct cast: null stays null, but a main asset that is not a GameObject throws
	/// InvalidCastException.
	/// </summary>
	public GameObject GetMainAssetGO(string prefabName)
	{
		return (GameObject)GetMainAsset(prefabName);
	}
	
	public bool IsLoaded(string prefabName)
	{
		if(AssetBundleDownloads.ContainsKey(prefabName))
		{
			return AssetBundleDownloads[prefabName].IsLoaded;
		}
		return false;
	}
	
	
	/// <summary>
	/// Matches by type name string; used with FindInterfaces below.
	/// </summary>
	private static bool MyInterfaceFilter(Type typeObj, System.Object criteriaObj)
	{
		return typeObj.ToString() == criteriaObj.ToString();
	}
	
	/// <summary>
	/// Walks the object and all its descendants depth-first, adding every MonoBehaviour that
	/// implements IPrefabDependencies. The object's own components come before its children's, and
	/// a null object logs an error and returns an empty list.
	/// </summary>
	public static List<IPrefabDependencies> GetIPrefabDependencies(GameObject gobj)
	{	
		List<IPrefabDependencies> prefabDependencyTables = new List<IPrefabDependencies>();
		if(gobj != null)
		{
			Component[] components = gobj.GetComponents( typeof( MonoBehaviour ) );
			foreach(var component in components)
			{
				TypeFilter myFilter = new TypeFilter( MyInterfaceFilter );
				
				// FindInterfaces compares each implemented interface's name with
				// IPrefabDependencies, and the loop adds the component once per match.
				Type[] myInterfaces = component.GetType().FindInterfaces ( myFilter, typeof( IPrefabDependencies ).ToString());
				for ( int j = 0; j < myInterfaces.Length; j++)
				{	
					
					IPrefabDependencies table = (IPrefabDependencies) component;
					if(table != null)
						prefabDependencyTables.Add(table);				
				}				
			}		
			foreach(Transform child in gobj.transform)
			{
				prefabDependencyTables.AddRange(GetIPrefabDependencies(child.gameObject));
			}
		}
		else
		{
			GameFlow.LogError(" gobj != null ");
		}
		return prefabDependencyTables;
	}	

	/// <summary>
	/// True if the name waits on any dependency type; each type's list is searched in turn.
	/// </summary>
	public bool HaveUnfinishedDeps(string prefabName)
	{			
		foreach(var kvp in _objectsWithDepsByDepType)
		{
			if(kvp.Value.Contains(prefabName))
			{
				return true;
			}
		}
		return false;
	}
	

	//**To support the fastest access possible, in the lowest
	//** possible overhead we keep a list of the objects awaiting
	//** for the dependencies regardless of the type of the 
	//** dependencies. This implies and enum, and a prefab list per
	//** enum entry
	private void AddObjectThatNeedDeps(string prefabName, IPrefabDependenciesDefines.PrefabDependencyType depType)
	{
		// Adds the name to the list for one dependency type, creating the list on first use and
		// skipping duplicates.
		if(!_objectsWithDepsByDepType.ContainsKey(depType))
		{
			_objectsWithDepsByDepType[depType] = new List<string>();
		}
		if(! _objectsWithDepsByDepType[depType].Contains(prefabName))
		{
			_objectsWithDepsByDepType[depType].Add(prefabName);
		}
	}
		
		
	/// <summary>
	/// Unknown types or names are ignored, and emptied lists stay in the map.
	/// </summary>
	private void RemoveObjectThatNeedDeps(string prefabName, IPrefabDependenciesDefines.PrefabDependencyType depType)
	{
		if(_objectsWithDepsByDepType.ContainsKey(depType))
		{
			if(_objectsWithDepsByDepType[depType].Contains(prefabName))
			{
				_objectsWithDepsByDepType[depType].Remove(prefabName);
			}
		}
	}
	
	
	/// <summary>
	/// Drops null and empty entries and duplicates while keeping the first order: [a, "", a, b]
	/// becomes [a, b].
	/// </summary>
	public static List<string> FilterOutEmptyStrings(List<string> inlist)
	{
		List<string> outlist = new List<string>();
		foreach (string s in inlist)
		{
			if(!string.IsNullOrEmpty(s) && !outlist.Contains(s))
				outlist.Add(s);
		}
		return outlist;
	}
	
	
	
	/// <summary>
	/// For each dependency table on the asset, filters the names and removes any self-reference.
	/// For Particle or Sound lists it then marks the prefab as waiting, registers an internal batch
	/// and starts the downloads; other dependency types are ignored.
	/// </summary>
	public void ProcessObjectDependencies(GameObject gobj)
	{
		if(gobj == null || string.IsNullOrEmpty(gobj.name))
			return;

		List<IPrefabDependencies> deps = GetIPrefabDependencies(gobj);
		
		foreach(IPrefabDependencies pdep in deps)
		{
			Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>> depsDic = pdep.GetPrefabDependencies();
						
			foreach(KeyValuePair<IPrefabDependenciesDefines.PrefabDependencyType, List<string>> kv in depsDic)
			{
				
				List<string> sounds = FilterOutEmptyStrings(kv.Value);
				
				// If the prefab's own name stayed in, the batch would include the prefab itself,
				// which HaveUnfinishedDeps reports as waiting, so the batch could never finish.
				if (sounds.Contains(gobj.name)) {
					Debug.LogWarning("Circular dependency on asset: "+ gobj.name +" found.");
					sounds.Remove(gobj.name);
				}
				if(sounds.Count <= 0)
				{
					//No deps on this particle
				}
				else
				{
		
					switch(kv.Key)
					{
					case IPrefabDependenciesDefines.PrefabDependencyType.Particle:						
						// The mark is set before registering because
						// RegisterForBatchOfDownloadsFinished notifies at once when all
						// dependencies are already loaded, and that handler removes the mark.
						// Example: a prefab named Tree whose particles are already loaded gets key
						// internal_particle_Tree, fired immediately.
						AddObjectThatNeedDeps(gobj.name,IPrefabDependenciesDefines.PrefabDependencyType.Particle);
						RegisterForBatchOfDownloadsFinished( "internal_particle_" + gobj.name, OnBatchOfParticlesDependencies, sounds);
						// No listener is registered here; the dependency names enter the requested
						// list, and their completions drive the batch.
						StartDownloadOfTheseBundles(null, null, sounds,false);
						break;
					case IPrefabDependenciesDefines.PrefabDependencyType.Sound:						
						AddObjectThatNeedDeps(gobj.name,IPrefabDependenciesDefines.PrefabDependencyType.Sound);
						RegisterForBatchOfDownloadsFinished( "internal_sound_" + gobj.name, OnBatchOfSoundDependencies, sounds);
						StartDownloadOfTheseBundles(null, null, sounds,false);
						break;
					}				
				}
			}
		}	
	}
	
	public void OnBatchOfParticlesDependencies(List<string> prefabNames, object data)
	{		
		// The batch key arrives as data, and stripping the prefix recovers the prefab name:
		// internal_particle_Tree gives Tree. Replace removes every occurrence of the prefix.
		string prefabName = ((string)data).Replace("internal_particle_",string.Empty);
		if(prefabName == null || prefabName.Length == 0)
		{
			return;
		}
		
		
		//Remove it from the objects waiting on particle deps
		RemoveObjectThatNeedDeps(prefabName,IPrefabDependenciesDefines.PrefabDependencyType.Particle);
		
		//Notify object
		if(!HaveUnfinishedDeps(prefabName))
		{
			// Notified only when no other dependency type is still pending. Example: a prefab
			// waiting on both particles and sounds is notified by whichever batch finishes second.
			NotifyPrefabBundleDownloadComplete(prefabName);
		}
		
		//Notify batches
		HandleBatchesNotifications();
	}
	
	public void OnBatchOfSoundDependencies(List<string> prefabNames, object data)
	{
		string prefabName = ((string)data).Replace("internal_sound_",string.Empty);
		if(prefabName == null || prefabName.Length == 0)
		{
			return;
		}
		
		//Remove it from the objects waiting on sound deps
		RemoveObjectThatNeedDeps(prefabName,IPrefabDependenciesDefines.PrefabDependencyType.Sound);
		
		// The loaded sounds are registered before the prefab's listeners are notified.
		GameFlow.SoundBank.AddSound(prefabNames,false);
		
		//Notify objects
		if(!HaveUnfinishedDeps(prefabName))
		{
			NotifyPrefabBundleDownloadComplete(prefabName);
		}
		
		//Notify batches
		HandleBatchesNotifications();
	}	
 	
	public void LogProfiling()
	{
		Debug.LogWarning("============ NOT Saving profiling data for AssetBundleDownloadManager , not implemented" + AssetBundleDownloads.Count.ToString() + " bundles ============");
		

	}

}
