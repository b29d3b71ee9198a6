using A2m.Server;
using UnityEngine;

public class UIReputation : MonoBehaviour
{
	/// <summary>
	/// The animation starts on the first state and returns to it after each bar-growth pass.
	/// </summary>
	private UIReputationState _state = UIReputationState.WhiteSectionDisplay;

	private bool _firstUpdateDone = false;
	private int _prevReputation = 0;
	
	private InterObjStatus _interObjStatus = null;
	private float _timer = 0.0f;
	/// <summary>
	/// Order of one pass: flash white, fade, flash again, grow the bar, then blink and restart only
	/// on a level up.
	/// </summary>
	private enum UIReputationState {WhiteSectionDisplay, FadeWhiteSection, WhiteSectionDisplayAgain, BlueSectionGrow, BlinkWhenLevelUp, RestartForXpLeftAfterLevelUp};
	
	private float _repBarSize = 0;
	private float _nextRepBarSize = 0;
	private float _step = 0;
	private float _animationStep = 0;
	
	private UIContainer _mainContainer = null;
	private UITransitionHandler _uiTransition = null;
	
	private UILabel _background = null;
	private UILabel _sections = null;
	private UILabel _meterWhite = null;
	private UILabel _currentXpPoints = null;
	
	private int _level = 0;
	private float _lastTimeUpdate = 0.0f;
	private bool _init = false;
	private float _maxBarSize = 0.0f;
	private Vector2 _defaultSectionContentOffset = Vector2.zero;
	
	void Init()
	{
		if(_init)
		{
			return;
		}
		_init = true;

		// get our graphical elements
		_background = transform.FindChild("1_XP_Background").GetComponent<UILabel>();
		_meterWhite = transform.FindChild("4_XP_MeterWhite").GetComponent<UILabel>();
		_currentXpPoints = transform.FindChild("5_XP_CurrentXpPoints").GetComponent<UILabel>();
		_mainContainer = transform.GetComponent<UIContainer>();
		_uiTransition = transform.GetComponent<UITransitionHandler>();
		_sections = transform.FindChild("3_XP_Sections").GetComponent<UILabel>();
		// Stored so SetLevelText can shift the label from its original offset and not build up the
		// shift.
		_defaultSectionContentOffset = _sections.Style.contentOffset;
		UILabel unlightedBackground = transform.FindChild("2_XP_MeterOff").GetComponent<UILabel>();
		
		// The unlit meter's width is the full bar, the 100% width for every bar computation.
		_maxBarSize = unlightedBackground.GetScale().x;
		_background.RenderWindow.WindowParams.x = unlightedBackground.GetPosition().x;
		_meterWhite.RenderWindow.WindowParams.x = unlightedBackground.GetPosition().x;

		// init delegate method
		AddDelegateListener();
	}
	
	private void Update()
	{
		// we cannot init character in start because reputation is not processed to character data yet
		Init();
		
		// Only the first update snaps the bar without animation; later changes come through the
		// reputation event.
		if((GameGlobals.CharacterInfos.PlayerInfos != null) && !_firstUpdateDone)
		{
			CharacterData playerCharacter = GameGlobals.CharacterInfos.PlayerInfos.Character;
			UpdateReputation(playerCharacter.getReputation(), playerCharacter.getReputationForCurrentLevel(), playerCharacter.getReputationForNextLevel(), playerCharacter.GlobalLevel, true);
			_firstUpdateDone = true;
		}
		
		// check if animation stack has a message to process
		if(_timer != 0 && _timer < Time.time)
		{
			switch(_state)
			{
			case UIReputationState.WhiteSectionDisplay:
			{
				// display white section
				_background.SetDisplay(true);
				_meterWhite.SetDisplay(true);
				_meterWhite.SetAlpha(1.0f);
				
				// enable level text display
				SetLevelText(_level);
				
				// wait a little
				_timer = Time.time + 0.2f;
				
				//next state
				_state = UIReputationState.FadeWhiteSection;
				break;
			}
			case UIReputationState.FadeWhiteSection:
			{
				// fade white section
				_meterWhite.SetAlpha(_meterWhite.GetAlpha() - 0.1f);
				// Drops alpha by 0.1 every 0.02 s, so the fade takes about ten steps.
				_timer = Time.time + 0.02f;
				if(_meterWhite.GetAlpha() <= 0.0f)
				{
					// wait a little
					_timer = Time.time + 0.1f;
					
					//next state
					_state = UIReputationState.WhiteSectionDisplayAgain;
				}
				break;
			}
			case UIReputationState.WhiteSectionDisplayAgain:
			{
				// put alpha back
				_timer = Time.time + 0.2f;
				_meterWhite.SetAlpha(1.0f);
				
				// next state
				_state = UIReputationState.BlueSectionGrow;
				break;
			}
			case UIReputationState.BlueSectionGrow:
			{
				// animate congrats's sentence
				_background.RenderWindow.WindowParams.width += _animationStep;
				_timer = Time.time + 0.01f;
				// Clamped so the last step cannot overshoot the target width.
				if(_background.RenderWindow.WindowParams.width >= _repBarSize)
				{
					_background.RenderWindow.WindowParams.width = _repBarSize;
					
					// resume animation
					_state = UIReputationState.WhiteSectionDisplay;
					_timer = 0;
					_meterWhite.SetDisplay(false);
					
					// do animation a second time if xp amount is too much to get one level
					if(_repBarSize != _nextRepBarSize)
					{
						_state = UIReputationState.BlinkWhenLevelUp;
						_timer = Time.time + 0.2f;
						_step = 0.2f;
						
						_meterWhite.RenderWindow.WindowParams.x = _background.RenderWindow.WindowParams.x;
						_meterWhite.RenderWindow.WindowParams.width = _maxBarSize;
						_meterWhite.SetDisplay(true);
					}
				}
				break;
			}
			case UIReputationState.BlinkWhenLevelUp:
			{
				// blink current xp state background to notify level up.
				_background.SetDisplay(!_background.GetDisplay());
				// The blink interval starts at 0.2 s and shrinks by 0.015 s per toggle; once at or
				// below 0.01 s the blinking stops.
				if(_step <= 0.01f && _step > 0.001f)
				{
					_step -= 0.0005f;
					_timer = Time.time + 0.01f;
				}
				else
				if(_step < 0.01f)
				{
					_timer = Time.time + 0.3f;
					
					//stop blinking
					_background.SetDisplay(false);

					// next state
					_state = UIReputationState.RestartForXpLeftAfterLevelUp;
				}
				else
				{
					_step -= 0.015f;
					_timer = Time.time + _step;
				}
				
				break;
			}
			case UIReputationState.RestartForXpLeftAfterLevelUp:
			{
				// restart animation to add earned xp to the bar step by step
				_timer = 0;
				_background.SetDisplay(true);
				_meterWhite.SetDisplay(false);
				_background.RenderWindow.WindowParams.width = 0;
				// After a level up the bar grows from zero to the real share of the new level.
				_repBarSize = _nextRepBarSize;
				
				SetLevelText(_level);
				StartAnimation(true);
				break;
			}
			}
		}
	}
	
	#region Events
	// when the character's reputation changes
	public void OnUpdateReputation (CharacterData character)
	{
		UpdateReputation(character.getReputation(), character.getReputationForCurrentLevel(), character.getReputationForNextLevel(), character.GlobalLevel, false);
	}	
	
	#endregion

	public void UpdateReputation(int reputation, int reputationForCurrentLevel, int reputationForNextLevel, int level, bool initialization)
	{
		// compute new bar state
		int xpForNextLevel = reputationForNextLevel - reputationForCurrentLevel;
		// Share of the current level already earned: 150 at a 100 to 300 level is 0.25. A
		// zero-width level counts as full.
		float durationPercent = xpForNextLevel == 0 ? 1.0f : (((float)reputation - reputationForCurrentLevel) / ((float)reputationForNextLevel - reputationForCurrentLevel));
		_repBarSize = durationPercent * _maxBarSize;
		
		// save bar state for level up blink
		float savingBarSize = _nextRepBarSize;
		_nextRepBarSize = _repBarSize;
		
		// when level up, setup a fake bar size to animate first level up bar 
		// then use real bar size for level up xp left animation
		if(_level != level && !initialization)
		{
			// On a level up the bar first fills to 100%; the real size stays in _nextRepBarSize
			// for the restart.
			_repBarSize = _maxBarSize;
		}
		else
		{
			// never update levels text if level up occure
			SetLevelText(level);
		}
		
		// display badge or make the bar size grow, depending on data        
		if(initialization)
		{      
			_background.RenderWindow.WindowParams.width = _repBarSize;
			SetLevelText(level);     
		}
		else
		{
			if(_state == UIReputationState.BlinkWhenLevelUp)
			{
				_background.RenderWindow.WindowParams.width = savingBarSize;
			}
			StartAnimation(false);
		}
		
		// display new gained xp, never displayed on startup or when level changed
		if(xpForNextLevel != 0)
		{	
			// The gain is measured against the last value seen, so the first update shows the full
			// amount from zero.
			DisplayOverHeadStats(reputation - _prevReputation);
		}
		
		// enable reputation if first reputation gained
		if(!_uiTransition.enabled)
		{
			_uiTransition.enabled = true;
			_uiTransition.SetTransition(true);
		}
		
		// update reputation labels
		_currentXpPoints.SetText(reputation + "/" + reputationForNextLevel);
		_level = level;
		_prevReputation = reputation;
	}

    private void DisplayOverHeadStats(int reputationDiff)
    {
		if(reputationDiff > 0 && GameFlow.Player != null)
		{
			if(_interObjStatus == null)
			{
				_interObjStatus = GameFlow.Player.GetComponent<InterObjStatus>();
			}
			
			Transform spawnTransform = GameFlow.Player.transform;
	        if(GameFlow.Player != null && GameFlow.Slave != null)
	        {
		        AvatarController avatarController = GameFlow.Slave.GetComponent<AvatarController>();
		        CustomAvatarController customAvatarController = avatarController.GetVisual().GetComponent<CustomAvatarController>();
		        spawnTransform = customAvatarController.CollectionJoint;
			}
			
			// Gains within half a second of the last one are raised 0.4 so the texts do not
			// overlap.
			float posOffset = _lastTimeUpdate + 0.5f < Time.time ? 0 : -0.4f;
			GameFlow.HUDWindow.UseOverheadStats(spawnTransform, OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Reputation, reputationDiff, _interObjStatus.StatusEffectUpOffset + posOffset);
			_lastTimeUpdate = Time.time;
		}		
    }

	private void StartAnimation(bool restartAnimation)
	{
		float barSizeDiffPlayerRep = _repBarSize - _background.RenderWindow.WindowParams.width;
		_meterWhite.RenderWindow.WindowParams.x = _background.RenderWindow.WindowParams.x + _background.RenderWindow.WindowParams.width;
		_meterWhite.RenderWindow.WindowParams.width = barSizeDiffPlayerRep;
		_meterWhite.SetDisplay(false);
		// The white gap is filled in 50 steps of 0.01 s each, about half a second.
		_animationStep = (barSizeDiffPlayerRep) / 50.0f;
		_state = UIReputationState.WhiteSectionDisplay;
		// A new gain waits 3 s before animating; a restart after a level up begins at once.
		_timer = Time.time + (restartAnimation ? 0.0f : 3.0f);	
	}

	// for updateReputation event management
	private void OnApplicationQuit()
	{
		RemoveDelegateListener();
	}
	
	private void AddDelegateListener()
	{
		GameGlobals.CharacterHandler.OnUpdateReputation += OnUpdateReputation;
	}
	
	private void RemoveDelegateListener()
	{
		GameGlobals.CharacterHandler.OnUpdateReputation -= OnUpdateReputation;
	}
	
	private void SetLevelText(int level)
	{
		// One-digit levels move right by 4 to stay centred.
		if(level < 10)
		{
			Vector2 contentOffset = _defaultSectionContentOffset;
			contentOffset.x += 4.0f;
			_sections.Style.contentOffset = contentOffset;
		}
		else
		{
			_sections.Style.contentOffset = _defaultSectionContentOffset;
		}
		
		_sections.SetText("Level " + level);
	}
	
	public void SetNewbZoneDisplay()
	{
		// Only players with no reputation have the bar hidden while in the newbie zone.
		if(_prevReputation <= 0)
		{
			_uiTransition.enabled = !GameFlow.HUDWindow.PlayerInNewbZone;
		}
	}	
}
