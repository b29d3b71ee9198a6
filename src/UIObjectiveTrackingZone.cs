/*
 * Drives the quest HUD strip and a 3D compass arrow, parented to the scene camera, that points the
 * player toward the current quest objective. Objectives arrive through NewObjective, QuestComplete
 * or PlayerInstantiated. FetchObjectiveTarget then picks the nearest level that holds one and
 * registers candidate scene objects in _trackingObjectsInScene, or it targets a portal when the
 * objective is in another level. Every frame Update checks whether the target is still valid,
 * looks for a closer one, may route through nav-mesh path objects, writes the distance meter, and
 * runs the arrow state machine (spin, near-enough pulse, bridge hints). WantedObject is the
 * objective itself; TrackingObject is what the arrow aims at, which may be a path object or a
 * portal. Arrow logic stays idle until PlayerInstantiated has found the camera children.
 */
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

/// <summary>
/// This script displays helpful information at the bottom of the screen during a quest.
/// Looking at this script in Unity is usually useless unless you want to see how the information is structured.
/// </summary>
[AddComponentMenu("UI/HUD/Windows/Others/UIObjectiveTrackingZone")]
public class UIObjectiveTrackingZone : MonoBehaviour, IInspectable
{
    //The list of info we get from the XMLs
    private List<QuestObjective> _currentObjectives = new List<QuestObjective>();
    //The level in which we are currently looking in (name)
    private string _lookingIn = string.Empty;
    /// <summary>
    /// Local x and y that ReinitialiseNearEnoughState puts the arrow back to; the z value is not
    /// applied there.
    /// </summary>
    private Vector3 COMPASS_DEFAULT_POS = new Vector3(0f, 0.965f, 3f);
    /// <summary>
    /// Full arrow scale. The near-enough pulse grows to this and shrinks to this times
    /// MAXIMUM_ARROW_SCALE, which is 0.35 × 0.4 = 0.14 per axis with the default values.
    /// </summary>
    private Vector3 COMPASS_DEFAULT_SCALE = new Vector3(0.35f, 0.35f, 0.35f);
    public GameObject TrackingPrefab = null;
    //The list of all the objects in the entire scene that we should consider tracking. points to the objective they cater 
    private Dictionary<GameObject, QuestObjective> _trackingObjectsInScene = new Dictionary<GameObject, QuestObjective>();
    /// <summary>
    /// track if the quest is completed or not
    /// </summary>
    private bool _questCompleted = false;
    //Necessary to force an "objective check" when we want to refresh the object we need to follow
    private bool _forceCheckPosition = false;
    /// <summary>
    /// Compared with the whole-metre meter distance, which is truncated to an int first. A real
    /// distance of 1.9 m becomes 1 and counts as near; 2.0 m becomes 2 and does not. When Update
    /// did not measure a distance this frame, the value stays int.MinValue and passes every &lt;=
    /// or &lt; test against this constant.
    /// </summary>
    private const float MAXIMUM_DISTANCE_TO_BE_NEAR_ENOUGH = 1f;

    /// <summary>
    /// Swapped onto the meter label's background in the bridge-side state; NEAR_OBJECTIVE_IMAGE is
    /// used in the NearEnough state. The background is cleared at the start of each state
    /// evaluation.
    /// </summary>
    public Texture2D NEAR_BRIDGE_IMAGE = null;
    public Texture2D NEAR_OBJECTIVE_IMAGE = null;

    /// <summary>
    /// Icons placed on _objectiveInspector. The first is used while the quest is in progress, the
    /// second once it can be turned in or has been completed.
    /// </summary>
    public Texture2D INSPECT_OBJECTIVE_IN_PROGRESS = null;
    public Texture2D INSPECT_OBJECTIVE_DONE = null;

    /// <summary>
    /// Index 0 is the background for the collapsed layout ("1" in ResizeCurrentObjectiveLabel) and
    /// index 1 for the other layout, so the array needs at least two entries.
    /// </summary>
    [SerializeField]
    private Texture2D[] _currentObjectiveBackgrounds = null;
    [SerializeField]
    private Texture2D[] _toggleSizeButtonHoverBackground = null;
    /// <summary>
    /// The UIContainer on this GameObject. Its display flag decides whether HideTracking acts and
    /// whether Update resets tracking when no objectives are left.
    /// </summary>
    private UIContainer _objectiveTrackerZone = null;

    /// <summary>
    /// Found by child name in Awake; the bridge label and background are hidden at the start of
    /// every state evaluation and shown again only in the bridge-side state.
    /// </summary>
    private UILabel _meterLabel = null;
    private UILabel _crossBridgeLabel = null;
    private UILabel _crossBridgeBackground = null;

    private UILabel _currentObjectiveBackgroundLabel = null;
    private UILabel _currentObjectiveCheckbox = null;
    private UILabel _currentObjectiveLabel = null;
    /// <summary>
    /// Lives on the same child as the objective background label; its InspectIcon is switched
    /// between in-progress, done and null as the quest changes.
    /// </summary>
    private UIInspector _objectiveInspector = null;
    private UILabel _currentObjectiveTitleLabel = null;
    /// <summary>
    /// Its click message is set by SetGotoDestination to the method name TravelToGameObjectInLevel,
    /// with data in the form "levelId|goId".
    /// </summary>
    private UIButton _goToQuestObjectiveButton = null;

    /// <summary>
    /// The "ObjectiveTracker" child of the scene camera, found in PlayerInstantiated. While it is
    /// null, Update and FetchObjectiveTarget skip all compass work.
    /// </summary>
    private GameObject _objectiveArrow = null;
    /// <summary>
    /// The "CompasMeter" child of the scene camera. Update moves its local z to compensate for
    /// changes in field of view.
    /// </summary>
    private GameObject _distancMeterRenderer = null;

    private SkinnedMeshRenderer _objectiveArrowRenderer = null;
    private MeshRenderer _objectiveDistancMeterRenderer = null;
    private Collider _trackingObjectCollider = null;
    /// <summary>
    /// The "PlanePointerJoint" child of the arrow. It is rotated toward a point in the screen
    /// plane, and its z Euler angle is then zeroed.
    /// </summary>
    private GameObject _planeTrackingJoint = null;

    /// <summary>
    /// Cached by extractComponents and FindObjectByPrefabName. Update uses them to decide whether
    /// the tracked object has been collected or killed; a null entry counts as "still valid".
    /// </summary>
    private CollectibleController _trackingObjectCollectController = null;
    private InterObjStatus _wantedObjectHealthStatus = null;

    /// <summary>
    /// Cached for WantedObject. LookForCloserTarget reads these to tell whether the current
    /// objective is still collectable or alive before it moves away from it.
    /// </summary>
    private CollectibleController _wantedObjectCollectController = null;
    private InterObjStatus _trackingObjectHealthStatus = null;

    /// <summary>
    /// _temporaryQuestInfo keeps the quest to hand back to UpdateQuestInfo once another quest,
    /// shown by TempQuestInfo, has stayed on screen for three seconds.
    /// </summary>
    private QuestStatus _currentQuestInfo = null, _temporaryQuestInfo = null;
    /// <summary>
    /// Camera field of view captured when the player is instantiated; it is the reference for the
    /// meter's FOV compensation.
    /// </summary>
    private float _initialFOV = 0f;

    public Texture[] failableTextureList = null;
    /// <summary>
    /// Time of the last objective or quest change. Update waits until three seconds have passed
    /// since then before it swaps quest text or fades the title.
    /// </summary>
    private float _lastCompletedObjectiveTime = 0f;
    /// <summary>
    /// _docked is set by SetTransition and _hidden by HideTracking. Either one stops the compass
    /// from being drawn through CanDisplayCompassAtScreen.
    /// </summary>
    private bool _docked = false, _hidden = false;
    /// <summary>
    /// Cleared by HideAllTracking(true). UpdateQuestInfo shows the title, objective text and
    /// background only while it is true.
    /// </summary>
    private bool _absShouldDisplayQuestDesc = true;

    /// <summary>
    /// Master visibility switch. Each show decision below is ANDed with it, so a false value keeps
    /// the compass and meter off whatever else is requested.
    /// </summary>
    private bool _canDisplayOnScreen = true;

    /// <summary>
    /// Compass UI element
    /// </summary>
    private List<UILabel> _compassPart = new List<UILabel>();

    /// <summary>
    /// Description UI element
    /// </summary>
    private List<UILabel> _objectDescriptionPart = new List<UILabel>();


    /// <summary>
    /// States of the arrow machine in Update. HasBeenSet means the arrow is spinning after a target
    /// change. NearEnough pulses the arrow. CrossingBridge and the two OnBridgeSide values hide it
    /// or show the cross-bridge hint.
    /// </summary>
    public enum PossibleArrowState
    {
        Disappeared,
        OnTracking,
        NearEnough,
        CrossingBridge,
        OnBridgeSide_Back,
        OnBridgeSide_Front,
        HasBeenSet
    }



    /// <summary>
    /// Setting this takes effect on the next Update or on the next hide or show call; the setter
    /// itself does not redraw anything.
    /// </summary>
    public bool CanDisplayOnScreen
    {
        get { return _canDisplayOnScreen; }
        set { _canDisplayOnScreen = value; }
    }




    /// <summary>
    /// When false, Update stops calling PointArrowOnTarget. The bridge states and the spin clear
    /// it, and it is set back to true every time the state machine re-evaluates.
    /// </summary>
    private bool _shouldKeepTracking = true;

    /// <summary>
    /// Current arrow state, written mainly by the state machine in Update and by SetTrackerOn when
    /// a spin starts.
    /// </summary>
    public PossibleArrowState State = PossibleArrowState.Disappeared;
    /// <summary>
    /// TrackingObject is what the arrow aims at. It can be a nav-mesh path object or a portal
    /// rather than the objective.
    /// </summary>
    public GameObject TrackingObject = null;
    /// <summary>
    /// WantedObject is the objective target chosen by SetTrackerOn when pathUpdate is false; path
    /// updates leave it unchanged.
    /// </summary>
    public GameObject WantedObject = null;
    /// <summary>
    /// True when "near enough" uses the meter distance. extractComponents sets it false when the
    /// wanted object has a trigger collider or InteractionKeyTrigger components; the test then
    /// becomes a bounds overlap with the character controller.
    /// </summary>
    private bool _basedOnDistance = true;

    private Vector3 _minimumArrowScale = Vector3.zero;
    /// <summary>
    /// Spin tuning. Turn n runs at INITIAL_REVOLUTION_SPEED − n × SPEED_DECREASE_PER_TURN degrees
    /// per second, so with the defaults turn 0 runs at 1440 °/s and turn 5 at 440 °/s. The spin
    /// ends after turn MAXIMUM_ARROW_TURN_ON_SET once the angle passes the target angle.
    /// </summary>
    public int MAXIMUM_ARROW_TURN_ON_SET = 5;
    public float INITIAL_REVOLUTION_SPEED = 1440f;
    public float SPEED_DECREASE_PER_TURN = 200f;
    /// <summary>
    /// Maximum distance the arrow is pushed toward the target direction while it is fully shrunk in
    /// the NearEnough pulse.
    /// </summary>
    public float MOVEMENT_AMPLITUDE_WHEN_SCALING = 0.15f;


    /// <summary>
    /// MAXIMUM_ARROW_SCALE is the fraction of the default scale reached at the bottom of the pulse;
    /// ARROW_SCALE_FACTOR is the scale change per second on each axis.
    /// </summary>
    public float MAXIMUM_ARROW_SCALE = 0.4f;
    public float ARROW_SCALE_FACTOR = 0.4f;


    /// <summary>
    /// Direction of the near-enough pulse. It flips at each end and is reset to "growing" on entry
    /// to NearEnough.
    /// </summary>
    private bool _arrowIsScalingDown = false;
    /// <summary>
    /// Number of full revolutions completed in the current spin; SetTrackerOn sets it back to 0
    /// when a spin starts.
    /// </summary>
    private int _arrowTurns = 0;

    /// <summary>
    /// Angles in degrees, counter-clockwise from screen right, in the range 0 to 360: a target
    /// straight above is 90 and one straight below is 270. _currentArrowAngle is the spinning angle
    /// and _finalArrowAngle the direction to the target.
    /// </summary>
    private float _currentArrowAngle = 0f;
    private float _finalArrowAngle = 0f;
    /// <summary>
    /// Last non-null target and its collider. Because they are only updated when the current target
    /// is non-null, clearing to null and then picking the same object again does not count as a
    /// change.
    /// </summary>
    private GameObject _oldTracking = null;
    private Collider _oldCollider = null;

    /// <summary>
    /// _shouldSpinOnNextSet forces the next SetTrackerOn to spin. _spinHasBeenCanceledOnce makes
    /// ShouldTriggerSpin skip its first call.
    /// </summary>
    private bool _shouldSpinOnNextSet = false;
    private bool _spinHasBeenCanceledOnce = false;


    public bool QuestCompleted
    {
        get { return _questCompleted; }
    }

    public string ObjectiveLevelName
    {
        get { return _lookingIn; }
    }

    public UIContainer ObjectiveTrackerZone
    {
        get { return _objectiveTrackerZone; }
    }

    public UILabel MeterLabel
    {
        get { return _meterLabel; }
    }

    public GameObject DistancMeterRenderer
    {
        get { return _distancMeterRenderer; }
    }

    /// <summary>
    /// Resolves child labels by exact name. A missing child makes FindChild return null and the
    /// chained GetComponent call throws, so the hierarchy names must match.
    /// </summary>
    void Awake()
    {
        _meterLabel = transform.FindChild("ObjectiveDistanceMeter").GetComponent<UILabel>();
        _crossBridgeLabel = transform.FindChild("CrossBridgeLabel").GetComponent<UILabel>();
        _crossBridgeBackground = transform.FindChild("CrossBridgeBackground").GetComponent<UILabel>();
        _currentObjectiveBackgroundLabel = transform.FindChild("CurrentObjectiveLabel").GetComponent<UILabel>();
        _currentObjectiveCheckbox = transform.FindChild("CheckBox").GetComponent<UILabel>();
        _currentObjectiveLabel = transform.FindChild("Objective").GetComponent<UILabel>();
        _objectiveInspector = transform.FindChild("CurrentObjectiveLabel").GetComponent<UIInspector>();
        _currentObjectiveTitleLabel = transform.FindChild("QuestTitle").GetComponent<UILabel>();
        _goToQuestObjectiveButton = transform.FindChild("GoToQuestObjectiveButton").GetComponent<UIButton>();

        _objectiveTrackerZone = GetComponent<UIContainer>();

        // The compass labels (bridge background, bridge label, meter), which DisplayCompassPart
        // shows or hides together.
        _compassPart.Add(_objectiveTrackerZone.transform.FindChild("CrossBridgeBackground").gameObject.GetComponent<UILabel>());
        _compassPart.Add(_objectiveTrackerZone.transform.FindChild("CrossBridgeLabel").gameObject.GetComponent<UILabel>());
        _compassPart.Add(_objectiveTrackerZone.transform.FindChild("ObjectiveDistanceMeter").gameObject.GetComponent<UILabel>());

        // The description labels, which HideDescriptionElement toggles as a group.
        _objectDescriptionPart.Add(_objectiveTrackerZone.transform.FindChild("CurrentObjectiveLabel").gameObject.GetComponent<UILabel>());
        _objectDescriptionPart.Add(_objectiveTrackerZone.transform.FindChild("CheckBox").gameObject.GetComponent<UILabel>());
        _objectDescriptionPart.Add(_objectiveTrackerZone.transform.FindChild("Objective").gameObject.GetComponent<UILabel>());
        _objectDescriptionPart.Add(_objectiveTrackerZone.transform.FindChild("CurrentObjectiveLabel").gameObject.GetComponent<UILabel>());
        _objectDescriptionPart.Add(_objectiveTrackerZone.transform.FindChild("QuestTitle").gameObject.GetComponent<UILabel>());
    }

    /// <summary>
    /// OnLoadLevel is removed before it is added so this instance holds only one subscription to
    /// it.
    /// </summary>
    void Start()
    {
        GameFlow.PlayerInstantiated += PlayerInstantiated;

        GameFlow.OnLoadLevel -= OnLoadLevel;
        GameFlow.OnLoadLevel += OnLoadLevel;
    }

    private float _lastFOV = -1f;
    /// <summary>
    /// Player position at the last closer-target scan; LookForCloserTarget scans again only after
    /// the player has moved more than 3 m from it, unless a scan is forced.
    /// </summary>
    private Vector3 _lastCheckPosition = Vector3.zero;

    /// <summary>
    /// Local position of the distance meter when the player was instantiated. It is the base for
    /// the FOV-scaled z and for the arrow offset in the NearEnough pulse.
    /// </summary>
    private Vector3 _initialOffset = Vector3.zero;
    private Vector3 _initialArrowOffset = Vector3.zero;

    /// <summary>
    /// Maps prefab names to the objective that wants them, so NewObjectInScene can add objects
    /// spawned later as candidates.
    /// </summary>
    private Dictionary<string, QuestObjective> _trackingPrefabInScene = new Dictionary<string, QuestObjective>();

    private bool _questTitleMustFade = false;
    /// <summary>
    /// Starts a 0.5 s transition on the quest title. The flag makes Update run the transition with
    /// the opposite argument over 2.5 s once three seconds have passed since the last objective
    /// change.
    /// </summary>
    public void StartQuestTitleFade()
    {
        _questTitleMustFade = true;
        UITransitionHandler transition = _currentObjectiveTitleLabel.GetComponent<UITransitionHandler>();
        transition.Duration = .5f;
        transition.SetTransition(true);
    }

    /// <summary>
    /// Per-frame order: quest text and title fade first, then target validation and re-targeting,
    /// then meter FOV compensation, then the arrow state machine and its animation. The state
    /// machine reads the distance measured earlier in the same frame.
    /// </summary>
    void Update()
    {
        //Update text and spin
        var distance = int.MinValue;
        // Inside the three-second window after an objective change, the text shown by
        // NewObjective, QuestComplete or TempQuestInfo is left alone.
        if (Time.time - _lastCompletedObjectiveTime > 3f)
        {
            /// Out of the alert zone, update to new Objective 
            if (_temporaryQuestInfo != null)
            {
                // The saved quest is passed to UpdateQuestInfo only if the quest manager still
                // lists it, and the window restarts. The saved quest is dropped either way.
                if (GameFlow.QuestManager.QuestsList.ContainsKey(_temporaryQuestInfo.Id))
                {
                    UpdateQuestInfo(_temporaryQuestInfo);
                    _lastCompletedObjectiveTime = Time.time;
                }

                _temporaryQuestInfo = null;
            }
            else if (_updateObjectiveTextNeeded)
            {
                UpdateTrackedObjectiveText();
                _updateObjectiveTextNeeded = false;
            }

            if (_questTitleMustFade)
            {
                _questTitleMustFade = false;
                UITransitionHandler transition = _currentObjectiveTitleLabel.GetComponent<UITransitionHandler>();
                transition.Duration = 2.5f;
                transition.ResetTransition();
                transition.SetTransition(false);
            }
        }



        if ((GameFlow.Player != null) && (_objectiveArrow != null))
        {
            //Update the tracking objective if its position changed or the objective seems to have disappeared (for boss hunts)
            if (TrackingObject != null)
            {
                // In phase2 compass mode the nav mesh is given the current target every frame so
                // its path stays in step with re-targeting.
                if (GameFlow.NavMesh.CurrentCompassMode == NavMesh.CompassMode.phase2)
                {
                    GameFlow.NavMesh.TargetToTrack = TrackingObject;
                }

                // Direction from the arrow to the target projected onto the x-y plane.
                // Vector2.Angle is unsigned, so the cross product's z (which equals −dir.y) picks
                // the lower half. For dir (−0.7, −0.7) the angle is 135, z is 0.7 > 0, and the
                // result is 360 − 135 = 225.
                Vector3 origine1 = GetTargetingPosition(TrackingObject, _trackingObjectCollider);
                Vector3 dir1 = Vector3.Normalize(origine1 - _objectiveArrow.transform.position);
                Vector2 dir = new Vector2(dir1.x, dir1.y);
                Vector3 crossPoint = Vector3.Cross(dir, Vector2.right);

                _finalArrowAngle = Vector2.Angle(dir, Vector2.right);

                if (crossPoint.z > 0)
                {
                    _finalArrowAngle = 360 - _finalArrowAngle;
                }
            }

            if (_currentObjectives.Count > 0)
            {
                bool trackingStillValid = false;

                if (TrackingObject != null)
                {
                    // The target stays valid unless it has a collectible component in the
                    // Collected state or a status component that reports Dead.
                    if ((_trackingObjectCollectController == null || (_trackingObjectCollectController.State != CollectibleController.CollectibleState.Collected)) &&
                        ((_trackingObjectHealthStatus == null) || !_trackingObjectHealthStatus.Dead()))
                    {
                        trackingStillValid = true;
                        LookForCloserTarget();

                        if (_meterLabel != null)
                        {
                            if (_canDisplayOnScreen)
                            {
                                // Holds the tracked object's position, shifted on x only by its
                                // collider's local centre so the meter measures to the collider
                                // rather than the pivot.
                                var playerPos = TrackingObject.transform.position;
                                var centerPos = Vector3.zero;
                                BoxCollider boxCollider = _trackingObjectCollider as BoxCollider;
                                SphereCollider sphereCollider = _trackingObjectCollider as SphereCollider;
                                CapsuleCollider capsuleCollider = _trackingObjectCollider as CapsuleCollider;

                                if (boxCollider != null)
                                {
                                    centerPos = boxCollider.center;
                                }

                                if (sphereCollider != null)
                                {
                                    centerPos = sphereCollider.center;
                                }

                                if (capsuleCollider != null)
                                {
                                    centerPos = capsuleCollider.center;
                                }

                                if (_trackingObjectCollider != null)
                                {
                                    playerPos = new Vector3(playerPos.x - centerPos.x, playerPos.y, playerPos.z);
                                }

                                // Truncated to whole metres and capped at 999, so 1234.7 m shows
                                // as "999m" and 0.6 m as "0m".
                                distance = (int)Vector3.Distance(GameFlow.Player.transform.position, playerPos);

                                distance = Mathf.Min(distance, 999);

                                _meterLabel.SetText(distance.ToString() + "m");
                            }
                            else
                            {
                                _meterLabel.SetText(string.Empty);
                            }
                        }

                        //updating the arrow rotation
                        if ((_objectiveArrow != null) && _shouldKeepTracking && CanDisplayCompassAtScreen())
                        {
                            if (!_objectiveArrowRenderer.enabled)
                            {
                                _objectiveArrowRenderer.enabled = true;
                            }

                            if (!_objectiveDistancMeterRenderer.enabled)
                            {
                                _objectiveDistancMeterRenderer.enabled = true;
                            }

                            PointArrowOnTarget();
                        }
                    }
                }

                // The target became invalid or none was set: force a scan, clear both objects, and
                // let LookForCloserTarget pick any remaining candidate. If nothing is found,
                // everything is reset and hidden.
                if (!trackingStillValid)
                {
                    _forceCheckPosition = true;


                    //Nothing has been found, so tracking will be set to null, until a next compatible object is found	
                    SetTrackerOn(null, false);
                    LookForCloserTarget();

                    if (TrackingObject == null)
                    {
                        ResetTracking();
                    }
                }
            }
            else
            {
                // No objectives remain but the zone is still shown, so tracking is reset to hide
                // the compass.
                if (_objectiveTrackerZone.GetDisplay())
                {
                    ResetTracking();
                }
            }





            //After having the needed information, we can do the calculations to see where we have to point the arrow.
            if (GameFlow.NavMesh.NewCompassActive && ShouldTrackPath())
            {
                GameObject tracked = GameFlow.NavMesh.PathToTarget(WantedObject);
                if (tracked != null)
                {
                    if (tracked != TrackingObject)
                    {
                        SetTrackerOn(tracked, true);
                    }
                }

            }
            else
            {
                //Update the compass tracking object accordingly
                if (InSameNodeAsTarget(WantedObject))
                {
                    if (WantedObject != TrackingObject)
                    {
                        SetTrackerOn(WantedObject, true);
                    }
                }
            }


            UpdateQuestInfo(_currentQuestInfo);
        }




        if ((_distancMeterRenderer != null) && (GameFlow.CameraManager != null) && (GameFlow.CameraManager.GetFollowCam() != null)
            && (GameFlow.CameraManager.GetFollowCam().Camera != null))
        {
            //Update the compass position according to the field of view of the camera
            if (_lastFOV != GameFlow.CameraManager.GetFollowCam().Camera.fov)
            {
                var offset = _initialOffset.z * (Mathf.Tan((_initialFOV * Mathf.Deg2Rad) * 0.5f) / Mathf.Tan((GameFlow.CameraManager.GetFollowCam().Camera.fov * Mathf.Deg2Rad) * 0.5f));
                _distancMeterRenderer.transform.localPosition = new Vector3(_initialOffset.x, _initialOffset.y, offset);
            }
        }



        if ((_objectiveArrow != null) && (_distancMeterRenderer != null))
        {
            //Update the arrow position to make it not go behind the distance meter
            _objectiveArrow.transform.localPosition = new Vector3(_objectiveArrow.transform.localPosition.x, _objectiveArrow.transform.localPosition.y, _distancMeterRenderer.transform.localPosition.z - 0.1f);
        }


        // The state machine runs only with the new compass. The bridge hint and the near
        // background are cleared first, and the branches below turn them back on.
        if (GameFlow.NavMesh.NewCompassActive && _objectiveArrow != null)
        {
            PossibleArrowState lastState = this.State;
            _crossBridgeLabel.SetDisplay(false);
            _crossBridgeBackground.SetDisplay(false);
            _meterLabel.ChangeNormalBackground(null);

            // States are re-evaluated unless a spin is running. A spin ends once more than
            // MAXIMUM_ARROW_TURN_ON_SET turns are done and the angle has passed the target, or
            // unconditionally after one more turn: with the default 5, at 6 turns past the target,
            // or at 7 turns.
            if (State != PossibleArrowState.HasBeenSet || ((_arrowTurns > MAXIMUM_ARROW_TURN_ON_SET) && _currentArrowAngle > _finalArrowAngle) || _arrowTurns > (MAXIMUM_ARROW_TURN_ON_SET + 1))
            {
                _shouldKeepTracking = true;

                var portalController = (TrackingObject != null) ? TrackingObject.GetComponent<PortalController>() : null;
                bool isTargetingPortal = (portalController != null);

                // Portals always use the plain distance test, even when CanBeConcideredNearEnough
                // would use trigger overlap.
                if (CanBeConcideredNearEnough(distance) || (isTargetingPortal && distance <= MAXIMUM_DISTANCE_TO_BE_NEAR_ENOUGH))
                {
                    _objectiveArrowRenderer.enabled = CanDisplayCompassAtScreen();
                    _objectiveDistancMeterRenderer.enabled = CanDisplayCompassAtScreen();
                    if (State != PossibleArrowState.NearEnough)
                    {
                        _arrowIsScalingDown = false;
                    }
                    State = PossibleArrowState.NearEnough;
                    if (_canDisplayOnScreen)
                    {
                        _meterLabel.ChangeNormalBackground(NEAR_OBJECTIVE_IMAGE);
                    }
                    _meterLabel.Content.text = string.Empty;
                }
                else if ((GameFlow.PlayerStatus != null) && GameFlow.PlayerStatus.CrossingBridge)
                {
                    _objectiveArrowRenderer.enabled = false;
                    _objectiveDistancMeterRenderer.enabled = false;
                    State = PossibleArrowState.CrossingBridge;
                    _shouldKeepTracking = false;
                    _meterLabel.Content.text = string.Empty;

                }
                else if ((WantedObject != TrackingObject) && distance < MAXIMUM_DISTANCE_TO_BE_NEAR_ENOUGH)
                {
                    if (GameFlow.Player != null)
                    {
                        var playerPosition = GameFlow.Player.transform.position;
                        if (playerPosition.z > 10)
                        {
                            State = PossibleArrowState.OnBridgeSide_Back;
                        }
                        else
                        {
                            State = PossibleArrowState.OnBridgeSide_Front;
                        }
                    }
                    else
                    {
                        State = PossibleArrowState.OnBridgeSide_Front;
                    }

                    _meterLabel.Content.text = string.Empty;

                    if (_canDisplayOnScreen)
                    {
                        _meterLabel.ChangeNormalBackground(NEAR_BRIDGE_IMAGE);
                        _crossBridgeLabel.SetDisplay(true);
                        _crossBridgeBackground.SetDisplay(true);
                        _objectiveArrowRenderer.enabled = false;
                    }
                    _shouldKeepTracking = false;
                }
                else if (TrackingObject == null)
                {
                    State = PossibleArrowState.Disappeared;
                }
                else
                {
                    _objectiveArrowRenderer.enabled = CanDisplayCompassAtScreen();
                    _objectiveDistancMeterRenderer.enabled = CanDisplayCompassAtScreen();
                    State = PossibleArrowState.OnTracking;
                }
            }

            // Leaving NearEnough restores the arrow's default scale and x-y position. Leaving
            // CrossingBridge re-aims at once because tracking was paused.
            if (lastState == PossibleArrowState.NearEnough && State != lastState)
            {
                ReinitialiseNearEnoughState();
            }
            else if (lastState == PossibleArrowState.CrossingBridge && State != lastState)
            {
                PointArrowOnTarget();
            }



            //Should change to only being displayed when the player is NOT the cursor hovers another quest giver/enemy etc.
            if ((State == PossibleArrowState.HasBeenSet) && (_objectiveArrow != null))
            {
                if (_objectiveArrowRenderer != null)
                {
                    _objectiveArrowRenderer.enabled = CanDisplayCompassAtScreen();
                }

                if (_objectiveDistancMeterRenderer != null)
                {
                    _objectiveDistancMeterRenderer.enabled = CanDisplayCompassAtScreen();
                }

                _meterLabel.Content.text = string.Empty;

                var lastRotation = _currentArrowAngle;
                // Example: on turn 2 at 50 fps the speed is 1440 − 2 × 200 = 1040 °/s, which adds
                // 20.8° per frame. Crossing 360 counts a turn and wraps the angle back by 360.
                var revolutionSpeed = INITIAL_REVOLUTION_SPEED - (_arrowTurns * SPEED_DECREASE_PER_TURN);
                _currentArrowAngle += revolutionSpeed * Time.deltaTime;

                if ((lastRotation < 360) && (_currentArrowAngle > 360))
                {
                    _arrowTurns += 1;
                    _currentArrowAngle -= 360;
                }

                // Builds a point 2 units from the arrow at the spin angle in the x-y plane and
                // aims both the arrow and the plane joint at it. The joint's z rotation is then
                // zeroed.
                Vector3 arrowCapUpPosition = new Vector3((float)System.Math.Cos(_currentArrowAngle * System.Math.PI / 180.0) * 2 + _objectiveArrow.transform.position.x, (float)System.Math.Sin(_currentArrowAngle * System.Math.PI / 180.0) * 2 + _objectiveArrow.transform.position.y, _objectiveArrow.transform.position.z);
                Vector3 dirarrowTarget = Vector3.Normalize(arrowCapUpPosition - _objectiveArrow.transform.position);
                Vector3 origine = _planeTrackingJoint.transform.position + dirarrowTarget;

                _objectiveArrow.transform.LookAt(arrowCapUpPosition, Vector3.up);
                _planeTrackingJoint.transform.LookAt(origine, Vector3.up);

                //Swap the orientation from z to y axises for the 2d compass on 2.5D :/
                Vector3 lookAtRespectible = _planeTrackingJoint.transform.localRotation.eulerAngles;
                _planeTrackingJoint.transform.localRotation = Quaternion.Euler(lookAtRespectible.x, lookAtRespectible.y, 0);

                // Stops normal aiming until the state machine ends the spin.
                _shouldKeepTracking = false;
            }



            switch (this.State)
            {
                // Pulses the arrow between full scale and the minimum, and pushes it up to
                // MOVEMENT_AMPLITUDE_WHEN_SCALING toward the target as it shrinks.
                // scaleProgressivity is 0 at full scale and 1 at the minimum. With the defaults,
                // each half of the pulse crosses 0.35 − 0.14 = 0.21 at 0.4 per second, taking
                // about 0.53 s.
                case PossibleArrowState.NearEnough:
                    {
                        //Reduce its scale
                        _minimumArrowScale = COMPASS_DEFAULT_SCALE * MAXIMUM_ARROW_SCALE;

                        var localScale = _objectiveArrow.transform.localScale;

                        var finalScale = localScale;

                        var localPosition = _objectiveArrow.transform.localPosition;

                        var scaleProgressivity = 0f;

                        if (_arrowIsScalingDown)
                        {
                            finalScale -= new Vector3(Time.deltaTime * ARROW_SCALE_FACTOR, Time.deltaTime * ARROW_SCALE_FACTOR, Time.deltaTime * ARROW_SCALE_FACTOR);

                            if ((finalScale.x < _minimumArrowScale.x) || (finalScale.y < _minimumArrowScale.y) || (finalScale.z < _minimumArrowScale.z))
                            {
                                finalScale = _minimumArrowScale;
                                _arrowIsScalingDown = false;
                            }

                            scaleProgressivity = (COMPASS_DEFAULT_SCALE.x - finalScale.x) / (COMPASS_DEFAULT_SCALE.x - _minimumArrowScale.x);
                        }
                        else
                        {
                            finalScale += new Vector3(Time.deltaTime * ARROW_SCALE_FACTOR, Time.deltaTime * ARROW_SCALE_FACTOR, Time.deltaTime * ARROW_SCALE_FACTOR);

                            if ((finalScale.x > COMPASS_DEFAULT_SCALE.x) || (finalScale.y > COMPASS_DEFAULT_SCALE.y) || (finalScale.z > COMPASS_DEFAULT_SCALE.z))
                            {
                                finalScale = COMPASS_DEFAULT_SCALE;
                                _arrowIsScalingDown = true;
                            }

                            scaleProgressivity = 1f - (finalScale.x - _minimumArrowScale.x) / (COMPASS_DEFAULT_SCALE.x - _minimumArrowScale.x);
                        }
                        scaleProgressivity = Mathf.Clamp(scaleProgressivity, 0f, 1f);
                        localPosition.y = _initialOffset.y + MOVEMENT_AMPLITUDE_WHEN_SCALING * scaleProgressivity * (float)System.Math.Sin(_finalArrowAngle * System.Math.PI / 180.0);
                        localPosition.x = _initialOffset.x + MOVEMENT_AMPLITUDE_WHEN_SCALING * scaleProgressivity * (float)System.Math.Cos(_finalArrowAngle * System.Math.PI / 180.0);
                        _objectiveArrow.transform.localScale = finalScale;
                        _objectiveArrow.transform.localPosition = localPosition;
                        break;
                    }
            }

        }
    }

    /// <summary>
    /// Only true when the arrow aims at the objective itself. Distance mode compares the meter
    /// value. Trigger mode is true when any InteractionKeyTrigger collider, or failing those the
    /// wanted object's own collider, overlaps the character controller bounds. It returns false
    /// when the player or character controller is missing.
    /// </summary>
    private bool CanBeConcideredNearEnough(int distance)
    {
        if (WantedObject == TrackingObject && _objectiveArrow != null)
        {
            if (_basedOnDistance)
            {
                return distance <= MAXIMUM_DISTANCE_TO_BE_NEAR_ENOUGH;
            }

            if (GameFlow.Player != null && GameFlow.CharacterController != null)
            {
                if (_trackingInteractionKeyTriggers != null && _trackingInteractionKeyTriggers.Length > 0)
                {
                    bool shouldTrackChameleon = false;
                    for (int i = 0; i < _trackingInteractionKeyTriggers.Length && !shouldTrackChameleon; i++)
                    {
                        if (_trackingInteractionKeyTriggers[i] != null && _trackingInteractionKeyTriggers[i].gameObject != null)
                        {
                            shouldTrackChameleon |= _trackingInteractionKeyTriggers[i].gameObject.collider.bounds.Intersects(GameFlow.CharacterController.bounds);
                        }
                    }

                    return shouldTrackChameleon;
                }
                else if (WantedObject != null)
                {
                    return WantedObject.collider.bounds.Intersects(GameFlow.CharacterController.bounds);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True only with the new compass active and the player in the same nav node as the target.
    /// </summary>
    private bool InSameNodeAsTarget(GameObject target)
    {
        return (GameFlow.NavMesh.NewCompassActive && GameFlow.NavMesh.PlayerSameNodeAsTarget(target));
    }
    /// <summary>
    /// A value of float.MinValue means no path point has been recorded. The value is reset whenever
    /// the phase2 target changes.
    /// </summary>
    public Vector2 LastPointedPosition = new Vector2(float.MinValue, float.MinValue);
    /// <summary>
    /// In phase2 mode with a path in the current node, the arrow aims at the point
    /// POINT_TO_TRACK_ON_PATH from the end: with 25 points that is index 14. With a short path, it
    /// keeps the last recorded point while the target is more than that many metres away. Otherwise
    /// it aims directly, tilting the plane joint toward or away from the camera when the target is
    /// more than 3 units off the player's z.
    /// </summary>
    private void PointArrowOnTarget()
    {
        bool doModifiedVersion = false;

        if (GameFlow.NavMesh.CurrentCompassMode == NavMesh.CompassMode.phase2)
        {
            if (State == PossibleArrowState.OnTracking && !GameFlow.NavMesh.PlayeIsInANode() && LastPointedPosition.x > float.MinValue
                || GameFlow.NavMesh.PathInCurrentNode.Count > 0)
            {
                if (GameFlow.NavMesh.PathInCurrentNode.Count > POINT_TO_TRACK_ON_PATH)
                {
                    doModifiedVersion = true;
                    LastPointedPosition = GameFlow.NavMesh.PathInCurrentNode[(GameFlow.NavMesh.PathInCurrentNode.Count - 1) - POINT_TO_TRACK_ON_PATH];
                }
                else if (Vector3.Distance(TrackingObject.transform.position, GameFlow.Player.transform.position) > POINT_TO_TRACK_ON_PATH && LastPointedPosition.x > float.MinValue)
                {
                    doModifiedVersion = true;
                }

                if (doModifiedVersion)
                {
                    // The path point's y is shifted by the meter's height above the player, and z
                    // uses the arrow's own z, so the direction stays in the screen plane.
                    Vector3 point = new Vector3(LastPointedPosition.x, LastPointedPosition.y + (DistancMeterRenderer.transform.position.y - GameFlow.Player.transform.position.y), _objectiveArrow.transform.position.z);

                    Vector3 arrowCapUpPosition = point;
                    Vector3 dirarrowTarget = Vector3.Normalize(arrowCapUpPosition - _objectiveArrow.transform.position);
                    Vector3 origine = _planeTrackingJoint.transform.position + dirarrowTarget;
                    origine.z = 0;
                    _objectiveArrow.transform.LookAt(arrowCapUpPosition, Vector3.up);
                    _planeTrackingJoint.transform.LookAt(origine, Vector3.up);

                    //Swap the orientation from z to y axises for the 2d compass on 2.5D :/
                    Vector3 lookAtRespectible = _planeTrackingJoint.transform.localRotation.eulerAngles;
                    _planeTrackingJoint.transform.localRotation = Quaternion.Euler(lookAtRespectible.x, lookAtRespectible.y, 0);
                }
            }
        }

        if (!doModifiedVersion)
        {
            //The actual tracking point of the object
            Vector3 realTargetPosition = GetTargetRealPosition(TrackingObject, _trackingObjectCollider);
            Vector3 arrowCapUpPosition = GetTargetingPosition(TrackingObject, _trackingObjectCollider);
            Vector3 dirarrowTarget = Vector3.Normalize(arrowCapUpPosition - _objectiveArrow.transform.position);
            Vector3 origine = _planeTrackingJoint.transform.position + dirarrowTarget;

            var zDistanceFromPlayer = realTargetPosition.z - GameFlow.Player.transform.position.z;

            // Small depth differences are ignored. Example: target z 15, player z 5: the
            // difference is 10, the reference spot is 20, and origine.z rises by |20 − 5| / 20 =
            // 0.75.
            if (Mathf.Abs(zDistanceFromPlayer) < 3)
            {
                zDistanceFromPlayer = 0;
            }

            var playerSpotWhenFacingCamera = 0f;

            if (realTargetPosition.z > 10)
            {
                playerSpotWhenFacingCamera = 20;
            }

            if (zDistanceFromPlayer != 0)
            {
                origine.z += 1f * (Mathf.Abs(playerSpotWhenFacingCamera - GameFlow.Player.transform.position.z) / 20f) * Mathf.Sign(zDistanceFromPlayer);
            }

            _objectiveArrow.transform.LookAt(arrowCapUpPosition, Vector3.up);
            _planeTrackingJoint.transform.LookAt(origine, Vector3.up);

            //Swap the orientation from z to y axises for the 2d compass on 2.5D :/
            Vector3 lookAtRespectible = _planeTrackingJoint.transform.localRotation.eulerAngles;
            _planeTrackingJoint.transform.localRotation = Quaternion.Euler(lookAtRespectible.x, lookAtRespectible.y, 0);
        }
    }

    /// <summary>
    /// Restores the full arrow scale and default x-y position, keeping the current z set by the
    /// meter-depth rule in Update.
    /// </summary>
    private void ReinitialiseNearEnoughState()
    {
        _objectiveArrow.transform.localScale = COMPASS_DEFAULT_SCALE;
        var localPosition = _objectiveArrow.transform.localPosition;
        localPosition.y = COMPASS_DEFAULT_POS.y;
        localPosition.x = COMPASS_DEFAULT_POS.x;
        _objectiveArrow.transform.localPosition = localPosition;
    }

    /// <summary>
    /// Returns the adjusted target position at the arrow's depth, so directions computed from it
    /// lie in the x-y plane.
    /// </summary>
    private Vector3 GetTargetingPosition(GameObject target, Collider collider)
    {
        var realTargetPosition = GetTargetRealPosition(target, collider);

        Vector3 arrowCapUpPosition = new Vector3(realTargetPosition.x, realTargetPosition.y, _objectiveArrow.transform.position.z);

        return arrowCapUpPosition;
    }

    /// <summary>
    /// A null target starts from the world origin. The x shift (collider centre plus 0.1) is
    /// applied when the _trackingObjectCollider field is set, while the centre comes from the
    /// collider passed in; for the previous target in SetTrackerOn these are different colliders.
    /// Example: x 10 with a box centre x of 0.5 gives 9.4.
    /// </summary>
    private Vector3 GetTargetRealPosition(GameObject target, Collider collider)
    {
        var centerPos = Vector3.zero;
        var targetPos = (target != null) ? target.transform.position : Vector3.zero;
        BoxCollider boxCollider = collider as BoxCollider;
        SphereCollider sphereCollider = collider as SphereCollider;
        CapsuleCollider capsuleCollider = collider as CapsuleCollider;

        if (boxCollider != null)
        {
            centerPos = boxCollider.center;
        }

        if (sphereCollider != null)
        {
            centerPos = sphereCollider.center;
        }

        if (capsuleCollider != null)
        {
            centerPos = capsuleCollider.center;
        }

        if (_trackingObjectCollider != null)
        {
            targetPos = new Vector3(targetPos.x - centerPos.x - 0.1f, targetPos.y, targetPos.z);
        }

        return targetPos;
    }

    /// <summary>
    /// True when the player is in a nav node, the wanted object belongs to some node, and that node
    /// is not the player's.
    /// </summary>
    private bool ShouldTrackPath()
    {
        return ((GameFlow.NavMesh.PlayeIsInANode() && GameFlow.NavMesh.FindNodeFromObject(WantedObject) != null && !GameFlow.NavMesh.PlayerSameNodeAsTarget(WantedObject)));
    }

    /// <summary>
    /// Called for objects that appear later. Dictionary.Add throws ArgumentException if the object
    /// is already registered.
    /// </summary>
    public void NewObjectInScene(string prefabName, GameObject gameObject)
    {
        if (_trackingPrefabInScene.ContainsKey(prefabName))
        {
            _trackingObjectsInScene.Add(gameObject, _trackingPrefabInScene[prefabName]);
        }
    }
    /// <summary>
    /// Switching rules for LookForCloserTarget. A candidate wins if it is under 20 m and closer
    /// than the current one, or at least 25 m closer. Against a current 40 m: 18 m switches, 30 m
    /// does not, 10 m does. POINT_TO_TRACK_ON_PATH serves both as a path-index offset and as a
    /// distance in metres.
    /// </summary>
    public int GAIN_TO_CHANGE_TO_NEARER = 25;
    public int MINIMUM_RANGE_TO_CONSIDER_THRESHOLD = 20;
    public int POINT_TO_TRACK_ON_PATH = 10;
    private bool _updateObjectiveTextNeeded = false;
    /// <summary>
    /// The text refresh runs before the reset, so it still reads the previous WantedObject; the
    /// flag repeats it from Update after the window. The list is copied with GetRange, so later
    /// changes to the caller's list do not affect tracking.
    /// </summary>
    public void NewObjective(List<QuestObjective> newObjectives)
    {
        _temporaryQuestInfo = null;
        _lastCompletedObjectiveTime = Time.time;
        _updateObjectiveTextNeeded = true;
        UpdateTrackedObjectiveText();
        if (!GameFlow.IsLoadingScreenEnable())
        {
            // No spin is requested while the loading screen is showing.
            ShouldTriggerSpin();
        }
        ResetTracking();


        if (newObjectives != null)
        {
            _currentObjectives = newObjectives.GetRange(0, newObjectives.Count);
        }
        else
        {
            _currentObjectives = new List<QuestObjective>();
        }

        _questCompleted = false;
        FetchObjectiveTarget();
    }

    /// <summary>
    /// Keeps the caller's list itself rather than a copy, and marks the quest completed so the
    /// compass may still draw with an empty list.
    /// </summary>
    public void QuestComplete(List<QuestObjective> validationObjective)
    {
        _temporaryQuestInfo = null;
        _lastCompletedObjectiveTime = Time.time;
        _updateObjectiveTextNeeded = true;
        UpdateTrackedObjectiveText();

        _currentObjectives = validationObjective;
        _questCompleted = true;
        FetchObjectiveTarget();
        _objectiveInspector.InspectIcon = INSPECT_OBJECTIVE_DONE;
    }



    /// <summary>
    /// true hides the compass, the description labels and the go-to button, and stops
    /// UpdateQuestInfo from showing the description again.
    /// </summary>
    public void HideAllTracking(bool status)
    {
        _absShouldDisplayQuestDesc = !status;
        HideTracking(status);
        HideDescriptionElement(status);
        _goToQuestObjectiveButton.SetDisplay(!status);
    }

    /// <summary>
    /// Acts only while the zone is shown or was hidden by this method; _hidden also stays true
    /// while on-screen display is disabled.
    /// </summary>
    public void HideTracking(bool hide)
    {
        if (_objectiveTrackerZone.GetDisplay() || _hidden)
        {
            _hidden = hide || !_canDisplayOnScreen;
            HideCompassElements(hide);
        }
    }

    /// <summary>
    /// HideCompassElements receives _canDisplayOnScreen. It ANDs that with the inverse again, so
    /// the compass, meter and labels end up off whichever value the flag holds.
    /// </summary>
    public void ResetTracking()
    {
        _currentObjectives = new List<QuestObjective>();
        _questCompleted = false;

        ResetData();

        if (_meterLabel != null)
        {
            _meterLabel.SetText(string.Empty);
        }
        HideCompassElements(true && _canDisplayOnScreen	);
    }

    /// <summary>
    /// Collects ids from the level data across all planes and from runtime spawns, skips collected
    /// objects, and registers each remaining one as a candidate. It returns the nearest, starting
    /// from the current WantedObject's distance, so that object stays unless another is strictly
    /// closer. Registering an object that is already a key throws.
    /// </summary>
    private GameObject FindObjectByPrefabName(string prefabName, QuestObjective currentObjective)
    {
        var objIds = new List<string>();

        foreach (SelectedObject obj in GameFlow.SceneData.LevelData.GetAllObjectsOfPrefabNameInAllPlanes(prefabName))
        {
            objIds.Add(obj.Obj.ObjectId.ToString());
        }

        if (GameFlow.SpawnedObjects.ContainsKey(prefabName))
        {
            objIds.AddRange(GameFlow.SpawnedObjects[prefabName]);
        }

        GameObject result = WantedObject;

        var currentlyFollowedDistance = -1f;

        if (WantedObject != null)
        {
            currentlyFollowedDistance = Vector3.Distance(WantedObject.transform.position, GameFlow.Player.transform.position);
        }

        foreach (string id in objIds)
        {
            GameObject obj = GameFlow.GetSceneObject(id);

            if (obj != null)
            {
                var collectableController = obj.GetComponent<CollectibleController>();
                if (collectableController != null && collectableController.State == CollectibleController.CollectibleState.Collected)
                    continue;
                _trackingObjectsInScene.Add(obj, currentObjective);

                float currentDistance = Vector3.Distance(obj.transform.position, GameFlow.Player.transform.position);

                if (currentDistance < currentlyFollowedDistance || currentlyFollowedDistance == -1)
                {
                    // The chosen object's collectible component is cached here as a side effect,
                    // ahead of SetTrackerOn's own refresh.
                    _trackingObjectCollectController = collectableController;
                    result = obj;
                    currentlyFollowedDistance = currentDistance;
                }
            }
        }

        return result;
    }
    /// <summary>
    /// Needs the arrow to exist. The objective level is chosen first: the current level wins at
    /// once; otherwise the level with the fewest world-graph nodes on the search path wins, and
    /// levels with no path are ignored. Example: objectives in A (3 nodes) and B (2 nodes) select
    /// B.
    /// </summary>
    public void FetchObjectiveTarget()
    {
        ResetData();
        if (_objectiveArrow != null)
        {
            DisplayCompassPart(_canDisplayOnScreen);
            int minimumPath = -1;
            string levelName = string.Empty;

            foreach (QuestObjective ob in _currentObjectives)//fetch closest level to the player from the ones listed.
            {
                if (levelName != ob.Infos.LevelName)
                {
                    if (GameFlow.LevelName != ob.Infos.LevelName)
                    {
                        var startFrom = GameFlow.WorldGraph.LevelIDFromName(GameFlow.LevelName);
                        var endPoint = GameFlow.WorldGraph.LevelIDFromName(ob.Infos.LevelName);

                        List<DestNode> nodes = new List<DestNode>();

                        if (GameGlobals.NewCompassMode)
                        {
                            nodes	 = GameFlow.WorldGraph.SearchFull(startFrom, endPoint);
                        }

                        else
                        {
                            nodes = GameFlow.WorldGraph.Search(startFrom, endPoint);
                        }


                        if (nodes != null)
                        {


                            int path = nodes.Count;
                            if (minimumPath == -1 || path < minimumPath)
                            {
                                minimumPath = path;
                                levelName = ob.Infos.LevelName;
                            }


                        }
                    }
                    else
                    {
                        minimumPath = 0;
                        levelName = ob.Infos.LevelName;
                        break;
                    }
                }
            }

            _lookingIn = levelName;

            // In the current level, objectives with a GoId are matched by object id; others are
            // matched by prefab name when they carry an item description or are idols. Outside it,
            // the arrow is sent to a portal.
            if (_lookingIn == GameFlow.LevelName)
            {
                foreach (QuestObjective ob in _currentObjectives)
                {
                    if (_lookingIn == ob.Infos.LevelName)
                    {
                        if (ob.Infos.GoId != 0)
                        {
                            FindByObjectId(ob);
                        }
                        else if (ob.Infos.ItemDescription != null || ob.Infos.Type == ObjectiveEnum.IDOL)
                        {
                            FindByPrefabName(ob);
                        }
                    }
                }
            }
            else
            {
                SetOtherLevelSearch();
            }

        }
    }

    /// <summary>
    /// The button is rewritten only when the "levelId|goId" data changes; debug builds log the new
    /// value.
    /// </summary>
    private void SetGotoDestination(int levelId, int goId)
    {
        string messageGo = levelId + "|" + goId;
        if (messageGo != _goToQuestObjectiveButton.MessageDataOnClick)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("-------> LevelId : goId " + messageGo);
            }
            _goToQuestObjectiveButton.MessageOnClick = "TravelToGameObjectInLevel";
            _goToQuestObjectiveButton.MessageDataOnClick = levelId + "|" + goId;
        }
    }

    /// <summary>
    /// Handler for the name set as the button's click message. It does nothing while the player is
    /// crossing a bridge or when the data is empty.
    /// </summary>
    private void TravelToGameObjectInLevel(string levelPipeGameObjectId)
    {
        if (State != PossibleArrowState.CrossingBridge && !string.IsNullOrEmpty(levelPipeGameObjectId))
        {
            GameGlobals.ExtLevelEditor.GoToGameObjectInLevel(levelPipeGameObjectId);
        }
    }

    private void ResizeCurrentObjectiveLabel(string stringExpand)
    {
        // "1" shows the objective label and go-to button with background 0; any other value hides
        // them and uses background 1. The checkbox is hidden in both cases.
        bool noExpand = stringExpand == "1" ? true : false;
        _currentObjectiveLabel.SetDisplay(noExpand);
        _goToQuestObjectiveButton.SetDisplay(noExpand);
        _currentObjectiveCheckbox.SetDisplay(false);
        if (noExpand)
        {
            _currentObjectiveBackgroundLabel.ChangeNormalBackground(_currentObjectiveBackgrounds[0]);
        }
        else
        {
            _currentObjectiveBackgroundLabel.ChangeNormalBackground(_currentObjectiveBackgrounds[1]);
        }
    }

    private void OnLoadLevel(string levelName)
    {
        bool isPartyQuest = false;
        var player = GameGlobals.CharacterInfos.PlayerInfos.Character;
        if (player.Group != null && player.Group.GetGroupMembers().Count > 0)
        {
            isPartyQuest = true;
        }

        WorldGraphDefines.LevelInfo lvlInfo = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName);
        // Every level load puts the objective panel back into the "1" layout.
        ResizeCurrentObjectiveLabel("1");
    }

    /// <summary>
    /// An object already claimed by another objective is skipped with warnings. Otherwise it is
    /// registered and adopted when nothing is tracked or it is closer to the player than the
    /// current TrackingObject, which may be a path object.
    /// </summary>
    private void FindByObjectId(QuestObjective currentObjective)
    {
        GameObject obj = GameFlow.GetSceneObject(currentObjective.Infos.GoId.ToString());
        if (obj != null)
        {
            if (_trackingObjectsInScene.ContainsKey(obj))
            {
                Debug.LogWarning("Multiple game objects share the same current quest objective! Ignoring this object.");
                Debug.LogWarning("Target: " + obj.ToString());
                Debug.LogWarning("Conflicting objective: " + currentObjective.ToString());
                Debug.LogWarning("Existing objective: " + _trackingObjectsInScene[obj].ToString());
                return;
            }

            var distanceToSelectNew = true;
            _trackingObjectsInScene.Add(obj, currentObjective);

            if (TrackingObject != null)
            {
                float currentDistance = Vector3.Distance(TrackingObject.transform.position, GameFlow.Player.transform.position);
                float otherDistance = Vector3.Distance(obj.transform.position, GameFlow.Player.transform.position);
                distanceToSelectNew = otherDistance < currentDistance;
            }

            if (distanceToSelectNew)
            {
                SetTrackerOn(obj, false);
            }
        }
    }

    private void FindByPrefabName(QuestObjective currentObjective)
    {
        // Dictionary.Add throws if two objectives register the same prefab name.
        if (currentObjective.Infos.ItemDescription != null)
        {
            _trackingPrefabInScene.Add(currentObjective.Infos.ItemDescription.PrefabName, currentObjective);
            SetTrackerOn(FindObjectByPrefabName(currentObjective.Infos.ItemDescription.PrefabName, currentObjective), false);
        }
        // Score objectives also register every other prefab that the quest tracker groups with the
        // same Order. Since each search starts from the current WantedObject, the last
        // SetTrackerOn leaves the nearest object across all of them.
        if (currentObjective.Infos.Type == ObjectiveEnum.SCORE)
        {
            var otherTargets = GameFlow.HUDWindow.QuestTracker.GetMultiScoreOtherTargets(currentObjective.Infos.Order, currentObjective.Infos.ItemDescription.PrefabName);
            if (otherTargets != null)
            {
                foreach (var prefubName in otherTargets)
                {
                    _trackingPrefabInScene.Add(prefubName, currentObjective);
                }
                foreach (var prefubName in otherTargets)
                {
                    SetTrackerOn(FindObjectByPrefabName(prefubName, currentObjective), false);
                }
            }
        }
        else if( currentObjective.Infos.Type  == ObjectiveEnum.IDOL)
        {
            // Idol objectives clear the target and all earlier prefab registrations, including
            // other objectives' entries, then search every idol prefab and keep the nearest one
            // found.
            SetTrackerOn(null,false);
            _trackingPrefabInScene.Clear();
            var allIdolsPrefab = GameFlow.IdolPrefabTypes;
            foreach (var prefab in allIdolsPrefab)
            {
                _trackingPrefabInScene.Add(prefab, currentObjective);
            }
            foreach (var prefubName in allIdolsPrefab)
            {
                
                SetTrackerOn(FindObjectByPrefabName(prefubName, currentObjective), false);
            }
        }
    }

    /// <summary>
    /// Refreshes the cached components after a target change. Distance mode is the default; a
    /// trigger collider on the wanted object, or any InteractionKeyTrigger on it or its children,
    /// switches to overlap mode.
    /// </summary>
    private void extractComponents()
    {
        _basedOnDistance = true;
        if (WantedObject != null)
        {
            _wantedObjectCollectController = WantedObject.GetComponent<CollectibleController>();
            _wantedObjectHealthStatus = WantedObject.GetComponent<InterObjStatus>();
            if (WantedObject.collider != null && WantedObject.collider.isTrigger)
            {
                _basedOnDistance = false;
            }

            _trackingInteractionKeyTriggers = WantedObject.GetComponentsInChildren<InteractionKeyTrigger>();
            if (_trackingInteractionKeyTriggers != null && _trackingInteractionKeyTriggers.Length > 0)
            {
                _basedOnDistance = false;
            }

        }

        if (TrackingObject != null)
        {
            _trackingObjectCollectController = TrackingObject.GetComponent<CollectibleController>();
            _trackingObjectHealthStatus = TrackingObject.GetComponent<InterObjStatus>();
            _trackingObjectCollider = TrackingObject.GetComponent<Collider>();
        }
    }

    /// <summary>
    /// Nothing happens in MonkeyBlast levels. Camera children are looked up only when a scene
    /// camera exists and no pet-arena camera is active. Objectives are taken from the quest tracker
    /// (the same list, not a copy) only when none are held.
    /// </summary>
    private void PlayerInstantiated(bool isIntantiated)
    {
        if (GameFlow.InfoLevel != null && GameFlow.InfoLevel.IsMonkeyBlast())
        {
            return;
        }

        if (isIntantiated)
        {
            if ((GameFlow.SceneCamera != null) && GameGlobals.PetBattleArena.PetArenaLevelCamera == null)
            {

                _objectiveArrow = GameFlow.SceneCamera.transform.FindChild("ObjectiveTracker").gameObject;
                _distancMeterRenderer = GameFlow.SceneCamera.transform.FindChild("CompasMeter").gameObject;
                _initialOffset = _distancMeterRenderer.transform.localPosition;
                _planeTrackingJoint = _objectiveArrow.transform.FindChild("PlanePointerJoint").gameObject;
                _objectiveArrowRenderer = _objectiveArrow.GetComponentInChildren<SkinnedMeshRenderer>();
                _initialArrowOffset = _objectiveArrow.transform.localPosition;
                _objectiveDistancMeterRenderer = _distancMeterRenderer.GetComponentInChildren<MeshRenderer>();
                _initialFOV = GameFlow.CameraManager.GetFollowCam().Camera.fov;
            }

            if (_currentObjectives.Count == 0 && GameFlow.HUDWindow.QuestTracker.CurrentObjectives.Count > 0)
            {
                _currentObjectives = GameFlow.HUDWindow.QuestTracker.CurrentObjectives;
            }

            if (_currentObjectives.Count > 0)
            {
                FetchObjectiveTarget();
            }
        }
    }

    /// <summary>
    /// Searches the world graph between the two levels, walking from index 1. At the first node
    /// whose ToLevelID is the current level, it takes the previous node's PortalID and removes the
    /// later nodes, which ends the loop. The portal is then looked up as a scene object. If either
    /// level id is −1, nothing is set.
    /// </summary>
    private void SetOtherLevelSearch()
    {
        int currLevelID = GameFlow.WorldGraph.LevelIDFromName(GameFlow.LevelName);
        int lookingInID = GameFlow.WorldGraph.LevelIDFromName(_lookingIn);
        int portalID = -1;

        if (currLevelID != -1 && lookingInID != -1)
        {
            List<DestNode> nodes = new List<DestNode>();
            if (GameGlobals.NewCompassMode)
            {
                nodes = GameFlow.WorldGraph.SearchFull(currLevelID, lookingInID);
            }
            else
            {
                nodes = GameFlow.WorldGraph.Search(currLevelID, lookingInID);
            }

            if (nodes != null)
            {
                for (int i = 1; i < nodes.Count; i++)//remove unused after.
                {
                    if (nodes[i].ToLevelID == currLevelID)
                    {
                        portalID = nodes[i - 1].PortalID;

                        if (i != nodes.Count - 1)
                        {
                            int countNodesToRemove = nodes.Count - (i + 1);
                            nodes.RemoveRange(i + 1, countNodesToRemove);
                        }
                    }
                }

                if (portalID != -1)
                {
                    SetTrackerOn(GameFlow.GetSceneObject(portalID.ToString()), false);
                }
                else
                {
                    Debug.LogWarning(string.Format("ERROR : UIObjectiveTrackingZone.cs : SetOtherLevelSearch() : Could not locate the portal to track with the compass. The current level is : {0}, with an XML ID of {1}, and the level of the objective is : {2}, with an XML IF of {3}", GameFlow.LevelName, currLevelID, _lookingIn, lookingInID));
                }
            }
        }
    }

    /// <summary>
    /// Runs only when forced or after the player has moved more than 3 m since the last scan. The
    /// current WantedObject's distance is the baseline, spawners get +9999 so any other candidate
    /// is preferred, collected or dead objects and the current TrackingObject are skipped, and the
    /// switch rules of GAIN_TO_CHANGE_TO_NEARER and MINIMUM_RANGE_TO_CONSIDER_THRESHOLD apply.
    /// </summary>
    private void LookForCloserTarget()
    {
        if (_forceCheckPosition || Vector3.Distance(GameFlow.Player.transform.position, _lastCheckPosition) > 3f)
        {
            if (_trackingObjectsInScene.Count > 0)
            {
                GameObject closestObject = null;
                _lastCheckPosition = GameFlow.Player.transform.position;

                bool IsTargetableAlreadyTheTarget = false;

                if ((WantedObject != null) && (_wantedObjectCollectController != null) && _wantedObjectCollectController.State != CollectibleController.CollectibleState.Collected)
                {
                    IsTargetableAlreadyTheTarget = true;
                }

                if ((WantedObject != null) && (_wantedObjectHealthStatus != null) && (!_wantedObjectHealthStatus.Dead()))
                {
                    IsTargetableAlreadyTheTarget = true;
                }

                float closestDistance = -1;

                if (WantedObject != null)
                {
                    closestDistance = Vector3.Distance(WantedObject.transform.position, GameFlow.Player.transform.position);
                    if (WantedObject.GetComponent<BaseSpawnerController>() != null)
                    {
                        closestDistance += 9999f;
                    }

                }

                foreach (GameObject obj in _trackingObjectsInScene.Keys)
                {
                    if (obj != null)
                    {
                        //Lower priority for spawners
                        BaseSpawnerController spawner = obj.GetComponent<BaseSpawnerController>();
                        InterObjStatus healthStatus = obj.GetComponent<InterObjStatus>();
                        CollectibleController collectController = obj.GetComponent<CollectibleController>();

                        bool objectCollectable = true;

                        if ((collectController != null) && (collectController.State == CollectibleController.CollectibleState.Collected))
                        {
                            objectCollectable = false;
                        }

                        if ((healthStatus != null) && (healthStatus.Dead()))
                        {
                            objectCollectable = false;
                        }

                        if (objectCollectable && obj != TrackingObject)
                        {
                            float distance = Vector3.Distance(obj.transform.position, GameFlow.Player.transform.position);
                            if (spawner != null)
                            {
                                distance += 9999f;
                            }

                            if (closestDistance == -1 || (distance < MINIMUM_RANGE_TO_CONSIDER_THRESHOLD && distance < closestDistance) || ((distance + GAIN_TO_CHANGE_TO_NEARER) < closestDistance))
                            {
                                closestObject = obj;
                                closestDistance = distance;
                            }
                        }
                    }
                }

                // When the objective being left is still collectable or alive, the change is
                // flagged as a nearer-target swap so SetTrackerOn does not spin the arrow.
                if ((closestObject != null) && (closestObject != WantedObject))
                {
                    SetTrackerOn(closestObject, false, IsTargetableAlreadyTheTarget);
                }
            }
        }

        // The force flag is cleared even when no scan ran or no candidates existed.
        _forceCheckPosition = false;
    }

    //Hide the elements if we are in docking/undocking animation
    public void SetTransition(bool activate)
    {
        if (TrackingObject != null)
        {
            _docked = !activate;
            HideCompassElements(!activate);

            if (activate)
            {
                _questTitleMustFade = true;
            }
        }
    }

    private InteractionKeyTrigger[] _trackingInteractionKeyTriggers;

    /// <summary>
    /// Shows or hides the compass labels, but only ever shows the container; hiding leaves the
    /// container's own display flag as it was.
    /// </summary>
    private void DisplayCompassPart(bool display)
    {
        foreach (UILabel label in _compassPart)
        {
            label.SetDisplay(display);
        }

        if (display) _objectiveTrackerZone.SetDisplay(display);
    }

    private void HideDescriptionElement(bool status)
    {
        foreach (UILabel label in _objectDescriptionPart)
        {
            label.SetDisplay(!status);
        }
    }

    /// <summary>
    /// Each element is shown only when not hidden and on-screen display is allowed; the meter label
    /// is toggled through its component's enabled flag.
    /// </summary>
    private void HideCompassElements(bool hide)
    {
        if (_objectiveTrackerZone != null)
        {
            DisplayCompassPart(!hide && _canDisplayOnScreen);
        }
        if (_objectiveArrowRenderer != null)
        {
            _objectiveArrowRenderer.enabled = !hide && _canDisplayOnScreen;
        }
        if (_objectiveDistancMeterRenderer != null)
        {
            _objectiveDistancMeterRenderer.enabled = !hide && _canDisplayOnScreen;
        }
        if (_meterLabel != null)
        {
            _meterLabel.enabled = !hide && _canDisplayOnScreen;
        }
    }

    /// <summary>
    /// SetTrackerOn(null) runs first so the old target is remembered and both targets are cleared
    /// before the component caches and the candidate and prefab registries are emptied.
    /// </summary>
    private void ResetData()
    {
        SetTrackerOn(null, false);
        _trackingObjectCollectController = null;
        _trackingObjectHealthStatus = null;
        _trackingObjectCollider = null;

        _wantedObjectCollectController = null;
        _wantedObjectHealthStatus = null;

        _lookingIn = string.Empty;
        _lastCheckPosition = Vector3.zero;
        _trackingObjectsInScene.Clear();
        _trackingPrefabInScene.Clear();
    }

    private void SetTrackerOn(GameObject target, bool pathUpdate)
    {
        SetTrackerOn(target, pathUpdate, false);
    }

    /// <summary>
    /// The compass may draw only while display is allowed, not hidden, not docked, and either
    /// objectives remain or the quest is completed.
    /// </summary>
    private bool CanDisplayCompassAtScreen()
    {
        return (_canDisplayOnScreen && !_hidden && !_docked && (_currentObjectives.Count > 0 || _questCompleted));
    }

    /// <summary>
    /// The new target is applied only when the nav mesh is not loaded, the player is in a node,
    /// nothing is tracked yet, or the target is null; otherwise the call keeps the current target.
    /// In phase2 the nav mesh first receives the pre-change target. A spin starts when one is
    /// forced, or when the target changed outside a nearer-target swap or path update while the
    /// arrow renderer is enabled.
    /// </summary>
    private void SetTrackerOn(GameObject target, bool pathUpdate, bool changeForNearerTarget)
    {
        if (TrackingObject != null)
        {
            _oldTracking = TrackingObject;
            _oldCollider = _trackingObjectCollider;
        }

        if (GameFlow.NavMesh.CurrentCompassMode == NavMesh.CompassMode.phase2)
        {
            GameFlow.NavMesh.TargetToTrack = TrackingObject;
            LastPointedPosition = new Vector2(float.MinValue, float.MinValue);
        }
        //check GameFlow.NavMesh.IsLoaded() because phase 2 sometimes reset after loading the XML
        if (!GameFlow.NavMesh.IsLoaded() || GameFlow.NavMesh.PlayeIsInANode() || TrackingObject == null || target == null)
        {
            TrackingObject = target;
            if (!pathUpdate)
            {
                WantedObject = target;

                if (!_updateObjectiveTextNeeded)
                {
                    _updateObjectiveTextNeeded = true;
                }
            }

            if (TrackingObject != null)
            {

                // A new objective outside the player's node is replaced at once by the path object
                // toward it, keeping WantedObject on the objective.
                if (GameFlow.NavMesh.NewCompassActive && !pathUpdate && ShouldTrackPath())
                {
                    GameObject eventualPath = GameFlow.NavMesh.PathToTarget(WantedObject);
                    if (eventualPath != null)
                    {
                        TrackingObject = eventualPath;
                        if (GameFlow.NavMesh.CurrentCompassMode == NavMesh.CompassMode.phase2)
                        {
                            GameFlow.NavMesh.TargetToTrack = TrackingObject;
                            LastPointedPosition = new Vector2(float.MinValue, float.MinValue);
                        }
                    }
                }
                extractComponents();
            }
        }


        if (TrackingObject != null && _objectiveArrowRenderer != null)
        {
            if (_shouldSpinOnNextSet || (!changeForNearerTarget && (_oldTracking != TrackingObject) &&
                    !pathUpdate && _objectiveArrowRenderer.enabled))
            {
                if (State == PossibleArrowState.NearEnough)
                {
                    ReinitialiseNearEnoughState();
                }

                _shouldSpinOnNextSet = false;
                State = PossibleArrowState.HasBeenSet;
                _arrowTurns = 0;

                GameFlow.HUDWindow.PlayUISound("CompassSpinning");

                // The spin starts from the direction of the previous target, using the same angle
                // convention as Update; with no previous target that direction is computed from
                // the world origin.
                Vector3 origine1 = GetTargetingPosition(_oldTracking, _oldCollider);
                Vector3 dir1 = Vector3.Normalize(origine1 - _objectiveArrow.transform.position);
                Vector2 dir = new Vector2(dir1.x, dir1.y);
                Vector3 crossPoint = Vector3.Cross(dir, Vector2.right);

                _currentArrowAngle = Vector2.Angle(dir, Vector2.right);

                if (crossPoint.z > 0)
                {
                    _currentArrowAngle = 360 - _currentArrowAngle;
                }
            }
        }
    }

    /// <summary>
    /// Shows the checked box only when the wanted object's objective is completed and its infos
    /// allow it to be marked completed.
    /// </summary>
    private void UpdateObjectiveIcon()
    {
        if (WantedObject != null && _trackingObjectsInScene.ContainsKey(WantedObject))
        {
            if ((_trackingObjectsInScene[WantedObject].Status != null)
                &&
                (_trackingObjectsInScene[WantedObject].Status.Completed) &&
                (_trackingObjectsInScene[WantedObject].Infos != null) &&
                (_trackingObjectsInScene[WantedObject].Infos.CanBeSetAsCompleted()))
            {
                _currentObjectiveCheckbox.ChangeNormalBackground((Texture2D)GameFlow.HUDWindow.QuestTracker.CheckBoxChecked);
            }
            else
            {
                _currentObjectiveCheckbox.ChangeNormalBackground((Texture2D)GameFlow.HUDWindow.QuestTracker.CheckBox);
            }
        }
    }

    private void UpdateTrackedObjectiveText()
    {
		// Text comes from the objective that registered WantedObject. When the wanted object is
		// not registered, for example a portal, the first objective is used instead; without a
		// wanted object the label and checkbox are cleared.
		if(WantedObject != null){
		  
			if (_trackingObjectsInScene.ContainsKey(WantedObject))
			{
				if (_trackingObjectsInScene[WantedObject].Text != null)
				{
					_currentObjectiveLabel.SetText(_trackingObjectsInScene[WantedObject].Text.Content.text);
					_currentObjectiveCheckbox.Style.normal.background = _trackingObjectsInScene[WantedObject].CheckBox.Style.normal.background;
				}
			}
			else if(_currentObjectives.Count > 0)
			{
				_currentObjectiveLabel.SetText(_currentObjectives[0].Text.Content.text);
				_currentObjectiveCheckbox.Style.normal.background = _currentObjectives[0].CheckBox.Style.normal.background;
			}
		}
		else{
			_currentObjectiveLabel.SetText(string.Empty);
			_currentObjectiveCheckbox.Style.normal.background = null;
		}
    }

    /// <summary>
    /// The first call in this component's life only arms the flag; each later call makes the next
    /// SetTrackerOn spin the arrow.
    /// </summary>
    public void ShouldTriggerSpin()
    {
        if (_spinHasBeenCanceledOnce)
        {
            _shouldSpinOnNextSet = true;
        }

        _spinHasBeenCanceledOnce = true;
    }

    /// <summary>
    /// Re-sends the current target to the nav mesh in phase2 mode and forgets the last path point.
    /// </summary>
    public void SetCompassMode()
    {
        if (GameFlow.NavMesh.CurrentCompassMode == NavMesh.CompassMode.phase2)
        {
            GameFlow.NavMesh.TargetToTrack = TrackingObject;
            LastPointedPosition = new Vector2(float.MinValue, float.MinValue);
        }
    }

    /// <summary>
    /// Returns at once for the same quest object. A null quest is looked up as id −1, and a null
    /// result hides the title, checkbox, label and background and clears the inspector icon.
    /// </summary>
    public void UpdateQuestInfo(QuestStatus questInfo)
    {
        if (_currentQuestInfo == questInfo)
        {
            return;
        }

        _currentQuestInfo = questInfo;

        var questId = -1;

        if (questInfo != null)
        {
            questId = questInfo.Id;
        }

        QuestDescription questData = GameFlow.QuestCatalog.GetQuestData(questId);

        if (questData != null)
        {
            _currentObjectiveTitleLabel.SetDisplay(true && _absShouldDisplayQuestDesc);
            _currentObjectiveCheckbox.SetDisplay(false);
            _currentObjectiveLabel.SetDisplay(true && _absShouldDisplayQuestDesc);
            _currentObjectiveBackgroundLabel.SetDisplay(true && _absShouldDisplayQuestDesc);
            _objectiveInspector.InspectIcon = INSPECT_OBJECTIVE_IN_PROGRESS;


            SetGotoDestination(questData.ActivityQuestLevelId, questData.ActivityQuestGameObjectId);

            _currentObjectiveTitleLabel.SetText(questData.Title);

            QuestLineDescription lineInfos = GameFlow.QuestCatalog.GetQuestLineData(questData.QuestLineId);
            _currentObjectiveTitleLabel.SetTextColor(GameFlow.HUDWindow.GetQuestTypeColor(lineInfos.QuestType));

            List<QuestObjective> validationObjectives = new List<QuestObjective>();
            bool validation = GameFlow.QuestManager.GetObjectiveDescription(questData, out validationObjectives);


            ItemDescription wantedItem = null;
            if (WantedObject != null)
            {
                // The item is looked up from the object name minus its last "_" suffix, so
                // "Chest_12" gives "Chest". A name without "_" makes LastIndexOf return −1 and
                // Substring throw.
                wantedItem = GameGlobals.ItemHandler.GetItemFromPrefabName(WantedObject.name.Substring(0, WantedObject.name.LastIndexOf('_')));
            }

            if (validationObjectives.Count == 1)
            {
                _currentObjectiveLabel.SetText(validationObjectives[0].QuestTrackerText);
            }
            else
            {
                // With several objectives, the one matching the wanted item's id is shown, and the
                // last match wins because the loop does not stop. Otherwise the first objective in
                // sorted order that the quest tracker marks current is shown.
                bool found = false;
                if (wantedItem != null)
                {
                    foreach (QuestObjective objective in validationObjectives)
                    {
                        if (objective.Infos.ItemDescription != null && objective.Infos.ItemDescription.ItemId == wantedItem.ItemId)
                        {
                            _currentObjectiveLabel.SetText(objective.QuestTrackerText);
                            found = true;
                        }
                    }
                }

                if (!found)
                {
                    validationObjectives.Sort(new ObjectiveSorter());
                    foreach (QuestObjective objective in validationObjectives)
                    {
                        if (GameFlow.HUDWindow.QuestTracker.IsCurrentObjective(objective.Id))
                        {
                            _currentObjectiveLabel.SetText(objective.QuestTrackerText);
                            break;
                        }
                    }
                }
            }

            // When the quest can be turned in, the label shows the turn-in prefix and validator
            // name and the done icon replaces the others.
            if (validation)
            {
                string turnInPrefix = UIQuestDescription.GetTurnInQuestPrefix(questData);
                _currentObjectiveLabel.SetText(turnInPrefix + " " + questData.ValidatorName);
                _objectiveInspector.InspectIcon = INSPECT_OBJECTIVE_DONE;
            }

            _currentObjectiveCheckbox.ChangeNormalBackground((Texture2D)GameFlow.HUDWindow.QuestTracker.CheckBox);
        }
        else
        {
            _currentObjectiveTitleLabel.SetDisplay(false);
            _currentObjectiveCheckbox.SetDisplay(false);
            _currentObjectiveLabel.SetDisplay(false);
            _currentObjectiveBackgroundLabel.SetDisplay(false);
            _objectiveInspector.InspectIcon = null;
        }
    }

    /// <summary>
    /// Measures the label text's maximum width and places the checkbox just left of the centred
    /// text. Example: label width 300, text 200, giving xPad 50 and checkbox x = label x + 50 −
    /// checkbox width.
    /// </summary>
    void PlaceCheckBox()
    {
        // find where the text is, so you can display the checkbox behind it
        float maxWitdh = float.MaxValue;
        float minWidth = float.MinValue;
        _currentObjectiveLabel.Style.CalcMinMaxWidth(new GUIContent(_currentObjectiveLabel.GetText()), out minWidth, out maxWitdh);

        // then move the checkbox to just in front of the text
        if (maxWitdh != float.MaxValue)
        {
            float xPad = (_currentObjectiveLabel.GetScale().x - maxWitdh) / 2.0f;
            _currentObjectiveCheckbox.RenderWindow.WindowParams.x = (_currentObjectiveLabel.GetPosition().x + xPad) - _currentObjectiveCheckbox.GetScale().x;
        }
    }

    /// <summary>
    /// Only reacts to a different quest and needs a current quest to be set. It saves the current
    /// quest, fades the title, and shows the other quest's title and the objective whose id, or one
    /// of whose multi-score ids, matches. Update hands the saved quest back after three seconds.
    /// </summary>
    public void TempQuestInfo(QuestStatus questInfo, int objectiveId)
    {
        if (questInfo.Id != _currentQuestInfo.Id)
        {
            _lastCompletedObjectiveTime = Time.time;

            _temporaryQuestInfo = _currentQuestInfo;
            StartQuestTitleFade();

            QuestDescription questData = GameFlow.QuestCatalog.GetQuestData(questInfo.Id);

            _currentObjectiveTitleLabel.SetText(questData.Title);

            QuestLineDescription lineInfos = GameFlow.QuestCatalog.GetQuestLineData(questData.QuestLineId);
            _currentObjectiveTitleLabel.SetTextColor(GameFlow.HUDWindow.GetQuestTypeColor(lineInfos.QuestType));

            List<QuestObjective> objectives = new List<QuestObjective>();
            bool validation = GameFlow.QuestManager.GetObjectiveDescription(questData, out objectives);
            SetMultiscoreObjectives(questData,ref objectives);
            foreach (QuestObjective objective in objectives)
            {
                if (objective.Id == objectiveId || objective.MultiScoreIds.Contains(objectiveId))
                {
                    _currentObjectiveLabel.SetText(objective.QuestTrackerText);
                    if (objective.Status.Completed && objective.Infos.CanBeSetAsCompleted())
                    {
                        _currentObjectiveCheckbox.ChangeNormalBackground((Texture2D)GameFlow.HUDWindow.QuestTracker.CheckBoxChecked);
                    }
                    else
                    {
                        _currentObjectiveCheckbox.ChangeNormalBackground((Texture2D)GameFlow.HUDWindow.QuestTracker.CheckBox);
                    }
                    break;
                }
            }

            if (validation)
            {
                _objectiveInspector.InspectIcon = INSPECT_OBJECTIVE_IN_PROGRESS;
            }
        }
    }

	/// <summary>
	/// Links a multiscore objective to the top objective
	/// </summary>
	/// <param name="questDescription">Quest description.</param>
	/// <param name="objectives">Objectives.</param>
	private void SetMultiscoreObjectives(QuestDescription questDescription, ref List<QuestObjective> objectives){
		// Every SCORE objective gets the prefab names and ids of the other SCORE descriptions with
		// the same Order. With three such descriptions at Order 2, each objective lists the other
		// two. Descriptions without an item description are skipped.
		foreach(var objDesc in questDescription.Objectives.Values){
			if(objDesc.Type == ObjectiveEnum.SCORE){
				foreach(var questObjective in objectives){
					if(questObjective.Infos.Type == ObjectiveEnum.SCORE && questObjective.Infos != objDesc && questObjective.Infos.Order == objDesc.Order && objDesc.ItemDescription != null){
						questObjective.MultiScorePrebas.Add(objDesc.ItemDescription.PrefabName);
						questObjective.MultiScoreIds.Add(objDesc.Id);
					}
				}
			}
		}
	}


    #region IInspectable Member

    public void PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {

    }

    /// <summary>
    /// Needs a current quest. A quest ready to turn in shows a checkbox icon (index plus one,
    /// padded to two digits, so 3 becomes "03") with the validator text. A single objective gets
    /// one 48-high row. Several objectives list only those still tracked, in sorted order, greyed
    /// when completed, with each row 8 taller than its text measured at width 145.
    /// </summary>
    public void UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        string description = string.Empty;
        int iconIndex = 0;

        QuestDescription questData = GameFlow.QuestCatalog.GetQuestData(_currentQuestInfo.Id);
        inspectorInfos.InspectedName = questData.Title;
        List<QuestObjective> validationObjectives = new List<QuestObjective>();
        bool validation = GameFlow.QuestManager.GetObjectiveDescription(questData, out validationObjectives);

        if (validation)
        {
            iconIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.QuestTracker.CheckBox) + 1;
            description += "<icon index = " + iconIndex.ToString().PadLeft(2, '0') + " size = 024X024>";
            string turnInPrefix = UIQuestDescription.GetTurnInQuestPrefix(questData);
            description += " " + turnInPrefix + " " + questData.ValidatorName;
        }
        else if (validationObjectives.Count == 1)
        {
            GUIStyle currentObjectiveLabelstyle = new GUIStyle();
            currentObjectiveLabelstyle.font = GameFlow.TextProcessor.Fonts[1];
            Rect size = UIUtilities.CalculateRect(validationObjectives[0].QuestTrackerText, currentObjectiveLabelstyle, 145, 0);
            size.height += 8;
            Texture icon = (validationObjectives[0].Status.Completed) ? GameFlow.HUDWindow.QuestTracker.CheckBoxChecked : GameFlow.HUDWindow.QuestTracker.CheckBox;
            iconIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(icon);
            description += "<*FText algmt=MiddleLeft fixedX=24 fixedY=48" + " icon=" + iconIndex.ToString().PadLeft(2, '0') + ">";
            description += "<*FText algmt=MiddleLeft fixedX=12 fixedY=48" + " icon=NONE>";
            description += "<f1><*FText algmt=MiddleLeft fixedX=MAX fixedY=48" + " text=" + validationObjectives[0].QuestTrackerText + "></f><br>";
        }
        else
        {
            validationObjectives.Sort(new ObjectiveSorter());
            foreach (QuestObjective objective in validationObjectives)
            {
                if (_currentObjectives.Find(objectiveListed => objectiveListed.Id == objective.Id) != null)
                {
                    GUIStyle currentObjectiveLabelstyle = new GUIStyle();
                    currentObjectiveLabelstyle.font = GameFlow.TextProcessor.Fonts[1];
                    Rect size = UIUtilities.CalculateRect(objective.QuestTrackerText, currentObjectiveLabelstyle, 145, 0);
                    size.height += 8;
                    Texture icon = (objective.Status.Completed) ? GameFlow.HUDWindow.QuestTracker.CheckBoxChecked : GameFlow.HUDWindow.QuestTracker.CheckBox;
                    iconIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(icon);
                    description += "<*FText algmt=MiddleLeft fixedX=24 fixedY=" + size.height + " icon=" + iconIndex.ToString().PadLeft(2, '0') + ">";
                    description += "<*FText algmt=MiddleLeft fixedX=12 fixedY=" + size.height + " icon=NONE>";
                    description += "<color = " + ((objective.Status.Completed) ? "777777" : "ffffff") + ">";
                    description += "<f1><*FText algmt=MiddleLeft fixedX=MAX fixedY=" + size.height + " text=" + objective.QuestTrackerText + "></f><br>";
                }
            }
        }

        inspectorInfos.Description = description;
    }

    public void PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {

    }
    #endregion

    /// <summary>
    /// Turns off the display flags on both HUD trackers and hides everything through the HUD's
    /// objective tracker reference, then hides this instance's go-to button.
    /// </summary>
    public void HideQuestTracker()
    {
        GameFlow.HUDWindow.QuestTracker.CanDisplayOnScreen = false;
        GameFlow.HUDWindow.ObjectiveTracker.CanDisplayOnScreen = false;
        GameFlow.HUDWindow.ObjectiveTracker.HideAllTracking(true);
        _goToQuestObjectiveButton.SetDisplay(false);
    }

    /// <summary>
    /// Reverses HideQuestTracker: both display flags on, everything shown through the HUD's
    /// objective tracker, and the go-to button shown.
    /// </summary>
    public void ShowQuestTracker()
    {
        GameFlow.HUDWindow.QuestTracker.CanDisplayOnScreen = true;
        GameFlow.HUDWindow.ObjectiveTracker.CanDisplayOnScreen = true;
        GameFlow.HUDWindow.ObjectiveTracker.HideAllTracking(false);
        _goToQuestObjectiveButton.SetDisplay(true);
    }
}
