// The start: the NPC trade window that a vendor NPC opens (Trade2NPC, a hidden child of the HUD, the objects its scripts find).
// Its buy part (PlayerBuypart, UITrade2NPCOld): the vendor's items (SellArea: nine item tiles, UIVendorItem each, and three
// special offers), the player's bananas and premium balance, the shopping cart (eight cart slots, the totals, Buy) and the
// idol zone of the back store; its sell part (PlayerSellpart, UISell2NPC): the player's sellable items by kind (24 grid slots,
// a double click puts one in the sell area) and the sell area (twelve slots, the total, Sell). The vendor's name over both.
// Screen places (800x600): the window above the quick slots and left of the side menu bar.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	const string TradeMenu = "GlobalHud/HUD/Trade2NPC";

	// The sell part's filter tabs (UIBaseInventory.TabsButtons is indexed by the filter's value): tools, equipment, consumables.
	static readonly string[][] TradeSellTabs = { new[] { "Tools", "55" }, new[] { "Equipment", "62" }, new[] { "Consumables", "28" } };

	// A vendor tile (UIVendorItem: its background, icon (with the item's inspector), name, rarity and price; the icon's button
	// previews the item, To cart puts it in the cart (Proceed), Gift opens the gift card).
	static IEnumerable<Obj> TradeVendorItem(string tile, float x, float y)
	{
		yield return O(tile, W("UIVendorItem", x, y, 135, 105, "ItemSelection", "@" + tile + "/ItemSelection", "GiftButton", "@" + tile + "/GiftButton",
			"ShopCartButton", "@" + tile + "/ShopCartButton"));
		yield return O(tile + "/v_Background", W("UILabel", 0, 0, 135, 105, "Depth", 5));
		yield return O(tile + "/v_Rarety", W("UILabel", 5, 5, 50, 50, "Depth", 4));
		yield return O(tile + "/v_PreviewIcon", W("UILabel", 5, 5, 50, 50, "Depth", 3), C("UIItemInspector"));
		yield return O(tile + "/ItemSelection", W("UIButton", 5, 5, 50, 50, "Content", new GUIContent()), C("UIMouseEventsHandler"));
		yield return O(tile + "/v_Name", W("UILabel", 60, 5, 75, 20));
		yield return O(tile + "/v_ItemPrice", W("UILabel", 60, 30, 70, 20));
		yield return O(tile + "/ShopCartButton", Button(60, 55, 70, 22, "To cart", "Proceed"));
		yield return O(tile + "/GiftButton", Button(60, 80, 70, 22, "Gift", "Gift"));
	}

	// A cart slot: the item's picture, its button (the item's inspector; a click previews it) and the button that takes it out.
	static IEnumerable<Obj> TradeCartItem(string slot, float x)
	{
		yield return O(slot, W("UIContainer", x, 5, 55, 75));
		yield return O(slot + "/Icon", W("UILabel", 0, 0, 55, 55, "Depth", 2));
		yield return O(slot + "/ItemIconButton", W("UIButton", 0, 0, 55, 55, "Content", new GUIContent()), C("UIItemInspector"));
		yield return O(slot + "/RemoveButton", Button(0, 57, 55, 18, "x", "Remove"));
	}

	static IEnumerable<Obj> TradeBuyPart()
	{
		const string p = TradeMenu + "/PlayerBuypart/";
		yield return O(p.TrimEnd('/'), W("UIContainer", 0, 40, 720, 440), C("UITrade2NPCOld", "BackgroundVendor", Blanks(3), "BackgroundItemBananas", Blanks(10),
			"BackgroundItemZenveLin", Blanks(10), "IdolBackgrounds", Blanks(6), "ItemMouseOverAndClick", Blanks(4), "CancelButton", "@" + p + "ExitButton"));
		yield return O(p + "BackGround", W("UILabel", 0, 0, 720, 440, "Depth", 6));
		yield return O(p + "SellArea", W("UIContainer", 10, 10, 430, 330));
		for (int i = 0; i < 9; i++)
			foreach (Obj o in TradeVendorItem(p + "SellArea/VendorItem" + i, 140 * (i % 3), 110 * (i / 3))) yield return o;
		for (int i = 0; i < 3; i++)
			foreach (Obj o in TradeVendorItem(p + "SellArea/SpecialOffer" + i, 140 * i, 220)) yield return o;
		yield return O(p + "SpecialTitle", W("UILabel", 10, 215, 200, 20, "Content", new GUIContent("Special offers")));
		yield return O(p + "PreviousNormalButton", Button(450, 310, 30, 25, "<", "ChangePage", "PrevNormal"));
		yield return O(p + "NextNormalButton", Button(485, 310, 30, 25, ">", "ChangePage", "NextNormal"));
		yield return O(p + "PreviousSpecialButton", Button(450, 280, 30, 25, "<", "ChangePage", "PrevSpecial"));
		yield return O(p + "NextSpecialButton", Button(485, 280, 30, 25, ">", "ChangePage", "NextSpecial"));
		yield return O(p + "Backstore/PreviousButton", Button(450, 250, 30, 25, "<", "ChangePage", "PrevBS"));
		yield return O(p + "Backstore/NextButton", Button(485, 250, 30, 25, ">", "ChangePage", "NextBS"));
		// the back store's idols: the zone hides itself when the vendor asks for none
		yield return O(p + "IdolZone", W("UIContainer", 450, 10, 260, 60));
		yield return O(p + "IdolZone/1_BackStoreButton", Button(0, 0, 120, 30, "Back store", "SwitchBackstore"));
		yield return O(p + "IdolZone/3_IdolCounter", W("UILabel", 130, 0, 120, 30));
		yield return O(p + "IdolZone/4_IdolLocker", W("UILabel", 130, 30, 30, 30));
		yield return O(p + "BananasCount", W("UILabel", 450, 80, 120, 25));
		yield return O(p + "CoconutsCount", W("UILabel", 580, 80, 120, 25));
		yield return O(p + "BigBuyMoreCoconutButton", Button(580, 110, 120, 25, "Buy NC", "BuyNC"), C("UIAnimation"));
		yield return O(p + "4_PaperDollWindow", Hidden("UITexture", 450, 110, 120, 160));
		yield return O(p + "3_SellButton", Button(580, 240, 120, 30, "Sell items", "SwitchSell"));
		yield return O(p + "ExitButton", W("UIExitButton", 690, 5, 25, 25, "MessageOnClick", "QuitMenu", "SendToHudWindow", true, "WindowToClose", "@" + TradeMenu, "Content", new GUIContent("X")));
		// the cart: its slots, the banana and premium totals, Buy (BuyAll), the selected items to the cart, its pages
		const string cart = p + "ShoppingCart/";
		yield return O(cart.TrimEnd('/'), W("UIContainer", 10, 345, 700, 90));
		yield return O(cart + "Background/BackGroundShopping", W("UILabel", 0, 0, 700, 90, "Depth", 5));
		yield return O(cart + "SCArea", W("UIContainer", 0, 0, 480, 90));
		for (int i = 0; i < 8; i++)
			foreach (Obj o in TradeCartItem(cart + "SCArea/ShopCartItem" + i, 5 + 60 * i)) yield return o;
		yield return O(cart + "TotalLabel", W("UILabel", 490, 10, 80, 25));
		yield return O(cart + "TotalNCLabel", W("UILabel", 490, 45, 80, 25));
		yield return O(cart + "BuyAllButton", Button(580, 10, 110, 30, "Buy", "BuyAll"));
		yield return O(cart + "ToCartButton", W("UIButton", 580, 50, 110, 30, "Display", false, "MessageOnClick", "ToCart", "Content", new GUIContent("To cart")));
		yield return O(cart + "PreviousSCButton", Button(490, 70, 35, 18, "<", "ChangePage", "PrevSC"));
		yield return O(cart + "NextSCButton", Button(530, 70, 35, 18, ">", "ChangePage", "NextSC"));
	}

	// A slot of the sell part's item grid (UIBaseInventory finds InventoryGridObject_<i> and its parts): its button (a double
	// click uses the item: UISell2NPC puts it in the sell area), rarity, icon, quantity and the lock icons.
	static IEnumerable<Obj> TradeSellSlot(string grid, int i, float x, float y)
	{
		string slot = grid + "/InventoryGridObject_" + i;
		yield return O(slot, W("UIContainer", x, y, 80, 80));
		yield return O(slot + "/InventoryGridBtn_" + i, W("UIButton", 4, 3, 72, 72, "MessageOnClick", "InventoryItemSelected", "MessageOnDoubleClick", "UseInventoryItem", "Content", new GUIContent()),
			C("UIMouseEventsHandler"), C("UIItemInspector"));
		yield return O(slot + "/InventoryGridRarity", W("UILabel", 0, 0, 80, 80, "Depth", 3));
		yield return O(slot + "/InventoryGridIcon", W("UILabel", 10, 10, 60, 60, "Depth", 2));
		yield return O(slot + "/InventoryGridQuantity", W("UILabel", 50, 55, 28, 20, "Depth", -1));
		yield return O(slot + "/InventoryMemberLockIcon", Hidden("UILabel", 5, 5, 20, 20));
		yield return O(slot + "/InventoryLevelLockIcon", Hidden("UILabel", 5, 5, 20, 20));
	}

	// A slot of the sell area (UISell2NPC: BuyGridObject_<i>): its button (a double click gives the item back), rarity, icon,
	// quantity and the price it sells for.
	static IEnumerable<Obj> TradeSoldSlot(string area, int i, float x, float y)
	{
		string slot = area + "/BuyGridObject_" + i;
		yield return O(slot, W("UIContainer", x, y, 62, 62));
		yield return O(slot + "/BuyGridBtn", W("UIButton", 0, 0, 62, 62, "Content", new GUIContent()), C("UIMouseEventsHandler"), C("UIItemInspector"));
		yield return O(slot + "/BuyGridRarity", W("UILabel", 0, 0, 62, 62, "Depth", 3));
		yield return O(slot + "/BuyGridIcon", W("UILabel", 6, 6, 50, 50, "Depth", 2));
		yield return O(slot + "/BuyGridQuantity", W("UILabel", 40, 2, 20, 18, "Depth", -1));
		yield return O(slot + "/BuyGridPrice", W("UILabel", 2, 44, 58, 18, "Depth", -1));
	}

	static IEnumerable<Obj> TradeSellPart()
	{
		const string p = TradeMenu + "/PlayerSellpart/", side = p + "3_ItemsSide", grid = side + "/1_InventoryGrid", area = p + "4_BuyArea";
		yield return O(p.TrimEnd('/'), W("UIContainer", 0, 40, 720, 440), C("UISell2NPC", "TabsButtons", Enumerable.Range(0, 63).Select(i =>
			TradeSellTabs.Where(t => t[1] == i.ToString()).Select(t => "@" + side + "/0_Tab" + t[0]).FirstOrDefault()).ToArray(),
			"BucketTextures", Blanks(4), "BucketHoverTextures", Blanks(2), "BucketOnClickTextures", Blanks(2)));
		yield return O(p + "Background", W("UILabel", 0, 0, 720, 440, "Depth", 6));
		yield return O(side, W("UIContainer", 10, 5, 490, 430));
		for (int t = 0; t < TradeSellTabs.Length; t++)
			yield return O(side + "/0_Tab" + TradeSellTabs[t][0], Button(100 * t, 0, 95, 25, TradeSellTabs[t][0], "SetItemType", TradeSellTabs[t][1]));
		yield return O(grid, W("UIContainer", 0, 30, 480, 320));
		for (int i = 0; i < 24; i++)
			foreach (Obj o in TradeSellSlot(grid, i + 1, 80 * (i % 6), 80 * (i / 6))) yield return o;
		yield return O(side + "/3_Bananas", W("UILabel", 0, 360, 120, 25));
		yield return O(side + "/4_ZenveLin", W("UILabel", 130, 360, 120, 25));
		yield return O(area, W("UIContainer", 505, 5, 205, 430));
		for (int i = 0; i < 12; i++)
			foreach (Obj o in TradeSoldSlot(area, i + 1, 66 * (i % 3), 66 * (i / 3))) yield return o;
		yield return O(area + "/1_PrevPage", Button(0, 270, 30, 25, "<", "ChangeSellPage", "Prev"));
		yield return O(area + "/2_NextPage", Button(35, 270, 30, 25, ">", "ChangeSellPage", "Next"));
		yield return O(area + "/3_Bananas", W("UILabel", 0, 330, 90, 25));
		yield return O(area + "/4_BuyAllButton", Button(95, 330, 105, 30, "Sell", "SellAll"));
		yield return O(p + "3_BuyButton", Button(505, 400, 100, 30, "Buy items", "SwitchBuy"));
		yield return O(p + "0_ExitButton", W("UIExitButton", 690, 5, 25, 25, "MessageOnClick", "QuitMenu", "SendToHudWindow", true, "WindowToClose", "@" + TradeMenu, "Content", new GUIContent("X")));
	}

	static void AddVendorMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		var hud = new List<Obj>
		{
			O(TradeMenu, MenuRoot(20, 50, 720, 480)),
			O(TradeMenu + "/1_VendorName", W("UITitle", 20, 5, 400, 30, "Content", new GUIContent())),
			O(TradeMenu + "/1_VendorIcon", W("UILabel", 34, 5, 30, 30)),
		};
		hud.AddRange(TradeBuyPart().Concat(TradeSellPart()));
		// the rarity backgrounds of the item tiles and slots (an item shows the one of its rarity, 1..5) and the currencies' icons
		// (bananas, premium, membership) that the prices, the trade's messages and a members-only portal show
		hud.Add(O("GlobalHud/HUD", C("HUDWindow", "ItemRarityBackground", Blanks(5), "Currency", Blanks(3).ToList())));
		scenes[scene] = scenes[scene].Concat(hud).ToArray();
	}
}
