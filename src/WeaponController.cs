/*
 * Base for weapon gadgets that adds an air-use variant to the normal use. The variant has an
 * animation for the gadget itself and a monkey clip chosen from the item's action type. GetClip
 * and OnUse pick the air versions only for the "AirUse" context and fall back to the plain use
 * otherwise.
 */
using UnityEngine;
using A2m.Server;

[AddComponentMenu("GameObjects/MonkeyGadgets/WeaponController")]
public class WeaponController : GadgetController
{
	public GameObject[] ProjectilePrefab;
	public AnimationClip AnimationMonkeyAirUse;
	public AnimationClip AnimationAirUse;
	public Texture2D[] TargetCrosshairs;
	public int TargetMode;

	protected override void Awake()
	{
		base.Awake();

		// Sets up the animation controller that subclasses such as MeleeWeaponController rely on
		// after they call base.Awake.
		_animationController = GetComponent<AnimationController>();
		_animationController.RegisterAnimation(gameObject.animation);
		_animationController.AddAnim(AnimationAirUse, "AirUse", WrapMode.ClampForever);
	}

    protected override void GetDefaultAnim()
    {
        base.GetDefaultAnim();

        // The item is looked up by this object's name. If none is found, or its type is not
        // Ranged, Throw, Melee or CloseSeige, the clip stays null and the lookup repeats on the
        // next call.
        if (AnimationMonkeyAirUse == null)
		{
			ItemDescription		itemInfos = GameGlobals.ItemHandler.GetItemFromPrefabName(name);

            if (itemInfos != null)
            {
                if (itemInfos.ItemActionType == ItemActionType.Ranged)
                    AnimationMonkeyAirUse = GameFlow.AnimationBankManager.GetBankObject("USE_GunShotAir01");
                else if (itemInfos.ItemActionType == ItemActionType.Throw)
                    AnimationMonkeyAirUse = GameFlow.AnimationBankManager.GetBankObject("USE_ThrowAir02");
                else
                    if (itemInfos.ItemActionType == ItemActionType.Melee || itemInfos.ItemActionType == ItemActionType.CloseSeige)
                        AnimationMonkeyAirUse = GameFlow.AnimationBankManager.GetBankObject("USE_AirAttack1Hand01");
            }
		}
    }

    protected override void OnUse(string context)
    {
        if (_animationController != null)
        {
            if (context == "AirUse" && AnimationAirUse != null)
                _animationController.CrossFade("AirUse");
            else if (AnimationUse != null)
                _animationController.CrossFade("Use");
        }
    }

    public override AnimationClip GetClip(string context)
    {
        GetDefaultAnim();

		// This can return null when no air clip could be found.
		if (context == "AirUse")
			return AnimationMonkeyAirUse;

       return AnimationMonkeyUse;
    }
}
