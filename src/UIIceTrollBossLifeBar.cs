/*
 * Adds an armor bar to the boss life bar. Awake finds the armor meter and blink labels by child
 * name and records the meter's full width. SetArmorDamageZone stores the new armor value, turns
 * the old and new armor into ratios, and animates the meter width between them at the base bar's
 * _increaseSpeed.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIIceTrollBossLifeBar")]
public class UIIceTrollBossLifeBar : UIBaseBossLifeBar 
{
	private UILabel _armorDamageMeterOff;
	private UILabel _armorLifebarBlink;
	private UITransitionHandler _armorDamageMeterOffTransitionHandler;
	private UITransitionHandler _armorLifebarBlinkTransition;
	protected int _currentArmorHealth = -1;
	private float _armorLifebarWidth;
	protected float _armorInitialeRatio;
	protected float _armorFinalRatio;

	public int ArmorHealth
	{
		get { return _currentArmorHealth; }
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		this._armorDamageMeterOff = this.transform.FindChild("1_ArmorDamageMeterOff").GetComponent<UILabel>();
		this._armorLifebarWidth = Mathf.Abs(_armorDamageMeterOff.RenderWindow.WindowParams.width);
		_armorDamageMeterOffTransitionHandler = _armorDamageMeterOff.GetComponent<UITransitionHandler>();
		
		
		this._armorLifebarBlink = this.transform.FindChild("4_ArmorLifebarBlink").GetComponent<UILabel>();
		this._armorLifebarBlinkTransition = this._armorLifebarBlink.GetComponent<UITransitionHandler>();
	}
	
	public void SetArmorDamageZone(int maxArmorHealth ,int previousArmorHealth, int currentArmorHealth)
	{
		_currentArmorHealth = currentArmorHealth;
		
		if(maxArmorHealth != 0)
		{
			// The ratios run from -1 for empty to 0 for full. With a max of 200, armor going from
			// 150 to 100 gives -0.25 and -0.5. A max of 0 keeps the previous ratios.
			_armorInitialeRatio = -1f + (float)previousArmorHealth/maxArmorHealth;
			_armorFinalRatio = -1f + (float)currentArmorHealth/maxArmorHealth;
		}
		
		// The blink restarts only while the base bar's damage zone is shown.
		if(_damageZone.GetDisplay())
		{
			this._armorLifebarBlink.SetDisplay(true);
			this._armorLifebarBlinkTransition.ResetTransition();
			this._armorLifebarBlinkTransition.SetTransition(false);
		}
		
		_armorDamageMeterOff.RenderWindow.WindowParams.width = _armorLifebarWidth*_armorInitialeRatio;
		// Time equals the width change divided by the speed. A width of 300, ratios from -0.25 to
		// -0.5 and a speed of 150 give 75/150, which is 0.5 seconds.
		_armorDamageMeterOffTransitionHandler.Duration = Mathf.Abs(_armorLifebarWidth*(_armorFinalRatio - _armorInitialeRatio)/_increaseSpeed);
		_armorDamageMeterOffTransitionHandler.SetScaleXTransition(_armorLifebarWidth, _armorInitialeRatio, _armorFinalRatio);
	}
}
