/*
 * Collects runtime performance figures for a Unity scene and drives an automated benchmark that
 * walks the player or a camera marker across navigation points. Update does nothing until
 * BenchmarkToolsEnabled is set. After that it steps the benchmark state machine, rebuilds the
 * frame-time text every two unscaled seconds, recounts scene objects every five seconds and polls
 * the arrow keys for manual teleports. Frame, memory, ping, sync-event and script-update figures
 * are joined into text shown through LastFPS and LastPerformanceText, or appended to line buffers
 * at each benchmark stop. A run needs SetBenchmarkEnabled(true) before ToggleBenchmark, which
 * picks a snapshot pass for a negative start index and a traversal of GameFlow.NavMesh points
 * otherwise. Other entry points toggle debug views: nav-point spheres, renderers near the camera's
 * window, controlled-script suspension, and a GameObject hierarchy snapshot that MemoryDiff
 * compares against later.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/*-------------------------------------------
 * PerformanceToolsManager
*-------------------------------------------*/
public class PerformanceToolsManager : MonoBehaviourExt 
{
    #region Private members

    /// <summary>
    /// Seconds spent in each stage at one benchmark stop: reach the stop, gather stats, then report
    /// them. A full cycle takes 3 + 5 + 2 = 10 seconds.
    /// </summary>
    private const float BENCHMARK_STATE_MOVE_TIMER = 3.0f;
    private const float BENCHMARK_STATE_RECORD_TIMER = 5.0f;
    private const float BENCHMARK_STATE_REPORT_TIMER = 2.0f;

    /// <summary>
    /// Shorter stage times used while preview mode is on. A preview cycle lasts 0.5 + 0.25 + 0.25 =
    /// 1 second, and StartReportState skips ReportStats in this mode, so no lines are buffered.
    /// </summary>
    private const float BENCHMARK_STATE_PREVIEW_MOVE_TIMER = 0.5f;
    private const float BENCHMARK_STATE_PREVIEW_RECORD_TIMER = 0.25f;
    private const float BENCHMARK_STATE_PREVIEW_REPORT_TIMER = 0.25f;

    private const bool BENCHMARK_DEFAULT_USE_GRAVITY = true;
    /// <summary>
    /// Exclusive upper bound on the distance from the current nav point to a candidate in
    /// NextPosition2; a candidate 300 or more units away is passed over.
    /// </summary>
    private const int BENCHMARK_DEFAULT_MAX_STEP_DISTANCE = 300;

    /// <summary>
    /// Number of top entries kept for sync events and script updates. The array initializers in
    /// GetSyncEventStats list exactly four values, and GetScriptStats sizes its arrays at four
    /// while looping to this constant, so a new value here needs both methods changed.
    /// </summary>
    private const int BENCHMARK_SHOW_TOP_EVENTS_COUNT = 4;
    /// <summary>
    /// AddLineToBuffer moves the text buffer into _benchmarkBuffers once it holds this many lines.
    /// </summary>
    private const int BENCHMARK_BUFFER_LINE_MAX = 10;

    /// <summary>
    /// Current benchmark stage. UpdateState advances Move, Record and Report in a loop, and
    /// IsBenchmarking reports true for every value but Off.
    /// </summary>
    private BenchmarkState _benchmarkState = BenchmarkState.Off;
    /// <summary>
    /// Seconds left in the current stage, counted down by UpdateState.
    /// </summary>
    private float _benchmarkStateTimer = 0f;

    private bool _benchmarkToolsEnabled = false;
    private bool _benchmarkToolsActive = false;
    /// <summary>
    /// Set to 1 by StartBenchmark and back to 0 when a level completes or the run is terminated.
    /// While it is non-zero, BenchmarkTestEnabled switches the stat text to semicolon separators
    /// and CheckFreeMove accepts arrow keys.
    /// </summary>
    private int _benchmarkTest = 0;
    /// <summary>
    /// ToggleBenchmark returns at once unless this is set. The active flag below is flipped by
    /// ToggleBenchmark, and it must also be set for UpdateState and Traverse to do anything.
    /// </summary>
    private bool _benchmarkEnabled = false;
    private bool _benchmarkActive = false;
    private string _benchmarkLevel = String.Empty;
    /// <summary>
    /// Incremented each time Traverse runs out of reachable points and restarts from the start
    /// index.
    /// </summary>
    private int _benchmarkPlane = 0;
    /// <summary>
    /// Text of the report lines not yet moved into _benchmarkBuffers. OnGUI draws it after a
    /// snapshot.
    /// </summary>
    private string _benchmarkBuffer = String.Empty;
    private int _benchmarkBufferEntries = 0;
    private int _benchmarkBuffersCount = 0;
    /// <summary>
    /// Holds finished blocks of report lines. AddLineToBuffer and CompleteBenchmarkLevel write to
    /// the next free slot, which gives room for 100 blocks.
    /// </summary>
    private string[] _benchmarkBuffers = new string[100];
    /// <summary>
    /// Nav-point index a traversal starts from, and restarts from after each wrap.
    /// </summary>
    private int _benchmarkStartIndex = 0;

    /// <summary>
    /// Time.time of the first sync event recorded while both count tables were empty.
    /// GetSyncEventStats divides counts by the time since then to get a per-second rate.
    /// </summary>
    private float _benchmarkSyncStartTime = 0;
    public int _benchmarkSyncEventsSwallowed = 0;
    /// <summary>
    /// Counts of received sync events, keyed by the part of the event name before the first
    /// underscore. ClearLocalStats replaces this table at every stop, while the sent table below
    /// keeps growing.
    /// </summary>
    private Dictionary<string, int> _benchmarkSyncEvents = new Dictionary<string,int>();
    private Dictionary<string, int> _benchmarkSyncEventsSent = new Dictionary<string, int>();

    /// <summary>
    /// Filled by ListAllGameObjectsInScene and walked by GetAllGameObjectsInView, which expects the
    /// list to have been built first.
    /// </summary>
    List<GameObject> sceneObjList;

    /// <summary>
    /// Nav-point strings from GameFlow.NavMesh, in the dotted form read by ExtractVectorFromString,
    /// plus the index of the point the traversal currently reads.
    /// </summary>
    private List<string> _navPoints = null;
    private int _navPointIndex = 0;
    private int _navPointCount = 0;


    /// <summary>
    /// UpdateMemoryStats counts objects only in Mem mode.
    /// </summary>
    private ToolMode _toolMode = ToolMode.Mem;

    /// <summary>
    /// UpdateMemoryStats recounts scene objects once per this many seconds.
    /// </summary>
    private float memoryUpdateInterval = 5f;
    private float memoryUpdateTimer = 0f;

    /// <summary>
    /// Unscaled seconds accumulated toward the next stats refresh. UpdateFPSStats rebuilds _lastFPS
    /// each time this reaches _fps_max_time.
    /// </summary>
    private double _fps_cur_time = 0.0;
    private int _fps_time_count = 0;
    private double _fps_time_avg = 0.0;
    /// <summary>
    /// Per-interval frame-time extremes. _fps_time_min starts at 0 and keeps the longest frame, and
    /// _fps_time_max starts at 1000 and keeps the shortest. Their reciprocals are therefore the
    /// lowest and highest frame rates.
    /// </summary>
    private double _fps_time_min = 0.0;
    /// <summary>
    /// Length of one stats interval in unscaled seconds.
    /// </summary>
    private double _fps_max_time = 2.0;
    private double _fps_time_max = 1000;

    /// <summary>
    /// Frame counter that wraps at _fps_max_count. On the frame it wraps to 0, UpdateFPSStats
    /// leaves _fps_min and _fps_max alone.
    /// </summary>
    private int _fps_count = 0;
    private int _fps_stage_count = 0;
    /// <summary>
    /// The stage counter is cleared by GetFPSStats, GetFPSStats2, ClearLocalStats and
    /// ClearFPSStats. The cumulative counter is cleared only by ClearLocalStats and ClearFPSStats,
    /// so it spans a whole benchmark stop.
    /// </summary>
    private int _fps_cum_stage_count = 0;

    private double _fps_sum_deltas = 0.0;
    private double _fps_cum_sum_deltas = 0.0;

    /// <summary>
    /// Same inverted naming as the interval extremes: _fps_min holds the longest frame time and
    /// _fps_max the shortest.
    /// </summary>
    private double _fps_min = 0.0;
    private double _fps_avg = 0.0;
    private double _fps_cum_avg = 0.0;

    /// <summary>
    /// Labelled or semicolon-separated stats text, rebuilt every interval by GetFPSStats2.
    /// </summary>
    private string _lastFPS = String.Empty;
    private int _targetFPS = 300;

    /// <summary>
    /// Compact whole average frame rate and used heap in megabytes, joined by a dash, for example
    /// 59-312.
    /// </summary>
    private string _lastPerformanceText = String.Empty;
    #endregion

    #region Public members

    /// <summary>
    /// Gate for everything Update does, including base.Update.
    /// </summary>
    public bool BenchmarkToolsEnabled
    {
        get { return _benchmarkToolsEnabled; }
        set { _benchmarkToolsEnabled = value; }
    }

    public bool BenchmarkToolsActive
    {
        get { return _benchmarkToolsActive; }
        set { _benchmarkToolsActive = value; }
    }
    
    /// <summary>
    /// True while a traversal benchmark started by StartBenchmark is running.
    /// </summary>
    public bool BenchmarkTestEnabled
    {
        get { return (_benchmarkTest != 0); }
    }

    /// <summary>
    /// Printed in the sync text as the PhysicBasic cancelled count; the value is set from outside
    /// this class.
    /// </summary>
    public int BenchmarkSyncEventsSwallowed
    {
        get { return _benchmarkSyncEventsSwallowed; }
        set { _benchmarkSyncEventsSwallowed = value; }
    }
    
    public string LastFPS
    {
        get { return _lastFPS; }
    }
    public int TargetFPS
    {
        get { return _targetFPS; }
    }
    
    public string LastPerformanceText
    {
        get { return _lastPerformanceText; }
    }
    /// <summary>
    /// Modulus for _fps_count.
    /// </summary>
    private int _fps_max_count = 60;

    private float [] _frameRates = new float[300];

    private bool _trackPing = false;
    private Vector3 _lastPos = Vector3.zero;

    private double _fps_max = 1000;

    /// <summary>
    /// Each flag adds its section to the text built by GetFPSStats2, after the frame figures.
    /// </summary>
    private bool _trackMemory = true;
    private bool _trackSyncs = true;
    private bool _trackSlaves = false;
    private bool _trackObjects = false;
    private int _monitorSetting = 0;

    /// <summary>
    /// Slave totals are refreshed only while _trackSlaves is set. The two custom-avatar fields
    /// receive the Transform and GameObject counts from UpdateMemoryStats.
    /// </summary>
    private int _totalSlaves = 0;
    private int _totalActiveSlaves = 0;
    private int _totalCustomAvatars = 0;
    private int _totalActiveCustomAvatars = 0;

    // Store the average time between collects
    private int _memoryGC_TotalCount = 0;
    /// <summary>
    /// A garbage collection is inferred whenever GC.GetTotalMemory drops between samples. These
    /// fields count those drops and sum the seconds between them.
    /// </summary>
    private float _memoryGC_TotalElapsedTime = 0f;
    private float memoryGC_ResetTimerInterval = 60f;

    private float memoryGC_ResetTimer = 0f;
    private float _memoryGC_LastTime = 0f;
    /// <summary>
    /// Lowest total seen after a drop, the total after the latest drop, the highest total seen just
    /// before a drop, and how many drops in a row set a new high.
    /// </summary>
    private long _memoryGC_LowestMem = 0;
    private long _memoryGC_LastLowMem = 0;
    private long _memoryGC_LastHighMem = 0;
    private int _memoryGC_LastHighMemStreak = 0;

    /// <summary>
    /// Total managed memory at the previous sample, compared with the next sample to spot a
    /// collection.
    /// </summary>
    private long _lastMemUsed = 0;

    /// <summary>
    /// Heap size in megabytes at the start of a growth measurement, and the Time.time it was taken.
    /// A value of 0 means the baseline has not been taken yet.
    /// </summary>
    private uint _firstHeap = 0;
    private float _heapTime = 0f;
    public bool TrackPing
    {
        get { return _trackPing; }
        set { _trackPing = value; }
    }

    public int MonitorSetting
    {
        get { return _monitorSetting; }
        set { _monitorSetting = value; }
    }

    // Command Controls
    private bool _navMeshActive = false;
    /// <summary>
    /// Button labels for the debug toggles. Methods such as ShowNavMesh and ToggleFreeMove change a
    /// label to name the opposite action.
    /// </summary>
    private string _navMeshText = "Show NavMesh";

    private bool _combineMeshActive = true;
    private string _combineMeshText = "CombineMesh";

    private bool _scriptsActive = true;
    private string _scriptsText = "Scripts";

    private bool _showFOVActive = false;
    private string _showFOVText = "Objects in FOV";

    private bool _hiliteFOVActive = false;
    private string _hiliteFOVText = "Hilite FOV";

    private bool _freeMoveActive = false;
    private string _freeMoveText = "Free Move";

    private bool _snapshotActive = false;
    private string _snapshotText = "Snapshot";

    /// <summary>
    /// Starts at 0 and is changed by ToggleObjectiveTracker.
    /// </summary>
    private int _objTrackerActive = 0;
    private string _objTrackerText = "ObjectiveTracker";

    public bool NavMeshActive
    {
        get { return _navMeshActive; }
        set { _navMeshActive = value; }
    }
    public string NavMeshText
    {
        get { return _navMeshText; }
    }
    public bool CombineMeshActive
    {
        get { return _combineMeshActive; }
        set { _combineMeshActive = value; }
    }
    public string CombineMeshText
    {
        get { return _combineMeshText; }
    }
    public bool ScriptsActive
    {
        get { return _scriptsActive; }
        set { _scriptsActive = value; }
    }
    public string ScriptsText
    {
        get { return _scriptsText; }
    }
    public bool ShowFOVActive
    {
        get { return _showFOVActive; }
        set { _showFOVActive = value; }
    }
    public string ShowFOVText
    {
        get { return _showFOVText; }
    }
    public bool HiliteFOVActive
    {
        get { return _hiliteFOVActive; }
        set { _hiliteFOVActive = value; }
    }
    public string HiliteFOVText
    {
        get { return _hiliteFOVText; }
    }
    public bool FreeMoveActive
    {
        get { return _freeMoveActive; }
        set { _freeMoveActive = value; }
    }
    public string FreeMoveText
    {
        get { return _freeMoveText; }
    }
    public bool SnapshotActive
    {
        get { return _snapshotActive; }
        set { _snapshotActive = value; }
    }
    public string SnapshotText
    {
        get { return _snapshotText; }
    }
    public int ObjectiveTrackerActive
    {
        get { return _objTrackerActive; }
        set { _objTrackerActive = value; }
    }
    public string ObjectiveTrackerText
    {
        get { return _objTrackerText; }
    }

    /// <summary>
    /// Maps controlled script names, stored in lower case, to a run flag; 0 marks a script as
    /// suspended.
    /// </summary>
    public Dictionary<string, int> scriptControl = new Dictionary<string, int>();

    /*-------------------------------------------
    * Awake
    *-------------------------------------------*/
    public override void Awake()
    {
        // Registers this instance as the global manager. Start and OnEnable repeat the assignment.
        GameFlow.PerformanceToolsManager = this;
    }

    /*--------------------------------------------
     * Start
	--------------------------------------------*/
    public override void Start()
    {
        base.Start();

        // Parents the object under RoomManager's permanent manager folder.
        this.gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
    
        GameFlow.PerformanceToolsManager = this;
        // Each start leaves preview, snapshot and monkey-teleport modes off.
        _previewMode = false;
        _snapshotMode = false;
        _useMonkey = false;
    }
    
    /*--------------------------------------------
     * OnEnable
	--------------------------------------------*/
    void OnEnable() 
    {
        GameFlow.PerformanceToolsManager = this;
    }

    /*--------------------------------------------
     * Update
	--------------------------------------------*/
    public override void Update()
    {
        if (!BenchmarkToolsEnabled)
        {
            return;
        }
        base.Update();
    
        // Order within a frame: advance the benchmark stage, then accumulate frame time, then
        // update object counts, then handle manual movement.
        UpdateState();
    
        UpdateFPSStats();
        UpdateMemoryStats();
        CheckFreeMove();
    }
    void OnGUI()
    {
        // Only a finished snapshot pass sets the Snapshot state, so the report box stays up until
        // something moves the state away from Snapshot.
        if (_snapshotMode && _benchmarkState == BenchmarkState.Snapshot)
        {
            GUI.Box(new Rect(200, 200, 400, 300), String.Empty);
            // The buffer is drawn twice: in yellow, then in black offset by one pixel.
            GUI.color = Color.yellow;
            GUI.Label(new Rect(200, 200, 400, 300), _benchmarkBuffer);
            GUI.color = Color.black;
            GUI.Label(new Rect(201, 201, 400, 300), _benchmarkBuffer);
        }
    }

    private void CheckFreeMove()
    {
        // Arrow keys move the player while free move is on or a traversal benchmark runs. Left and
        // right move 4 units in x, and up and down move 4 in y. With Shift, up and down move 15
        // along z instead, which can flip the z > 10 plane flag: from 0, Shift+Up gives 15 and
        // sets it.
        if (FreeMoveActive || BenchmarkTestEnabled)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                TeleportMonkeyToNewPosition(new Vector3(-4.0f, 0f, 0f));
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                TeleportMonkeyToNewPosition(new Vector3(4.0f, 0f, 0f));
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    TeleportMonkeyToNewPosition(new Vector3(0, 0, 15));
                }
                else
                {
                    TeleportMonkeyToNewPosition(new Vector3(0, 4.0f, 0f));
                }
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    TeleportMonkeyToNewPosition(new Vector3(0, 0, -15));
                }
                else
                {
                    TeleportMonkeyToNewPosition(new Vector3(0, -4.0f, 0f));
                }
            }
        }

    }

    #region Script Controls
    public bool IsSuspended(string script)
    {
        // A script counts as suspended only when it is registered and its value is 0; unknown
        // names return false. Names are matched in lower case.
        if (!scriptControl.ContainsKey(script.ToLower()))
        {
            return false;
        }
        if (scriptControl[script.ToLower()] == 0)
        {
            return true;
        }
        return false;
    }

    public void EnableControlledScripts(int val)
    {
        // Get the list of strings
        List<string> controlScripts = new List<string>(scriptControl.Keys);
        // The keys are copied to a list first, because writing through the indexer while
        // enumerating the key collection would invalidate the enumerator.
        foreach (string script in controlScripts)
        {
            scriptControl[script] = val;
        }
    }
    public void AddControlledScript(string script, int val)
    {
        // Adds the lower-cased name or overwrites its flag, so case variants of one name share a
        // single entry.
        if (scriptControl.ContainsKey(script.ToLower()))
        {
            scriptControl[script.ToLower()] = val;
        }
        else
        {
            scriptControl.Add(script.ToLower(), val);
        }
    }
    public void RemoveControlledScript(string script, int val)
    {
        // Removes the lower-cased name if it is present.
        if (scriptControl.ContainsKey(script.ToLower()))
        {
            scriptControl.Remove(script.ToLower());
        }
    }
    #endregion

    private void UpdateMemoryStats()
    {
        // Runs only in ToolMode.Mem and only once per memoryUpdateInterval; between runs the timer
        // counts down by the frame time.
        if (_toolMode != ToolMode.Mem)
        {
            return;
        }

        if (memoryUpdateTimer > 0f)
        {
            memoryUpdateTimer -= Time.deltaTime;
            return;
        }
        memoryUpdateTimer = memoryUpdateInterval;

        // FindObjectsOfType returns every loaded object of the given type, so the loops below
        // produce whole-scene Transform and GameObject totals.
        var objs1 = UnityEngine.Object.FindObjectsOfType(typeof(Transform));
        var objs2 = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));

        int totalObjs = 0;
        int totalActiveObjs = 0;
        int totalCustomObjs = 0;
        int totalCustomActiveObjs = 0;
        foreach (var o in objs1)
        {
            Transform to = (Transform)o;
            totalObjs++;
            if ((to as Transform) != null)
                totalActiveObjs++;
        }
        foreach (var o in objs2)
        {
            GameObject to = (GameObject)o;
            totalCustomObjs++;
            if ((to as GameObject) != null)
            {
                totalCustomActiveObjs++;
            }
        }

        // The GameObject count goes into _totalActiveCustomAvatars and the Transform count into
        // _totalCustomAvatars. GetFPSStats2 prints them as transforms/gameobjects on the Objs
        // line.
        _totalActiveCustomAvatars = totalCustomObjs; 
        _totalCustomAvatars = totalActiveObjs;

        if (_trackSlaves)
        {
            // Counts objects tagged Slave and how many of them are active.
            GameObject[] gos = GameObject.FindGameObjectsWithTag("Slave");
            totalObjs = 0;
            totalActiveObjs = 0;
            foreach (var o in gos)
            {
                totalObjs++;
                if (o.active)
                {
                    totalActiveObjs++;
                }
            }
            _totalSlaves = totalObjs;
            _totalActiveSlaves = totalActiveObjs;
        }

    }

    private void UpdateFPSStats()
    {
        // Skipped while paused, because the unscaled time below divides by timeScale.
        if (Time.timeScale == 0f)
        {
            return;
        }
        // Frame time in unscaled seconds: at timeScale 0.5, a deltaTime of 0.008 gives 0.016.
        double fpsRate = (double)Time.deltaTime / Time.timeScale;
        _fps_cur_time += fpsRate;

        // Every _fps_max_time (2) seconds the interval stats are turned into text, and the
        // overshoot carries into the next interval. The frame that crosses the boundary is not
        // counted in _fps_time_count or in the interval extremes.
        if (_fps_cur_time >= _fps_max_time)
        {
            _fps_cur_time -= _fps_max_time;
            _lastFPS = GetFPSStats2();
        }
        else
        {
            ++_fps_time_count;

            // Keeps the longest frame in _fps_time_min and the shortest in _fps_time_max.
            if (fpsRate > _fps_time_min)
            {
                _fps_time_min = fpsRate;
            }
            if (fpsRate < _fps_time_max)
            {
                _fps_time_max = fpsRate;
            }
        }

        ++_fps_count;
        _fps_count = _fps_count % _fps_max_count;

        ++_fps_stage_count;
        ++_fps_cum_stage_count;

        // Running sums for the averages. The stage sum is cleared by GetFPSStats, ClearLocalStats
        // and ClearFPSStats, and the cumulative sum by ClearLocalStats and ClearFPSStats.
        _fps_sum_deltas += fpsRate;
        _fps_cum_sum_deltas += fpsRate;

        // The frame on which _fps_count wraps to zero does not touch the running extremes.
        if (_fps_count == 0)
        {
        }
        else
        {
            if (fpsRate > _fps_min)
            {
                _fps_min = fpsRate;
            }
            if (fpsRate < _fps_max)
            {
                _fps_max = fpsRate;
            }
        }
    }

    /// <summary>
    /// Builds one report for the current stop from the level name, last position, ping, the latest
    /// FPS text, and the sync-event and script-update tables.
    /// </summary>
    private void ReportStats()
    {
        String lastPos = _lastPos.x + "," + _lastPos.y + "," + _lastPos.z;
        String pingStats = GetPingStats();
        String fpsStats = _lastFPS;
        String syncStats = GetSyncEventStats();
        String scriptStats = GetScriptStats();
        String lineString = String.Empty;


        // A snapshot puts each part on its own line, buffers the block and ends the snapshot so
        // OnGUI can show it. A traversal puts the parts on one semicolon-separated line.
        if (_snapshotMode)
        {
            lineString = _benchmarkLevel + "\n" + lastPos + "\n" + pingStats + "\n" + fpsStats + "\n" + syncStats + "\n" + " " + "\n" + scriptStats;
            AddLineToBuffer(lineString);
            CompleteSnapshotBenchmark();
        }
        else
        {
            lineString = _benchmarkLevel + ";" + lastPos + ";" + pingStats + ";" + fpsStats + ";" + syncStats + ";" + " " + ";" + scriptStats;
            AddLineToBuffer(lineString);
        }

    }

    /// <summary>
    /// Appends one line, then logs both that line and the whole buffer.
    /// </summary>
    private void AddLineToBuffer(String text)
    {
            _benchmarkBuffer += (text) + "\n";
            Debug.Log(_benchmarkBufferEntries + " entry " + text);
            Debug.Log(_benchmarkBuffer);
            // The counter tracks lines before a flush. While entries run from 0 to 8 it just
            // rises; the tenth line (entries 9) moves the buffer into the next _benchmarkBuffers
            // slot and starts a new buffer.
            if (_benchmarkBufferEntries >= (BENCHMARK_BUFFER_LINE_MAX-1))
            {
                _benchmarkBuffers[_benchmarkBuffersCount++] = _benchmarkBuffer;
                _benchmarkBufferEntries = 0;
                _benchmarkBuffer = String.Empty;
            }
            else
            {
                _benchmarkBufferEntries++;
            }
    }

    /// <summary>
    /// The average rate is the reciprocal of the mean frame time: 120 frames summing 2.0 seconds
    /// give 1 / (2.0 / 120) = 60. Min and max come from the longest and shortest frame times, and
    /// the stage figures are then reset.
    /// </summary>
    private string GetFPSStats()
    {
        _fps_avg = 1.0 / (_fps_sum_deltas / _fps_stage_count);

        string statsString = "FPS Avg: " + _fps_avg.ToString("##0.##") + " Min: " + (1.0 / _fps_min).ToString("##0.##") + " Max: " + (1.0 / _fps_max).ToString("##0.##");

        _fps_sum_deltas = 0;
        _fps_stage_count = 0;
        _fps_min = 0;
        _fps_max = 1000;


        return statsString;
    }
    public void ResetMemoryStats()
    {
        // Restarts the heap growth measurement. The next GetMemoryStats takes a new baseline heap
        // and time, and the lowest-memory mark is cleared.
        _heapTime = Time.time;
        _firstHeap = 0;
        _memoryGC_LowestMem = 0;
    }
    private string GetMemoryStats()
    {
        // Managed memory in bytes without forcing a collection, and Unity's used heap converted to
        // decimal megabytes.
        long newMem = System.GC.GetTotalMemory(false);
        long newHeap = (long)UnityEngine.Profiler.usedHeapSize / (long)1000000;
        // The first sample after a reset sets the baseline.
        if (_firstHeap == 0)
        {
            _firstHeap = (uint)newHeap;
            _heapTime = Time.time;
        }

        // Heap growth rate is 1000 times the megabyte change per second: going from 100 to 103 MB
        // over 60 seconds gives 3000 / 60 = 50. Until some time has passed it stays 0.
        float elapsed = Time.time - _heapTime;
        float rate = 0;
        if (elapsed > 0)
        {
            rate = ((1000 * (newHeap - (long)_firstHeap))) / elapsed;
        }

        // A drop in managed memory since the previous sample is taken as a garbage collection. The
        // very first sample, when the previous value is 0, also enters this branch.
        if ((newMem < _lastMemUsed) || (_lastMemUsed == 0))
        {
            // The value just before the drop is treated as the peak. A peak above the highest so
            // far extends the streak; otherwise the streak restarts at 0.
            if (_lastMemUsed > _memoryGC_LastHighMem)
            {
                _memoryGC_LastHighMemStreak++;
                _memoryGC_LastHighMem = _lastMemUsed;
            }
            else
            {
                _memoryGC_LastHighMemStreak = 0;
            }
            if (memoryGC_ResetTimer != 0)
            {
                memoryGC_ResetTimer -= Time.deltaTime;
                if (memoryGC_ResetTimer < 0)
                {
                    memoryGC_ResetTimer = memoryGC_ResetTimerInterval;
                    ResetGCCounts();
                }
            }

            float now = Time.time;
            float elapsedTime = 0f;
            // Time between inferred collections is summed only once an earlier one exists. The
            // collection that would raise the count from 3 to 4 also resets the heap baseline and
            // the lowest mark.
            if(_memoryGC_LastTime > 0)
            {
                if (_memoryGC_TotalCount == 3)
                {
                    ResetMemoryStats();
                }
                elapsedTime = now - _memoryGC_LastTime;
                _memoryGC_TotalCount++;
                _memoryGC_TotalElapsedTime += elapsedTime;
            }
            _memoryGC_LastTime = now;

            // Keeps the lowest post-collection total, with 0 meaning unset, and remembers the
            // latest one.
            if (newMem < _memoryGC_LowestMem || (_memoryGC_LowestMem == 0))
            {
                _memoryGC_LowestMem = newMem;
            }
            _memoryGC_LastLowMem = newMem;
        }
        _lastMemUsed = newMem;

        // Converted to decimal megabytes only after the byte value has been stored.
        newMem /= 1000000;
        string gcStr = String.Empty;
        String mem = newMem.ToString();
        // Interactive display uses labelled lines. During a traversal benchmark the same figures
        // are semicolon-separated and the heap rate is left out. GC shows the collection count and
        // the average whole seconds between collections.
        if (!BenchmarkTestEnabled)
        {
            if (_memoryGC_TotalCount > 0)
            {
                gcStr = "\nGC:" + _memoryGC_TotalCount + "/" + (int)(_memoryGC_TotalElapsedTime / _memoryGC_TotalCount) + "\nHighest Mem:" + _memoryGC_LastHighMemStreak + " / " + (int)((_memoryGC_LastHighMem) / 1000000) + "mb\nLowest Mem:" + (int)((_memoryGC_LowestMem) / 1000000) + "/" + (int)((_memoryGC_LastLowMem) / 1000000) + "mb";
            }

            mem = mem + "mb" + gcStr + "\nHeap " + newHeap  +"mb / " + rate.ToString("###0.##") + "(" + _firstHeap + ")";
        }
        else
        {
            if (_memoryGC_TotalCount > 0)
            {
                gcStr = ";GC:" + _memoryGC_TotalCount + "/" + (int)(_memoryGC_TotalElapsedTime / _memoryGC_TotalCount) + ";+:" + _memoryGC_LastHighMemStreak + " / " + (int)((_memoryGC_LastHighMem) / 1000000) + "mb;Last Low:" + (int)((_memoryGC_LowestMem) / 1000000) + "/" + (int)((_memoryGC_LastLowMem) / 1000000) + "mb";
            }
            mem = mem + "mb" + gcStr + ";Heap " + newHeap + "mb";
        }

        return mem;

    }
    /// <summary>
    /// Clears the collection count and interval sum, and restarts interval timing from now.
    /// </summary>
    private void ResetGCCounts()
    {
        _memoryGC_LastTime = Time.time;
        _memoryGC_TotalCount = 0;
        _memoryGC_TotalElapsedTime = 0f;
    }

    /// <summary>
    /// Builds the periodic stats text and resets the interval extremes. The current rate is frames
    /// counted over the full interval time: _fps_cur_time already had _fps_max_time subtracted, so
    /// adding it back gives the elapsed length, and 120 frames over 2.03 seconds is about 59.1. The
    /// average is the reciprocal of the mean frame time since the last ClearLocalStats or
    /// ClearFPSStats.
    /// </summary>
    private string GetFPSStats2()
    {
        _fps_time_avg = (double)_fps_time_count / (_fps_max_time + _fps_cur_time);
        _fps_cum_avg = 1.0 / (_fps_cum_sum_deltas / _fps_cum_stage_count);

        // Memory is sampled here once per interval, whether or not _trackMemory adds it to the
        // text. Collection detection therefore sees one sample every two seconds.
        string memStats = GetMemoryStats();


        string newLine = String.Empty;
        if (!BenchmarkTestEnabled)
        {
            newLine = "\n";
        }
        else
        {
            newLine = ";";
        }

        string statsString = String.Empty;
        String pingStats;
        String syncStats;

        statsString += "-- FPS --" + newLine + "Avg: " + _fps_cum_avg.ToString("##0.##") + newLine + "Cur: " + _fps_time_avg.ToString("##0.##") + newLine + "Min: " + (1.0 / _fps_time_min).ToString("##0.##") + newLine + "Max: " + (1.0 / _fps_time_max).ToString("##0.##");
        if (_trackPing)
        {
            pingStats = GetPingStats();
            statsString = statsString + newLine + pingStats; 
        }
        if (_trackMemory)
        {
            statsString = statsString + newLine + "-- Memory --";
            statsString = statsString + newLine + "Cur: " + memStats;
        }
        if(_trackObjects)
        {
            statsString = statsString + newLine + "-- Objects --";
            statsString += newLine + "Objs: " + _totalCustomAvatars + "/" + _totalActiveCustomAvatars;
        }

        if (_trackSlaves)
        {
            statsString = statsString + newLine + "-- Slaves --";
            statsString += newLine + "Total/Active: " + _totalSlaves + "/" + _totalActiveSlaves;
        }

        if (_trackSyncs)
        {
            syncStats = GetSyncEventStats();
            statsString = statsString + newLine + "-- SyncEvents (Local)--";
            statsString = statsString + newLine + syncStats;
        }
        
        _fps_time_count = 0;
        _fps_stage_count = 0;
        _fps_time_min = 0;
        _fps_time_max = 1000;

        // Whole average frame rate, a dash, then used heap in decimal megabytes.
        _lastPerformanceText = _fps_time_avg.ToString("##0") + "-" + (UnityEngine.Profiler.usedHeapSize / 1000000);

        return statsString;
    }
    /// <summary>
    /// Lists the received (local) and sent (global) sync events with the four largest counts each,
    /// plus counts per second since _benchmarkSyncStartTime.
    /// </summary>
    private string GetSyncEventStats()
    {
        String syncString = String.Empty;
        int[] opIdx = new int[BENCHMARK_SHOW_TOP_EVENTS_COUNT] {0,0,0,0};
        String[] opString = new String[BENCHMARK_SHOW_TOP_EVENTS_COUNT] { String.Empty, String.Empty, String.Empty, String.Empty };
        int[] opIdxS = new int[BENCHMARK_SHOW_TOP_EVENTS_COUNT] { 0, 0, 0, 0 };
        String[] opStringS = new String[BENCHMARK_SHOW_TOP_EVENTS_COUNT] { String.Empty, String.Empty, String.Empty, String.Empty };

        String newLine = String.Empty;
        // When no event has been recorded, the start time is 0 and this is the whole time since
        // startup.
        float totalTime = Time.time - _benchmarkSyncStartTime;

        if (!BenchmarkTestEnabled)
        {
            newLine = "\n";
        }
        else
        {
            newLine = ";";
        }

        syncString = syncString + "PhysicBasic Cancelled " + BenchmarkSyncEventsSwallowed + newLine;
        // The outer loop runs once.
        for (int j = 0; j < 1; j++)
        {
            foreach (KeyValuePair<string, int> entry in _benchmarkSyncEvents)
            {
                // Sort the list into top 4
                int val = entry.Value;
                // Insertion into a descending top-four list. The entry takes the first slot whose
                // count it beats, shifting the lower slots down and dropping the last. For counts
                // A=5, B=9 and C=7 in that order, the slots become [5,0,0,0], then [9,5,0,0], then
                // [9,7,5,0]. A tie does not displace an existing slot, and a count of 0 never
                // enters.
                for (int i = 0; i < BENCHMARK_SHOW_TOP_EVENTS_COUNT; i++)
                {
                    if (val > opIdx[i])
                    {
                        for (int k = BENCHMARK_SHOW_TOP_EVENTS_COUNT - 1; k > i; k--)
                        {
                            opIdx[k] = opIdx[k - 1];
                            opString[k] = opString[k - 1];
                        }
                        opIdx[i] = val;
                        opString[i] = entry.Key;
                        break;
                    }
                }
            }

            for (int i = 0; i < BENCHMARK_SHOW_TOP_EVENTS_COUNT; i++)
            {
                // Empty slots are skipped, and the separator follows every printed entry except
                // slot four. The rate is count over seconds, so 30 events in 12 seconds print as
                // 2.5.
                if (opIdx[i] > 0)
                {
                    syncString = syncString + opString[i] + "=" + opIdx[i];
                    syncString = syncString + " / " + (opIdx[i] / totalTime).ToString("##0.#");
                    if (i < (BENCHMARK_SHOW_TOP_EVENTS_COUNT - 1))
                    {
                        syncString += newLine;
                    }
                }
            }
            foreach (KeyValuePair<string, int> entry in _benchmarkSyncEventsSent)
            {
                // Sort the list into top 4
                int val = entry.Value;
                for (int i = 0; i < BENCHMARK_SHOW_TOP_EVENTS_COUNT; i++)
                {
                    if (val > opIdxS[i])
                    {
                        for (int k = BENCHMARK_SHOW_TOP_EVENTS_COUNT - 1; k > i; k--)
                        {
                            opIdxS[k] = opIdxS[k - 1];
                            opStringS[k] = opStringS[k - 1];
                        }
                        opIdxS[i] = val;
                        opStringS[i] = entry.Key;
                        break;
                    }
                }
            }
            // The global heading uses newlines even when the benchmark format uses semicolons.
            syncString = syncString + "\n -- (Global)-- \n ";
            for (int i = 0; i < BENCHMARK_SHOW_TOP_EVENTS_COUNT; i++)
            {
                if (opIdxS[i] > 0)
                {
                    syncString = syncString + opStringS[i] + "=" + opIdxS[i];
                    syncString = syncString + " / " + (opIdxS[i] / totalTime).ToString("##0.#");
                    if (i < (BENCHMARK_SHOW_TOP_EVENTS_COUNT - 1))
                    {
                        syncString += newLine;
                    }

                }
            }
        }
        return syncString;
    }
    /// <summary>
    /// Round-trip time rounded to the nearest 10 ms: 47 gives 50, and because Math.Round rounds
    /// halves to even, 45 gives 40. A negative time yields an empty string.
    /// </summary>
    private string GetPingStats()
    {
        string pingStr = string.Empty;
        long pingTime = GameGlobals.PingHandler.RoundTripMillis;

		if(pingTime >= 0)
		{
			double rate = Math.Round((double)pingTime / 10.0) * 10;
			
	        pingStr = "Ping= " + rate;
		}
		
        return pingStr;
    }
    /*- Free Camera */
    public string GetFOVObjects(bool visible, Color col, String str)
    {
        // Re-lists the scene and creates a fresh camera-mark sphere, stored in cameraMark, before
        // walking the list. Each call therefore adds one more sphere to the scene.
        ListAllGameObjectsInScene();
        InitCameraMark();
        String fovStats = GetAllGameObjectsInView(visible, col, str);
        return fovStats;
    }
    public string GetFOVStats()
    {
        String fovStats = String.Empty;
        // Reuses the list from the last ListAllGameObjectsInScene call without refreshing it.
        fovStats = GetAllGameObjectsInView(false, Color.clear, null);
        return fovStats;
    }
    /// <summary>
    /// Reads and resets each registered script's update count, so the figures cover the time since
    /// the previous call; this manager's own entry is skipped. The output gives how many scripts
    /// updated at all, the integer average per updating script (10 updates over 3 scripts gives 3),
    /// and the four busiest scripts.
    /// </summary>
    private string GetScriptStats()
    {
        string scriptStr = string.Empty;
        string script = String.Empty;
        // Find the top entry

        int[] isidx = { 0, 0, 0, 0 };
        String[] istr = new String[4] { String.Empty, String.Empty, String.Empty, String.Empty };
        int scriptCount = 0;
        int totalUpdates = 0;
        foreach (KeyValuePair<string, MonoBehaviourExt> pair in GameFlow.DebugToolsManager.ScriptList)
        {
            if (pair.Key == "PerformanceToolsManager")
            {
                continue;
            }

            int updateCount = (int)pair.Value.GetUpdateCount();
            pair.Value.ResetUpdateCount();
            totalUpdates += updateCount;

            if (updateCount > 0)
            {
                scriptCount++;
            }
            script += pair.Key + "=" + updateCount + ";";
            for (int i = 0; i < BENCHMARK_SHOW_TOP_EVENTS_COUNT; i++)
            {
                if (updateCount > isidx[i])
                {
                    for (int k = BENCHMARK_SHOW_TOP_EVENTS_COUNT - 1; k > i; k--)
                    {
                        isidx[k] = isidx[k - 1];
                        istr[k] = istr[k - 1];
                    }
                    isidx[i] = updateCount;
                    istr[i] = pair.Key;
                    break;
                }
            }
        }
        if (scriptCount > 0)
        {
            scriptStr = "Scripts=" + scriptCount + ";" + "Avg=" + ((totalUpdates / scriptCount));
        }  
        for (int i = 0; i < BENCHMARK_SHOW_TOP_EVENTS_COUNT; i++)
        {
            if (isidx[i] > 0)
            {
                scriptStr = scriptStr + istr[i] + "=" + isidx[i];
                if (i < (BENCHMARK_SHOW_TOP_EVENTS_COUNT - 1))
                {
                    scriptStr += ";";
                }
            }
        }

        return scriptStr;
    }
    /// <summary>
    /// Counts the stage timer down and, once it reaches zero, enters the next stage: Move leads to
    /// Record, Record to Report, and Report back to Move. Off, LevelComplete and Snapshot have no
    /// case. Nothing happens while the benchmark is disabled or inactive.
    /// </summary>
    private void UpdateState()
    {
        if (!_benchmarkEnabled || !_benchmarkActive)
        {
            return;
        }
        _benchmarkStateTimer -= Time.deltaTime;
        if (_benchmarkStateTimer > 0f)
        {
            return;
        }
        switch (_benchmarkState)
        {
            case BenchmarkState.Move:
                StartRecordState();
                break;
            case BenchmarkState.Record:
                StartReportState();
                break;
            case BenchmarkState.Report:
                StartMoveState();
                break;
        }
    }

    /// <summary>
    /// Disabling also ends any run through TerminateBenchmark, which releases the follow camera and
    /// restores gravity.
    /// </summary>
    public void SetBenchmarkEnabled(bool enabled)
    {
        _benchmarkEnabled = enabled;
        if (!_benchmarkEnabled)
        {
            TerminateBenchmark();
        }
    }

    /// <summary>
    /// Unlike SetBenchmarkEnabled(false), turning off here only clears the flags and the state; the
    /// follow camera and gravity are left as they are.
    /// </summary>
    public void ToggleBenchmarkEnabled()
    {
        _benchmarkEnabled = !_benchmarkEnabled;
        if (!_benchmarkEnabled)
        {
            _benchmarkActive = false;
            _benchmarkState = BenchmarkState.Off;
        }
    }

    /*- Benchmark Tools */
    public void ToggleObjectiveTracker()
    {
        // Adds one, then keeps the result only if it is 0 and otherwise stores -1. From the
        // initial 0 the value becomes -1, the next call makes it 0, and later calls alternate
        // between these two.
        ObjectiveTrackerActive = ObjectiveTrackerActive + 1;
        if (ObjectiveTrackerActive == 0)
        {
        }
        else
        {
            ObjectiveTrackerActive = -1;
        }
    }
    public void ToggleFreeMove()
    {
        // Leaving free move restores the normal gravity factor that arrow-key teleports set to
        // zero. Entering it sends the /God slash command.
        FreeMoveActive = !FreeMoveActive;
        if(!FreeMoveActive)
        {
            AvatarController controller = GameFlow.Player.GetComponent<AvatarController>();
            if (controller)
            {
                controller.AvatarPhys.GravityFactor = 1.0f;
            }
            _freeMoveText = "Free Move";
        }
        else
        {
            _freeMoveText = "Normal Move";
            GameGlobals.CommandHandler.SlashCommand("/God");
        }
    }
    /// <summary>
    /// Turning on starts a one-stop snapshot at full stage lengths: preview is cleared,
    /// benchmarking is enabled, and ToggleBenchmark(-1) selects snapshot mode. Turning off disables
    /// benchmarking, which also runs TerminateBenchmark, and leaves the Snapshot state so OnGUI
    /// stops drawing.
    /// </summary>
    public void ToggleSnapshot()
    {
        SnapshotActive = !SnapshotActive;
        if (SnapshotActive)
        {
            _snapshotText = "Clear Snapshot";
            GameFlow.PerformanceToolsManager.SetPreviewMode(false);
            GameFlow.PerformanceToolsManager.SetBenchmarkEnabled(true);
            ToggleBenchmark(-1);
        }
        else
        {
            _snapshotText = "Snapshot";
            GameFlow.PerformanceToolsManager.SetBenchmarkEnabled(false);
            _snapshotMode = false;
            _benchmarkState = BenchmarkState.Off;
        }
    }
    public void ToggleFOV()
    {
        // The new flag decides the value that GetAllGameObjectsInView writes into
        // renderer.enabled.
        ShowFOVActive = !ShowFOVActive;
        Color col = Color.clear;
        if (!ShowFOVActive)
        {
            GetFOVObjects(true, col, null);
        }
        else
        {
            GetFOVObjects(false, col, null);
         }

    }
    public void ToggleScripts()
    {
        // Sets every controlled script to 1 or 0, which IsSuspended reads.
        ScriptsActive = !ScriptsActive;
        if (ScriptsActive)
        {
            EnableControlledScripts(1);
        }
        else
        {
            EnableControlledScripts(0);
        }
    }
    public void ToggleCombineMesh()
    {
        // Objects whose names contain _mesh_ get renderer.enabled equal to the new flag. The other
        // listed objects go through the camera-window test.
        CombineMeshActive = !CombineMeshActive;
        Color col = Color.clear;
        if (CombineMeshActive)
        {
            GetFOVObjects(true, col, "_mesh_");
        }
        else
        {
            GetFOVObjects(false, col, "_mesh_");
        }
    }
    public void ToggleNavMesh()
    {
        NavMeshActive = !NavMeshActive;
        if (NavMeshActive)
        {
            ShowNavMesh();
        }
        else
        {
            HideNavMesh();
        }

    }

    /// <summary>
    /// Spheres created by ShowNavMesh, one per nav point; null until the first show.
    /// </summary>
    private List<GameObject> _navMeshSpheres;
    public void HideNavMesh()
    {
        // Hiding only deactivates the spheres; ShowNavMesh destroys and rebuilds them.
        if (_navMeshSpheres == null)
        {
            return;
        }
        _navMeshText = "Show NavMesh";
        foreach (GameObject sphere in _navMeshSpheres)
        {
            sphere.active = false;
        }

    }
    public void ShowNavMesh()
    {
        // Destroys spheres left from an earlier show before rebuilding, so repeated shows do not
        // pile up.
        if (_navMeshSpheres == null)
        {
            _navMeshSpheres = new List<GameObject>();
        }
        foreach (GameObject sphere in _navMeshSpheres)
        {
            if (sphere != null)
            {
                GameObject.Destroy(sphere);
            }
        }
        _navMeshSpheres.Clear();
        _navMeshText = "Hide NavMesh";
        // This also replaces _navPoints, which a running traversal indexes into.
        _navPoints = GameFlow.NavMesh.NavPoints;
        for (int i = 0; i < _navPoints.Count; i++)
        {
            string navString = _navPoints[i];
            // Each nav string becomes a small green, half-transparent sphere at its parsed x and y
            // and a depth of 0 or 20.
            Vector3 pointFromString = ExtractVectorFromString(navString);
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _navMeshSpheres.Add(sphere);
            Vector3 v = new Vector3(pointFromString.x, pointFromString.y, pointFromString.z);
            sphere.transform.position = v;
            sphere.renderer.enabled = true;
            sphere.renderer.material.color = new Color(0, 0.6f, 0, 0.5f);
            float size = 0.25f;
            sphere.transform.localScale = new Vector3(size, size, size);

        }


    }

    /*- Benchmark Tools */
    /*-------------------------------------------
     * ToggleBenchmark
    *-------------------------------------------*/
    public void ToggleBenchmark(int startat)
    {
        // Does nothing unless benchmarking was first enabled through SetBenchmarkEnabled or
        // ToggleBenchmarkEnabled. A negative startat selects a snapshot pass; otherwise it is the
        // nav-point index the traversal starts from.
        if (!_benchmarkEnabled)
        {
            return;
        }
        if (startat < 0)
        {
            _snapshotMode = true;
        }
        else
        {
            _snapshotMode = false;
        }
        // Each call flips the active flag, and a new run starts only when the state is Off.
        // Turning active off leaves the state and timer untouched, so UpdateState and Traverse
        // simply wait. A later call then resumes the stage instead of restarting, unless something
        // reset the state to Off.
        _benchmarkActive = !_benchmarkActive;
        if (_benchmarkActive)
        {
            switch (_benchmarkState)
            {
                case BenchmarkState.Off:
                    if (_snapshotMode)
                    {
                        StartSnapshotBenchmark(startat);
                    }
                    else
                    {
                        StartBenchmark(startat);
                    }
                    break;
            }
        }
        else
        {
        }
    }

    /*-------------------------------------------
     * ClearBuffers
    *-------------------------------------------*/
    private void ClearBuffers()
    {
            // Starts a fresh text buffer and a fresh array of 100 blocks.
            _benchmarkBuffer = String.Empty;
            _benchmarkBufferEntries = 0;
            _benchmarkBuffers = new String[100];
            _benchmarkBuffersCount = 0;
    }

    /*-------------------------------------------
     * ClearGlobalStats
    *-------------------------------------------*/
    private void ClearGlobalStats()
    {
    }

    /*-------------------------------------------
     * ClearLocalStats
    *-------------------------------------------*/
    private void ClearLocalStats()
    {
        // Called at the start of every stop. The received sync counts and the FPS sums and
        // extremes start over, while the sent sync counts are kept.
        _benchmarkSyncEvents = new Dictionary<string, int>();
        _fps_sum_deltas = 0;
        _fps_stage_count = 0;
        _fps_cum_sum_deltas = 0;
        _fps_cum_stage_count = 0;

        _fps_min = 0;
        _fps_max = 1000;

    }


    /*-------------------------------------------
     * ToggleButtonColor
    *-------------------------------------------*/
    public Color ToggleButtonColor(bool bstate)
    {
        // Green for on, red for off.
        if (bstate)
        {
            return Color.green;
        }
        return Color.red;
    }

    /*-------------------------------------------
     * EnableButtonColor
    *-------------------------------------------*/
    public Color EnableButtonColor(bool bstate)
    {
        // Yellow for enabled, white otherwise.
        if (bstate)
        {
            return Color.yellow;
        }
        return Color.white;
    }
    /*-------------------------------------------
     * ClearFPSStats
    *-------------------------------------------*/
    public void ClearFPSStats()
    {
        // Unlike ClearLocalStats, this leaves the extremes unchanged.
        _fps_sum_deltas = 0;
        _fps_stage_count = 0;
        _fps_cum_sum_deltas = 0;
        _fps_cum_stage_count = 0;
    }
    /*-------------------------------------------
     * ListAllGameObjectsInScene
    *-------------------------------------------*/
    private void ListAllGameObjectsInScene()
    {
        // Replaces sceneObjList with every loaded GameObject, which GetAllGameObjectsInView then
        // walks.
        sceneObjList = new List<GameObject>();
        var objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i] is GameObject)
            {
                sceneObjList.Add((GameObject)objs[i]);
            }
        }
    }
    /*-------------------------------------------
     * StartSnapshotBenchmark
    *-------------------------------------------*/
    private void StartSnapshotBenchmark(int startat)
    {
        // Snapshot setup: a fresh scene list, empty buffers, a new camera-mark sphere and manual
        // High quality settings. It then goes straight into the Move stage, which does not move
        // anywhere in snapshot mode.
        ListAllGameObjectsInScene();
        ClearGlobalStats();
        ClearBuffers();      // Clear any text setup
        InitCameraMark();
        GameFlow.CurrentGameQualitySettingsMode = GameFlow.GameQualitySettingsMode.Manual;
        GameFlow.CurrentGameQualitySettings = GameFlow.GameQualitySettings.High;


        _benchmarkLevel = GameFlow.LevelName;

        StartMoveState();

    }

    /*-------------------------------------------
     * StartBenchmark
    *-------------------------------------------*/
    private void StartBenchmark(int startat)
    {
        ListAllGameObjectsInScene();
        ClearGlobalStats();
        ClearBuffers();      // Clear any text setup
        InitCameraMark();

        // Traversal setup also sends /God and copies the start index into both the restart index
        // and the current index. It marks the test as running before the first Move stage calls
        // Traverse.
        GameGlobals.CommandHandler.SlashCommand("/God");

        GameFlow.CurrentGameQualitySettingsMode = GameFlow.GameQualitySettingsMode.Manual;
        GameFlow.CurrentGameQualitySettings = GameFlow.GameQualitySettings.High;


        _benchmarkLevel = GameFlow.LevelName;
        _benchmarkStartIndex = startat;
        _navPointIndex = startat;

        _benchmarkTest = 1;

        StartMoveState();

    }

    private void InitCameraMark()
    {
        // Creates the yellow sphere that Traverse moves and the follow camera tracks. Each call
        // makes a new sphere and repoints cameraMark to it.
        cameraMark = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        cameraMark.transform.position = new Vector3(0f, 0f, 0f);
        cameraMark.renderer.enabled = true;
        cameraMark.renderer.material.color = new Color(0.8f, 0.8f, 0, 0.5f);
        float size = 1.0f;
        cameraMark.transform.localScale = new Vector3(size, size, size);
    }

    /*-------------------------------------------
     * SnapshotBenchmark
    *-------------------------------------------*/
    private void SnapshotBenchmark()
    {
        // Start a benchmark cycle record it and quit
        ClearLocalStats();
        // Sets Move and its full timer directly, without Traverse or preview timing.
        _benchmarkState = BenchmarkState.Move;
        _benchmarkStateTimer = BENCHMARK_STATE_MOVE_TIMER;
    }

    /*-------------------------------------------
     * StartMoveState
    *-------------------------------------------*/
    private void StartMoveState()
    {
        // Every stop begins with cleared stats, so the Record and Report figures cover only this
        // stop.
        ClearLocalStats();

        if (!_snapshotMode)
        {
            // Snapshot mode measures where the view already is; a traversal moves to the next
            // point first.
            Traverse();
        }

        _benchmarkState = BenchmarkState.Move;
        if (_previewMode)
        {
            _benchmarkStateTimer = BENCHMARK_STATE_PREVIEW_MOVE_TIMER;
        }
        else
        {
            _benchmarkStateTimer = BENCHMARK_STATE_MOVE_TIMER;
        }
    }

    /*-------------------------------------------
     * StartRecordState
    *-------------------------------------------*/
    private void StartRecordState()
    {
        _benchmarkState = BenchmarkState.Record;
        if (_previewMode)
        {
            _benchmarkStateTimer = BENCHMARK_STATE_PREVIEW_RECORD_TIMER;
        }
        else
        {
            _benchmarkStateTimer = BENCHMARK_STATE_RECORD_TIMER;
        }
    }

    /*-------------------------------------------
     * StartReportState
    *-------------------------------------------*/
    private void StartReportState()
    {
        _benchmarkState = BenchmarkState.Report;

        // In preview mode the report is skipped, so the cycle only moves. Otherwise ReportStats
        // runs once at the start of the Report stage, and in snapshot mode that call ends the run.
        if (_previewMode)
        {
            _benchmarkStateTimer = BENCHMARK_STATE_PREVIEW_REPORT_TIMER;
        }
        else
        {
            _benchmarkStateTimer = BENCHMARK_STATE_REPORT_TIMER;
            ReportStats();
        }
    }
    public void SetPreviewMode(bool val)
    {
        _previewMode = val;
    }
    public bool IsBenchmarking()
    {
        // True in any state other than Off, including the end states LevelComplete and Snapshot.
        if (_benchmarkState != BenchmarkState.Off)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The camera-mark sphere plus the preview, snapshot and monkey flags; Start turns the three
    /// flags off.
    /// </summary>
    GameObject cameraMark;
    bool _previewMode = false;
    bool _snapshotMode = false;
    bool _useMonkey = false;
    /// <summary>
    /// Moves the view to the next nav point. If the stepped search from the current index finds
    /// nothing, either every point has been passed and the level run completes, or the traversal
    /// wraps: _benchmarkPlane grows and the search restarts from the start index with no distance
    /// limits. When _navPoints has not been loaded yet, the search returns zero and this restart
    /// loads the points.
    /// </summary>
    public void Traverse()
    {
        if (!_benchmarkActive)
        {
            return;
        }
        Vector3 pos = GameFlow.Player.transform.position;

        Vector3 newPos = Vector3.zero;
            // Each step needs at least 2 units of x change and at least 5 units of distance.
            newPos = TraverseWorld(pos, _navPointIndex, 2, 5, true);
        
        // Now we've taken the step can at LEAST see the "next" 
        if (newPos == Vector3.zero || newPos.magnitude == 0)
        {
            // Finished everything ?
            if (_navPoints != null && _navPointIndex >= _navPoints.Count)
            {
                CompleteBenchmarkLevel();
                return;
            }
            _benchmarkPlane++;
            newPos = StartTraverseWorld();
        }
        pos = newPos;

        // Stored for ReportStats even when it is zero.
        _lastPos = pos;

        // A zero result after the restart means there is no usable point, so nothing moves.
        if (pos == Vector3.zero || pos.magnitude == 0)
        {
            return;
        }

        // Either teleports the player there, or places the camera mark at the point offset by
        // (0.5, 0.75, -1) and hands it to the follow camera at highest priority, with this object
        // as owner. TerminateBenchmark removes that camera info.
        if (_useMonkey)
        {
            TeleportMonkeyToPosition(pos, true);
        }
        else
        {
            pos.x += 0.5f;
            pos.y += 0.75f;
            pos.z += -1f;
            cameraMark.transform.position = pos;
            GameFlow.CameraManager.GetFollowCam().SetCamSettingWithInterpolation(FollowCamDefines.FollowCamModes.Benchmark, FollowCamDefines.FollowCamPriority.Highest, cameraMark.transform, 1.0f, this);
        }
    }

    private void CompleteSnapshotBenchmark()
    {
        // Ends the snapshot by clearing the active flag and entering the Snapshot state that OnGUI
        // checks.
        _benchmarkActive = false;
        _benchmarkState = BenchmarkState.Snapshot;
    }

    private void CompleteBenchmarkLevel()
    {
        // Flushes the partly filled buffer into the next block and enters LevelComplete, which
        // UpdateState does not advance.
        _benchmarkActive = false;
        _benchmarkTest = 0;
        _benchmarkState = BenchmarkState.LevelComplete;

        _benchmarkBuffers[_benchmarkBuffersCount++] = _benchmarkBuffer;


        for(int i = 0; i < _benchmarkBuffersCount; i++)
        {
        }

        _benchmarkBufferEntries = 0;
        _benchmarkBuffer = String.Empty;

    }

    public void TerminateBenchmark()
    {
        // Cleanup anything that we were doing with the followcam
        GameFlow.CameraManager.RemoveFollowCamInfo(this);

        _benchmarkTest = 0;
        _benchmarkActive = false;
        _benchmarkState = BenchmarkState.Off;

        // Sets the gravity factor back to 1, undoing the zero set by manual teleports.
        AvatarController controller = GameFlow.Player.GetComponent<AvatarController>();
        if (controller)
        {
            controller.AvatarPhys.GravityFactor = 1.0f;
        }

    }
    /// <summary>
    /// Reloads the nav points, returns to the start index and finds the first usable point with
    /// zero distance limits. Returns zero when the nav mesh has no point list.
    /// </summary>
    public Vector3 StartTraverseWorld()
    {
        Vector3 pos = Vector3.zero;
        _navPoints = GameFlow.NavMesh.NavPoints;
        _navPointIndex = _benchmarkStartIndex;
        if (_navPoints == null)
        {
            return pos;
        }
        return TraverseWorld(pos, _navPointIndex, 0, 0, false);
    }

    /// <summary>
    /// Searches forward from the point at _navPointIndex using NextPosition2. checkY is false here,
    /// so height is not filtered. Returns zero when there are no points or the index has run past
    /// the end, which Traverse reads as exhausted.
    /// </summary>
    public Vector3 TraverseWorld(Vector3 position, int startindex, int minxdiff, int mindist, bool progress)
    {
        if (_navPoints == null || startindex >= _navPoints.Count)
        {
            return Vector3.zero;
        }
        string stringPoint = _navPoints[_navPointIndex];
        Vector3 curPoint = ExtractVectorFromString(stringPoint);

        Vector3 nextpos = Vector3.zero;

        bool checkY = false;

        nextpos = NextPosition2(curPoint, minxdiff, mindist, checkY);

        if (nextpos != Vector3.zero)
        {
            return nextpos;
        }

        // Will only get here if it could not find a point
        return nextpos;
    }
    /// <summary>
    /// Same forward search as NextPosition2, but measured from curpos as passed and starting at the
    /// point after the current index.
    /// </summary>
    private Vector3 NextPosition(Vector3 curpos, int minxdiff, int mindist, bool checkY)
    {
        int curHeight = (int)(curpos.y + 0.5f);
        _navPointIndex++;
        int i = _navPointIndex;
        while (i < _navPoints.Count)
        {
            string stringPoint = _navPoints[i++];
            Vector3 newpos = ExtractVectorFromString(stringPoint);
            if (newpos == Vector3.zero)
            {
                continue;
            }
            Vector3 tnextpos = newpos - curpos;
            float xdiff = System.Math.Abs(newpos.x - curpos.x);

            float sqrLen = tnextpos.sqrMagnitude;
            float distTo = (float)Math.Sqrt((double)sqrLen);

            if (checkY)
            {
                if ((int)(newpos.y + 0.5) <= curHeight)
                {
                    // Ignore points that are at or lower than us
                    continue;
                }
            }

            if ((distTo >= mindist) && (distTo < BENCHMARK_DEFAULT_MAX_STEP_DISTANCE) && xdiff >= minxdiff)
            {
                // Make sure we're not teleporting too far
                _navPointIndex = i;
                return newpos;
            }
        }

        _navPointIndex = i;
        return Vector3.zero;

    }

    /* Checks for VERTICAL alignment */
    private Vector3 NextPosition2(Vector3 curpos, int minxdiff, int mindist, bool checkY)
    {
        // With no point after the current one, the index is pushed to Count so that Traverse
        // treats the list as finished.
        if (_navPointIndex + 1 >= _navPoints.Count)
        {
            _navPointIndex = _navPoints.Count;
            return Vector3.zero;
        }

        // Make sure we are OFF the rest position
        string stringPoint = _navPoints[_navPointIndex];
        // The current point is reread from the list, replacing the curpos argument.
        curpos = ExtractVectorFromString(stringPoint);
        int curHeight = (int)(curpos.y + 0.5f);

        string stringPointN = _navPoints[_navPointIndex + 1];
        Vector3 nextpos = ExtractVectorFromString(stringPointN);
        Vector3 lastpos = curpos;

        _navPointIndex++;
        int i = _navPointIndex;
        // and go through the points that do NOT drop us back to our last position
        while (((lastpos.x == nextpos.x) && (nextpos.y == (lastpos.y + 1))))
        {
            lastpos = nextpos;
            stringPointN = _navPoints[i++];
            nextpos = ExtractVectorFromString(stringPointN);
        }
        // Scans forward for the first point that parses to a non-zero vector, is at least mindist
        // away and under 300 away, and is at least minxdiff apart in x. From (10,5,0) with limits
        // 2 and 5, a point at (11,5,0) is rejected at distance 1, and (14,8,0) is taken with x
        // change 4 and distance 5.
        while (i < _navPoints.Count)
        {
            string stringPoint2 = _navPoints[i++];
            Vector3 newpos = ExtractVectorFromString(stringPoint2);
            // A zero vector means the string had fewer than three parts or lies at the origin;
            // either way it is skipped.
            if (newpos == Vector3.zero)
            {
                continue;
            }
            Vector3 tnextpos = newpos - curpos;
            float xdiff = System.Math.Abs(newpos.x - curpos.x);
            float sqrLen = tnextpos.sqrMagnitude;
            float distTo = (float)Math.Sqrt((double)sqrLen);

            if (checkY)
            {
                if ((int)(newpos.y + 0.5) <= curHeight)
                {
                    // Ignore points that are at or lower than us
                    continue;
                }
            }

            if ((distTo >= mindist) && (distTo < BENCHMARK_DEFAULT_MAX_STEP_DISTANCE) && xdiff >= minxdiff)
            {
                // Make sure we're not teleporting too far
                _navPointIndex = i;
                // The index was set one past the accepted point, so the next call reads that
                // following entry as its starting point.
                return newpos;
            }
        }

        // When nothing qualifies, the index ends at Count, which Traverse treats as finished.
        _navPointIndex = i;
        return Vector3.zero;

    }

    /*-------------------------------------------
     * RecordSyncEvent
    *-------------------------------------------*/
    public void RecordSyncEvent(String eventType, bool send)
    {
        // The rate clock starts on the first event recorded while both tables are empty.
        // ClearLocalStats empties only the received table, so this resets only before anything has
        // been sent.
        if (_benchmarkSyncEvents.Count == 0 && _benchmarkSyncEventsSent.Count == 0)
        {
            _benchmarkSyncStartTime = Time.time;
        }

        // Alter the command from op_param_room to op
        String op = eventType.Split('_')[0];

        // Received events go to the local table and sent ones to the global table. A name without
        // an underscore is used whole.
        if (!send)
        {
            if (_benchmarkSyncEvents.ContainsKey(op))
            {
                _benchmarkSyncEvents[op] = _benchmarkSyncEvents[op] + 1;
            }
            else
            {
                _benchmarkSyncEvents.Add(op, 1);
            }
        }
        else
        {
            if (_benchmarkSyncEventsSent.ContainsKey(op))
            {
                _benchmarkSyncEventsSent[op] = _benchmarkSyncEventsSent[op] + 1;
            }
            else
            {
                _benchmarkSyncEventsSent.Add(op, 1);
            }
        }
    }


    /// <summary>
    /// Parses a nav string of at least three dot-separated integers: plane, x and y. The sequence
    /// _- becomes a minus sign first, so 1.12._-3 gives x 12, y -3 and z 20; a plane above 0 maps
    /// to depth 20 and any other plane to 0. Fewer than three parts return zero, and a non-integer
    /// part makes int.Parse throw.
    /// </summary>
    private Vector3 ExtractVectorFromString(String sPoint)
    {
        Vector3 pos = Vector3.zero;
        string stringPoint = sPoint.Replace("_-", "-");
        string[] stringPoints = stringPoint.Split('.');
        if (stringPoints.Length < 3)
        {
            return pos;
        }
        int zPoint = int.Parse(stringPoints[0]);
        pos.x = int.Parse(stringPoints[1]);
        pos.y = int.Parse(stringPoints[2]);
        pos.z = (zPoint > 0) ? 20 : 0;
        return pos;
    }

    /// <summary>
    /// Teleports the player by a relative offset. The z &gt; 10 flag sent to TeleportToPosition
    /// matches the 0 or 20 depth from ExtractVectorFromString. Facing is set to +1 for a move to
    /// larger x and to -1 otherwise, so vertical and depth moves face -1. Gravity is then set to 0;
    /// ToggleFreeMove and TerminateBenchmark set it back to 1.
    /// </summary>
    protected void TeleportMonkeyToNewPosition(Vector3 move)
    {
        Vector3 pos = GameFlow.Player.transform.position;
        Vector3 newPos = pos + move;
        AvatarSyncEventGenerator e = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
        e.TeleportToPosition(newPos.x, newPos.y, (newPos.z > 10), false);
        if (newPos.x > pos.x)
        {
            GameFlow.PlayerController.ForceDirectionX = 1;
        }
        else
        {
            GameFlow.PlayerController.ForceDirectionX = -1;

        }
        if (GameFlow.Player != null)
        {
            AvatarController controller = GameFlow.Player.GetComponent<AvatarController>();
            if (controller)
            {
                controller.AvatarPhys.GravityFactor = 0.0f;
            }
        }
    }

    /// <summary>
    /// Teleports to an absolute nav point with the same (0.5, 0.75) offset the camera mark uses.
    /// Gravity is zeroed only when the gravity argument is false, and Traverse passes true.
    /// </summary>
    protected void TeleportMonkeyToPosition(Vector3 move, bool gravity)
    {
        move.y += 0.75f;
        move.x += 0.5f;

        Vector3 newPos = move;

        AvatarSyncEventGenerator e = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
        e.TeleportToPosition(newPos.x, newPos.y, (newPos.z > 10), false);
        if (GameFlow.Player != null)
        {
            AvatarController controller = GameFlow.Player.GetComponent<AvatarController>();
            if (controller)
            {
                if (!gravity)
                {
                    controller.AvatarPhys.GravityFactor = 0.0f;
                }

            }
        }
    }


    /*-------------------------------------------
     * GetAllGameObjectsInView
    *-------------------------------------------*/
    public string GetAllGameObjectsInView(bool hide, Color color, String str)
    {

        // Walks sceneObjList and returns FOV= followed by three semicolon-terminated numbers: the
        // in-window count from the second branch, the number of objects sized, and their average
        // scaled size. The hide argument is written into renderer.enabled of the objects it
        // touches, and a non-clear color is applied with its alpha forced to 0.5.
        String fovStr = String.Empty;

        float pvsSize = 0;
        int pvsObjs = 0;

        int fovRenderableCount = 0;
        int fovCullCount = 0;
        int fovCullActiveCount = 0;
        int fovCullRenderCount = 0;


        foreach (GameObject t in sceneObjList)
        {
            if (t != null && t.transform != null)
            {
                Vector3 pos = t.transform.position;
                String name = t.gameObject.name;
                bool isVisible = t.active;
                bool hasRenderer = t.renderer != null;
                bool outFOV = false;

                // Sum of absolute coordinates, used as a distance from the world origin; (3, -4,
                // 2) gives 9. Objects within 10 of the origin are neither tested nor counted.
                float dist = (float)(System.Math.Abs(pos.x) + System.Math.Abs(pos.y) + System.Math.Abs(pos.z));

                bool isSkip = false;
                // Objects whose names contain str only have their renderers set, and they skip the
                // window test.
                if ((str != null) && (name.Contains(str)))
                {
                    isSkip = true;
                    if (t.renderer != null)
                    {
                        t.renderer.enabled = hide;
                    }
                }
                if (!isSkip)
                {
                    // For names without Monkey_REF, the InCamFOV result, which is true inside the
                    // window, decides which active, rendered objects get the hide value. Objects
                    // outside the window count toward fovCullCount.
                    if (!name.Contains("Monkey_REF") && dist > 10)
                    {
                        outFOV = InCamFOV(pos, name);
                        if (!outFOV)
                        {
                            fovCullCount++;
                        }

                        if (isVisible && hasRenderer && outFOV)
                        {
                            if (t.renderer != null)
                            {
                                t.renderer.enabled = hide;
                                if (color != Color.clear)
                                {
                                    color.a = 0.5f;
                                    t.renderer.material.color = color;
                                }
                            }
                        }
                    }
                    else if (dist > 10)
                    {
                        // Names containing Monkey_REF are counted as renderable when inside the
                        // window, and their sizes are accumulated.
                        outFOV = InCamFOV(pos, name);
                        if (!outFOV)
                        {
                            fovCullCount++;
                        }
                        else
                        {
                            fovRenderableCount++;
                        }

                        if (isVisible && hasRenderer && outFOV)
                        {
                            Bounds b = t.transform.renderer.bounds;
                            Vector3 s = b.size;
                            Vector3 ls = t.transform.localScale;

                            // Bounds size times local scale on each axis, multiplied together:
                            // bounds (2,1,1) with scale (1,1,1) give 2.
                            float diff = (s.x * ls.x * (s.y * ls.y) * (s.z * ls.z));
                            pvsSize += diff;
                            pvsObjs++;
                        }
                        else if (outFOV)
                        {
                            // An object inside the window that is inactive or has no renderer is
                            // sized only if its bounds are longer than 1. It is also counted under
                            // each of those two conditions that holds.
                            if (t.transform && t.transform.renderer)
                            {
                                Bounds b = t.transform.renderer.bounds;
                                Vector3 s = b.size;

                                if (s.magnitude > 1)
                                {
                                    Vector3 ls = t.transform.localScale;
                                    float diff = (s.x * ls.x * (s.y * ls.y) * (s.z * ls.z));
                                    pvsSize += diff;
                                    pvsObjs++;

                                    if (t.renderer != null)
                                    {
                                        t.renderer.enabled = hide;
                                        if (color != Color.clear)
                                        {
                                            color.a = 0.5f;
                                            t.renderer.material.color = color;
                                        }
                                    }
                                }

                            }
                            if (!isVisible)
                            {
                                fovCullActiveCount++;
                            }
                            if (!hasRenderer)
                            {
                                fovCullRenderCount++;
                            }
                        }
                    }
                }

            }
        }
        int tmpSize = 0;
        if (pvsObjs > 0)
        {
            // Integer average size per sized object; stays 0 when none were sized.
            tmpSize = (int)(pvsSize / pvsObjs);
        }

        fovStr = fovStr + "FOV=" + fovRenderableCount + ";" + pvsObjs + ";" + tmpSize + ";";

        return fovStr;
    }

    /*-------------------------------------------
     * GetAllGameObjectsInScene
    *-------------------------------------------*/
    public List<GameObject> GetAllGameObjectsInScene()
    {
        // Returns every loaded GameObject; the window tests below only change local counters.
        List<GameObject> sceneList = new List<GameObject>();
        var objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        int fovRenderableCount = 0;
        int fovCullCount = 0;
        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i] is GameObject)
            {
                sceneList.Add((GameObject)objs[i]);
                GameObject t = (GameObject)objs[i];
                if (t.transform != null)
                {
                    Vector3 pos = t.transform.position;
                    String name = ((GameObject)objs[i]).name;
                    bool isVisible = ((GameObject)objs[i]).active;
                    bool hasRenderer = ((GameObject)objs[i]).renderer != null;
                    bool outFOV = false;
                    float dist = (float)(System.Math.Abs(pos.x) + System.Math.Abs(pos.y) + System.Math.Abs(pos.z));
                    if (!name.Contains("Monkey_REF") && dist > 10)
                    {
                        outFOV = InCamFOV(pos, name);
                        if (!outFOV)
                        {
                            fovCullCount++;
                        }

                        if (isVisible && hasRenderer && outFOV)
                        {
                        }
                    }
                    else if (dist > 10)
                    {
                        outFOV = InCamFOV(pos, name);
                        if (!outFOV)
                        {
                            fovCullCount++;
                        }
                        else
                        {
                            fovRenderableCount++;
                        }

                        if (isVisible && hasRenderer && outFOV)
                        {
                        }
                        else if (outFOV)
                        {
                        }
                    }
                }
            }
        }
        return sceneList;
    }

    /*-------------------------------------------
     * DumpAll
    *-------------------------------------------*/
    public void DumpAll()
    {
        // Logs the list size next to a direct FindObjectsOfType count.
        List<GameObject> sceneList2 = GetAllGameObjectsInScene();
        UnityEngine.Object[] objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        Debug.Log("Enable pressed num gameObjects = " + sceneList2.Count + " objs.Length " + objs.Length);
    }

    /*-------------------------------------------
     * GetGameObjectsInFOV
    *-------------------------------------------*/
    private void GetGameObjectsInFOV()
    {
        List<GameObject> sceneList2 = GetAllGameObjectsInScene();
        UnityEngine.Object[] objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        Debug.Log("Enable pressed num gameObjects = " + sceneList2.Count + " objs.Length " + objs.Length);

    }

    /*-------------------------------------------
     * InCamFOV
    *-------------------------------------------*/
    public bool InCamFOV(Vector3 objectPosition, String objname)
    {
        // Treats the follow camera as looking along z. An object is inside when its x offset is
        // under tan(45°)·|dz| and its y offset is under tan(30°)·|dz|. With the camera 10 units
        // from the object in z, x must be within 10 and y within about 5.77. An object at the
        // camera's own depth is never inside, and without a follow camera or target the result is
        // false.
        FollowCam cam = GameFlow.CameraManager.GetFollowCam();
        bool ret = false;

        if (cam != null && cam.Target != null)
        {
            float camFovX = 45.0f;
            float camFovY = 30.0f;

            Vector3 camClose = cam.transform.position;

            float fovEuclideanDistance = (objectPosition - (Vector3)camClose).sqrMagnitude;

            float xDiff = UnityEngine.Mathf.Abs(objectPosition.x - camClose.x);
            float yDiff = UnityEngine.Mathf.Abs(objectPosition.y - camClose.y);

            float zDiff = Mathf.Abs(objectPosition.z - camClose.z);

            float fovEuclideanDistance2 = xDiff * xDiff + yDiff * yDiff;

            float fovX = UnityEngine.Mathf.Tan(camFovY * Mathf.Deg2Rad) * zDiff;
            float fovY = UnityEngine.Mathf.Tan(camFovX * Mathf.Deg2Rad) * zDiff;

            float fovRealLength = Mathf.Tan(camFovX * Mathf.Deg2Rad) * zDiff;
            float fovEuclideanDistance3 = (float)Math.Sqrt(fovEuclideanDistance);

            if (xDiff < fovY  && yDiff < fovX)
            {
                ret = true;
            }
        }
        return ret;
    }

    /// <summary>
    /// Records the hierarchy path of every loaded GameObject into snapshotlines, sorted, as the
    /// baseline for MemoryDiff.
    /// </summary>
    public void SnapshotMemory()
    {
        GameFlow.DebugToolsManager.DevLog(this, "Memory", "Snapshot Taken");
        snapshotcounter = 0;
        snapshotlines.Clear();
        // Clearing _isModified makes ListGameObjects write into snapshotlines.
        _isSnapshot = true;
        _isModified = false;
        ListGameObjects();

        snapshotlines.Sort();
    }
    /// <summary>
    /// Path lists for the baseline scan, the later scan, and the paths found only in the later
    /// scan.
    /// </summary>
    int snapshotcounter = 0;
    List<string> snapshotlines = new List<string>();
    List<string> modifiedlines = new List<string>();

    List<string> combinedlines = new List<string>();

    bool _isSnapshot = true;
    bool _isModified = false;

    /// <summary>
    /// Appends hierarchy paths to the list chosen by the flags. _isModified is checked last, so it
    /// wins when both are set, and it stays set after MemoryDiff until the next SnapshotMemory.
    /// </summary>
    public void ListGameObjects()
    {
        UnityEngine.Object[] fixedMemObjects = (UnityEngine.Object[])UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.GameObject));
        List<string> textToCheck = new List<string>();
        if (_isSnapshot)
        {
            textToCheck = snapshotlines;
        }
        if (_isModified)
        {
            textToCheck = modifiedlines;
        }

        foreach (var t in fixedMemObjects)
        {
            if (!(t is GameObject))
            {
                continue;
            }

            GameObject i = (GameObject)t;
            ParseGameObject(i, textToCheck);
        }
        textToCheck.Sort();
    }

    /*-------------------------------------------
     * ParseGameObject
    *-------------------------------------------*/
    private static void ParseGameObject(GameObject go, List<string> lines)
    {
        // Builds a path from the object up to its root: a child Hand under Arm under Body gives
        // UnityEngine.GameObject,Hand,Arm,Body. Duplicates are not added, so objects with the same
        // path collapse into one line.
        var props = new List<string>();
        props.Add(go.name);

        while (go.transform.parent != null)
        {
            go = go.transform.parent.gameObject;
            props.Add(go.name);
        }

        var sb = new System.Text.StringBuilder();
        sb.Append(typeof(UnityEngine.GameObject).ToString());
        foreach (var prop in props)
        {
            sb.Append("," + prop);
        }

        string sbStr = sb.ToString();

        if (!lines.Contains(sbStr))
        {
            lines.Add(sb.ToString());
        }
    }

    public void MemoryDiff()
    {
        // Rescans into modifiedlines, logs each path missing from the snapshot, then logs the
        // count. Only added paths show up; paths that disappeared since the snapshot are not
        // reported.
        GameFlow.DebugToolsManager.DevLog(this, "Memory", "Mem diff");

        // Then look again
        modifiedlines.Clear();
        combinedlines.Clear();
        _isModified = true;
        ListGameObjects();
        modifiedlines.Sort();
        for (int i = 0; i < modifiedlines.Count; i++)
        {
            bool found = false;
            for (int j = 0; j < snapshotlines.Count; j++)
            {
                // Linear search through the snapshot for an exact match; CompareTo returns 0 for
                // equal strings.
                int res = snapshotlines[j].CompareTo(modifiedlines[i]);
                if (res == 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                GameFlow.DebugToolsManager.DevLog(this, "Memory", modifiedlines[i]);
                combinedlines.Add(modifiedlines[i]);
            }
        }
        GameFlow.DebugToolsManager.DevLog(this, "Memory", "Mem diff " + combinedlines.Count);
    }

    /*--  Private Enum */
    private enum BenchmarkState
    {
        /// <summary>
        /// Move, Record and Report cycle under UpdateState. LevelComplete and Snapshot are end
        /// states, set when a traversal runs out of points or a snapshot has been reported.
        /// </summary>
        Off = 0,
        Move = 1,
        Record = 2,
        Report = 3,
        LevelComplete = 4,
        Done = 5,
        Snapshot = 6
    }


    private enum ToolMode
    {
        /// <summary>
        /// Selects the periodic work mode; UpdateMemoryStats checks only for Mem.
        /// </summary>
        Off = 0,
        FPS = 1,
        Mem = 2,
        Obj = 3,
        Other = 4
    }
    #endregion
}
