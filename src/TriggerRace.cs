/*
 * Runs a client-side race minigame, either a waypoint race or a torch rally, chosen on activation
 * by whether any torches registered. Child waypoints, torches, finish lines and end triggers
 * register themselves, and per-character progress, time and placing are kept in one dictionary
 * keyed by character ID. Local pickups are processed immediately and sent to the server through
 * the minigame handler; server events supply other players' pickups, the countdown, finish times,
 * the time limit and the podium. Update drives the intro camera phases, the race start once the
 * countdown time passes, live progress ranking and the time-limit messages. PodiumWait then
 * OrbSequence run the timed reward sequence that ends with deactivation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

/// <summary>
/// This event will trigger X amount of Race events.
/// </summary>
[AddComponentMenu("GameObjects/Trigger/TriggerRace")]
public class TriggerRace : TriggerStatue
{
	// CONSTANTS
	private const string ENDING_EMOTE = "Victory";

	[MQ]
	public string StartRaceSpawnPoint;

    [MQ]
    public string[] TargetToEnableDelayedLevelEditorIDs;

    [MQ]
    public string[] TargetToResetLevelEditorIDs;

	public AnimationClip AnimationCountdown3 = null;
	public AnimationClip AnimationCountdown2 = null;
	public AnimationClip AnimationCountdown1 = null;
	public AnimationClip AnimationCountdownGo = null;
	public AnimationClip AnimationFinish = null;

	/// <summary>
	/// Set to Normal on every activation and switched to TorchRally only when at least one torch
	/// has registered.
	/// </summary>
	private RaceDefines.RaceType 						_raceType = RaceDefines.RaceType.Normal;
    /// <summary>
    /// One entry per tracked character; rebuilt in OnActivation and pruned whenever a character
    /// leaves the room or group.
    /// </summary>
    private Dictionary<int, RaceDefines.PerPlayerData>  _perPlayerData = new Dictionary<int, RaceDefines.PerPlayerData>();
    private List<TriggerEndRace> 						_endTriggers = new List<TriggerEndRace>();

	private Dictionary<string, TriggerRaceWaypoint> 	_waypoints = new Dictionary<string, TriggerRaceWaypoint>();
	/// <summary>
	/// -1 means no waypoint has registered yet; otherwise it is the lowest registered waypoint
	/// index, which every racer targets first.
	/// </summary>
	private int 										_firstWaypointIndex = -1;

	private Dictionary<string, TriggerRaceTorch> 		_torches = new Dictionary<string, TriggerRaceTorch>();

	private List<TriggerRaceFinishLine>					_finishLines = new List<TriggerRaceFinishLine>();

	/// <summary>
	/// Guards OnStartPodium so the podium coroutine starts at most once per activation; reset in
	/// OnActivation.
	/// </summary>
	private bool										_podiumStarted = false;
    /// <summary>
    /// Absolute Clock time at which the countdown ends and the race begins; 0 means no countdown is
    /// pending.
    /// </summary>
    private float                                       _finalTime = 0;
    /// <summary>
    /// Clock time the race began; race-relative times are Clock.time minus this value.
    /// </summary>
    private float                                       _startRaceTime = 0;
    /// <summary>
    /// Absolute Clock time of the server time limit; 0 means no limit, which turns off the
    /// countdown messages in Update.
    /// </summary>
    private float                                       _limitTime = 0;
	private float 										_introWait = 0;
    private bool                                        _finished = false;
    private bool                                        _startedOnce = false;

    /// <summary>
    /// Reward serves as the "no time warning shown yet" state: the limit countdown in Update only
    /// begins from this value and steps forward one message at a time.
    /// </summary>
    private UITallyScreen.MinigameMessage               _lastShownMessage = UITallyScreen.MinigameMessage.Reward;

    /// <summary>
    /// Highest registered waypoint index, used as the divisor that turns a waypoint index into a
    /// 0..1 progress value.
    /// </summary>
    private int                                         _lastWaypoint = 0;

    private GameObject                                  _startSpawn;

	private bool 										_showedTallyScreen = false;
	private UITallyScreen 								_tallyScreen;

	/// <summary>
	/// Set from the server's init data; when true, the GameInProgress text is shown as soon as the
	/// tally screen is found.
	/// </summary>
	private bool 										_minigameAlreadyStarted = false;
	/// <summary>
	/// True while the normal HUD is hidden, so Update calls DisplayGameMenus only when the
	/// in-minigame state changes.
	/// </summary>
	private bool 										_minigameHideUI = false;

	/// <summary>
	/// Set when the finish emote is chosen and cleared in Update once that emote has finished;
	/// TorchRallyFinished polls it from a coroutine.
	/// </summary>
	private volatile bool 								_playingSuccessEmote = false;

	private SoundScript 								_loopCheerSound = null;

	/// <summary>
	/// Read fresh from the global character info on every access rather than cached.
	/// </summary>
	public int MyCharacterID { get { return GameGlobals.CharacterInfos.PlayerInfos.Character.CharacterId; } }

	public override void Start()
	{
		base.Start();

		// Registers the gate's countdown and finish clips so OnCountdownImageIndex and OrbSequence
		// can cross-fade to them by name.
		_animationController.AddAnim(AnimationCountdown3, "Countdown3", WrapMode.ClampForever);
		_animationController.AddAnim(AnimationCountdown2, "Countdown2", WrapMode.ClampForever);
		_animationController.AddAnim(AnimationCountdown1, "Countdown1", WrapMode.ClampForever);
		_animationController.AddAnim(AnimationCountdownGo, "CountdownGo", WrapMode.ClampForever);
		_animationController.AddAnim(AnimationFinish, "Finish", WrapMode.ClampForever);

		// Every handler added here is removed in OnDestroy; any new subscription needs a matching
		// removal there.
		GameGlobals.GroupHandler.OnGroupMemberLeaveLevel += OnGroupMemberLeaveLevel;
        GameGlobals.GroupHandler.OnLeaveGroupMember += OnLeaveGroupMember;
        GameGlobals.GroupHandler.OnKickGroupMember += OnLeaveGroupMember;
        GameGlobals.GroupHandler.OnKickPlayer += OnLeaveGroupForced;
        GameGlobals.GroupHandler.OnDisbandGroup += OnLeaveGroupForced;
		GameGlobals.GroupHandler.OnLeaveGroup += OnLeaveGroup;

		GameGlobals.MinigameHandler.OnCountdownReceived += OnCountdownReceived;
		GameGlobals.MinigameHandler.OnTimeReceived += OnTimeReceived;
		GameGlobals.MinigameHandler.OnStartPodium += OnStartPodium;
		GameGlobals.MinigameHandler.OnWaypointReached += OnWaypointReachedReceived;
        GameGlobals.MinigameHandler.OnLimitReceived += OnLimitReceived;

        // Keeps the gate's countdown animation in step with the HUD countdown images, which
        // OnCountdownReceived starts.
        GameFlow.HUDWindow.Countdown.OnCountdownImageShown += OnCountdownImageIndex;
	}

	public void OnDestroy()
	{
        // Clears the minigame flag so the HUD does not stay in minigame mode after this trigger
        // goes away.
        GameFlow.IsInMinigame = false;

		GameGlobals.GroupHandler.OnGroupMemberLeaveLevel -= OnGroupMemberLeaveLevel;
        GameGlobals.GroupHandler.OnLeaveGroupMember -= OnLeaveGroupMember;
        GameGlobals.GroupHandler.OnKickGroupMember -= OnLeaveGroupMember;
        GameGlobals.GroupHandler.OnKickPlayer -= OnLeaveGroupForced;
        GameGlobals.GroupHandler.OnDisbandGroup -= OnLeaveGroupForced;
		GameGlobals.GroupHandler.OnLeaveGroup -= OnLeaveGroup;

		GameGlobals.MinigameHandler.OnCountdownReceived -= OnCountdownReceived;
		GameGlobals.MinigameHandler.OnTimeReceived -= OnTimeReceived;
		GameGlobals.MinigameHandler.OnStartPodium -= OnStartPodium;
		GameGlobals.MinigameHandler.OnWaypointReached -= OnWaypointReachedReceived;
        GameGlobals.MinigameHandler.OnLimitReceived -= OnLimitReceived;

        // The HUD or its countdown can be null at this point, so the unsubscription is guarded.
        if (GameFlow.HUDWindow != null && GameFlow.HUDWindow.Countdown != null)
        {
            GameFlow.HUDWindow.Countdown.OnCountdownImageShown -= OnCountdownImageIndex;
        }
	}

    public void OnGroupMemberLeaveLevel(string charName)
    {
        // Leaving the level is handled the same way as leaving the group: that character's data is
        // dropped and placings are recomputed.
        OnLeaveGroupMember(charName);
    }

    public void OnLeaveGroupMember(string removedPlayerName)
    {
        // Maps the name to an ID through the room manager; Remove does nothing when that ID has no
        // entry.
        _perPlayerData.Remove(GameFlow.RoomManager.GetCharacterIDFromCharacterName(removedPlayerName));
        UpdatePositions();
    }

    public void OnLeaveGroupForced(Group oldGroup)
    {
        OnLeaveGroup();
    }

    /// <summary>
    /// Keeps only the local player's entry once the local player is no longer in a group.
    /// </summary>
    public void OnLeaveGroup()
    {
        List<int> charIDs = new List<int>();
        // Keys are copied first because removing entries while enumerating the dictionary itself
        // would throw.
        charIDs.AddRange(_perPlayerData.Keys);

        foreach (int charID in charIDs)
        {
            if (charID != MyCharacterID)
            {
                _perPlayerData.Remove(charID);
            }
        }
    }

	/// <summary>
	/// Called by each waypoint as it registers; the unique ID must be distinct or Dictionary.Add
	/// throws.
	/// </summary>
	public void RegisterWaypoint(TriggerRaceWaypoint Waypoint)
	{
		_waypoints.Add(Waypoint.GetUniqueId(), Waypoint);

		// _lastWaypoint starts at 0, so waypoints with index 0 or below never raise it.
		if(Waypoint.RaceWaypointIndex > _lastWaypoint)
		{
			_lastWaypoint = Waypoint.RaceWaypointIndex;
		}
		// The -1 sentinel lets the first registered waypoint set the minimum whatever its index.
		if(_firstWaypointIndex == -1 || Waypoint.RaceWaypointIndex < _firstWaypointIndex)
		{
			_firstWaypointIndex = Waypoint.RaceWaypointIndex;
		}
	}

	public void RegisterTorch(TriggerRaceTorch Torch)
	{
        // Torch IDs must be unique; any registered torch makes the next activation a torch rally.
        _torches.Add(Torch.GetUniqueId(), Torch);
	}

    public void RegisterEnd(TriggerEndRace Trigger)
    {
        _endTriggers.Add(Trigger);
    }

    public void RegisterFinishLine(TriggerRaceFinishLine Trigger)
    {
        _finishLines.Add(Trigger);
    }
	
	/// <summary>
	/// Returns null for an unknown ID so network callers can ignore waypoints this client does not
	/// know.
	/// </summary>
	public TriggerRaceWaypoint GetWaypoint(string ID)
	{
        if (_waypoints.ContainsKey(ID))
        {
			return _waypoints[ID];
        }

		return null;
	}

	public TriggerRaceTorch GetTorch(string ID)
	{
		if(_torches.ContainsKey(ID))
		{
			return _torches[ID];
		}

		return null;
	}

	/// <summary>
	/// Handles another player's waypoint or torch relayed by the server; the handler broadcasts to
	/// every race trigger, so events for other gates are dropped first.
	/// </summary>
	public void OnWaypointReachedReceived(string GameObjectID, string WaypointID, int CharacterID)
	{
		if(GameObjectID != ObjectID)
		{
			return;
		}

		// We've already done the work if it's us. (act locally)
		if(CharacterID == MyCharacterID)
		{
			return;
		}

		// The ID is looked up as a waypoint or a torch according to the race type set at
		// activation.
		switch(_raceType)
		{
			case RaceDefines.RaceType.Normal:
            {
				TriggerRaceWaypoint Waypoint = GetWaypoint(WaypointID);
				if(Waypoint == null)
				{
					return;
				}

				// Nothing is recorded when the character has no avatar in the room, since progress
				// needs its transform.
				GameObject MonkeyObject = GameFlow.RoomManager.GetGameObjectFromCharacterID(CharacterID);
				if(MonkeyObject == null)
				{
					return;
				}

				WaypointReached(Waypoint, MonkeyObject, CharacterID);

				break;
            }

			case RaceDefines.RaceType.TorchRally:
            {
				TriggerRaceTorch Torch = GetTorch(WaypointID);
				if(Torch == null)
				{
					return;
				}

				GameObject MonkeyObject = GameFlow.RoomManager.GetGameObjectFromCharacterID(CharacterID);
				if(MonkeyObject == null)
				{
					return;
				}

				TorchCaptured(Torch, MonkeyObject, CharacterID);

				break;
            }
		}
	}

	/// <summary>
	/// Collision entry point for waypoints: only the local player's avatar is handled here, because
	/// other players' waypoints arrive through OnWaypointReachedReceived.
	/// </summary>
	public void WaypointReached(TriggerRaceWaypoint Waypoint, GameObject Monkey)
	{
		// We don't account for other people's normal raceType
		if(Monkey.GetInstanceID() != GameFlow.Player.GetInstanceID())
		{
			return;
		}

        int characterID = GameFlow.RoomManager.GetCharacterIDFromGameObject(Monkey);
        if (characterID == -1)
        {
            return;
        }

		// We're doing it locally
        if (characterID != MyCharacterID)
        {
            return;
        }
        
        WaypointReached(Waypoint, Monkey, characterID);
	}

    /// <summary>
    /// Records that a character reached a waypoint and works out the index it should head for next.
    /// </summary>
    public void WaypointReached(TriggerRaceWaypoint Waypoint, GameObject Monkey, int CharacterID)
    {
        // Characters not yet tracked, such as late joiners, get an entry on their first waypoint.
        if (!_perPlayerData.ContainsKey(CharacterID))
        {
            _perPlayerData.Add(CharacterID, new RaceDefines.PerPlayerData());
        }

        RaceDefines.PerPlayerData data = _perPlayerData[CharacterID];

		// Re-entering the current waypoint is ignored, so standing in a trigger sends nothing more
		// to the server.
		if(data.CurrentWaypoint == Waypoint)
		{
			return;
		}

        data.Monkey = Monkey;
        data.CurrentWaypoint = Waypoint;

        // NextWaypoint becomes -1 after the highest waypoint, which makes UpdateProgressNormalRace
        // stop changing that character's progress.
        TriggerRaceWaypoint nextWaypoint = FindNextWaypoint(Waypoint);
        if (nextWaypoint == null)
        {
            data.NextWaypoint = -1;
        }
        else
        {
            data.NextWaypoint = nextWaypoint.RaceWaypointIndex;
        }

        // Only the local player's waypoints are sent to the server; remote ones came from the
        // server already.
        if (Monkey.GetInstanceID() == GameFlow.Player.GetInstanceID())
        {
            GameGlobals.MinigameHandler.SendWaypointReached(ObjectID, Waypoint.GetUniqueId());
        }
    }

	/// <summary>
	/// Returns the waypoint with the smallest index strictly greater than the given one, or null if
	/// none. Example: registered indices 1, 3, 3 and 7 starting from 1 return one of the index-3
	/// waypoints, whichever is met first; starting from 7 return null.
	/// </summary>
	private TriggerRaceWaypoint FindNextWaypoint(TriggerRaceWaypoint Waypoint)
	{
		TriggerRaceWaypoint nextWaypoint = null;
		foreach(TriggerRaceWaypoint waypoint in _waypoints.Values)
		{
			if(waypoint.RaceWaypointIndex > Waypoint.RaceWaypointIndex)
			{
				if(nextWaypoint == null)
				{
					nextWaypoint = waypoint;
				}

				if(waypoint.RaceWaypointIndex < nextWaypoint.RaceWaypointIndex)
				{
					nextWaypoint = waypoint;
				}
			}
		}

		return nextWaypoint;
	}

    /// <summary>
    /// Estimates each racer's progress as the completed fraction plus a share of the current leg
    /// based on how close they are to the next waypoint. All distances are squared magnitudes.
    /// </summary>
    protected void UpdateProgressNormalRace()
    {
		foreach(KeyValuePair<int, RaceDefines.PerPlayerData> data in _perPlayerData)
        {
            // Racers with no next waypoint, already at full progress or without an avatar keep
            // their current value.
            if (data.Value.NextWaypoint == -1 ||
				data.Value.Progress == 1.0f ||
                data.Value.Monkey == null)
            {
                continue;
            }

            if (data.Value.CurrentWaypoint == null)
            {
                data.Value.Progress = 0.0f;
            }
            else
            {
                // Base progress is current index over last index. Example: at waypoint 4 of a
                // course whose last index is 10, base progress is 0.4.
                data.Value.Progress = ((float)data.Value.CurrentWaypoint.RaceWaypointIndex / _lastWaypoint);
            }

            // Get distance to next checkpoint
			TriggerRaceWaypoint nextWaypoint = null;
			float distance = 0.0f;
			// Several waypoints can share the next index, as alternative routes; the one closest
			// to the avatar is used.
			foreach(TriggerRaceWaypoint waypoint in _waypoints.Values)
			{
				if(waypoint.RaceWaypointIndex == data.Value.NextWaypoint)
				{
					if(nextWaypoint == null)
					{
						nextWaypoint = waypoint;
						distance = Vector3.SqrMagnitude(nextWaypoint.collider.bounds.center - data.Value.Monkey.transform.position);
					}
					else
					{
						float newDistance = Vector3.SqrMagnitude(waypoint.collider.bounds.center - data.Value.Monkey.transform.position);
						if(newDistance < distance)
						{
							nextWaypoint = waypoint;
							distance = newDistance;
						}
					}
				}
			}

			float totalDistance = 0.0f;
            if (nextWaypoint != null)
            {
                // Before the first waypoint the leg is measured from the race trigger's own
                // position.
                if (data.Value.CurrentWaypoint == null)
                {
                    totalDistance = Vector3.SqrMagnitude(nextWaypoint.collider.bounds.center - base.transform.position);
                }
                else
                {
                    totalDistance = Vector3.SqrMagnitude(nextWaypoint.collider.bounds.center - data.Value.CurrentWaypoint.collider.bounds.center);
					Vector3 size = data.Value.CurrentWaypoint.collider.bounds.size;
					// The leg length is widened by the current waypoint's larger extent and
					// shortened by 0.9 times the next waypoint's, so reaching the edge of the next
					// trigger counts as almost all of the leg.
					totalDistance += Mathf.Max(size.x, size.y);
                }
				Vector3 nextSize = nextWaypoint.collider.bounds.size;
				totalDistance -= Mathf.Max(nextSize.x, nextSize.y) * 0.9f;
            }

            // Fraction of the leg covered, from 0 at the leg start to 1 at the next waypoint.
            float extraProgress = (totalDistance - distance) / totalDistance;

			int currentIndex = 0;
			if(data.Value.CurrentWaypoint != null)
			{
				currentIndex = data.Value.CurrentWaypoint.RaceWaypointIndex;
			}

			// Scales the leg fraction by the leg's share of the course. Example: leg 4 to 5 with
			// last index 10 gives 0.1; totalDistance 100 and distance 25 give 0.75 × 0.1 = 0.075,
			// so progress is 0.475.
			float currentPercentage = (float)(nextWaypoint.RaceWaypointIndex - currentIndex) / _lastWaypoint;
			extraProgress *= currentPercentage;

            data.Value.Progress += extraProgress;
            // Clamped because the leg fraction can go negative or above 1 depending on position.
            data.Value.Progress = Mathf.Clamp(data.Value.Progress, 0.0f, 1.0f);
        }
    }

    /// <summary>
    /// Drops characters who left the room, sorts the rest into placings, and pushes the placing and
    /// torch counts to the tally screen.
    /// </summary>
    public void UpdatePositions()
    {
        List<int> charIDsToRemove = new List<int>();
        // IDs are collected in a separate list because entries cannot be removed while enumerating
        // the dictionary.
        foreach (int charID in _perPlayerData.Keys)
        {
            if (!GameFlow.RoomManager.UserIsInRoom(charID))
            {
                charIDsToRemove.Add(charID);
            }
        }
        foreach (int charIDToRemove in charIDsToRemove)
        {
            _perPlayerData.Remove(charIDToRemove);
        }
        charIDsToRemove.Clear();

        List<int> charIDs = new List<int>();
        foreach (int id in _perPlayerData.Keys)
        {
            charIDs.Add(id);
        }
        // Ordering: participants before non-participants; among participants higher progress
        // first, then lower time, then character name in string order.
        charIDs.Sort(
            delegate(int id1, int id2)
            {
                if (IsParticipatingToRace(id1) && IsParticipatingToRace(id2))
                {
                    if (_perPlayerData[id1].Progress == _perPlayerData[id2].Progress)
                    {
                        if (_perPlayerData[id1].Time == _perPlayerData[id2].Time)
                        {
                            return GameFlow.RoomManager.GetCharacterNameFromCharacterID(id1).CompareTo(GameFlow.RoomManager.GetCharacterNameFromCharacterID(id2));
                        }
                        else
                        {
                            return _perPlayerData[id1].Time.CompareTo(_perPlayerData[id2].Time);
                        }
                    }
                    else
                    {
                        // Arguments are swapped so that higher progress sorts earlier.
                        return _perPlayerData[id2].Progress.CompareTo(_perPlayerData[id1].Progress);
                    }
                }

                return IsParticipatingToRace(id1) ? -1 : 1;
            }
        );

        // Positions are zero-based; the podium adds 1 for display and reward.
        int position = 0;
        foreach (int id in charIDs)
        {
            _perPlayerData[id].Position = position;

            _tallyScreen.SetPositionOfPlayer(id, position);

			if(_torches.Count != 0)
			{
				// Torch rallies show captured over total torches, for example "3 / 5".
				_tallyScreen.SetProgressToCharacter(id, _perPlayerData[id].TakenIDs.Count.ToString() + " / " + _torches.Count.ToString());
			}

            position++;
        }
    }

	/// <summary>
	/// Collision entry point for torches; like WaypointReached, only the local player's own avatar
	/// is handled here.
	/// </summary>
	public void TorchCaptured(TriggerRaceTorch Torch, GameObject Monkey)
	{
		// We don't account for other people's torch rally raceType
		if(Monkey.GetInstanceID() != GameFlow.Player.GetInstanceID())
		{
			return;
		}

		int characterID = GameFlow.RoomManager.GetCharacterIDFromGameObject(Monkey);
		if(characterID == -1)
		{
			return;
		}

		// We are doing it locally.
		if(characterID != MyCharacterID)
		{
			return;
		}

		TorchCaptured(Torch, Monkey, characterID);
	}

	/// <summary>
	/// Records a torch capture for a character, updates placings, and for the local player reports
	/// it and finishes the race once every torch is taken.
	/// </summary>
	public void TorchCaptured(TriggerRaceTorch Torch, GameObject Monkey, int CharacterID)
	{
		if(!_perPlayerData.ContainsKey(CharacterID))
		{
			_perPlayerData.Add(CharacterID, new RaceDefines.PerPlayerData());
		}

		string torchID = Torch.GetUniqueId();

        RaceDefines.PerPlayerData data = _perPlayerData[CharacterID];
		// Each torch counts once per character, so repeated collisions or duplicate network events
		// do nothing.
		if(data.TakenIDs.Contains(torchID))
		{
			return;
		}

        data.Monkey = Monkey;
		data.TakenIDs.Add(torchID);
		// Progress is the share of torches taken. Example: 3 of 5 torches gives 0.6.
		data.Progress = (float)(data.TakenIDs.Count) / _torches.Count;
		// Time is measured from race start, so it breaks ties in UpdatePositions between equal
		// torch counts.
		data.Time = Clock.time - _startRaceTime;

        UpdatePositions();

		if(Monkey.GetInstanceID() == GameFlow.Player.GetInstanceID())
		{
			// Torch captures go through the same waypoint message as race waypoints, carrying the
			// torch's unique ID.
			GameGlobals.MinigameHandler.SendWaypointReached(ObjectID, Torch.GetUniqueId());

			if(data.TakenIDs.Count == _torches.Count)
			{
                FinishedRace();
			}
		}
	}

	/// <summary>
	/// Index 0 to 3 from the HUD countdown maps to the 3, 2, 1 and Go clips; other indices change
	/// only the wrap mode.
	/// </summary>
	protected void OnCountdownImageIndex(int Index)
	{
        switch (Index)
        {
            case 0: _animationController.CrossFade("Countdown3", 0.1f); break;
            case 1: _animationController.CrossFade("Countdown2", 0.1f); break;
            case 2: _animationController.CrossFade("Countdown1", 0.1f); break;
            case 3: _animationController.CrossFade("CountdownGo", 0.1f); break;
        }
        _animationController.wrapMode = WrapMode.ClampForever;
    }

    /// <summary>
    /// Server countdown for this gate: time plus delay is the race start, and the nonzero character
    /// IDs are marked as participants.
    /// </summary>
    protected void OnCountdownReceived(string goid, float time, float delay, int character1, int character2, int character3, int character4)
    {
        if (ObjectID != goid)
        {
            return;
        }

        _finalTime = time + delay;

		// Splits the time left into four image slots, then adds a quarter of the slack beyond the
		// HUD animation time. Example: 4 seconds left and AnimationTime 0.2 give 1.0 + (1.0 − 0.2)
		// / 4 = 1.2 seconds per image.
		float countdownDuration = (_finalTime - Clock.time) / 4.0f;
		countdownDuration += (countdownDuration - GameFlow.HUDWindow.Countdown.AnimationTime) / 4.0f;
		GameFlow.HUDWindow.Countdown.StartAllImages(countdownDuration);

		ArenaSwitchBase arenaSwitch = GetSwitchBase();
		if(arenaSwitch != null)
		{
			arenaSwitch.RaceStart();
		}

        // Up to four racers are passed; a 0 ID marks an empty slot and is skipped in Participates.
        Participates(character1);
        Participates(character2);
        Participates(character3);
        Participates(character4);
    }

    /// <summary>
    /// Marks a character as participating, creating its entry if needed; only participants are
    /// ranked by progress in UpdatePositions.
    /// </summary>
    protected void Participates(int characterID)
    {
        if (characterID == 0)
        {
            return;
        }

		if(!_perPlayerData.ContainsKey(characterID))
		{
			_perPlayerData.Add(characterID, new RaceDefines.PerPlayerData());
		}

        _perPlayerData[characterID].Participating = true;
    }

    protected void TeleportMyMonkeyToStart()
    {
		AvatarSyncEventGenerator avatarSyncEventGenerator = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
		// The third argument is true only when this trigger sits deeper than z 10.
		avatarSyncEventGenerator.TeleportToPosition(_startSpawn.transform.position.x, _startSpawn.transform.position.y, transform.position.z > 10.0f, false);
		// Faces the player toward the start spawn relative to the trigger: +1 when the spawn lies
		// further along x, otherwise -1.
		GameFlow.PlayerController.ForceDirectionX = (_startSpawn.transform.position.x > transform.position.x) ? 1 : -1;
    }

    /// <summary>
    /// The server's final time for a character marks them finished at full progress.
    /// </summary>
    protected void OnTimeReceived(string goid, int characterId, float time)
    {
        if (ObjectID != goid)
        {
            return;
        }

        if (!_perPlayerData.ContainsKey(characterId))
        {
            _perPlayerData.Add(characterId, new RaceDefines.PerPlayerData());
        }

        _perPlayerData[characterId].Progress = 1.0f;
        _perPlayerData[characterId].Time = time;
        _perPlayerData[characterId].Ended = true;
        
        // A time within 0.01 of the full limit length counts as running out of time. Example:
        // start 100 and limit 220 give 120, so a reported 119.995 sets TimesUp and later picks the
        // time-out podium emote.
        if (Mathf.Abs(time - (_limitTime - _startRaceTime)) < 0.01f)
        {
            _perPlayerData[characterId].TimesUp = true;
        }
    }

    /// <summary>
    /// Stores the absolute limit time that drives the seconds-left messages in Update.
    /// </summary>
    protected void OnLimitReceived(string goid, float time)
    {
        if (ObjectID != goid)
        {
            return;
        }
        _limitTime = time;
    }

    /// <summary>
    /// Starts the podium sequence only while active and only once, clearing the time limit so the
    /// countdown messages stop.
    /// </summary>
    protected void OnStartPodium(string goid, string rewardData)
    {
        if (_activated && !_podiumStarted)
        {
			_podiumStarted = true;

            _limitTime = 0.0f;

            if (ObjectID != goid)
            {
                return;
            }
            
            StartCoroutine(PodiumWait(rewardData));
        }
	}

    /// <summary>
    /// Moves the local player to the start, then to the podium spot for a zero-based position:
    /// position 0 uses "SpawnPoint_Respawn01", position 2 uses "SpawnPoint_Respawn03".
    /// </summary>
    public void RespawnMyMonkey(int Position)
    {
        TeleportMyMonkeyToStart();

        _spawnObj = transform.FindChild("SpawnPoint_Respawn0" + (Position + 1)).gameObject;
        if (_spawnObj != null && GameFlow.PlayerController != null)
        {
            GameFlow.PlayerController.CurrentSpawnPoint = _spawnObj.GetComponent<SpawnPoint>();


            // A respawn is forced unless the player is dead, so the avatar appears at the new
            // spawn point.
            if (GameFlow.Player.GetComponent<StateMachine>().GetCurrentState().GetType() != typeof(StateDead))
            {
                GameFlow.PlayerController.GetSM().ChangeState(typeof(StateSpawn));
            }
        }
    }

	/// <summary>
	/// Timed podium sequence: freeze the timer and rank players, wait, play level-up music, fade
	/// out, move the player to its podium spot with the end camera, fade back in, then play the
	/// podium music, crowd sounds and placing emote before handing off to the reward orb download.
	/// </summary>
	private IEnumerator PodiumWait(string rewards)
	{
        _tallyScreen.SetFlashingTimer(false);
        // Placings are fixed here; the local player's position below picks the podium spot and
        // emote.
        UpdatePositions();

        yield return new WaitForSeconds(4.0f);

		GameFlow.HUDWindow.BlockHud(this, true);

		if(_musicController)
		{
			_musicController.StopMusic(MusicDefines.MusicChannelType.Contextual);
			_musicController.PlayEventMusic("MU_Level_Up", MusicDefines.PlayingPriority.Lowest);
		}

        yield return new WaitForSeconds(5.0f);

        GameFlow.CameraManager.PlayCamFade(true, this);

        yield return new WaitForSeconds(1.0f);
        
        GameObject endCameraZoneObject = transform.FindChild("ArenaAltarCZ_End").gameObject;
        CameraZone endCameraZone = endCameraZoneObject.GetComponent<CameraZone>();
        endCameraZone.StartCameraZone();

        DeactivateFinishLines();
        ActivateDelayedIDs(false);
		_tallyScreen.ShouldDisplayTimerZone = false;
        // Input stays blocked until OrbSequence finishes.
        InputBlocked = true;

        RaceDefines.RewardData rewardData = new RaceDefines.RewardData(rewards);
        // Converts the zero-based placing to the one-based place used in the reward and in emote
        // names.
        rewardData.Position = _perPlayerData[MyCharacterID].Position + 1;

        RespawnMyMonkey(_perPlayerData[MyCharacterID].Position);

        yield return new WaitForSeconds(.8f);

        // Positions 0 to 2 face +x, all others -x.
        GameFlow.PlayerController.ForceDirectionX = (_perPlayerData[MyCharacterID].Position < 3) ? 1 : -1;

        GameFlow.CameraManager.PlayCamFade(false, this);

        yield return new WaitForSeconds(1.0f);

        GetSwitchBase().PlayArenaDefeatedIn();

		_musicController.PlayEventMusic("MU_Podium", MusicDefines.PlayingPriority.Lowest);

		GameFlow.HUDWindow.PlayUISound("MinigameApplauseCheer");
		_loopCheerSound = GameFlow.HUDWindow.PlayUISound("MinigameApplauseLoop");

		yield return new WaitForSeconds(0.75f);
		
		// Shadows are hidden and skinned meshes kept updating off-screen for every avatar during
		// the podium; OrbSequence restores both.
		foreach (GameObject obj in GameFlow.RoomManager.Avatars.Values)
		{
			SlaveController slave = obj.GetComponent<SlaveController>();
			slave.ForceHideShadow(true);

			slave.GetVisual().transform.FindChild("Monkey_REF:Monkey1/Monkey_REF:joint_Char").GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = true;
        }

		GameFlow.IsInMiniGamePodiumState = true;

        GameFlow.RoomManager.DestroyTeamNameTags();

        // Players who ran out of time get the time-out emote instead of the place emote, for
        // example "EM1_MniGamePlaceIn2" for second place.
        if (!_perPlayerData[MyCharacterID].TimesUp)
        {
            GameFlow.PlayerController.StateActEmote.SetEmoteChosen("EM1_MniGamePlaceIn" + rewardData.Position, 1f);
        }
        else
        {
            GameFlow.PlayerController.StateActEmote.SetEmoteChosen("EM1_MniGamePodiumTimeOut", 1f);
        }

        yield return new WaitForSeconds(3.0f);

		GameObject firstPlaceCameraZoneObject = transform.FindChild("ArenaAltarCZ_1stPlace").gameObject;
		CameraZone firstPlaceCameraZone = firstPlaceCameraZoneObject.GetComponent<CameraZone>();
		firstPlaceCameraZone.StartCameraZone();

		yield return new WaitForSeconds(3.0f);

		firstPlaceCameraZone.StopCameraZone();

        Debug.Log("At spawn orb download");

        // Sends rewardData to OnSpawnOrbDownloaded as the callback's data argument once the orb
        // bundle is downloaded.
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnSpawnOrbDownloaded, rewardData, GameFlow.HUDWindow.TribeOrb);
	}

    /// <summary>
    /// Continues the podium only when both the data and the downloaded asset are non-null;
    /// otherwise the sequence stops here and OrbSequence does not run.
    /// </summary>
    private void OnSpawnOrbDownloaded(string name, object data)
    {
        if (data != null)
        {
            RaceDefines.RewardData rewardData = (RaceDefines.RewardData)data;
            GameObject rewardPickupAsset = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);

            if (rewardPickupAsset != null)
            {
                // Swaps the end camera zone for the reward camera zone before the orb plays.
                GameObject endCameraZoneObject = transform.FindChild("ArenaAltarCZ_End").gameObject;
                CameraZone endCameraZone = endCameraZoneObject.GetComponent<CameraZone>();
                endCameraZone.StopCameraZone();

                GameObject rewardCameraZoneObject = transform.FindChild("ArenaAltarCZ_Reward").gameObject;
                CameraZone rewardCameraZone = rewardCameraZoneObject.GetComponent<CameraZone>();
                rewardCameraZone.StartCameraZone();

                _lastShownMessage = UITallyScreen.MinigameMessage.Reward;
                _tallyScreen.ShowText(_lastShownMessage);

                StartCoroutine(OrbSequence(rewardData));
            }
        }
    }

    /// <summary>
    /// Gives out the reward with effects, updates reputation and bananas on the client, shows the
    /// loot wheel if present, then undoes all podium state and deactivates the trigger.
    /// </summary>
    private IEnumerator OrbSequence(RaceDefines.RewardData rewardData)
    {
        Analytics.MiniGame.OnRaceEnd(_finalTime);

        yield return new WaitForSeconds(5.0f);

        // Orb and banana effects are placed at the pelvis joint of the local avatar.
        Transform fxJoint = GameFlow.SlaveController.GetVisual().transform.FindChild("Monkey_REF:Monkey1/Monkey_REF:joint_Char/Monkey_REF:joint_Pelvis");
        OrbController.StartReputationOrb(fxJoint.gameObject, fxJoint.position, rewardData.Reputation);

		// Particles are placed 4 units nearer on z than the joint.
		_particleController.PlayParticles("FX_CRS_Chests_Bananas", null, -1, new Vector3(fxJoint.position.x, fxJoint.position.y, fxJoint.position.z - 4));

		GameFlow.HUDWindow.BananaZone.SetDisplay(true);

        yield return new WaitForSeconds(4.0f);
        
        int resultReputation = GameGlobals.CharacterInfos.PlayerInfos.Character.getReputation() + rewardData.Reputation;

		int reputationForNextLevel = GameFlow.StatisticData.GetReputationForNextLevel(resultReputation);

		// Reputation is capped at the next level threshold. Example: 950 current plus 100 reward
		// with a threshold of 1000 gives 1000.
		resultReputation = Mathf.Min(resultReputation, reputationForNextLevel);

		GameGlobals.CharacterHandler.ClientReputationUpdate(resultReputation, reputationForNextLevel);
        GameGlobals.CharacterHandler.ClientCashUpdate(rewardData.Bananas);

        // The loot wheel is shown only when both item lists came with the reward.
        if (rewardData.ItemsLooted != null && rewardData.LottableItems != null)
        {
            // show the wheel of loot
            Vector3 pos = new Vector3(fxJoint.position.x, fxJoint.position.y + 2, fxJoint.position.z);

            GameFlow.HUDWindow.WheelOfLootManager.OnWheelOfLootDisplay(rewardData.ItemsLooted, rewardData.LottableItems, pos, string.Empty, null, false);
        }

        yield return new WaitForSeconds(10.0f);

        // Players who ran out of time have their emote cleared and stopped instead of playing a
        // place-out emote.
        if (!_perPlayerData[MyCharacterID].TimesUp)
        {
            GameFlow.PlayerController.StateActEmote.SetEmoteChosen("EM1_MniGamePlaceOut" + rewardData.Position, 1f);
        }
        else
        {
            GameFlow.PlayerController.StateActEmote.SetEmoteChosen(string.Empty, -1f);
            GameFlow.PlayerController.StateActEmote.EmotePlaying = "StopEmote";
        }

        _animationController.CrossFade("Finish", 0.1f);
        _animationController.wrapMode = WrapMode.ClampForever;

        yield return new WaitForSeconds(2.0f);
        
		// Undoes the shadow and off-screen update changes made in PodiumWait.
		foreach (GameObject obj in GameFlow.RoomManager.Avatars.Values)
		{
			SlaveController slave = obj.GetComponent<SlaveController>();
			slave.ForceHideShadow(false);
			slave.GetVisual().transform.FindChild("Monkey_REF:Monkey1/Monkey_REF:joint_Char").GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = false;
        }

        GameFlow.IsInMiniGamePodiumState = false;

        GameFlow.RoomManager.UpdateTeamNameTags();

        GetSwitchBase().PlayArenaDefeatedOut();

        if (_loopCheerSound != null)
        {
            _loopCheerSound.FadeOutSound();
        }

        GameFlow.HUDWindow.BananaZone.SetDisplay(false);

        yield return new WaitForSeconds(2.0f);

        // Deactivation runs before input is unblocked, so no race input is read in between.
        OnDeactivation();
        InputBlocked = false;

        GetSwitchBase().PlayArenaDefeatedSequence();

		_tallyScreen.Restart();

		GameObject rewardCameraZoneObject = transform.FindChild("ArenaAltarCZ_Reward").gameObject;
		CameraZone rewardCameraZone = rewardCameraZoneObject.GetComponent<CameraZone>();
		rewardCameraZone.StopCameraZone();
		GameFlow.HUDWindow.BlockHud(this, false);

		// Lets a later activation run without the game-in-progress message.
		_minigameAlreadyStarted = false;
		// After reset the tally screen shows the local player at the top.
		_tallyScreen.ShowMainPlayerAtTop();
    }

	/// <summary>
	/// Reads two single-character flags from server init data: args[0] marks a minigame already
	/// running, args[1] marks a race already started once. Any character other than '0' means true;
	/// a value longer than one character fails TryParse and leaves the flag as it was.
	/// </summary>
	public void OnInitData(List<string> args)
	{
		if(args.Count >= 2)
		{
			char tempBool;

			if(char.TryParse(args[1], out tempBool))
			{
				_startedOnce = tempBool != '0';
			}

			if(char.TryParse(args[0], out tempBool))
			{
				_minigameAlreadyStarted = tempBool != '0';
			}
		}
	}

	/// <summary>
	/// Shows or hides the normal HUD as a group while the minigame runs, recording the state so
	/// Update switches it only on changes.
	/// </summary>
	private void DisplayGameMenus(bool show)
	{
		_minigameHideUI = !show;
		GameFlow.HUDWindow.ShowHotkeys(show);
		GameFlow.HUDWindow.BananaZone.SetDisplay(show);
		GameFlow.HUDWindow.ShowEventPopupIcon(show);
		GameFlow.HUDWindow.ObjectiveTracker.HideTracking(!show);
		GameFlow.HUDWindow.ShowBecomeMemberButton(show);
		GameFlow.HUDWindow.ShowPlayerAndGroupProfiles(show);
		GameFlow.HUDWindow.ShowActivityHub(show);
		GameFlow.HUDWindow.ExperienceBarContainer.SetDisplay(show);
		if (show)
		{
			GameFlow.HUDWindow.ObjectiveTracker.ShowQuestTracker();
		}
		else
		{
			GameFlow.HUDWindow.ObjectiveTracker.HideQuestTracker();
		}
		if(show)
		{
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Chat);
		}
		else
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Chat);
		}
		GameFlow.HUDWindow.ShowOnlyMedalsAndLeaderBoard(show);
		GameFlow.HUDWindow.ShowSideBar(show);
		GameFlow.HUDWindow.ShowFullscreenButton(show);
		GameFlow.HUDWindow.ShowSettingsButton(show);
	}
	
	/// <summary>
	/// Sets up a new run: picks the race type, resets linked objects and torches, configures the
	/// tally screen, starts the intro, and rebuilds per-player data for the local player and group
	/// members in the room.
	/// </summary>
	protected override void OnActivation(float activationTime)
	{
		GameFlow.IsInMinigame = true;
		
		_finished = false;
		_podiumStarted = false;

		_raceType = RaceDefines.RaceType.Normal;
		
		// Linked objects are reset before the base activation so the course starts fresh.
		ResetResetIDs();

		if(_torches.Count != 0)
		{
			_raceType = RaceDefines.RaceType.TorchRally;
			foreach(TriggerRaceTorch t in _torches.Values)
			{
				t.Reset();
			}
		}

		switch(_raceType)
		{
			case RaceDefines.RaceType.Normal:
			{
				_tallyScreen.SetMinigameType(A2m.Server.MinigameType.Race);
				break;
			}
			case RaceDefines.RaceType.TorchRally:
			{
				_tallyScreen.SetMinigameType(A2m.Server.MinigameType.TorchRally);
				break;
			}
		}

		// The tally type must be set before the base activation and the intro start.
		base.OnActivation(activationTime);

		StartIntroCutscene();

		GameFlow.HUDWindow.BlockHud(this, true);
		SetSpawnPoint();

		_lastShownMessage = UITallyScreen.MinigameMessage.Reward;

        _startSpawn = GameFlow.GetSceneObject(StartRaceSpawnPoint);
        if (_startSpawn != null)
        {
            GameFlow.PlayerController.CurrentSpawnPoint = _startSpawn.GetComponent<SpawnPoint>();
        }

        // Tracking always starts with just the local player; others are added from the group and
        // later from network events.
        _perPlayerData.Clear();
        _perPlayerData.Add(MyCharacterID, new RaceDefines.PerPlayerData());

		if(_raceType == RaceDefines.RaceType.Normal)
        {
            _perPlayerData[MyCharacterID].CurrentWaypoint = null;
            // Racers start with no current waypoint and aim at the lowest index, so progress is
            // measured from the trigger's position.
            _perPlayerData[MyCharacterID].NextWaypoint = _firstWaypointIndex;
			_perPlayerData[MyCharacterID].Monkey = GameFlow.Slave;
        }

        if (GameGlobals.CharacterInfos.PlayerInfos.Character.Group != null)
        {
            foreach (KeyValuePair<string, GroupMember> kvp in GameGlobals.CharacterInfos.PlayerInfos.Character.Group.GetGroupMembers())
            {
                int charID = GameFlow.RoomManager.GetCharacterIDFromCharacterName(kvp.Value.CharacterName);
                // Group members not in this room are left out, since they have no avatar to
                // follow.
                if (!GameFlow.RoomManager.UserIsInRoom(charID))
                {
                    continue;
                }

                if (!_perPlayerData.ContainsKey(charID))
                {
                    _perPlayerData.Add(charID, new RaceDefines.PerPlayerData());

					if(_raceType == RaceDefines.RaceType.Normal)
					{
						_perPlayerData[charID].CurrentWaypoint = null;
						_perPlayerData[charID].NextWaypoint = _firstWaypointIndex;
						_perPlayerData[charID].Monkey = GameFlow.RoomManager.GetGameObjectFromCharacterID(charID);
					}
                }
            }
        }

		// Finish lines stay inactive until FinishedRace or TorchRallyFinished activates them.
		DeactivateFinishLines();
		UpdateProgress();

		GameFlow.HUDWindow.ObjectiveTracker.HideQuestTracker();
    }

	/// <summary>
	/// Called on activation and during the podium so finish lines never stay active between runs.
	/// </summary>
	protected void DeactivateFinishLines()
	{
		foreach(TriggerRaceFinishLine trigger in _finishLines)
		{
			trigger.Deactivate();
		}
	}

	/// <summary>
	/// Clears the tally text before the base deactivation, then leaves minigame mode and fades the
	/// running effect.
	/// </summary>
	protected override void OnDeactivation()
	{
		_tallyScreen.RemoveText();

		base.OnDeactivation();

		GameFlow.IsInMinigame = false;

		_particleController.FadeParticles(_currentFXName);
		_currentFXName = string.Empty;

		GameFlow.HUDWindow.ObjectiveTracker.ShowQuestTracker();
	}
	
	/// <summary>
	/// Characters without an entry count as not participating.
	/// </summary>
	public bool IsParticipatingToRace(int id)
	{
		if(_perPlayerData.ContainsKey(id))
		{
            return _perPlayerData[id].Participating;
		}

		return false;
	}

	public bool IsParticipatingToRace(GroupMember groupMember)
	{
        return IsParticipatingToRace(GameFlow.RoomManager.GetCharacterIDFromCharacterName(groupMember.CharacterName));
	}

    /// <summary>
    /// Deactivates every linked local trigger controller found by level editor ID; missing objects
    /// or components are skipped.
    /// </summary>
    protected void ResetResetIDs()
    {
        foreach (string ID in TargetToResetLevelEditorIDs)
        {
            GameObject targetObj = GameFlow.GetSceneObject(ID);
            if (targetObj != null)
            {
                LocalTriggerController receiver = targetObj.GetComponent<LocalTriggerController>();
                if (receiver != null)
                {
                    receiver.Activate(false);
                }
            }
        }
    }

    /// <summary>
    /// Turns the delayed targets on or off; turning them on also starts the tally screen race clock
    /// and releases the HUD block set during the intro.
    /// </summary>
    protected void ActivateDelayedIDs(bool Activate)
    {
        foreach (string ID in TargetToEnableDelayedLevelEditorIDs)
        {
            GameObject targetObj = GameFlow.GetSceneObject(ID);
            if (targetObj != null)
            {
                TriggerReceiver receiver = targetObj.GetComponent<TriggerReceiver>();
                if (receiver != null)
                {
                    receiver.Activate(Activate, 0);
                }
            }
        }

        if (Activate)
        {
            _tallyScreen.StartRace(Clock.time, this);

            GameFlow.HUDWindow.BlockHud(this, false);
        }
    }

    /// <summary>
    /// Ends the local player's race once: skipped when already finished, inactive, or already
    /// reported ended by the server. Sends the race time and plays a score emote.
    /// </summary>
    public void FinishedRace()
	{
        if (_finished || !_activated || _perPlayerData[MyCharacterID].Ended)
        {
            return;
        }

		_finished = true;

		float CurrentTime = Clock.time - _startRaceTime;
		GameGlobals.MinigameHandler.SendFinishedMinigame(ObjectID, CurrentTime);

		InputBlocked = true;

		// Beating the tally screen's best time picks the best-score emote.
		string EmoteName = (CurrentTime < _tallyScreen.BestTimeResult) ? "MiniGameBestScore" : "MiniGameScore";
        GameFlow.PlayerController.StateActEmote.SetEmoteChosen(EmoteName, 1f);

		_playingSuccessEmote = true;

        // The finished message is not shown over a time-up message that is already showing.
        if (_lastShownMessage != UITallyScreen.MinigameMessage.TimesUp)
        {
            _lastShownMessage = UITallyScreen.MinigameMessage.Finished;
            _tallyScreen.ShowText(_lastShownMessage);

			GameFlow.HUDWindow.PlayUISound("MinigameFinish");
        }

		switch(_raceType)
		{
		    // A normal race activates finish lines and shows best times at once; input is
		    // unblocked in Update when the emote ends.
		    case RaceDefines.RaceType.Normal:
		    {
                foreach (TriggerRaceFinishLine finishline in _finishLines)
                {
                    finishline.Activate();
                }

		        _tallyScreen.ShowBestTimes(1.0f);
				break;
		    }

			case RaceDefines.RaceType.TorchRally:
			{
				// A torch rally waits for the emote, then returns the player to the start in a
				// coroutine.
				StartCoroutine(TorchRallyFinished());
				break;
			}
		}
	}

	/// <summary>
	/// Waits for the finish emote, fades out, activates finish lines, moves the player to the first
	/// respawn point, fades back in, shows best times and unblocks input.
	/// </summary>
	private IEnumerator TorchRallyFinished()
	{
		while(_playingSuccessEmote)
		{
			yield return new WaitForSeconds(0.2f);
        }

		GameFlow.CameraManager.PlayCamFade(true, this);

        yield return new WaitForSeconds(1.0f);
		
		foreach(TriggerRaceFinishLine finishline in _finishLines)
		{
			finishline.Activate();
		}
		
		RespawnMyMonkey(0);
		
		yield return new WaitForSeconds(.8f);

		GameFlow.CameraManager.PlayCamFade(false, this);

		yield return new WaitForSeconds(1.0f);

		_tallyScreen.ShowBestTimes(0.25f);

		InputBlocked = false;
	}
	
	/// <summary>
	/// Progress is recomputed only for normal races; torch progress changes only on capture.
	/// Placings are refreshed in both cases.
	/// </summary>
	private void UpdateProgress()
	{
		switch(_raceType)
		{
			case RaceDefines.RaceType.Normal:
			{
                UpdateProgressNormalRace();
                break;
			}
			case RaceDefines.RaceType.TorchRally:
			{
				break;
			}
		}

		UpdatePositions();
	}

	/// <summary>
	/// Per-frame driver: progress and HUD toggling in minigame mode, lazy tally screen setup,
	/// finish emote release, the intro phases, the race start at the countdown time, the time-limit
	/// messages, and the outro end when inactive.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if(GameFlow.IsInMinigame)
		{
			UpdateProgress();

			if(!_minigameHideUI)
			{
				DisplayGameMenus(false);
			}
		}
		else if(_minigameHideUI)
		{
			DisplayGameMenus(true);
		}

		// Reopens the tally screen menu when it has not been opened or has closed, but not while a
		// loading screen shows.
		if(!_showedTallyScreen || !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.TallyScreen))
		{
			if(!GameFlow.IsLoadingScreenEnable())
			{
				_showedTallyScreen = GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.TallyScreen);
			}
		}

		// The tally screen component is fetched once its menu exists.
		if(_tallyScreen == null && GameFlow.HUDWindow.TallyScreen.Menu != null)
		{
			_tallyScreen = GameFlow.HUDWindow.TallyScreen.Menu.GetComponent<UITallyScreen>();

			if(_minigameAlreadyStarted)
			{
				_tallyScreen.ShowText(UITallyScreen.MinigameMessage.GameInProgress);
			}
		}

		// The finish emote counts as done when another emote is chosen and nothing is playing.
		if(_playingSuccessEmote &&
			GameFlow.PlayerController.StateActEmote.EmoteChosen != "MiniGameBestScore" &&
			GameFlow.PlayerController.StateActEmote.EmoteChosen != "MiniGameScore" &&
			string.IsNullOrEmpty(GameFlow.PlayerController.StateActEmote.EmotePlaying))
        {
			if(_raceType == RaceDefines.RaceType.Normal)
			{
				InputBlocked = false;
			}
			
			_playingSuccessEmote = false;
        }

        if (_activated)
        {
			// Intro phases: -1 before the camera script, the camera zone index while it runs, 3
			// for a fixed 3-second wait when the intro is skipped, 4 when done, and 5 after the
			// server is told.
			if(!_introDone)
			{
                // A race already started once skips the camera script and waits 3 seconds instead.
                if (_startedOnce && _currentIntroPhase < 3)
                {
                    _cameraScript.StopCameraScript();

                    _currentIntroPhase = 3;
                    _introWait = Clock.time + 3f;

					PauseBackgroundMusic();
                    StartStatueAnimation(false);
					TeleportMyMonkeyToStart();
                }
                else if (Time.time - _introStartTime > DelayBeforeCameraScript && !_cameraScript.ExecutingCameraScript && _currentIntroPhase == -1)
                {
                    _cameraScript.StartCameraScript();
                }

				if(_cameraScript.ExecutingCameraScript)
				{
					if(_currentIntroPhase != _cameraScript.CurrentCamZoneIndex)
					{
						_currentIntroPhase = _cameraScript.CurrentCamZoneIndex;

						if(_currentIntroPhase == 0)
						{
							PauseBackgroundMusic();
						}

						// The player is moved to the start on camera zone 2, or on every zone
						// change when the script has fewer than three zones.
						if(_currentIntroPhase == 2 || _lastIntroCameraIndex < 2)
						{
							TeleportMyMonkeyToStart();
						}

						// Reaching the last camera zone ends the intro at once.
						if(_currentIntroPhase == _lastIntroCameraIndex)
						{
							_currentIntroPhase = 4;
							StartStatueAnimation(false);
						}
					}
				}
				else if(_currentIntroPhase == 3)
				{
					if(Clock.time > _introWait)
					{
						_introWait = 0;
						_currentIntroPhase = 4;
					}
				}
				else if(_currentIntroPhase == 4)
				{
					// Moving to 5 makes sure the cutscene-finished message is sent only once.
					_currentIntroPhase = 5;

                    GameGlobals.MinigameHandler.SendFinishedCutscene(ObjectID);
				}
				else if(_currentIntroPhase >= 0 && _currentIntroPhase < 3)
				{
					_currentIntroPhase = 4;
					StartStatueAnimation(false);
				}
			
				if(_finalTime != 0)
				{
					// Negative until the countdown end; once positive the race starts and
					// _finalTime returns to 0 so this runs once.
					float TimeRemaining = Clock.time - _finalTime;
                    if (TimeRemaining > 0)
                    {
                        _startRaceTime = _finalTime;
                        _finalTime = 0;

                        _startedOnce = true;

                        ActivateDelayedIDs(true);

                        EndStatueAnimation();
                    }
				}
            }

            if (_limitTime != 0)
            {
                // Negative before the limit. Each frame moves at most one step, and each step
                // needs the previous message, so a late start walks through every message one
                // frame at a time. Example: 25 seconds before the limit, only ThirtySecondsLeft is
                // shown.
                float TimeRemaining = Clock.time - _limitTime;
                if (TimeRemaining > -30 && _lastShownMessage == UITallyScreen.MinigameMessage.Reward)
                {
                    _lastShownMessage = UITallyScreen.MinigameMessage.ThirtySecondsLeft;
                    _tallyScreen.ShowText(_lastShownMessage);
                    
                    _tallyScreen.SetFlashingTimer(true);
                }
                else if (TimeRemaining > -20 && _lastShownMessage == UITallyScreen.MinigameMessage.ThirtySecondsLeft)
                {
                    _lastShownMessage = UITallyScreen.MinigameMessage.TwentySecondsLeft;
                    _tallyScreen.ShowText(_lastShownMessage);
                }
                else if (TimeRemaining > -10 && _lastShownMessage == UITallyScreen.MinigameMessage.TwentySecondsLeft)
                {
                    _lastShownMessage = UITallyScreen.MinigameMessage.TenSecondsLeft;
                    _tallyScreen.ShowText(_lastShownMessage);
                }
                else if (TimeRemaining > -5 && _lastShownMessage == UITallyScreen.MinigameMessage.TenSecondsLeft)
                {
                    _lastShownMessage = UITallyScreen.MinigameMessage.FiveSecondsLeft;
                    _tallyScreen.ShowText(_lastShownMessage);
                }
                else if (TimeRemaining > -4 && _lastShownMessage == UITallyScreen.MinigameMessage.FiveSecondsLeft)
                {
                    _lastShownMessage = UITallyScreen.MinigameMessage.FourSecondsLeft;
                    _tallyScreen.ShowText(_lastShownMessage);
                }
                else if (TimeRemaining > -3 && _lastShownMessage == UITallyScreen.MinigameMessage.FourSecondsLeft)
                {
                    _lastShownMessage = UITallyScreen.MinigameMessage.ThreeSecondsLeft;
                    _tallyScreen.ShowText(_lastShownMessage);
                }
                else if (TimeRemaining > -2 && _lastShownMessage == UITallyScreen.MinigameMessage.ThreeSecondsLeft)
                {
                    _lastShownMessage = UITallyScreen.MinigameMessage.TwoSecondsLeft;
                    _tallyScreen.ShowText(_lastShownMessage);
                }
                else if (TimeRemaining > -1 && _lastShownMessage == UITallyScreen.MinigameMessage.TwoSecondsLeft)
                {
                    _lastShownMessage = UITallyScreen.MinigameMessage.OneSecondsLeft;
                    _tallyScreen.ShowText(_lastShownMessage);
                }
                else if (TimeRemaining > 0 && _lastShownMessage == UITallyScreen.MinigameMessage.OneSecondsLeft)
                {
                    // Time-up is not shown when the local player has already finished.
                    if (!_perPlayerData[MyCharacterID].Ended)
                    {
                        _lastShownMessage = UITallyScreen.MinigameMessage.TimesUp;
                        _tallyScreen.ShowText(_lastShownMessage);
                    }

                    // Everyone not yet finished is given full progress with the limit time, which
                    // ends their race for ranking.
                    foreach (KeyValuePair<int, RaceDefines.PerPlayerData> Entry in _perPlayerData)
                    {
                        if (Entry.Value.Progress != 1.0f)
                        {
                            Entry.Value.Time = _limitTime;
                            Entry.Value.Progress = 1.0f;
                        }
                    }
                }
            }
        }
        else
        {
            // When inactive, the outro ends once its length has passed and the fog has faded fully
            // back from black.
            if (_outroStarted && Time.time - _outroStartTime > _outroCutsceneLength)
            {
                _fogInterpolationToBlack = false;
                if (_fogInterpolation == 0.0f)
                {
                    EndOutroCutscene();
                }
            }
        }
	}

	/// <summary>
	/// A trigger event that deactivates also clears the tally text here.
	/// </summary>
	protected override void ProcessSyncEvent(SyncEvent receivedEvent)
	{
		base.ProcessSyncEvent(receivedEvent);

		if(receivedEvent.Type == SyncEvent.EventType.Trigger)
		{
			Trigger_SyncEvent triggerEvent = new Trigger_SyncEvent(receivedEvent);
			if(!triggerEvent.Activate)
			{
				OnDeactivationWithoutCondition();
			}
		}
	}

	protected void OnDeactivationWithoutCondition()
	{
		// The tally screen is fetched lazily in Update and may not exist yet.
		if(_tallyScreen != null)
		{
			_tallyScreen.RemoveText();
		}
	}
}
