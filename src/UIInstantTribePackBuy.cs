/*
 * Offers one fixed item, chosen by SpecialItemId, in place of portal keys. Both SetKey overloads
 * lead to the portal overload, which puts that item in _keys as its only entry and writes its
 * price through a localized format. Buying and confirmation are inherited, so a purchase buys that
 * one item.
 */
using A2m.Server;
using System.Collections.Generic;
using UnityEngine;


[AddComponentMenu("UI/HUD/Windows/UIInstantTribePackBuy")]
public class UIInstantTribePackBuy : UIInstantPassBuy {
	public int SpecialItemId;

	private UIContainer _becomeMemberInsp;
	private UIContainer _packInsp;

	private ItemDescription _specialItemInfos;

	/// <summary>
	/// Looked up again on each SetKey call; the formatted price fills {0}.
	/// </summary>
	private string _priceOfStarterPack = "InstantTribePackBuy_Price";

	/// <summary>
	/// Unlike the base, this sets no count, description or level labels, so SetKey must stay on the
	/// overrides here.
	/// </summary>
	protected override void Initialize() {
		_init = true;

		Transform mainContainer = transform.FindChild("MainContainer");

		_keyLabel = mainContainer.FindChild("KeyLabel").GetComponent<UILabel>();
		_buyKeyButton = mainContainer.FindChild("BuyKeyButton").GetComponent<UIButton>();
		// The price is written into the starter pack description label.
		_priceLabel = mainContainer.FindChild("StarterPackDescriptionLabel").GetComponent<UILabel>();

		_becomeMemberInsp = transform.FindChild("BecomeMemberSide").GetComponent<UIContainer>();
		_packInsp = transform.FindChild("PackSide").GetComponent<UIContainer>();
		
		_becomeMemberInsp.SetDisplay(true);
		_packInsp.SetDisplay(true);

		Localization();
	}
	
	public override void SetKey(List<ItemDescription> keyInformations, WorldGraphDefines.LevelInfo levelInfos) {
		// The portal overload never reads its argument, so passing null is harmless.
		SetKey((PortalInfos)null);   // We do not need the list given
	}

	public override void SetKey(PortalInfos portalInfos) {

		if(!_init)
			Initialize();

		_specialItemInfos = GameGlobals.ItemHandler.GetItemFromId(SpecialItemId);
		// With one entry, the base inspector method's Count > 1 check fails, so inspector text is
		// left unchanged.
		_keys = new List<ItemDescription>() { _specialItemInfos };
		int finalPrice = _specialItemInfos.GetPrice();

		// update price
		string priceText;
		GameGlobals.LocalizationHandler.GetUIText(_priceOfStarterPack, out priceText);
		_priceLabel.Content.text = string.Format(priceText, GameFlow.GetFormattedCount(finalPrice));
	}

	protected override void BuyKey(string callBack) {
		base.BuyKey(callBack);
	}
}
