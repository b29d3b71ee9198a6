/*
 * Shows a character's health count and meter, animating each change that UpdateHealth receives.
 * Start finds the off, color and count labels under a sibling object, along with their transition
 * handlers. UpdateHealth resets the rectangles, sets the off meter's scale transition and starts
 * or stops a low-health blink. Update then runs five frames of count and scale animation and, for
 * the main player, replays the low-health sound while the blink lasts.
 */
using UnityEngine;

// Class for drawing a UI Label
[AddComponentMenu("UI/Components/Labels/Others/HealthLabel")]
public class UIHealthLabel : UILabel
{
	public Texture2D[] HealthLabels;
	/// <summary>
	/// Meter width units per second, used to derive how long the meter transition lasts.
	/// </summary>
	private float _increaseSpeed = 40;
	private float _lowHealthRatio = .25f;
	
	private int _currentHealth;
	private int _currentMaxHealth;
	private string _updateHealthCount = "0";
	private int _updateCount;
	private bool _updateHealth;
	private float _initialeRatio;
	private float _finalRatio;

	private UILabel _healthMeterOffLabel;
	private UILabel _healthMeterColorLabel;
	private UILabel _healthMeterCountLabel;

	private Rect _uiInitialState;
	private Rect _uiCounterInitialState;
	
	private UITransitionHandler _iconTransitionHandler;
	private UITransitionHandler _meterTransitionHandler;
	private UITransitionHandler _meterBlinkTransitionHandler;
	
	private bool _mainPlayer;
	
	public override void Start( )
	{
		base.Start();
		
		_uiInitialState = RenderWindow.WindowParams;
		
		GameObject healthMeterUI = transform.parent.parent.FindChild("4_PlayerHearts").gameObject;
		_healthMeterOffLabel =  healthMeterUI.transform.FindChild("3_HealthMeterMeterOff").gameObject.GetComponent<UILabel>();
		_healthMeterColorLabel =  healthMeterUI.transform.FindChild("8_HealthMeter").gameObject.GetComponent<UILabel>();
		_healthMeterCountLabel =  healthMeterUI.transform.FindChild("5_HealthCounter").gameObject.GetComponent<UILabel>();
		
		_meterTransitionHandler = _healthMeterOffLabel.GetComponent<UITransitionHandler>();
		_meterBlinkTransitionHandler = _healthMeterColorLabel.GetComponent<UITransitionHandler>();
		_iconTransitionHandler = GetComponent<UITransitionHandler>();
		
		if ( _healthMeterCountLabel )
		{
			_uiCounterInitialState = _healthMeterCountLabel.RenderWindow.WindowParams;
		}
	}
	
	public override void Update( )
	{	
		base.Update();
		// Runs with step indices 0 to 4, five frames in all, before the flag clears.
		if ( _updateHealth )
		{			
			UIUtilities.CountUIAnimation(_healthMeterCountLabel, _updateCount, 4, _updateHealthCount);
			UIUtilities.ScaleUIAnimation(this, _updateCount, 10);
			
			_updateCount ++;
			if ( _updateCount > 4 )
			{
				_updateHealth = false;
			}
		}
		
		if ( _mainPlayer )
		{
			if( GameFlow.Player != null && _meterBlinkTransitionHandler.IsInTransition() && !GameFlow.HUDWindow.IsSoundPlaying( "OnLowHealth" ) )
			{
				GameFlow.HUDWindow.PlayUISound( "OnLowHealth" );
			}
		}
	}
	
	public virtual void UpdateHealth( int health, int maxHealth, bool mainPlayer )
	{
		_mainPlayer = mainPlayer;
		// Unchanged values skip everything, so repeated calls with the same health only update the
		// main-player flag.
		if ( _currentHealth != health || _currentMaxHealth != maxHealth )
		{
			RenderWindow.WindowParams = _uiInitialState;
			
			_healthMeterCountLabel.RenderWindow.WindowParams = _uiCounterInitialState;
			
			_updateHealthCount = health.ToString( ) + " / " + maxHealth.ToString( );
			if ( maxHealth != 0 )
			{
				// Ratios are stored as fraction minus one: full health gives 0 and empty gives -1.
				// The initial ratio uses the old health over the new maximum; when the maximum is
				// 0, both ratios keep their previous values.
				_initialeRatio = -1f + (float)_currentHealth / maxHealth;
				_finalRatio = -1f + (float)health / maxHealth;
			}
			
			_currentHealth = health;
			_currentMaxHealth = maxHealth;
			
			_updateCount = 0;
			
			_updateHealth = true;
			
			_healthMeterOffLabel.RenderWindow.WindowParams.width = _healthMeterColorLabel.RenderWindow.WindowParams.width * _initialeRatio;
			
			// Example: meter width 200, health going from 80 to 60 of 100 gives ratios -0.2 and
			// -0.4, so the off meter starts at width -40 and the transition lasts |(-80) - (-40)|
			// / 40 = 1 s.
			_meterTransitionHandler.Duration = Mathf.Abs( ( _healthMeterColorLabel.RenderWindow.WindowParams.width * _finalRatio 
				- _healthMeterColorLabel.RenderWindow.WindowParams.width * _initialeRatio ) / _increaseSpeed );
			
			_meterTransitionHandler.SetScaleXTransition( _healthMeterColorLabel.RenderWindow.WindowParams.width, _initialeRatio, _finalRatio );
			
			// Adding 1 gives the plain health fraction. Blinking starts for fractions above 0 up
			// to 0.25, and it stops, with colors reset to white, at 0 or above 0.25.
			if ( _finalRatio + 1f <= _lowHealthRatio && 0f < _finalRatio + 1f && !_meterBlinkTransitionHandler.IsInTransition( ) )
			{
				_meterBlinkTransitionHandler.SetBlinkTransition( Color.white, Color.red, .25f );
				_iconTransitionHandler.SetBlinkTransition( Color.white, Color.red, .25f );
				
				GameFlow.HUDWindow.PlayUISound( "OnLowHealth" );
			}
			else if ( _finalRatio + 1f <= 0f || _lowHealthRatio < _finalRatio + 1f )
			{	
				if( _meterBlinkTransitionHandler.IsInTransition() )
				{
					_meterBlinkTransitionHandler.StopTransition();
					_iconTransitionHandler.StopTransition();
					
					_healthMeterColorLabel.SetColor( Color.white );
					SetColor( Color.white );
				}
			}
		}
	}

}
