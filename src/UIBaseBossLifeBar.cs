/*
 * Drives a fixed-position boss health bar: Awake finds the damage meter and blink labels by child
 * name, SetDamageZone animates the meter width from previous to current health, and the next
 * Update fades the whole bar in. The BossInitialized setter is the switch Update consumes, so the
 * bar shows only after the caller sets it. Hide fades the bar out. The positioning, background and
 * enemy-transform overrides are empty, so the bar never follows an enemy.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIBaseBossLifeBar")]
public class UIBaseBossLifeBar : UIEnemyLifeBar
{
	protected const float HEALTH_INCREASE_SPEED = 150f;
	protected UILabel _damageMeterOff;
	protected UILabel _lifebarBlink;
	protected UITransitionHandler _damageMeterOffTransitionHandler;
	protected UITransitionHandler _lifebarBlinkTransition;
	protected float _lifebarWidth;
	protected bool _bossInitialized = false;
	
	public bool BossInitialized {
		set {
			_bossInitialized = value;
		}
	}
	
	/// <summary>
	/// Does not call base.Awake, so the inspector DamageMeterOff field is never used and the bar is
	/// not hidden at start.
	/// </summary>
	protected override void Awake() 
	{
		_damageZone = GetComponent<UIContainer>();
		_transitionHandler = GetComponent<UITransitionHandler>();
		_damageMeterOff = transform.FindChild("1_DamageMeterOff").GetComponent<UILabel>();
		// Abs makes the full width positive even if the label was authored with a negative width.
		_lifebarWidth = Mathf.Abs(_damageMeterOff.RenderWindow.WindowParams.width);
		_damageMeterOffTransitionHandler = _damageMeterOff.GetComponent<UITransitionHandler>();
		_lifebarBlink = transform.FindChild("4_LifebarBlink").GetComponent<UILabel>();
		_lifebarBlinkTransition = _lifebarBlink.GetComponent<UITransitionHandler>();
	}
	
	/// <summary>
	/// Replaces the base Update completely, so there is no enemy tracking and no automatic
	/// fade-out; the flag is cleared so the fade-in runs once per set.
	/// </summary>
	protected override void Update() 
	{
		if( _bossInitialized )
		{
			_bossInitialized = false;
			_damageZone.SetDisplay(true);
			_transitionHandler.ResetTransition();
			_transitionHandler.SetTransition(true);
		}
	}
	
	public override void SetDamageZone(Texture2D damagedObjectIcon, Texture2D resistanceIcon, int previousHealth, int currentHealth, int maxHealth, int genericLevel, int stars, int resistance, int resisted)
	{
		if( maxHealth != 0 )
		{
			// Ratios run from -1 to 0, as health fraction minus one; previous 80 and current 50 of
			// 100 give -0.2 and -0.5. With maxHealth 0 the earlier ratios are kept.
			_initialeRatio = -1f + (float)previousHealth / maxHealth;			
			_finalRatio = -1f + (float)currentHealth / maxHealth;			
		}
		
		// The blink plays only when the bar is already visible, not on the first hit.
		if( _damageZone.GetDisplay() == true)
		{
			_lifebarBlink.SetDisplay(true);
			_lifebarBlinkTransition.ResetTransition();
			_lifebarBlinkTransition.SetTransition(false);
		}
		_damageMeterOff.RenderWindow.WindowParams.width = _lifebarWidth * _initialeRatio;
		// Duration is distance over speed; Awake leaves _increaseSpeed at the base default of 50,
		// so width 200 and a 0.3 ratio change give 60 / 50 = 1.2 seconds.
		_damageMeterOffTransitionHandler.Duration = Mathf.Abs(_lifebarWidth * (_finalRatio - _initialeRatio) / _increaseSpeed);
		_damageMeterOffTransitionHandler.SetScaleXTransition(_lifebarWidth, _initialeRatio, _finalRatio);
	}
	
	public void Hide()
	{
		_transitionHandler.ResetTransition();
		_transitionHandler.SetTransition(false);
	}

	public override void ChooseBackground(int enemyLevel, int stars)
	{

	}
	
	public override void SetEnemyTransform(Transform enemyTransform)
	{

	}

	protected override void PositionLifeBar()
	{

	}
}
