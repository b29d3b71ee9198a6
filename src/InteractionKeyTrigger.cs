/*
 * Shows an interaction key prompt on the HUD while the player overlaps this trigger. When the
 * interaction input is pressed, it sends an interaction for an object chosen by id, either as a
 * sync event in the server queue or as a local "Interaction" message. Unity trigger messages are
 * forwarded, only while the component is enabled, to a TriggerHandler built in Awake, which calls
 * the enter, stay and exit callbacks; entry sets _playerIn and exit clears it. Update debounces
 * presses and uses _isSend to allow at most one send per accepted press. With StartTimer set,
 * player input is blocked until ReceivedInteract clears the timer or five seconds pass.
 */
using System;
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/InteractionKeyTrigger")]
public class InteractionKeyTrigger : DataComponentAccessor
{
    /////////////////////////////////////////////////////////
    // Variables
    /////////////////////////////////////////////////////////

    protected bool _enabled = true;
    /// <summary>
    /// Separate from MonoBehaviour.enabled: this flag only stops the entry callback from showing
    /// the prompt and marking the player as inside, while the built-in enabled flag stops all
    /// trigger forwarding.
    /// </summary>
    public bool Enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            _enabled = value;
        }
    }

    /// <summary>
    /// "-1" means no explicit target; the id then comes from the ObjectUniqueId on
    /// _usedTransformed.
    /// </summary>
    public string InteractionWithId = "-1";

    /// <summary>
    /// When true, the prompt anchor and the id come from this object's own transform; otherwise
    /// they come from its parent.
    /// </summary>
    public bool UsingObjectCollision = false;
    public KeyCode InteractionKey = KeyCode.RightControl;
    public bool InteractionTriggerInspector = false;
    public Transform AttachTo = null;
    public float KeyInteractionOffsetX = 0.0f;
    public float KeyInteractionOffsetY = 0.0f;
    public bool LocalInteraction = false;
    public bool StartTimer = false;
    public bool BridgeInteraction = false;
    /// <summary>
    /// Time of the last accepted interaction press; Update sends only within 0.1 s of it and
    /// accepts a new press only after 0.5 s.
    /// </summary>
    protected float _hasBeenPressedTime;

    /// <summary>
    /// Set once the current press has been handled, so the 0.1 s window cannot send twice; a newly
    /// accepted press and the exit callback both clear it.
    /// </summary>
    protected bool _isSend = false;
    protected bool _playerIn = false;
    public bool PlayerIn
    {
        get
        {
            return _playerIn;
        }
        set
        {
            _playerIn = value;
        }
    }
    protected Transform _usedTransformed = null;

    // Handler
    protected TriggerHandler _triggerHandler = null;

    // Portal
    protected PortalController _portalController = null;

    // Timer
    protected bool _interactionTimerStarted = false;
    protected float _interactionTimer = 0.0f;

    // Database
    protected string _msgDeadError = "V_DEAD_ERROR";

    /////////////////////////////////////////////////////////
    // Awake
    /////////////////////////////////////////////////////////
    public virtual void Awake()
    {
        // Built in Awake so that the handler exists before any trigger message or Update reaches
        // it.
        _triggerHandler = new TriggerHandler(new TriggerHandler.OnTriggerDelegate(TriggerEnterCB), new TriggerHandler.OnTriggerDelegate(TriggerStayCB), new TriggerHandler.OnTriggerDelegate(TriggerExitCB));
    }

    /////////////////////////////////////////////////////////
    // Start
    /////////////////////////////////////////////////////////
    public virtual void Start()
    {
        _usedTransformed = UsingObjectCollision ? this.transform : this.transform.parent;

        // _msgDeadError first holds the localization key and is then replaced by its text through
        // the out parameter.
        GameGlobals.LocalizationHandler.GetUIText(_msgDeadError, out _msgDeadError);
    }

    /////////////////////////////////////////////////////////
    // Trigger Callback
    /////////////////////////////////////////////////////////
    protected virtual void TriggerEnterCB(Collider hit)
    {
        // Entry is ignored while the HUD has no interaction key widget, this trigger is disabled,
        // a loading screen is up or input is blocked; TriggerStayCB retries it on later frames.
        if (GameFlow.HUDWindow.InteractionKey && _enabled && !GameFlow.IsLoadingScreenEnable() && GameFlow.InputController != null && !GameFlow.InputController.IsInputBlocked())
        {
            // A bridge trigger does nothing while the player is already in StateCrossBridge.
            if (!BridgeInteraction || GameFlow.Player.GetComponent<StateMachine>().GetCurrentState().GetType() != typeof(StateCrossBridge))
            {
                PortalController tmpPortalController = null;
                NPCController tmpNpcController = null;

                if (base.gameObject.transform.parent != null)
                {
                    tmpPortalController = base.gameObject.transform.parent.GetComponent<PortalController>();
                    tmpNpcController = base.gameObject.transform.parent.GetComponent<NPCController>();
                }

                if (tmpPortalController != null)
                {
                    _portalController = tmpPortalController;
                }

                if (BridgeInteraction)
                {
                    // On a bridge, the key points toward the other plane: DownArrow when the
                    // player is on the back plane, UpArrow otherwise.
                    InteractionKey = GameFlow.PlayerStatus.IsOnBackPlane() ? KeyCode.DownArrow : KeyCode.UpArrow;
                }
                // Locked portals and NPCs that are already interacting get no prompt, but
                // _playerIn is still set below so Update can react to presses.
                if (tmpPortalController == null || !tmpPortalController.IsLocked())
                {
                    if (tmpNpcController == null || !tmpNpcController.IsInteracting)
                    {
                        Display(true);
                    }
                }

                _playerIn = true;
            }
        }
    }

    /// <summary>
    /// Calls the Unity OnTriggerEnter, which routes back through the handler to TriggerEnterCB, so
    /// an entry refused earlier is retried on every stay until it succeeds; bridge triggers are
    /// left out of this retry.
    /// </summary>
    protected virtual void TriggerStayCB(Collider hit)
    {
        if (!BridgeInteraction && GameFlow.InputController != null && !GameFlow.InputController.IsInputBlocked())
        {
            if (!_playerIn)
            {
                OnTriggerEnter(hit);
            }
        }
    }

    protected virtual void TriggerExitCB(Collider hit)
    {
        // Hides the prompt and, if this trigger's object is currently inspected, resets the
        // inspector, then clears both flags so the next entry starts fresh.
        if (GameFlow.HUDWindow.InteractionKey)
        {
            Display(false);
        }
        // Deactivate ui
        if (InteractionTriggerInspector && _usedTransformed.gameObject == GameGlobals.InspectorData.InspectedObject)
        {
            GameGlobals.ResetInspector();
        }

        GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);

        _playerIn = false;
        _isSend = false;
    }

    /////////////////////////////////////////////////////////
    // Unity methods
    /////////////////////////////////////////////////////////
    private void OnTriggerEnter(Collider hit)
    {
        // Forwarding is gated by the built-in enabled flag, not by the Enabled property.
        if (enabled)
        {
            _triggerHandler.OnTriggerEnter(hit);
        }
    }

    private void OnTriggerStay(Collider hit)
    {
        if (enabled)
        {
            _triggerHandler.OnTriggerStay(hit);
        }
    }

    private void OnTriggerExit(Collider hit)
    {
        if (enabled)
        {
            _triggerHandler.OnTriggerExit(hit);
        }
    }

    /////////////////////////////////////////////////////////
    // Update
    /////////////////////////////////////////////////////////
    protected virtual void Update()
    {
        // The handler does its own per-frame work before the input checks below.
        _triggerHandler.Update();

        // Debounce: a press counts only if more than 0.5 s have passed since the last accepted
        // one. Example: after a press accepted at 10.0, a press at 10.3 is ignored, and one at
        // 10.6 is accepted and re-arms _isSend.
        if (GameFlow.InputController != null &&
            GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput) &&
            Mathf.Abs(Time.time - _hasBeenPressedTime) > 0.5f)
        {
            _hasBeenPressedTime = Time.time;
            _isSend = false;
        }

        // For a portal, a press, or the portal already being inspected by key press, puts a locked
        // portal into the inspector instead of interacting with it.
        if (_playerIn && GameFlow.InputController != null && _portalController != null && GameGlobals.InspectorData != null)
        {
            if (GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput) ||
                (GameGlobals.InspectorData.InspectedObject == _portalController.gameObject &&
                 GameGlobals.InspectorData.Technique == InspectorDefines.TriggeredTechnique.KeyPressed))
            {
                if (_portalController.IsLocked())
                {
                    GameGlobals.SetInspectedObject(_portalController.gameObject, InspectorDefines.PositioningStrategy.ObjectPosition, InspectorDefines.TriggeredTechnique.KeyPressed);
                }
            }
        }

        // Sends only within the 0.1 s after an accepted press, while CanInteract holds and nothing
        // has been sent yet for that press.
        if (_playerIn && GameFlow.HUDWindow.InteractionKey && CanInteract() && Time.time - _hasBeenPressedTime < 0.1f && !_isSend)
        {
            // A dead player gets the localized error message, and returning here skips the timeout
            // check for this frame.
            if (GameFlow.PlayerStatus.Dead())
            {
                GameFlow.HUDWindow.PopupMessage(_msgDeadError);
                return;
            }
            else
            {
                _isSend = true;
                // Inspector triggers open the inspector on their object instead of sending
                // anything, and only when that object carries an ObjectUniqueId.
                if (InteractionTriggerInspector)
                {
                    string tmpId = null;

                    var uniqueId = _usedTransformed.GetComponent<ObjectUniqueId>();
                    if (uniqueId)
                    {
                        tmpId = uniqueId.ObjectId;
                    }

                    if (tmpId != null)
                    {
                        GameGlobals.SetInspectedObject(_usedTransformed.gameObject);
                    }
                }
                else
                {
                    // Get Interacting Object Unique Id
                    string tmpObj01Id = string.Empty;
                    if (InteractionWithId != "-1")
                    {
                        tmpObj01Id = InteractionWithId;
                    }
                    else
                    {
                        var uniqueId = _usedTransformed.GetComponent<ObjectUniqueId>();
                        if (uniqueId)
                        {
                            tmpObj01Id = uniqueId.ObjectId;
                        }
                    }

                    // Looks up the target so that a vendor NPC can be detected; if no id was
                    // found, tmpObj01Id stays empty.
                    GameObject tmpLevelObject = GameFlow.GetSceneObject(tmpObj01Id);
                    NPCController tmpNPCController = null;
                    if (tmpLevelObject)
                    {
                        tmpNPCController = tmpLevelObject.GetComponent<NPCController>();
                    }

                    // A vendor NPC (a status above Dialog) blocks new interaction while trade is
                    // unavailable; the event below is still sent.
                    if (!GameFlow.HUDWindow.GetTradeAvailable &&
                        tmpNPCController != null &&
                        tmpNPCController.NpcStatus > NPCController.NPCStatus.Dialog)
                    {
                        // In this branch the loading timer is not started, so input stays
                        // unblocked for this send.
                        GameGlobals.Notifier.Notify(GameError.Code.ADMIN_LIVETOOLS_CLOSETRADE);
                    }
                    else if (StartTimer)
                    {
                        // Starts the five-second timeout checked at the end of Update;
                        // ReceivedInteract or the local branch clears it.
                        _interactionTimerStarted = true;
                        _interactionTimer = Time.time;

                        GameFlow.HUDWindow.OpenLoadingTimer(true);
                        GameFlow.HUDWindow.BlockPlayerInput(true);
                    }

                    // Remote interactions go to the server queue as a Trigger_SyncEvent stamped
                    // with Clock.time.
                    if (!LocalInteraction)
                    {
                        Trigger_SyncEvent tmpEvent = new Trigger_SyncEvent(tmpObj01Id, Clock.time, false, string.Empty, true);

                        // Log of player and slave trying to trigger an object.
                        GameFlow.Log(string.Format("Interaction: interact ID = {0}, object Interact = {1}, slaveName = {2}, playerName = {3}", tmpObj01Id, transform.parent == null ? name : transform.parent.name, GameFlow.Slave.name, GameFlow.PartyManager.GetPlayerName(0)));

                        // A portal among the parent's children marks this interaction as a level
                        // load, recording when it began and from which level.
                        PortalController pc = transform.parent != null ? transform.parent.gameObject.GetComponentInChildren<PortalController>() : null;
                        if (pc != null)
                        {
                            GameFlow.LoadStartTime = Time.time;
                            GameFlow.LoadStartLevel = GameFlow.LevelName;
                        }

                        GameFlow.RoomManager.PushEventInServerQueue(tmpEvent);
                    }
                    else
                    {
                        // Local interactions message the scene object directly, and because no
                        // server reply will arrive, the timer flag is cleared at once.
                        GameObject tmpGameObject = GameFlow.GetSceneObject(tmpObj01Id);
                        if (tmpGameObject != null)
                        {
                            if (StartTimer)
                            {
                                _interactionTimerStarted = false;
                            }

                            tmpGameObject.SendMessage("Interaction", null, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }
            }
        }

        if (_interactionTimerStarted)
        {
            // Example: for a timer started at 20.0, the first frame after 25.0 closes the loading
            // timer and releases input.
            if (Time.time - _interactionTimer > 5f)
            {
                Debug.LogError("We unlocked inputs from <" + gameObject.name + "> because the server interaction took too long (more than " + 5f + " seconds)");

                GameFlow.HUDWindow.OpenLoadingTimer(false);

                // Unblocks only if the HUD still reports blocked input.
                if (GameFlow.HUDWindow.IsInputBlocked())
                {
                    GameFlow.HUDWindow.BlockPlayerInput(false);
                }

                _interactionTimerStarted = false;
            }
        }

    }

    /////////////////////////////////////////////////////////
    // Helpers
    /////////////////////////////////////////////////////////
    protected virtual bool CanInteract()
    {
        // True when the HUD reports this trigger's key as the one displayed, or, for a portal,
        // when GameFlow.AccessRights is positive.
        return GameFlow.HUDWindow.InteractionKey.RequestedKeyDisplayed(this) || (_portalController != null && GameFlow.AccessRights > 0);
    }

    /////////////////////////////////////////////////////////
    // Server call backs
    /////////////////////////////////////////////////////////
    public void ReceivedInteract()
    {
        // Clearing the flag stops the five-second timeout check in Update.
        _interactionTimerStarted = false;
    }


    // Interaction button display
    public void Display(bool display)
    {
        // AttachTo, when set, overrides where the prompt is anchored, and the two offsets shift
        // the prompt from that transform.
        Transform usedTransform = (AttachTo != null ? AttachTo : _usedTransformed.transform);

        GameFlow.HUDWindow.InteractionKey.DisplayKey(display, this, InteractionKey, usedTransform, new Vector2(KeyInteractionOffsetX, KeyInteractionOffsetY));
    }
}
