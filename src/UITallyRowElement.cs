/*
 * Drives one row of a race tally for a single group member, showing its rank icon, a running or
 * final time, progression text, best time and an animated medal. MoveToPosition slides the row to
 * a slot derived from its shown position. StartRace records a start time that Update turns into
 * elapsed time until EndRace fixes the final value. Best time and medals appear only when
 * ShowBestTimeAndStars and MainPlayerHasEnded have both been called and this player has ended.
 * Each of those calls runs VerifyShowStarsAndBestTime to arm the timers that Update reads.
 */
using UnityEngine;
using A2m.Server;
using System;

[AddComponentMenu("UI/HUD/Windows/Others/UITallyRowElement")]
class UITallyRowElement : MonoBehaviour
{
	/// <summary>
	/// Caps displayed times at 3599.99 seconds, so FormatTime never shows more than 59 minutes.
	/// </summary>
	private const float		MAXIMUM_TIME = 59 * 60 + 59.99f;	// 59:59:99

	public Texture2D[]		MedalIcons;
	public Texture2D[]		BackgroundTextures;
	public Texture			RendererTexture;
	public Texture2D[]		RankIcon;	
	public UITransitionHandler	Transition;

	public UILabel			Background;
	public UILabel			BestTime;
	public UILabel			Medal;
	public UILabel			CurrentTime;
	public UILabel			Name;
	public UILabel			Progression;
	public UILabel			Rank;
	public UILabel			OutOfGame;
	public UITexture		Snapshot;
	public UILabel			PortraitBackground;

	public GroupMember		Player;
    private bool _mainAvatar = false;
	private int				_currentShownPosition;
	private UIContainer		_container;
	private Rect			_startPosition;
	private float			_timeAtStart;
	private float			_finalTimer;
	private bool			_playerHasEnded;
	private bool			_initialized;
	private float			_currentDelay = 0f;
	private bool			_isNewBestTime = false;
	private MedalType		_wantedMedal = MedalType.NONE;
	private MedalType		_currentMedal = MedalType.NONE;
	private float			_initialMedalTimer = 0f;
	private float			_medalTimer = 0f;
	private bool			_canShowBestTime = false;
	private bool			_progressionSet = false;
	private Rect			_initialeTimePosition;
	private bool			_mainPlayerHasEnded = false;
    
    public  int				SPACE_BETWEEN_ROW = 64;
	public float			MAIN_PLAYER_SCALE_RATIO = 1.3f;
	public float			OTHER_PLAYER_SCALE_RATIO = 1.1f;
	public Color			TextColorIfEnded = new Color();
	public Color			TextColorIfNotEnded = new Color();
	public float			DelayTimeToShowBestTime = 2f;
	public float			ScalingIncrement = 0.1f;
	public float			SinFactor = 0.5f;
	public float			SinMinimum = -1.0f;
	public float			SinMaximum = 0.5f;
	public float			ScalingBase = 1.1f;
	public int				ScalingCycleWanted = 6;
	public int				ProgressionCycleWanted = 2;

	/// <summary>
	/// float.MaxValue means no best time is known, and the best-time label stays empty until a real
	/// value is set.
	/// </summary>
	private float			_receivedBestTime = float.MaxValue;
	private string			_bestTimeLocalisedText = "UI_BEST_TIME";

	private float			_scalingValue = 0.01f;
	
	private float			INITIAL_MEDAL_WAIT = 2f;
	private float			MEDAL_CHANGE_SPEED = 0.75f;

	private float			_starsWaitRatio = 1f;
	public Texture2D[]		ProgressionIcon = new Texture2D[3];

	private MinigameType	_mgType = MinigameType.COURSE_RACE;

	public						int Position { get { return _currentShownPosition; } }
	public						float ReceivedBestTime { get { return _receivedBestTime; } set { _receivedBestTime = value;} }
	public MinigameType MiniGameType {
		get { 
			return _mgType;
		}
		set {
			_mgType = value;
			// The enum value indexes ProgressionIcon directly, so it must be below that array's
			// length.
			Progression.Content.image = ProgressionIcon[(int)value];
		}
	}

	// Use this for initialization
	public void				Start() 
	{
		// The body runs once. Later calls through UpdateToPosition only store the position, and
		// MoveToPosition performs the actual move.
		if (!_initialized) {
			if (_container == null) {
				_container = (UIContainer)GetComponent("UIContainer");
			}
			_startPosition = _container.RenderWindow.WindowParams;
			_initialized = true;

			// The key is replaced by its translation here, so a second lookup would use translated
			// text as a key; the _initialized guard prevents that.
			GameGlobals.LocalizationHandler.GetUIText(_bestTimeLocalisedText, out _bestTimeLocalisedText);
			_container.RenderWindow.WindowParams.y = _startPosition.y + _currentShownPosition * SPACE_BETWEEN_ROW;
			_initialeTimePosition = CurrentTime.RenderWindow.WindowParams;
		}
	}

	public void				UpdateToPosition(int position) {
		_currentShownPosition = position;
		Start();
	}

	public void				MoveToPosition() 
	{
		int index = _currentShownPosition;

		if(_playerHasEnded) {
			// Ended players use a second set of rank icons four entries further on: position 1
			// after finishing picks RankIcon[5].
			index += 4;
		}	

		if (index != -1 && index < RankIcon.Length && HasStartedMiniGame()) 
		{
			Rank.Style.normal.background = RankIcon[index];
		}
			
		// The target y is the captured start y plus one row per position; with SPACE_BETWEEN_ROW
		// at 64, position 2 lands 128 below the first slot.
		Transition.SetTransitionSlide(new Vector2(_container.RenderWindow.WindowParams.x, _container.RenderWindow.WindowParams.y), new Vector2(_container.RenderWindow.WindowParams.x, _startPosition.y + _currentShownPosition * SPACE_BETWEEN_ROW));
	}

	public void 			InitializeWithPartyMemberIndex(GroupMember member, int currentPosition) {
			
		Player = member;
		// Position 0 marks the main avatar, scaled by MAIN_PLAYER_SCALE_RATIO around its left-edge
		// midpoint. Other rows use OTHER_PLAYER_SCALE_RATIO.
		_mainAvatar = currentPosition == 0 ? true : false;

		Name.Content.text = Player.CharacterName;
			
		if(_container == null) {
			_container = (UIContainer)GetComponent("UIContainer");
		}
		if (_mainAvatar) {
			_container.HardScaleAroundPivot(new Vector2(_container.RenderWindow.WindowParams.x, _container.RenderWindow.WindowParams.y + _container.RenderWindow.WindowParams.height / 2), MAIN_PLAYER_SCALE_RATIO);
		}
		else {
			_container.HardScaleAroundPivot(new Vector2(_container.RenderWindow.WindowParams.x, _container.RenderWindow.WindowParams.y + _container.RenderWindow.WindowParams.height / 2), OTHER_PLAYER_SCALE_RATIO);
		}
		reinitializeInfo();
		UpdateToPosition(currentPosition);

		if(_mainAvatar || GameFlow.RoomManager.UserIsInRoom(Player.CharacterName)) {
			TakeSnapshotFromHUD();
		}
	}

	private void TakeSnapshotFromHUD() {
		UIPartyMember uiPartyMember = null;
		// Takes the first HUD party member whose name matches. If none matches or it has no
		// snapshot texture, the current snapshot is left unchanged.
		for(int i=0 ; i < GameFlow.HUDWindow.GroupParty.PartyMembers.Length ; i++) {
			UIPartyMember aUiPartyMember = GameFlow.HUDWindow.GroupParty.PartyMembers[i];
			if(aUiPartyMember.Name == Player.CharacterName) {
				uiPartyMember = aUiPartyMember;
				break;
			}
		}
		if(uiPartyMember != null && uiPartyMember.UISnapshot.Texture != null) {
			Snapshot.SetDisplay(true);
			OutOfGame.SetDisplay(false);
			Snapshot.Texture = uiPartyMember.UISnapshot.Texture;
		}
	}

	public void				LeaveLevel() {
		OutOfGame.SetDisplay(true);
		reinitializeInfo();
		Snapshot.SetDisplay(false);
	}

	/// <summary>
	/// Clears per-race display state but keeps _receivedBestTime and the pulse phase in
	/// _scalingValue, which Reset clears separately.
	/// </summary>
	private void			reinitializeInfo() {
		_currentDelay = 0f;
		_mainPlayerHasEnded = false;
		_canShowBestTime = false;
		Background.Style.normal.background = BackgroundTextures[0];
		Medal.Style.normal.background = null;
		Rank.Style.normal.background = null;
		Rank.SetDisplay(false);
		BestTime.Content.text = string.Empty;
		BestTime.Style.normal.textColor = TextColorIfEnded;
		CurrentTime.SetDisplay(false);
		CurrentTime.Style.normal.textColor = TextColorIfNotEnded;
		Progression.SetDisplay(false);
		Progression.Style.normal.textColor = TextColorIfNotEnded;
		_playerHasEnded = false;
		_timeAtStart = 0f;	
		_isNewBestTime = false;
		_wantedMedal = MedalType.NONE;
	}

	public void				Reset() {
		reinitializeInfo();
		_scalingValue = 0.01f;
	}

	public void				StartRace(float startTime, TriggerRace triggerRace) {
		// Players absent from the room or not in this race keep a zero start time, which
		// HasStartedMiniGame reads as not started, so their timer stays hidden.
		if(GameFlow.RoomManager.UserIsInRoom(Player.CharacterName) && triggerRace.IsParticipatingToRace(this.Player)) {
			_timeAtStart = startTime;
			Rank.SetDisplay(true);
		}
		else {
			_timeAtStart = 0f;
		}
	}

	public static string	FormatTime(float time) 
	{
		time = Math.Min(time, MAXIMUM_TIME);
		
		// For example, 75.5 seconds gives 1 minute, 15 seconds and 50 hundredths. The result is "
		// 1:15:50", with a leading space that pads single-digit minutes.
		int minutes = (int)time / 60;
		int seconds = (int)(time - minutes * 60);
		int miliseconds = (int)(time * 100) % 100;

		string result = minutes.ToString("0") + ":" + seconds.ToString("00") + ":" + miliseconds.ToString("00");

		if(minutes < 10) {
			result = " " + result;
		}

		return result;
	}

	public void				EndRace(bool playerHasEnded, float endTime) 
	{
		// Once set, the ended flag stays set. The block below runs only for a call that itself
		// reports an end, so a later false call changes only visibility.
		_playerHasEnded |= playerHasEnded;
		
		if(_playerHasEnded && playerHasEnded) 
		{
			CurrentTime.Style.normal.textColor = TextColorIfEnded;

			_finalTimer = endTime;
			CurrentTime.RenderWindow.WindowParams.x = _initialeTimePosition.x;
			_progressionSet = false;
			_scalingValue = 0.01f;
			Progression.SetDisplay(false);
			Rank.SetDisplay(true);
			Background.Style.normal.background = BackgroundTextures[1];

			_wantedMedal = GameFlow.MinigameRanking.GetMedal(GameFlow.LevelName, _mgType, _finalTimer);
			// The medal display starts one step past bronze. Update decrements it toward
			// _wantedMedal by one step every MEDAL_CHANGE_SPEED seconds.
			_currentMedal = MedalType.BRONZE + 1;
			if(endTime < _receivedBestTime) {
				_isNewBestTime = true;
				_receivedBestTime = endTime;
			}
		}
		CurrentTime.SetDisplay(true && HasStartedMiniGame());

		VerifyShowStarsAndBestTime();
	}

	private Texture2D		GetMedalAccordingToTime(MedalType medal) {
		if(medal != MedalType.NONE && ((int)medal) <= MedalIcons.Length) {
			// Icons are stored from index 0 for enum value 1; NONE or a value beyond the array
			// yields no icon.
			return MedalIcons[(int)medal - 1];
		}		
		return null;
	}

	public void				ShowProgression() {
		Progression.SetDisplay(true);
		// Shifts the current time right by the progression label's width; EndRace moves it back to
		// the captured x.
		CurrentTime.RenderWindow.WindowParams.x = _initialeTimePosition.x + Progression.RenderWindow.WindowParams.width;
	}

	public void				SetProgressionText(string text) {
		string oldText = Progression.Content.text;
		Progression.Content.text = text;

		// Only a changed text starts the progression pulse in Update.
		if(oldText != text) {
			_progressionSet = true;
		}
				
	}

	public void				Update() {
		if (_mainAvatar) {
			_container.HardScaleAroundPivot(new Vector2(_container.RenderWindow.WindowParams.x, _container.RenderWindow.WindowParams.y + _container.RenderWindow.WindowParams.height / 2), MAIN_PLAYER_SCALE_RATIO);
		}
		if(!_playerHasEnded && _timeAtStart != 0f) {
			// Elapsed time keeps running until this player ends. After that, _finalTimer holds the
			// end time from EndRace.
			_finalTimer = (Clock.time - _timeAtStart);			
		}

		if(HasStartedMiniGame() && GameFlow.RoomManager.UserIsInRoom(Player.CharacterName)) {
			CurrentTime.Content.text = FormatTime(_finalTimer);
			if(_playerHasEnded && _mainAvatar && _isNewBestTime) {
				if(_scalingValue > (2 * Math.PI * ScalingCycleWanted)) {
					CurrentTime.HardScaleAroundPivot(GetLabelCenter(CurrentTime), 1f);
					BestTime.HardScaleAroundPivot(GetLabelCenter(BestTime), 1f);
				}
				else {
					_scalingValue += ScalingIncrement;
					// With the default values the sine is clamped to -1..0.5, so the scale swings
					// between 0.6 and 1.35. At 0.1 per frame, six cycles (about 37.7) take roughly
					// 377 frames.
					float scaling = Mathf.Clamp((float)Math.Sin(_scalingValue), SinMinimum, SinMaximum) * SinFactor + ScalingBase;
					CurrentTime.HardScaleAroundPivot(GetLabelCenter(CurrentTime), scaling);
					BestTime.HardScaleAroundPivot(GetLabelCenter(BestTime), scaling);
				}
			}
			// The progression pulse stops after ProgressionCycleWanted cycles and then resets the
			// phase. It advances the same _scalingValue as the best-time pulse, so when both are
			// active they both move it.
			if(!_progressionSet || _scalingValue > (2 * Math.PI * ProgressionCycleWanted)) {
				if(_progressionSet) {
					_scalingValue = 0.01f;
				}
				_progressionSet = false;
				Progression.HardScaleAroundPivot(GetLabelCenter(Progression), 1f);
			}
			else {
				_scalingValue += ScalingIncrement;
				float scaling = Mathf.Clamp((float)Math.Sin(_scalingValue), SinMinimum, SinMaximum) * SinFactor + ScalingBase;
				Progression.HardScaleAroundPivot(GetLabelCenter(Progression), scaling);
			}
		}
		if(GameFlow.RoomManager.UserIsInRoom(Player.CharacterName)) {
			TakeSnapshotFromHUD();
		}

		if(_canShowBestTime) {
			// The best time appears DelayTimeToShowBestTime seconds after _currentDelay was set,
			// and only once a best time exists.
			if(Clock.time - _currentDelay > DelayTimeToShowBestTime && this._receivedBestTime != float.MaxValue) {
				BestTime.Content.text = _bestTimeLocalisedText + "\n" + FormatTime(_receivedBestTime);
			}
			if(_playerHasEnded && _mainPlayerHasEnded) {				
				if(this._initialMedalTimer != 0f) {
					// First phase: after INITIAL_MEDAL_WAIT, show the starting medal icon and
					// clear the wait timer, which switches to the stepping branch.
					if(Clock.time - _initialMedalTimer > INITIAL_MEDAL_WAIT) {
						_medalTimer = Clock.time;
						_initialMedalTimer = 0f;
						Medal.Style.normal.background = GetMedalAccordingToTime(_currentMedal);
					}
				}
				else if(_wantedMedal != MedalType.NONE && _wantedMedal != _currentMedal && Clock.time - _medalTimer > MEDAL_CHANGE_SPEED) {
					// Each step sets the icon for the new value and plays a star sound when it
					// lands on bronze, silver or gold.
					_medalTimer = Clock.time;
					_currentMedal--;
					Medal.Style.normal.background = GetMedalAccordingToTime(_currentMedal);
					switch(_currentMedal) {
					case MedalType.BRONZE:
						GameFlow.HUDWindow.PlayUISound("MinigameStar1");
						break;
					case MedalType.SILVER:
						GameFlow.HUDWindow.PlayUISound("MinigameStar2");
						break;
					case MedalType.GOLD:
						GameFlow.HUDWindow.PlayUISound("MinigameStar3");
						break;
					}
				}
			}
		}
	}

	private Vector2			GetLabelCenter(UILabel label) {
		return new Vector2(label.RenderWindow.WindowParams.x + label.RenderWindow.WindowParams.width / 2, 
		                   label.RenderWindow.WindowParams.y + label.RenderWindow.WindowParams.height / 2);
	}

	public bool				HasStartedMiniGame() {
		return _timeAtStart != 0f;
	}

	public bool				HasEndedMiniGame() {
		return _playerHasEnded;
	}

	public void				SetDebugText(string DebugText) {
		Name.Content.text = DebugText;
	}

	public void				ShowBestTimeAndStars(float StarsWaitRatio) {
		_starsWaitRatio = StarsWaitRatio;
		_canShowBestTime = true;
		VerifyShowStarsAndBestTime();
	}

	public void				MainPlayerHasEnded() {
		_mainPlayerHasEnded = true;
		VerifyShowStarsAndBestTime();
	}

	public void				VerifyShowStarsAndBestTime() {
		// Arms the medal wait once all three conditions hold and no wait is pending. With a ratio
		// of 1 the wait is the full 2 seconds, with 0.5 it is 1 second, and with 0 the icon shows
		// on the next frame.
		if(_canShowBestTime && _playerHasEnded && _mainPlayerHasEnded && _initialMedalTimer == 0f) {
			_initialMedalTimer = Clock.time - (INITIAL_MEDAL_WAIT * (1f - _starsWaitRatio));
			_medalTimer = Clock.time;
		}
		// Starts the best-time display delay. It is set only once until reinitializeInfo clears
		// it.
		if(_canShowBestTime && _currentDelay == 0f) {
			_currentDelay = Clock.time;
		}
	}
}
