/*
 * A MonoBehaviour that gathers in-game debugging aids: a panel of text buttons refreshed by
 * per-tool methods, an error overlay, a capped log queue, an FPS readout, benchmark buttons,
 * hotkey toggles, scripted stress tests and filtered developer logging. Unity's log callback feeds
 * every message into a queue of at most 60 entries and, in the DebugError game mode, into an
 * overlay that Update hides again after eight seconds. Start builds one button per name in
 * _toolNames; while the panel is shown, Update sends "Debug" plus that name each frame so a
 * matching method rewrites the button's text. Server debug values arrive through DebugHandler
 * events into _services, and SetServices turns them into display strings. DevLog and DevTesting
 * read DebugToolsFilter, which SetDevFilter fills from SetupDevUser according to the developer
 * role.
 */
using A2m.Server;
using A2m.Statistics;
using LitJson;
using NGGManager.Debug;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DebugToolsManager : MonoBehaviour {
  /// <summary>
  /// One captured log message with its stack trace and the local time it was received; entries are
  /// held in _logEntries and joined by GetLogs.
  /// </summary>
  public class LogEntry {
    string _log;
    string _stackTrace;
    DateTime _created;

    public LogEntry(string log, string stackTrace) {
      _log = log;
      _stackTrace = stackTrace;
      // The creation time is taken here, so it records when HandleLog received the message rather
      // than when GetLogs reads it.
      _created = DateTime.Now;
    }

    public override string ToString() {
      // For example, a message "X" with stack "S" gives "(time) X", a newline, "S", then a blank
      // line, so concatenated entries stay separated.
      return "(" + _created + ") " + _log + "\n" + _stackTrace + "\n\n";
    }
  }

  public bool DebugMode = true;

  // a prefab of a debug tool label
  public GameObject DebugToolPrefab;
  public bool LogMousePosition = false;
  public bool DebugCam = false;
  public bool PrintCameraStack = false;
  public bool PrintCurrentToolTip = false;

  List<string> _toolNames = new List<string>();
  Dictionary<string, UIButton> DebugToolsLabel = new Dictionary<string, UIButton>();
  /// <summary>
  /// Whether the F8 tool panel is shown; Update flips it and applies it to _uiContainer and each
  /// tool button.
  /// </summary>
  private bool _display = false;
  UIContainer _uiContainer;
  /// <summary>
  /// Seconds between refreshes for the throttled tool methods, which compare Time.time against
  /// their own start stamps.
  /// </summary>
  float _toolsUpdateInterval = 1.0f;
  float _labelYPos = 0;
  float clockTimeStarted;
  float clockLagStarted;
  float clockDiffStarted;
  float _memoryStartedTime;
  Vector3 _oldMousePosition = Vector3.zero;
  private string _logError = string.Empty;
  private string _stack = string.Empty;
  /// <summary>
  /// Time.time at which the error overlay is hidden again; 0 means no hide is pending.
  /// </summary>
  private float _logTimer = 0.0f;

  UIContainer _debugErrorContainer;
  UILabel _debugErrorlabel;

  /// <summary>
  /// Upper bound on _logEntries; HandleRingBufferLog drops the oldest entry once a 61st is added.
  /// </summary>
  int LOG_ENTRIES_COUNT = 60;
  Queue<LogEntry> _logEntries;

  static bool _fpsDisplay = false;
  /// <summary>
  /// The FPS figures are recomputed once every 40 frames, and _fpsStats is built with the same
  /// value as its size.
  /// </summary>
  static readonly int _fpsCap = 40;
  static readonly int _fpsWindowFrames = _fpsCap;
  static float _fpsDisplayRightMargin = 200;

  int _fpsFrameCount;
  double _fpsMin;
  double _fpsMax;
  double _fpsMean;

  /// <summary>
  /// Display strings built by SetServices from _services and read by the DebugSharder and
  /// DebugServices tool methods.
  /// </summary>
  string _sharder_active = string.Empty;
  string _sharder2 = string.Empty;
  string _sharder3 = string.Empty;
  string _services2 = string.Empty;
  string _services3 = string.Empty;
  Dictionary<DebugHandler.DebugVariables, string> _services = new Dictionary<DebugHandler.DebugVariables, string>();
  public bool Displayed { get { return _display; } }

  float _fpsDisplayX = 480;
  float _fpsDisplayY = 120;
  float _fpsDisplayWidth = 800;
  float _fpsDisplayHeight = 600;
  float _fpsDisplayX2 = 450;
  float _fpsDisplayY2 = 200;

  private bool _eWalletActive = false;
  public bool IsEwalletActive() { return _eWalletActive; }

  readonly DescriptiveStatistics _fpsStats = new DescriptiveStatistics(_fpsWindowFrames);
  private bool _partyModeActivated = false;
  private bool _partyModeResetColors = false;
  /// <summary>
  /// Original material colors keyed by renderer name and then material name, so party mode can
  /// restore them; renderers or materials sharing a name share the first color recorded.
  /// </summary>
  private Dictionary<String, Dictionary<String, Color>> meshRendererMaterialsDefaultColor = new Dictionary<string, Dictionary<string, Color>>();
  public float FrameRateMean { get { return (float)_fpsMean; } }

	// Used by external (ie not in DebugToolsManager) scripts to log variables needed for debugging.
  Dictionary<string, int> DebugToolsFilter = new Dictionary<string, int>();
  /// <summary>
  /// Registered scripts keyed by their type name, so only one instance per type is held.
  /// </summary>
  public Dictionary<String, MonoBehaviourExt> ScriptList = new Dictionary<String, MonoBehaviourExt>();
  private string _lastFilter = string.Empty;
  private string previousErrorCode = string.Empty;

  void Awake() {
    // Moves this object under the permanent manager folder and publishes it through GameFlow so
    // other code can reach it.
    transform.parent = RoomManager.GetPermanentManagerFolder().transform;
    GameFlow.DebugToolsManager = this;
    // The queue must exist before OnEnable registers HandleLog, because every log message is
    // enqueued; Unity calls Awake before OnEnable.
    _logEntries = new Queue<LogEntry>();
    GameFlow.NGGDebugManager = new NGGDebugManager();
  }

  void OnEnable() {
    GameFlow.DebugToolsManager = this;
    // From here on every Unity log message reaches HandleLog until OnDisable removes the callback.
    Application.RegisterLogCallback(HandleLog);
  }

  void OnDisable() {
    Application.RegisterLogCallback(null);
  }

  void OnApplicationQuit() {
    // Undoes the subscriptions made in Start.
    GameGlobals.DebugHandler.OnChangeDebugValue -= OnChangeDebugValue;
    GameGlobals.DebugHandler.OnGetDebugValues -= OnGetDebugValues;
    GameFlow.SceneData.OnSceneDataReady -= GameGlobals.DebugHandler.GetDebugValues;
  }

  void OnGetDebugValues(Dictionary<DebugHandler.DebugVariables, string> values) {
    // Keeps a reference to the received dictionary, so later OnChangeDebugValue calls write into
    // that same object.
    _services = values;
    SetServices();
  }

  /// <summary>
  /// Coroutine that must be started with StartCoroutine; it posts the trimmed log plus host,
  /// platform and hardware details as a form field to the crash log endpoint.
  /// </summary>
  public IEnumerator LogError(string errorCode, string log) {

    Debug.Log("Logging error");

    // Only the immediately previous code is remembered: A, A sends once, but A, B, A sends three
    // times.
    if (errorCode != previousErrorCode) {
      previousErrorCode = errorCode;

      string url = Configuration.WebsiteRootUrl + "/api/json/logging/crash_log?code=" + errorCode;
      WWWForm form = new WWWForm();

      Debug.Log("Sending error log to " + url);

			// Add client system 
			log = log.Trim();
      string systemStats = "Host: " + GameGlobals.LoginHostPort
				+ "\nUnity Version: " + UnityEngine.Application.unityVersion
				+ "\nPlatform: " + Application.platform.ToString()
        + "\nMemory Used: " + GameFlow.DebugToolsManager.SeparateStringNumbers(GC.GetTotalMemory(false).ToString()) + " bytes.\n\nOS: " + SystemInfo.operatingSystem
				+ "\nPU Type: " + SystemInfo.processorType
				+ "\nCPU Count: " + SystemInfo.processorCount
        + "\nSystem Mem Size: " + SystemInfo.systemMemorySize
				+ " MB\nGraphics Mem Size: " + SystemInfo.graphicsMemorySize
				+ " MB\nGraphics Device Name: " + SystemInfo.graphicsDeviceName
				+ "\nGraphics Device Vendor: " + SystemInfo.graphicsDeviceVendor
				+ "\nGraphics Device Version: " + SystemInfo.graphicsDeviceVersion
				+ "\nShader Level: " + SystemInfo.graphicsShaderLevel
				+ "\nPixel FillRate: " + SystemInfo.graphicsPixelFillrate
				+ "\nShadows Support: " + SystemInfo.supportsShadows
				+ "\nRender Texture Support: " + SystemInfo.supportsRenderTextures
				+ "\nImage Effects Support: " + SystemInfo.supportsImageEffects
				+ "\n";
			log = log + systemStats;

      // Need to properly format message or it cannot be seen in php
      form.AddField("log", log);

      WWW logRequest = new WWW(url, form);
      // Waits for the upload to finish; the response is not inspected.
      yield return logRequest;
    }
    else {
      Debug.Log("Error code '" + errorCode + "' matched previous error code '" + previousErrorCode + "'");
    }
  }

  /// <summary>
  /// Coroutine that sends a plain GET with the current user name in the query string and no body.
  /// </summary>
  public IEnumerator LogFatalError() {

    Debug.Log("Logging error");

    string url = Configuration.WebsiteRootUrl + "/api/json/dlc/fatalErrorLog?username=" + GameGlobals.Connection.myUserName;
    WWW logRequest = new WWW(url);
    yield return logRequest;
  }

  /// <summary>
  /// Rebuilds the display strings from _services. Missing sharder keys leave the old string in
  /// place, while missing CHAT or BUG_REPORT keys clear their lines.
  /// </summary>
  void SetServices() {
    if (_services.ContainsKey(DebugHandler.DebugVariables.SHARDER_ACTIVE)) {
      _sharder_active = "Sharder_active: " + _services[DebugHandler.DebugVariables.SHARDER_ACTIVE];
    }
    if (_services.ContainsKey(DebugHandler.DebugVariables.SHARDER_V1)) {
      _sharder2 = "Sharder_1: " + _services[DebugHandler.DebugVariables.SHARDER_V1];
    }
    if (_services.ContainsKey(DebugHandler.DebugVariables.SHARDER_V2)) {
      _sharder3 = "Sharder_2: " + _services[DebugHandler.DebugVariables.SHARDER_V2];
    }
    if (_services.ContainsKey(DebugHandler.DebugVariables.EWALLET)) {
      // The e-wallet flag is true only for the value "on" in any letter case; a missing key turns
      // it off.
      _eWalletActive = _services[DebugHandler.DebugVariables.EWALLET].ToLower() == "on";
    }
    else {
      _eWalletActive = false;
    }

    if (_services.ContainsKey(DebugHandler.DebugVariables.CHAT)) {
      _services2 = "Chat: " + _services[DebugHandler.DebugVariables.CHAT];
    }
    else
      _services2 = string.Empty;
    if (_services.ContainsKey(DebugHandler.DebugVariables.CRISP)) {
      // For CHAT "1" and CRISP "0" this gives "Chat: 1 / Crisp: 0"; with no CHAT key it gives " /
      // Crisp: 0".
      _services2 = _services2 + " / Crisp: " + _services[DebugHandler.DebugVariables.CRISP];
    }
    if (_services.ContainsKey(DebugHandler.DebugVariables.BUG_REPORT)) {
      _services3 = "BugReport: " + _services[DebugHandler.DebugVariables.BUG_REPORT];
    }
    else
      _services3 = string.Empty;
    if (_services.ContainsKey(DebugHandler.DebugVariables.TRADING_STATUS)) {
      _services3 = _services3 + " / Trade: " + _services[DebugHandler.DebugVariables.TRADING_STATUS];
    }

  }

  void OnChangeDebugValue(DebugHandler.DebugVariables key, string value) {
    // Adds or overwrites one value, then rebuilds all display strings.
    _services[key] = value;
    SetServices();
  }

  /// <summary>
  /// Unity log callback: stores every message in the queue, and for errors and exceptions keeps the
  /// latest text and stack.
  /// </summary>
  void HandleLog(string logString, string stackTrace, LogType type) {

    HandleRingBufferLog(logString, stackTrace, type);

    if (type == LogType.Error || type == LogType.Exception) {
      _logError = logString;
      _stack = stackTrace;
      // The overlay only appears in the DebugError game mode; it shows message, level name and
      // stack, separated by blank lines.
      if (GameFlow.GameMode == GameFlow.GameModes.DebugError) {
        _debugErrorContainer.SetDisplay(true);
        _debugErrorlabel.Content.text = _logError
          + System.Environment.NewLine
          + System.Environment.NewLine
          + GameFlow.LevelName
          + System.Environment.NewLine
          + _stack;

        // Update hides the overlay once Time.time passes this stamp, eight seconds from now.
        _logTimer = Time.time + 8;
      }
    }
  }

  void Start() {
    // The tool names must be filled before the loop below creates one button per name.
    FillToolNamesList();

    _uiContainer = GameObject.Find("DebugTools").GetComponent<UIContainer>();
    // Starts the panel height at 20; each button's height is added below so the container grows to
    // fit the stack.
    _uiContainer.RenderWindow.WindowParams.height = 20;

    // set up a debug tool box for each debug tool we have
    foreach (string toolName in _toolNames) {
      GameObject toolPrefabClone = Instantiate(DebugToolPrefab) as GameObject;
      toolPrefabClone.name = toolName;
      toolPrefabClone.transform.parent = _uiContainer.gameObject.transform;
      UIButton button = toolPrefabClone.GetComponent<UIButton>();
      if (button != null) {
        // Buttons are stacked top to bottom: each sits at the running _labelYPos, which then
        // advances by its height.
        button.RenderWindow.WindowParams.y = _labelYPos;
        _uiContainer.RenderWindow.WindowParams.height += button.RenderWindow.WindowParams.height;
        _labelYPos += button.RenderWindow.WindowParams.height;
        // Placeholder text stays visible if no Debug method matches this name, since Update's
        // SendMessage does not require a receiver.
        button.Content.text = toolName + " Function Not Found";
        DebugToolsLabel.Add(toolName, button);
      }
    }
    _uiContainer.UpdateChilds();
    // Expects child objects named DebugError and DebugErrorLabel under this object; HandleLog and
    // Update use both.
    _debugErrorContainer = transform.FindChild("DebugError").GetComponent<UIContainer>();
    _debugErrorlabel = _debugErrorContainer.transform.FindChild("DebugErrorLabel").GetComponent<UILabel>();

    // Start stamps for the throttled tool methods, so their first refresh comes one interval after
    // startup.
    clockTimeStarted = Time.time;
    clockLagStarted = Time.time;
    clockDiffStarted = Time.time;
    _memoryStartedTime = Time.time;

    GameGlobals.DebugHandler.OnChangeDebugValue += OnChangeDebugValue;
    GameGlobals.DebugHandler.OnGetDebugValues += OnGetDebugValues;

    // Requests the debug values now if scene data is ready, otherwise once it becomes ready; the
    // reply comes through OnGetDebugValues.
    if (!GameFlow.SceneData.SceneDataReady) {
      GameFlow.SceneData.OnSceneDataReady += GameGlobals.DebugHandler.GetDebugValues;
    }
    else {
      GameGlobals.DebugHandler.GetDebugValues();
    }

    // Setup fps Debugger
    ClearFpsRA();

    //DEV MODE FILTERS
    InitDevFilters();
    // Passing false selects the first-time setup: roles set filters and frame rate without
    // resetting HUD and monitor modes.
    SetupDevUser(false);
  }

  /// <summary>
  /// Tracks frame times and, every 40th frame, converts them to FPS figures.
  /// </summary>
  void UpdateFpsRA() {
    // Dividing by timeScale turns scaled frame time back into real time, so slow motion does not
    // lower the reading.
    double deltaTime = (double)Time.deltaTime / Time.timeScale;

    // Frame times are only sampled while the notifier reports the Play state.
    if (GameGlobals.Notifier.When == GameError.TNNWCode.When.Play)
      _fpsStats.Add(deltaTime);

    _fpsFrameCount = (_fpsFrameCount + 1) % _fpsCap;
    if (_fpsFrameCount == 0 && _fpsStats.N > 0) {
      // Frame times become rates: a mean of 0.025 s gives 40 FPS, and the longest frame gives the
      // minimum FPS while the shortest gives the maximum.
      _fpsMean = 1.0d / _fpsStats.Mean;
      _fpsMin = 1.0d / _fpsStats.Max;
      _fpsMax = 1.0d / _fpsStats.Min;
    }
  }

  /// <summary>
  /// Resets the readout to zeros and empties the samples, so new figures appear only after the next
  /// 40-frame boundary with at least one sample.
  /// </summary>
  public void ClearFpsRA() {
    _fpsMean = 0.0d;
    _fpsMin = 0.0d;
    _fpsMax = 0.0d;
    _fpsFrameCount = 0;
    _fpsStats.Clear();
  }

  void OnGUI() {
    if (_fpsDisplay) {
      // Recomputed on each call so the label stays centered horizontally if the screen size
      // changes.
      _fpsDisplayX = Screen.width / 2;
      GUI.Label(new Rect(_fpsDisplayX, _fpsDisplayY, _fpsDisplayWidth, _fpsDisplayHeight), FPSDisplayString());
    }

    if (GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled)
      CheckBenchmarkButtons();
  }

  /// <summary>
  /// Immediate-mode GUI for the benchmark tools, drawn from OnGUI; each click toggles a
  /// PerformanceToolsManager feature.
  /// </summary>
  public void CheckBenchmarkButtons() {
    var fieldStyle = new GUIStyle();
    fieldStyle.fontSize = 16;

    //Location relative to player's FPS counter
    _fpsDisplayX2 = Screen.width / 2;

    //Top-right or bottom-right corner
    float fpsCounterX = _fpsDisplayX2;
    // In the editor the counter is placed from the real screen width; in builds it uses the
    // requested screen width. Both subtract the right margin.
    if (Application.isEditor) {
      fpsCounterX = Screen.width - _fpsDisplayRightMargin;
    }
    else {
      fpsCounterX = GameGlobals.REQUESTED_SCREEN_WIDTH - _fpsDisplayRightMargin;
    }

    fieldStyle.normal.textColor = Color.black;
    // The same text is drawn in black one pixel down and right, then in yellow on top, as a drop
    // shadow.
    GUI.Label(new Rect(fpsCounterX + 1, _fpsDisplayY + 1, _fpsDisplayWidth, _fpsDisplayHeight), GameFlow.PerformanceToolsManager.LastFPS, fieldStyle);
    fieldStyle.normal.textColor = Color.yellow;
    GUI.Label(new Rect(fpsCounterX, _fpsDisplayY, _fpsDisplayWidth, _fpsDisplayHeight), GameFlow.PerformanceToolsManager.LastFPS, fieldStyle);

    GUI.color = Color.black;

    int xPos = 20;
    int yPos = 80;
    int width = 108;
    int height = 20;
    int rowHeight = 24;
    GUI.enabled = true;

    // All buttons share this rectangle, which moves down by rowHeight before each next button.
    var bt = new Rect(xPos, yPos, width, height);

    GUI.color = Color.yellow;
    Color black = Color.black;
    black.a = 1.0f;
    GUI.backgroundColor = black;

    // When collapsed only "Show" is drawn; when expanded, "Hide" comes first and the feature
    // buttons follow.
    if (!GameFlow.PerformanceToolsManager.BenchmarkToolsActive) {
      if (GUI.Button(bt, "Show")) {
        GameFlow.PerformanceToolsManager.BenchmarkToolsActive = !GameFlow.PerformanceToolsManager.BenchmarkToolsActive;
      }
    }
    else {
      String FOVObjects = string.Empty;

      if (GUI.Button(bt, "Hide")) {
        GameFlow.PerformanceToolsManager.BenchmarkToolsActive = !GameFlow.PerformanceToolsManager.BenchmarkToolsActive;
        // Each handled click returns at once, so the buttons below it are not drawn during that
        // GUI event.
        return;
      }
      bt.y += rowHeight;
      if (GUI.Button(bt, "Start")) {
        GameFlow.PerformanceToolsManager.SetPreviewMode(false);
        GameFlow.PerformanceToolsManager.SetBenchmarkEnabled(true);
        // Start and Preview differ only in the preview flag set before the benchmark is enabled
        // and toggled.
        GameFlow.PerformanceToolsManager.ToggleBenchmark(0);
        return;
      }
      bt.y += rowHeight;
      if (GUI.Button(bt, "Preview")) {
        GameFlow.PerformanceToolsManager.SetPreviewMode(true);
        GameFlow.PerformanceToolsManager.SetBenchmarkEnabled(true);
        GameFlow.PerformanceToolsManager.ToggleBenchmark(0);
        return;
      }
      bt.y += rowHeight;
      if (GUI.Button(bt, GameFlow.PerformanceToolsManager.SnapshotText)) {
        GameFlow.PerformanceToolsManager.ToggleSnapshot();
        return;
      }
      bt.y += rowHeight;
      if (GUI.Button(bt, GameFlow.PerformanceToolsManager.FreeMoveText)) {
        GameFlow.PerformanceToolsManager.ToggleFreeMove();
        return;
      }
      bt.y += rowHeight;

      GUI.color = GameFlow.PerformanceToolsManager.EnableButtonColor(GameFlow.PerformanceToolsManager.NavMeshActive);
      if (GUI.Button(bt, GameFlow.PerformanceToolsManager.NavMeshText)) {
        GameFlow.PerformanceToolsManager.ToggleNavMesh();
        return;
      }
      bt.y += rowHeight;

      GUI.color = GameFlow.PerformanceToolsManager.EnableButtonColor(GameFlow.PerformanceToolsManager.HiliteFOVActive);
      // Toggles FOV highlighting; objects are marked red when switching on and green when
      // switching off.
      if (GUI.Button(bt, "Hilite FOV")) {
        GameFlow.PerformanceToolsManager.ClearFPSStats();
        GameFlow.PerformanceToolsManager.HiliteFOVActive = !GameFlow.PerformanceToolsManager.HiliteFOVActive;
        Color hilite = Color.green;
        if (GameFlow.PerformanceToolsManager.HiliteFOVActive)
          hilite = Color.red;
        FOVObjects = GameFlow.PerformanceToolsManager.GetFOVObjects(true, hilite, null);
        return;
      }

      bt.y += rowHeight;
      GUI.color = GameFlow.PerformanceToolsManager.ToggleButtonColor(!GameFlow.PerformanceToolsManager.ShowFOVActive);
      if (GUI.Button(bt, GameFlow.PerformanceToolsManager.ShowFOVText)) {
        GameFlow.PerformanceToolsManager.ClearFPSStats();
        GameFlow.PerformanceToolsManager.ToggleFOV();
        return;
      }
      bt.y += rowHeight;
      GUI.color = GameFlow.PerformanceToolsManager.ToggleButtonColor(0 <= GameFlow.PerformanceToolsManager.ObjectiveTrackerActive);
      if (GUI.Button(bt, GameFlow.PerformanceToolsManager.ObjectiveTrackerText)) {
        GameFlow.PerformanceToolsManager.ClearFPSStats();
        GameFlow.PerformanceToolsManager.ToggleObjectiveTracker();
        return;
      }
      bt.y += rowHeight;
      GUI.color = GameFlow.PerformanceToolsManager.ToggleButtonColor(GameFlow.PerformanceToolsManager.CombineMeshActive);
      if (GUI.Button(bt, GameFlow.PerformanceToolsManager.CombineMeshText)) {
        GameFlow.PerformanceToolsManager.ClearFPSStats();
        GameFlow.PerformanceToolsManager.ToggleCombineMesh();
        return;
      }
      bt.y += rowHeight;
      GUI.color = GameFlow.PerformanceToolsManager.ToggleButtonColor(GameFlow.PerformanceToolsManager.ScriptsActive);
      if (GUI.Button(bt, GameFlow.PerformanceToolsManager.ScriptsText)) {
        GameFlow.PerformanceToolsManager.ClearFPSStats();
        GameFlow.PerformanceToolsManager.ToggleScripts();
        return;
      }
    }
  }

  /// <summary>
  /// Per-frame driver: FPS sampling, test scripts, hotkeys gated by access rights, tool refresh,
  /// overlay expiry and party mode.
  /// </summary>
  void Update() {

    UpdateFpsRA();
    UpdateTestScripts();

    // F8 needs access rights above 0 and toggles the tool panel.
    if (Input.GetKeyDown(KeyCode.F8) && (int)GameFlow.AccessRights > 0) {
      _display = !_display;
      _uiContainer.SetDisplay(_display);
      // every time we display this toolset, get the current debug values from the server.
      if (_display) {
        GameGlobals.DebugHandler.GetDebugValues();
      }
    }

    //Test mode switch
    if (Input.GetKeyDown(KeyCode.F11) && (int)GameFlow.AccessRights > 1) {
      GameFlow.GameMode = GameFlow.GameMode + 1;
      if (GameFlow.GameMode == GameFlow.GameModes.Count) {
        GameFlow.GameMode = GameFlow.GameModes.Normal;
      }

      if (GameFlow.HUDWindow != null && GameFlow.HUDWindow.GetComponent<UIContainer>().GetDisplay())
        GameFlow.HUDWindow.SetZoneTitle("New game mode : " + GameFlow.GameMode.ToString());

      // set DebugMode to true if mode is DebugError so it shows the error panel whatever the tool options
      if (GameFlow.GameMode == GameFlow.GameModes.DebugError) {
        DebugMode = true;
      }

    }

    if (LogMousePosition && Input.mousePosition != _oldMousePosition) {
      // The y value is printed as 600 minus the mouse y, flipping Unity's bottom-up screen y.
      GameFlow.Log("LogMousePosition position : " + Input.mousePosition.x + " " + (600f - Input.mousePosition.y));
      _oldMousePosition = Input.mousePosition;
    }

    if (_display) {
      foreach (KeyValuePair<string, UIButton> tool in DebugToolsLabel) {
        tool.Value.SetDisplay(_display);
        if (tool.Value.enabled) {
          // Calls the method named "Debug" plus the tool name on this object's components, passing
          // the button; names with no such method are skipped silently.
          SendMessage("Debug" + tool.Key, tool.Value, SendMessageOptions.DontRequireReceiver);
        }
      }
    }

    // Hides the error overlay after its eight-second window and clears the stamp so this runs
    // once.
    if (_logTimer != 0 && _logTimer < Time.time) {
      _debugErrorContainer.SetDisplay(false);
      _logTimer = 0;
    }

    if (Input.GetKeyDown(KeyCode.F7) && (int)GameFlow.AccessRights > 0) {
      _fpsDisplay = !_fpsDisplay;
    }

    // F9 or F12, with access rights above 1, sends a command setting the subscription flag to the
    // opposite of its current value.
    if (Input.GetKeyDown(KeyCode.F9) || Input.GetKeyDown(KeyCode.F12)) {
      if ((int)GameFlow.AccessRights > 1) {
        GameGlobals.CommandHandler.SlashCommand(" /SetEwSubscribed " + (GameFlow.Subscribe ? "0" : "1"));
      }
    }

    if (Input.GetKeyDown(KeyCode.Home) && (int)GameFlow.AccessRights > 1) {
      CaptureScreenShot.CaptureThisScreen();
    }

    if (Input.GetKeyDown(KeyCode.F10) && (int)GameFlow.AccessRights > 1) {
      _partyModeActivated = !_partyModeActivated;

      // Turning party mode off schedules one restore pass in UpdatePartyMode.
      if (!_partyModeActivated)
        _partyModeResetColors = true;

      GameFlow.HUDWindow.PopupMessage("PARTY MODE IS: " + (_partyModeActivated ? "ON XD" : "OFF T.T"));
    }

    // The logger component is added only once, because the key is ignored while one already
    // exists.
    if (Input.GetKeyDown(KeyCode.F6) && ((int)GameFlow.AccessRights > 0) && GetComponent<AcessibilityPointLogger>() == null) {
      gameObject.AddComponent<AcessibilityPointLogger>();
    }

    // Runs every frame, but does work only while party mode is on or a restore is pending.
    UpdatePartyMode();
	}

  /// <summary>
  /// Colors every material under the object found by name: while active the hue cycles, and after
  /// switching off one pass restores the recorded colors.
  /// </summary>
  private void UpdatePartyMode() {

    if (_partyModeActivated || _partyModeResetColors) {
      List<GameObject> objects = new List<GameObject>();
      objects.Add(GameObject.Find("Unity"));

      foreach (GameObject gameObj in objects) {
        if (gameObj != null) {

          // Renderers are fetched again on each call, so objects added later are also colored.
          MeshRenderer[] rends = gameObj.GetComponentsInChildren<MeshRenderer>();

          foreach (MeshRenderer rend in rends) {
            if (!meshRendererMaterialsDefaultColor.ContainsKey(rend.name)) {
              meshRendererMaterialsDefaultColor.Add(rend.name, new Dictionary<string, Color>());
            }

            for (int i = 0; i < rend.materials.Length; ++i) {
              // The first color seen for each renderer and material name is kept as its default;
              // later frames never overwrite it.
              if (!meshRendererMaterialsDefaultColor[rend.name].ContainsKey(rend.materials[i].name)) {
                meshRendererMaterialsDefaultColor[rend.name].Add(rend.materials[i].name, rend.materials[i].color);
              }

              if (_partyModeResetColors) {
                rend.materials[i].color = meshRendererMaterialsDefaultColor[rend.name][rend.materials[i].name];
              }
              else {
                float H;
                float S;
                float V;
                UIUtilities.RGBtoHSV(rend.materials[i].color.r, rend.materials[i].color.g, rend.materials[i].color.b, out H, out S, out V);
                // Hue ping-pongs between 0 and 360 degrees, one way in one second, at full
                // saturation and value.
                H = Mathf.PingPong(Time.time, 1) * 360f;
                S = 1.0f;
                V = 1.0f;

                rend.materials[i].color = UIUtilities.ColorFromHSV(H, S, V);
              }
            }
          }

        }
      }

      // Clearing here makes the restore a single pass; if party mode is still on, the flag was
      // already false.
      _partyModeResetColors = false;
    }
  }

  /// <summary>
  /// Coroutine that waits for the end of the frame, when the frame buffer can be read, then reads
  /// the screen into a texture.
  /// </summary>
  IEnumerator SaveScreenShot() {
    yield return new WaitForEndOfFrame();
    try {
      int width = Screen.width;
      int height = Screen.height;


      Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
      tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
      tex.Apply();
      Destroy(tex);


      Debug.LogWarning("File.WriteAllBytes Unsupported in Unity 3");
    }
    catch (System.Exception e) {
      GameFlow.LogWarning(e.Message);
    }

    // Hides the error overlay and cancels its pending hide.
    _debugErrorContainer.SetDisplay(false);
    _logTimer = 0;
  }

  /// <summary>
  /// Order here sets the top-to-bottom order of the panel buttons, and each name must match a
  /// method called "Debug" plus that name.
  /// </summary>
  void FillToolNamesList() {
    _toolNames.Add("UnityVersion");
    _toolNames.Add("AvatarPosition");
    _toolNames.Add("Download");
    _toolNames.Add("LevelName");
    _toolNames.Add("Host");
    _toolNames.Add("Population");
    _toolNames.Add("InputLock");
    _toolNames.Add("HudInputLock");
    _toolNames.Add("UIKeyRequest");
    _toolNames.Add("MemoryUsage");
    _toolNames.Add("FPS");

    _toolNames.Add("QualitySetting");

    _toolNames.Add("Sharder1");
    _toolNames.Add("Sharder2");
    _toolNames.Add("Sharder3");
    _toolNames.Add("Services2");
    _toolNames.Add("Services3");
    _toolNames.Add("RunTrip");
    _toolNames.Add("Instances");
    _toolNames.Add("SafeContent");
    _toolNames.Add("JbossHost");
    _toolNames.Add("LeaderboardHost");
  }

  void DebugRunTrip(UIButton button) {
    button.Content.text = "Ping round trip: " + GameGlobals.PingHandler.RoundTripMillis + "mS";
  }

  // Prints the Unity version
  void DebugUnityVersion(UIButton button) {
    button.Content.text = "Unity version: " + Application.unityVersion;
  }

  void DebugServices2(UIButton button) {
    button.Content.text = _services2;
  }

  void DebugServices3(UIButton button) {
    button.Content.text = _services3;
  }

  void DebugSharder1(UIButton button) {
    button.Content.text = _sharder_active;
  }

  void DebugSharder2(UIButton button) {
    button.Content.text = _sharder2;
  }

  void DebugSharder3(UIButton button) {
    button.Content.text = _sharder3;
  }

  void DebugLevelName(UIButton button) {
    button.Content.text = "Level Name : " + GameFlow.DisplayLevelName + " / " + GameFlow.LevelName;
  }

  void DebugQualitySetting(UIButton button) {
    button.Content.text = "Quality Setting : " + GameFlow.GetQualityLevel(QualitySettings.GetQualityLevel());
  }

  void DebugQualityDecoration(UIButton button) {
    button.Content.text = " Decoration Setting: " + GameFlow.QualityInfosSetting.decorationLevel;
  }

  void DebugQualityObject(UIButton button) {
    button.Content.text = " Object Setting : " + GameFlow.QualityInfosSetting.objectLevel;
  }
  void DebugQualityAnim(UIButton button) {
    button.Content.text = "Animation Setting : " + GameFlow.QualityInfosSetting.animationLevel;
  }

  void DebugQualityVFX(UIButton button) {
    button.Content.text = " VFX Level : " + GameFlow.QualityInfosSetting.vfxLevel;
  }

  void DebugFPS(UIButton button) {
    button.Content.text = FPSDisplayString();
  }

  void DebugBundlePath(UIButton button) {
    button.Content.text = "Prefab Bundles : " + Configuration.GetBundleUrl(AssetInfo.TypeAsset.Prefab);
  }

  void DebugAvatarPosition(UIButton button) {
    button.Content.text = FindPlayer() ? "Avatar World Position : " + GameFlow.Player.transform.position.ToString() : "Player Not Found";
  }

  void DebugHost(UIButton button) {
    button.Content.text = "Host : " + GameGlobals.LoginHostPort;
  }

  void DebugJbossHost(UIButton button) {
    button.Content.text = "Jboss domain : " + GameGlobals.JBossHostUrl;
  }

  void DebugLeaderboardHost(UIButton button) {
    button.Content.text = "Leaderboard domain : " + GameGlobals.LeaderBoardsHostUrl;
  }

  void DebugMemoryUsage(UIButton button) {
    // Refreshes at most once per interval, because this method resets its own stamp after each
    // update.
    if (Time.time - _memoryStartedTime > _toolsUpdateInterval) {
      string counter = SeparateStringNumbers(GC.GetTotalMemory(false).ToString());
      button.Content.text = "Total Memory Usage : " + counter;
      _memoryStartedTime = Time.time;
    }
  }

  void DebugDownload(UIButton button) {
    // Updates only when level data exists, and sets the button to route clicks to OnClickDownload.
    if (GameFlow.SceneData != null && GameFlow.SceneData.LevelData != null && Time.time - clockTimeStarted > _toolsUpdateInterval) {
      int cached = GameFlow.SceneData.LevelData.PrefabLibs.GetKBCachedOfAllBundles();
      int total = GameFlow.SceneData.LevelData.PrefabLibs.GetKBSizeOfAllBundles();

      string key = "||";
      // "||" shows paused background downloads and ">" shows running ones.
      if (!GameFlow.SceneData.BackgroundAssetBundleDownloadManager.Paused) {
        key = ">";
      }
      button.Content.text = "Download(" + key + "): " + cached + "  Cached Kb / " + total + "Kb, Cache W/A=" + Configuration.IsCacheWorkaroundEnabled;
      button.MessageToParent = true;
      button.MessageOnClick = "OnClickDownload";
    }
  }

  void DebugInstances(UIButton button) {
    if (GameFlow.SceneData != null && GameFlow.SceneData.LevelData != null && Time.time - clockTimeStarted > _toolsUpdateInterval) {
      button.Content.text = "[Check Instances]";
      button.MessageToParent = true;
      button.MessageOnClick = "OnClickInstances";
    }
  }

  public void OnClickInstances(string text) {
    Debug.Log("OnClickInstances()");
    GameFlow.SceneBuilder.ValidateGameObjectInstancesFromLevel();
  }

  void DebugSafeContent(UIButton button) {
    if (GameFlow.SceneData != null && GameFlow.SceneData.LevelData != null && Time.time - clockTimeStarted > _toolsUpdateInterval) {
      button.Content.text = "[Test Safe Content Update]";
      button.MessageToParent = true;
      button.MessageOnClick = "OnClickSafeContent";
    }
  }

  string FPSDisplayString() {
    return string.Format("FPS - Min / Mean / Max : {0:F1} / {1:F1} / {2:F1}", _fpsMin, _fpsMean, _fpsMax);
  }

  void OnClickSafeContent(string text) {
    Debug.Log("[Test Safe Content Update]");
    GameFlow.SceneData.SafeContentUpdate();
  }

  /// <summary>
  /// Click handler for the Download button that flips the pause state of background bundle
  /// downloads.
  /// </summary>
  public void OnClickDownload(string text) {
    if (GameFlow.SceneData.BackgroundAssetBundleDownloadManager.Paused) {
      GameFlow.Log("Unpause download!");
      GameFlow.SceneData.BackgroundAssetBundleDownloadManager.Paused = false;
    }
    else {
      GameFlow.Log("Pause download!");
      GameFlow.SceneData.BackgroundAssetBundleDownloadManager.Paused = true;
    }
  }

  public void DebugPopulation(UIButton button) {
    // Unlike DebugMemoryUsage, this check does not reset clockTimeStarted.
    if (Time.time - clockTimeStarted > _toolsUpdateInterval && GameFlow.RoomManager != null) {
      button.Content.text = "Population : " + GameFlow.RoomManager.Avatars.Count;
    }
  }

  public void DebugMusic(UIButton button) {
    if (Time.time - clockTimeStarted > _toolsUpdateInterval && GameFlow.MusicController != null) {
      button.Content.text = "Music : " + GameFlow.MusicController.GetCurrentMusic();
    }
  }

  public void DebugInputLock(UIButton button) {
    if (Time.time - clockTimeStarted > _toolsUpdateInterval && GameFlow.InputController != null) {
      button.Content.text = GameFlow.InputController.GetInputBlockingInfos();
    }
  }

  public void DebugHudInputLock(UIButton button) {
    if (Time.time - clockTimeStarted > _toolsUpdateInterval && GameFlow.HUDWindow != null) {
      button.Content.text = GameFlow.HUDWindow.HudBlockInputInfos();
    }
  }

  public void DebugUIKeyRequest(UIButton button) {
    if (Time.time - clockTimeStarted > _toolsUpdateInterval && GameFlow.HUDWindow.InteractionKey != null) {
      button.Content.text = GameFlow.HUDWindow.InteractionKey.GetRequests();
    }
  }

  public void DebugMusicTime(UIButton button) {
    if (Time.time - clockTimeStarted > _toolsUpdateInterval && GameFlow.MusicController != null) {
      float time = GameFlow.MusicController.GetCurrentMusicTime();
      // A negative time is shown as not playing.
      if (time >= 0)
        button.Content.text = "Music time: " + time;
      else
        button.Content.text = "Music time: Not Playing";
    }
  }

  public void OnFailedDownloadSuccess(string bundleName, object data) {
    GameFlow.Log("Successfully retrieved bundle:" + bundleName);
  }

  void DebugClockTime(UIButton button) {
    if (Time.time - clockTimeStarted > _toolsUpdateInterval) {
      button.Content.text = "Clock Time : " + Clock.time;
      clockTimeStarted = Time.time;
    }
  }

  void DebugClockLag(UIButton button) {
    if (Time.time - clockLagStarted > _toolsUpdateInterval) {
      button.Content.text = "Clock Lag Estimate : " + Clock.LagEstimate;
      clockLagStarted = Time.time;
    }
  }
  void DebugClockDiff(UIButton button) {
    if (Time.time - clockDiffStarted > _toolsUpdateInterval) {
      button.Content.text = "Clock Server Diff : " + Clock.ClientServerDiff;
      clockDiffStarted = Time.time;
    }
  }

  /// <summary>
  /// True when a player object exists; DebugAvatarPosition reads its position only in that case.
  /// </summary>
  bool FindPlayer() {
    return GameFlow.Player != null;
  }

  /// <summary>
  /// Add Thousands Separator in a string number
  /// </summary>
  /// <param name="stringNumbers"></param>
  /// <returns>(string) string number with thousand separator (ex : 12345 => 12,345)</returns>
  public String SeparateStringNumbers(String stringNumbers) {
    // Number of commas to insert, one per full group of three digits after the first digit: length
    // 5 gives 1, length 7 gives 2.
    int len = (stringNumbers.Length - 1) / 3;
    int start = stringNumbers.Length;
    for (int i = 1; i <= len; i++) {
      // Offsets are measured from the original length and walk leftward, so earlier inserts do not
      // shift later positions: "1234567" becomes "1234,567" and then "1,234,567".
      int offsetPos = start - 3 * i;
      stringNumbers = stringNumbers.Insert(offsetPos, ",");
    }

    return stringNumbers;
  }

  void HandleRingBufferLog(string logString, string stackTrace, LogType type) {
    // Enqueues first and then trims, so the queue never holds more than LOG_ENTRIES_COUNT entries
    // after this returns.
    _logEntries.Enqueue(new LogEntry(logString, stackTrace));
    if (_logEntries.Count > LOG_ENTRIES_COUNT) {
      _logEntries.Dequeue();
    }
  }

  /// <summary>
  /// Joins the buffered entries oldest first into one string.
  /// </summary>
  public string GetLogs() {
    string fullLog = string.Empty;
    foreach (LogEntry entry in _logEntries) {
      fullLog += entry.ToString();
    }
    return fullLog;
  }

  /// <summary>
  /// Exposes the live queue itself rather than a snapshot.
  /// </summary>
  public Queue<LogEntry> LogEntries { get { return _logEntries; } }



  public void AddMonoScript(MonoBehaviourExt script) {
    String scriptName = script.GetType().Name;
    // A second script of an already registered type is ignored.
    if (!ScriptList.ContainsKey(scriptName)) {
      ScriptList.Add(scriptName, script);
    }
  }

  public void RemoveMonoScript(MonoBehaviourExt script) {
    String scriptName = script.GetType().Name;
    // Removes by type name, so the stored entry goes even if it is a different instance of that
    // type.
    ScriptList.Remove(scriptName);
  }

  /// <summary>
  /// 0 is off; 1 fires targeted weapons on the first timer, 2 changes level on the second timer, 3
  /// does both.
  /// </summary>
  public int TestMode = 0;
  public bool testTimerActive = false;
  public float testTimerInterval = 1f;
  public float testTimer;
  public bool testTimer2Active;
  public float testTimer2Interval = 1f;
  public float testTimer2;
  public string lastZapee = String.Empty;

  /// <summary>
  /// Mode 0 stops testing. Other modes set the intervals for the timers used by UpdateTestScripts;
  /// unknown modes behave like mode 1.
  /// </summary>
  public void StartTestScript(int mode, float interval1, float interval2) {
    if (mode == 0) {
      EndTestScript();
      return;
    }
    Debug.Log("START_TESTSCRIPT " + mode + " INTERVAL " + interval1 + " INTERVAL2 " + interval2);

    TestMode = mode;
    testTimerActive = true;
    // Zeroing the first timer makes the first weapon launch happen on the next update; testTimer2
    // keeps its current value.
    testTimer = 0f;

    switch (mode) {
      case 1:
        testTimerInterval = interval1;
        testTimer2Interval = 0f;
        break;
      case 2:
        testTimerInterval = 0f;
        testTimer2Interval = interval1;
        break;
      case 3:
        testTimerInterval = interval1;
        testTimer2Interval = interval2;
        break;
      default:
        testTimerInterval = interval1;
        testTimer2Interval = 0f;
        break;
    }

  }

  public void EndTestScript() {

    TestMode = 0;
    testTimerActive = false;
    // Mode 0 makes UpdateTestScripts return at once.
    testTimer = testTimerInterval;
  }

  private void UpdateTestScripts() {

    // Requires a controlled character; both timers count down only while testing is active.
    if (TestMode == 0 || GameFlow.SlaveController == null)
      return;

    if (testTimerActive) {
      string zapee = GameFlow.SlaveController.CharacterName;
      testTimer -= Time.deltaTime;
      testTimer2 -= Time.deltaTime;

      if (TestMode != 2 && testTimer < 0) {
        // Picks a random position among the avatars and walks the keys to find the avatar at that
        // position; if it is the own character, the target stays the own character's name.
        int r = UnityEngine.Random.Range(0, GameFlow.RoomManager.Avatars.Count);
        int i = 0;
        foreach (int key in GameFlow.RoomManager.Avatars.Keys) {
          SlaveController targetSlave = GameFlow.RoomManager.Avatars[key].GetComponent<SlaveController>();
          if (targetSlave != GameFlow.SlaveController && r == i) {
            lastZapee = zapee;
            zapee = targetSlave.CharacterName;
          }
          i++;
        }

        GameFlow.SlaveController.LaunchTargetedWeapon(zapee, GameFlow.MorphingManager.morphOverride, 150f);
        // Reloads the first timer, so launches repeat every testTimerInterval seconds.
        testTimer = testTimerInterval;
      }

      if (TestMode != 1 && testTimer2 < 0) {
        //MOCK LEVEL SWAP -
        switch (GameFlow.LevelName) {
          case "LV_OUT_highway01":
            GameGlobals.CommandHandler.SlashCommand("/ChangeLevel LV_OOK_Highway01");
            break;
          case "LV_OOK_Highway01":
            GameGlobals.CommandHandler.SlashCommand("/ChangeLevel LV_OUT_highway01");
            break;
          case "LV_CRS_townsquare01":
            GameGlobals.CommandHandler.SlashCommand("/ChangeLevel LV_CRS_highway01");
            break;
          case "LV_CRS_highway01":
            GameGlobals.CommandHandler.SlashCommand("/ChangeLevel LV_CRS_townsquare01");
            break;
          default:
            GameGlobals.CommandHandler.SlashCommand("/ChangeLevel LV_OUT_highway01");
            break;
        }

        testTimer2 = testTimer2Interval;
      }

    }

  }



  /// <summary>
  /// Picks role settings from the lowercased DevUser. Names of two characters or fewer, and names
  /// not listed below, apply no role setup.
  /// </summary>
  public void SetupDevUser(bool update) {

    string forUser = string.Empty;
    if (GameGlobals.DevUser != null && GameGlobals.DevUser.Length > 2) {
      forUser = GameGlobals.DevUser.ToLower();
    }
    Debug.Log("GameInit=================== User is " + forUser + "================");

    SetUserEnvironment();
    // dev settings based in debuguser
    switch (forUser) {
      case "leaddev":
        SetUpLeadDev(update);
        break;
      case "staff":
        SetUpStaff(update);
        break;
      case "none":
        SetUpNone(update);
        break;
      default:
        break;
    }
  }

  private void SetUserEnvironment() {
    // Keeps any value of two or more characters already set; otherwise picks a code from build
    // type, then from the browser string.
    if (GameGlobals.UserSystem.Length >= 2)
      return;

    if (Configuration.IsStandalone) { GameGlobals.UserSystem = "dlc"; return; }
    if (Configuration.IsFromEditor) { GameGlobals.UserSystem = "ed"; return; }

    // The browser string is checked for the first name and then the second; if neither matches,
    // "??" is stored.
    if (GameFlow.HUDWindow.InputController.BrowserUsed.Contains("Chrome")) {
      GameGlobals.UserSystem = "chr";
      return;
    }

    if (GameFlow.HUDWindow.InputController.BrowserUsed.Contains("Firefox")) {
      GameGlobals.UserSystem = "ff";
      return;
    }

    GameGlobals.UserSystem = "??";
  }

  /// <summary>
  /// Does nothing on the first call; on update it resets HUD and monitor modes and switches
  /// benchmark tools and ping tracking off.
  /// </summary>
  private void SetUpNone(bool update) {
    if (!update)
      return;

    GameFlow.HUDWindow.PrefabMode = 0;
    GameFlow.PerformanceToolsManager.MonitorSetting = 0;
    GameFlow.PerformanceToolsManager.ResetMemoryStats();
    GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled = false;
    Application.targetFrameRate = GameFlow.PerformanceToolsManager.TargetFPS;
    GameFlow.PerformanceToolsManager.TrackPing = false;
  }

  /// <summary>
  /// Benchmark tools are enabled on both first call and update; only the mode resets depend on
  /// update.
  /// </summary>
  private void SetUpStaff(bool update) {
    if (update) {
      GameFlow.HUDWindow.PrefabMode = 0;
      GameFlow.PerformanceToolsManager.MonitorSetting = 0;
      GameFlow.PerformanceToolsManager.ResetMemoryStats();
    }
    GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled = true;
    Application.targetFrameRate = GameFlow.PerformanceToolsManager.TargetFPS;
    GameFlow.PerformanceToolsManager.TrackPing = false;
  }

  private void SetUpLeadDev(bool update) {

    if (update) {
      GameFlow.HUDWindow.PrefabMode = 1;
      GameFlow.PerformanceToolsManager.MonitorSetting = 1;
      GameFlow.PerformanceToolsManager.ResetMemoryStats();
    }
    else {
      // The first call sets the lead developer's log filters: 1 turns a filter on and -1 turns it
      // off.
      SetDevFilter("Memory", 1);

      SetDevFilter("SFX0", -1);
      SetDevFilter("SoundBank", -1);
      SetDevFilter("Emote", -1);
      SetDevFilter("Morph", 1);

      SetDevFilter("LDITest", 1);

      SetDevFilter("GameInit", 1);
      SetDevFilter("LevelInit", -1);
      SetDevFilter("LevelChange", 1);
      SetDevFilter("Joystick", -1);
      SetDevFilter("Keyboard", -1);
      SetDevFilter("Focus", -1);
      SetDevFilter("Animation", -1);
      SetDevFilter("SyncEvents", 1);
      SetDevFilter("PrefabLoading", 1);
      SetDevFilter("Sound", -1);
      SetDevFilter("Weather", 1);
      SetDevFilter("GUILayerTest", 1);
      SetDevFilter("QuickSlots", -1);
      SetDevFilter("StatusEffects", 1);
      SetDevFilter("Particles", -1);
      SetDevFilter("AvatarInit", 1);
      SetDevFilter("No_DefaultChat", 1);
      SetDevFilter("No_Spam", 1);
    }
    // Runs on both calls, enabling benchmark tools and applying the target frame rate.
    GameFlow.PerformanceToolsManager.BenchmarkToolsEnabled = true;
    Application.targetFrameRate = GameFlow.PerformanceToolsManager.TargetFPS;
    GameFlow.PerformanceToolsManager.TrackPing = false;
  }

  public void InitDevFilters() {
  }

  /// <summary>
  /// Adds or overwrites the local setting and passes the same filter and setting on to
  /// NGGDebugManager.
  /// </summary>
  public void SetDevFilter(String filter, int setting) {
    if (DebugToolsFilter.ContainsKey(filter)) {
      DebugToolsFilter[filter] = setting;
    }
    else {
      DebugToolsFilter.Add(filter, setting);
    }

    GameFlow.NGGDebugManager.SetFilter(filter, setting);
  }

  public bool DevTesting(String filter) {
    return DevTesting(filter, 0);
  }

  /// <summary>
  /// True only for a known filter with setting 0 or more. An unknown filter is added with setting 1
  /// and returns false this time, so the next call for it returns true.
  /// </summary>
  public bool DevTesting(String filter, int testing) {
    if (DebugToolsFilter.ContainsKey(filter)) {
      int setting = DebugToolsFilter[filter];
      if (setting >= 0)
        return true;
    }
    else {
      DebugToolsFilter.Add(filter, 1);
    }

    return false;
  }

  public void DevLog(object requester, String filter, String log) {
    DevLog(requester, filter, log, false);
  }

  /// <summary>
  /// Prefixes the log with the calling method's name and the requester's type name; a null
  /// requester logs with no prefix.
  /// </summary>
  public void DevLog(object requester, String filter, String log, bool show) {
    if (requester == null) {
      DevLog(filter, log, show);
      return;
    }

    StackTrace stackTrace = new StackTrace();           // get call stack

    // Frame 0 is this method, so frame 1 is its direct caller, whose name is used as the prefix.
    string methodName = stackTrace.GetFrame(1).GetMethod().Name;

    log = methodName + "." + log;

    Type type = requester.GetType();
    DevLog(type, filter, log, show);
  }

  /// <summary>
  /// Prefixes the log with the type's short name and writes it through the filter without console
  /// output.
  /// </summary>
  public void DevLog(Type typ, String filter, String log) {
    string clsName = typ.Name;

    clsName.Replace("UnityEngine.GameObject", string.Empty);

    DevLog(filter, clsName + "." + log, false);
  }

  public void DevLog(Type typ, String filter, String log, bool show) {
    string clsName = typ.Name;

    clsName.Replace("UnityEngine.GameObject", string.Empty);

    DevLog(filter, clsName + "." + log, show);
  }

  public void DevLog(String filter, String log) {
    DevLog(filter, log, false);
  }

  /// <summary>
  /// Writes only for filters already present with setting 0 or more; unknown or negative filters
  /// are dropped without being added.
  /// </summary>
  public void DevLog(String filter, String log, bool showDebug) {
    if (DebugToolsFilter.ContainsKey(filter)) {
      int setting = DebugToolsFilter[filter];

      if (setting >= 0) {
        // On a change of filter, a separator line is written first, ending with the name of the
        // previous filter.
        if (!filter.Equals(_lastFilter)) {
          GameFlow.NGGDebugManager.Log(filter, "==============================================================" + _lastFilter);
          _lastFilter = filter;
        }

        string stimestamp = string.Empty;
        // For example, at Time.time 12.5 the entry starts ":12.5:".
        stimestamp = ":" + Time.time.ToString() + ":";

        // Console output also passes through HandleLog and lands in the log queue; otherwise the
        // entry goes to NGGDebugManager under this filter.
        if (showDebug) {
          Debug.Log("DevLog:" + filter + ":" + stimestamp + log);
        }
        else {
          GameFlow.NGGDebugManager.Log(filter, stimestamp + log);
        }
      }
    }

  }
}
