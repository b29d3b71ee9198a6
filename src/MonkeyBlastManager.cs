/*
 * Coordinates the monkey-cannon minigame through one scene-wide Instance. Start wires up the
 * monkey and cannon state machines, takes over audio, asks the minigame handler for the saved best
 * distance and the remaining play tokens, and builds the jetpack effects. Both machines are then
 * advanced in either Update or FixedUpdate, depending on a global flag. States call back in to
 * toggle jetpack effects, report flight events and spend tokens, and ReportComplete sends the
 * tracked counters to the handler. Static helpers turn a distance into stars and stars into banana
 * and XP rewards.
 */
using System;
using A2m;
using UnityEngine;
using A2m.Server;

public class MonkeyBlastManager : MonoBehaviour
{
	private const bool									MEMBERS_PLAY_FREE			= true;
	
	public GameObject									Monkey;
	public GameObject									Cannon;
	public GameObject									Jetpack;
	public GameObject[]									MonkeyFX;

	/// <summary>
	/// Indexes into MonkeyFX; InitJetpack instantiates the first three entries.
	/// </summary>
	private enum MonkeyBlastFXElements
	{
		MonkeyFX_JetPack = 0,
		MonkeyFX_JetBoost,
		MonkeyFX_JetPackOff,
		MonkeySFX_JetBoost,
	}

	private GameObject									JetPackFX;
	private GameObject									JetPackOffFX;
	private GameObject									JetBoostFX;
	private GameObject									JetPackSFX;
	private GameObject									JetBoostSFX;
	
	public float										musicVolume					= 2f;
	
	public bool											NotifyNoPlaysRemaining		= false;
	
	private const string								GAMENAME					= "monkeyblast";
	public const int									COST_OF_TOKENS				= 1000;	// sovereign coins
	public const int									MAX_PLAYS					= 5;	// minipet limit
	/// <summary>
	/// Starts at one so play is allowed before the server answers; UpdateRemainingPlays overwrites
	/// it with the server's count.
	/// </summary>
	private uint										_remainingPlays				= (uint)1;
	/// <summary>
	/// True while a token request is outstanding; RequestRemainingPlays sets it and a reply for
	/// this game clears it.
	/// </summary>
	public bool									GettingNewBalance = true;
	private DateTime									_resetRemainingPlaysOn;
	
	private bool hasReceivedFirstLimitedPlaysRemaining = false;

	/// <summary>
	/// StateMonkeyLaunched applies these to Physics.gravity: the weaker value while the monkey
	/// rises and the stronger one while it falls.
	/// </summary>
	public float										GravityWhenFlying			= -9.8f;
	public float										GravityWhenFalling			= -40.8f;
	
	public DynamicLevelCreator							DynamicGroundCreator;
	
	public Camera												followCamera;
	private MinigameStateMachine						_monkeyStateMachine;
	private MinigameStateMachine						_cannonStateMachine;
	private MonkeyManager								_monkeyManager;
	public static MonkeyBlastHUDWindow					MonkeyBlastHUDWindow;
	private bool										_init						= false;
	/// <summary>
	/// Read by the one-argument EnableJetpack(false): while true, the flame effect stays on when
	/// the jetpack is switched off and only the boost stops.
	/// </summary>
	public bool KeepTheFire = true;
	
	public static MonkeyBlastManager					Instance									= null;
	
	#region _scoreRankings_feature
	
	/// <summary>
	/// Distance thresholds for GetScore; a distance on a threshold counts for that tier, so 1200
	/// gives two stars and 500 gives one.
	/// </summary>
	private static float								THREE_STAR_SCORE							= 1500f;
	private static float								TWO_STAR_SCORE								= 1000f;
	private static float								ONE_STAR_SCORE								= 500f;
	
	public int											PreviousFurthestDistance					= 0;
	
    private bool _perfectLaunch;
    private int _numCollisions;
    private int _numBounces;
    private int _numBoosts;
    /// <summary>
    /// Clears the per-flight counters that ReportComplete sends, so counts from an earlier flight
    /// do not carry over.
    /// </summary>
    public void ResetTracking()
    {
        _perfectLaunch = false;
        _numBounces = 0;
        _numCollisions = 0;
		_numBoosts = 0;
    }

	#endregion _scoreRankings_feature

	void Awake()
	{
		// Set in Awake, before any Start or Update runs, so states can reach the manager through
		// Instance when their In is called.
		Instance = this;
		
		KeepTheFire = true;
		
		SetupMonkeyBlastGameConfiguration();
	}

	public void QuitToGame(string exitTo)
	{
		// Reverses the audio takeover and drops the distance callback before moving to the level
		// editor's target object.
		SetMonkeyBlastAudioListener(false);
		TeardownPresistedPreviousFurthestDistance();
		if (GameGlobals.ExtLevelEditor != null)
		{
			GameGlobals.ExtLevelEditor.GoToGameObjectInLevel(exitTo);
		}
	}

	private void SetupPresistedPreviousFurthestDistance()
	{
		if (GameGlobals.MinigameHandler != null)
		{
			// The handler's callback is replaced rather than added to, so only this manager
			// receives the distance reply until the teardown method clears it.
			GameGlobals.MinigameHandler.OnMonkeyBlastFurthestDistanceReceived		= new MinigameHandler.OnMonkeyBlastFurthestDistanceDelegate( OnFurthestDistanceMessage );
			GameGlobals.MinigameHandler.MonkeyBlastGetDistanceMsg();
		}
	}
	
	private void TeardownPresistedPreviousFurthestDistance()
	{
		if (GameGlobals.MinigameHandler != null)
		{
			GameGlobals.MinigameHandler.OnMonkeyBlastFurthestDistanceReceived = null;
		}
		
	}
	
	private void OnFurthestDistanceMessage( long distance )
	{
		PreviousFurthestDistance = (int)distance;
		
		// The server's best is shown as the window's Start shows it: forced, without the new-best
		// notification (PreviousFurthestDistance already holds it, so an unforced call would stop).
		if (MonkeyBlastHUDWindow != null)
		{
			MonkeyBlastHUDWindow.UpdateHighestScore(distance, true);
		}
	}
	
	private void SetupMonkeyBlastGameConfiguration()
	{
		SetMonkeyBlastAudioListener(true);
	}

	/// <summary>
	/// With isEnabled true, the minigame takes over audio: each AudioListenerController found, and
	/// its AudioListener, is switched off, music auto-volume is disabled, the follow camera's
	/// listener is switched on and background music stops. With false, the same settings are
	/// reversed and the follow camera's listener is switched off.
	/// </summary>
	private void SetMonkeyBlastAudioListener( bool isEnabled )
	{
		AudioListenerController[] audioListeners = (AudioListenerController[])FindObjectsOfType(typeof(AudioListenerController));
		foreach( AudioListenerController listener in audioListeners )
		{
			Debug.Log("listener on " + listener.gameObject.name);
			listener.enabled = !isEnabled;
			AudioListener monoAudioListener = listener.GetComponent<AudioListener>();
			if (monoAudioListener != null)
			{
				monoAudioListener.enabled = !isEnabled;
			}
		}
		
		if (GameFlow.MusicController != null)
		{
			GameFlow.MusicController.autoAdjustMusicVolume = !isEnabled;
		}
		AudioListener fTrackListener = followCamera.GetComponent<AudioListener>();
		fTrackListener.enabled = isEnabled; // because somehow if we disable the monobehavior it effs up reenabling later (?!)

		if (isEnabled)
		{
			StopMusic();
		}
	}
	
	public void PlayMusic()
	{
		if (GameFlow.MusicController != null)
		{
			PlayMusic(GameFlow.MusicController.MusicTheme);
		}
	}
	
	public void PlayMusic(AudioClip audioClip)
	{
		if (GameFlow.MusicController != null)
		{
			// Loops on the background channel at the highest priority, using musicVolume, which
			// defaults to 2.
			GameFlow.MusicController.PlayMusic(audioClip, MusicDefines.MusicPlayMode.Loop, MusicDefines.MusicChannelType.Background, MusicDefines.PlayingPriority.Highest, musicVolume);
		}
	}
	
	public void StopMusic()
	{
		if (GameFlow.MusicController != null)
		{
			GameFlow.MusicController.StopMusic(MusicDefines.MusicChannelType.Background);
		}
	}
	
	public void PlayMonkeyAnimation(string animationClipName)
	{
		Monkey.GetComponent<Animation>().Play(animationClipName);
	}

	private void Start()
	{
		_monkeyStateMachine = Monkey.GetComponent<MinigameStateMachine>();
		_cannonStateMachine = Cannon.GetComponent<MinigameStateMachine>();
		_monkeyManager = Monkey.gameObject.GetComponent<MonkeyManager>();
		
		// Repeats the audio setup from Awake; the same toggles run again and give the same result.
		SetupMonkeyBlastGameConfiguration();
		SetupPresistedPreviousFurthestDistance();
		InitJetpack();
		InitLimitedGameplay();
	}
	
	private void OnDestroy()
	{
		DestroyLimitedGameplay();
	}
	
	private void FixedUpdate()
	{
		// GameFlow.MonkeyBlastFixedUpdate picks one of FixedUpdate or Update to drive both
		// machines, so the states' Execute runs either once per physics step or once per frame.
		if (GameFlow.MonkeyBlastFixedUpdate)
		{
			UpdateStateMachine();
		}
	}
	
	private void Update()
	{
		if (!GameFlow.MonkeyBlastFixedUpdate)
		{
			UpdateStateMachine();
		}
		// The idle state is queued after this frame's machine update has run, so the monkey enters
		// StateMonkeyIdle on the next update of whichever loop drives it.
		if (!_init)
		{
			_init = true;
			_monkeyStateMachine.ChangeState(typeof(StateMonkeyIdle));
		}
	}
	
	private void UpdateStateMachine()
	{
		// Both machines get only the non-late pass, so their states' LateExecute is not reached
		// from here.
		_monkeyStateMachine.UpdateSM(false);
		_cannonStateMachine.UpdateSM(false);
	}
	
	public MinigameStateMachine MonkeyStateMachine
	{
		get
		{
			return _monkeyStateMachine;
		}
	}
	
	public MinigameStateMachine CannonStateMachine
	{
		get
		{
			return _cannonStateMachine;
		}
	}

	public static short GetScore( float distance )
	{
		if ( distance >= THREE_STAR_SCORE ) return 3;
		if ( distance >= TWO_STAR_SCORE ) return 2;
		if ( distance >= ONE_STAR_SCORE ) return 1;
		
		return 0;
	}

	/// <summary>
	/// Returns the jetpack object's name only when the slot is the one mapped to the jetpack
	/// subcategory, and null for any other slot; item is not read.
	/// </summary>
	public string SwapItemSlots(int slot, ItemDescription item)
	{
		if (slot == GameGlobals.SubCategoryToSlotId[ItemSubCategory.Jetpack])
		{
			return Jetpack.name;
		}

		return null;
	}

	public void InitJetpack()
	{
		Transform monkey = Monkey.transform;
		
		// Effects attach to the pelvis joint when that path exists in the monkey's hierarchy, and
		// to the monkey root otherwise.
		Transform t = Monkey.transform.FindChild("Monkey_REF:Monkey1/Monkey_REF:joint_Char/Monkey_REF:joint_Pelvis");
		
		if ( t != null )
		{
			monkey = t;
		}
		
		// Each effect is created only if MonkeyFX has an entry at its enum index, so a shorter
		// array leaves the later effects null; the ones created start parented and inactive.
		if(MonkeyFX.Length > 0)
		{
			JetPackFX = (GameObject)GameObject.Instantiate(MonkeyFX[(int)MonkeyBlastFXElements.MonkeyFX_JetPack],Monkey.transform.position,Quaternion.identity);
			if(JetPackFX != null)
			{
				JetPackFX.transform.parent = monkey;
				JetPackFX.SetActiveRecursively(false);
			}
		}

		if(MonkeyFX.Length > 1)
		{
			JetBoostFX = (GameObject)GameObject.Instantiate(MonkeyFX[(int)MonkeyBlastFXElements.MonkeyFX_JetBoost],Monkey.transform.position,Quaternion.identity);
			if(JetBoostFX != null)
			{
				JetBoostFX.transform.parent = monkey;
				JetBoostFX.SetActiveRecursively(false);
			}
		}		
		
		if(MonkeyFX.Length > 2)
		{
			JetPackOffFX = (GameObject)GameObject.Instantiate(MonkeyFX[(int)MonkeyBlastFXElements.MonkeyFX_JetPackOff],Monkey.transform.position,Quaternion.identity);
			if(JetPackOffFX != null)
			{
				JetPackOffFX.transform.parent = monkey;
				JetPackOffFX.SetActiveRecursively(false);
			}
		}
	}
	
	public void ShutdownJetpack()
	{
		JetPackFX.SetActiveRecursively(false);
		if(JetPackOffFX != null)
		{
			JetPackOffFX.SetActiveRecursively(false);
		}
		if(JetBoostFX != null)
		{
			JetBoostFX.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// A false request leaves the flame as KeepTheFire says and stops the boost; a true request
	/// turns on both flame and boost.
	/// </summary>
	public void EnableJetpack(bool enable)
	{
		if (!enable)
		{
			EnableJetpack(KeepTheFire, false);
		} else {
			EnableJetpack(enable, enable);
		}
	}
	
	/// <summary>
	/// With no fuel left, both effects are forced off whatever was asked. The off-effect is shown
	/// as the opposite of the flame, and only when the flame effect exists.
	/// </summary>
	public void EnableJetpack(bool enable, bool boost)
	{
		if (_monkeyManager.FuelTimeLeft <= 0)
		{
			enable = false;
			boost = false;
		}

		if(JetPackFX != null)
		{
			//Sound should be controlled by the state machine state. Either monkeyJetpackActiveLaunch or monkeyActiveState.
			JetPackFX.SetActiveRecursively(enable);
			if(JetPackOffFX != null)
			{
				JetPackOffFX.SetActiveRecursively(!enable);
			}
		}
		
		if(JetBoostFX != null)
		{
			//Sound is played manually.
			JetBoostFX.SetActiveRecursively(boost);
		}
	}
	
	public void ReportBounce()
	{
		_numBounces++;
	}
	
	public void ReportBoost()
	{
		_numBoosts++;
	}
	
	public void ReportPerfectLaunch()
	{
		_perfectLaunch = true;
	}
	
	public void ReportCollision()
	{
		_numCollisions++;
	}
	
	/// <summary>
	/// Sends the distance first, then the score with the boost and bounce counts and the
	/// perfect-launch flag as 1 or 0; nothing is sent without a minigame handler.
	/// </summary>
	public void ReportComplete(int distance, short score)
	{
		if (GameGlobals.MinigameHandler != null)
        {
			GameGlobals.MinigameHandler.MonkeyBlastDistanceMsg(distance);
            GameGlobals.MinigameHandler.MonkeyBlastCompleteMsg((int)score, _numBoosts, _numBounces, _perfectLaunch ? 1 : 0);
        }
	}
	
	/// <summary>
	/// The local count is set to MAX_PLAYS, while the handler is asked to add MAX_PLAYS tokens; the
	/// next token reply replaces the local count.
	/// </summary>
	public void BuyAdditionalLimitedGameplayTokens()
	{
		if (GameGlobals.MinigameHandler == null)
		{
			return;
		}
		_remainingPlays = (uint)MAX_PLAYS;
		GameGlobals.MinigameHandler.IncrementAvailableTokens(GAMENAME, MAX_PLAYS);
	}
	
	private void InitLimitedGameplay()
	{
		if (GameGlobals.MinigameHandler == null)
		{
			return;
		}
		// Subscribed with +=, paired with the -= in DestroyLimitedGameplay, which runs from
		// OnDestroy, so the handler stops calling back once this manager is destroyed.
		GameGlobals.MinigameHandler.OnGetAvailableGameTokens += UpdateRemainingPlays;
		RequestRemainingPlays();
	}

	/// <summary>
	/// Only ever sets NotifyNoPlaysRemaining, for non-subscribers with zero plays; it never clears
	/// it.
	/// </summary>
	private void RestrictGameplayIfNoPlaysLeft()
	{
		if (_remainingPlays > 0)
		{
			return;
		}
		if (GameFlow.Subscribe)
		{
			return;
		}
		NotifyNoPlaysRemaining = true;
	}
	
	public void RequestRemainingPlays()
	{
		GettingNewBalance = true;
		GameGlobals.MinigameHandler.GetAvailableTokens(GAMENAME);	// this should be checked before starting the monkey blast game in the NPC
	}
	
	public uint GetRemainingPlays()
	{
		return _remainingPlays;
	}

	public bool HasRemainingPlays()
	{
		// Subscribers can always play; others need a nonzero count, which stays at one until the
		// first server reply.
		return GameFlow.Subscribe || _remainingPlays != 0;
	}
	
	/// <summary>
	/// Subscribers spend nothing, locally or on the server. For everyone else, one play is removed
	/// locally at once and the server is told to use a token.
	/// </summary>
	public void UseLimitedGamePlayToken()
	{
		if (GameGlobals.MinigameHandler == null)
		{
			return;
		}
		if (GameFlow.Subscribe)
		{
			return;
		}
		Debug.Log("Using gameplay token. Had " + _remainingPlays + ", will have " + (_remainingPlays - 1));
		_remainingPlays--;
		GameGlobals.MinigameHandler.UseAvailableTokens(GAMENAME);
	}
	
	private void DestroyLimitedGameplay()
	{
		if (GameGlobals.MinigameHandler == null)
		{
			return;
		}
		GameGlobals.MinigameHandler.OnGetAvailableGameTokens -= UpdateRemainingPlays;
	}
	
	/// <summary>
	/// Replies for other game names are ignored. The count and the reset time are replaced on every
	/// reply, but the no-plays check runs only on the first reply, so a later drop to zero does not
	/// set NotifyNoPlaysRemaining here.
	/// </summary>
	private void UpdateRemainingPlays(string gameName, int tokens, DateTime resetOn, bool success, MinigameHandler.AvailablePlaysSource source)
	{
		Debug.Log("Limited gameplay update for " + gameName + ": tokens=" + tokens);
		
		if (gameName != GAMENAME )
		{
			return;
		}
		
		GettingNewBalance = false;
		_remainingPlays = (uint)tokens;
		_resetRemainingPlaysOn = resetOn;
	
		if (!hasReceivedFirstLimitedPlaysRemaining)
		{
			hasReceivedFirstLimitedPlaysRemaining = true;
			RestrictGameplayIfNoPlaysLeft();
		}
	}
	
	public DateTime GetTimeTillPlaysReset()
	{
		return _resetRemainingPlaysOn;
	}
	
	private const float BANANA_MULTIPLIER	= 0.2f;
	/// <summary>
	/// The player's level, clamped to 1..35, is scaled by a per-star factor, and stars must be 0 to
	/// 3 to index mult. For example, level 10 with two stars gives 0.2 × 10 × 1.5 = 3 bananas; the
	/// cast truncates, so level 3 with zero stars gives 0.3, which becomes 0.
	/// </summary>
	public static short	GetBananaReward(short stars)
	{
		// banana rewards take highestWorldLVL into consideration and is the current player global lvl
		float levelMult	= Mathf.Clamp(getPlayerLevel(), 1, 35);
		
		// NOTE: this one is different from the rest, banana reward % go like this:  0% = 0, 30% = 1,  >=50% = 2,  >70% = 3
		float[] mult			= {	0.5f,	1.0f,	1.5f,	2.0f	};
		float rewardBeforeCast	= BANANA_MULTIPLIER * ( levelMult * mult[stars] );
		
		return (short)rewardBeforeCast;
	}
	
	private const float XP_MULTIPLIER	= 0.25f;
	private const int XP_NEEDED_CAP = 34000; // 34,000 is 65-66 needed to get to 67
	/// <summary>
	/// Uses the XP still needed for the next level, clamped to 1..XP_NEEDED_CAP, times a per-star
	/// factor indexed by stars 0 to 3. For example, 1000 XP needed with three stars gives 0.25 ×
	/// 1000 × 0.04 = 10, and small needs truncate to 0.
	/// </summary>
	public static short	GetXpReward(short stars)
	{
		float levelMult	= Mathf.Clamp(getXpNeededToLevel(), 1, XP_NEEDED_CAP);
		
		float[] mult			= {	0.01f,	0.013f,	0.020f, 0.040f	};
		float rewardBeforeCast	= XP_MULTIPLIER * ( levelMult * mult[stars] );
		
		return (short)rewardBeforeCast;
	}

	/// <summary>
	/// Falls back to level 1 when character info is missing.
	/// </summary>
	private static int getPlayerLevel()
	{
		if (GameGlobals.CharacterInfos == null)
		{
			return 1;
		}
		CharacterData pDetails	= GameGlobals.CharacterInfos.PlayerInfos.Character;
		return pDetails.GlobalLevel;
	}
	
	/// <summary>
	/// Returns 1 when character info is missing, from level 65 up, or when the gap between level
	/// thresholds is below 1; this makes the XP reward truncate to 0 (0.25 × 1 × 0.04 = 0.01).
	/// </summary>
	private static int getXpNeededToLevel()
	{
		if (GameGlobals.CharacterInfos == null)
		{
			return 1;
		}
		CharacterData pDetails	= GameGlobals.CharacterInfos.PlayerInfos.Character;
		if (pDetails.GlobalLevel >= 65)
		{
			return 1;
		}
		int xpNeeded = pDetails.getReputationForNextLevel()-pDetails.getReputationForCurrentLevel();
		return xpNeeded < 1 ? 1 : xpNeeded;
	}

}
