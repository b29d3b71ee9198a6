// The start: the friends and party menus that the HUD opens by name: the social notebook (friends,
// party and players nearby, with the actions on the selected one) in its two versions.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	// One row of a notebook's player list (UISocialMonkeyItem): its click button under the name, level and status icon, which leave it the mouse
	// (the parts first: the row's fields name them).
	static GameObject SocialMonkeyRow()
	{
		const string r = "SocialMonkeyItem";
		// The three labels turn TriggerTooltip off. The row's own object comes last, after the
		// children its fields name, and its button covers the full 300x30.
		return Tree(r, O(r + "/Button", W("UIButton", 0, 0, 300, 30)), O(r + "/Name", W("UILabel", 10, 5, 130, 20, "TriggerTooltip", false)),
			O(r + "/Level", W("UILabel", 240, 5, 50, 20, "TriggerTooltip", false)), O(r + "/StatusIcon", W("UILabel", 2, 7, 16, 16, "TriggerTooltip", false)),
			O(r, W("UIContainer", 0, 0, 300, 30), C("UISocialMonkeyItem", "MonkeyItemButton", "@" + r + "/Button", "MonkeyItemName", "@" + r + "/Name",
				"MonkeyItemLevel", "@" + r + "/Level", "MonkeyStatusIcon", "@" + r + "/StatusIcon")));
	}

	// The social notebook (UISocialNoteBook): tabs, the list and its scroll bar, the search, the party options and the buttons
	// that act on the selected player, each sending the notebook's own message.
	static IEnumerable<Obj> SocialNoteBookMenu()
	{
		const string m = "GlobalHud/HUD/SocialNoteBook", p = m + "/";
		// Each entry is the child's name, its caption and its message. The name is used both as
		// the script's field name and as the child's path segment, so the two always match.
		string[][] actions =
		{
			new[] { "ChatButton", "Chat", "OnChatButton" }, new[] { "InspectButton", "Inspect", "OnInspectButton" }, new[] { "GroupInviteButton", "Party", "OnPartyInviteButton" },
			new[] { "GroupRemoveButton", "Kick", "OnPartyRemoveButton" }, new[] { "TradeButton", "Trade", "OnTradeButton" }, new[] { "FriendInviteButton", "Add friend", "OnFriendInviteButton" },
			new[] { "FriendRemoveButton", "Unfriend", "OnFriendRemoveButton" }, new[] { "TravelButton", "Travel", "OnTravelButton" }, new[] { "BlockButton", "Block", "OnBlockButton" },
			new[] { "UnblockButton", "Unblock", "OnUnblockButton" }, new[] { "ReportButton", "Report", "OnReportButton" },
		};
		string[][] statuses =
		{
			new[] { "HideChatBubbleButton", "Bubbles", "ToggleHideChatBubble" }, new[] { "DoNotDisturbButton", "DND", "ToggleDoNotDisturb" }, new[] { "DoNotMorphButton", "No spells", "ToggleDoNotMorph" },
			new[] { "LookingForGroupButton", "LFG", "ToggleLookingForGroup" }, new[] { "PremiumDisplayButton", "Member", "TogglePremiumDisplay" },
		};
		// Entries alternate field name and value. SocialMonkeyItem takes the built row object
		// rather than an "@" path, and the four do-not-disturb textures are separate 1x1
		// instances.
		var fields = new List<object> { "SocialMonkeyItem", SocialMonkeyRow(), "SocialMonkeyScrollView", "@" + p + "ScrollView",
			"DoNotDisturbTexture", new Texture2D(1, 1), "DoNotMorphTexture", new Texture2D(1, 1), "DisabledDoNotDisturbTexture", new Texture2D(1, 1), "DisabledDoNotMorphTexture", new Texture2D(1, 1),
			"Backgrounds", Textures(3).ToArray(), "ArrowsSort", Textures(3).ToArray(), "FriendTravelButtonTexture", Textures(3).ToArray(), "LeaderTravelButtonTexture", Textures(3).ToArray(),
			"TabContacts", "@" + p + "TabContacts", "TabGroup", "@" + p + "TabGroup", "TabZone", "@" + p + "TabZone", "BackgroundLabel", "@" + p + "Background",
			"ContactsContainer", "@" + p + "Contacts", "ShowOfflineButton", "@" + p + "Contacts/ShowOfflineButton", "ShowOfflineLabel", "@" + p + "Contacts/ShowOfflineLabel",
			"PartyOptionContainer", "@" + p + "PartyOptions", "PromoteButton", "@" + p + "PartyOptions/PromoteButton", "LeaveButton", "@" + p + "PartyOptions/LeaveButton",
			"SearchContainer", "@" + p + "Search", "SearchField", "@" + p + "Search/SearchField", "SearchButton", "@" + p + "Search/SearchButton",
			"SortNameArrow", "@" + p + "SortNameArrow", "SortLevelArrow", "@" + p + "SortLevelArrow" };
		// Adds one pair per button, 16 in all, for example "ChatButton" with
		// "@GlobalHud/HUD/SocialNoteBook/ChatButton".
		foreach (string[] b in actions.Concat(statuses)) fields.AddRange(new object[] { b[0], "@" + p + b[0] });
		yield return O(m, MenuRoot(430, 60, 360, 480), C("UISocialNoteBook", fields.ToArray()));
		yield return O(p + "Background", W("UILabel", 0, 0, 360, 480));
		// The title starts with empty content and carries its own transition handler.
		yield return O(p + "Title", W("UITitle", 10, 5, 300, 25, "Content", new GUIContent()), C("UITransitionHandler"));
		yield return O(p + "CloseButton", Button(325, 5, 30, 25, "X", "QuitMenu", "SocialNoteBook"));
		// The three tabs all send TabSelected, telling apart only by the arguments "Contacts",
		// "Group" and "Zone".
		yield return O(p + "TabContacts", Button(10, 35, 100, 25, "Friends", "TabSelected", "Contacts"));
		yield return O(p + "TabGroup", Button(115, 35, 100, 25, "Party", "TabSelected", "Group"));
		yield return O(p + "TabZone", Button(220, 35, 100, 25, "Nearby", "TabSelected", "Zone"));
		yield return O(p + "SortNameButton", Button(10, 65, 150, 20, "Name", "SortByName"));
		yield return O(p + "SortNameArrow", W("UILabel", 160, 65, 20, 20));
		yield return O(p + "SortLevelButton", Button(230, 65, 60, 20, "Level", "SortByLevel"));
		yield return O(p + "SortLevelArrow", W("UILabel", 290, 65, 20, 20));
		// A 300x210 view at 10,90; its bar column starts at x 315, after a five-point gap.
		yield return O(p + "ScrollView", W("UIScrollViewContainer", 10, 90, 300, 210));
		yield return O(p + "5_BarScrollView", W("UIContainer", 315, 90, 30, 210));
		// Within the 210-high column, the up button takes 0 to 25, the bar 30 to 180 and the down
		// button 185 to 210.
		yield return O(p + "5_BarScrollView/SB_ScrollUp", Button(0, 0, 30, 25, "^", "ScrollUp"));
		yield return O(p + "5_BarScrollView/VerticalSB", W("UIScrollbar", 5, 30, 20, 150));
		yield return O(p + "5_BarScrollView/SB_ScrollDown", Button(0, 185, 30, 25, "v", "ScrollDown"));
		// Contacts, PartyOptions and the row of status buttons all use y 305 in the same 340-wide
		// band.
		yield return O(p + "Contacts", W("UIContainer", 10, 305, 340, 25));
		// Built with W and its own MessageOnClick and content, not with the Button helper.
		yield return O(p + "Contacts/ShowOfflineButton", W("UIButton", 0, 0, 25, 25, "MessageOnClick", "ShowOffline", "Content", new GUIContent("o")));
		yield return O(p + "Contacts/ShowOfflineLabel", W("UILabel", 30, 0, 150, 25, "Content", new GUIContent("Show offline")));
		yield return O(p + "PartyOptions", W("UIContainer", 10, 305, 340, 25));
		yield return O(p + "PartyOptions/PromoteButton", Button(0, 0, 100, 25, "Make leader", "OnPromote"));
		yield return O(p + "PartyOptions/LeaveButton", Button(110, 0, 100, 25, "Leave party", "OnLeave"));
		yield return O(p + "Search", W("UIContainer", 10, 335, 340, 25));
		yield return O(p + "Search/SearchField", W("UITextField", 0, 0, 230, 25));
		yield return O(p + "Search/SearchButton", Button(240, 0, 90, 25, "Search", "OnSearch"));
		// Four buttons per row, 85 apart, with rows 28 apart from y 365. Report (i 10) lands in
		// column 2, row 2, at 180,421, and the third row ends at 446, inside the 480 height. Each
		// button also gets a UIInspector.
		for (int i = 0; i < actions.Length; i++)
			yield return O(p + actions[i][0], Button(10 + 85 * (i % 4), 365 + 28 * (i / 4), 80, 25, actions[i][1], actions[i][2]), C("UIInspector"));
		for (int i = 0; i < statuses.Length; i++)
			yield return O(p + statuses[i][0], Button(10 + 68 * i, 305, 65, 25, statuses[i][1], statuses[i][2]), C("UIInspector"));
	}

	// The party panel's auto-group icon (UIAutoGroupGamesHudIcon, found by name as the party's group changes): the waiting icon and its
	// tooltips (waiting with its time, match found, quit queue, timed out), all hidden until the server queues the party for a game;
	// its frame leaves the mouse to what lies under it (the chat's channel buttons).
	static IEnumerable<Obj> AutoGroupIcon()
	{
		const string a = "GlobalHud/HUD/GroupParty/AutoGroupGames", p = a + "/";
		// The frame covers 205,0 at 200x120 under the party panel, with tooltips off.
		yield return O(a, W("UIContainer", 205, 0, 200, 120, "TriggerTooltip", false), C("UIAutoGroupGamesHudIcon"));
		// The waiting icon sends the message named PlaceHolderMethod as it stands.
		yield return O(p + "AutoGroupWaitingIcon", Button(0, 0, 40, 40, "Games", "PlaceHolderMethod"));
		// The four tooltips share the rect 45,0 at 150x60 and all start hidden. Each holds a title
		// at y 0 and a time at y 30.
		foreach (string tip in new[] { "ToolTipWaiting", "ToolTipMatchFound", "ToolTipQuitQueue", "ToolTipTimedOut" })
		{
			yield return O(p + tip, W("UIContainer", 45, 0, 150, 60, "Display", false));
			yield return O(p + tip + "/TitleText", W("UILabel", 0, 0, 150, 25));
			yield return O(p + tip + "/TimeRemainingText", W("UILabel", 0, 30, 150, 25));
		}
	}

	// The newer contextual menu (UISocialContextualMenuVersion2, /socialcontextualmenuv2): its backgrounds (normal and do-not-disturb),
	// one button an action, the player's picture, name and level at the positions of each background; textures by TextureNames.
	// The menu checks the mouse against its backgrounds' rectangles in screen points: its root covers the screen (leaving the mouse
	// to what lies under it) and its parts are placed in screen points.
	static IEnumerable<Obj> SocialContextualMenuV2()
	{
		const string m = "GlobalHud/HUD/SocialContextualMenuV2", p = m + "/";
		// The number of TextureNames values sizes both the solid and the alpha texture arrays.
		int textures = System.Enum.GetValues(typeof(UISocialContextualMenuVersion2.TextureNames)).Length;
		// There are 16 buttons, and the last three are the do-not-disturb versions. Their order is
		// the order the slot table follows.
		string[][] buttons =
		{
			new[] { "AddFriendButton", "Add friend", "OnFriendInviteButton" }, new[] { "RemoveFriendButton", "Unfriend", "OnFriendRemoveButton" },
			new[] { "GroupButton", "Party", "OnGroupInviteButton" }, new[] { "UnGroupButton", "Kick", "OnGroupRemoveButton" }, new[] { "ChatButton", "Chat", "OnChatButton" },
			new[] { "TradeButton", "Trade", "OnTradeButton" }, new[] { "BattlePetButton", "Pets", "OnPetArenaButton" }, new[] { "MedalsButton", "Medals", "OnAchievementsButton" },
			new[] { "VisitHomeButton", "Visit", "OnVisitHomeButton" }, new[] { "InviteHomeButton", "Invite home", "OnInviteHomeButton" }, new[] { "ReportButton", "Report", "OnReportButton" },
			new[] { "BlockButton", "Block", "OnBlockButton" }, new[] { "GoToFriendButton", "Travel", "OnTravelButton" },
			new[] { "DNDReportButton", "Report", "OnReportButton" }, new[] { "DNDBlockButton", "Block", "OnBlockButton" }, new[] { "DNDUnblockButton", "Unblock", "OnUnblockButton" },
		};
		// Each position field gets a two-element array whose two entries are equal.
		var fields = new List<object> { "SocialContextualMenuBG", "@" + p + "Background", "SocialContextualMenuDNDBG", "@" + p + "BackgroundDND", "_playerIconSnapShot", "@" + p + "PlayerIconSnapShot",
			"_playerNameLabel", "@" + p + "PlayerName", "_playerLevelLabel", "@" + p + "PlayerLevel", "playerIconHighight", "@" + p + "PlayerIconHighlight", "DNDBlockIcon", "@" + p + "DNDBlockIcon",
			"solidTextures", Enumerable.Range(0, textures).Select(i => new Texture2D(1, 1)).ToArray(), "alphaTextures", Enumerable.Range(0, textures).Select(i => new Texture2D(1, 1)).ToArray(),
			"_playerIconSnapShotPos", new[] { 305f, 305f }, "_playerNameLabelPos", new[] { 350f, 350f }, "_playerLevelLabelPos", new[] { 475f, 475f }, "_playerIconHighlightPos", new[] { 305f, 305f } };
		// Adds one field pair per button, in the same order as the table.
		foreach (string[] b in buttons) fields.AddRange(new object[] { b[0], "@" + p + b[0] });
		// x and y set the top-left of the menu's background in the root's 800x600 frame, which
		// covers the screen.
		const float x = 300, y = 150;
		// The root starts inactive and with tooltips off. It carries both the menu script and the
		// button handler.
		yield return O(m, W("UIContainer", 0, 0, 800, 600, "gameObject.active", false, "TriggerTooltip", false), C("UISocialContextualMenuVersion2", fields.ToArray()), C("SocialContextualMenuButtonHandler"));
		// Both backgrounds share the rect x,y at 220x260 and depth 2; the do-not-disturb one
		// starts hidden.
		yield return O(p + "Background", W("UIContainer", x, y, 220, 260, "Depth", 2));
		yield return O(p + "BackgroundDND", W("UIContainer", x, y, 220, 260, "Depth", 2, "Display", false));
		// The snapshot and the highlight button share one 40x40 rect.
		yield return O(p + "PlayerIconSnapShot", W("UITexture", x + 5, y + 5, 40, 40));
		yield return O(p + "PlayerIconHighlight", W("UIButton", x + 5, y + 5, 40, 40));
		yield return O(p + "PlayerName", W("UILabel", x + 50, y + 5, 120, 20));
		yield return O(p + "PlayerLevel", W("UILabel", x + 175, y + 5, 40, 20));
		yield return O(p + "DNDBlockIcon", W("UILabel", x + 190, y + 25, 25, 25));
		// the pairs that replace each other (add or remove, invite or kick, the do-not-disturb ones) share a place
		int[] slot = { 0, 0, 1, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 8, 9, 11 };
		for (int i = 0; i < buttons.Length; i++)
			yield return O(p + buttons[i][0], Button(x + 10 + 105 * (slot[i] % 2), y + 50 + 30 * (slot[i] / 2), 95, 25, buttons[i][1], buttons[i][2]));
	}

	// The newer social notebook (UISocialNoteBookVersion2, /socialnotebookv2): tabs, the list in its scroll view and scroll bar, the
	// search, the party's options and leader, the privacy page and the menu of an offline player, each button sending the notebook's message.
	static IEnumerable<Obj> SocialNoteBookV2Menu()
	{
		const string m = "GlobalHud/HUD/SocialNoteBookV2", p = m + "/";
		// Each row is the name, the caption, the message, the argument and the rect as text
		// "x,y,w,h". Some pairs share a place, for example ShowOfflineButton and
		// SeekingGroupButton at 10,305.
		string[][] buttons =
		{
			new[] { "TabContacts", "Friends", "TabSelected", "Contacts", "10,35,100,25" }, new[] { "TabGroup", "Party", "TabSelected", "Group", "115,35,100,25" },
			new[] { "TabZone", "Nearby", "TabSelected", "Zone", "220,35,100,25" }, new[] { "PrivacyButton", "Privacy", "OnPrivacy", "", "325,35,30,25" },
			new[] { "ShowOfflineButton", "o", "OnShowOfflineClicked", "", "10,305,25,25" }, new[] { "SearchButton", "Search", "OnSearch", "", "250,335,90,25" },
			new[] { "SeekingGroupButton", "LFG", "ToggleLookingForGroup", "", "10,305,100,25" }, new[] { "LeaveGroupButton", "Leave party", "OnLeave", "", "120,305,100,25" },
			new[] { "MakeLeaderButton", "Make leader", "OnPromote", "", "230,305,100,25" }, new[] { "PrivacyChatButton", "Bubbles", "ToggleHideChatBubble", "", "10,70,160,25" },
			new[] { "PrivacyDNDButton", "Do not disturb", "ToggleDoNotDisturb", "", "10,100,160,25" }, new[] { "PrivacyEveryoneCheck", "Everyone", "OnPrivacyEveryone", "", "10,130,160,25" },
			new[] { "PrivacyFriendsCheck", "Friends only", "OnPrivacyFriend", "", "180,130,160,25" }, new[] { "PrivacyHouseButton", "House", "OnHouseButtonToggle", "", "10,160,160,25" },
			new[] { "PrivacyMemberButton", "Member", "TogglePremiumDisplay", "", "10,190,160,25" }, new[] { "PrivacyPartyButton", "LFG", "ToggleLookingForGroup", "", "10,220,160,25" },
			new[] { "PrivacyBackButton", "Back", "OnPrivacyBack", "", "10,260,100,25" },
		};
		// Offline rows hold only three entries. That length is what marks them as offline when the
		// fields are built.
		string[][] offline = { new[] { "OfflineAddFriendButton", "Add friend", "OnFriendInviteButton" }, new[] { "OfflineBlockButton", "Block", "OnBlockButton" },
			new[] { "OfflineReportButton", "Report", "OnReportButton" }, new[] { "OfflineVisitHomeButton", "Visit", "OnVisitHomeButton" } };
		var fields = new List<object> { "SocialMonkeyItem", SocialMonkeyRow(), "SocialMonkeyScrollView", "@" + p + "List/ScrollView", "SocialMonkeyScrollContainer", "@" + p + "List",
			"ScrollBackground", "@" + p + "List/ScrollBackground", "ShowOfflineBG", "@" + p + "ShowOfflineBG", "SearchField", "@" + p + "SearchField", "GroupLeader", "@" + p + "GroupLeader",
			"OfflineContextMenu", "@" + p + "Offline", "OfflineMonkeyLevel", "@" + p + "Offline/Level", "OfflineMonkeyName", "@" + p + "Offline/Name", "ColumnHeaders", "@" + p + "ColumnHeaders",
			"SortNameArrow", "@" + p + "ColumnHeaders/SortNameArrow", "SortLevelArrow", "@" + p + "ColumnHeaders/SortLevelArrow", "BackgroundLabel", "@" + p + "Background",
			"Backgrounds", Textures(3).ToArray(), "OfflineTextures", Textures(2).ToArray(), "ArrowsSort", Textures(8).ToArray() };
		// A three-entry row maps to a path under "Offline/", for example
		// ".../SocialNoteBookV2/Offline/OfflineBlockButton"; "TabZone" stays
		// ".../SocialNoteBookV2/TabZone".
		foreach (string[] b in buttons.Concat(offline)) fields.AddRange(new object[] { b[0], "@" + p + (b.Length == 3 ? "Offline/" : "") + b[0] });
		yield return O(m, MenuRoot(430, 60, 360, 400), C("UISocialNoteBookVersion2", fields.ToArray()));
		yield return O(p + "Background", W("UILabel", 0, 0, 360, 400, "Depth", 2));
		yield return O(p + "CloseButton", Button(325, 5, 30, 25, "X", "QuitMenu", "SocialNoteBookV2"));
		foreach (string[] b in buttons)
		{
			// Splits the rect text into four numbers: "10,35,100,25" gives x 10, y 35, width 100
			// and height 25.
			float[] r = b[4].Split(',').Select(float.Parse).ToArray();
			// The tabs send their fourth entry, "Contacts", "Group" or "Zone", as the argument;
			// every other button sends an empty string.
			yield return O(p + b[0], Button(r[0], r[1], r[2], r[3], b[1], b[2], b[3]));
		}
		yield return O(p + "ShowOfflineBG", W("UILabel", 40, 305, 150, 25, "Content", new GUIContent("Show offline")));
		yield return O(p + "SearchField", W("UITextField", 10, 335, 230, 25));
		// GroupLeader and ColumnHeaders share the band at 10,65.
		yield return O(p + "GroupLeader", W("UIContainer", 10, 65, 340, 25));
		yield return O(p + "GroupLeader/Label", W("UILabel", 0, 0, 340, 25));
		yield return O(p + "ColumnHeaders", W("UIContainer", 10, 65, 340, 20));
		yield return O(p + "ColumnHeaders/SortNameButton", Button(0, 0, 150, 20, "Name", "SortByName"));
		yield return O(p + "ColumnHeaders/SortNameArrow", W("UIButton", 150, 0, 20, 20));
		yield return O(p + "ColumnHeaders/SortLevelButton", Button(220, 0, 60, 20, "Level", "SortByLevel"));
		yield return O(p + "ColumnHeaders/SortLevelArrow", W("UIButton", 280, 0, 20, 20));
		// The list box at 10,90 holds the scroll background and the scroll view in the same
		// 300x210 rect.
		yield return O(p + "List", W("UIContainer", 10, 90, 340, 210));
		yield return O(p + "List/ScrollBackground", W("UILabel", 0, 0, 300, 210, "Depth", 2));
		yield return O(p + "List/ScrollView", W("UIScrollViewContainer", 0, 0, 300, 210));
		yield return O(p + "5_BarScrollView", W("UIContainer", 315, 90, 30, 210));
		yield return O(p + "5_BarScrollView/SB_ScrollUp", Button(0, 0, 30, 25, "^", "ScrollUp"));
		yield return O(p + "5_BarScrollView/VerticalSB", W("UIScrollbar", 5, 30, 20, 150));
		yield return O(p + "5_BarScrollView/SB_ScrollDown", Button(0, 185, 30, 25, "v", "ScrollDown"));
		// The offline player's menu starts hidden, 240x120 at 60,120.
		yield return O(p + "Offline", W("UIContainer", 60, 120, 240, 120, "Display", false));
		yield return O(p + "Offline/Name", W("UILabel", 10, 5, 150, 20));
		yield return O(p + "Offline/Level", W("UILabel", 170, 5, 60, 20));
		for (int i = 0; i < offline.Length; i++)
			yield return O(p + "Offline/" + offline[i][0], Button(10 + 115 * (i % 2), 35 + 30 * (i / 2), 105, 25, offline[i][1], offline[i][2]));
	}
}
