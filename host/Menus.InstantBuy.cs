// The start: the premium offers that the HUD opens by name (hidden children of the HUD, the objects each holds): the new
// items of the cash shop (NewCashShopItemMenu: an item's button opens the cash shop at it), the instant key buy of a locked
// quest (UIInstantPassBuy: the key, its price, Buy and Become a member), the instant membership offer, the members' area
// notice of a player without membership or guest pass (UIGuestPassExpire) and the register reminder after a guest's purchase.
// Billing answers unpaid: a buy ends in the code's own refusal.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	const string InstantHud = "GlobalHud/HUD/";

	// The new items of the cash shop (ItemToSellInCashShop fills ItemsToSell/Item_N, shown one an item, by name: Rarity, Icon,
	// Button with its inspector, Price); the button at the bottom opens the cash shop on its new items.
	static IEnumerable<Obj> NewCashShopItemWindow()
	{
		const string m = "NewCashShopItemMenu", p = InstantHud + m + "/";
		yield return O(p.TrimEnd('/'), PopupRoot(200, 120, 400, 300), C("NewCashShopItemMenu"));
		yield return O(p + "Background", W("UILabel", 0, 0, 400, 300, "Depth", 5, "Content", new GUIContent("New in the shop!")));
		yield return O(p + "CloseButton", Button(370, 5, 25, 25, "X", "QuitMenu", m));
		yield return O(p + "ItemsToSell", W("UIContainer", 20, 50, 360, 170));
		for (int i = 0; i < 3; i++)
		{
			string item = p + "ItemsToSell/Item_" + i;
			yield return O(item, Hidden("UIContainer", 120 * i, 0, 110, 170));
			yield return O(item + "/Rarity", W("UILabel", 0, 0, 110, 140, "Depth", 3));
			yield return O(item + "/Icon", W("UILabel", 15, 15, 80, 80, "Depth", 2));
			yield return O(item + "/Button", W("UIButton", 0, 0, 110, 140, "Depth", 1, "Content", new GUIContent("")), C("UIItemInspector"));
			yield return O(item + "/Price", W("UILabel", 0, 145, 110, 25));
		}
		yield return O(p + "GoToCashShopButton", Button(125, 250, 150, 35, "Go to the shop", "GoToCashShopButtonClicked"));
	}

	// The instant key buy (UIInstantPassBuy finds its parts by name as its first key is set): the key's count, icon (inspector),
	// name, level and price; Buy (BuyKey, its data set by the opener), Become a member (the HUD's BecomeAMember) and Cancel.
	static IEnumerable<Obj> InstantPassBuyWindow()
	{
		const string p = InstantHud + "InstantPassBuy/";
		yield return O(p.TrimEnd('/'), MenuRoot(250, 120, 300, 320), C("UIInstantPassBuy", "PremiumKeyTexture", new Texture2D(1, 1)));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 320, "Depth", 5, "Content", new GUIContent("Unlock this area")));
		yield return O(p + "KeyLabel", W("UILabel", 110, 40, 80, 80), C("UIItemInspector"));
		yield return O(p + "KeyQuantity", Hidden("UILabel", 190, 40, 30, 25));
		yield return O(p + "DescriptionLabel", W("UILabel", 20, 125, 260, 30));
		yield return O(p + "LevelLabel", W("UILabel", 20, 155, 260, 25));
		yield return O(p + "PriceLabel", W("UILabel", 20, 180, 260, 25));
		yield return O(p + "BuyKeyButton", Button(20, 215, 125, 35, "Buy", "BuyKey"));
		yield return O(p + "BecomeMemberButton", Button(155, 215, 125, 35, "Become a member", "BecomeAMember"));
		yield return O(p + "CancelButton", Button(100, 270, 100, 35, "Cancel", "Cancel"));
	}

	// The instant membership offer (UIInstantMembershipBuy keeps its destination; it finds no parts): Become a member and Close.
	static IEnumerable<Obj> InstantMembershipBuyWindow()
	{
		const string m = "InstantMembershipBuy", p = InstantHud + m + "/";
		yield return O(p.TrimEnd('/'), MenuRoot(250, 150, 300, 200), C("UIInstantMembershipBuy"));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 200, "Depth", 5, "Content", new GUIContent("Members only")));
		yield return O(p + "BecomeMemberButton", Button(40, 140, 130, 35, "Become a member", "BecomeAMember", m));
		yield return O(p + "CloseButton", Button(180, 140, 80, 35, "Close", "QuitMenu", m));
	}

	// The members' area notice (UIGuestPassExpire: Become a member tells the server the answer and opens the membership page;
	// its QuitMenu closes it).
	static IEnumerable<Obj> GuestPassExpiredWindow()
	{
		const string p = InstantHud + "GuestPassExpired/";
		yield return O(p.TrimEnd('/'), PopupRoot(250, 150, 300, 200), C("UIGuestPassExpire"));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 200, "Depth", 5, "Content", new GUIContent("This area is for members only")));
		yield return O(p + "BecomeMemberButton", Button(40, 140, 130, 35, "Become a member", "BecomeAMemberClicked"));
		yield return O(p + "CloseButton", Button(180, 140, 80, 35, "Close", "QuitMenu"));
	}

	// The register reminder after a guest's purchase (no script: its text and OK); it stays up beside the vendor's goodbye
	// dialog, which opens as the trade window quits after the purchase.
	static IEnumerable<Obj> RegisterFromPurchaseWindow()
	{
		const string m = "RegisterFromPurchase", p = InstantHud + m + "/";
		yield return O("GlobalHud/HUD", C("HUDWindow", m + ".InteractionMenuAll", true));
		yield return O(p.TrimEnd('/'), PopupRoot(250, 175, 300, 150));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 150, "Depth", 5, "Content", new GUIContent("Register to keep your purchases!")));
		yield return O(p + "OkButton", Button(100, 100, 100, 35, "OK", "QuitMenu", m));
	}

	static void AddInstantBuyMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		var hud = NewCashShopItemWindow().Concat(InstantPassBuyWindow()).Concat(InstantMembershipBuyWindow()).Concat(GuestPassExpiredWindow()).Concat(RegisterFromPurchaseWindow());
		scenes[scene] = scenes[scene].Concat(hud).ToArray();
	}
}
