/*
 * Runs an automated per-level performance pass from Update as a two-level state machine.
 * StartProfiling (or its loading-time and no-clone variants) grants the player unlocks and god
 * mode, asks for the level list and enters SessionCreation; OnListLevels then fills _levelNames
 * through the builder chosen by the arguments. Each level is requested by slash command, its
 * loading screen is watched appearing and disappearing within timeouts, and its load time is
 * reported. Unless the session only times loads, the player, with optional avatar clones, is swept
 * across the level's collider bounds in screen-sized steps, with an FPS sample taken after each
 * move. Results leave as analytics events pushed through Application.ExternalEval and as tagged
 * debug log lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProfilerManager : MonoBehaviour
{
	/// <summary>
	/// Outer states walked by Update, at most one transition per frame. Idle is the first member
	/// and so the default of _profilingState, and it is the only state in which Update does
	/// nothing; StartProfiling leaves it and TerminateProfiling returns to it.
	/// </summary>
	private enum ProfilingState
	{
		Idle,
		SessionCreation,
		RequestLevelChange,
		PendingLoadingScreen,
		FailedLoadingScreen,
		PendingLevelChange,
		FailedLevelChange,
		LevelChanged,
		Sampling,
		TerminateProfiling
	};

	/// <summary>
	/// Inner states, run only while the outer state is Sampling: bounds and clones once per level,
	/// then a Move, Wait, Sample loop for each grid point until Move computes a point above the
	/// bounding box.
	/// </summary>
	private enum SamplingState
	{
		CalculateBoundingBox,
		WaitClone,
		Move,
		Wait,
		Sample
	};
	
	/// <summary>
	/// Mode keywords compared with the lowercased args[ARGS_SIGNATURE] in OnListLevels; a keyword
	/// matching none of them adds no levels, and Update stays in SessionCreation while _levelNames
	/// is empty.
	/// </summary>
	private const string SIGNATURE_PREFIX = 		"byprefix";
	private const string SIGNATURE_PREFIX_CONTINUE = "byprefixcontinue";
	private const string SIGNATURE_LEVEL = 			"bylevel";
	private const string SIGNATURE_INTERVAL =		"byinterval";
	private const string SIGNATURE_CONTINUE = 		"continue";
	
	/// <summary>
	/// Delays in seconds of Time.time. Both load timeouts count from the level request, so a level
	/// gets 10 s for its loading screen to appear and 600 s in total for it to disappear again.
	/// </summary>
	private const float LOADING_SCREEN_DISPLAY_MAX_DELAY = 	10.0f;
	private const float CHANGE_LEVEL_MAX_DELAY = 			600.0f;
	private const float BEFORE_SAMPLING_DELAY = 			0.5f;
	private const float CLONE_WAIT_DELAY = 					10.0f;
	private const float BETWEEN_SAMPLING_DELAY = 			3.0f;

	/// <summary>
	/// Clone grid used by MoveClones: four per row, 1.5 units apart in x, each row 2 units lower.
	/// Clone index 5 lands in column 1, row 1, offset (1.5, -2), which with _cloneInitialOffset
	/// puts it at the player position plus (3.5, 4).
	/// </summary>
	private const float CLONE_DELTAX = 						1.500f;
	private const float CLONE_DELTAY = 						-2.000f;
	private const int 	CLONE_MAX_COLUMN = 					4;

	/// <summary>
	/// Public level types get 24 clones, six full rows of four; every other level type gets 3, one
	/// partial row.
	/// </summary>
	private const int	CLONE_CITY_COUNT = 					24;
	private const int 	CLONE_TRAIL_COUNT = 				3;
	
	private const int	LOW_FPS_THRESHOLD =					25;
	
	/// <summary>
	/// Positions in _profilerArgs. Index 0 is never read here, so the keyword sits at index 1 and
	/// its parameters start at index 2, e.g. bylevel's start name at 2 and its count at 3.
	/// </summary>
	private const int ARGS_SIGNATURE = 						1;
	private const int ARGS_BYLEVEL_START_LEVEL_NAME = 		2;
	private const int ARGS_BYLEVEL_COUNT = 					3;
	private const int ARGS_BYINTERVAL_START = 				2;
	private const int ARGS_BYINTERVAL_STOP = 				3;
	private const int ARGS_CONTINUE_OFFSET = 				2;
	private const int ARGS_BYPREFIX_PREFIX =				3;
	
	/// <summary>
	/// Read only while in Sampling, and the only way into Sampling is LevelChanged, which first
	/// resets it to CalculateBoundingBox, so this initial value is never used.
	/// </summary>
	private SamplingState 				_samplingState = SamplingState.Move;
	private ProfilingState 				_profilingState;
	/// <summary>
	/// Index into _levelNames of the level being handled; _nextLevel is the index the next
	/// RequestLevelChange will use.
	/// </summary>
	private int 						_currentLevel;
	private int 						_nextLevel;
	/// <summary>
	/// The float times are Time.time seconds and drive the timeouts; the long times are
	/// connection-clock milliseconds and are used only to compute the reported load time.
	/// </summary>
	private float 						_timeLevelRequested;
	private float 						_timeLevelChanged;
	private long						_timeLevelRequestedMS;
	private long						_timeLevelChangedMS;
	/// <summary>
	/// Start of the 10 s WaitClone delay; it is set even when no clones are made.
	/// </summary>
	private float 						_timeCloneCreationStart;
	/// <summary>
	/// Time.time of the latest player move, start of the 3 s delay before that point is sampled.
	/// </summary>
	private float 						_timeLastMove;
	/// <summary>
	/// Grid step counters of the sweep, reset to 1 for each level so the first point lies one
	/// screen width and one screen height in from _minBB.
	/// </summary>
	private int 						_samplingX;
	private int							_samplingY;
	/// <summary>
	/// Set at the end of StartProfiling and cleared on termination; SessionCreation waits for it
	/// together with a non-empty _levelNames.
	/// </summary>
	private bool 						_isSessionCreated;
	/// <summary>
	/// Ordered levels to visit, filled by one of the BuildListLevels builders when the list reply
	/// arrives and indexed by _currentLevel.
	/// </summary>
	private List<string>				_levelNames = new List<string>();
	/// <summary>
	/// Command arguments kept for OnListLevels, which runs later when the level list arrives.
	/// </summary>
	private string[]					_profilerArgs;
	/// <summary>
	/// World x/y bounds of the level's non-trigger box colliders, recomputed on entering each
	/// level; _minBB is the sweep origin and _maxBB its limit.
	/// </summary>
	private Vector2 					_minBB = new Vector2(0f, 0f);
	private Vector2						_maxBB = new Vector2(0f, 0f);
	/// <summary>
	/// When true, each level is only loaded and timed, and LevelChanged skips the sweep. Set by
	/// StartProfilingLoadingTime or by a trailing "lt" in the prefix modes.
	/// </summary>
	private bool						_isLoadingTimeSession;
	/// <summary>
	/// Avatar copies made on entering a level, repositioned after each player move and destroyed
	/// when the level's sweep ends.
	/// </summary>
	private List<GameObject>			_clones = new List<GameObject>();
	private Vector3						_cloneInitialOffset = new Vector3(2.0f, 6.0f, 0.0f);
	/// <summary>
	/// Mean FPS per sampled player position for the current level; emptied after ReportFPSStats so
	/// each level's stats cover only its own points.
	/// </summary>
	private Dictionary<Vector3, int>	_levelFPSSampling = new Dictionary<Vector3, int>();
	
	private string						_googleAccount = "UA-XXXXXXXX-X";
	/// <summary>
	/// When false, no clones are made, so MoveClones and DestroyClones find an empty list;
	/// StartProfilingNoClone clears it.
	/// </summary>
	private bool						_isUseClone = true;

	public void Awake()
	{
	}
					
	// Use this for initialization
	public void Start()
	{
		// Winter Update : move to level persistant folder
		this.gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
		
		GameFlow.ProfilerManager = this;
	}
	
	// Update is called once per frame
	public void Update()
	{
		// While profiling, gravity is zeroed every frame so the player placed at each grid point
		// stays there instead of falling before its sample.
		if (_profilingState != ProfilingState.Idle)
		{
			DisableGravity();
		
			switch (_profilingState)
			{
				case ProfilingState.SessionCreation: // enter a running GameFlow Session
					// The level list comes through OnListLevels, which can arrive frames after
					// StartProfiling, so both conditions are polled here.
					if (_isSessionCreated && _levelNames.Count > 0)
					{
						_profilingState = ProfilingState.RequestLevelChange;
					}
					break;
				case ProfilingState.RequestLevelChange: // ask for a level change
					// On a fresh component _nextLevel is 0, so the first request is for
					// _levelNames[0]; advancing before the check means a failed level is not
					// retried, and once the index passes the end the run terminates.
					_currentLevel = _nextLevel;
					_nextLevel++;
					if (_currentLevel < _levelNames.Count)
					{
						// An empty entry goes to the failure path, which reports it and moves on
						// to the next level.
						if (string.IsNullOrEmpty(_levelNames[_currentLevel].ToString()) == false)
						{
							Debug.Log("Profiler -> Current Level : " + _currentLevel + "    Profiler -> Level Count : " + _levelNames.Count);
							
							GameGlobals.CommandHandler.SlashCommand("/ChangeLevel " + _levelNames[_currentLevel]);
							
							_timeLevelRequested = 		Time.time;									// relative time (for the session only)
							_timeLevelRequestedMS = 	GameGlobals.Connection.GetTime();   // absolute time (GMT) relative to Jan 1, 1970
							_profilingState = 			ProfilingState.PendingLoadingScreen;
						}
						else
						{
							_profilingState = 			ProfilingState.FailedLoadingScreen;
						}
					}
					else
					{
						_profilingState = 				ProfilingState.TerminateProfiling;
					}
					break;
				case ProfilingState.PendingLoadingScreen: // wait for loading screen to be displayed
					// If the screen has not appeared 10 s after the request, the level counts as
					// failed.
					if (GameFlow.IsLoadingScreenEnable() == true)
					{
						_profilingState = ProfilingState.PendingLevelChange;
					}
					else if (Time.time > _timeLevelRequested + LOADING_SCREEN_DISPLAY_MAX_DELAY)
					{
						_profilingState = ProfilingState.FailedLoadingScreen;
					}
					break;
				// Failure states last one frame: they report the level and return to
				// RequestLevelChange, which loads the next index because _nextLevel was already
				// advanced.
				case ProfilingState.FailedLoadingScreen:
					_profilingState = ProfilingState.RequestLevelChange;
					ReportLoadLevelFailed(_levelNames[_currentLevel]);
					break;
				case ProfilingState.PendingLevelChange: // wait for loading screen to disappear
					if (GameFlow.IsLoadingScreenEnable() == false)
					{
						_timeLevelChanged = 	Time.time;									//relative time (for the session only)
						_timeLevelChangedMS = 	GameGlobals.Connection.GetTime();			// absolute time (GMT) relative to Jan 1, 1970
						_profilingState = 		ProfilingState.LevelChanged;
						
						// Load time runs from the request to the screen disappearing, in
						// connection-clock ms; e.g. 1,000,000 to 1,012,345 ms gives 12.345 s,
						// reported as 12 after the int cast.
						float loadingTime = ((_timeLevelChangedMS - _timeLevelRequestedMS) / 1000.0f);
						
						ReportLoadTimeSample(_levelNames[_currentLevel], (int)loadingTime);
					}
					else if (Time.time > _timeLevelRequested + CHANGE_LEVEL_MAX_DELAY)
					{
						_profilingState = ProfilingState.FailedLevelChange;
					}
					break;
				case ProfilingState.FailedLevelChange:
					_profilingState = ProfilingState.RequestLevelChange;
					ReportLoadLevelFailed(_levelNames[_currentLevel]);
					break;
				case ProfilingState.LevelChanged: // delay before sampling the new scene
					// After 0.5 s of settling, a loading-time session requests the next level;
					// otherwise the sweep starts at grid point (1, 1).
					if (Time.time > _timeLevelChanged + BEFORE_SAMPLING_DELAY)
					{		
						if (_isLoadingTimeSession == false)
						{
							_profilingState = ProfilingState.Sampling;
							_samplingState = SamplingState.CalculateBoundingBox;
					
							_samplingX = 1;
							_samplingY = 1;
						}
						else
						{
							_profilingState = ProfilingState.RequestLevelChange;
						}
					}
					break;
				case ProfilingState.Sampling:
					switch (_samplingState)
					{
						case SamplingState.CalculateBoundingBox: // when we arrive in a new level, calc BB
							// Bounds are computed once on entering the level, before any Move
							// reads _minBB and _maxBB.
							CalculateBoundingBox();
							
							if (_isUseClone == true)
							{
								// The level type from the world graph picks the clone count; the
								// 10 s wait below runs whether or not clones were made.
								WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(_levelNames[_currentLevel]);
									
								if ((levelInfo.Type == A2m.Server.LevelType.LT_PUBLIC_T1M) || 
									(levelInfo.Type == A2m.Server.LevelType.LT_PUBLIC)) 
								{
									CreateClones(CLONE_CITY_COUNT);
								}
								else
								{
									CreateClones(CLONE_TRAIL_COUNT);
								}
								
								_samplingState = SamplingState.WaitClone;
								_timeCloneCreationStart = Time.time;
							}
							else
							{
								_samplingState = SamplingState.WaitClone;
								_timeCloneCreationStart = Time.time;
							}
							break;
						case SamplingState.WaitClone: // wait for character to be created
							if (Time.time > _timeCloneCreationStart + CLONE_WAIT_DELAY)
							{
								_samplingState = SamplingState.Move;
							}
							break;
						case SamplingState.Move: // move a character
							_timeLastMove = Time.time;
							
							// The point is computed before the counters advance, so the first x
							// beyond _maxBB.x minus a screen width is still visited before
							// wrapping to the next row. With min (0,0), max (100,50) and a 20 by
							// 15 screen, row y=15 visits x=20, 40, 60, 80 and 100, then rows y=30
							// and y=45 follow, and the first point with y=60 ends the level.
							float x = _samplingX * LEData.LevelScreenSizeX + _minBB.x;
							float y = _samplingY * LEData.LevelScreenSizeY + _minBB.y;
							
							_samplingX++;
							if (x > (_maxBB.x - LEData.LevelScreenSizeX))
							{
								_samplingX = 1;
								_samplingY++;
							}
							// The end check uses the point just computed, so the level ends
							// without moving to it; stats are sent, samples cleared and clones
							// destroyed before the next level is requested.
							if (y > _maxBB.y)
							{
								ReportFPSStats(_levelNames[_currentLevel]);
								_levelFPSSampling.Clear();
							
								DestroyClones();
				
								_profilingState = 		ProfilingState.RequestLevelChange;
							}
							else
							{
								StateMachine lMachine = GameFlow.Player.GetComponent<StateMachine>();
								
								// The player's StateMachine is switched to StateSpawn before the
								// teleport, then the clones are laid out around the new position.
								lMachine.ChangeState(typeof(StateSpawn));
								
								GameFlow.Player.transform.position = new Vector3(x, y, 0.0f);
								
								MoveClones();
								
								_samplingState = 	SamplingState.Wait;
							}
							break;
						case SamplingState.Wait: // wait few sec
							if (Time.time > _timeLastMove + BETWEEN_SAMPLING_DELAY)
							{
								_samplingState = SamplingState.Sample;
							}
							break;
						case SamplingState.Sample: // sample, then back to moving state
							// One sample per point: the DebugToolsManager mean frame rate,
							// truncated to int, is stored under the player position and logged.
							// Without a DebugToolsManager the point gives no sample, but the sweep
							// still goes on.
							if (GameFlow.DebugToolsManager != null)
							{
								_levelFPSSampling.Add(GameFlow.Player.transform.position, (int)GameFlow.DebugToolsManager.FrameRateMean);
								
								ReportFPS(_levelNames[_currentLevel], GameFlow.Player.transform.position, (int)GameFlow.DebugToolsManager.FrameRateMean);
							}
						
							_samplingState = SamplingState.Move;
							break;
						default:
							break;
					}
					break;
				case ProfilingState.TerminateProfiling:
					// The completion event is sent once, then the machine returns to Idle.
					_isSessionCreated = false;
					ReportTerminateProfiling();
					_profilingState = ProfilingState.Idle;
					break;
			}
		}
	}
	

	//--------------------------------------------
	// Method Name	: StartProfilingLoadingTime
	// Description 	: Profiling the load of all levels and send the info
	// Parameter(s)	: string[] args   passed arguments
	// Return Value	: void
	//--------------------------------------------
	public void StartProfilingLoadingTime(string[] args)
	{
		// Set before StartProfiling so the whole run only loads and times levels; the prefix modes
		// can also set it from their arguments.
		_isLoadingTimeSession = true;
		StartProfiling(args);
	}
	
	public void StartProfilingNoClone(string[] args)
	{
		// Cleared before starting, so the Sampling step makes no clones in this run.
		_isUseClone = false;
		StartProfiling(args);
	}

	public void StartProfiling(string[] args)
	{
		// Subscribed before the list is requested so the reply reaches OnListLevels, which
		// unsubscribes itself after one reply.
		GameGlobals.ExtLevelEditor.OnListLevels += OnListLevels;
		
		_profilerArgs = args;
		_profilingState = ProfilingState.SessionCreation;
		
		GameGlobals.CommandHandler.SlashCommand("/LevelUp " + 65); // get all unlocks and reach level max
		GameFlow.SlashCommands.ExecuteUnlockCommand();
		GameFlow.SlashCommands.ExecuteAddTrailKeysCommand();
		GameGlobals.CommandHandler.SlashCommand("/God"); // god mode for no Death
		
		if (GameGlobals.Connection.IsConnected() == true)
		{
			GameGlobals.ExtLevelEditor.GameListLevels();
		}
		
		CreateGoogleAnalyticsSession();
		
		_isSessionCreated = true;
	}
	
		
	private void CreateGoogleAnalyticsSession()
	{
		// Injects script into the hosting page that creates the _gaq command queue, sets the
		// account, records a page view and loads ga.js asynchronously; the script-level try/catch
		// swallows any error in the page. Every later ReportGoogleAnalytics call pushes onto this
		// same _gaq queue.
		string eval = "try { " +
    		"    var _gaq = _gaq || [];" +
			"     _gaq.push(['_setAccount', '" + _googleAccount + "']);" +
    		"     _gaq.push(['_trackPageview']);" +
    
    		"     (function() {" +
        	"         var ga = document.createElement('script'); ga.type = 'text/javascript'; ga.async = true;" +
        	"         ga.src = ('https:' == document.location.protocol ? 'https://ssl' : 'http://www') + '.google-analytics.com/ga.js';" +
        	"         var s = document.getElementsByTagName('script')[0]; s.parentNode.insertBefore(ga, s);" +
    		"     })(); " + 
		"} catch(e) {}";
		
		Application.ExternalEval(eval);
	}
	
	
	private void ReportFPS(string levelName, Vector3 pos, int fps)
	{
		// Writes one tagged line per sample with the position to one decimal, e.g.
		// TAGProfiler-FPS[Town:20.0:15.0:0.0:58].
		Debug.Log("TAGProfiler-FPS[" + _levelNames[_currentLevel] + ":" + pos.x.ToString("F1") + ":" + pos.y.ToString("F1") + ":" + pos.z.ToString("F1") + ":" + fps.ToString() + "]");
	}
	
	/// <summary>
	/// Sums the sample values, keeps the lowest one with its position, and sends FPS_AVG and
	/// FPS_MIN events. E.g. samples 60, 30 and 45 give a sum of 135, an average of 45.0 and a
	/// minimum of 30, whose position goes in the label as Town(20.0 , 15.0 , 0.0). With no samples
	/// the average is 0 and the minimum stays int.MaxValue at (0, 0, 0).
	/// </summary>
	private void ReportFPSStats(string levelName)
	{
		levelName = EscapeJavaScript(levelName);
		
		int fpsCount = 0;
		float fpsAvg = 0.0f;
		int fpsMin = int.MaxValue;
		Vector3 fpsMinPos = new Vector3(0.0f, 0.0f, 0.0f);
		
		foreach (KeyValuePair<Vector3, int> kvp in _levelFPSSampling)
		{
			fpsCount += kvp.Value;
			
			if (kvp.Value < fpsMin)
			{
				fpsMin = kvp.Value;
				fpsMinPos = kvp.Key;
			}
		}
		
		fpsAvg = (_levelFPSSampling.Count > 0) ? (float)fpsCount / _levelFPSSampling.Count : 0.0f;
		
		// The CPU and GPU names form the event category; they are escaped because every string is
		// placed in a single-quoted JavaScript literal.
		string hardwareLevelName = EscapeJavaScript(SystemInfo.processorType + "_" + SystemInfo.graphicsDeviceName);
		
		// send fps avg
		string eventDesc = "'" + hardwareLevelName + "', 'FPS_AVG', '" + levelName + "', " + fpsAvg.ToString("F1");
		
		ReportGoogleAnalytics(eventDesc);
		
		// send fps min
		string minPosDesc = fpsMinPos.x.ToString("F1") + " , " + fpsMinPos.y.ToString("F1") + " , " + fpsMinPos.z.ToString("F1");
		
		eventDesc = "'" + hardwareLevelName + "', 'FPS_MIN', '" + levelName + "(" + minPosDesc + ")', " + fpsMin.ToString();
		
		ReportGoogleAnalytics(eventDesc);
		
		Debug.Log("TAGProfiler-FPSAvg[" + _levelNames[_currentLevel] + ":" + fpsAvg.ToString("F1") + "]");
		Debug.Log("TAGProfiler-FPSMin[" + _levelNames[_currentLevel] + ":" + fpsMinPos.x.ToString("F1") + ":" + fpsMinPos.y.ToString("F1") + ":" + fpsMinPos.z.ToString("F1") + ":" + fpsMin.ToString() + "]");
	}
	
	private void ReportLoadTimeSample(string levelName, int loadTime)
	{
		// The LoadTime value is whole seconds; the log formats that int with f2, so 12 shows as
		// 12.00.
		levelName = EscapeJavaScript(levelName);
		
		string hardwareLevelName = EscapeJavaScript(SystemInfo.processorType + "_" + SystemInfo.graphicsDeviceName);
		
		// send LoadTime
		string eventDesc = "'" + hardwareLevelName + "', 'LoadTime', '" + levelName + "', " + loadTime.ToString();
		ReportGoogleAnalytics(eventDesc);
		
		Debug.Log("TAGProfiler-LoadingTime[" + _levelNames[_currentLevel] + ":" + loadTime.ToString("f2") + "]");
	}
	
	private void ReportLoadLevelFailed(string levelName)
	{
		// Failure event: the action is Profiling, the label is LoadLevelFailed_ plus the level
		// name, and the value is 1.
		levelName = EscapeJavaScript(levelName);
		
		string hardwareLevelName = EscapeJavaScript(SystemInfo.processorType + "_" + SystemInfo.graphicsDeviceName);
		
		// send failed message
		string eventDesc = "'" + hardwareLevelName + "', 'Profiling', 'LoadLevelFailed_" + levelName + "', 1";
		ReportGoogleAnalytics(eventDesc);
	}
	
	private void ReportTerminateProfiling()
	{
		// Completion event with no level name, sent from TerminateProfiling.
		string hardwareLevelName = EscapeJavaScript(SystemInfo.processorType + "_" + SystemInfo.graphicsDeviceName);
		
		// send completion message
		string eventDesc = "'" + hardwareLevelName + "', 'Profiling', 'Completed', 1";
		ReportGoogleAnalytics(eventDesc);
	}
	
	/// <summary>
	/// Prepares a value for a single-quoted JavaScript literal. Backslashes are doubled first so
	/// the ones added before quotes are not doubled again, e.g. O'Neil becomes O\'Neil, and line
	/// breaks become spaces; null or empty values are returned unchanged.
	/// </summary>
	private static string EscapeJavaScript(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		
		return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", " ").Replace("\n", " ");
	}
	
	private void ReportGoogleAnalytics(string eventDescription)
	{
		// eventDescription is pasted in as the raw argument list after '_trackEvent', so callers
		// must quote and escape each string themselves.
		string eval = "try {     _gaq.push(['_trackEvent', "+ eventDescription + "]); } catch(e) {}";
		Application.ExternalEval(eval);
	}
	
	private void ChangeGoogleAnalyticsSessionTimeout(long timeout)
	{
		// send signature command to say the session is still OK to Google
		// set the new timeout
		string eval = "try {     _gaq.push(['_trackPageview']);     _gaq.push(['_setSessionCookieTimeout', " + timeout.ToString() + "]); } catch(e) {}";
		Application.ExternalEval(eval);
	}
	
	public void OnListLevels(string errorMsg, string[] levels)
	{
		// With only the command word, every profilable level is queued.
		if (_profilerArgs.Length <= ARGS_SIGNATURE)
		{
			// default behavior : profiling for all levels
			BuildListLevels(levels);
		}
		else 
		{
			if (_profilerArgs[ARGS_SIGNATURE].ToLower() == SIGNATURE_LEVEL)
			{
				// profiling from a specific starting level
				// /Profile bylevel startLevelName count
				// count is optional
				BuildListLevelsByStartLevel(levels);
			}
			else if (_profilerArgs[ARGS_SIGNATURE].ToLower() == SIGNATURE_INTERVAL)
			{
				// profiling on an interval
				// /Profile byinterval start stop
				// start is mandatory, stop is optional
				BuildListLevelsByInterval(levels);
			}
			else if (_profilerArgs[ARGS_SIGNATURE].ToLower() == SIGNATURE_CONTINUE)
			{
				// profiling for all levels after the current level
				// /Profiler continue off
				BuildListLevelsByContinue(levels);
			}
			else if (_profilerArgs[ARGS_SIGNATURE].ToLower() == SIGNATURE_PREFIX)
			{
				// profiling for all levels with a certain prefix
				// /Profiler byprefix string
				// /Profiler byprefix string lt
				BuildListLevelsByPrefix(levels);
			}
			else if (_profilerArgs[ARGS_SIGNATURE].ToLower() == SIGNATURE_PREFIX_CONTINUE)
			{
				// Takes the same substring and optional "lt" arguments as byprefix, but only from
				// levels after the current one.
				BuildListLevelsByPrefixContinue(levels);	
			}
		}
		
		// Unsubscribes after one reply so later level list replies do not append to _levelNames.
		GameGlobals.ExtLevelEditor.OnListLevels -= OnListLevels;
	}
	
	/// <summary>
	/// Keeps every profilable level in the order of the reply.
	/// </summary>
	public void BuildListLevels(string[] levels)
	{
		foreach (string name in levels)
		{
			if (IsProfilableLevel(name))
			{
				Debug.Log(name);
				_levelNames.Add(name);
			}
		}
	}
		
	/// <summary>
	/// Accepts two or three arguments after the command word: keyword, substring and an optional
	/// "lt". The match is a case-insensitive Contains anywhere in the name, so "cave" matches
	/// "DeepCave02".
	/// </summary>
	public void BuildListLevelsByPrefix(string[] levels)
	{
		if ((_profilerArgs.Length - 1 != 2) && (_profilerArgs.Length - 1 != 3))
		{
			Debug.Log("PROFILER ERROR : The arguments for a ByPrefix profiling are wrong!!! Args Count : " + (_profilerArgs.Length - 1));
			
			return;
		}
		
		// This flag still takes effect for the run, because it is only read once a level has
		// changed.
		if ((_profilerArgs.Length - 1 == 3) && (_profilerArgs[3].ToString().ToLower() == "lt"))
		{
			_isLoadingTimeSession = true;
			
			Debug.Log("PROFILER MESSAGE : It is a Loading Time Session");
		}
		
		foreach (string name in levels)
		{
			if (IsProfilableLevel(name))
			{
				{
					if (name.ToLower().Contains(_profilerArgs[2].ToString().ToLower()))
					{
						Debug.Log(name);
						_levelNames.Add(name);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Starts at the profilable level whose name equals GameFlow.LevelName, ignoring case. count is
	/// 0 on that level, so the current level is skipped and only later levels containing the
	/// substring are added; if the current level is not in the list, nothing is added.
	/// </summary>
	public void BuildListLevelsByPrefixContinue(string[] levels)
	{
		bool start = false;
		string hereLevelName = GameFlow.LevelName;
		int count = 0;
		
		if ((_profilerArgs.Length - 1 != 2) && (_profilerArgs.Length - 1 != 3))
		{
			Debug.Log("PROFILER ERROR : The arguments for a ByPrefix profiling are wrong!!! Args Count : " + (_profilerArgs.Length - 1));
			return;
		}
		
		if ((_profilerArgs.Length - 1 == 3) && (_profilerArgs[3].ToString().ToLower() == "lt"))
		{
			_isLoadingTimeSession = true;
			
			Debug.Log("PROFILER MESSAGE : It is a Loading Time Session");
		}
		
		foreach (string name in levels)
		{
			if (IsProfilableLevel(name))
			{
				if ((start == false) && (hereLevelName.ToLower() == name.ToLower()))
				{
					start = true;
					count = 0;
				}
				
				if ((start == true) && (count > 0))
				{
					{
						if (name.ToLower().Contains(_profilerArgs[2].ToString().ToLower()))
						{
							Debug.Log(name);
							_levelNames.Add(name);
						}
					}
				}
				count++;
			}
		}
	}
	
	/// <summary>
	/// offsetArg skips that many profilable levels after the current one: offset 0 starts at the
	/// next level, offset 2 at the third after it. Convert.ToInt32 throws FormatException on a
	/// non-numeric offset.
	/// </summary>
	public void BuildListLevelsByContinue(string[] levels)
	{
		bool start = false;
		int count = 0;
		int offsetArg = 0;
		string hereLevelName = GameFlow.LevelName;
		Debug.Log("Profiler StartLevel : " + hereLevelName);
		if (_profilerArgs.Length - 1 < 1)
		{
			Debug.Log("PROFILER ERROR : The arguments for a continuing profiling are wrong!!!");
			return;
		}
		
		if (_profilerArgs.Length - 1 >= 2)
		{
			offsetArg = System.Convert.ToInt32(_profilerArgs[2]);
		}
		
		foreach (string name in levels)
		{
			if (IsProfilableLevel(name))
			{
				if ((start == false) && (hereLevelName.ToLower() == name.ToLower()))
				{
					start = true;
					count = 0;
				}
				
				if ((start == true) && (count > offsetArg))
				{
					Debug.Log(name);
					_levelNames.Add(name);
				}
				
				count++;
			}
		}
	}
	
	/// <summary>
	/// Adds the profilable level named by args[2], ignoring case, and the levels after it, up to
	/// count in total; without a count, stopArg is levels.Length, so all remaining levels are
	/// added. E.g. bylevel Town 3 adds Town and the next two profilable levels.
	/// </summary>
	public void BuildListLevelsByStartLevel(string[] levels)
	{
		bool start = false;
		int count = 0;
		int stopArg = levels.Length;
		
		if (_profilerArgs.Length - 1 < ARGS_BYLEVEL_START_LEVEL_NAME)
		{
			Debug.Log("PROFILER ERROR : The arguments for a ByLevel profiling are wrong!!!");
			return;
		}
		
		if (_profilerArgs.Length - 1 >= ARGS_BYLEVEL_COUNT)
		{
			stopArg = System.Convert.ToInt32(_profilerArgs[ARGS_BYLEVEL_COUNT]);
		}
		
		foreach (string name in levels)
		{
			if (IsProfilableLevel(name))
			{
				// Only profilable levels can match the start name; if none matches, nothing is
				// added.
				if ((start == false) && (_profilerArgs[ARGS_BYLEVEL_START_LEVEL_NAME] != null) && (_profilerArgs[ARGS_BYLEVEL_START_LEVEL_NAME].ToLower() == name.ToLower()))
				{
					start = true;
					count = 0;
				}
				
				if ((start == true) && (count < stopArg))
				{
					Debug.Log(name);
					_levelNames.Add(name);
				}
				count++;
			}
		}
	}
	
	/// <summary>
	/// Selects by position among profilable levels only, over the half-open range [start, stop):
	/// start 2 and stop 5 add the third, fourth and fifth profilable levels.
	/// </summary>
	public void BuildListLevelsByInterval(string[] levels)
	{
		int count = 0;
		int startArg = 0;
		int stopArg = levels.Length;
		
		if (_profilerArgs.Length - 1 < ARGS_BYINTERVAL_START)
		{
			Debug.Log("PROFILER ERROR : The arguments for a ByInterval profiling are wrong!!!");
			return;
		}
		
		startArg = System.Convert.ToInt32(_profilerArgs[ARGS_BYINTERVAL_START]);
		if (_profilerArgs.Length - 1 >= ARGS_BYINTERVAL_STOP)
		{
			stopArg = System.Convert.ToInt32(_profilerArgs[ARGS_BYINTERVAL_STOP]);
		}
		
		foreach (string name in levels)
		{
			if (IsProfilableLevel(name))
			{
				if ((count >= startArg) && (count < stopArg))
				{
					Debug.Log(name);
					_levelNames.Add(name);
				}
				count++;
			}
		}
	}
	
	/// <summary>
	/// A name qualifies only when the prefab library holds a non-null asset for it and the world
	/// graph maps it to an id other than -1.
	/// </summary>
	private bool IsProfilableLevel(string levelName)
	{
		AssetInfo lAssetInfo = null;
		
		bool result =	GameFlow.SceneData.PrefabLibrary.AssetObjects.TryGetValue(levelName, out lAssetInfo);
		
		if ((result == true) && (lAssetInfo != null))
		{
			int levelId = GameFlow.WorldGraph.LevelIDFromName(levelName);
			
			if (levelId != -1)
			{
				return true;
			}
		}
		
		return false;
	}
	
	
	public bool IsProfiling()
	{
		if (_profilingState != ProfilingState.Idle)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// The next Update reports _levelNames[_currentLevel] as failed and goes on to the next level.
	/// </summary>
	public void ReportLevelError(GameError.ErrorData error)
	{
		_profilingState = ProfilingState.FailedLevelChange;
	}
	
	/// <summary>
	/// Each non-trigger BoxCollider's transform position is taken as its min corner and position
	/// plus size as its max corner; only x and y are kept. With no such colliders the bounds stay
	/// at the float extremes, and the first Move point already lies above _maxBB.y, so the level
	/// ends with no samples.
	/// </summary>
	private void CalculateBoundingBox()
	{
		// calculate BB from all box colliders in the map
		
		Object[] boxColliders = Object.FindObjectsOfType(typeof(BoxCollider));
			
		_minBB.x = float.MaxValue;
		_minBB.y = float.MaxValue;
			
		_maxBB.x = float.MinValue;
		_maxBB.y = float.MinValue;

		foreach (Object obj in boxColliders)
		{
			BoxCollider tc = (BoxCollider)obj;
			if (tc.isTrigger == false)
			{
				if (tc.transform.position.x < _minBB.x)
				{
					_minBB.x = tc.transform.position.x;
				}
				if (tc.transform.position.y < _minBB.y)
				{
					_minBB.y = tc.transform.position.y;
				}
				
				if ((tc.transform.position.x + tc.size.x) > _maxBB.x)
				{
					_maxBB.x = tc.transform.position.x + tc.size.x;
				}
				if ((tc.transform.position.y + tc.size.y) > _maxBB.y)
				{
					_maxBB.y = tc.transform.position.y + tc.size.y;
				}
			}
		}
	}
	
	/// <summary>
	/// Affects only the player's AvatarController physics; it does nothing when the player or the
	/// component is absent.
	/// </summary>
	private void DisableGravity()
	{
		if (GameFlow.Player != null)
		{
			AvatarController ac = GameFlow.Player.GetComponent<AvatarController>();
			if (ac)
			{
				ac.AvatarPhys.GravityFactor = 0.0f;
			}
		}
	}
	
	private void CreateClones(int nClone)
	{
		A2m.Server.CharacterLightData characterData = new A2m.Server.CharacterLightData();
		// TryGetValue leaves characterData null when the local user is not in the room's player
		// table, and that skips clone creation.
		GameFlow.RoomManager.Players.TryGetValue(GameGlobals.CharacterInfos.PlayerInfos.User.GetId(), out characterData);
	
		GameObject lHoldAvatar = null;
		
		// create some clone for visual profiling
		if (GameFlow.PlayerController != null && characterData != null)
		{	
			for (int i = 0; i < nClone; i++)
			{
				// Each clone starts at the player's position and rotation, wears the player's
				// customization and, when it has an Animation, plays the Idles01 clip.
				lHoldAvatar = (GameObject)Instantiate(GameFlow.PlayerController.AvatarVisualPrefab, GameFlow.Player.transform.position, GameFlow.Player.transform.rotation);
					
				if (lHoldAvatar != null)
				{
					// play an animation on the clone for more realistic result
					// remove if you don't want the anim on the clone
					Animation animation = lHoldAvatar.GetComponent<Animation>();
					if (animation)
					{
						animation.AddClip(GameFlow.AnimationBankManager.GetBankObject("Idles01"), "Idles01");
						animation.Play("Idles01");
					}
					
					// needed to build correct clone
					CustomAvatarController lCustom = lHoldAvatar.GetComponent<CustomAvatarController>();
					
					if (lCustom != null)
					{
						lCustom.SetCustomization(characterData, false);
					}
					
					_clones.Add(lHoldAvatar);
				}
			}
		}
	}
	
	/// <summary>
	/// MoveClones runs after each player move, so the clone grid stays anchored to the player's new
	/// position.
	/// </summary>
	private void MoveClones()
	{
		int moveX = 0;
		int moveY = 0;
		
		foreach (GameObject character in _clones)
		{
			Vector3 offset = new Vector3(moveX * CLONE_DELTAX, moveY * CLONE_DELTAY, 0.0f);
			
			character.transform.position = GameFlow.Player.transform.position + _cloneInitialOffset + offset;
			
			moveX++;
			if (moveX >= CLONE_MAX_COLUMN)
			{
				moveX = 0;
				moveY++;
			}
		}
	}
	
	private void DestroyClones()
	{
		while (_clones.Count > 0)
		{
			// Object.Destroy only schedules removal for the end of the frame; the list is emptied
			// at once, so the next level starts with no clones.
			Object.Destroy(_clones[0]);
			_clones.RemoveAt(0);
		}
		_clones.Clear();
	}
	
	// used to visualize the level bounding box for profiling
	private void OnDrawGizmos()
	{
		Gizmos.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		
		// Before the first CalculateBoundingBox both corners are (0, 0), so a flat box is drawn at
		// the origin.
		Vector3 center = new Vector3((_minBB.x + _maxBB.x) / 2, (_minBB.y + _maxBB.y) / 2, 0f);
		Vector3 size = new Vector3(_maxBB.x - _minBB.x, _maxBB.y - _minBB.y, 1.0f);
		
		Gizmos.DrawWireCube(center, size);
	}
}
