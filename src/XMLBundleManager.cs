/*
 * Loads the game's static data files at start-up by three routes and reports when all of them are
 * parsed. Once scene data is ready, LoadXMLBundles registers directly parsed files in
 * _directXmlParsers and hands the first-batch game files to the asset bundle manager. It then
 * starts a coroutine that fetches the virtual-goods XML over HTTP and creates one GameObject per
 * self-loading parser type. A direct entry can name a follow-up file, which is fetched only after
 * the entry is parsed; for example, the UIText dictionary comes before UIText. ProcessingCompleted
 * polls the completion flags of the direct entries and the IDownloadableXML state of each created
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using A2m.Server;
using UnityEngine;



public class XMLBundleManager : MonoBehaviour {
	/// <summary>
	/// LoadXMLBundles replaces this with "_" plus BundledXML.LocalizedDictLocale, which becomes the
	/// suffix of the localized file names.
	/// </summary>
	private string _localizedDictLocale = "en-US";

	/// <summary>
	/// Names of direct entries whose parser ran, kept for debugging.
	/// </summary>
	public List<string> directXMLParsed = new List<string>();

	/// <summary>
	/// State for one direct file: the parser delegate, whether it is in the first batch, the file
	/// to fetch after it completes, its source and a completion flag.
	/// </summary>
	private class XMLBundleProcessing {
		public DelegateProcessXml DelegateReadXml;
		public string NameNextDownload;
		public bool DownloadFirst;
		public bool ProcessingCompleted;
		public AssetInfo.SourceAsset AssetSource;
		
		
		public XMLBundleProcessing(DelegateProcessXml delegateReadXml, bool downloadFirst, string nameNextDownload, AssetInfo.SourceAsset assetSource) {
			DelegateReadXml = delegateReadXml;
			NameNextDownload = nameNextDownload;
			DownloadFirst = downloadFirst;
			ProcessingCompleted = false;
			AssetSource = assetSource;
		}
	}

	/// <summary>
	/// Keyed by bundle name; localized keys carry the locale suffix, for example UITextDict_fr-FR
	/// when the locale is fr-FR.
	/// </summary>
	private Dictionary<string, XMLBundleProcessing> _directXmlParsers = new Dictionary<string, XMLBundleProcessing>();

	public delegate void DelegateProcessXml(string filestr);

	/// <summary>
	/// Creates a GameObject named after the type and adds that type as a component, which then
	/// loads and parses its own data.
	/// </summary>
	private class BundledXMLParser {
		public Type ComponentType;

		public GameObject Gobj;

		public BundledXMLParser(Type componentType, string filename) {
			ComponentType = componentType;

			Gobj = new GameObject(componentType.ToString());
			Gobj.AddComponent(componentType.ToString());
		}

		/// <summary>
		/// False until the GameObject exists and its IDownloadableXML component reports that it is
		/// downloaded and parsed.
		/// </summary>
		public bool ProcessingCompleted {
			get {
				if (Gobj == null)
					return false;

				IDownloadableXML downloader = XMLBundleManager.GetIDownloadableXML(Gobj);
				if (downloader == null)
					return false;
				return downloader.IsDownloadedAndParsed();
			}
		}
	}


	/// <summary>
	/// Self-loading parsers created in LoadXMLBundles; each must finish before ProcessingCompleted
	/// returns true.
	/// </summary>
	List<BundledXMLParser> _instanciatedXMLParsers = new List<BundledXMLParser>();


	/// <summary>
	/// Compares interfaces by their full type name, not by Type identity.
	/// </summary>
	private static bool MyInterfaceFilter(Type typeObj, object criteriaObj) {
		return typeObj.ToString() == criteriaObj.ToString();
	}

	/// <summary>
	/// Scans every MonoBehaviour on the object and collects those that implement IDownloadableXML,
	/// matched by name. Logs an error and returns null when none is found or gobj is null. When
	/// there are several, it logs an error and returns the first.
	/// </summary>
	public static IDownloadableXML GetIDownloadableXML(GameObject gobj) {
		List<IDownloadableXML> listDownloadableXML = new List<IDownloadableXML>();
		
		if (gobj != null) {
			Component[] components = gobj.GetComponents<MonoBehaviour>();
			foreach (Component comp in components) {
				TypeFilter myFilter = new TypeFilter(MyInterfaceFilter);


				Type[] myInterfaces = comp.GetType().FindInterfaces(myFilter, typeof(IDownloadableXML).ToString());
				for (int i = 0; i < myInterfaces.Length; i++) {
                    IDownloadableXML tmp = (IDownloadableXML)comp;
                    if (tmp != null)
                    {
                        listDownloadableXML.Add(tmp);
                    }
				}
			}
			if (listDownloadableXML.Count == 0) {
				Debug.LogError("No IDownloadableXML on the GameObject");
				return null;
			}
			if (listDownloadableXML.Count > 1) {
				Debug.LogError("More than one IDownloadableXML on the same GameObject", gobj);
			}
			return listDownloadableXML[0];
		} else {
			GameFlow.LogError(" gobj == null ");
			return null;
		}
	}

	public static string CashShopStr;

	public static string VendorCatalogsStr;
	
	/// <summary>
	/// Registers as GameFlow.XMLBundleManager. Loading waits for scene data because LoadXMLBundles
	/// uses SceneData's download manager, and the version lookups use its prefab library.
	/// </summary>
	void Awake() {
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;

		GameFlow.XMLBundleManager = this;

		if (!GameFlow.SceneData.SceneDataReady)
		{
			GameFlow.SceneData.OnSceneDataReady += OnSceneDataReady;
		}
		else
		{
			LoadXMLBundles();
		}
	}

	
	void OnApplicationQuit() {
		// Covers quitting before scene data became ready, when the subscription is still active.
		GameFlow.SceneData.OnSceneDataReady -= OnSceneDataReady;
	}

	void OnSceneDataReady() {
		// Unsubscribes first, so a later ready event cannot start loading a second time.
		GameFlow.SceneData.OnSceneDataReady -= OnSceneDataReady;
		LoadXMLBundles();
	}
	
	/// <summary>
	/// Returns true only once every direct entry and every created parser reports completion. Each
	/// call logs the first unfinished one as a warning, so polling keeps logging until loading
	/// ends.
	/// </summary>
	public bool ProcessingCompleted() {
		foreach (KeyValuePair<string, XMLBundleProcessing> kvp in _directXmlParsers) {
			if (!kvp.Value.ProcessingCompleted) {
				Debug.LogWarning("XMLBundleProcessing:" + kvp.Key + " not Finished ");
				return false;
			}
		}
		
		foreach (BundledXMLParser parser in _instanciatedXMLParsers) {
			if (!parser.ProcessingCompleted)
			{
				Debug.LogWarning("_unlocalizedXMLParsers:" + parser.ComponentType.ToString() + " not Finished ");
				return false;
			}

		}
		
		LogFacade.debug(LogFacade.Context.XMLBundleManager, "XMLBundleManager.ProcessingCompleted() return true;");
		return true;
	}
	
	void LoadXMLBundles() {
		
		LogFacade.debug(LogFacade.Context.XMLBundleManager, "LoadXMLBundles culture=" + CultureInfo.CurrentCulture.ToString());
		_localizedDictLocale = "_" + BundledXML.LocalizedDictLocale;
		List<string> downloadFirstXmlBundles = new List<string>(); 
		List<string> downloadVGoodsXmlBundles = new List<string>(); 
			
		//more important files , download first
		// First pass, are files with _downloadFirst = true, i.e. language files
			
		// Localized XMLs
		_directXmlParsers["UITextDict" + _localizedDictLocale] = new XMLBundleProcessing(GameGlobals.LocalizationHandler.ReadLocalizationXml, true, "UIText", AssetInfo.SourceAsset.DraraRexGame);
		_directXmlParsers["CannedChatDict" + _localizedDictLocale] = new XMLBundleProcessing(GameGlobals.ChatHandler.ReadLocalizationXml, true, "CannedChat", AssetInfo.SourceAsset.DraraRexGame);
		
		// Non-localized XMLs
		_directXmlParsers["NamegenSyllabes"] = new XMLBundleProcessing(GameFlow.NamegenSyllablesXML.ReadDescriptionXml, true, null, AssetInfo.SourceAsset.DraraRexGame);
		// UIText and CannedChat are not in the first batch; they are reached only as follow-ups
		// after their dictionaries are parsed.
		_directXmlParsers["UIText"] = new XMLBundleProcessing(GameGlobals.LocalizationHandler.ReadDescriptionXml, false, null, AssetInfo.SourceAsset.DraraRexGame);
		_directXmlParsers["CannedChat"] = new XMLBundleProcessing(GameGlobals.ChatHandler.ReadDescriptionXml, false, null, AssetInfo.SourceAsset.DraraRexGame);
		_directXmlParsers["MiscTextDict" + _localizedDictLocale] = new XMLBundleProcessing(GameGlobals.LocalizationHandler.ReadLocalizationXml, true, null, AssetInfo.SourceAsset.DraraRexGame);
		
		// Virtual Goods Localized XMLs 
		_directXmlParsers["ItemCatalogDict" + _localizedDictLocale] = new XMLBundleProcessing(GameGlobals.ItemHandler.ReadLocalizationXml, true, "PetAbilities", AssetInfo.SourceAsset.VirtualGoods);
		// Virtual-goods chain: the ItemCatalog dictionary names PetAbilities as its follow-up, and
		// PetAbilities names ItemCatalog.
		_directXmlParsers["PetAbilities"] = new XMLBundleProcessing(GameFlow.PetAbilitiesXML.ReadDescriptionXml, true, "ItemCatalog", AssetInfo.SourceAsset.VirtualGoods);
		_directXmlParsers["ItemCatalog"] = new XMLBundleProcessing(GameGlobals.ItemHandler.ReadDescriptionXml, false, null, AssetInfo.SourceAsset.VirtualGoods);

		// Download first XMLs from the AssetBundle
		foreach (KeyValuePair<string, XMLBundleProcessing> kvp in _directXmlParsers) {
			if (kvp.Value.DownloadFirst) {
				if (kvp.Value.AssetSource == AssetInfo.SourceAsset.DraraRexGame)
				{
					downloadFirstXmlBundles.Add(kvp.Key);
				}
				else if (kvp.Value.AssetSource == AssetInfo.SourceAsset.VirtualGoods)
				{
					downloadVGoodsXmlBundles.Add(kvp.Key);
				}
			}
		}
		
		// Each finished bundle calls OnXMLBundlesDownloaded with its name.
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(this.OnXMLBundlesDownloaded, null, downloadFirstXmlBundles, false);
		
		// Runs alongside the bundle downloads started above.
		StartCoroutine(DownloadVirtualGoodsXMLFiles(downloadVGoodsXmlBundles));
		
		
		// If any constructor throws, the parsers after it are not created, and the exception is
		// only logged.
		try
		{
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(ErrorMessagesXML), "ErrorMessage"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(PrefabXML), "Prefabs"));

			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(PrefabSelectorsXML), "PrefabSelectorsXML"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(EventPrefabsXML), "event_prefabs"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(WorldGraphXML), "world_graph"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(QuestCatalogXML), "QuestCatalog"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(TutorialMessageXML), "TutorialMessage"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(TutorialsXML), "Tutorials"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(CompanionEventsXML), "CompanionEvent"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(LoadingHintsXML), "LoadingScreenHint"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(StatisticDataXML), "WorldStatistics"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(EquipmentSlotFactorXML), "WearableSlotFactor"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(RatingFactorXML), "RatingFactor"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(RarityFactorXML), "RarityFactor"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(MinigameMedalRankingXML), "MinigameMedalRewards"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(DialogXML), "Dialog"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(BadgeRewardsXML), "BadgeRewards"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(EventDisplayPopupXML), "EventDisplayPopup"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(LootsInfoXML), "LootsInfo"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(UseSubConditionInfoXML), "UseSubConditionInfo")); 
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(GiftCardMessagesXML), "UserGiftMessage")); 

			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(VendorCatalogsXML), "vendor_catalogs"));

			//------NEW FORMAT JSON ------
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(AchievementStaticJson), "achievement_static"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(AchievementCharacterJson), "achievement_character"));

			//LEADERBOARD
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(LeaderBoardGamesParser), "leaderboards_games"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(LeaderBoardTopScoresParser), "leaderboards_scores_top"));
			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(LeaderBoardCharacterScoresParser), "leaderboards_scores_character"));

			_instanciatedXMLParsers.Add(new BundledXMLParser(typeof(PetBattlePetsXML), "PetBattlePets"));
		}
		catch (Exception e)
		{
			Debug.LogError("XML_DEBUG XMLBundleManager :" + e.Message);
		}
		
		LogFacade.debug(LogFacade.Context.XMLBundleManager, "LoadXMLBundles DONE");
	}
	
	/// <summary>
	/// Bundle callback: runs the entry's delegate on the asset text, unloads the bundle and marks
	/// the entry complete. If the entry names a follow-up, it starts that bundle with this same
	/// callback, so a chain can run to any length. A name not in _directXmlParsers is ignored,
	/// although its main asset is still fetched first.
	/// </summary>
	private void OnXMLBundlesDownloaded(string name, object data) {
		TextAsset asset = (TextAsset) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
		
		if (_directXmlParsers.ContainsKey(name)) {
			XMLBundleProcessing xmlProc = _directXmlParsers[name];
			
			if (xmlProc.DelegateReadXml != null) {
				xmlProc.DelegateReadXml(asset.text);
				// Save the name so we can know it has been parsed if needed for debugging
				directXMLParsed.Add(name);
			}
			// The bundle is unloaded after the text has gone to the parser, and also when there is
			// no delegate.
			GameFlow.SceneData.UnloadBundle(name);

			xmlProc.ProcessingCompleted = true;
			
			if (xmlProc.NameNextDownload != null) {
				GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(this.OnXMLBundlesDownloaded, null, xmlProc.NameNextDownload, false);
			}
		}
	}
	
	/// <summary>
	/// Returns 0 and the versioned file name: for example, PetAbilities with asset version 12 gives
	/// PetAbilities.12.xml. Returns 1 when the name is not registered, or when it has no AssetInfo,
	/// in which case a configuration error is also published.
	/// </summary>
	private int GetXMLBundleProcessing(string name, out string oname, out XMLBundleProcessing xproc) {
		xproc = null;
		oname = null;
		
		if (!_directXmlParsers.ContainsKey(name)) {
			return 1;
		}
		AssetInfo assetInfo = GameFlow.SceneData.PrefabLibrary.GetAssetInfo(name);
		if (assetInfo == null)
		{
			Debug.LogError("No AssetInfo in AssetInfoDictionary for:" + name);
			GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
			return 1;
		}

		xproc = _directXmlParsers[name];
		oname = name + "." + assetInfo.Version + ".xml";
		return 0;
	}

	
	/// <summary>
	/// Handles the names one at a time, waiting for each download and parse before starting the
	/// next, and follows each follow-up name one step only. A name whose lookup fails is skipped
	/// and never marked complete.
	/// </summary>
	public IEnumerator DownloadVirtualGoodsXMLFiles(List<string> XMLObjList) {
		// Download only the path to XML files that need to be process by the game 
		// Download and process correctly the xml for faster lunching assets
		
		foreach (string name in XMLObjList)
		{
			string fname;
			XMLBundleProcessing xproc;
			
			if (GetXMLBundleProcessing(name, out fname,  out xproc) != 0) {
				Debug.LogError("XML_DEBUG GetXMLBundleProcessing != 0 '" + name + "'");
				continue;
			}

			yield return StartCoroutine(DownloadAndParseXML(Configuration.VirtualGoodsXMLPath + "/" + fname, xproc.DelegateReadXml));

			directXMLParsed.Add(name);
			// Marked complete even when the download or parse failed, because DownloadAndParseXML
			// only logs and notifies.
			xproc.ProcessingCompleted = true;

			// xproc is replaced below by the follow-up's entry, so the completion flag set after
			// the second download belongs to the follow-up.
			if (xproc.NameNextDownload == null)
				continue;

			// Next Process from this file
			if (GetXMLBundleProcessing(xproc.NameNextDownload, out fname, out xproc) != 0)
			{
				continue;
			}

			yield return StartCoroutine(DownloadAndParseXML(Configuration.VirtualGoodsXMLPath + "/" + fname, xproc.DelegateReadXml));
			
			directXMLParsed.Add(name);
			xproc.ProcessingCompleted = true;
		}

		LogFacade.debug(LogFacade.Context.XMLBundleManager, "DownloadVirtualGoodsXMLFiles DONE");

		yield return null;
	}

	
	/// <summary>
	/// Fetches the url with WWW and passes its text to the parser; an exception thrown by the
	/// parser is logged and raises an asset download error notification. On a download error, a
	/// parser whose target is a BundledXML is told through OnDownloadError; otherwise the generic
	/// notification is sent.
	/// </summary>
	public static IEnumerator DownloadAndParseXML(string url, DelegateProcessXml parser) {
		WWW www = new WWW(url);

		yield return www;

		if (www.error == null) {
			try
			{
				if (parser != null)
				{
					parser(www.text);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.Message + " " + ex.StackTrace);
				GameGlobals.Notifier.Notify(GameError.Code.ASSET_BUNDLE_DOWNLOAD);
			}
		}
		else {
			Debug.LogError("Download error: " + www.error + ". URL: " + url);

			// Unfortunately, we can't work with the Bundle parser. because multiple XML get parsed by the same parser.
			if (parser.Target is BundledXML)
			{
				BundledXML bundledXMLParser = (BundledXML)parser.Target;
				bundledXMLParser.OnDownloadError(www.error);
			}
			else
			{
				GameGlobals.Notifier.Notify(GameError.Code.ASSET_BUNDLE_DOWNLOAD);
			}
		}
	}

	public IEnumerator ReloadVirtualGoods()
	{
		yield return null;
	}
	
}
