/*
 * Drives an interactive chest. While the player stands in its trigger and presses the interaction
 * key, a gather meter runs for GatherTime seconds. Then a trigger event goes to the server, and
 * the server's reply sets whether the chest is opened or closed. Dailies events from the server
 * supply activation periods that make a collected chest reset itself later. For loyalty chests,
 * the same events supply the looted and upcoming rewards used by the inspector text and the
 * loyalty menu. Update ties these together each frame: it forces an exit when trigger contact
 * lapses, resets chests whose reactivation time has passed, advances the interaction states and
 * opens the loyalty menu once input is unblocked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public abstract class BaseChestController : CollectibleController, IInspectable
{
    public enum ChestState { Opened, Closed }

    public enum DailyMode
    {
        None,
        RestMode,
        CalendarMode,
        CalendarDurationMode,
        Unknown
    }

    public enum InteractionState
    {
        Idle,
        Requested,
        Sent,
    }

    /// <summary>
    /// Seconds the chest waits in the Sent state for a server reply before it returns to Idle and
    /// accepts a new key press.
    /// </summary>
    private const float INTERACTION_TIME_OUT = 4f;

    public Transform InteractionJoint;
    public float InteractionJointOffsetX;
    public float KeyInteractionOffsetX;
    public float KeyInteractionOffsetY;
    public Texture2D Icon;
    [MQ()]
    public bool IsLoyaltyChest;
    [MQ()]
    public bool IsLootByPlayerLevel;
    [MQ()]
    public bool IsInviteOnly;

    public string OpenChestSound = string.Empty;
    public string OpeningChestSound = string.Empty;
    public float GatherTime = 2.0f;
    [MQ()]
    public string TimedEventName = string.Empty;
    public string SpecificLoyaltyMenuBck = string.Empty;
    private DailyMode _dailyMode = DailyMode.None;
    /// <summary>
    /// Set by ProcessDailiesEvent; float.MaxValue means no reactivation is scheduled, and 0 means
    /// none is pending, because Update only resets a chest for a nonzero value.
    /// </summary>
    private float _reactivationTime = float.MaxValue;
    private List<ActivationPeriod> _reactivationPeriods = new List<ActivationPeriod>();
    /// <summary>
    /// OnTriggerStay stamps the contact time each physics step, and Update forces an exit once no
    /// stamp arrives for more than _forceExitDelay seconds; -1 means no contact is recorded.
    /// </summary>
    private bool _playerIn;
    private float _inCollisionTime = -1f;
    private float _forceExitDelay = 0.4f;
    /// <summary>
    /// These two hold localization keys until Start replaces each one with its localized text
    /// through GetUIText.
    /// </summary>
    private string _chestTimeStr = "ChestTime";
    private string _loyalty_Chest_INSP_time = "Loyalty_Chest_INSP_time";
    protected string _emoteToPlay = "OpenChest";
    /// <summary>
    /// Idle until the key is pressed, Requested while the gather meter runs, and Sent after the
    /// server event is pushed, until a trigger event or the timeout returns it to Idle.
    /// </summary>
    InteractionState _interactionRequested = InteractionState.Idle;
    float _gatherEndTime = 0;
    float _finalInterp = 0.0f;
    Vector3 _fromPosition;
    AvatarController _avatarController;
    float _interactionSentTimer = float.MinValue;
    float _expires;
    /// <summary>
    /// Loyalty data filled by ProcessDailiesEvent: _lootedItemAmount counts entries already looted,
    /// _maxItemsToLoot counts all entries, _lastCategoryID is the final reward's category (0 if
    /// none), and _expires is in room time.
    /// </summary>
    int _lastCategoryID;
    int _lootedItemAmount;
    int _maxItemsToLoot;
    UIInspector _inspector;
    LoyaltyMenu.LoyaltyMenuInfo _loyaltyMenuInfo;
    bool _loyaltyMenuRdyToOpen;
    float _unblockTime;

    /// <summary>
    /// Immutable UTC begin and end pair built from the dailies event.
    /// </summary>
    private class ActivationPeriod
    {
        private DateTime _begin;
        private DateTime _end;

        public ActivationPeriod(DateTime b, DateTime e)
        {
            this._begin = b;
            this._end = e;
        }

        public DateTime Begin
        {
            get { return this._begin; }
        }

        public DateTime End
        {
            get { return this._end; }
        }
    };
    #region inspection
    void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {

    }

    void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {

    }
    /// <summary>
    /// For loyalty chests with a scheduled reactivation, fills a localized template that has tagged
    /// sections. For rest-mode chests that are collected, it fills the chest time text instead. Any
    /// other chest leaves the description untouched.
    /// </summary>
    void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        //is it a chest for all day?
        if (IsLoyaltyChest && _reactivationTime != float.MaxValue)
        {
            //First let's rewrite the timer informations
            //that means erase the part not corresponding to the chest's state and rewrite it for activation
            if (_state == CollectibleState.Collected) //not available
            {
                int indexBeginRemove = _loyalty_Chest_INSP_time.IndexOf("<available>");
                int indexEndRemove = _loyalty_Chest_INSP_time.IndexOf("</available>") + "</available>".Length;
                inspectorInfos.Description = _loyalty_Chest_INSP_time.Remove(indexBeginRemove, indexEndRemove - indexBeginRemove);
                inspectorInfos.Description = inspectorInfos.Description.Replace("<notavailable>", string.Empty);
                inspectorInfos.Description = inspectorInfos.Description.Replace("</notavailable>", string.Empty);
            }
            else
            {
                int indexBeginRemove = _loyalty_Chest_INSP_time.IndexOf("<notavailable>");
                int indexEndRemove = _loyalty_Chest_INSP_time.IndexOf("</notavailable>") + "</notavailable>".Length;
                inspectorInfos.Description = _loyalty_Chest_INSP_time.Remove(indexBeginRemove, indexEndRemove - indexBeginRemove);
                inspectorInfos.Description = inspectorInfos.Description.Replace("<available>", string.Empty);
                inspectorInfos.Description = inspectorInfos.Description.Replace("</available>", string.Empty);
            }

            //day increment
            int day = ((_maxItemsToLoot == _lootedItemAmount) || (_expires - Clock.time) < 0)? 1 : _lootedItemAmount + 1;
            // The day shown is one past the looted count, so 3 of 7 looted gives day 4. It
            // restarts at 1 when every entry is looted or the expiry time has passed.
            inspectorInfos.Description = inspectorInfos.Description.Replace("<day>", day.ToString());

            //timer
            TimeSpan remainingTime = TimeSpan.FromSeconds(_reactivationTime - Clock.time);
            // The remaining time is the reactivation room time minus Clock.time, so a reactivation
            // 90 seconds away is formatted from a 90-second TimeSpan.
            string displayTimeString = TextProcessor.Time(remainingTime);
            inspectorInfos.Description = inspectorInfos.Description.Replace("<availablein>", displayTimeString);

            //final day loot
            string finalDayLootName = string.Empty;
            // Category 0 means the dailies event had no final category, and the tag is then
            // replaced by an empty name.
            if (_lastCategoryID != 0)
            {
                LootsInfoXML.LootsInfoInfo currentLootInfo = GameFlow.LootsInfoXML.GetLootsInfoInfo(_lastCategoryID);
                if (currentLootInfo != null)
                {
                    finalDayLootName = GameGlobals.LocalizationHandler.GetLocalizationTextById(currentLootInfo.DisplayNameID);
                }
            }
            inspectorInfos.Description = inspectorInfos.Description.Replace("<finaldayloot>", finalDayLootName);
        }
        else if (_dailyMode == DailyMode.RestMode && _state == CollectibleState.Collected)
        {
            TimeSpan remainingTime = TimeSpan.FromSeconds(_reactivationTime - Clock.time);
            string displayTimeString = TextProcessor.Time(remainingTime);
            // The formatted time is wrapped in a color tag before it replaces <time> in the
            // localized chest time text.
            inspectorInfos.Description = _chestTimeStr.Replace("<time>", "<color = 88ff88>" + displayTimeString + "</color>");
        }
    }
    #endregion


    public DailyMode ReactivationMode
    {
        get { return _dailyMode; }
    }
    public float ReactivationTime
    {
        get { return _reactivationTime; }
    }

    /// <summary>
    /// Re-fetches the particle and sound controllers that the base Awake also looks up, localizes
    /// both templates and registers both chest sounds.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        _particleController = GetComponent<ParticlesController>();
        _soundController = GetComponent<SoundController>();
        _inspector = GetComponent<UIInspector>();
        GameGlobals.LocalizationHandler.GetUIText(_chestTimeStr, out _chestTimeStr);
        GameGlobals.LocalizationHandler.GetUIText(_loyalty_Chest_INSP_time, out _loyalty_Chest_INSP_time);
        AddSound(OpenChestSound);
        AddSound(OpeningChestSound);
    }

    /// <summary>
    /// Loads the named sound bank and appends the name to the controller's list only once; a
    /// missing controller or an empty name does nothing.
    /// </summary>
    private void AddSound(string soundName)
    {
        if (_soundController != null && !string.IsNullOrEmpty(soundName))
        {
            _soundController.AddSoundBank(soundName);

            if (!_soundController.SoundName.Contains(soundName))
            {
                _soundController.SoundName.Add(soundName);
            }
        }
    }

    /// <summary>
    /// Returns the chest to Active and replays the first prefab particle if there is one. It shows
    /// the interaction key again if the player is still inside, since OnTriggerEnter will not fire
    /// again.
    /// </summary>
    public virtual void ResetChest()
    {
        if (_particleController.PrefabParticles.Count > 0)
        {
            _particleController.PlayParticles(_particleController.PrefabParticles[0], transform, -1, transform.position);
        }
        _state = CollectibleState.Active;
        if (_playerIn)
        {
            GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, InteractionJoint, new Vector2(KeyInteractionOffsetX, KeyInteractionOffsetY));
        }
    }

    /// <summary>
    /// Replaces the base behaviour, so the object is never destroyed here. An args[0] of 0
    /// (ChestState.Opened) marks the chest Collected and any other number marks it Active. A
    /// TriggerReceiver gated by DisabledUntilTriggered forces Active, and InteractionJoint falls
    /// back to this transform. Empty args change nothing.
    /// </summary>
    public override void OnInitData(List<string> args)
    {
        if (args.Count > 0)
        {
            int dataState = int.Parse(args[0], CultureInfo.InvariantCulture);
            _state = (dataState == (int)ChestState.Opened) ? CollectibleState.Collected : CollectibleState.Active;

            if (GetComponent<TriggerReceiver>() != null && GetComponent<TriggerReceiver>().DisabledUntilTriggered)
            {
                _state = CollectibleState.Active;
            }

            if (InteractionJoint == null)
            {
                InteractionJoint = this.transform;
            }
        }
    }

    /// <summary>
    /// ActivationPeriods is a list of 'begin:length' pairs separated by '='. Begin is in Unix
    /// seconds, and the second number is added to it as seconds. Pieces without exactly two parts
    /// are skipped.
    /// </summary>
    protected override void ProcessDailiesEvent(Dailies_SyncEvent syncEvent)
    {
        _dailyMode = (DailyMode)syncEvent.Mode;

        _reactivationPeriods = new List<ActivationPeriod>();

        string[] periodStrings = syncEvent.ActivationPeriods.Split('=');

        foreach (string periods in periodStrings)
        {
            string[] intervals = periods.Split(':');
            if (intervals.Length == 2)
            {
                long begin = long.Parse(intervals[0]);
                long end = long.Parse(intervals[1]);

                DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime begindt = time.AddSeconds(begin);
                DateTime enddt = begindt + TimeSpan.FromSeconds(end);

                _reactivationPeriods.Add(new ActivationPeriod(begindt, enddt));
            }
        }

        // Only the first period sets the reactivation, converted to room time. A begin already in
        // the past yields 0, which Update treats as nothing pending.
        if (_reactivationPeriods.Count > 0)
        {
            _reactivationTime = (float)Clock.DateTimeToRoomTime(_reactivationPeriods[0].Begin);
            _reactivationTime = (_reactivationTime > 0) ? _reactivationTime : 0;
        }

        // For example, Sequence '5,9' and Categories '1,2,3,4' give [5 looted, 9 looted, 3, 4], so
        // _lootedItemAmount is 2 and _maxItemsToLoot is 4. Categories at indices already covered
        // by the sequence are skipped.
        if(IsLoyaltyChest)
        {
            _loyaltyMenuInfo = new LoyaltyMenu.LoyaltyMenuInfo(SpecificLoyaltyMenuBck);

            string[] sequenceStrings = syncEvent.Sequence.Split(',');
            foreach (string sequenceStr in sequenceStrings)
            {
                if (sequenceStr != string.Empty)
                {
                    int sequence = int.Parse(sequenceStr, CultureInfo.InvariantCulture);
                    _loyaltyMenuInfo.LoyaltyLootDetailList.Add(new LoyaltyMenu.LoyaltyLootDetail(sequence, true));
                }
            }

            _lootedItemAmount = _loyaltyMenuInfo.LoyaltyLootDetailList.Count;

            string[] categoryStrings = syncEvent.Categories.Split(',');
            for (int i = _loyaltyMenuInfo.LoyaltyLootDetailList.Count; i < categoryStrings.Length; ++i)
            {
                if (categoryStrings[i] != string.Empty)
                {
                    int category = int.Parse(categoryStrings[i], CultureInfo.InvariantCulture);
                    _loyaltyMenuInfo.LoyaltyLootDetailList.Add(new LoyaltyMenu.LoyaltyLootDetail(category, false));
                }
            }

            _maxItemsToLoot = _loyaltyMenuInfo.LoyaltyLootDetailList.Count;

            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Expires is read as milliseconds since the Unix epoch, unlike the periods, which are
            // in seconds.
            DateTime expireDate = time.AddMilliseconds(syncEvent.Expires);
            _expires = (float)Clock.DateTimeToRoomTime(expireDate);
            // The last non-empty category is the final day's reward; empty entries are skipped.
            int lastCategoryIndex = categoryStrings.Length - 1;
            while (lastCategoryIndex >= 0 && categoryStrings[lastCategoryIndex] == string.Empty)
            {
                --lastCategoryIndex;
            }
            // For example, Categories '3,4,' resolves to 4, and a list of only empty entries gives
            // 0.
            _lastCategoryID = (lastCategoryIndex >= 0) ? int.Parse(categoryStrings[lastCategoryIndex], CultureInfo.InvariantCulture) : 0;
        }
    }

    /// <summary>
    /// Called when the loot wheel finishes; Update then opens the loyalty menu once input has
    /// stayed unblocked for half a second.
    /// </summary>
    public void WheelOfLootDoneCB()
    {
        _loyaltyMenuRdyToOpen = true;
    }

    /// <summary>
    /// Server reply to a chest trigger: Activate true means opened (Collected). Resetting to Idle
    /// also ends the Sent wait before its timeout.
    /// </summary>
    protected override void ProcessTriggerEvent(Trigger_SyncEvent syncEvent)
    {
        _interactionRequested = InteractionState.Idle;
        _state = (syncEvent.Activate) ? CollectibleState.Collected : CollectibleState.Active;
    }

    /// <summary>
    /// Party chest events use the opposite meaning. PartyChestActivate true makes the chest Active
    /// and starts the first two prefab particles, and false stops them, so at least two prefab
    /// particles are expected.
    /// </summary>
    protected override void ProcessPartyChestEvent(Trigger_SyncEvent syncEvent)
    {
        _interactionRequested = InteractionState.Idle;
        _state = (syncEvent.PartyChestActivate) ? CollectibleState.Active : CollectibleState.Collected;

        if (_state == CollectibleState.Active)
        {
            _particleController.PlayParticles((string)_particleController.PrefabParticles[0], transform, -1, transform.position);
            _particleController.PlayParticles((string)_particleController.PrefabParticles[1], transform, -1, transform.position);
        }
        else
        {
            _particleController.StopParticles((string)_particleController.PrefabParticles[0]);
            _particleController.StopParticles((string)_particleController.PrefabParticles[1]);
        }
    }

    /// <summary>
    /// Overrides the collectible pickup, so touching the chest only shows the interaction key and
    /// never sends an event. The key appears for an Active chest, or for a Collected one with a
    /// scheduled reactivation, unless a TriggerReceiver still gates it.
    /// </summary>
    public override void OnTriggerEnter(Collider hit)
    {
        if (hit.gameObject.tag == "Player" && !GameFlow.IsLoadingScreenEnable())
        {
            _playerIn = true;
            if (_state == BaseChestController.CollectibleState.Active || (_state == BaseChestController.CollectibleState.Collected && _reactivationTime != float.MaxValue))
            {
                TriggerReceiver receiverTr = GetComponent<TriggerReceiver>();
                if (receiverTr == null || !receiverTr.DisabledUntilTriggered || receiverTr.Active)
                {
                    GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, InteractionJoint, new Vector2(KeyInteractionOffsetX, KeyInteractionOffsetY));
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the contact time, and re-enters if a forced exit cleared _playerIn while the
    /// player was still inside.
    /// </summary>
    void OnTriggerStay(Collider hit)
    {
        _inCollisionTime = Time.time;
        if (!_playerIn)
        {
            OnTriggerEnter(hit);
        }
    }

    /// <summary>
    /// Any collider leaving clears the contact stamp; only the player hides the key and releases
    /// the avatar that was being slid into place.
    /// </summary>
    protected virtual void OnTriggerExit(Collider hit)
    {
        _inCollisionTime = -1f;
        if (hit.gameObject.tag == "Player")
        {
            _playerIn = false;
            GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
            _avatarController = null;
        }
    }

    protected override void Update()
    {
        // Forces an exit when OnTriggerStay has not stamped contact for more than 0.4 seconds.
        if (GameFlow.Player != null && _playerIn == true && _inCollisionTime != -1f && Time.time - _inCollisionTime > _forceExitDelay)
        {
            OnTriggerExit(GameFlow.Player.collider);
        }
        // Zeroing _reactivationTime makes the reset happen only once, until a new dailies event
        // schedules another.
        if (_state == CollectibleState.Collected && _reactivationTime != 0 && _reactivationTime < Clock.time)
        {
            _reactivationTime = 0;
            ResetChest();
        }

        if (_playerIn)
        {
            if (_state == CollectibleState.Active)
            {
                if (_interactionRequested == InteractionState.Idle && GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput))
                {
                    State curState = GameFlow.PlayerController.GetSM().GetCurrentState();
                    // An interaction can only start while the player is idle or swimming.
                    if (curState.GetType() == typeof(StateIdle) || curState.GetType() == typeof(StateSwim))
                    {
                        GameFlow.StateActEmote.SetEmoteChosen(_emoteToPlay);
                        _interactionRequested = InteractionState.Requested;
                        // For example, with GatherTime 2, a press at Time.time 10 ends the meter
                        // at 12.
                        _gatherEndTime = Time.time + GatherTime;
                        GameFlow.HUDWindow.ShowMeter(_gatherEndTime, InteractionJoint, new Vector2(this.InteractionJointOffsetX, 0));
                        GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
                        if (!string.IsNullOrEmpty(OpeningChestSound))
                        {
                            _soundController.PlaySound(OpeningChestSound);
                        }
                        _finalInterp = 0.0f;
                        _avatarController = GameFlow.Player.GetComponent<AvatarController>();
                    }
                }
                else if (_interactionRequested == InteractionState.Requested)
                {
                    StateMachine machineState = GameFlow.PlayerController.gameObject.GetComponent<StateMachine>();
                    // Another key or a frozen player cancels the gather, stopping the emote, the
                    // meter and the opening sound.
                    if ((GameFlow.InputController.AnyKeyDown() && !GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput)) // any key has been pressed during the meter
                        || (machineState != null && machineState.GetCurrentState().GetType() == typeof(StateFreeze))) // player freezed
                    {
                        _interactionRequested = InteractionState.Idle;
                        GameFlow.StateActEmote.EmotePlaying = "StopEmote";
                        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Meter);
                        if (!string.IsNullOrEmpty(OpeningChestSound))
                        {
                            _soundController.StopSoundByName(OpeningChestSound);
                        }
                        _avatarController = null;
                    }
                }

                // When the gather ends, the state moves to Sent and one trigger event with this
                // object's id is pushed. The timer starts so that a missing reply does not block
                // the chest.
                if (_interactionRequested == InteractionState.Requested && Time.time > _gatherEndTime)
                {
                    _interactionRequested = InteractionState.Sent;
                    _interactionSentTimer = INTERACTION_TIME_OUT;
                    GameFlow.StateActEmote.EmotePlaying = "StopEmote";
                    Trigger_SyncEvent syncEvent = new Trigger_SyncEvent(_objectID, Clock.time, false, GameFlow.Slave.name, true);
                    GameFlow.RoomManager.PushEventInServerQueue(syncEvent);
                    _avatarController = null;
                }
                else if (_avatarController != null) // interaction is in progress
                {
                    // _fromPosition is captured on the first frame, then _finalInterp rises by 5
                    // per second and reaches 1 in 0.2 s, about 12 frames at 60 fps. The avatar's x
                    // moves to the joint plus InteractionJointOffsetX, y stays at the avatar's
                    // current y, and z stays at the starting z.
                    if (_finalInterp == 0.0f)
                    {
                        _fromPosition = _avatarController.transform.position;
                    }

                    _finalInterp += 5f * Time.deltaTime;

                    if (_finalInterp > 1.0f)
                    {
                        _finalInterp = 1.0f;
                    }

                    Vector3 _finalPos = new Vector3();
                    _finalPos = _finalInterp * new Vector3(InteractionJoint.transform.position.x + InteractionJointOffsetX, _avatarController.transform.position.y, _fromPosition.z) + (1.0f - _finalInterp) * _fromPosition;
                    _avatarController.transform.position = _finalPos;
                }
            }
            else if (_inspector != null && (_inspector.InspectName == "DailyItem" || IsLoyaltyChest)) // chest not available, displays inspector
            {
                // An unavailable daily or loyalty chest opens the inspector on a key press, and
                // keeps re-applying it each frame while this object is the one inspected by key
                // press.
                if (GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput) || GameGlobals.InspectorData.InspectedObject == base.gameObject
                    && GameGlobals.InspectorData.Technique == InspectorDefines.TriggeredTechnique.KeyPressed)
                {
                    GameGlobals.SetInspectedObject(gameObject, InspectorDefines.PositioningStrategy.ObjectPosition, InspectorDefines.TriggeredTechnique.KeyPressed);
                }
            }
        }

        if(_loyaltyMenuInfo != null && _loyaltyMenuRdyToOpen)
        {
            //wait for the player control to be restablished and input to be ready
            if(GameFlow.InputController != null && !GameFlow.InputController.IsInputBlocked())
            {
                // The counter resets whenever input is blocked, so 0.5 seconds of continuous
                // unblocked input are needed. The menu then opens once and its info is cleared.
                _unblockTime += Time.deltaTime;
                if(_unblockTime >= 0.5f)
                {
                    GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.LoyaltyMenu, _loyaltyMenuInfo);
                    _loyaltyMenuRdyToOpen = false;
                    _loyaltyMenuInfo = null;
                    _unblockTime = 0.0f;
                }
            }
            else
            {
                _unblockTime = 0.0f;
            }
        }

        // The Sent state times out after INTERACTION_TIME_OUT seconds without a server reply.
        if (_interactionRequested == InteractionState.Sent)
        {
            _interactionSentTimer -= Time.deltaTime;
            if (_interactionSentTimer <= 0.0f)
            {
                _interactionRequested = InteractionState.Idle;
            }
        }
    }

    void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    void OnDisable()
    {
        RemoveDelegateListener();
    }

    /// <summary>
    /// Removes this chest's HUD timer, keyed by the object name, on disable or on quit.
    /// </summary>
    private void RemoveDelegateListener()
    {
        if (GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.RemoveChestTimer(this.name);
        }
    }
}
