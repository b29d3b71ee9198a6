/*
 * Records which whole-number grid cells the player's avatar passes through, on two depth layers.
 * Each cell is tagged as reachable only by falling or as fully reachable. The cells are printed to
 * the Unity console when a level loads or the component is destroyed. Update fills the
 * dictionaries while readyToLog is set. LogRecordedData prints them and clears the flag, and
 * Update then reinitialises once a new avatar exists and no loading screen is shown. Death,
 * spawning and spawn-point teleports pause recording for a few frames.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AcessibilityPointLogger : MonoBehaviour
{
    // Header statics

    public static string LOG_HEADER = "(APL)";
    public static string ERROR_HEADER = "(ERR)";
    public static string LEVEL_HEADER = "LVL:";

    // Clearance statics
    public static byte TOTALLY_ACCESSIBLE = 2;
    public static byte FALL_ACCESSIBLE = 1;
    public static byte UNACCESSIBLE = 0;

    // Formats statics
    public static string HEADER_FORMAT = LOG_HEADER + "<" + AcessibilityPointLogger.LEVEL_HEADER + "{0}" + ">";
    public static string COORDINATE_FORMAT = "<{0},{1},{2},{3}>";

    // Log constants
    private const int maxCoordinatePerDebugRow = 15;

    // Behaviour constants
    private const float minimumVelocityToBeAcessible = -1.8f;     
    
    // Serializable
    public bool ScrapRecord;

    // Private attribues
    private Dictionary<Vector2, byte>[] accessiblePoint;
    private string levelName;
    private bool readyToLog;

    private Vector3 lastPosition;
    private Vector3 avatarPositionAtJump = Vector3.zero;

    /// <summary>
    /// Update decrements this once per skipped frame, so a value's position in the enum is the
    /// number of frames still to skip, and ok, at zero, means record.
    /// </summary>
    private enum SkipFrameStatus
    {
        ok,
        one,
        two,
        three,
        four,
        five,
        six
    }

    private InputController inputController;
    private StateMachine playerStateMachine;

    /// <summary>
    /// While set, every traversed cell is stored as TOTALLY_ACCESSIBLE whatever the fall test says.
    /// </summary>
    private bool conciderFallAsAccessible;
    private SkipFrameStatus skipFrame;

    public void Start()
    {
        Debug.Log("Starting NavMesh logging!");
        this.InitialiseRecordedData();
        GameFlow.AcessibilityPointLogger = this;
        GameFlow.OnLoadLevel += new GameFlow.OnLoadLevelHandler(this.OnLoadLevel);

    }

    /// <summary>
    /// Needs GameFlow.SlaveController and GameFlow.Player to exist; it replaces both dictionaries,
    /// so any cells not yet printed are dropped.
    /// </summary>
    private void InitialiseRecordedData()
    {
        this.levelName = GameFlow.LevelName;
        this.lastPosition = GameFlow.SlaveController.transform.position;
        this.inputController = GameFlow.Player.GetComponent<InputController>();
        this.playerStateMachine = GameFlow.Player.GetComponent<StateMachine>();

        this.accessiblePoint = new Dictionary<Vector2, byte>[2];
        for (int layerIndex = 0; layerIndex < 2; layerIndex++)
        {
            this.accessiblePoint[layerIndex] = new Dictionary<Vector2, byte>();
        }
        this.readyToLog = true;

        // Skip 2 frames for avatar warll and avatar jump
        this.skipFrame = SkipFrameStatus.two;
    }

    public void Update()
    {
        if (this.readyToLog)
        {

            Vector3 currentPosition = GameFlow.SlaveController.transform.position;

            // This resets every frame while health is zero, so recording resumes only after two
            // further live frames.
            if (GameFlow.SlaveController.Health == 0)
            {
                this.skipFrame = SkipFrameStatus.three;
            }

            // Player is spawning, skip the spawn location
            if (this.playerStateMachine.GetCurrentState().GetType() == typeof(StateSpawn))
            {
                this.skipFrame = SkipFrameStatus.six;
            }

            // lastPosition keeps following the avatar during skipped frames, so the first recorded
            // frame does not sweep a rectangle from the death or spawn point to the new position.
            if (this.skipFrame != SkipFrameStatus.ok)
            {
                this.skipFrame--;
                this.lastPosition = currentPosition;
                return;
            }

            // Cells with z below 5 go to dictionary 0, all others to dictionary 1.
            int layer = currentPosition.z < 5 ? 0 : 1;

            // Upward velocity above 1 starts jump mode and stores the take-off point that ends it.
            if (!this.conciderFallAsAccessible && GameFlow.SlaveController.AvatarPhys.VelocityY > 1.0f)
            {
                this.conciderFallAsAccessible = true;
                this.avatarPositionAtJump = currentPosition;
            }

            int iStart = (int)this.lastPosition.x;
            int jStart = (int)this.lastPosition.y;
            int iEnd = (int)currentPosition.x;
            int jEnd = (int)currentPosition.y;

            // Both loops walk inclusively from the truncated last position to the truncated
            // current one, in either direction, and cover the whole bounding rectangle rather than
            // the path. For example, from (2.7, 5.1) to (4.2, 4.9) they mark x 2..4 by y 5..4, six
            // cells. When start equals end the step is -1 and the loop runs once.
            for (int i = iStart; i != iEnd + (iEnd > iStart ? 1 : -1); i += (iEnd > iStart ? 1 : -1))
            {
                for (int j = jStart; j != jEnd + (jEnd > jStart ? 1 : -1); j += (jEnd > jStart ? 1 : -1))
                {

                    Vector2 position = new Vector2(i, j);

                    bool currentPositionFallAcessible = !GameFlow.SlaveController.AvatarPhys.IsOnGround &&                           // Can go everywhere is avatar is grounded
                                                        !GameFlow.SlaveController.IsUnderwater() &&                                 // Can go everywhere is avatar is palying underwater
                                                        (GameFlow.SlaveController.AvatarPhys.VelocityY < minimumVelocityToBeAcessible || 
                                                         GameFlow.SlaveController.IsSuperStomping());                               // Can go everywhere is avatar is falling and avatar is not superstomping

                    bool existingPositionIsTotallyAcessible = this.accessiblePoint[layer].ContainsKey(position) &&
                                                              this.accessiblePoint[layer][position] == AcessibilityPointLogger.TOTALLY_ACCESSIBLE;


                    // Overide fall clearance on the current position if the position has already been recorded
                    // By a totally clearance. Else, update the record with a fall clearance. We do not have
                    // to overide totally accessible flags with a falling status.
                    if (!existingPositionIsTotallyAcessible && currentPositionFallAcessible && !this.conciderFallAsAccessible)
                    {
                        this.accessiblePoint[layer][position] = AcessibilityPointLogger.FALL_ACCESSIBLE;
                    }
                    else
                    {
                        // Reached when the cell already holds 2, when the move is not fall-only,
                        // or when jump mode is on, so a cell first stored as 1 is raised to 2 the
                        // next time it is crossed this way.
                        this.accessiblePoint[layer][position] = AcessibilityPointLogger.TOTALLY_ACCESSIBLE;
                    }
                }
            }

            // Jump mode ends on landing or once the avatar drops below its take-off height; this
            // frame's cells were already stored while it was on.
            if (this.conciderFallAsAccessible)
            {
                if (GameFlow.SlaveController.AvatarPhys.IsOnGround ||
                    currentPosition.y < avatarPositionAtJump.y)
                {
                    this.conciderFallAsAccessible = false;
                }
            }

            this.lastPosition = currentPosition;

            // This runs after this frame's cells were stored, so they are discarded too, and the
            // six-frame skip keeps the teleport jump out of the record.
            if(this.inputController.HasBeenPressed("NextSpawnPoint") ||
                this.inputController.HasBeenPressed("PrevSpawnPoint") ||
                this.ScrapRecord)
            {
                this.ScrapRecord = false;
                for (int layerIndex = 0; layerIndex < 2; layerIndex++)
                {
                    this.accessiblePoint[layerIndex].Clear();
                }
                this.skipFrame = SkipFrameStatus.six;
                Debug.LogWarning(AcessibilityPointLogger.LOG_HEADER + AcessibilityPointLogger.ERROR_HEADER + "Be aware that you just teleported yourself, and by doing that, you destroyed your record for this map. ::");
            }
        }
        else if (GameFlow.Slave != null && !GameFlow.IsLoadingScreenEnable())
        {
            // Picks up the new level name and avatar after LogRecordedData has stopped recording.
            this.InitialiseRecordedData();
        }
    }

    public void OnLoadLevel(string levelname)
    {
        this.LogRecordedData();
    }

    public void OnDestroy()
    {
        this.LogRecordedData();
        GameFlow.OnLoadLevel -= new GameFlow.OnLoadLevelHandler(this.OnLoadLevel);
    }

    private void LogRecordedData()
    {

        // Clearing the flag stops Update from adding cells until it reinitialises.
        this.readyToLog = false;

        string header = string.Format(AcessibilityPointLogger.HEADER_FORMAT, this.levelName);
        Debug.Log(header);

        StringBuilder debugLine = new StringBuilder();
        debugLine.Append(AcessibilityPointLogger.LOG_HEADER);

        for (byte layerIndex = 0; layerIndex < 2; layerIndex++)
        {
            // Counter for the maximum accessible point reprensetation
            // on a debug log row
            int coordinateCounter = 0;

            foreach (KeyValuePair<Vector2, byte> accessiblePoint in this.accessiblePoint[layerIndex])
            {
                debugLine.Append(string.Format(AcessibilityPointLogger.COORDINATE_FORMAT, layerIndex, accessiblePoint.Key.x, accessiblePoint.Key.y, accessiblePoint.Value));
                coordinateCounter++;

                // A row is flushed once the counter exceeds maxCoordinatePerDebugRow; with 15, the
                // sixteenth coordinate triggers it, so full rows hold 16 entries.
                if (coordinateCounter > AcessibilityPointLogger.maxCoordinatePerDebugRow)
                {
                    // Limitter for the maximum data we can write on one row of the unity debug
                    coordinateCounter = 0;
                    Debug.Log(debugLine.ToString());
                    debugLine.Remove(0, debugLine.Length);
                    debugLine.Append(AcessibilityPointLogger.LOG_HEADER);
                }
            }

            // A row holding only the header has nothing to print; flushing per layer means no row
            // mixes both layers.
            if (debugLine.Length != AcessibilityPointLogger.LOG_HEADER.Length)
            {
                Debug.Log(debugLine.ToString());
                debugLine.Remove(0, debugLine.Length);
                debugLine.Append(AcessibilityPointLogger.LOG_HEADER);
            }
        }
    }
}
