/*
 * Runs the client-side game flow as a Unity component. Awake normalizes the flow type, sets the
 * frame-rate cap, registers the component as GameFlow.Manager and routes LogFacade output to
 * Unity's console. After RegisterCallBack, character-handler events store the character list,
 * access rights, subscription and registration status. Each OnGUI event dispatches clicks to the
 * hovered UIButton, draws the UI masters and targeting crosshair, and queues null containers. Each
 * Update checks loading timeouts and AFK timers, clears the tooltip, removes the queued containers
 * and samples frame times to lower quality automatically. Confirmation answers return through
 * OnConfirmation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;

public class GameFlowManager : MonoBehaviour {

    /// <summary>
    /// Frame-rate targets chosen in Awake: 60 when Configuration.IsStandalone is true, 40
    /// otherwise.
    /// </summary>
    private const int DEFAULT_FRAMERATE_CAP = 40;
    private const int DLC_FRAMERATE_CAP = 60;

    /// <summary>
    /// Set in the inspector; Awake may swap between Server and ServerPlusLoginScreen before passing
    /// it to GameFlow.SetGameFlow.
    /// </summary>
    public GameFlow.GameFlowType UsedGameflow;
	public bool LoadingInitialLoadUnits = false;
	/// <summary>
	/// Set to Init in Awake and corrected in OnLevelWasLoaded by matching the loaded scene name
	/// against GameFlow.GameFlowScenes.
	/// </summary>
	private GameFlow.LevelType _currentLevel;  
    /// <summary>
    /// Gates ValidateKinematicRigidbody; while false that method does nothing.
    /// </summary>
    public bool HandleKinematicRigidbody {
        get { return _handleKinematicRigidbody; }
        set { _handleKinematicRigidbody = value; }
    }
    private bool _handleKinematicRigidbody = false;
    public bool ProceedAvatarCombineMesh {
        get { return _proceedAvatarCombineMesh; }
        set { _proceedAvatarCombineMesh = value; }
    }
	private bool _proceedAvatarCombineMesh = true;
    /// <summary>
    /// When true, OnGUI skips drawing GameFlow.UIMasters, so no null containers are queued for
    /// removal either.
    /// </summary>
    public bool HUDRemoved {
        get { return _HUDRemoved; }
        set { _HUDRemoved = value; }
    }
    private bool _HUDRemoved = false;
	
	

	/// <summary>
	/// Latches true once Update sees Screen.fullScreen or once ProcessFullscreenFromQueryString has
	/// run; from then on the configured fullscreen property is not applied again.
	/// </summary>
	private bool _fullScreenStatusDirty = false;
	/// <summary>
	/// When true, Update logs the hovered tooltip object's name every frame.
	/// </summary>
	private bool _debugging = false;
			
	public GameFlow.LevelType CurrentLevel {
        get { return _currentLevel; }
    }

    public Vector3 GUIMousePosition = Vector3.zero;

    public List<CharacterLightData> PlayersSelection {
        get { return _selectionCharacters;  }
    }
    /// <summary>
    /// Null until OnCharacterList delivers the first list.
    /// </summary>
    private List<CharacterLightData> _selectionCharacters;
    
    public TribeType TribeSelection {
        get { return _tribeSelection; }
        set { _tribeSelection = value; }
    }
    
    private TribeType _tribeSelection;
    
    public string LastCharactereSelected {
        get { return _lastCharacter; }
    }
    private string _lastCharacter = string.Empty;
	
	/// <summary>
	/// Seconds without player input, accumulated in Update and reset by any key, mouse move or left
	/// click.
	/// </summary>
	private float _inputTimer = 0f;
	/// <summary>
	/// Lets the AFK warning fire once per idle period; input or RestartAFKTraking re-arms it.
	/// </summary>
	private bool _trackAFKWarning = true;
	/// <summary>
	/// Cleared after a kick so the timer stops accumulating until RestartAFKTraking.
	/// </summary>
	private bool _trackAFK = true;
	/// <summary>
	/// Default limits in seconds: the warning comes at 3300 s of idling and the kick at 3600 s.
	/// </summary>
	private float _afkWarningTimeLimit = 3300;
	private float _afkTimeLimit = 3600;
	
	/// <summary>
	/// Fetched lazily from GameFlow.Player the first time Update finds a player.
	/// </summary>
	private PlayerInputController _PIC;
		
	private Vector3 _lastMousePosition = Vector3.zero;
    /// <summary>
    /// Button that received the last MouseDown; ClickOnRelease buttons fire only when the release
    /// lands on this same button.
    /// </summary>
    private UIButton _mouseDownButton;

    public float AfkTimeLimit {
        get { return _afkTimeLimit; }
        set { _afkTimeLimit = value; }
    }

    public float AfkTimeWarningLimit {
        get { return _afkWarningTimeLimit; }
        set { _afkWarningTimeLimit = value; }
    }

    /// <summary>
    /// Null UIMasters entries found while OnGUI enumerates the collection; Update removes them
    /// later, so the collection is not changed during the enumeration.
    /// </summary>
    List<UIContainer> _itemsToRemove = new List<UIContainer>();
	/// <summary>
	/// Set by callers when a level load starts; together with _loadingLevelStartTime it drives the
	/// timeout check in Update.
	/// </summary>
	private bool _processingLoadingLevel = false;

    public bool ProcessingLoadingLevel {
        get { return _processingLoadingLevel; }
        set { _processingLoadingLevel = value; }
    }

    private float _loadingLevelStartTime = 0f;

    public float LoadingLevelStartTime {
        get { return _loadingLevelStartTime; }
        set { _loadingLevelStartTime = value; }
    }

	
	void Awake()
	{
        // Reparents this object under the folder returned by
        // RoomManager.GetPermanentManagerFolder.
        gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;


        // Only the two server flows are normalized: non-web-player builds get
        // ServerPlusLoginScreen and the web player gets Server; other flow types are kept as set.
        if (UsedGameflow == GameFlow.GameFlowType.Server
            || UsedGameflow == GameFlow.GameFlowType.ServerPlusLoginScreen)
        {
            if(!Application.isWebPlayer)
            {
                UsedGameflow = GameFlow.GameFlowType.ServerPlusLoginScreen;
            }
            else
            {
                UsedGameflow = GameFlow.GameFlowType.Server;
            }
           
        }
        // Any platform outside the Windows 9x and NT families uses the "InteractionMac" input
        // name.
        if (Environment.OSVersion.Platform != PlatformID.Win32Windows && Environment.OSVersion.Platform != PlatformID.Win32NT)
            GameGlobals.InteractionInput = "InteractionMac";

        GameFlow.SetGameFlow(UsedGameflow);

       
			
        _currentLevel = GameFlow.LevelType.Init;

        if (Configuration.IsStandalone)
        {
            Application.targetFrameRate = DLC_FRAMERATE_CAP;
        }
        else
        {
            Application.targetFrameRate = DEFAULT_FRAMERATE_CAP;
        }

        // Exposes this instance to code that reaches the manager through GameFlow;
        // OnApplicationQuit sets it back to null.
        GameFlow.Manager = this;

        DelayedLevelChangeManager.Initialize();

        // Installs ClientLogger so LogFacade calls reach Unity's console, at DEBUG level with the
        // SceneData context enabled.
        LogFacade.setLogger(new ClientLogger());

        LogFacade.setLogLevel(LogFacade.Level.DEBUG);
        LogFacade.setEnable(LogFacade.Context.SceneData, true);

	}
	
    /// <summary>
    /// Needs GameGlobals.CharacterHandler to exist; OnApplicationQuit removes these handlers again.
    /// </summary>
    public void RegisterCallBack()
    {
        GameGlobals.CharacterHandler.OnCharacterList += OnCharacterList;
        GameGlobals.CharacterHandler.OnExternalParamsReceived += OnExternalParamsReceived;
        GameGlobals.CharacterHandler.OnRegistrationUpdate += OnRegistrationUpdate;

    }

    /// <summary>
    /// Handles only the first delivery. It swaps itself for OnExternalParamsReceivedCheckSubscribe,
    /// so SSO info and access rights are set once and later deliveries only refresh the
    /// subscription.
    /// </summary>
    void OnExternalParamsReceived(Dictionary<CharacterInfoHandler.ExternalProperties, string> externalProperties)
    {
        GameGlobals.CharacterHandler.OnExternalParamsReceived -= OnExternalParamsReceived;
        GameGlobals.CharacterHandler.OnExternalParamsReceived += OnExternalParamsReceivedCheckSubscribe;
        GameGlobals.SSOInfo = externalProperties;

        // The dictionary indexer throws KeyNotFoundException if the Admin key is absent, and
        // int.Parse throws FormatException on a non-numeric value.
        GameFlow.AccessRights = (UserAccessRight)(int.Parse(externalProperties[CharacterInfoHandler.ExternalProperties.Admin]));

        UpdateSubscribedStatus(externalProperties);
    }

    void OnExternalParamsReceivedCheckSubscribe(Dictionary<CharacterInfoHandler.ExternalProperties, string> externalProperties)
    {
        UpdateSubscribedStatus(externalProperties);
    }

    /// <summary>
    /// Ignored while PlayerInfos is null. Otherwise it updates the character, reports the status to
    /// the hosting page through Application.ExternalCall and fires the GameFlow event.
    /// </summary>
    void OnRegistrationUpdate(bool registered)
    {
        if (GameGlobals.CharacterInfos.PlayerInfos != null)
        {
            var playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
            playerCharacter.Registered = registered;
            Application.ExternalCall("mq.client.setRegistrationStatus", registered);
            GameFlow.FireRegisteredStatusUpdated(registered);
        }
    }

    /// <summary>
    /// Does nothing without a SubscriptionStatus entry. The parsed value 1 means subscribed and any
    /// other integer, e.g. "0", means not subscribed.
    /// </summary>
    void UpdateSubscribedStatus(Dictionary<CharacterInfoHandler.ExternalProperties, string> externalProperties)
    {
        if (externalProperties.ContainsKey(CharacterInfoHandler.ExternalProperties.SubscriptionStatus))
        {
            GameFlow.Subscribe = (int.Parse(externalProperties[CharacterInfoHandler.ExternalProperties.SubscriptionStatus]) == 1) ? true : false;
            GameFlow.FireSubscribeStatusUpdated();
            CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos != null ? GameGlobals.CharacterInfos.PlayerInfos.Character : null;
            // An unsubscribed player who is currently trading has the OnTrading interaction status
            // switched off.
            if (!GameFlow.Subscribe && playerCharacter != null && playerCharacter.IsInteractionActive(CharacterLightData.InteractionStatus.OnTrading))
            {
                GameGlobals.FriendsHandler.SetInteractionStatus(CharacterLightData.InteractionStatus.OnTrading, false, true);
            }
        }
    }

    /// <summary>
    /// This event is the way we can get the list of character 
    /// </summary>
    /// <param name="characters"></param>
    void OnCharacterList(string lastSelected, List<CharacterLightData> characters)
    {
        _selectionCharacters = characters;
        _lastCharacter = lastSelected;
        // Unsubscribes after the first call, so later lists are not stored here.
        GameGlobals.CharacterHandler.OnCharacterList -= OnCharacterList;

    }
	
	/// <summary>
	/// Requires OnCharacterList to have run first, since _selectionCharacters is null until then.
	/// </summary>
	public void OnDeleteCharactere(CharacterLightData character)
	{
		_selectionCharacters.Remove(character);	
	}
	

	void OnEnable()
	{

	}
	
	void Start()
	{
        GameGlobals.Notifier.Start();
        // Builds the red and green 40x40 test crosshair textures.
        CreateTestTargetCursor();
		
		
    }

    void OnLevelWasLoaded(int level) {

        GameFlow.DebugToolsManager.ClearFpsRA();

        // When the scene recorded for _currentLevel is not the loaded one, all entries are
        // scanned; if several share the name, the last one enumerated wins, and if none matches,
        // _currentLevel keeps its old value.
        if (GameFlow.GameFlowScenes[_currentLevel].SceneName != Application.loadedLevelName) {
            bool found = false;
            foreach (var kvp in GameFlow.GameFlowScenes) {
                if (kvp.Value.SceneName == Application.loadedLevelName) {
                    this._currentLevel = kvp.Key;
                    found = true;
                }
            }
            if (!found)
                GameFlow.Log("Level not found in GameFlow");
        }
        
	}


    /// <summary>
    /// Coroutine that looks up the prefab's asset info and bundle and waits on a blocking download
    /// only when the bundle's main asset is still null.
    /// </summary>
    public IEnumerator DownloadPrefab(string prefabName) {
        AssetInfo ainfo = GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects[prefabName];
        if (ainfo != null) {
            AssetBundleDownload assetBundle = GameFlow.SceneData.AssetBundleObjects[prefabName];
            GameObject mainAsset = ((GameObject)assetBundle.GetMainAsset());
            if (mainAsset == null) {
                yield return StartCoroutine(GameFlow.SceneData.AssetBundleDownloadManager.BlockingDownLoadOfThisBundle(prefabName, false));
            }
        }
    }


    void OnGUI() {
        // Writes GameFlow.FPSTest debug lines on every OnGUI call, so a nonzero value adds logging
        // work to each GUI event.
        if (GameFlow.FPSTest != 0) {
            for (int i=0; i < GameFlow.FPSTest; i++) {
                LogFacade.debug(LogFacade.Context.GameFlowManager, "FPS drop");
            }
        }

        
        // Process Mouse callbacks
        if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseUp) {
            // The tooltip object is the hovered object; a click counts only when its UIButton is
            // not interaction-blocked, is enabled and reports its GUI as enabled.
            GameObject currentObject = GameGlobals.GetToolTip();
            if (currentObject != null) {
                UIButton currentButton = currentObject.GetComponent<UIButton>();
                if (currentButton != null && !currentButton.InteractionBlocked && currentButton.enabled && currentButton.IsGUIEnabled()) {
                    if (Event.current.type == EventType.MouseDown) {
                        // Buttons without ClickOnRelease fire on press. Others fire on release
                        // only if they took the press: pressing A and releasing over B leaves B
                        // silent because _mouseDownButton is A.
                        if (!currentButton.ClickOnRelease) {
                            GameFlow.MarkUserEvent("Click_" + currentButton.MessageOnClick);
                            currentButton.TriggerClickAction();
                        }
                        _mouseDownButton = currentButton;
                    } else if (Event.current.type == EventType.MouseUp) {
                        if (currentButton.ClickOnRelease && _mouseDownButton == currentButton) {
                            GameFlow.MarkUserEvent("Click_" + currentButton.MessageOnClick);
                            currentButton.TriggerClickAction();
                        }
                        _mouseDownButton = null;
                    }
                }
            }
           

        }

        if (!HUDRemoved) {
            // Draws each live container and queues null ones; the queued entries are removed in
            // Update.
            if (GameFlow.UIMasters.Count > 0) {
                foreach (UIContainer item in GameFlow.UIMasters) {
                    if (item != null) {
                        item.DrawContainer();
                    } else {
                        _itemsToRemove.Add(item);
                    }
                    
                }
            }
        }

       

        #region targetting crosshairs
        Event e = Event.current;
		// GUIMousePosition is refreshed only on Repaint events; other events reuse the last value.
		if (e.type == EventType.Repaint)
		{
			// without casting ToVector3, we get ambiguous reference to type Vector3.
			GUIMousePosition = (Vector3)GUIUtility.ScreenToGUIPoint(Input.mousePosition);
		}
		
		// are we mouse over a target?
		if (GameFlow.HUDWindow != null && GameFlow.HUDWindow.TargetTracking) {
            // Crosshair index 0 is used when nothing is under the cursor.
            Texture2D TargetLookingAt = GameFlow.HUDWindow.TargetCrosshairs[0];

            Vector2 mousePosition = Input.mousePosition;
            // Input.mousePosition counts y from the bottom and GUI space from the top, so y is
            // flipped: at a screen height of 600, y = 100 becomes 500.
            mousePosition.y = Screen.height - mousePosition.y;
            Transform tTransform = GameFlow.HUDWindow.MouseEventsHandler.CharacterSelection(mousePosition);
            if (tTransform != null) {
                SlaveController controller = tTransform.gameObject.GetComponent<SlaveController>();
                // When the cursor moves to a different character, the previous target is set back
                // to white.
                if (GameFlow.HUDWindow.Targetee != null && GameFlow.HUDWindow.Targetee != controller) {
                    GameFlow.HUDWindow.Targetee.SetColor(new Color(1,1,1));
				}
                GameFlow.HUDWindow.Targetee = controller;

                // Index 1 marks a normal target. Index 2 is used when the target or the player's
                // own controller is do-not-morph, or when the target is dead.
                int targeteeHandle = 1;
                if (controller.isDoNotMorph || GameFlow.SlaveController.isDoNotMorph || controller.IsDead())
                {
                    targeteeHandle = 2;
                }

                TargetLookingAt = GameFlow.HUDWindow.TargetCrosshairs[targeteeHandle];
                GameFlow.HUDWindow.Targetee.SetColor(new Color(2, 2, 2));
            } else {
                if (GameFlow.HUDWindow.Targetee != null) {
					GameFlow.HUDWindow.Targetee.SetColor(new Color(1,1,1));
				}
            }

            // A do-not-morph player always gets crosshair index 2, with or without a target.
            if (GameFlow.SlaveController.isDoNotMorph)
            {
                TargetLookingAt = GameFlow.HUDWindow.TargetCrosshairs[2]; 
            }

			// we draw it slightly different dependent on if we are target or not.
			// the origin is 40 x 40 image, so offset by half width & height.
			Rect position = new Rect(GUIMousePosition.x - TargetLookingAt.width / 2,
									600f - GUIMousePosition.y - TargetLookingAt.height / 2,
									TargetLookingAt.width, TargetLookingAt.height);
			
			GUI.Label(position, TargetLookingAt);
		}
		#endregion

        // Only the release of Return or KeypadEnter is recorded on the HUD input controller;
        // presses are ignored.
        if (e.isKey) {
            if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter) {
                if (GameFlow.HUDWindow != null) {
                    if (GameFlow.HUDWindow.InputController != null) {
                        if (e.type == EventType.KeyUp) {
                            GameFlow.HUDWindow.InputController.EnterKeyReleased = true;
                        }
                    }
                }
            }
        }

        // Apparently this seems to fix a mosaic artifact that appears when the mouse is hovering a button.
        Event.current.Use();

	}




    void Update()
    {
        // Latches: once fullscreen has been observed, the flag stays true even after leaving
        // fullscreen.
        if(!_fullScreenStatusDirty)
        {
            _fullScreenStatusDirty = Screen.fullScreen;
        }

        if (_debugging) {
            if (GameGlobals.GetToolTip() != null)
                GameFlow.Log(" Current mouse ToolTip : " + GameGlobals.GetToolTip().name);
        }

        // Example: a load started at 10 s with a NetworkTimeout of 30 s reports once after 40 s.
        // Clearing the flag stops repeated reports.
        if (_processingLoadingLevel && Time.time - _loadingLevelStartTime > Configuration.NetworkTimeout) { // Loading level has timed out, which means we must warn the user. 
                                        // It's always better to detect in the client.
            _processingLoadingLevel = false;
            // While profiling, the timeout goes to the profiler instead of the user notifier.
            if (IsProfiling()) {
                GameFlow.ProfilerManager.ReportLevelError(Notifier.LOADING_TIMEOUT_ERROR);
            } else {
                GameGlobals.Notifier.Notify(Notifier.LOADING_TIMEOUT_ERROR);
            }
        }
		
		// AFK detection
		if (GameFlow.Player != null) {
			// The player object must have a PlayerInputController; the next line calls _PIC
			// without a null check.
			if (_PIC == null) {
				_PIC = GameFlow.Player.GetComponent<PlayerInputController>();
			}
			
			// Any key, mouse movement or left click counts as activity. It resets the timer,
			// re-arms the warning and removes any AFK warning message.
			if (_PIC.AnyKeyDown() || Input.mousePosition != _lastMousePosition || Input.GetMouseButtonDown(0)) {
				_lastMousePosition = Input.mousePosition;
				_trackAFKWarning = true;
				_inputTimer = 0f;
				GameFlow.WarningMsg.RemoveAfkWarning();
			} else if (_trackAFK) {
				_inputTimer += Time.deltaTime;
			}
			
			// With the default limits, idling 3300 s gives one warning. At 3600 s the kick
			// notification fires, the timer resets and accumulation stops. Neither fires while
			// profiling.
			if (_trackAFKWarning && _inputTimer > _afkWarningTimeLimit && !IsProfiling()) {				
				_trackAFKWarning = false;
				GameGlobals.Notifier.Notify(GameError.Code.USER_AFK_WARN);
			} 
			if (_inputTimer > _afkTimeLimit && !IsProfiling()) {
                _inputTimer = 0f;
				_trackAFK = false;
				GameGlobals.Notifier.Notify(GameError.Code.USER_AFK_KICK);
			}		
		}
		
        // Component on the hovered object, or null when nothing is hovered.
        UIBaseComponent objectHoover = GameGlobals.GetToolTip() == null ? null : GameGlobals.GetToolTip().GetComponent<UIBaseComponent>();

        if (GameFlow.DebugToolsManager != null && GameFlow.DebugToolsManager.PrintCurrentToolTip) {
            LogFacade.debug(LogFacade.Context.GameFlowManager, "------ Current ToolTip: " + GameGlobals.GetToolTip());
        }

		// The hovered object becomes the inspected object only if its component allows inspection.
		if (objectHoover != null) {
            if (objectHoover.IsTriggerInspectorAvailable()) {
                GameGlobals.SetInspectedObject(GameGlobals.GetToolTip());
            }
		}



		// The tooltip is cleared at the end of every Update, so it holds only what is set again
		// later in the frame.
		GameGlobals.SetToolTip(null);

        // Removes the null containers that OnGUI queued while enumerating UIMasters, then clears
        // the queue.
        if (_itemsToRemove.Count > 0) {
            foreach (UIContainer container in _itemsToRemove) {
                GameFlow.RemoveUIWindow(container);
            }
            _itemsToRemove.Clear();
        }

        EvaluateQualitySetting();

    }

    private bool IsProfiling() {
        return GameFlow.ProfilerManager != null && GameFlow.ProfilerManager.IsProfiling();
    }

    /// <summary>
    /// Re-arms both the warning and the kick after a kick, which had stopped the timer.
    /// </summary>
    public void RestartAFKTraking() {
		_trackAFKWarning = true;
		_trackAFK = true;
		_inputTimer = 0f;
	}

    /// <summary>
    /// Removes OnExternalParamsReceivedCheckSubscribe, the handler OnExternalParamsReceived swaps
    /// in after the first delivery.
    /// </summary>
    void OnApplicationQuit()
    {
        GameFlow.Manager = null;
        GameGlobals.CharacterHandler.OnCharacterList -= OnCharacterList;
        GameGlobals.CharacterHandler.OnExternalParamsReceived -= OnExternalParamsReceivedCheckSubscribe;
        GameGlobals.CharacterHandler.OnRegistrationUpdate -= OnRegistrationUpdate;

        GameGlobals.Notifier.OnApplicationQuit();
    }

    /// <summary>
    /// Adds a kinematic Rigidbody to the root when some child has a Collider but none has a
    /// Rigidbody.
    /// </summary>
    public void ValidateKinematicRigidbody(GameObject obj) {
        if (HandleKinematicRigidbody) {
            Rigidbody rigidBody = obj.GetComponentInChildren<Rigidbody>();
            Collider collider = obj.GetComponentInChildren<Collider>();
            if (rigidBody == null && collider != null) {
                rigidBody = (Rigidbody)obj.AddComponent("Rigidbody");
                rigidBody.isKinematic = true;
            }
        }
    }

    /// <summary>
    /// Frame-time window of 40 samples; the median frame rate is compared against 24 fps.
    /// </summary>
    private const int FPS_SAMPLE_COUNT = 40;
    private const float TARGET_FPS = 24f;
    private float[] _fpsSamples;
    private int _fpsSampleCounter = 0;
    /// <summary>
    /// True once the window has been filled at least once; evaluation waits for that.
    /// </summary>
    private bool _firstSampleLoop = false;
    /// <summary>
    /// Set while the downgrade confirmation is open; it pauses auto evaluation until
    /// ResetQualitySettingConfirmationOpen.
    /// </summary>
    private bool _isQualitySettingConfirmationOpen = false;
    /// <summary>
    /// Samples only in Auto mode, with no confirmation open and while the notifier reports the Play
    /// state. In any other state the sampling restarts.
    /// </summary>
    private void EvaluateQualitySetting() {
        if (GameFlow.CurrentGameQualitySettingsMode == GameFlow.GameQualitySettingsMode.Auto && !_isQualitySettingConfirmationOpen) {
            if (GameGlobals.Notifier.When == GameError.TNNWCode.When.Play) {
                bool needsUpdate = false;

                if (_fpsSamples == null) {
                    _fpsSamples = new float[FPS_SAMPLE_COUNT];
                }

                // Frame times go in seconds, written at the current counter slot.
                _fpsSamples[_fpsSampleCounter] = Time.deltaTime;

                // The buffer is sorted and the two middle samples are averaged, so outlier frames
                // at either end do not count.
                if(_firstSampleLoop) {
                    // Sort and discard the most extreme samples
                    Array.Sort(_fpsSamples);
                    int halfSampleCount = FPS_SAMPLE_COUNT / 2;
                    // Median frame rate from the two middle frame times: 0.05 s and 0.05 s give 2
                    // / 0.1 = 20 fps, below 24, while 0.04 s and 0.04 s give 25 fps.
                    float avgFPS = 2f / (_fpsSamples[halfSampleCount] + _fpsSamples[halfSampleCount - 1]); // 1 / t = fps;
                    if (avgFPS < TARGET_FPS) {
                        // Drops quality one enum step per evaluation until Low is reached.
                        if (GameFlow.CurrentGameQualitySettings > GameFlow.GameQualitySettings.Low) {
                            GameFlow.CurrentGameQualitySettings = GameFlow.CurrentGameQualitySettings - 1;
                            LogFacade.debug(LogFacade.Context.GameFlowManager, "Auto - Set Quality Setting :" + GameFlow.CurrentGameQualitySettings);
                        }
                        else if (Configuration.GetQualitySettingsMaximum() > 1 && PlayerStatus.IsInATrail()) { // No user permission to downgrade quality and we are still upgradeable by the business rules. Must ask for user confirmation
                            string msgKey = "MSG_QS_Confirm_Downgrade";
                            // The out parameter replaces the key with its localized text before
                            // the window opens.
                            GameGlobals.LocalizationHandler.GetUIText(msgKey, out msgKey);
                            _isQualitySettingConfirmationOpen = true;
                            GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.OptionSettings, gameObject, msgKey);
                        }
						// Set whenever the frame rate is below target, even when neither branch
						// acted, so the sampling restarts anyway.
						needsUpdate = true;
					}					
                }

                // After a change, 40 fresh samples are needed before the next decision; otherwise
                // the counter advances and wraps to 0 at 40.
                if(needsUpdate) {
					NotifySettingsChanges();
                    ResetFpsSampling();
                } else {
                    _fpsSampleCounter++;
                    if (_fpsSampleCounter >= FPS_SAMPLE_COUNT) {
                        _firstSampleLoop = true;
                        _fpsSampleCounter = 0;
                    }
                }
            } else {
                ResetFpsSampling();
            }

        } else {
            ResetFpsSampling();
        }

    }

    /// <summary>
    /// Leaves the buffer's contents in place; they are not evaluated until the counter has wrapped
    /// again.
    /// </summary>
    private void ResetFpsSampling() {
        _fpsSampleCounter = 0;
        _firstSampleLoop = false;
    }

    public void ResetQualitySettingConfirmationOpen() {
        _isQualitySettingConfirmationOpen = false;
    }

    /// <summary>
    /// Fires the quality and audio change events, then toggles the follow camera's effects, which
    /// stay on only above Low.
    /// </summary>
    public void NotifySettingsChanges() {
        GameFlow.FireQualitySettingsChange();
        GameFlow.FireMusicOffChanged();
        GameFlow.FireSFXOffChanged();
        GameFlow.FireVOOffChanged();

        if (GameFlow.FollowCamObject != null) {
            bool effectsOn = GameFlow.CurrentGameQualitySettings > GameFlow.GameQualitySettings.Low;

            // The glow effect is not touched on the OSX web player. The follow camera must carry
            // the GlowEffect and ShockwaveFX components.
            if (Application.platform != RuntimePlatform.OSXWebPlayer) {
                GlowEffect glow = GameFlow.FollowCamObject.GetComponent<GlowEffect>();
                glow.enabled = effectsOn;
            }
            ShockwaveFX shockFX = GameFlow.FollowCamObject.GetComponent<ShockwaveFX>();
            shockFX.enabled = effectsOn;
        }
    }

    /// <summary>
    /// Accepting the quality prompt switches to Manual mode at Low and stores the choice under
    /// "game.&lt;account tag&gt;.settings.quality".
    /// </summary>
    public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer) {
        if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.OptionSettings) {
            if (answer.IsAccepted) {
                GameFlow.CurrentGameQualitySettingsMode = GameFlow.GameQualitySettingsMode.Manual;
                GameFlow.CurrentGameQualitySettings = GameFlow.GameQualitySettings.Low;
                PlayerPrefs.SetInt("game." + UIOptionsWindow.GetPlayerPrefsAccountTag() + ".settings.quality", (int)GameFlow.CurrentGameQualitySettings);
                NotifySettingsChanges();
            }
        } else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.LostApplicationFocus) {
            // For lost focus, fullscreen is restored only when the answer's data is the boolean
            // true.
            if (answer.ConfirmationData != null && (bool)answer.ConfirmationData) {
                GameFlow.HUDWindow.FullScreenButtonHud.SetFullScreen(true);
            }
        } else {
            // Unhandled types return early and leave their confirmation window open; the two
            // handled types, accepted or not, close theirs.
            Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
            return;
        }
        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
    }

	/// <summary>
	/// Runs once: the fullscreen property's presence with any value selects fullscreen, and its
	/// absence selects windowed. It is skipped if Update has already seen fullscreen.
	/// </summary>
	public void ProcessFullscreenFromQueryString()
	{
		if(!_fullScreenStatusDirty)
		{
            string fullScreenStatus = Configuration.GetProperty("drararex.unity.screenstatus.fullscreen");
            GameFlow.HUDWindow.FullScreenButtonHud.SetFullScreen(fullScreenStatus!=null);
			_fullScreenStatusDirty = true;
		}
	
	}

    #region TEST TARGET CURSOR

    /**
     * Below are functions used for test crosshair textures,
     *	(blank crosshairs & blank crosshairs_on_target)
     * they can be used for testing.
     */
    private Texture2D crossHairs;
    private Texture2D crossHairsOnTarget;
    /// <summary>
    /// creates a test crosshair just by drawing a few pixel lines.
    /// </summary>
    private void CreateTestTargetCursor()
    {
        // Fills both textures with transparent pixels, then draws a 3-pixel-wide cross through
        // rows and columns 19 to 21 (middle = 20): red on one texture, green on the other.
        int size = 40;
        crossHairs = new Texture2D(size, size);
        crossHairsOnTarget = new Texture2D(size, size);
        Color blank = new Color(0, 0, 0, 0);
        for (int h = 0; h < size; h++)
        {
            for (int v = 0; v < size; v++)
            {
                crossHairs.SetPixel(h, v, blank);
                crossHairsOnTarget.SetPixel(h, v, blank);
            }
        }

        int middle = size / 2;
        for (int i = 0; i < size; i++)
        {
            // horizontal bars
            crossHairs.SetPixel(i, middle, Color.red);
            crossHairs.SetPixel(i, middle - 1, Color.red);
            crossHairs.SetPixel(i, middle + 1, Color.red);
            // vertical bars
            crossHairs.SetPixel(middle, i, Color.red);
            crossHairs.SetPixel(middle - 1, i, Color.red);
            crossHairs.SetPixel(middle + 1, i, Color.red);

            // horiz
            crossHairsOnTarget.SetPixel(i, middle, Color.green);
            crossHairsOnTarget.SetPixel(i, middle - 1, Color.green);
            crossHairsOnTarget.SetPixel(i, middle + 1, Color.green);
            // vert
            crossHairsOnTarget.SetPixel(middle, i, Color.green);
            crossHairsOnTarget.SetPixel(middle - 1, i, Color.green);
            crossHairsOnTarget.SetPixel(middle + 1, i, Color.green);
        }

        // Apply uploads the SetPixel changes to the texture.
        crossHairs.Apply();
        crossHairsOnTarget.Apply();

    }

    #endregion

    /// <summary>
    /// Sends LogFacade levels to Unity's Debug methods; info and debug both go to Debug.Log. A
    /// non-null context must be a UnityEngine.Object or the cast throws.
    /// </summary>
    class ClientLogger : ILogger {
        public override void error(string str, object objectContext) {
            if (objectContext != null) {
                Debug.LogError(str, (UnityEngine.Object)objectContext);
            } else {
                Debug.LogError(str);
            }
        }

        public override void warn(string str, object objectContext) {
            if (objectContext != null) {
                Debug.LogWarning(str, (UnityEngine.Object)objectContext);
            } else {
                Debug.LogWarning(str);
            }

        }

        public override void info(string str, object objectContext) {
            if (objectContext != null) {
                Debug.Log(str, (UnityEngine.Object)objectContext);
            } else {
                Debug.Log(str);
            }

        }

        public override void debug(string str, object objectContext) {
            if (objectContext != null) {
                Debug.Log(str, (UnityEngine.Object)objectContext);
            } else {
                Debug.Log(str);
            }
        }
    }

}
