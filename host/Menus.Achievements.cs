// The start: the achievement, medal and leaderboard menus that the HUD opens by name (hidden children of the HUD, the
// objects and inspector values their scripts find). No art: blank placeholders.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	/// <summary>
	/// Each call makes a new 1x1 texture, so no two fields that take a placeholder ever share one
	/// instance.
	/// </summary>
	static Texture2D Blank() { return new Texture2D(1, 1); }
	/// <summary>
	/// Gives n separate blanks, for example three for BlankList(3) and an empty list for zero; a
	/// negative n throws, because Enumerable.Range rejects a negative count.
	/// </summary>
	static List<Texture2D> BlankList(int n) { return Enumerable.Range(0, n).Select(i => Blank()).ToList(); }
	/// <summary>
	/// Pairs a fresh active icon with a fresh inactive icon; the icons, plaques, the progress meter
	/// and the medal case background below all take their own copy.
	/// </summary>
	static Comp IconStatus() { return C("AchievementIconStatus", "IconActive", Blank(), "IconInActive", Blank()); }

	// A list with its vertical scrollbar (the scroll view "ScrollViewList" and "VerticalScrollBar" that the lists find by name).
	// The bar runs from 0 at the top (a vertical bar draws MaxValue at its top) to 100 at the bottom, the percentage the lists read.
	static IEnumerable<Obj> ScrollList(string parent, float x, float y, float w, float h)
	{
		// The view fills x, y, w, h in its parent's frame, and the bar sits at x + w with a width
		// of 12. ScrollList(cat, 0, 0, 155, 420) gives a view of 155x420 at 0,0 and a bar from 155
		// to 167, inside the category container's width of 170.
		yield return O(parent + "/ScrollViewList", W("UIScrollBarsViewedContainer", x, y, w, h));
		// The bar's ScrollViewObject path is the same string as the view's path yielded just
		// above, so both must change together. Because this is an iterator, nothing is produced
		// until a caller's foreach runs it.
		yield return O(parent + "/VerticalScrollBar", W("UIScrollbar", x + w, y, 12, h, "Orientation", "Vertical", "ScrollViewObject", "@" + parent + "/ScrollViewList",
			"MinValue", 100f, "BackgroundStyleTexture2D", Blank()), C("UITransitionHandler"));
	}

	// The achievement window (UIAchievement): medal points, the category buttons (UIAchievementCategory, cloned from its
	// AchievementCategoryButton) and the achievement rows (UIAchievementDescriptionsWindow, cloned from its
	// AchievementDescriptionTemplate: title, text, icon, points, progress meter, reward and the conditions it expands to).
	static IEnumerable<Obj> AchievementWindow()
	{
		// These constants build the object paths and the "@" paths in the field values alike. The
		// row template sits under the descriptions window, so each of its parts has a path like
		// ".../AchievementDescriptionsWindow/AchievementDescriptionTemplate/Points".
		const string p = "GlobalHud/HUD/AchievementWindow", cat = p + "/Categories", list = p + "/AchievementDescriptionsWindow", row = list + "/AchievementDescriptionTemplate";
		// The window takes the box 80,40 at 640x520. Its UIAchievement component gets no values;
		// its parts below are found by their paths.
		yield return O(p, MenuRoot(80, 40, 640, 520), C("UIAchievement"));
		yield return O(p + "/Title", W("UILabel", 10, 5, 300, 30, "Content", new GUIContent("Achievements")));
		// The score label and the completed-count label keep their names as they stand, digit
		// prefix included, and start with no content.
		yield return O(p + "/3_HeroScore", W("UILabel", 320, 5, 200, 30));
		yield return O(p + "/4_DeltaOfCompletedAchs", W("UILabel", 520, 5, 30, 30));
		// Sits at y 480, so it ends at 510, inside the window's height of 520. It sends
		// ShowDisplayCase, which the medal case's back button answers with
		// DisplayAchievementWindow.
		yield return O(p + "/ShowCaseButton", Button(10, 480, 150, 30, "Medal case", "ShowDisplayCase"));
		// The argument is the same name as the last segment of this menu's root path.
		yield return O(p + "/CloseButton", Button(600, 5, 30, 30, "X", "QuitMenu", "AchievementWindow"));
		// The category script's AchievementDescriptionWindow field names the descriptions
		// container that is yielded further down, not the category container itself.
		yield return O(cat, W("UIContainer", 10, 45, 170, 420), C("UIAchievementCategory", "AchievementDescriptionWindow", "@" + list));
		// A 155-wide view plus the 12-wide bar takes 167 of the container's 170.
		foreach (Obj o in ScrollList(cat, 0, 0, 155, 420)) yield return o;
		// The button template lives inside the scroll view. Its width of 150 fits within the
		// view's 155.
		yield return O(cat + "/ScrollViewList/AchievementCategoryButton", W("UIContainer", 0, 0, 150, 30));
		// The click area starts at x 30, leaving the first 30 points for the status icon. Its
		// message string is sent exactly as spelled here.
		yield return O(cat + "/ScrollViewList/AchievementCategoryButton/Button", Button(30, 0, 120, 30, "", "GetAchivementDataForCategory"));
		yield return O(cat + "/ScrollViewList/AchievementCategoryButton/Icon", W("UILabel", 0, 0, 30, 30), IconStatus());
		// x 190 is the category container's 10 + 170 plus a gap of 10. Its width of 440 ends at
		// 630, inside the window's 640.
		yield return O(list, W("UIContainer", 190, 45, 440, 420), C("UIAchievementDescriptionsWindow"));
		// A 420-wide view plus the 12-wide bar takes 432 of the 440.
		foreach (Obj o in ScrollList(list, 0, 0, 420, 420)) yield return o;
		// The row template is 415x90, and every field of its description script names one of the
		// children yielded below. AchievementReward points at "/Reward", and the three backgrounds
		// each hold separate normal and expanded blanks.
		yield return O(row, W("UIContainer", 0, 0, 415, 90), C("UITransitionHandler"), C("UIAchievementDescription", "Background", "@" + row + "/Background", "Description", "@" + row + "/Description",
			"AchievementIcon", "@" + row + "/AchievementIcon", "Points", "@" + row + "/Points", "ExpandConditionsButton", "@" + row + "/ExpandConditionsButton",
			"ConditionsContainer", "@" + row + "/ConditionsContainer", "ConditionsTemplate", "@" + row + "/ConditionsTemplate", "ProgressMeter", "@" + row + "/ProgressMeter",
			"AchievementReward", "@" + row + "/Reward", "ConditionsBackground", BlankList(3),
			"AchievementBackgrounds", Enumerable.Range(0, 3).Select(i => new AchievementBackgroundTexture { NormalTexture = Blank(), ExpandedTexture = Blank() }).ToList()));
		// Background and Description are stacked at y 0 and 25, right of the icon, which is 50
		// wide at x 5.
		yield return O(row + "/Background", W("UILabel", 60, 0, 250, 25));
		yield return O(row + "/Description", W("UILabel", 60, 25, 250, 25));
		yield return O(row + "/AchievementIcon", W("UILabel", 5, 5, 50, 50), IconStatus());
		// The column at x 320 is shared by the points (y 0), the progress meter (y 30) and the
		// reward (y 55).
		yield return O(row + "/Points", W("UILabel", 320, 0, 90, 25));
		// At y 65 with a height of 20, the button ends at 85, inside the row's height of 90. It
		// carries its own transition handler apart from the row's.
		yield return O(row + "/ExpandConditionsButton", Button(60, 65, 100, 20, "Conditions", "ShowConditions"), C("UITransitionHandler"));
		// Starts at the row's bottom edge (y 90) with zero height, as does its background below.
		yield return O(row + "/ConditionsContainer", W("UIContainer", 60, 90, 250, 0));
		yield return O(row + "/ConditionsContainer/Background", W("UILabel", 0, 0, 250, 0));
		// The template's status script names its four children below and gets two blank status
		// graphics.
		yield return O(row + "/ConditionsTemplate", W("UIContainer", 0, 0, 250, 40), C("UIAchievementConditionStatus", "TopBevelTexture", "@" + row + "/ConditionsTemplate/TopBevel",
			"BottomBevelTexture", "@" + row + "/ConditionsTemplate/BottomBevel", "ConditionText", "@" + row + "/ConditionsTemplate/Text",
			"ConditionStatusCheckBox", "@" + row + "/ConditionsTemplate/CheckBox", "ConditionStatusGraphic", BlankList(2)));
		// The two bevels and the check box all start at the template's origin, 20x20; the text
		// starts at x 25, clear of them.
		foreach (string part in new[] { "TopBevel", "BottomBevel", "CheckBox" }) yield return O(row + "/ConditionsTemplate/" + part, W("UILabel", 0, 0, 20, 20));
		yield return O(row + "/ConditionsTemplate/Text", W("UILabel", 25, 0, 220, 20));
		// MeterBackgrounds points at this meter's own container, the same object that carries the
		// IconStatus pair.
		yield return O(row + "/ProgressMeter", W("UIContainer", 320, 30, 90, 25), IconStatus(), C("UIToasterProgressMeter", "Background", "@" + row + "/ProgressMeter/Background",
			"ProgressMeter", "@" + row + "/ProgressMeter/Meter", "ProgressText", "@" + row + "/ProgressMeter/Text", "MeterBackgrounds", "@" + row + "/ProgressMeter"));
		// The background and the meter share one 66x10 rect, and the text sits under them at y 10.
		yield return O(row + "/ProgressMeter/Background", W("UILabel", 0, 0, 66, 10));
		yield return O(row + "/ProgressMeter/Meter", W("UILabel", 0, 0, 66, 10));
		yield return O(row + "/ProgressMeter/Text", W("UILabel", 0, 10, 90, 15));
		// At y 55 with a height of 30, the reward ends at 85, inside the row's 90.
		yield return O(row + "/Reward", W("UIContainer", 320, 55, 90, 30), C("UIAchievementReward", "BananaReward", "@" + row + "/Reward/Bananas", "ItemRewardIcon", "@" + row + "/Reward/ItemIcon",
			"ItemRewardQuantity", "@" + row + "/Reward/ItemQuantity", "XpReward", "@" + row + "/Reward/Xp", "Description", "@" + row + "/Reward/Description"));
		// The four reward parts all start at the container's origin, 25x25. The description, at x
		// 30 with a width of 60, ends at 90, the container's width.
		foreach (string part in new[] { "Bananas", "ItemIcon", "ItemQuantity", "Xp" }) yield return O(row + "/Reward/" + part, W("UILabel", 0, 0, 25, 25));
		yield return O(row + "/Reward/Description", W("UILabel", 30, 0, 60, 25));
	}

	// The medal case (UIAchievementShowCase): a grid of medals (UIAchievementShowCaseGrid, rows of six cloned from its
	// AchievementRowTemplate, each medal's icon, plaque, dark circle and name), the back and exit buttons.
	static IEnumerable<Obj> AchievementShowCase()
	{
		// The row template sits under the grid, so medal paths read
		// ".../Grid/AchievementRowTemplate/3_AchievementIcon".
		const string p = "GlobalHud/HUD/AchievementShowCase", grid = p + "/Grid", medalRow = grid + "/AchievementRowTemplate";
		// BackgroundLabel and BackgroundTextureToggle both name the same Background object.
		yield return O(p, MenuRoot(80, 40, 640, 520), C("UIAchievementShowCase", "AchievementShowCaseGrid", "@" + grid, "BackButton", "@" + p + "/BackButton", "ExitButton", "@" + p + "/ExitButton",
			"PlayerIconSnapShot", "@" + p + "/PlayerIconSnapShot", "SnapShotBackground", "@" + p + "/SnapShotBackground", "BackgroundLabel", "@" + p + "/Background",
			"HeroScoreLabel", "@" + p + "/HeroScore", "CharacterNameLabel", "@" + p + "/CharacterName", "TitleLabel", "@" + p + "/Title", "PlayerLevelLabel", "@" + p + "/PlayerLevel",
			"BackgroundTextureToggle", "@" + p + "/Background"));
		// Fills the whole window at depth 5 and carries its own active/inactive texture pair.
		yield return O(p + "/Background", W("UILabel", 0, 0, 640, 520, "Depth", 5), IconStatus());
		// The snapshot's background and the UITexture share the same 60x60 rect at 10,10.
		yield return O(p + "/SnapShotBackground", W("UILabel", 10, 10, 60, 60));
		yield return O(p + "/PlayerIconSnapShot", W("UITexture", 10, 10, 60, 60));
		yield return O(p + "/CharacterName", W("UILabel", 80, 10, 200, 25));
		yield return O(p + "/Title", W("UILabel", 80, 35, 200, 25));
		yield return O(p + "/PlayerLevel", W("UILabel", 290, 10, 60, 25));
		yield return O(p + "/HeroScore", W("UILabel", 360, 10, 200, 25));
		yield return O(p + "/BackButton", Button(10, 480, 150, 30, "Achievements", "DisplayAchievementWindow"));
		// Unlike the achievement window's close button, this one sends QuitMenu with no menu name.
		yield return O(p + "/ExitButton", Button(600, 10, 30, 30, "X", "QuitMenu"));
		// The grid spans y 80 to 470, which ends just above the back button at 480.
		yield return O(grid, W("UIContainer", 10, 80, 620, 390), C("UIAchievementShowCaseGrid"));
		// A 600-wide view plus the 12-wide bar takes 612 of the grid's 620.
		foreach (Obj o in ScrollList(grid, 0, 0, 600, 390)) yield return o;
		yield return O(medalRow, W("UIContainer", 0, 0, 600, 95));
		// There are six medals, 100 apart and 95 wide: medal 5 starts at 500 and ends at 595,
		// inside the row's 600.
		for (int i = 0; i < 6; i++)
		{
			// Names carry the index first, from "0_AchievementIcon" to "5_AchievementIcon".
			string medal = medalRow + "/" + i + "_AchievementIcon";
			yield return O(medal, W("UIContainer", 100 * i, 0, 95, 95));
			// The icon and the dark circle below share the rect 20,5 at 55x55.
			yield return O(medal + "/Icon", W("UILabel", 20, 5, 55, 55), IconStatus());
			// The plaque spans y 60 to 95, and the name at y 65 lies over it.
			yield return O(medal + "/Plaque", W("UILabel", 0, 60, 95, 35), IconStatus());
			yield return O(medal + "/DarkCircle", W("UILabel", 20, 5, 55, 55));
			yield return O(medal + "/Name", W("UILabel", 0, 65, 95, 25));
		}
	}

	// The medal completed notice (UIAchievementCompleteNotification): the medal's icon and title, shown in turn.
	static IEnumerable<Obj> AchievementCompleteNotification()
	{
		const string p = "GlobalHud/HUD/AchievementCompleteNotification", n = p + "/Notification";
		// ParentContainer names this root itself. TransitionHandler names the Notification
		// container, which carries the UITransitionHandler.
		yield return O(p, MenuRoot(250, 200, 300, 120), C("UIAchievementCompleteNotification", "ParentContainer", "@" + p, "NotificationContainer", "@" + n, "IconLabel", "@" + n + "/Icon",
			"TitleLabel", "@" + n + "/Title", "TitleShadowLabel", "@" + n + "/TitleShadow", "AchievementCompletedLabel", "@" + n + "/Completed", "BackgroundSparklesLabel", "@" + p + "/Sparkles",
			"TransitionHandler", "@" + n));
		// The sparkles cover the whole 300x120 at depth 5.
		yield return O(p + "/Sparkles", W("UILabel", 0, 0, 300, 120, "Depth", 5));
		yield return O(n, W("UIContainer", 0, 0, 300, 120), C("UITransitionHandler"));
		yield return O(n + "/Icon", W("UILabel", 10, 30, 60, 60));
		// Offset one point right and down from the title at 80,30, at depth 2.
		yield return O(n + "/TitleShadow", W("UILabel", 81, 31, 210, 30, "Depth", 2));
		yield return O(n + "/Title", W("UILabel", 80, 30, 210, 30));
		yield return O(n + "/Completed", W("UILabel", 80, 70, 210, 30));
	}

	// The badge completed popup (BadgeCompletedPopup): the tribe's badge, its damage and resistance bonuses.
	static IEnumerable<Obj> BadgeCompletedPopup()
	{
		const string p = "GlobalHud/HUD/BadgeCompletedPopup";
		// The count of TribeType values sizes both arrays below, so every tribe value gets one
		// background and one icon set. One more enum value grows both arrays.
		int tribes = System.Enum.GetValues(typeof(A2m.Server.TribeType)).Length;
		// Each tribe's BadgeIcons holds ten blank icons.
		yield return O(p, MenuRoot(250, 150, 300, 250), C("BadgeCompletedPopup", "Backgrounds", Enumerable.Range(0, tribes).Select(i => Blank()).ToArray(),
			"CompletedBadges", Enumerable.Range(0, tribes).Select(i => new BadgeCompletedPopup.BadgeIcons { BadgeIconList = Enumerable.Range(0, 10).Select(j => Blank()).ToArray() }).ToList()));
		yield return O(p + "/Title", W("UIText", 10, 10, 280, 30));
		// Centred: 110 + 80 / 2 = 150, half of the popup's width of 300.
		yield return O(p + "/BadgeIcon", W("UILabel", 110, 45, 80, 80));
		string[] rows = { "Damage", "Resistance" };
		// The Damage row sits at y 135 and the Resistance row at 135 + 35 = 170. In each row the
		// icon is at x 10, the text at 45 and the value at 230 (ending at 290).
		for (int i = 0; i < 2; i++)
		{
			yield return O(p + "/" + rows[i] + "Icon", W("UILabel", 10, 135 + 35 * i, 30, 30));
			yield return O(p + "/" + rows[i] + "Text", W("UILabel", 45, 135 + 35 * i, 180, 30));
			yield return O(p + "/" + rows[i] + "Value", W("UILabel", 230, 135 + 35 * i, 60, 30));
		}
		// Spans y 210 to 240, inside the popup's height of 250.
		yield return O(p + "/ExitButton", Button(100, 210, 100, 30, "OK", "ExitButtonClicked"));
	}

	// The leaderboard (UILeaderBoard under LeaderBoard): the games, the time spans (UIButtonGroup), the score plaques cloned from
	// the plaque template (UIPlaque: one UIPlaqueSize a size, each with a portrait, rank and name, level, score, date) that
	// also shows the character's own score.
	static IEnumerable<Obj> LeaderBoard()
	{
		// The plaque template sits under the board, not inside the plaques container. The list box
		// and its scroll parts sit inside the plaques container.
		const string p = "GlobalHud/HUD/LeaderBoard", board = p + "/Board", plaques = board + "/Plaques", listBox = plaques + "/List", plaque = board + "/PlaqueTemplate";
		// This root carries no script; the UILeaderBoard component goes on the board below.
		yield return O(p, MenuRoot(130, 40, 540, 520));
		// DefaultTimeSpan "ALLTIME" is the same string as the name of the last time-span button
		// and the argument it sends.
		yield return O(board, W("UIContainer", 0, 0, 540, 520), C("UILeaderBoard", "PlaquesOuterContainer", "@" + plaques, "PlaqueListContainer", "@" + listBox,
			"PlaqueScrollContainer", "@" + listBox + "/ScrollViewList", "PlaqueListScrollbar", "@" + listBox + "/VerticalScrollBar", "PlaqueTemplate", "@" + plaque,
			"NoScoresMessage", "@" + plaques + "/NoScores", "TimesFilterButtonGroup", "@" + board + "/TimeSpans", "DefaultTimeSpan", "ALLTIME",
			"TopPadding", 45f));   // a timeless (ranked) game's list grows up by 45 into the time spans' place
		yield return O(board + "/Title", W("UILabel", 10, 5, 300, 30, "Content", new GUIContent("Leaderboards")));
		yield return O(board + "/CloseButton", Button(500, 5, 30, 30, "X", "QuitMenu", "LeaderBoard"));
		// The game buttons send OnGameChange with the arguments "1" and "2" exactly as given.
		yield return O(board + "/PetMastersButton", Button(10, 40, 120, 30, "Pet Masters", "OnGameChange", "1"));
		yield return O(board + "/MonkeyBlastButton", Button(140, 40, 120, 30, "Monkey Blast", "OnGameChange", "2"));
		// DefaultSelection names the ALLTIME button, which the loop right after this yields.
		yield return O(board + "/TimeSpans", W("UIButtonGroup", 280, 40, 250, 30, "DefaultSelection", "@" + board + "/TimeSpans/ALLTIME"));
		string[] spans = { "DAY", "WEEK", "ALLTIME" };
		// The buttons are 85 apart and 80 wide, at x 0, 85 and 170, so the last ends at 250, the
		// group's width. Each sends its own name as its argument.
		for (int i = 0; i < 3; i++) yield return O(board + "/TimeSpans/" + spans[i], Button(85 * i, 0, 80, 30, spans[i], "OnTimeSpanChange", spans[i]));
		// The plaques span y 120 to 460, and the plaque template sits below them at y 470.
		yield return O(plaques, W("UIContainer", 10, 120, 520, 340));
		yield return O(plaques + "/NoScores", W("UILabel", 10, 10, 300, 30, "Content", new GUIContent("No scores yet")));
		yield return O(listBox, W("UIContainer", 0, 0, 520, 340));
		// A 500-wide view plus the 12-wide bar takes 512 of the list box's 520.
		foreach (Obj o in ScrollList(listBox, 0, 0, 500, 340)) yield return o;
		// This order sets both the order of the template's Sizes paths and the order in which the
		// size subtrees are yielded.
		SizeLabel[] sizes = { SizeLabel.Small, SizeLabel.Medium, SizeLabel.Large };
		// The template starts hidden. Each Sizes path ends in the enum name, for example
		// ".../PlaqueTemplate/Medium", and must match the subtree paths yielded below.
		yield return O(plaque, W("UIPlaque", 10, 470, 500, 40, "Display", false, "Sizes", sizes.Select(size => "@" + plaque + "/" + size).ToArray(), "CurrentCharacterBackgrounds", BlankList(4),
			"TopRankBackgrounds", BlankList(4), "TopRankHighlightedBackgrounds", BlankList(4), "BottomRankBackground", Blank(), "BottomRankHighlightedBackground", Blank()));
		// Every size gets its own full subtree in the same 500x40 rect, each with its own
		// portrait, rank and name, level, score and date.
		foreach (SizeLabel size in sizes)
		{
			string s = plaque + "/" + size, portrait = s + "/Portrait";
			yield return O(s, W("UIPlaqueSize", 0, 0, 500, 40, "Size", size, "Portrait", "@" + portrait, "RankAndName", "@" + s + "/RankAndName", "Level", "@" + s + "/Level",
				"Score", "@" + s + "/Score", "Date", "@" + s + "/Date"));
			// The portrait's Sizes holds a single path, the child of the same size, and
			// DefaultSize is that size too.
			yield return O(portrait, W("UIPortrait", 0, 0, 40, 40, "Sizes", new[] { "@" + portrait + "/" + size }, "DefaultSize", size));
			yield return O(portrait + "/" + size, W("UIPortraitSize", 0, 0, 40, 40, "Size", size, "CharacterImage", "@" + portrait + "/" + size + "/Image", "TribeIcon", "@" + portrait + "/" + size + "/Tribe",
				"BoneMale", Blank(), "BoneFemale", Blank(), "OutlawMale", Blank(), "OutlawFemale", Blank(), "ShadowMale", Blank(), "ShadowFemale", Blank(), "WildMale", Blank(), "WildFemale", Blank()));
			yield return O(portrait + "/" + size + "/Image", W("UILabel", 0, 0, 40, 40));
			// The 12x12 tribe icon at 28,28 fills the bottom-right corner of the 40x40 portrait.
			yield return O(portrait + "/" + size + "/Tribe", W("UITribeIcon", 28, 28, 12, 12, "BoneIcon", Blank(), "OutlawIcon", Blank(), "ShadowIcon", Blank(), "WildIcon", Blank()));
			// Two columns, x 45 and x 300, each with one line at y 0 and one at y 20.
			yield return O(s + "/RankAndName", W("UIText", 45, 0, 250, 20));
			yield return O(s + "/Level", W("UIText", 45, 20, 100, 20));
			yield return O(s + "/Score", W("UIText", 300, 0, 100, 20));
			yield return O(s + "/Date", W("UIText", 300, 20, 190, 20));
		}
	}

	/// <summary>
	/// Replaces the scene's array with a new one: the scene's existing objects first, then the HUD
	/// component, then the five menus in order. The dictionary indexer throws if the scene key is
	/// absent.
	/// </summary>
	static void AddAchievementMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		// the medal notice shows over the open menus, without taking the player's input
		scenes[scene] = scenes[scene].Concat(new[] { O("GlobalHud/HUD", C("HUDWindow", "AchievementCompleteNotification.InteractionMenuAll", true, "AchievementCompleteNotification.BlockInput", false)) })
			.Concat(AchievementWindow()).Concat(AchievementShowCase()).Concat(AchievementCompleteNotification()).Concat(BadgeCompletedPopup())
			.Concat(LeaderBoard()).ToArray();
	}
}
