// The start: the travel menus that the HUD opens by name (hidden children of the HUD): the world map
// (UIWorldMap, opened by the map button) with its tribe tabs and portal points, and the shard picker
// (UIServerShard) with the row prefab it fills for each room of the level, and the Monkey Blast game's HUD.
using System.Collections.Generic;
using System.Linq;
using A2m.Server;
using UnityEngine;

static partial class Host
{
	// The tribe tabs of the world map: the tribe values (tab index) of the world graph's levels (its Crossroads read as GuardianKnight),
	// and the dream tab (Unknown).
	static readonly TribeType[] MapTabs = { TribeType.GuardianKnight, TribeType.Wild, TribeType.Unknown };

	// A portal point of the map: from a level's portal (level id, portal goId) to the level it leads to, its button named as the level.
	static readonly object[][] MapPoints =
	{
		new object[] { TribeType.GuardianKnight, 1, 2, 42, "Crossroads Trail", 60f, 120f }, new object[] { TribeType.GuardianKnight, 2, 1, 20, "Town Square", 260f, 120f },
		new object[] { TribeType.GuardianKnight, 2, 4, 25, "Treehouse", 260f, 200f }, new object[] { TribeType.GuardianKnight, 2, 3, 21, "Wild Trail", 260f, 280f },
		new object[] { TribeType.Wild, 3, 2, 20, "Crossroads Trail", 60f, 120f },
	};

	// An array indexed by tribe value, filled at the tabs' indices.
	static object[] ByTribe(System.Func<TribeType, object> at)
	{
		object[] all = new object[(int)TribeType.Count];
		foreach (TribeType t in MapTabs) all[(int)t] = at(t);
		return all;
	}

	static IEnumerable<Obj> WorldMapMenu()
	{
		const string p = "GlobalHud/HUD/WorldMap/";
		yield return O(p.TrimEnd('/'), MenuRoot(50, 40, 700, 520), C("UIWorldMap", "PortalTextures", new[] { new Texture2D(120, 30), new Texture2D(120, 30) },
			"TabButton", ByTribe(t => "@" + p + "Tab" + (int)t), "TribePortalContainer", ByTribe(t => "@" + p + "Portals" + (int)t),
			"TribeRegionButton", new object[(int)TribeType.Count], "TribeCloudLabel", new object[(int)TribeType.Count], "TribePathPosition", new Vector2[(int)TribeType.Count]));
		// the map's pictures and layers lie over the whole window and leave the clicks to the buttons
		foreach (string label in new[] { "Background", "PathTexture", "LegendImage" }) yield return O(p + label, W("UILabel", 0, 0, 700, 520, "TriggerTooltip", false));
		foreach (string container in new[] { "TribeClouds", "TribeRegions", "MapIndicators" }) yield return O(p + container, W("UIContainer", 0, 0, 700, 520, "TriggerTooltip", false));
		yield return O(p + "BecomeMember", Button(20, 470, 160, 30, "Become a member", "", ""), C("UIButton", "Display", false));
		yield return O(p + "FastTravelIcon", W("UIButton", 190, 470, 30, 30));
		yield return O(p + "CloseButton", Button(620, 470, 60, 30, "Close", "QuitMenu", "WorldMap"));
		string[] names = { "Crossroads", "Wild", "Dream" };
		for (int i = 0; i < MapTabs.Length; i++)
		{
			int tribe = (int)MapTabs[i];
			yield return O(p + "Tab" + tribe, Button(20 + 110 * i, 10, 100, 30, names[i], "ChangeTab", tribe.ToString()));
			yield return O(p + "Portals" + tribe, W("UIContainer", 0, 50, 700, 400));
		}
		// a point sits four levels under the map (Portals/Region/Path/point), where it looks for the map
		for (int i = 0; i < MapPoints.Length; i++)
		{
			object[] m = MapPoints[i];
			string point = p + "Portals" + (int)(TribeType)m[0] + "/Region/Path/Point" + i;
			yield return O(p + "Portals" + (int)(TribeType)m[0] + "/Region", W("UIContainer", 0, 0, 700, 400));
			yield return O(p + "Portals" + (int)(TribeType)m[0] + "/Region/Path", W("UIContainer", 0, 0, 700, 400));
			// the point's container holds its button only (the button is centred on PortalButtonPosition, in the container)
			yield return O(point, W("WorldMapPortalPointInfo", (float)m[5] - 60, (float)m[6] - 15, 120, 30, "LevelID", m[1], "ToLevelID", m[2], "PortalID", m[3], "PortalButtonPosition", new Vector2(60f, 15f)));
			yield return O(point + "/PortalButton", Button(0, 0, 120, 30, (string)m[4], "PortalPointClicked"));
		}
	}

	// The shard picker: its list, the sort buttons (each keeps its order in MessageDataOnDoubleClick), the scroll parts, confirm and the error lines.
	static IEnumerable<Obj> ServerShardMenu()
	{
		const string p = "GlobalHud/HUD/ServerShard/";
		// a row: its labels over the row's button, which takes the row's clicks (the labels show no tooltip of their own)
		GameObject row = Tree("ShardInfos", O("ShardInfos", W("UIContainer", 0, 0, 440, 30)), O("ShardInfos/ShardInfos01", W("UILabel", 30, 0, 200, 30, "TriggerTooltip", false)),
			O("ShardInfos/ShardInfos02", W("UILabel", 230, 0, 70, 30, "TriggerTooltip", false)), O("ShardInfos/ShardInfos03", W("UILabel", 300, 0, 70, 30, "TriggerTooltip", false)),
			O("ShardInfos/ShardInfos04", W("UILabel", 370, 0, 70, 30, "TriggerTooltip", false)),
			O("ShardInfos/ShardSelection05", Button(0, 0, 440, 30, "", "ShardSelection")));
		yield return O(p.TrimEnd('/'), MenuRoot(150, 100, 500, 400), C("UIServerShard", "ShardInfosPrefab", row));
		yield return O(p + "Title", W("UILabel", 10, 10, 480, 30, "Content", new GUIContent("Rooms of this level")));
		string[] sorts = { "18_NameOrder", "name", "Room", "19_CountOrder", "count", "Players", "20_FriendOrder", "friend", "Friends", "21_GroupOrder", "group", "Group" };
		for (int i = 0; i < sorts.Length; i += 3)
		{
			float x = new[] { 30f, 230f, 300f, 370f }[i / 3];
			yield return O(p + sorts[i], Button(x, 50, i == 0 ? 200 : 70, 30, sorts[i + 2], "ChangeOrder", sorts[i + 1]), C("UIButton", "MessageDataOnDoubleClick", "1"));
		}
		yield return O(p + "15_ShardList", W("UIScrollBarsViewedContainer", 30, 85, 440, 240));
		yield return O(p + "16_UpSB", W("UIButton", 475, 85, 20, 20));
		yield return O(p + "14_DownSB", W("UIButton", 475, 305, 20, 20));
		yield return O(p + "17_VerticalSB", W("UIScrollbar", 475, 105, 20, 200));
		yield return O(p + "22_ErrorMessage", W("UILabel", 30, 85, 440, 30, "Content", new GUIContent("No room is open."), "Display", false));
		yield return O(p + "23_ErrorMessage02", W("UILabel", 30, 85, 440, 30, "Content", new GUIContent("Only the rooms of a trail can be picked."), "Display", false));
		yield return O(p + "4_Confirm", Button(300, 350, 90, 35, "Travel", "Travel"), C("UIButton", "Display", false));
		yield return O(p + "CancelButton", Button(400, 350, 90, 35, "Cancel", "QuitMenu", "ServerShard"));
	}

	// The Monkey Blast game's HUD (MonkeyBlastHUDWindow): the distance and best distance, the power and jetpack meters, the prompts, the
	// quit buttons and their confirmation, the plays left, the game over window (the run's tally: distance, best, stars, bananas, xp)
	// and the window to buy more plays (with its way to membership, the limited-play popup).
	static IEnumerable<Obj> MonkeyBlastHudMenu()
	{
		const string p = "GlobalHud/HUD/MonkeyBlastHud/";
		Texture2D[] blanks = { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
		yield return O(p.TrimEnd('/'), MenuRoot(0, 0, 800, 600), C("MonkeyBlastHUDWindow", "StarsTextures", blanks, "GameOverFlyAgainButtonStates", blanks));
		yield return O(p + "ScoreArea", W("UIContainer", 10, 10, 300, 60));
		yield return O(p + "ScoreArea/CurrentScoreCaption", W("UILabel", 0, 0, 100, 30, "Content", new GUIContent("Distance")));
		yield return O(p + "ScoreArea/CurrentScoreLabel", W("UILabel", 100, 0, 200, 30));
		yield return O(p + "ScoreArea/BestScoreCaption", W("UILabel", 0, 30, 100, 30, "Content", new GUIContent("Best")));
		yield return O(p + "ScoreArea/BestScoreLabel", W("UILabel", 100, 30, 200, 30));
		yield return O(p + "PowerMeter", W("UIContainer", 20, 200, 30, 200));
		yield return O(p + "PowerMeter/Bar", W("UILabel", 0, 0, 30, 200));
		yield return O(p + "JetpackMeter", W("UILabel", 330, 20, 140, 20));
		yield return O(p + "FuelMeter", W("UILabel", 320, 15, 160, 30), C("UIAnimation"));
		yield return O(p + "InstructionsWindow", W("UIContainer", 200, 150, 400, 300));
		yield return O(p + "InstructionsWindow/Text", W("UILabel", 10, 10, 380, 280, "Content", new GUIContent("Space: jump in the cannon, hold to power up, release to fire; Space in the air: jetpack")));
		yield return O(p + "SpaceBar", W("UILabel", 300, 520, 200, 30, "Content", new GUIContent("Press Space")));
		yield return O(p + "ArrowKeys", W("UILabel", 300, 490, 200, 30, "Content", new GUIContent("Arrows: aim the cannon")));
		yield return O(p + "BottomRightButtons", W("UIContainer", 600, 540, 190, 50));
		yield return O(p + "BottomRightButtons/InstructionsButton", Button(0, 0, 90, 40, "Help", ""));
		yield return O(p + "BottomRightButtons/QuitButton", Button(100, 0, 90, 40, "Quit", "DisplayQuitMonkeyBlastConfirmStr", "true"));
		yield return O(p + "ConfirmQuit", W("UIContainer", 250, 200, 300, 150));
		yield return O(p + "ConfirmQuit/Yes", Button(20, 90, 120, 40, "Back to town", "QuitMonkeyBlast", "LV_CRS_townsquare01"));
		yield return O(p + "ConfirmQuit/No", Button(160, 90, 120, 40, "Stay", "DisplayQuitMonkeyBlastConfirmStr", "false"));
		yield return O(p + "HighScoreNotification", W("UILabel", 250, 80, 300, 40, "Content", new GUIContent("New best distance!")), C("UIAnimation"));
		yield return O(p + "PlaysLeftContainer", W("UIContainer", 600, 10, 190, 60));
		yield return O(p + "PlaysLeftContainer/PlaysLeft", W("UILabel", 0, 0, 190, 30));
		yield return O(p + "PlaysLeftContainer/TimeTillReset", W("UILabel", 0, 30, 190, 30));
		const string g = p + "GameOver/Window/";
		yield return O(p + "GameOver", W("UIContainer", 200, 100, 400, 400));
		yield return O(g.TrimEnd('/'), W("UIContainer", 0, 0, 400, 400));
		string[] rows = { "Distance", "CurrentHighScore", "NewHighScore", "StarsBox", "Bananas", "Xp", "PlaysRemaining" };
		string[] captions = { "Distance", "Best distance", "", "Stars", "Bananas", "Experience", "Plays left" };
		for (int i = 0; i < rows.Length; i++)
		{
			yield return O(g + rows[i] + "Caption", W("UILabel", 20, 20 + 40 * i, 160, 30, "Content", new GUIContent(captions[i])));
			yield return O(g + rows[i], W("UILabel", 200, 20 + 40 * i, 180, 30));
		}
		yield return O(g + "PlayAgain", Button(20, 340, 170, 40, "Fly again", "CloseGameOver", "true"));
		yield return O(g + "Quit", Button(210, 340, 170, 40, "Back to town", "QuitMonkeyBlast", "LV_CRS_townsquare01"));
		const string b = p + "BuyMoreGameTokensContainer/Window/";
		yield return O(p + "BuyMoreGameTokensContainer", W("UIContainer", 250, 150, 300, 200));
		yield return O(b.TrimEnd('/'), W("UIContainer", 0, 0, 300, 200));
		yield return O(b + "BuyTokens", W("UILabel", 20, 140, 120, 40), Button(20, 140, 120, 40, "Buy plays", "ConfirmBuyTokens"));
		yield return O(b + "NotEnoughBananasInfo", W("UILabel", 20, 20, 260, 60));
		yield return O(b + "BecomeMemberButton", Button(20, 90, 260, 40, "Become a member", "ShowMembershipUpsell"));
		yield return O(b + "BananaIcon", W("UILabel", 160, 140, 40, 40));
	}

	static void AddTravelMenus(string scene, Dictionary<string, Obj[]> scenes)
	{
		scenes[scene] = scenes[scene].Concat(new[]
		{
			// the world map's tab textures (HUDWindow.WorldMapTexture/WorldPathTexture, by tribe value: blank placeholders)
			O("GlobalHud/HUD", C("HUDWindow", "WorldMapTexture", ByTribe(t => new Texture2D(700, 400)), "WorldPathTexture", ByTribe(t => new Texture2D(700, 400)))),
			// where a portal leads (PortalController shows it while the player stands in the portal): its label over the plain or the premium
			// background, the buy button and the key a premium portal asks for (its container, backgrounds and label leave the clicks to the
			// controls under them, as the pet arena's Battle! button under the way home)
			O("GlobalHud/HUD", C("HUDWindow", "PortalInfosContainer", "@GlobalHud/HUD/PortalInfos", "PICDefaultKeyPos", new Vector2(10f, 30f), "PICDefaultKeyScale", new Vector2(30f, 30f))),
			O("GlobalHud/HUD/PortalInfos", W("UIContainer", 300, 200, 200, 70, "Display", false, "TriggerTooltip", false)),
			O("GlobalHud/HUD/PortalInfos/PortalInfosBackground", W("UILabel", 0, 0, 200, 40, "TriggerTooltip", false)),
			O("GlobalHud/HUD/PortalInfos/PortalInfosBackgroundPremium", W("UILabel", 0, 0, 200, 70, "Display", false, "TriggerTooltip", false)),
			O("GlobalHud/HUD/PortalInfos/PortalInfosLabel", W("UILabel", 0, 0, 200, 40, "TriggerTooltip", false)),
			O("GlobalHud/HUD/PortalInfos/PortalInfosKeyPremium", W("UILabel", 10, 30, 30, 30, "Display", false), C("UIItemInspector")),
			O("GlobalHud/HUD/PortalInfos/InstantBuyButton", Button(50, 40, 140, 25, "", "", ""), C("UIButton", "Display", false)),
			// the rooms of the level: the shard picker's button beside the map
			O("GlobalHud/HUD/ServerShardButton", Button(600, 50, 70, 30, "Rooms", "OpenMenu", "ServerShard")),
		}).Concat(WorldMapMenu()).Concat(ServerShardMenu()).Concat(MonkeyBlastHudMenu()).ToArray();
	}
}
