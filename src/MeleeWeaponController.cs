/*
 * Melee weapon that switches between its normal use animation and an alternative one on successive
 * plain uses. It goes back to the normal animation after 5 s without use.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/MonkeyGadgets/MeleeWeaponController")]
public class MeleeWeaponController : WeaponController
{
	public AnimationClip	AnimationAlternativeMonkeyUse;
	public AnimationClip	AnimationAlternativeUse;

	private bool			_useAltAnimation;
	private float			_lastUseTime;
	private float			_resetAnimTimeLimit = 5.0f;

	protected override void Awake()
	{
		base.Awake();

		// This runs after base.Awake, which fetches the animation controller that this call needs.
		_animationController.AddAnim(AnimationAlternativeUse, "AlternativeUse", WrapMode.ClampForever);
	}

    protected override void GetDefaultAnim()
    {
        base.GetDefaultAnim();

		if (AnimationAlternativeMonkeyUse == null)
			AnimationAlternativeMonkeyUse = GameFlow.AnimationBankManager.GetBankObject("USE_Attack1Hand02");
    }

    protected override void OnUse(string context)
    {
        if (_animationController != null)
        {
			if (context == "AirUse" && AnimationAirUse != null)
                _animationController.CrossFade("AirUse");
			else if (AnimationUse != null)
			{
				// The alternative animation can only play here when AnimationUse is also set.
				if (context == "Use" && AnimationUse != null)
		            _animationController.CrossFade("Use");
            	else if (context == "AltUse" && AnimationAlternativeUse != null)
	            	_animationController.CrossFade("AlternativeUse");
			}
        }
    }

	/// <summary>
	/// When updateContext is true, a plain "Use" context becomes "AltUse" on every other call; for
	/// example Use, Use, Use yields Use, AltUse, Use. When updateContext is false, it only reports
	/// the mapping and leaves the flag unchanged. Any context other than Use also sets up the
	/// alternative for the next Use.
	/// </summary>
	public string	GetContext(string context, bool updateContext)
	{
		// update timer
		_lastUseTime = Time.time;

    	if (context == "Use" && _useAltAnimation)
		{
   			context = "AltUse";
			if (updateContext)
				_useAltAnimation = false;
		}
		else if (updateContext)
			_useAltAnimation = true;

		return context;
	}

    public override AnimationClip GetClip(string context)
    {
        // If no alternative monkey clip is assigned, GetDefaultAnim fills one in from the
        // animation bank before the choice below.
        GetDefaultAnim();

		if (context == "AirUse")
			return AnimationMonkeyAirUse;
		else if (context == "AltUse")
			return AnimationAlternativeMonkeyUse;

       return AnimationMonkeyUse;
    }

	protected virtual void Update()
	{
		// Time.time is refreshed by every GetContext call, so this reset only happens after 5 s
		// without a call.
		if (_useAltAnimation && Time.time - _lastUseTime > _resetAnimTimeLimit)
			_useAltAnimation = false;
	}
}
