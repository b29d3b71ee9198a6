// The start: the menus of gifts bought, loot and the games' auto-grouping that the HUD opens by name: the gift card of a
// vendor's gift (GiftCardMenu: the wrap, the friend, the card and its message, then the confirmation), the party's loot
// rolls (LootZone, one element a pending loot) and the auto-grouping of the games (AutoGroupGamesMenu, opened as the
// server sends the party into a game).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// One row of the gift's friend list (UIGiftingFriendSelector: its name button, which the list renames after the friend and
	// whose click picks them, and the level).
	static GameObject GiftFriendRow()
	{
		const string r = "GiftFriendRow";
		return Tree(r, O(r, W("UIContainer", 0, 0, 300, 30)), O(r + "/FriendName", W("UIButton", 0, 0, 220, 30, "MessageOnClick", "FriendSelected", "Content", new GUIContent())),
			O(r + "/FriendLevel", W("UILabel", 230, 5, 60, 20)));
	}

	// The gift card (UIGiftingCard): its four steps, each hidden until the one before hands on: the wrap (UIGiftingWrapSelection:
	// the gift's tile, the wrap's preview, the total price, three wrap buttons), the friend (UIGiftingFriendSelector), the card
	// (UIGiftingCardSelection) and the card itself with its message, whose Send opens the confirmation.
	static IEnumerable<Obj> GiftCardMenu()
	{
		const string m = "GlobalHud/HUD/GiftCardMenu", p = m + "/", wrap = p + "WrapSelection/", friend = p + "FriendSelection/", card = p + "CardSelection/", gift = p + "GiftCard/";
		// drawn over the window that it opens from (a container draws its lower depths last, on top)
		yield return O(m, W("UIContainer", 200, 100, 400, 360, "gameObject.active", false, "Depth", -1), C("UIGiftingCard"));
		yield return O(p + "Background", W("UILabel", 0, 0, 400, 360, "Depth", 2));
		yield return O(p + "CloseButton", Button(365, 5, 30, 25, "X", "QuitMenu", "GiftCardMenu"));
		// the wrap: the preview's camera background (a quad far above the level) and the currencies' price backgrounds (bananas, premium, free)
		GameObject background = Player.CreatePrefab("GiftWrapBackground", go =>
		{
			var quad = new GameObject("Quad");
			quad.transform.parent = go.transform;
			quad.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		});
		yield return O(wrap.TrimEnd('/'), W("UIContainer", 0, 0, 400, 360, "Display", false), C("UIGiftingWrapSelection", "GiftWrapsPrefabName", GiftWraps, "WrapPriceBackground", Blanks(2),
			"WrapCameraTexture", new RenderTexture(128, 128, 16), "WrapCameraBackground", background, "WrapCameraBackgroundTexture", new Texture2D(1, 1), "WrapBackgroundCurrency", Blanks(3)));
		yield return O(wrap + "Title", W("UILabel", 10, 5, 300, 25, "Content", new GUIContent("Choose a wrap")));
		yield return O(wrap + "VendorItem", W("UIVendorItem", 10, 40, 135, 105));
		yield return O(wrap + "VendorItem/v_Background", W("UILabel", 0, 0, 135, 105, "Depth", 5));
		yield return O(wrap + "VendorItem/v_Rarety", W("UILabel", 5, 5, 50, 50, "Depth", 4));
		yield return O(wrap + "VendorItem/v_PreviewIcon", W("UILabel", 5, 5, 50, 50, "Depth", 3), C("UIItemInspector"));
		yield return O(wrap + "VendorItem/v_Name", W("UILabel", 60, 5, 75, 40));
		yield return O(wrap + "VendorItem/v_ItemPrice", W("UILabel", 60, 50, 70, 20));
		yield return O(wrap + "WrappingWindow", W("UITexture", 160, 40, 120, 120));
		yield return O(wrap + "Price", W("UIContainer", 290, 40, 100, 60));
		yield return O(wrap + "Price/PriceBanana", W("UILabel", 0, 0, 100, 25));
		yield return O(wrap + "Price/PriceNick", W("UILabel", 0, 30, 100, 25));
		yield return O(wrap + "Wrapping", W("UIContainer", 10, 170, 380, 100));
		yield return O(wrap + "Wrapping/PreviousButton", Button(0, 30, 30, 40, "<", "GiftWrapUpdate", "Previous"));
		for (int i = 1; i <= 3; i++)
		{
			string b = wrap + "Wrapping/WrapButton0" + i;
			yield return O(b + "_Background", W("UILabel", 40 + 105 * (i - 1), 75, 95, 25));
			yield return O(b + "_Wrap", W("UILabel", 60 + 105 * (i - 1), 5, 60, 60, "Depth", 1));
			yield return O(b, Button(40 + 105 * (i - 1), 0, 95, 70, "", "GiftWrapUpdate", "Selection" + i));
		}
		yield return O(wrap + "Wrapping/NextButton", Button(350, 30, 30, 40, ">", "GiftWrapUpdate", "Next"));
		yield return O(wrap + "BackButton", Button(10, 310, 120, 35, "Back", "PreviousMenu"));
		yield return O(wrap + "NextButton", W("UIButton", 270, 310, 120, 35, "Display", false, "MessageOnClick", "GiftWrapSelected", "Content", new GUIContent("Next")));
		// the friend: the list of the character's friends, its order, the confirmation once one is picked
		yield return O(friend.TrimEnd('/'), W("UIContainer", 0, 0, 400, 360, "Display", false), C("UIGiftingFriendSelector", "FriendSelectionButton", GiftFriendRow()));
		yield return O(friend + "Title", W("UILabel", 10, 5, 300, 25, "Content", new GUIContent("Choose a friend")));
		yield return O(friend + "FriendOrderButton", Button(10, 35, 100, 20, "Name", "ChangeFriendOrder"));
		yield return O(friend + "FriendList", W("UIScrollViewContainer", 10, 60, 340, 230));
		yield return O(friend + "NoFriendMessage", Hidden("UILabel", 10, 60, 340, 40));
		yield return O(friend + "UpSB", Button(360, 60, 30, 25, "^", "ScrollUp"));
		yield return O(friend + "VerticalSB", W("UIScrollbar", 365, 90, 20, 170));
		yield return O(friend + "DownSB", Button(360, 265, 30, 25, "v", "ScrollDown"));
		yield return O(friend + "BackButton", Button(10, 310, 120, 35, "Back", "PreviousMenu"));
		yield return O(friend + "ConfirmButton", Button(270, 310, 120, 35, "Next", "FriendSelectionDone"));
		// the card: the chosen background with its first message
		yield return O(card.TrimEnd('/'), W("UIContainer", 0, 0, 400, 360, "Display", false), C("UIGiftingCardSelection", "CardBackgroundsPrefabName", GiftCards));
		yield return O(card + "Title", W("UILabel", 10, 5, 300, 25, "Content", new GUIContent("Choose a card")));
		yield return O(card + "CardPreview", W("UILabel", 50, 40, 300, 200));
		yield return O(card + "CardTextPreview", W("UILabel", 70, 100, 260, 80));
		yield return O(card + "PreviousButton", Button(10, 120, 30, 40, "<", "GiftCardTypeUpdate", "Previous"));
		yield return O(card + "NextButton", Button(360, 120, 30, 40, ">", "GiftCardTypeUpdate", "Next"));
		yield return O(card + "BackButton", Button(10, 310, 120, 35, "Back", "PreviousMenu"));
		yield return O(card + "SelectButton", Button(270, 310, 120, 35, "Next", "CardTypeSelected"));
		// the card itself: the recipient, the wrap, the message (its previous and next), Send
		yield return O(gift.TrimEnd('/'), W("UIContainer", 0, 0, 400, 360, "Display", false));
		yield return O(gift + "CardBackground", W("UILabel", 0, 0, 400, 300));
		yield return O(gift + "WrappingIcon", W("UILabel", 320, 20, 60, 60));
		yield return O(gift + "RecipientName", W("UILabel", 30, 40, 280, 25));
		yield return O(gift + "GiftMessage", W("UILabel", 30, 80, 340, 80));
		yield return O(gift + "DestinationMessage02", W("UILabel", 30, 200, 280, 25));
		yield return O(gift + "PreviousMessageButton", Button(30, 165, 30, 25, "<", "GiftCardMessageUpdate", "Previous"));
		yield return O(gift + "NextMessageButton", Button(340, 165, 30, 25, ">", "GiftCardMessageUpdate", "Next"));
		yield return O(gift + "BackButton", Button(10, 310, 120, 35, "Back", "CardPreviousMenu"));
		yield return O(gift + "SendButton", Button(270, 310, 120, 35, "Send", "SendGift"));
	}

	// The party's loot (UILootZone): one element (UILootElement) a pending loot, stacked: the item (icon with its inspector, rarity,
	// name), the wheel of the items that could drop (two icon places), the meter that runs out, each member's roll or pass, Roll and Pass.
	static GameObject LootElementPrefab()
	{
		const string e = "LootElement", d = e + "/1_LootItemDisplay/", s = e + "/2_LootSelectionDisplay/";
		var parts = new List<Obj>
		{
			O(e + "/5_LootBackground", W("UILabel", 0, 0, 300, 90, "Depth", 5)),
			O(d.TrimEnd('/'), W("UIContainer", 0, 0, 300, 60)),
			O(d + "1_ItemRarity", W("UILabel", 5, 5, 50, 50, "Depth", 2)),
			O(d + "1_ItemIcon", W("UILabel", 10, 10, 40, 40, "Depth", 1), C("UIItemInspector")),
			O(d + "6_ItemName", W("UILabel", 60, 5, 150, 20)),
			O(d + "7_LootMeterOff", W("UILabel", 60, 30, 150, 10), C("UITransitionHandler")),
		};
		for (int i = 0; i < 2; i++)
			parts.AddRange(new[] { O(d + "WheelIcon" + i, W("UIContainer", 5, 5, 50, 50)), O(d + "WheelIcon" + i + "/Rarity", W("UILabel", 0, 0, 50, 50, "Depth", 2)),
				O(d + "WheelIcon" + i + "/Icon", W("UILabel", 5, 5, 40, 40, "Depth", 1)) });
		string[] status = { "2_PlayerLootStatus01", "3_PlayerLootStatus02", "4_PlayerLootStatus03", "5_PlayerLootStatus04" };
		for (int i = 0; i < status.Length; i++) parts.Add(O(d + status[i], W("UILabel", 215 + 20 * i, 5, 18, 18)));
		parts.Add(O(s.TrimEnd('/'), W("UIContainer", 0, 60, 300, 30)));
		parts.Add(O(s + "RollButton", Button(60, 0, 80, 25, "Roll", "LootAction", "Roll")));
		parts.Add(O(s + "PassButton", Button(150, 0, 80, 25, "Pass", "LootAction", "Pass")));
		parts.Add(O(e, W("UIContainer", 0, 0, 300, 90), C("UILootElement", "LootStatusIcon", Blanks(2), "HighlightTexture", Blanks(4), "FlashWinner", new Texture2D(1, 1), "Backgrounds", Blanks(4),
			"ItemIconLabel", "@" + d + "1_ItemIcon", "RarityIconLabel", "@" + d + "1_ItemRarity", "ItemName", "@" + d + "6_ItemName", "LootMeterOff", "@" + d + "7_LootMeterOff",
			"IconLabels", new[] { "@" + d + "WheelIcon0/Icon", "@" + d + "WheelIcon1/Icon" }, "RarityLabels", new[] { "@" + d + "WheelIcon0/Rarity", "@" + d + "WheelIcon1/Rarity" },
			"IconContainer", new[] { "@" + d + "WheelIcon0", "@" + d + "WheelIcon1" }, "LootSelectionDisplay", "@" + s.TrimEnd('/'))));
		return Tree(e, parts.ToArray());
	}

	static IEnumerable<Obj> LootZoneMenu()
	{
		yield return O("GlobalHud/HUD/LootZone", MenuRoot(250, 120, 300, 380), C("UILootZone", "LootElement", LootElementPrefab()));
	}

	// The games' auto-grouping (UIAutoGroupGamesMenu): its panels, each found by name and shown by the menu as the queue moves on: the
	// start (the games' dropdown, Play alone or with players, stop searching), waiting, match found, already in the queue, quit the
	// queue, timed out, and the questions to a party member (join the party's game, leave the party to play or to find players).
	static IEnumerable<Obj> AutoGroupGamesMenu()
	{
		const string m = "GlobalHud/HUD/AutoGroupGamesMenu", p = m + "/";
		yield return O(m, MenuRoot(200, 120, 400, 300), C("UIAutoGroupGamesMenu"));
		yield return O(p + "Background", W("UILabel", 0, 0, 400, 300, "Depth", 2));
		yield return O(p + "CloseButton", Button(365, 5, 30, 25, "X", "Cancel"));
		const string s = p + "StartGroupingMenu/";
		yield return O(s.TrimEnd('/'), W("UIContainer", 0, 0, 400, 300), C("UIAutoGroupisybeVioStartGrouping", "ShowPopupWarningsCheckBox", "@" + s + "PopupWarningsCheckBox"));
		yield return O(s + "Title", W("UILabel", 10, 5, 300, 25, "Content", new GUIContent("Games")));
		yield return O(s + "SortingDropDown", W("UIContainer", 10, 40, 380, 120));
		// the games' dropdown: its button shows the choice (the menu names it) and opens the list of the games
		yield return O(s + "SortingDropDown/DropdownMenu", W("UIContainer", 0, 0, 380, 120), C("UIDropdownMenu"));
		yield return O(s + "SortingDropDown/DropdownMenu/ParentButton", W("UIButton", 0, 0, 380, 30, "Content", new GUIContent()));
		yield return O(s + "SortingDropDown/DropdownMenu/List", W("UIContainer", 0, 35, 380, 80));
		string[] games = { "Torch Frenzy", "Warrior Run" };
		for (int i = 0; i < games.Length; i++)
			yield return O(s + "SortingDropDown/DropdownMenu/List/Game" + i, W("UIButton", 0, 35 * i, 380, 30, "MessageDataOnClick", games[i], "Content", new GUIContent(games[i])));
		yield return O(s + "PlayAloneButton", Button(10, 200, 180, 35, "Play alone", "PlayGame", "Alone"));
		yield return O(s + "PlayGroupButton", Button(210, 200, 180, 35, "Find players", "PlayGame", "Group"));
		yield return O(s + "RedButtonStopSearching", Button(10, 245, 180, 35, "Stop searching", "LeaveQueue", "Group"));
		yield return O(s + "PopupWarningsCheckBox", Button(210, 245, 180, 35, "Warn me", "TogglePopupWarningsCheckBox"));
		string[][] panels =
		{
			new[] { "WaitingMenu", "UIAutoGroupGamesWaitingMenu", "Match found", "PlaceHolderMethod", "Group" }, new[] { "MatchFoundMenu", "UIAutoGroupGamesMatchFoundMenu", "Not now", "PlaceHolderMethod", "Group" },
			new[] { "AlreadyInQueueMenu", "UIAutoGroupGamesAlreadyInQueue", "Quit the queue", "PlaceHolderMethod", "Group" }, new[] { "QuitQueueMenu", "UIAutoGroupGamesQuitQueue", "OK", "PlaceHolderMethod", "Group" },
			new[] { "TimedOutMenu", "UIAutoGroupGamesTimedOutMenu", "OK", "Cancel", "Group" }, new[] { "JoinGroupPlay", "", "Play", "PlayGame", "Alone" },
			new[] { "LeaveGroupPlay", "", "Leave and play", "LeaveGroupAndPlayGame", "Alone" }, new[] { "LeaveGroupFindPlayers", "", "Leave and find players", "LeaveGroupAndFindPlayers", "Group" },
		};
		foreach (string[] panel in panels)
		{
			string c = p + panel[0];
			yield return panel[1] == "" ? O(c, W("UIContainer", 0, 0, 400, 300, "Display", false)) : O(c, W("UIContainer", 0, 0, 400, 300, "Display", false), C(panel[1]));
			yield return O(c + "/TitleText", W("UILabel", 10, 40, 380, 50));
			if (panel[0] == "WaitingMenu") yield return O(c + "/WaitingTimeDisplay", W("UILabel", 10, 100, 380, 50));
			yield return O(c + "/Button", Button(110, 200, 180, 35, panel[2], panel[3], panel[4]));
		}
	}

	static void AddLootMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		// the gift card opens over the window that it was opened from (the vendor's, the premium shop's, the inventory), which it reads
		scenes[scene] = scenes[scene].Concat(new[] { O("GlobalHud/HUD", C("HUDWindow", "GiftCardMenu.InteractionMenu", new List<string> { "Trade2NPC", "CashShop", "Inventory" })) })
			.Concat(GiftCardMenu()).Concat(LootZoneMenu()).Concat(AutoGroupGamesMenu()).ToArray();
	}
}
