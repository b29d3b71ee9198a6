// The start: the parts of the in-game HUD that HUDWindow holds in its fields (menu bars, quick slots, trackers, zones and
// the HUD's helpers), each with the children, names and inspector values its script finds. No art: blank placeholders.
// Screen places (800x600): the side menu bar down the right edge, the map and notification icons above it, the objective
// tracker at the top middle, the quest tracker and the banana zone under the party panel, the quick slots, the experience
// bar and the activity hub along the bottom. Backgrounds and decorations take a higher Depth (drawn first, under) than the
// buttons over them, so that the button is the part under the mouse.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	const string HudPath = "GlobalHud/HUD/";

	// The inspector's title frames: one a tribe, and the premium ones 10 further (UIScreenObjectInfos.ChangeInspectorFrameType).
	static int TitleFrames { get { return System.Enum.GetValues(typeof(A2m.Server.TribeType)).Length + 10; } }
	static Texture2D[] Blanks(int n) { return Enumerable.Range(0, n).Select(i => new Texture2D(1, 1)).ToArray(); }
	static Comp Hidden(string type, float x, float y, float w, float h) { return W(type, x, y, w, h, "Display", false); }
	static TextProcessor.TextStyle Style(string tag, Color color) { return new TextProcessor.TextStyle { Name = tag, Color = color }; }

	// A menu bar item: UIMenuBar finds MB_<item> by name, its button (OpenMenu with the menu's name) and its greyed-out label.
	static IEnumerable<Obj> MenuBarItem(string bar, string item, float x, float y, string text, string menu)
	{
		yield return O(bar + "/" + item, Button(x, y, 40, 40, text, "OpenMenu", menu), Hidden("UILabel", x, y, 40, 40));
	}

	// The side menu bar (the older menus, keys I and W) and the activity hub (the newer ones, key J). The world map has no
	// item of its own: W clicks the map button of the map and notification icons (_menubarContainsWorldMap).
	static IEnumerable<Obj> MenuBars()
	{
		const string side = HudPath + "20_SideMenuBar", hub = HudPath + "22_ActivityHubBar";
		yield return O(side, W("UIContainer", 755, 110, 40, 340), C("UIMenuBar", "_menubarContainsWorldMap", true, "Backgrounds", Blanks(2)));
		yield return O(side + "/MB_Background", W("UILabel", 0, 0, 40, 340, "Depth", 2));
		var sideItems = new[]
		{
			new[] { "MB_AchievementsButton", "Achievements", "AchievementWindow" }, new[] { "MB_BadgeButton", "Badges", "AchievementShowCase" },
			new[] { "MB_FriendsButton", "Friends", "SocialNoteBook" }, new[] { "MB_InventoryButton", "Inventory", "Inventory" },
			new[] { "MB_ChatButton", "Chat", "Chat" }, new[] { "MB_CraftButton", "Craft", "RecipeBook" },
			new[] { "MB_PetMastersInventory", "Pets", "PetBattlePetsCardMenu" }, new[] { "MB_LeaderBoardButton", "Leaders", "LeaderBoard" },
		};
		for (int i = 0; i < sideItems.Length; i++)
			foreach (Obj o in MenuBarItem(side, sideItems[i][0], 0, 42 * i, sideItems[i][1], sideItems[i][2])) yield return o;
		yield return O(hub, W("UIContainer", 600, 545, 185, 45), C("UIMenuBar", "Backgrounds", Blanks(2)));
		yield return O(hub + "/MB_Background", W("UILabel", 0, 0, 185, 45, "Depth", 2));
		var hubItems = new[]
		{
			new[] { "MB_QuestJournalButton", "Quests", "QuestPending" }, new[] { "MB_GamesButton", "Games", "GameBoard" },
			new[] { "MB_SocialButton", "Social", "SocialEventsNotificationMenu" }, new[] { "MB_ShoppingButton", "Shop", "ShoppingGridMenu" },
		};
		for (int i = 0; i < hubItems.Length; i++)
			foreach (Obj o in MenuBarItem(hub, hubItems[i][0], 5 + 45 * i, 2, hubItems[i][1], hubItems[i][2])) yield return o;
	}

	// The quick slots (21_CombatQuickSlots/Slot<i>/AbilityHotKeyBtn, found by HudInteraction): a UIHotkey a slot, slot 4 the
	// pet's (UIPetHotkey, with its active icon beside it); a click registers the slot with PlayerStatus (RegisterMouseClick).
	// The bar stands where the inventory puts it back as it closes (276,496); while the inventory is open it docks the bar under
	// its paper doll (475,332) and sets each slot's inspector (UIItemInspector) and click (UIInventory.MoveCombatQuickSlot).
	static IEnumerable<Obj> QuickSlots()
	{
		const string bar = HudPath + "21_CombatQuickSlots";
		yield return O(bar, W("UIContainer", 276, 496, 230, 45));
		for (int i = 0; i < 5; i++)
		{
			string slot = bar + "/Slot" + i, key = slot + "/AbilityHotKeyBtn";
			yield return O(slot, W("UIContainer", 45 * i, 0, 45, 45));
			yield return O(slot + "/BackGround", W("UILabel", 2, 2, 40, 40, "Depth", 3));
			yield return O(slot + "/Icon", W("UILabel", 2, 2, 40, 40, "Depth", 2));
			yield return O(slot + "/Count", W("UILabel", 28, 28, 14, 14, "Depth", 2));
			yield return O(slot + "/Cooldown", W("UIContainer", 2, 2, 40, 40, "Display", false, "Depth", 0));
			yield return O(slot + "/Cooldown/Time", W("UILabel", 0, 0, 40, 40));
			var values = new object[] { "HotkeyIndex", i, "AltHotkeyIndex", i, "UICooldown", "@" + slot + "/Cooldown", "LabelCount", "@" + slot + "/Count",
				"BackGroundLabel", "@" + slot + "/BackGround", "IconLabel", "@" + slot + "/Icon",
				"DefaultInspectorIcon", new Texture2D(1, 1), "EmptyBackgroundTexture", new Texture2D(1, 1), "OccupiedBackgroundTexture", new Texture2D(1, 1) };
			Comp button = W("UIButton", 2, 2, 40, 40, "MessageOnClick", "RegisterMouseClick", "MessageDataOnClick", i.ToString(), "Content", new GUIContent((i + 1).ToString()));
			if (i < 4) { yield return O(key, button, C("UIMouseEventsHandler"), C("UIItemInspector"), C("UIHotkey", values)); continue; }
			yield return O(slot + "/AbilityHotKeyIconActive", W("UILabel", 2, 2, 40, 40, "Depth", 2));
			yield return O(slot + "/ActivationGlow", W("UILabel", 0, 0, 45, 45, "Display", false, "Depth", 3));
			yield return O(slot + "/Loading", Hidden("UILabel", 2, 2, 40, 40), C("UIAnimation"));   // the pet's download indicator (a label and its animation)
			yield return O(key, button, C("UIMouseEventsHandler"), C("UIItemInspector"), C("UIPetHotkey", values.Concat(new object[] { "PremiumIcon", new Texture2D(1, 1),
				"UILoadingObject", "@" + slot + "/Loading", "ActivationGlowIcon", "@" + slot + "/ActivationGlow" }).ToArray()));
		}
	}

	// The objective tracker (its compass, bridge and objective labels by name) and the quest tracker (big and small
	// trackers, one line an objective made from ObjectifPrefab).
	static IEnumerable<Obj> Trackers()
	{
		const string objective = HudPath + "24_ObjectiveTracker", quest = HudPath + "25_QuestTracker", big = quest + "/1_BigQuestTracker";
		yield return O(objective, W("UIContainer", 250, 10, 300, 80), C("UIObjectiveTrackingZone", "NEAR_BRIDGE_IMAGE", new Texture2D(1, 1), "NEAR_OBJECTIVE_IMAGE", new Texture2D(1, 1),
			"INSPECT_OBJECTIVE_IN_PROGRESS", new Texture2D(1, 1), "INSPECT_OBJECTIVE_DONE", new Texture2D(1, 1), "_currentObjectiveBackgrounds", Blanks(2), "_toggleSizeButtonHoverBackground", Blanks(2)));
		yield return O(objective + "/CurrentObjectiveLabel", W("UILabel", 0, 20, 300, 40, "Depth", 2), C("UIInspector"));
		yield return O(objective + "/QuestTitle", W("UILabel", 0, 0, 300, 20), C("UITransitionHandler"));
		yield return O(objective + "/CheckBox", W("UILabel", 5, 30, 20, 20));
		yield return O(objective + "/Objective", W("UILabel", 30, 25, 240, 30));
		yield return O(objective + "/GoToQuestObjectiveButton", W("UIButton", 275, 30, 20, 20));
		yield return O(objective + "/CrossBridgeBackground", Hidden("UILabel", 100, 60, 100, 20));
		yield return O(objective + "/CrossBridgeLabel", Hidden("UILabel", 100, 60, 100, 20));
		yield return O(objective + "/ObjectiveDistanceMeter", Hidden("UILabel", 120, 60, 60, 20));
		GameObject line = Tree("QuestObjective", O("QuestObjective", W("UIContainer", 0, 0, 200, 20)), O("QuestObjective/CheckBox", W("UILabel", 0, 0, 20, 20)),
			O("QuestObjective/Objective", W("UILabel", 25, 0, 175, 20)));
		yield return O(quest, W("UIContainer", 0, 250, 200, 200), C("UIQuestTracker", "CheckBox", new Texture2D(1, 1), "CheckBoxChecked", new Texture2D(1, 1),
			"ObjectifColor", Color.white, "ObjectifCompletedColor", Color.green, "OffSetYObjectives", 2f, "ObjectifPrefab", line));
		yield return O(big, W("UIContainer", 0, 0, 200, 200), C("UITransitionHandler"));
		yield return O(big + "/1_BQT_TopContainer", W("UIContainer", 0, 0, 200, 30));
		yield return O(big + "/2_BQT_ObjectivesContainer", W("UIContainer", 0, 30, 200, 140));
		yield return O(big + "/3_BQT_BottomContainer", W("UIContainer", 0, 170, 200, 30));
		yield return O(big + "/4_BQT_QuestTitle", W("UILabel", 0, 0, 200, 30));
		yield return O(quest + "/2_SmallQuestTracker", Hidden("UIContainer", 0, 0, 200, 30), C("UITransitionHandler"));
		// the activity hub's quest icons, over the hub bar right of the quick slots (hidden until a quest line of the activity hub is active)
		const string hubQuests = HudPath + "23_ActivityHubQuestTracker";
		yield return O(hubQuests, W("UIContainer", 515, 500, 135, 40), C("UIActivityHubQuestTracker", "QuestTrackerIcons", new[] { "@" + hubQuests + "/QuestIcon0", "@" + hubQuests + "/QuestIcon1", "@" + hubQuests + "/QuestIcon2" }));
		for (int i = 0; i < 3; i++) yield return O(hubQuests + "/QuestIcon" + i, Hidden("UIButton", 45 * i, 0, 40, 40), C("UIActivityHubQuestIcon"));
	}

	// The map and notification icons (the notifications button stays where it was: 720,10), the experience bar, the
	// banana and gift zones, level up, the special item display and the social event countdown.
	static IEnumerable<Obj> Zones()
	{
		const string map = HudPath + "19_MapAndNotificationIcon";
		yield return O(map, W("UIContainer", 720, 10, 75, 90), C("NotificationProxy"));
		yield return O(map + "/NewNotificationLabel", W("UILabel", 40, 0, 30, 20));
		yield return O(map + "/NotificationButton", W("UIButton", 0, 0, 40, 40), C("UIAnimation"));
		yield return O(map + "/MapButton", Button(0, 45, 40, 40, "Map", "OpenMenu", "WorldMap"));
		yield return O(HudPath + "23_ExperienceBar", W("UIContainer", 276, 543, 230, 8));   // under the quick slots
		yield return O(HudPath + "23_ExperienceBar/ExperienceBar", W("UILabel", 0, 0, 230, 8));
		const string banana = HudPath + "26_BananaZone";
		yield return O(banana, W("UIContainer", 0, 455, 160, 40), C("UITransitionHandler"), C("UIBananaZone", "BananaCounter", "@" + banana + "/BananaCounter",
			"BananaCounterBack", "@" + banana + "/BananaCounterBack", "BananaMutiplier", Blanks(4)));
		yield return O(banana + "/BananaCounterBack", W("UILabel", 0, 0, 40, 40));
		yield return O(banana + "/BananaCounter", W("UILabel", 45, 10, 110, 20));
		yield return O(HudPath + "27_GiftZone", W("UIContainer", 0, 500, 40, 40), C("UITransitionHandler"), C("UIGiftZone"));
		yield return O(HudPath + "27_GiftZone/GiftIcon", Hidden("UILabel", 0, 0, 40, 40));
		const string levelUp = HudPath + "28_LevelUp";
		yield return O(levelUp, Hidden("UIContainer", 0, 0, 800, 600), C("UILevelUp"));   // full screen: its label and button follow the avatar in screen coordinates
		yield return O(levelUp + "/LabelContainer", W("UIContainer", 0, 0, 200, 70));
		yield return O(levelUp + "/LabelContainer/LevelUpLabel", W("UILabel", 0, 0, 200, 40));
		yield return O(levelUp + "/LabelContainer/LevelLabel", W("UILabel", 0, 40, 200, 30));
		yield return O(levelUp + "/ButtonContainer", W("UIContainer", 70, 75, 60, 40));
		yield return O(levelUp + "/ButtonContainer/LevelUpButton", W("UIButton", 0, 0, 60, 40), C("UIAnimation"));
		yield return O(HudPath + "29_SpecialItemDisplay", Hidden("UIContainer", 350, 200, 100, 100), C("UISpecialItemDisplay"));
		yield return O(HudPath + "29_SpecialItemDisplay/ItemGlow", W("UILabel", 0, 0, 100, 100));
		yield return O(HudPath + "29_SpecialItemDisplay/ItemIcon", W("UILabel", 25, 25, 50, 50));
		const string social = HudPath + "30_SocialEventCountDown";
		yield return O(social, W("UIContainer", 560, 50, 150, 50), C("UISocialEventCountDown"));
		yield return O(social + "/Label_CountdownBackground", W("UILabel", 0, 0, 150, 50));
		yield return O(social + "/Label_IconHolder", W("UILabel", 5, 5, 40, 40));
		yield return O(social + "/Label_Text", W("UILabel", 50, 5, 95, 20));
		yield return O(social + "/Label_Countdown", W("UILabel", 50, 25, 95, 20));
	}

	// The HUD's helpers: the interaction key over the world, the countdown, the confirmation and wheel of loot managers,
	// the timed social events, the inspector (it moves to the kept UI folder itself; a description over the screen, it leaves the
	// clicks to the controls under it), and the screen's click layer, drawn under every other part, that hands clicks on avatars
	// to the screen interaction controller.
	static IEnumerable<Obj> HudHelpers()
	{
		const string key = HudPath + "31_InteractionKey", countdown = HudPath + "32_Countdown", inspector = HudPath + "33_Inspector", screen = HudPath + "0_ScreenInteraction";
		var keyTextures = new object[] { "B", "C", "M", "N", "V", "Down", "Up", "Left", "Right", "Enter", "Space", "Space_Animated", "5", "4", "3", "2", "1", "F1", "F2",
			"Ctrl", "MacCtrl", "Alt", "MacAlt", "X", "P", "Double_Left_Arrow", "Double_Right_Arrow", "Down_Plus_Right_Arrow", "Down_Plus_Left_Arrow", "Shift" }
			.SelectMany(k => new object[] { "KeyAnimationTextures_" + k, Blanks(3) }).ToArray();
		yield return O(key, Hidden("UIContainer", 380, 300, 40, 60), C("UIInteractionKey", keyTextures));
		yield return O(key + "/Key", W("UILabel", 0, 0, 40, 40), C("UIAnimation"));
		yield return O(key + "/PressKey", W("UILabel", 0, 40, 40, 20), C("UIAnimation"));
		yield return O(countdown, Hidden("UIContainer", 350, 250, 100, 100), C("UICountdown", "CountdownImages", Blanks(3), "CountdownImagesBackgrounds", Blanks(3),
			"SoundForImage", new[] { "", "", "" }, "BattleImage", new Texture2D(1, 1)));
		yield return O(countdown + "/Label_Background", W("UILabel", 0, 0, 100, 100));
		yield return O(countdown + "/Label_Number", W("UILabel", 25, 25, 50, 50));
		yield return O(HudPath + "ConfirmationManager", C("ConfirmationManager"));
		yield return O(HudPath + "TimedSocialEventNotifier", C("TimedSocialEventNotifier"));
		GameObject wheelItem = Tree("WheelOfLootItem", O("WheelOfLootItem", W("UIContainer", 0, 0, 60, 60)), O("WheelOfLootItem/ItemRarity", W("UILabel", 0, 0, 60, 60)),
			O("WheelOfLootItem/ItemGlow", W("UILabel", 0, 0, 60, 60)), O("WheelOfLootItem/ItemIcon", W("UILabel", 10, 10, 40, 40)));
		yield return O(HudPath + "34_WheelOfLoot", W("UIContainer", 0, 0, 800, 600, "Depth", 7, "TriggerTooltip", false), C("WheelOfLootManager", "WheelOfLootPrefab",
			O("WheelOfLoot", W("UIContainer", 370, 240, 60, 120), C("WheelOfLoot", "WheelOfLootItemPrefab", wheelItem))));
		yield return O(inspector, W("UIContainer", 0, 0, 220, 200, "Display", false, "TriggerTooltip", false), C("UIScreenObjectInfos", "TopTitleTexture", Blanks(TitleFrames).ToList(), "MiddleTitleTexture", Blanks(TitleFrames).ToList(),
			"BottomTitleTexture", Blanks(TitleFrames).ToList(), "MiddleTextTexture", Blanks(2).ToList(), "BottomTextTexture", Blanks(4).ToList()));
		string[] labels = { "1_TopTitle", "2_MiddleTitle", "3_BottomTitle", "4_MiddleInspectorText", "5_BottomInspectorText", "7_TitleText", "8_TitleIcon", "9_TitleTribeIcon", "11_SimpleToolTip" };
		for (int i = 0; i < labels.Length; i++) yield return O(inspector + "/" + labels[i], W("UILabel", 0, 20 * i, 220, 20, "TriggerTooltip", false));
		yield return O(inspector + "/6_InspectorText", W("UIText", 0, 60, 220, 60, "TriggerTooltip", false));
		yield return O(inspector + "/10_BottomLimitedAndSales", W("UIContainer", 0, 160, 220, 40, "Display", false, "TriggerTooltip", false));
		foreach (string label in new[] { "10_LimitedEdition", "10_LimitedEditionDate", "10_SaleItemSlashGraphic", "10_OriginalPrice", "10_SaleEndDate", "10_SalePrice" })
			yield return O(inspector + "/10_BottomLimitedAndSales/" + label, W("UILabel", 0, 0, 220, 20, "TriggerTooltip", false));
		// the text processor (the inspector's fonts, the templates of its texts (a portal's) and the styles of their tags: a lock, a
		// requirement met or not; it moves to the kept UI folder), the quest manager and the nav mesh (the
		// trackers' quests and compass; they move to the kept managers folder): they come with the HUD, once the connection's handlers exist
		yield return O("TextProcessor", C("TextProcessor", "Fonts", Enumerable.Range(0, 5).Select(i => new Font()).ToList(), "Templates", new List<string> { "TEMPLATE_GENERIC_PORTAL" },
			"TextStyles", new List<TextProcessor.TextStyle> { Style("<lock>", Color.gray), Style("<positive>", Color.green), Style("<negative>", Color.red) }));
		yield return O("QuestManager", C("QuestManager"));
		yield return O("NavMesh", C("NavMesh"));
		yield return O(screen, W("UIContainer", 0, 0, 800, 600, "Depth", 10), C("UIMouseEventsHandler", "SelectObject", true), C("UIScreenInteractionController"));
		yield return O(screen + "/1_Texture", Hidden("UITexture", 0, 0, 128, 128));
	}

	// The chat bubbles: the 2D one that BubbleManager places over a speaking avatar (its text in "Text"), and the 3D quick chat
	// icon over a party member (its icon on the renderer's material); the party panel's portrait background, a quad behind
	// the avatar copy that the paper doll camera takes.
	static IEnumerable<Obj> ChatAndParty()
	{
		yield return O(HudPath + "ChatManager", C("ChatManager", "BubbleChat2D", Tree("BubbleChat2D", O("BubbleChat2D", W("UIContainer", 0, 0, 150, 60), C("Bubble")),
			O("BubbleChat2D/Text", W("UILabel", 3, 3, 144, 54))), "BubbleChat3D", Tree("BubbleChat3D", O("BubbleChat3D"), O("BubbleChat3D/Icon", C("SkinnedMeshRenderer", "sharedMaterial", new Material((Shader)null))))));
		yield return O(HudPath + "GroupParty", C("UIParty", "Background", Tree("PartyMemberBackground", O("PartyMemberBackground", Quad()))));
	}
	static Comp Quad() { return C("MeshRenderer", "sharedMaterial", new Material((Shader)null)); }

	// The play scene's paper doll rig: the camera that PaperDollCloner registers (its sibling) and the lights, with which the
	// party panel takes its portraits; the cloner's copy of an avatar is a placeholder (no model).
	static IEnumerable<Obj> PaperDoll()
	{
		yield return O("PaperDoll/PaperDollCam", C("Camera"), C("GUILayer"));
		yield return O("PaperDoll/PaperDollLights", C("Light"));
		// its clip of a won purchase (placeholder: no keys), which the cash shop plays on it
		GameObject monkey = Avatar("PaperDollMonkey", new[] { C("Animation"), Quad() });
		monkey.GetComponent<Animation>().AddClip(new AnimationClip(), "QuestcompletedLevelUp");
		yield return O("PaperDoll/PaperDollCloner", C("PaperDollCloner", "VisualPrefab", monkey, "Background", Tree("PaperDollBackground", O("PaperDollBackground", Quad())), "BackgroundTexture", new Texture2D(1, 1)));
	}

	// The parts, and HUDWindow's fields set to them.
	static IEnumerable<Obj> HudParts()
	{
		string P(string part) { return "@" + HudPath + part; }
		return MenuBars().Concat(QuickSlots()).Concat(Trackers()).Concat(Zones()).Concat(HudHelpers()).Concat(ChatAndParty()).Concat(new[]
		{
			O("GlobalHud/HUD", C("HUDWindow", "SideMenuBar", P("20_SideMenuBar"), "ActivityHubBar", P("22_ActivityHubBar"), "CombatQuickSlot", P("21_CombatQuickSlots"),
				"ObjectiveTracker", P("24_ObjectiveTracker"), "QuestTracker", P("25_QuestTracker"), "UIActivityHubQuestTracker", P("23_ActivityHubQuestTracker"),
				"MapAndNotificationContainer", P("19_MapAndNotificationIcon"), "NotificationProxy", P("19_MapAndNotificationIcon"), "ExperienceBarContainer", P("23_ExperienceBar"),
				"BananaZone", P("26_BananaZone"), "GiftZone", P("27_GiftZone"), "UILevelUp", P("28_LevelUp"), "UISpecialItemDisplay", P("29_SpecialItemDisplay"),
				"SocialEventCountDown", P("30_SocialEventCountDown"), "InteractionKey", P("31_InteractionKey"), "Countdown", P("32_Countdown"),
				"ConfirmationManager", P("ConfirmationManager"), "TimedSocialEventNotifier", P("TimedSocialEventNotifier"), "WheelOfLootManager", P("34_WheelOfLoot"),
				"Inspector", P("33_Inspector"), "TribeIcon", Blanks((int)A2m.Server.TribeType.Count), "MouseEventsHandler", P("0_ScreenInteraction"), "ScreenInteractionController", P("0_ScreenInteraction"))),
		});
	}
}
