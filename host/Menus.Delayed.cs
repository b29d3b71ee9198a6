// The start: the menus of the items and chests that pay out later: the welcome pack's contents (WelcomePackMenu, opened
// once the pack is used from its special display: the SpecialItemDisplay menu that holds the downloaded display of the
// pack, SpecialDisplayWelcomePack, a bundle of the server stand-in), the loyalty calendar of a loyalty chest (LoyaltyMenu, opened after its wheel of loot) and the
// background that it downloads; and the two popups that the notifications' container downloads (bundles of the server
// stand-in): a pet egg whose delay ended (ReadyDelayedItemNotificationMenu) and the closing message (ClosingNotificationMenu).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	const string LoyaltyBackground = "LoyaltyMenuBackground";

	// A slot of the welcome pack (UIWelcomePack.PopulateItems): its icon, member icon and quantity (with the item's inspector).
	static IEnumerable<Obj> WelcomePackSlot(string slot, float x, float y)
	{
		yield return O(slot, W("UIContainer", x, y, 80, 100));
		yield return O(slot + "/Icon", W("UILabel", 10, 0, 60, 60));
		yield return O(slot + "/MemberOnlyIcon", Hidden("UILabel", 60, 0, 20, 20));
		yield return O(slot + "/Quantity", W("UILabel", 10, 65, 60, 25), C("UIItemInspector"));
	}

	// The welcome pack (UIWelcomePack): the backgrounds (drawn under the rest) and level header, and the three layouts (level 1, 4 items, 5 items) of slots.
	static IEnumerable<Obj> WelcomePackMenu()
	{
		const string m = "GlobalHud/HUD/WelcomePackMenu", p = m + "/";
		var layouts = new[] { new { Name = "LayoutLevel1", Slots = 3 }, new { Name = "Layout4", Slots = 4 }, new { Name = "Layout5", Slots = 5 } };
		Func<string, int, string[]> slots = (layout, n) => Enumerable.Range(1, n).Select(i => "@" + p + layout + "/Item" + i).ToArray();
		yield return O(m, MenuRoot(150, 120, 500, 320), C("UIWelcomePack", "LevelHeader", "@" + p + "LevelHeader", "Level1Background", "@" + p + "Level1Background",
			"Layout3Background", "@" + p + "Layout3Background", "Layout5Background", "@" + p + "Layout5Background",
			"LayoutLevel1Contianer", "@" + p + "LayoutLevel1", "Layout4Contianer", "@" + p + "Layout4", "Layout5Contianer", "@" + p + "Layout5",
			"LayoutLevel1Items", slots("LayoutLevel1", 3), "Layout4Items", slots("Layout4", 4), "Layout5Items", slots("Layout5", 5)));
		foreach (string background in new[] { "Level1Background", "Layout3Background", "Layout5Background" })
			yield return O(p + background, W("UILabel", 0, 0, 500, 320, "Depth", 2));
		yield return O(p + "LevelHeader", W("UILabel", 20, 10, 300, 35));
		foreach (var layout in layouts)
		{
			yield return O(p + layout.Name, W("UIContainer", 20, 80, 460, 110));
			for (int i = 1; i <= layout.Slots; i++)
				foreach (Obj o in WelcomePackSlot(p + layout.Name + "/Item" + i, 90 * (i - 1), 0)) yield return o;
		}
		yield return O(p + "CloseButton", Button(190, 270, 120, 35, "OK", "QuitMenu", "WelcomePackMenu"));
	}

	// The loyalty calendar (LoyaltyMenu): the background (copied from the downloaded background's label), the description, the
	// glow over today's item and the seven days (LoyaltyDayInfo: background, category, check mark, item with its inspector, time).
	static IEnumerable<Obj> LoyaltyCalendar()
	{
		const string m = "GlobalHud/HUD/LoyaltyMenu", p = m + "/";
		// the backgrounds by tribe (LoyaltyMenu.SetBackground; index 2 is the default)
		yield return O(m, MenuRoot(100, 100, 600, 360), C("LoyaltyMenu", "BackgroundPrefabName", Enumerable.Repeat(LoyaltyBackground, 3).ToList(),
			"DayInfoList", Enumerable.Range(1, 7).Select(i => "@" + p + "Day" + i).ToArray()));
		yield return O(p + "Background", W("UILabel", 0, 0, 600, 360));
		yield return O(p + "Description", W("UILabel", 20, 290, 420, 50));
		for (int i = 1; i <= 7; i++)
		{
			string day = p + "Day" + i;
			yield return O(day, W("UIContainer", 20 + 80 * (i - 1), 60, 80, 200), C("LoyaltyDayInfo"));
			yield return O(day + "/Background", Hidden("UILabel", 0, 0, 80, 200));
			yield return O(day + "/Category", W("UILabel", 5, 5, 70, 40));
			yield return O(day + "/Item", W("UILabel", 8, 60, 64, 64), C("UIItemInspector"));
			yield return O(day + "/CheckMark", Hidden("UILabel", 40, 100, 20, 20));
			yield return O(day + "/Time", W("UILabel", 5, 150, 70, 30));
		}
		yield return O(p + "ItemLootedGlow", Hidden("UILabel", 0, 0, 80, 80));
		yield return O(p + "CloseButton", Button(460, 300, 120, 35, "OK", "QuitMenu", "LoyaltyMenu"));
	}

	// The welcome pack's display (UISpecialDisplayBase, parented under the SpecialItemDisplay menu by UISpecialItemDisplay): the pack's
	// icon and name, its Open button (OpenSpecialItem with the pack's item id, as NotificationProxy shows it) and its exit button.
	static GameObject SpecialDisplayWelcomePack()
	{
		const string d = "SpecialDisplayWelcomePack";
		return Tree(d, O(d, W("UIContainer", 250, 150, 300, 260)),
			O(d + "/ItemIcon", W("UILabel", 110, 30, 80, 80)),
			O(d + "/ItemName", W("UILabel", 20, 120, 260, 30, "Content", new GUIContent("A welcome pack for you!"))),
			O(d + "/OpenButton", Button(90, 190, 120, 40, "Open", "OpenSpecialItem", "1740489182")),
			O(d + "/ExitButton", W("UIExitButton", 270, 5, 25, 25, "MessageOnClick", "QuitMenu", "SendToHudWindow", true, "Content", new GUIContent("X"))),
			O(d, C("UISpecialDisplayBase")));
	}

	static void AddDelayedBundles()
	{
		// the welcome pack (an empty item prefab, main asset of www/Bundles.vgmt/welcomePack01) and its display
		Player.AddResource("VirtualGoods/welcomePack01", Player.CreatePrefab("welcomePack01", go => { }));
		Player.AddResource("HUD/SpecialDisplayWelcomePack", SpecialDisplayWelcomePack());
		// the main asset of the item bundle www/Bundles.vgmt/PET_SparkbugEgg, the seed's pet egg (an empty item prefab)
		Player.AddResource("VirtualGoods/PET_SparkbugEgg", Player.CreatePrefab("PET_SparkbugEgg", go => { }));
		// the loyalty calendar's background: a label whose background LoyaltyMenu copies (blank art)
		Player.AddResource("HUD/" + LoyaltyBackground, Tree(LoyaltyBackground, O(LoyaltyBackground, W("UILabel", 0, 0, 600, 360, "Content", new GUIContent(new Texture2D(600, 360))))));
		// a pet egg ready to hatch (UIReadyDelayedItemNotification): its category container, whose button opens the egg
		const string r = "ReadyDelayedItemNotificationMenu";
		// (the script after its parts: a prefab's parts take their values in the order listed)
		Player.AddResource("HUD/" + r, Tree(r, O(r, W("UIContainer", 200, 150, 400, 240)),
			O(r + "/PetEgg", W("UIContainer", 0, 0, 400, 240)),
			O(r + "/PetEgg/Text", W("UILabel", 20, 30, 360, 80, "Content", new GUIContent("Your egg is ready to hatch!"))),
			O(r + "/PetEgg/HatchButton", Button(140, 160, 120, 40, "Hatch", "OpenItem")),
			O(r, C("UIReadyDelayedItemNotification", "NotificationContainers", new[] { "@" + r + "/PetEgg" }))));
		// the closing message (NotificationProxy.AccumulateClosingMessage): its text only, as no script reads it
		const string c = "ClosingNotificationMenu";
		Player.AddResource("HUD/" + c, Tree(c, O(c, W("UIContainer", 200, 150, 400, 240)),
			O(c + "/Text", W("UILabel", 20, 30, 360, 150, "Content", new GUIContent("The game is closing.")))));
	}

	static void AddDelayedMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		AddDelayedBundles();
		// the special display's menu, which holds the downloaded display of the item
		scenes[scene] = scenes[scene].Concat(new[] { O("GlobalHud/HUD/SpecialItemDisplay", MenuRoot(0, 0, 800, 600)) })
			.Concat(WelcomePackMenu()).Concat(LoyaltyCalendar()).ToArray();
	}
}
