/*
 * Runs a loading overlay that stays alive across level loads. EnableLoading(true) builds the
 * screen prefab on first use and caches its child widgets, then picks a level background and plays
 * a foliage-and-flash intro; when the flash ends, the server manager is asked to load the level.
 * While loading, other code reports queued and finished items, which move a progress bar that
 * never goes backwards. Event info from the description handler fills an ad rotation queue and may
 * download one ad prefab, which is shown over the hints. EnableLoading(false) lets Update fade the
 * overlay out, then passes pending shop, event-popup, guest-pass and tribe notifications to the
 * HUD.
 */
using A2m.Server;
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UILoading")]
public class UILoading : MonoBehaviour 
{
    /// <summary>
    /// Raised with true when Show makes the screen visible, and with false on the frame Update's
    /// fade reaches zero alpha.
    /// </summary>
    public delegate void LoadingScreenHandler(bool isOpen);
    public static event LoadingScreenHandler OnLoadingScreenFade;
    
	/// <summary>
	/// Full progress-bar width in UI units. SetDownloadInfos multiplies the 0..1 fraction by it, so
	/// half progress gives a width of 52.5.
	/// </summary>
	private const float MAX_WIDTH            = 105.0f; 
    private const float LOADING_ELEMENTS_MOVEMENT = 70.0f;
    /// <summary>
    /// Margin kept between the bottom of the ad container and the 640-unit screen height used in
    /// OnAdsDownloaded.
    /// </summary>
    private const float AD_MIN_DISTANCE_FROM_BOTTOM = 10.0f; 

    /// <summary>
    /// Placeholder container shown while loading is enabled. Show hides it again once the
    /// instantiated screen exists, and Update hides it during the fade.
    /// </summary>
    public UIContainer LoadingDefault       = null;
    /// <summary>
    /// Prefab instantiated by InstantiateLoadingScreen the first time loading is enabled; later
    /// loads reuse that instance.
    /// </summary>
    public GameObject LoadingScreenDefault  = null;
	
	/// <summary>
	/// Indexed by BackgroundPrefabType values, so entry 0 (None) is never read. A missing or empty
	/// entry makes SetBackground fall back to the default texture.
	/// </summary>
	public List<string> BackgroundPrefabName= new List<string>();
	/// <summary>
	/// Applied when no level-specific background applies or when its bundle cannot be found after
	/// download.
	/// </summary>
	public Texture2D DefaultOokLoadingbackground = null;
	

    /// <summary>
    /// Lets Init subscribe to events only once, even though both Start and EnableLoading call it.
    /// </summary>
    bool                        _init               = false;
    bool                        _displayAd          = false;
    bool                        _displayEventPopupMenu = false;
    /// <summary>
    /// True while a loading screen is requested. Update fades the overlay out only while this is
    /// false.
    /// </summary>
    bool                        _loading            = false;
    bool                        _displayNewZenveLinItemMenu = false;
    bool                        _displayTribeSelectionReminder = false;
    bool                        _displayGuestPassExpired = false;
    /// <summary>
    /// Highest progress fraction shown so far. Only a SetDownloadInfos(0,0) call, which Show makes,
    /// lowers it.
    /// </summary>
    float                       _downloadPercentage = 0.0f;
    /// <summary>
    /// Compared with the incoming event in OnEventInfo so the per-event display counters reset only
    /// when the active event changes.
    /// </summary>
    int                         _lastDisplayedEventID = -1;
    int                         _currentMainEventID = -1;
    /// <summary>
    /// Release date stored by OnNewCashshopItemAvailable and handed to the HUD when loading ends.
    /// </summary>
    long                        _newestReleaseItemDate = 0;
    UILabel                     _progressBar        = null;
    UILabel                     _progressBarText    = null;
    UIContainer                 _loadingScreenContainer = null;
    UIContainer                 _downloadedContainer = null;
	/// <summary>
	/// Instance built from LoadingScreenDefault. While it is null, EnableLoading instantiates the
	/// prefab instead of calling Show, and every widget field below is still null.
	/// </summary>
	GameObject                  _downloadedLoadingScreen = null;
    UILabel                     _logingErrorLabel = null;

    UITransitionHandler         _leftFoliageTransHandler = null;
    UITransitionHandler         _rightFoliageTransHandler = null;
    UILabel                     _leftFoliageLabel   = null;
    UILabel                     _rightFoliageLabel  = null;
    UILabel                     _greenBackgroundLabel = null;
    UILabel                     _backgroundLabel    = null;
    UIContainer                 _adsMessageContainer = null;    
    UIContainer                 _hintContainer      = null;
    UILabel                     _hintTitle          = null;
    UILabel                     _hintText           = null;
    UILabel                     _levelTitleLabel    = null;
    UILabel                     _levelTitleHighlightLabel = null;
    UILabel                     _controlHintDisplay = null;
	UILabel						_gameIntroText		= null;
    /// <summary>
    /// Start and end points of the foliage slide in StartIntro. InitIntro places both foliage
    /// labels at the start points.
    /// </summary>
    Vector2                     LEFT_FOLIAGE_START_POS = new Vector2(-280.0f, 0.0f);
    Vector2                     LEFT_FOLIAGE_END_POS = new Vector2(-428.0f, 0.0f);
    Vector2                     RIGHT_FOLIAGE_START_POS = new Vector2(350.0f, 0.0f);
    Vector2                     RIGHT_FOLIAGE_END_POS = new Vector2(494.0f, 0.0f);
    /// <summary>
    /// Point the ad container is centered on before it is pushed up away from the bottom edge.
    /// </summary>
    Vector2                     EVENT_CONTAINER_CENTER_POS = new Vector2(400.0f, 500.0f);

    /// <summary>
    /// Prefix joined with the active event ID to build the localization key logged when an ad is
    /// shown.
    /// </summary>
    string                      _brandName          = "Brand_Name_For_Ads_";    
    /// <summary>
    /// Currently instantiated ad. DisplayEventAd will not show the ad container while this is null.
    /// </summary>
    GameObject                  _ads_go             = null;
    /// <summary>
    /// Set to false after the first automatic event popup and never set back in this class, so each
    /// instance raises at most one.
    /// </summary>
    bool                        _canDisplayAutoPopup=  true;
	int 						_adDisplayCount		= 0;
	int							_eventPopupDisplayCount = 0;
	int 						_tribeSelectionReminderCount = 0;
    bool                        _initSequenceDone   = false;
    bool                        _characterSelectedFlow  = false;

    #region Download Management
    /// <summary>
    /// Names queued but not yet finished. Names are removed on completion, and duplicates are not
    /// added twice.
    /// </summary>
    List<string>                _itemsToDownload    =new List<string>();
    int                         _itemDownloadedCount= 0;
    /// <summary>
    /// Fixed denominator for the progress bar, independent of how many names are actually queued.
    /// </summary>
    int                         _maxItemNumber      = 67;
    #endregion

    #region Ads management
    /// <summary>
    /// One record per event in the ad rotation queue. Records are never removed; DisplayAd is
    /// refreshed on each event info.
    /// </summary>
    private class AdInfos
    {
        public int              EventID                 = -1;
        public bool             DisplayAd               = false;
		public FrequencyType    Frequency               = FrequencyType.Default;
        /// <summary>
        /// An entry with ThreeTimesPerDay frequency is eligible in the rotation only while this is
        /// 0.
        /// </summary>
        public int              NumberOfTimesShown      = 0;
    }
    
    List<AdInfos>               _adsInfos               = new List<AdInfos>();
    /// <summary>
    /// Index in _adsInfos of the last ad picked, where -1 means before the first entry.
    /// </summary>
    int                         _lastAdShown            = -1;
	#endregion
	
	#region Loading screen background management
	/// <summary>
	/// Values double as indices into BackgroundPrefabName, and None (0) means no level-specific
	/// background.
	/// </summary>
	enum BackgroundPrefabType
	{
		None		= 0,
		BoneTribe	,
		CrossroadTribe	,
		OutlawTribe	,
		ShadowTribe	,
		MiniGames	,
        WildTribe,
		PetMasters	,
		
	}
	#endregion
	
	#region Reset Management

    public int  TribeSelectionReminderCount { get { return _tribeSelectionReminderCount = 0; } set { _tribeSelectionReminderCount = value; } }

    /// <summary>
    /// SetScreenElements sets this to true the first time it shows the game intro text, so that
    /// text appears on only one level-name loading screen until outside code sets this back.
    /// </summary>
    public bool CharacterSelectedFlow { set { _characterSelectedFlow = value; } }
    /// <summary>
    /// Once true, AddItemToDownloadCount and AddItemDownloadedCount ignore their calls, so progress
    /// tracking stops.
    /// </summary>
    public bool InitSequenceDone { get { return _initSequenceDone; } set { _initSequenceDone = value; } }

	#endregion
    
    #region Init
	void Awake()
	{
        // Reparents under RoomManager's permanent UI folder and registers this instance as
        // GameFlow.LoadingScreen, which is how the rest of the game reaches it.
        gameObject.transform.parent = RoomManager.GetPermanentUIFolder().transform;
        GameFlow.LoadingScreen = this;

    }
    
    void Start()
    {
        Init();    
    }

    /// <summary>
    /// EnableLoading also calls this because another object can request loading before this
    /// component's Start has run.
    /// </summary>
    void Init()
    {
        if (!_init)
        {

            
            // The container on this object is the whole overlay whose alpha Update fades and whose
            // display EnableLoading toggles.
            _loadingScreenContainer = GetComponent<UIContainer>();
            GameGlobals.DescriptionHandlerInfo.OnEventInfo += this.OnEventInfo;
            GameGlobals.DescriptionHandlerInfo.OnTribeReminder += this.OnTribeReminder;
            GameGlobals.CashShopHandler.OnNewCashshopItemAvailable += this.OnNewCashshopItemAvailable;
            LoadingDefault.SetDisplay(false);
            _init = true;
        }
    }

    /// <summary>
    /// Removes the same three handlers Init added, but only on application quit.
    /// </summary>
    void OnApplicationQuit()
    {
        GameGlobals.DescriptionHandlerInfo.OnEventInfo -= this.OnEventInfo;
        GameGlobals.DescriptionHandlerInfo.OnTribeReminder -= this.OnTribeReminder;
        GameGlobals.CashShopHandler.OnNewCashshopItemAvailable -= this.OnNewCashshopItemAvailable;
    }
    #endregion

    #region Update
    /// <summary>
    /// When not loading, alpha falls by 0.75 per second, so a full fade from 1 takes about 1.33
    /// seconds. While loading, the overlay is re-shown if something else hid it.
    /// </summary>
    void Update()
    {
        if (!_loading)
        {
            if (_loadingScreenContainer.GetColor().a > 0)
            {
                if (LoadingDefault.GetDisplay())
                {
                    LoadingDefault.SetDisplay(false);
                }
                float alpha = _loadingScreenContainer.GetColor().a;
                alpha -= 0.75f * Time.deltaTime;
                // The hide and notification steps run only on the frame alpha crosses zero. After
                // that the alpha > 0 check skips the branch, so they run once per fade.
                if (alpha < 0) { 
                    alpha = 0.0f; 
                    _loadingScreenContainer.SetDisplay(false);

                    if (OnLoadingScreenFade != null)
                        OnLoadingScreenFade(false);

                    if (GameFlow.HUDWindow != null)
                    {
                        GameFlow.HUDWindow.SetLoadingScreenOn(false);
                    }
                    if (_downloadedContainer != null)
                        _downloadedContainer.SetDisplay(false);
                }
                _loadingScreenContainer.SetAlpha(alpha);
            }
        }
		

        if (_loading && !_loadingScreenContainer.GetDisplay())
        {
            _loadingScreenContainer.SetDisplay(true);
        }
    }
    #endregion

    #region Loading screen management

    /// <summary>
    /// Called when an item to download is added in queue
    /// Used to help handle loading screen progress bar
    /// </summary>
    /// <param name="what">Item laoded</param>
	public void AddItemToDownloadCount(string what)
	{
        // Items are tracked only before the init sequence is done. A name already queued is not
        // added again; it is only logged when tracing is on.
        if (!_initSequenceDone)
        {
            if (_itemsToDownload.Contains(what))
            {
                if (GameFlow.TraceInitialLoading)
                {
                    LogFacade.debug(LogFacade.Context.UILoading, "LOAD_ADD: [" + what + "] ERROR: Already in list!");
                }
            }
            else
            {
                _itemsToDownload.Add(what);
                if (GameFlow.TraceInitialLoading)
                {
                    LogFacade.debug(LogFacade.Context.UILoading, "LOAD_ADD: [" + what + "] #" + _itemsToDownload.Count);
                }
            }
        }
    }

    /// <summary>
    /// Called when an item is fully downloaded
    /// Used to help handle loading screen progress bar
    /// </summary>
    /// <param name="what">Item laoded</param>
	public void AddItemDownloadedCount(string what)
	{
        if (!_initSequenceDone)
        {
            // Only names added beforehand are removed and counted. The bar is refreshed either
            // way, against the fixed total: 33 of 67 gives 0.49 and a width of about 51.7.
            if (_itemsToDownload.Contains(what))
            {
                _itemsToDownload.Remove(what);
                _itemDownloadedCount++;
                if (GameFlow.TraceInitialLoading)
                {
                    LogFacade.debug(LogFacade.Context.UILoading, "LOAD_DLD: [" + what + "] #" + _itemsToDownload.Count);
                }
            }
            else  if (GameFlow.TraceInitialLoading)
            {
                LogFacade.debug(LogFacade.Context.UILoading, "LOAD_DLD: [" + what + "] ERROR: Was not added in list beforehand!");
            }
            SetDownloadInfos(_itemDownloadedCount, _maxItemNumber);
        }
	}

    /// <summary>
    /// Set Download values for UI element
    /// </summary>
    /// <param name="downloaded">Item(s) downloaded</param>
    /// <param name="totalToDownload">Total item(s) to download</param>
	public void SetDownloadInfos(int downloaded , int totalToDownload)
	{
        // The (0,0) pair is the reset that Show uses, and it is the only way the stored percentage
        // goes down.
        if (downloaded == 0 && totalToDownload == 0)
        {
            _downloadPercentage = 0.0f;
        }
        else
        {
            // With a total of 0 but a positive count, the total becomes the count after logging,
            // so the ratio is 1 and the bar fills.
            if (totalToDownload == 0)
            {
                GameFlow.LogError("totalToDownload == 0");
                totalToDownload = downloaded;
            }

            // Clamp keeps the ratio in 0..1 even when more items finish than the total. Max stops
            // the bar moving back: after 0.6 is shown, a report of 0.4 leaves it at 0.6.
            float percentage = Mathf.Clamp((((float)downloaded) / ((float)totalToDownload)), 0.0f, 1.0f);
            _downloadPercentage = Mathf.Max(percentage, _downloadPercentage);
        }

        // _progressBar is assigned only in InstantiateLoadingScreen, so the screen must have been
        // instantiated before progress is reported.
        _progressBar.RenderWindow.WindowParams.width = Mathf.Clamp(_downloadPercentage * MAX_WIDTH, 0.0f, MAX_WIDTH);
	}

	#endregion

    #region Loading screen
    /// <summary>
    /// Acts only when the requested state differs from the current one, so repeated calls with the
    /// same value do nothing.
    /// </summary>
    public void EnableLoading(bool enable)
    {
        Init();
        if (_loading != enable)
        {
            if (!enable)
            {
                if (GameFlow.TraceInitialLoading && _itemsToDownload.Count != 0)
                {
                    LogFacade.debug(LogFacade.Context.UILoading, "LOAD_ENA: ERROR: There are still items to download! #" + _itemsToDownload.Count);
                }
            }
            else
            {
                // Tags errors raised from now on as happening during loading.
                GameGlobals.Notifier.When = GameError.TNNWCode.When.Load;

                GameFlow.ErrorState = GameFlow.GameState.LoadingScreen;
            }
            _loading = enable;
            LoadingDefault.SetDisplay(enable);

            if (_loading)
            {
                _loadingScreenContainer.SetDisplay(true);
                // On first use, InstantiateLoadingScreen builds the screen and calls Show itself;
                // afterwards the cached instance is just shown again.
                if (_downloadedLoadingScreen == null)
                {
                    LoadingDefault.SetDisplay(true);
                    InstantiateLoadingScreen(LoadingScreenDefault);
                }
                else
                    Show();
                // Runs after Show, so the choice among control hint, intro text and hint container
                // uses the _displayAd value OnEventInfo left.
                SetScreenElements();
            }
            else
            {
                // hack: check last instance since it can be nulled during the downloads
                if (GameFlow.HUDWindow != null && !GameFlow.HUDWindow.PlayerInNewbZone)// we got an info handler
                {
                    bool checkedTribeMemberShip = GameFlow.HUDWindow.HandleNonmembersInTribeAreas();

                    // Guest-pass expiry set by ShowExpireGuestPass is logged once and cleared, and
                    // only when the HUD exists outside the newbie zone.
                    if (_displayGuestPassExpired)
                    {
                        _displayGuestPassExpired = false;
                        Omniture.LogOmniture("MQStats.trackGPassExpired");
                    }

                    // While the player was in the newbie zone, shop and event-popup flags stay set
                    // and wait for a later loading end.
                    if (!GameFlow.HUDWindow.PlayerWasInNewbZone)
                    {
                        GameFlow.HUDWindow.AddNewNCMallItemsNotification(_newestReleaseItemDate);

                        if (_displayNewZenveLinItemMenu)
                        {
                            _displayNewZenveLinItemMenu = false;
                            GameFlow.HUDWindow.AddNewNCMallItemsNotification(_newestReleaseItemDate);
                            GameFlow.HUDWindow.NotificationProxy.AccumulateNcMallNotification();
                        }

                        // The popup counts only when both the server asked for it and no auto
                        // popup has been shown yet by this instance.
                        if (_displayEventPopupMenu && _canDisplayAutoPopup)
                        {
                            _displayEventPopupMenu = false;
                            _canDisplayAutoPopup = false;
                            _eventPopupDisplayCount++;

                            GameGlobals.CharacterHandler.UpdateLastAutoPopupClick(_currentMainEventID);
                        }
                    }

                    // The tribe reminder is not held back by the newbie-zone check, only by the
                    // HUD and current-zone checks above.
                    if (_displayTribeSelectionReminder)
                    {
                        _displayTribeSelectionReminder = false;
                        _tribeSelectionReminderCount++;
                        GameFlow.HUDWindow.AddTribeNotification();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the bar to empty and alpha to 1, and hides the ad until OnAdsDownloaded shows one. It
    /// then picks a hint and background; the background path ends in the intro that starts level
    /// loading.
    /// </summary>
    private void Show()
    {
        LoadingDefault.SetDisplay(false);

        SetDownloadInfos(0,0);
        _loadingScreenContainer.SetAlpha(1.0f);

        DisplayEventAd(false);
        _loadingScreenContainer.SetDisplay(true);
        _downloadedContainer.SetDisplay(true);

        if (OnLoadingScreenFade != null)
            OnLoadingScreenFade(true);

        if (GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.SetLoadingScreenOn(true);
        }

        GetHints();
		SetBackground();

        // The follow camera is switched back on whenever the screen is shown.
        if (GameFlow.CameraManager != null && GameFlow.CameraManager.GetFollowCamGO() != null)
            GameFlow.CameraManager.GetFollowCamGO().active = true;
    }

	/// <summary>
	/// Chooses by the current level, first match wins: pet masters arena, mini-game or "minihub"
	/// name, then the Bone, Outlaw, Shadow and Wild tribes or their named teaser levels, then
	/// UberTribe and Crossroad both as CrossroadTribe. A Bone-tribe mini-game therefore gets
	/// MiniGames.
	/// </summary>
	void SetBackground()
	{
		BackgroundPrefabType backgroundPrefab = BackgroundPrefabType.None;
		
		if ( GameFlow.WorldGraph != null )
		{
			WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel( GameFlow.LevelName );
			
			if ( levelInfo != null )
			{
				if ( levelInfo.IsPetMastersArena() == true )
				{
					backgroundPrefab = BackgroundPrefabType.PetMasters;
				}
				else if ( levelInfo.IsAMiniGame() == true || 
					levelInfo.Name.ToLower().Contains( "minihub" )  )
				{
					backgroundPrefab = BackgroundPrefabType.MiniGames;
				}
				else if ( levelInfo.Tribe == TribeType.Bone ||
					levelInfo.Name.ToLower().Contains( "lv_bon_teaser01" )  )
				{
					backgroundPrefab = BackgroundPrefabType.BoneTribe;
				}
				else if ( levelInfo.Tribe == TribeType.Outlaw ||
					levelInfo.Name.ToLower().Contains( "lv_out_teaser01" ) )
				{
					backgroundPrefab = BackgroundPrefabType.OutlawTribe;
				}
				else if ( levelInfo.Tribe == TribeType.Shadow ||
					levelInfo.Name.ToLower().Contains( "lv_shd_teaser01" ) ||
					levelInfo.Name.ToLower().Contains( "lv_shd_minitrail01" ) )
				{
					backgroundPrefab = BackgroundPrefabType.ShadowTribe;
				}
				else if ( levelInfo.Tribe == TribeType.Wild ||
					levelInfo.Name.ToLower().Contains( "lv_wld_teaser01" )  )
				{
					backgroundPrefab = BackgroundPrefabType.WildTribe;
				}
				else if ( levelInfo.Tribe == TribeType.UberTribe ||
					levelInfo.Tribe == TribeType.Crossroad ) 
				{
					backgroundPrefab = BackgroundPrefabType.CrossroadTribe;
				}
			}
		}

		AssetInfo assetInfo = null;
		// All four checks must pass to download a background. Otherwise the default texture is
		// used and the intro starts at once, with no download.
		if ( backgroundPrefab != BackgroundPrefabType.None &&
			BackgroundPrefabName.Count > (int)backgroundPrefab && 
			string.IsNullOrEmpty( BackgroundPrefabName[(int)backgroundPrefab] ) == false && 
			GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue( BackgroundPrefabName[(int)backgroundPrefab], out assetInfo ) == true 
			)
		{
            // enable intro to avoid flicker
            InitIntro();

			//start downloading the preset intro with the background
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle( new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate( this.OnBackgroundLoaded ), null,
				BackgroundPrefabName[(int)backgroundPrefab], false /*enable finished only after bundle and all dependnencies are completed*/);
		}
		else
		{
			//put the server's default background otherwise
			_backgroundLabel.ChangeNormalBackground( DefaultOokLoadingbackground );
			//start the animation
			StartIntro();
		}
		
	}
	
	/// <summary>
	/// Download callback that takes the background texture from the UILabel on the bundle's main
	/// prefab. Both branches start the intro, so level loading goes on even when the bundle is
	/// missing.
	/// </summary>
	void OnBackgroundLoaded ( string prefabName, object data)
	{
		AssetBundleDownload bundle;
		//Look for the object in the next loaded preset bundle
		if ( GameFlow.SceneData.AssetBundleObjects.TryGetValue( prefabName, out bundle ) == true )
		{
			GameObject loadingAssetBundlePrefab = (GameObject)bundle.GetMainAsset();
			_backgroundLabel.ChangeNormalBackground(loadingAssetBundlePrefab.GetComponent<UILabel>().GetNormalBackground());
		}
		else
		{
			//and put default server one in case it does not exist
			_backgroundLabel.ChangeNormalBackground( DefaultOokLoadingbackground );
		}
		
		//start the animation
		StartIntro();
	}

    /// <summary>
    /// Unlike EnableLoading(false), this sets alpha to 0 at once, so Update has nothing to fade. It
    /// skips the fade event, the HUD notifications and the pending-flag flush.
    /// </summary>
    public void HideImmediately()
    {
        _loading = false;
        LoadingDefault.SetDisplay(false);
        _loadingScreenContainer.SetDisplay(false);
        _loadingScreenContainer.SetAlpha(0.0f);

        DisplayEventAd(false);

        if (GameFlow.TraceInitialLoading && _itemsToDownload.Count != 0)
        {
            LogFacade.debug(LogFacade.Context.UILoading, "LOAD_ENA: ERROR: There are still items to download! #" + _itemsToDownload.Count);
        }        
    }

    //this function is used to change the portal materials for the timed event
    void ChangeTimedEventPortalSetDressing ( string timedEventName)
    {
        // Each '&'-separated part is added to PortalController.receivedTimeEvents. Only scene
        // portals whose timedEventId equals the whole timedEventName start their animation.
        if (string.IsNullOrEmpty(timedEventName) == false)
        {
            PortalController[] portals = FindObjectsOfType(typeof(PortalController)) as PortalController[];

            //add all received portal events to the global list in PortalController
            string[] events = timedEventName.Split('&');
            foreach( string evt in events )
            {
                PortalController.receivedTimeEvents.Add( evt );
            }
            
            //check to see if the loaded level has any portals that are affected by the new timed event.
            foreach (PortalController portal in portals)
            {
                if ( string.IsNullOrEmpty( portal.timedEventId ) == false && portal.timedEventId.Equals( timedEventName ) )
                {
                    portal.PortalAnimationOn();
                }
            }

            
        }
    }
    #endregion

    #region Event Ads
    /// <summary>
    /// Handler for event info from the description handler. It updates HUD notifications and icons,
    /// records the active event, and sets the auto-popup flag for registered characters. It then
    /// refreshes the ad queue and moves the rotation to the next eligible ad, whose download it
    /// starts.
    /// </summary>
    void OnEventInfo(int eventId, bool displayAd, bool displayPopupMenu, bool displayPopupIcon, List<DescriptionHandler.SecondaryEventInfo> secondaryEvents, bool displayAutoPopup, string timedEventName  )
    {
        GameFlow.HUDWindow.NotificationProxy.AccumulateEventNotifications(eventId, secondaryEvents, timedEventName);
		
		// The social event timer starts only when level info exists and the level is not a
		// mini-game.
		if (GameFlow.InfoLevel != null && !GameFlow.InfoLevel.IsAMiniGame())
			GameFlow.HUDWindow.GetTimedSocialEventNotifier.StartNotificationTimer();

        GameFlow.EventPrefabsXML.ActiveEventID = eventId;
        _currentMainEventID = eventId;

        // Popup and ad counters reset only when the active event changes, not on every event info.
        if (_lastDisplayedEventID != GameFlow.EventPrefabsXML.ActiveEventID)
        {
            _lastDisplayedEventID = GameFlow.EventPrefabsXML.ActiveEventID;
			_eventPopupDisplayCount = 0;
			_adDisplayCount = 0;
        }

        GameFlow.HUDWindow.SetEventPopupIconsEvents(eventId, displayPopupIcon, secondaryEvents);

        // we may want to check levelGraph and decide to fall back on default seasonal ouches if these goals are not scheduled.
        bool displayPopup = true;

        // Manage popup
        _displayEventPopupMenu = displayPopup && GameGlobals.CharacterInfos.PlayerInfos.Character.Registered && displayAutoPopup;

        // Manage ads
        _displayAd = false;
        // displayPopup is set to true just above, so the queue update and ad selection run on
        // every call.
        if (displayPopup)
        {
            #region Manage event infos queue
            //1. From the event info received, make sure a ad frequency info exists
            MakeSureAdInfoExists(eventId, displayAd);

            //2. From the event info received, make sure AD informations exists for secondary events
            foreach (DescriptionHandler.SecondaryEventInfo secondaryEvent in secondaryEvents)
            {
                MakeSureAdInfoExists(secondaryEvent.EventId, secondaryEvent.DisplayAd);
            }
            #endregion

            // retrieve the next ad that should be shown, wrapping around the queue once
            int lastAdShown = _lastAdShown;
            // With 3 entries and _lastAdShown at 0, the loop checks 1, then 2, skips -1, then
            // checks 0 last and stops. If nothing is eligible, the index ends where it started. An
            // empty queue goes from -1 to -1 and stops at once.
            while (true)
            {
                // Stepping past the end lands on -1, a slot that is skipped so the loop wraps to
                // entry 0 next.
                if (++_lastAdShown >= _adsInfos.Count)
                    _lastAdShown = -1;

                if (_lastAdShown != -1)
                {
                    AdInfos adsInfos = _adsInfos[_lastAdShown];
                    if (adsInfos.DisplayAd && (adsInfos.Frequency != FrequencyType.ThreeTimesPerDay || adsInfos.NumberOfTimesShown == 0))
                    {
                        _displayAd = true;
                        break;
                    }
                }

                if (_lastAdShown == lastAdShown)
                    break;
            }

            if (_displayAd)
            {
				// If the ad prefab is not in the level library, no ad is shown this time, but the
				// rotation index stays moved.
				if (DownloadAdPrefab(_adsInfos[_lastAdShown].EventID, OnAdsDownloaded) == false)
                    _displayAd = false;
                    
            }
        }
    }

    /// <summary>
    /// For an existing entry, only DisplayAd is updated and the frequency kept from creation stays.
    /// A new entry gets the server frequency, or Default without XML info, and joins the end of the
    /// rotation.
    /// </summary>
    private void MakeSureAdInfoExists(int eventID, bool displayAd)
    {
        bool exists = false;
        foreach (AdInfos adInfos in _adsInfos)
        {
            if (adInfos.EventID == eventID)
            {
                adInfos.DisplayAd = displayAd;
                exists = true;
                break;
            }
        }

        if (!exists)
        {
            AdInfos newAdInfo = new AdInfos();
            newAdInfo.EventID = eventID;
            newAdInfo.DisplayAd = displayAd;

            // get the server defined frequency
            EventDisplayPopupXML.EventDisplayPopupInfo xmlInfo = GameFlow.EventDisplayPopupXML.GetEventDisplayPopupInfo(eventID);
            if (xmlInfo != null)
                newAdInfo.Frequency = xmlInfo.AdFrequency;

            // add the info in queue
            _adsInfos.Add(newAdInfo);
        }
    }

    /// <summary>
    /// Returns false without downloading when the resolved name is not in the level's prefab
    /// library. True means the download has started and prefabRdyCB will run later.
    /// </summary>
    private bool DownloadAdPrefab(int eventId, AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate prefabRdyCB)
    {
        string adPrefabName = GameFlow.ResolveEventPrefab(eventId, "Event_Ads");

        AssetInfo assetInfo = null;
        if (GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(adPrefabName, out assetInfo))
        {
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(prefabRdyCB, null,
                                                                                    adPrefabName, true);
            return true;
        }
        else
        {
            return false;
        }
    }

    // display or hide the advertisement component
    private void DisplayEventAd(bool display)
    {
        // Does nothing until the screen is instantiated and the ad container found. Showing an ad
        // hides the intro text, hints and control hint so they do not overlap it.
        if (_adsMessageContainer != null)
        {
            // dont't allow display if no pub available
            display = display && _ads_go != null;

            _adsMessageContainer.SetDisplay(display);
			
            if (display)
            {
				_adDisplayCount++;
                // The pending-ad flag is used up once the ad is really on screen.
                _displayAd = false;
                if (_gameIntroText != null)
                    _gameIntroText.SetDisplay(false);
                if (_hintContainer != null)
                    _hintContainer.SetDisplay(false);
                if (_controlHintDisplay != null)
                    _controlHintDisplay.SetDisplay(false);
            }
        }
    }
    #endregion

    #region EventHandlers
    /// <summary>
    /// Only records the date and raises a flag; the HUD is told when loading next ends.
    /// </summary>
    void OnNewCashshopItemAvailable(long newestReleaseItemDate)
    {
        _newestReleaseItemDate = newestReleaseItemDate;
        _displayNewZenveLinItemMenu = true;
    }

    void OnTribeReminder()
    {


        // Raises the flag only while the counter is 0 or less. EnableLoading increments the
        // counter when it shows the reminder, which stops later reminders until the counter is set
        // again.
        _displayTribeSelectionReminder = _tribeSelectionReminderCount <= 0;
    }
    #endregion
	
	#region Event Ads Download Handler
	/// <summary>
	/// Called when the ad file download is completed
	/// </summary>
	/// <param name="assetName">The name of the downloaded AS file</param>
	/// <param name="data">The string that need to replace the internal in the link</param>
	public void OnAdsDownloaded(string assetName, object data)
	{
        AssetBundleDownload bundle;
        // Ignored if the bundle is not registered or the screen has not been built yet, since
        // there is no container to hold the ad.
        if (GameFlow.SceneData.AssetBundleObjects.TryGetValue(assetName, out bundle) && _adsMessageContainer != null)
        {
            if (_ads_go != null)
            {
                UILabel lbl = _ads_go.GetComponent<UILabel>();
                if (lbl != null)
                    lbl.SetDisplay(false);
                // The previous ad is destroyed before the new one is made, so only one ad instance
                // exists at a time.
                Destroy(_ads_go);
                _ads_go = null;
            }

            GameObject adsResource = (GameObject)bundle.GetMainAsset();
            _ads_go = (GameObject)Instantiate(adsResource);
            _ads_go.transform.parent = _adsMessageContainer.transform;

            // Both containers refresh their children after reparenting so the new ad is picked up.
            _loadingScreenContainer.UpdateChilds();
            _adsMessageContainer.UpdateChilds();
			
			UILabel asLabel = _ads_go.GetComponent<UILabel>();

			if ( asLabel != null )
			{
				Texture2D texture = asLabel.GetNormalBackground();
				// The label and the container take the texture's pixel size so the ad is not
				// stretched.
				if ( texture != null )
				{
					Vector2 size = new Vector2( texture.width, texture.height );
					asLabel.SetScale( size );
					_adsMessageContainer.SetScale( size );
				}
			}

            // A 300x200 ad is placed at (250,400), and its bottom at 600 is within 630, so it
            // stays put. A 300-high ad would reach 650, be 20 over, and move up to y 330.
            _adsMessageContainer.SetPosition(EVENT_CONTAINER_CENTER_POS - _adsMessageContainer.GetScale() / 2.0f);
            float offsetFromBottom = _adsMessageContainer.GetPosition().y + _adsMessageContainer.GetScale().y - (640.0f - AD_MIN_DISTANCE_FROM_BOTTOM);
            if (offsetFromBottom > 0)
                _adsMessageContainer.SetPosition(_adsMessageContainer.GetPosition().x, _adsMessageContainer.GetPosition().y - offsetFromBottom);
			
            // Shown only after sizing and positioning so the ad appears in its final place.
            DisplayEventAd(true);
			
			string brandName = _brandName + GameFlow.EventPrefabsXML.ActiveEventID;
			// The brand key is replaced in place with its localized text before it is logged.
			GameGlobals.LocalizationHandler.GetUIText( brandName, out brandName );
			Omniture.LogOmniture("MQStats.brandedLoader", brandName);
            Omniture.LogOmniture("MQStats.adContent", GameFlow.EventPrefabsXML.ActiveEventID, "Event loading screen");
        }
    }
    
	#endregion

    #region Screen elements handling
    /// <summary>
    /// Keeps hints whose MinLevel..MaxLevel range includes the player's global level and whose
    /// lists allow the current level. An empty include list allows every level. One is picked at
    /// random, and the title and text stay empty when none match or there is no player info.
    /// </summary>
    void GetHints()
    {
        string title = string.Empty;
        string hint = string.Empty;
        WorldGraphDefines.LevelInfo currentLevel = null;

        if (GameFlow.WorldGraph != null)
        {
            currentLevel = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName);
        }



        if (GameGlobals.CharacterInfos.PlayerInfos != null)
        {

			List<HintsMessageDefines.HintsData> filteredHints = new List<HintsMessageDefines.HintsData>();

			foreach ( HintsMessageDefines.HintsData hintData in GameFlow.HintsMessages.GetHintsMessages() )
			{
				if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel > hintData.MaxLevel ||
				    GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel < hintData.MinLevel)
                    continue;

                // Without current level info, the include and exclude lists are not checked.
                if (currentLevel != null)
                {
                    if (hintData.ExcludedLevelIDList.Contains(currentLevel.LevelId))
                        continue;

                    // perform filtering if needed
                    if (hintData.IncludedLevelIDList.Count != 0 &&
                        hintData.IncludedLevelIDList.Contains(currentLevel.LevelId) == false)
                        continue;
                }

                filteredHints.Add(hintData);
			}

			if (filteredHints.Count != 0)
			{
				// The integer Random.Range excludes its upper bound, so the index is always valid.
				HintsMessageDefines.HintsData hintData = filteredHints[UnityEngine.Random.Range (0, filteredHints.Count)];
				if (hintData != null)
				{
					title = hintData.Title;
					hint = hintData.Text;
				}
			}
        }

        _hintTitle.SetText(title);
        _hintText.SetText(hint);
    }

    // instantiate a new ugly loading screen on top of default ugly loading screen.
    private void InstantiateLoadingScreen(GameObject uiPrefab)
    {
        // Builds the screen under this object and caches widgets by fixed child paths. Each path
        // must exist in the prefab, or the lookup throws before Show runs.
        if (uiPrefab != null)
        {
            GameObject ui = (GameObject)Instantiate(uiPrefab);

            if (ui != null)
            {
                _downloadedLoadingScreen = ui;
                _downloadedLoadingScreen.transform.parent = this.transform;
                _loadingScreenContainer.UpdateChilds();

                _downloadedContainer = _downloadedLoadingScreen.transform.GetComponent<UIContainer>();

                _adsMessageContainer = _downloadedLoadingScreen.transform.FindChild("8_EventMSGContainer").GetComponent<UIContainer>();

                _hintContainer = _downloadedContainer.transform.FindChild("5_HintContainer").GetComponent<UIContainer>();
                _hintTitle = _hintContainer.transform.FindChild("0_Title").GetComponent<UILabel>();
                _hintText = _hintContainer.transform.FindChild("1_Text").GetComponent<UILabel>();

                _levelTitleLabel = _downloadedContainer.transform.FindChild("12_LevelTitle").GetComponent<UILabel>();
                _levelTitleHighlightLabel = _downloadedContainer.transform.FindChild("11_LevelTitleHighlight").GetComponent<UILabel>();

                _controlHintDisplay = _downloadedContainer.transform.FindChild("ControlHintDisplay").GetComponent<UILabel>();
				_gameIntroText = _downloadedContainer.transform.FindChild("GameIntroText").GetComponent<UILabel>();

                _backgroundLabel = _downloadedContainer.transform.FindChild("0_Background").GetComponent<UILabel>();

                _leftFoliageTransHandler = _downloadedContainer.transform.FindChild("1_LeftFoliage").GetComponent<UITransitionHandler>();
                _rightFoliageTransHandler = _downloadedContainer.transform.FindChild("2_RightFoliage").GetComponent<UITransitionHandler>();
                _leftFoliageLabel = _downloadedContainer.transform.FindChild("1_LeftFoliage").GetComponent<UILabel>();
                _rightFoliageLabel = _downloadedContainer.transform.FindChild("2_RightFoliage").GetComponent<UILabel>();
                _greenBackgroundLabel = _downloadedContainer.transform.FindChild("3_GreenBackground").GetComponent<UILabel>();

                _progressBar = _downloadedContainer.transform.FindChild("4_ProgressBarContainer/ProgressBar").GetComponent<UILabel>();
                // The bar starts empty; SetDownloadInfos widens it later.
                _progressBar.RenderWindow.WindowParams.width = 0.0f;
                _progressBarText = _downloadedContainer.transform.FindChild("4_ProgressBarContainer/ProgressBarText").GetComponent<UILabel>();

                _progressBarText.SetText(GetLoadingText());

                _logingErrorLabel = _downloadedContainer.transform.FindChild("9_LoginError").GetComponent<UILabel>();


                // Show runs here, so the first EnableLoading(true) displays the screen without
                // another call.
                Show();
            }
        }
    }

    // called when the setdressing gets retrieved from the server
    private void OnLoadingScreenDownloaded(string prefabName, object data)
    {
        // Download callback that fetches the bundle's main asset by name and builds the screen
        // from it.
        GameObject uiPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
        InstantiateLoadingScreen(uiPrefab);
    }

    // intro is when 2 foliages slide from left and right and disappear revealing a zone beyond wich then real loading starts.
    private void StartIntro()
    {
        // Foliage slides from the start to the end points while the green overlay flashes. The
        // flash's completion callback, OnFlashableDone, is what starts level loading.
        _leftFoliageTransHandler.SetTransitionSlide(LEFT_FOLIAGE_START_POS, LEFT_FOLIAGE_END_POS);
        _rightFoliageTransHandler.SetTransitionSlide(RIGHT_FOLIAGE_START_POS, RIGHT_FOLIAGE_END_POS);
        _greenBackgroundLabel.SetDisplay(true);
        _greenBackgroundLabel.SetAlpha(1.0f);
        _greenBackgroundLabel.StartFlashing(1, Color.white, new Color(1.0f, 1.0f, 1.0f, 0), 0.2f, true, true, OnFlashableDone);
    }

    private void InitIntro()
    {
        // Used while the background bundle downloads: foliage sits at its start points and the
        // green overlay is opaque, covering the screen until StartIntro runs.
        _leftFoliageLabel.SetPosition(LEFT_FOLIAGE_START_POS);
        _rightFoliageLabel.SetPosition(RIGHT_FOLIAGE_START_POS);
        _greenBackgroundLabel.SetDisplay(true);
        _greenBackgroundLabel.SetAlpha(1.0f);
    }

    private void OnFlashableDone()
    {
        _greenBackgroundLabel.SetDisplay(false);
        // Level loading starts only after the intro flash, and nothing starts if no server manager
        // exists.
        if (GameFlow.ServerManager != null)
            GameFlow.ServerManager.StartLoadPlayLevel();
    }

    /// <summary>
    /// A null or empty message hides the label. Before the screen is built, the call does nothing.
    /// </summary>
    public void DisplayLoginErrorMsg(string msg)
    {
        if (_logingErrorLabel != null)
        {
            _logingErrorLabel.SetDisplay(!string.IsNullOrEmpty(msg));
            _logingErrorLabel.SetText(msg);
        }
    }

    private void SetScreenElements()
    {
        // An empty display name counts as the login case. It shows the welcome text and the
        // control hint when no ad is pending. A set name shows the level name and, once, the game
        // intro text.
        bool loggedin = string.IsNullOrEmpty(GameFlow.DisplayLevelName);

        if (_levelTitleLabel != null && _levelTitleHighlightLabel != null)
        {
            _levelTitleLabel.SetText(loggedin ? GetWelcomeText() : GameFlow.DisplayLevelName);
            _levelTitleHighlightLabel.SetText(loggedin ? GetWelcomeText() : GameFlow.DisplayLevelName);
        }

        if (_controlHintDisplay != null)
        {
            bool display = loggedin && _displayAd == false;
            _controlHintDisplay.SetDisplay(display);
        }

        if (_gameIntroText != null)
        {
            bool display = loggedin == false && _characterSelectedFlow == false && _displayAd == false;
            if (display)
                _characterSelectedFlow = true;

            _gameIntroText.SetDisplay(display);
        }

        if (_hintContainer != null)
        {
            // The hint container appears only when neither the control hint nor the intro text is
            // visible and no ad is pending.
            bool display = (_controlHintDisplay == null || !_controlHintDisplay.GetDisplay()) &&
                           (_gameIntroText == null || !_gameIntroText.GetDisplay()) &&
                           _displayAd == false;
            _hintContainer.SetDisplay(display);
        }
    }

    /// <summary>
    /// Returns a fixed English string.
    /// </summary>
    public string GetWelcomeText()
    {
        SystemLanguage lang = Application.systemLanguage;
        return "Welcome To Ook";
    }

    public string GetLoadingText()
    {
        SystemLanguage lang = Application.systemLanguage;
        return "LOADING";
    }
    #endregion

    /// <summary>
    /// Only sets a flag; the expiry is logged at the next EnableLoading(false) when the HUD exists
    /// outside the newbie zone.
    /// </summary>
    public void ShowExpireGuestPass()
    {
        _displayGuestPassExpired = true;
    }
}
