/*
 * Floating health bar that follows an enemy on screen. SetDamageZone picks a level-based
 * background once, shows the bar and animates the damage meter from the previous to the current
 * health ratio, then schedules a fade. Update keeps the bar over the enemy's transform, starts the
 * fade when the scheduled time passes and hides the bar once its alpha reaches zero or the enemy
 * is gone. SetEnemyTransform must be called first or Update hides the bar each frame.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIEnemyLifeBar")]
public class UIEnemyLifeBar : MonoBehaviour 
{
	public Texture2D[] LifeBarBackgrounds;
	public UILabel DamageMeterOff;
	public UILabel Level;
	
	/// <summary>
	/// Subtracted from the projected point in 800x600 space to place the bar's top-left corner.
	/// </summary>
	public Vector2 Offset = new Vector2(55f, 100f);
	
	#region private attributes
	protected UIContainer _damageZone;
	protected UITransitionHandler _healthMeterTransitionHandler;
	protected UITransitionHandler _transitionHandler;
	
	protected float _initialeRatio;
	protected float _finalRatio;
	/// <summary>
	/// Meter width for a full health change in this base bar.
	/// </summary>
	protected float _fullWidth = 68f;
	/// <summary>
	/// Meter animation speed in width units per second.
	/// </summary>
	protected float _increaseSpeed = 50f;
	
	protected bool fade = false;
	/// <summary>
	/// Time at which Update starts the fade-out; only read while fade is true.
	/// </summary>
	protected float _transitionTriggerTime = 0f;
	
	/// <summary>
	/// -1 means no hit seen yet, so the first hit never counts as healing.
	/// </summary>
	protected int _oldHealth = -1;
	
	protected Transform _enemyTransform;
	
	/// <summary>
	/// Set only once a background index fits the array, so a failed pick is retried on the next
	/// hit.
	/// </summary>
	protected bool _backgroundChosen = false;
	#endregion
	
	#region constructors
	protected virtual void Awake()
	{
		_damageZone = GetComponent<UIContainer>();
		_transitionHandler = GetComponent<UITransitionHandler>();
		_healthMeterTransitionHandler = DamageMeterOff.GetComponent<UITransitionHandler>();
		
		// The bar starts hidden until the first SetDamageZone.
		_damageZone.SetDisplay(false);
	}
	#endregion
	
	#region public methods
	protected virtual void Update()
	{
		if(_enemyTransform == null)
		{
			this._damageZone.SetDisplay(false);
		}
		
		if(this._damageZone.GetDisplay())
		{
			PositionLifeBar();
		}
		
		// The alpha check runs only in frames where no fade starts, so the bar disappears a frame
		// or more after the fade ends.
		if(fade && Time.time > _transitionTriggerTime)
		{
			fade = false;
			_transitionHandler.ResetTransition();
			_transitionHandler.SetTransition(false);
		}
		else if(_damageZone.GetAlpha() <= 0)
		{
			this._damageZone.SetDisplay(false);
		}
	}
	
	public virtual void SetEnemyTransform(Transform enemyTransform)
	{
		_enemyTransform = enemyTransform;
	}
	
	public virtual void HideLifeBar()
	{
		this._damageZone.SetDisplay(false);
	}
	
	public virtual void SetDamageZone(Texture2D damagedObjectIcon, Texture2D resistanceIcon, int previousHealth, int currentHealth, int maxHealth, int genericLevel, int stars, int resistance, int resisted)
	{     
		if(!_backgroundChosen)
		{
			ChooseBackground(genericLevel, stars);
		}
			
		if(maxHealth != 0)
		{
			// Ratios run from -1 to 0; previous 100 and current 60 of 100 give 0 and -0.4, so the
			// meter grows from width 0 to -27.2. maxHealth 0 keeps the earlier ratios.
			_initialeRatio = -1f + (float)previousHealth/maxHealth;
			_finalRatio = -1f + (float)currentHealth/maxHealth;
		}

		if(!_damageZone.GetDisplay())
		{
			this._damageZone.SetDisplay(true);
		}

		PositionLifeBar();
		// Full alpha plus StopTransition cancels any running fade so a new hit shows the bar at
		// once.
		this._damageZone.SetAlpha(1);
		
		_transitionHandler.StopTransition();
		
		DamageMeterOff.RenderWindow.WindowParams.width = _fullWidth * _initialeRatio;
		// In the example, |68 * -0.4| / 50 gives 0.544 seconds of animation.
		_healthMeterTransitionHandler.Duration = Mathf.Abs((_fullWidth * _finalRatio - _fullWidth * _initialeRatio) / _increaseSpeed);
		_healthMeterTransitionHandler.SetScaleXTransition(_fullWidth, _initialeRatio, _finalRatio);
		
		fade = true;
		
		// A killed or healed enemy fades right after the animation; any other hit keeps the bar 10
		// seconds longer.
		if(currentHealth == 0f || (_oldHealth != -1 && _oldHealth < currentHealth))
		{
			_transitionTriggerTime = Time.time + _healthMeterTransitionHandler.Duration;
		}
		else
		{
			_transitionTriggerTime = Time.time + _healthMeterTransitionHandler.Duration + 10f;
		}
		
		_oldHealth = currentHealth;
	}
	
	public virtual void ChooseBackground(int enemyLevel, int stars)
	{
		BackgroundColor backgroundColor = BackgroundColor.Easiest;
		
		this.Level.SetText(enemyLevel.ToString());
		
		// Checks run from hardest to easiest, so the first match wins; a player at level 10 facing
		// level 17 satisfies 10 < 11 and gets Toughest.
		if(((A2m.Server.CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel < enemyLevel - 6)
		{
			backgroundColor = BackgroundColor.Toughest;
		}
		else if(((A2m.Server.CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel < enemyLevel - 3)
		{
			backgroundColor = BackgroundColor.VeryTought;
		}
		else if(((A2m.Server.CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel > enemyLevel + 6)
		{
			backgroundColor = BackgroundColor.Easiest;
		}
		else if(((A2m.Server.CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel > enemyLevel + 4)
		{
			backgroundColor = BackgroundColor.VeryEasy;
		}
		else if(((A2m.Server.CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel > enemyLevel + 2)
		{
			backgroundColor = BackgroundColor.Easy;
		}
		else
		{
			backgroundColor = BackgroundColor.Tought;
		}
		
		// Five star variants per color: Tought (2) with 3 stars gives index 13. The enum values do
		// not follow difficulty order, so the array must follow the enum numbers.
		int index = (int)backgroundColor*5 + stars;
		if(LifeBarBackgrounds.Length > index)
		{
			this._damageZone.Style.normal.background = LifeBarBackgrounds[index];
			_backgroundChosen = true;
		}
	}
	#endregion
	
	#region private methods
	
	protected virtual void PositionLifeBar()
	{
		if(_enemyTransform != null)
		{
			// The point 0.75 units above the enemy is projected so the bar sits over its head.
			Vector3 screenPos = GameFlow.SceneCamera.WorldToScreenPoint(new Vector3(_enemyTransform.position.x, _enemyTransform.position.y + 0.75f, _enemyTransform.position.z));
			screenPos.x *= 800f / Screen.width;
			// Pixels are scaled into an 800x600 virtual space, then y is flipped because screen y
			// grows upward and window y grows downward.
			screenPos.y *= 600f / Screen.height;
			this._damageZone.RenderWindow.WindowParams.x = screenPos.x - Offset.x;
			this._damageZone.RenderWindow.WindowParams.y = 600 - screenPos.y - Offset.y;
		}
	}
	#endregion

	private enum BackgroundColor
	{
		Easiest		= 0,
		Easy		= 1, 
		Tought		= 2, 
		Toughest	= 3, 
		VeryEasy	= 4, 
		VeryTought	= 5, 
	}
}
