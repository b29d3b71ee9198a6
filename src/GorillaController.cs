/*
 * Runs a gorilla set piece driven by server trigger updates plus a local interaction key. The
 * first TriggerUpdate with one interaction schedules an intro 1.4 s later that reveals renderers,
 * starts the animation sequence and shakes the camera twice. Later updates set a target state that
 * Update turns into sequence 3 or 5 and moves the hand collider in Z. While the player is inside
 * the trigger, a fresh interaction press either sets the inspected object or queues a
 * Trigger_SyncEvent to the server once per press.
 */
using UnityEngine;

public class GorillaController : MonoBehaviour
{
    private AnimationSequence _animationSequence;
    private bool _cameraShake;
    private float _timeBeforeShake;
    private TriggerReceiver _triggerReceiver;
    private Component[] _renderers;
    private bool _state;
    private bool _previousState;
    private AnimationController _animationController;
    private BoxCollider _hand;
    public Vector3 HandPositionStarted;
    public Vector3 HandPositionCompleted;
    /// <summary>
    /// Time after which the hand collider is moved to its final Z for the current state, 6.3 s
    /// after the state-change animation starts.
    /// </summary>
    private float _animationTiming;
    private bool _animationNextState;
    private bool _animationStarted;
    /// <summary>
    /// Intro start time; 0 means no intro pending.
    /// </summary>
    private float _startAnimationTimer;
    public bool InteractionTriggerInspector;
    private RoomManager _roomManager;
    /// <summary>
    /// Time of the last interaction press; a send counts only within 0.1 s of it.
    /// </summary>
    private float _hasBeenPressedTime;
    private bool _playerIn;
    public string InteractionWithId = "-1";
    /// <summary>
    /// Starts true so nothing is sent before the first press; each press clears it and each send
    /// sets it.
    /// </summary>
    private bool _isSend = true;

    public void Start()
    {
        _animationSequence = GetComponent<AnimationSequence>();
        _triggerReceiver = GetComponent<TriggerReceiver>();
        _renderers = GetComponentsInChildren<Renderer>();
        _animationController = GetComponent<AnimationController>();
        _hand = transform.FindChild("HandCollider").GetComponent<BoxCollider>();
        _roomManager = GameFlow.RoomManager;
    }

    public void Update()
    {
        if (_startAnimationTimer > 0 && _startAnimationTimer < Time.time)
        {
            StartDelayAnimation();
            _startAnimationTimer = 0;
        }

        if (_cameraShake == true && _timeBeforeShake < Time.time)
        {
            GameFlow.CameraManager.SetCamShake(1.0f, 7.0f, 15f);
            _cameraShake = false;
        }

        // State changes wait until intro sequences 0 and 1 are not playing.
        if (_animationNextState == true &&
            _animationController.CurrentlyPlayingAnimationName != "animationSequence0" &&
            _animationController.CurrentlyPlayingAnimationName != "animationSequence1")
        {
            // Starts a transition only when the state differs from the last applied one and
            // neither transition sequence 3 nor 5 is playing, so one transition runs at a time.
            if (_state && _previousState != _state && _animationController.CurrentlyPlayingAnimationName != "animationSequence5" && _animationController.CurrentlyPlayingAnimationName != "animationSequence3")
            {
                _previousState = _state;
                _animationTiming = Time.time + 6.3f;
                _hand.transform.position = new Vector3(_hand.transform.position.x, _hand.transform.position.y, 0);
                _animationSequence.PlaySequenceAtIndex(3, 1.0f);
            }
            else if (!_state && _previousState != _state &&  _animationController.CurrentlyPlayingAnimationName != "animationSequence3" && _animationController.CurrentlyPlayingAnimationName != "animationSequence5")
            {
                _previousState = _state;
                _animationTiming = Time.time + 6.3f;
                _hand.transform.position = new Vector3(_hand.transform.position.x, _hand.transform.position.y, -10f);
                _animationSequence.PlaySequenceAtIndex(5, 1.0f);
            }
            // After 6.3 s the hand moves to the opposite Z of the transition start: -10 for the
            // true state, 0 for the false state.
            if (_animationTiming <= Time.time)
            {
                if (_state)
                {
                    _hand.transform.position = new Vector3(_hand.transform.position.x, _hand.transform.position.y, -10f);
                }
                else
                {
                    _hand.transform.position = new Vector3(_hand.transform.position.x, _hand.transform.position.y, 0f);
                }
            }
        }

        if (GameFlow.InputController != null && GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput))
        {
            _hasBeenPressedTime = Time.time;
            _isSend = false;
        }

        // Requires the player inside the trigger, the key widget present and a press under 0.1 s
        // old; _isSend makes each press send at most once.
        if (_playerIn &&
            GameFlow.HUDWindow.InteractionKey &&
            (Time.time - _hasBeenPressedTime) < 0.1f &&
            _isSend == false)
        {
            GameFlow.Log("Interaction Key " + InteractionTriggerInspector);
            _isSend = true;
            if (InteractionTriggerInspector)
            {
                string ID = null;
                ObjectUniqueId identifier = GetComponent<ObjectUniqueId>();
                if (identifier)
                {
                    ID = identifier.ObjectId;
                }

                // The inspected object is set only when an ObjectUniqueId component is present.
                if (ID != null)
                {
                    GameGlobals.SetInspectedObject(this.gameObject);
                }
            }
            else
            {
                string NPCId = string.Empty;

                if (InteractionWithId != "-1") //Utilisation pour du faux GO avec only "activator"
                {
                    NPCId = InteractionWithId;
                }
                else
                {
                    ObjectUniqueId identifier = GetComponent<ObjectUniqueId>();
                    if (identifier)
                    {
                        NPCId = identifier.ObjectId;
                    }
                }
                // The ID is empty when there is no override and no ObjectUniqueId.
                Trigger_SyncEvent stateSyncEvent = new Trigger_SyncEvent(NPCId, Clock.time, false, string.Empty, true);
                _roomManager.PushEventInServerQueue(stateSyncEvent);
            }
        }
    }

    /// <summary>
    /// Reveals the gorilla and arms its trigger receiver; the Update loop fires the second,
    /// stronger shake 0.8 s later.
    /// </summary>
    private void StartDelayAnimation()
    {
        _animationSequence.StartSequence();
        _timeBeforeShake = Time.time + 0.8f;
        _cameraShake = true;
        _triggerReceiver.DisabledUntilTriggered = false;
        foreach (Renderer ren in _renderers)
        {
            ren.enabled = true;
        }
        GameFlow.CameraManager.SetCamShake(1.0f, 4.0f, 15f);
    }

    private void OnSyncEvent(SyncEvent receivedEvent)
    {
        if (receivedEvent.Type == SyncEvent.EventType.TriggerUpdate)
        {
            TriggerUpdate_SyncEvent interactionEvent = new TriggerUpdate_SyncEvent(receivedEvent);
            // The first event with exactly one interaction starts the intro; any other event sets
            // the target state, true once interactions exceed 1.
            if (!_animationStarted && interactionEvent.NbInteractions == 1)
            {
                _animationStarted = true;
                _startAnimationTimer = Time.time + 1.4f;
            }
            else
            {
                _animationNextState = true;
                _state = interactionEvent.NbInteractions > 1 ? true : false;
            }
        }
    }

    private void OnTriggerEnter(Collider hit)
    {
        // The key prompt shows only outside loading screens and while the player is not spawning.
        if (hit.gameObject.tag == "Player" && GameFlow.HUDWindow.InteractionKey && ! GameFlow.IsLoadingScreenEnable() && GameFlow.Player.GetComponent<StateMachine>().GetCurrentState().GetType() != typeof(StateSpawn))
        {
            GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, GameFlow.Slave.transform);
            _playerIn = true;
        }
    }

    private void OnTriggerExit(Collider hit)
    {
        if (hit.gameObject.tag == "Player" && GameFlow.HUDWindow.InteractionKey)
        {
            GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
        }
        // Leaving the trigger clears the inspector if this object is the one inspected.
        if (InteractionTriggerInspector && this.gameObject == GameGlobals.InspectorData.InspectedObject)
        {
            GameGlobals.ResetInspector();
        }
        if (hit.gameObject.tag == "Player")
        {
            _playerIn = false;
        }
    }
}
