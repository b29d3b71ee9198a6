// The start: the shops that the activity hub's Shop button opens, hidden children of the HUD: the shopping grid (its premium
// shop button opens the cash shop), the cash shop (UICashShop: the filter tabs, a page of six items of the shop's catalogues,
// the balances and the avatar's picture) and the purchase confirmation that its items' Buy buttons open
// (UINcMallPurchaseConfirmation: Yes buys through the server, whose refusal the code shows).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	const string ShopHud = "GlobalHud/HUD/";

	// The shopping grid (UIShoppingGridMenu: the tutorial finds its premium shop button by name).
	static IEnumerable<Obj> ShoppingGridWindow()
	{
		const string p = ShopHud + "ShoppingGridMenu/";
		yield return O(p.TrimEnd('/'), MenuRoot(250, 150, 300, 200), C("UIShoppingGridMenu", "vendorIds", new int[0], "vendorNames", new string[0]));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 200, "Depth", 5, "Content", new GUIContent("Shopping")));
		yield return O(p + "Close", Button(270, 5, 25, 25, "X", "QuitMenu", "ShoppingGridMenu"));
		yield return O(p + "0_NCMall", W("UIContainer", 20, 50, 260, 60));
		yield return O(p + "0_NCMall/OpenShopButton", Button(0, 0, 260, 60, "Premium shop", "OpenMenu", "CashShop"));
	}

	// One item of a shop's page (UIVendorItem finds its parts by name): its preview (the item's inspector), name, rarity,
	// level, price, the selection (click tries it on, a drag carries it), the gift button (drawn over the selection, which it lies
	// on), the Buy buttons and the greyed-out Buy.
	static IEnumerable<Obj> VendorItem(string item, float x, float y, bool confirmation)
	{
		var buttons = new List<object> { "ItemSelection", "@" + item + "/v_ItemSelection", "ShopCartButton", "@" + item + "/v_ShopCartButton", "GiftButton", "@" + item + "/v_GiftButton",
			"LevelBackgroundTextures", Blanks(2), "ItemRarityBackground", new Texture2D[0], "ItemRarityBackgroundGreyedout", new Texture2D[0], "IsConfirmationWindow", confirmation };
		yield return O(item, W("UIVendorItem", x, y, 120, 160, buttons.ToArray()));
		yield return O(item + "/v_Background", W("UILabel", 0, 0, 120, 160, "Depth", 3));
		yield return O(item + "/v_Rarety", W("UILabel", 0, 0, 20, 20, "Depth", 2));
		yield return O(item + "/v_PreviewIcon", W("UILabel", 20, 20, 80, 75, "Depth", 2), C("UIItemInspector"));
		yield return O(item + "/v_Name", W("UILabel", 5, 100, 110, 25));
		yield return O(item + "/v_LevelRequired", W("UILabel", 95, 0, 25, 20));
		yield return O(item + "/v_LevelLock", Hidden("UILabel", 95, 20, 20, 20));
		yield return O(item + "/v_ItemPrice", W("UILabel", 15, 133, 55, 20));
		yield return O(item + "/v_ItemSelection", W("UIButton", 0, 0, 120, 125, "Depth", 1), C("UIMouseEventsHandler", "PrefabObjectDrag", DragIcon));
		yield return O(item + "/v_GiftButton", Button(70, 105, 45, 22, "Gift", "Gift"), C("UIButton", "Depth", 0));
		yield return O(item + "/v_ShopCartButton", Button(70, 130, 45, 25, "Buy", "BuyItem"));
		yield return O(item + "/v_GreyedOutCartButton", W("UIButton", 70, 130, 45, 25, "Display", false, "Content", new GUIContent("Buy")));
	}

	// The cash shop: the menu's root holds the buying part (UICashShop, named PlayerBuypart as the code finds it), which places
	// one tab a filter (FilterPrefab) along its top and shows the current filter's items six a page.
	static IEnumerable<Obj> CashShopWindow()
	{
		const string p = ShopHud + "CashShop/PlayerBuypart/";
		string[] filters = { "New", "Sale", "Clothes", "Accessories", "Supplies", "Pets", "All" };
		GameObject filter = Tree("CashShopFilter", O("CashShopFilter", W("UIButton", 0, 0, 60, 25), C("UIInspector")));
		yield return O(ShopHud + "CashShop", MenuRoot(20, 40, 720, 500));
		yield return O(p.TrimEnd('/'), W("UIContainer", 0, 0, 720, 500), C("UICashShop", "FilterPrefab", filter, "FilterButtonNormalBackground", Blanks(filters.Length),
			"FilterButtonFlashOnClick", Blanks(filters.Length), "FilterButtonHoverFX", Blanks(filters.Length), "FilterButtonInspIcon", Blanks(filters.Length), "FilterButtonInspText", filters,
			"StartFilterButtonXPosition", 250, "EndFilterButtonXPosition", 600, "FilterButtonYPosition", 40, "CashShopTitleIcon", new Texture2D(1, 1),
			"BackgroundVendor", Blanks(2), "BackgroundItemBananas", Blanks(3), "BackgroundItemZenveLin", Blanks(3), "IdolBackgrounds", Blanks(2), "ItemMouseOverAndClick", Blanks(6),
			"CancelButton", "@" + p + "CancelButton"));
		// the vendors' sell part, which the buying part tells of its vendor: the cash shop buys nothing, so it stays inactive
		yield return O(ShopHud + "CashShop/PlayerSellpart", W("UIContainer", 0, 0, 720, 500, "gameObject.active", false), C("UISell2NPC"));
		yield return O(p + "BackGround", W("UILabel", 0, 0, 720, 500, "Depth", 5));
		yield return O(p + "CancelButton", Button(690, 5, 25, 25, "X", "QuitMenu", "CashShop"));
		yield return O(p + "CategoryName", W("UILabel", 250, 10, 200, 25));
		yield return O(p + "CoconutsCount", W("UILabel", 10, 420, 220, 25));
		yield return O(p + "BananasCount", W("UILabel", 10, 445, 220, 25));
		yield return O(p + "BigBuyMoreCoconutButton", Button(10, 470, 220, 25, "Get more", "BuyNC"), C("UIAnimation"));
		yield return O(p + "LevelText", W("UILabel", 10, 10, 220, 25));
		yield return O(p + "4_PaperDollWindow", W("UITexture", 10, 40, 220, 330));
		yield return O(p + "RotateButton", W("UIButton", 10, 375, 220, 35, "Content", new GUIContent("Rotate")), C("UIMouseEventsHandler", "RotatorX", true));
		yield return O(p + "ClearButton", Button(250, 470, 100, 25, "Clear", "ClearAll"));
		yield return O(p + "Subcategories", W("UIContainer", 250, 70, 450, 25));
		yield return O(p + "SellArea", W("UIContainer", 250, 80, 400, 340));
		for (int i = 0; i < 6; i++)
			foreach (Obj o in VendorItem(p + "SellArea/VendorItem" + i, 130 * (i % 3), 170 * (i / 3), false)) yield return o;
		yield return O(p + "PreviousNormalButton", Button(450, 440, 40, 25, "<", "PreviousPage"));
		yield return O(p + "PageCountLabel", W("UILabel", 495, 440, 60, 25));
		yield return O(p + "NextNormalButton", Button(560, 440, 40, 25, ">", "NextPage"));
		yield return O(p + "SortingDropDown", W("UIContainer", 600, 10, 80, 25));
		yield return O(p + "SortingDropDown/DropdownMenu", W("UIContainer", 0, 0, 80, 125), C("UIDropdownMenu"));
		yield return O(p + "SortingDropDown/DropdownMenu/Parent", W("UIButton", 0, 0, 80, 25, "Content", new GUIContent("Level")));
		yield return O(p + "SortingDropDown/DropdownMenu/List", W("UIContainer", 0, 25, 80, 100));
		string[] sorts = { "Level", "A-Z", "Price (low)", "Price (high)" };
		for (int i = 0; i < sorts.Length; i++)
			yield return O(p + "SortingDropDown/DropdownMenu/List/" + i, W("UIButton", 0, 25 * i, 80, 25, "Content", new GUIContent(sorts[i])));
	}

	// The purchase confirmation of one premium item: the item as a shop shows it, Yes (buy) and No.
	static IEnumerable<Obj> NcMallPurchaseConfirmationWindow()
	{
		const string p = ShopHud + "NcMallPurchaseConfirmationMenu/";
		yield return O(p.TrimEnd('/'), PopupRoot(250, 150, 300, 260), C("UINcMallPurchaseConfirmation", "Backgrounds", Blanks(1)));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 260, "Depth", 5, "Content", new GUIContent("Buy this item?")));
		foreach (Obj o in VendorItem(p + "VendorItem", 90, 30, true)) yield return o;
		yield return O(p + "Yes", Button(40, 215, 100, 30, "YES", "Confirmation", "true"));
		yield return O(p + "No", Button(160, 215, 100, 30, "NO", "Confirmation", "false"));
		yield return O(p + "CancelButton", Button(270, 5, 25, 25, "X", "Confirmation", "false"));
	}

	static void AddShopMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		// the confirmation opens over the cash shop (which waits for its answer)
		var hud = ShoppingGridWindow().Concat(CashShopWindow()).Concat(NcMallPurchaseConfirmationWindow())
			.Concat(new[] { O("GlobalHud/HUD", C("HUDWindow", "NcMallPurchaseConfirmationMenu.InteractionMenuAll", true)) });
		scenes[scene] = scenes[scene].Concat(hud).ToArray();
	}
}
