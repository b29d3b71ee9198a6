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
		var fields = new List<object> { "SocialMonkeyItem", SocialMonkeyRow(), "SocialMonkeyScrollView", "@" + p + "ScrollView",
			"DoNotDisturbTexture", new Texture2D(1, 1), "DoNotMorphTexture", new Texture2D(1, 1), "DisabledDoNotDisturbTexture", new Texture2D(1, 1), "DisabledDoNotMorphTexture", new Texture2D(1, 1),
			"Backgrounds", Textures(3).ToArray(), "ArrowsSort", Textures(3).ToArray(), "FriendTravelButtonTexture", Textures(3).ToArray(), "LeaderTravelButtonTexture", Textures(3).ToArray(),
			"TabContacts", "@" + p + "TabContacts", "TabGroup", "@" + p + "TabGroup", "TabZone", "@" + p + "TabZone", "BackgroundLabel", "@" + p + "Background",
			"ContactsContainer", "@" + p + "Contacts", "ShowOfflineButton", "@" + p + "Contacts/ShowOfflineButton", "ShowOfflineLabel", "@" + p + "Contacts/ShowOfflineLabel",
			"PartyOptionContainer", "@" + p + "PartyOptions", "PromoteButton", "@" + p + "PartyOptions/PromoteButton", "LeaveButton", "@" + p + "PartyOptions/LeaveButton",
			"SearchContainer", "@" + p + "Search", "SearchField", "@" + p + "Search/SearchField", "SearchButton", "@" + p + "Search/SearchButton",
			"SortNameArrow", "@" + p + "SortNameArrow", "SortLevelArrow", "@" + p + "SortLevelArrow" };
		foreach (string[] b in actions.Concat(statuses)) fields.AddRange(new object[] { b[0], "@" + p + b[0] });
		yield return O(m, MenuRoot(430, 60, 360, 480), C("UISocialNoteBook", fields.ToArray()));
		yield return O(p + "Background", W("UILabel", 0, 0, 360, 480));
		yield return O(p + "Title", W("UITitle", 10, 5, 300, 25, "Content", new GUIContent()), C("UITransitionHandler"));
		yield return O(p + "CloseButton", Button(325, 5, 30, 25, "X", "QuitMenu", "SocialNoteBook"));
		yield return O(p + "TabContacts", Button(10, 35, 100, 25, "Friends", "TabSelected", "Contacts"));
		yield return O(p + "TabGroup", Button(115, 35, 100, 25, "Party", "TabSelected", "Group"));
		yield return O(p + "TabZone", Button(220, 35, 100, 25, "Nearby", "TabSelected", "Zone"));
		yield return O(p + "SortNameButton", Button(10, 65, 150, 20, "Name", "SortByName"));
		yield return O(p + "SortNameArrow", W("UILabel", 160, 65, 20, 20));
		yield return O(p + "SortLevelButton", Button(230, 65, 60, 20, "Level", "SortByLevel"));
		yield return O(p + "SortLevelArrow", W("UILabel", 290, 65, 20, 20));
		yield return O(p + "ScrollView", W("UIScrollViewContainer", 10, 90, 300, 210));
		yield return O(p + "5_BarScrollView", W("UIContainer", 315, 90, 30, 210));
		yield return O(p + "5_BarScrollView/SB_ScrollUp", Button(0, 0, 30, 25, "^", "ScrollUp"));
		yield return O(p + "5_BarScrollView/VerticalSB", W("UIScrollbar", 5, 30, 20, 150));
		yield return O(p + "5_BarScrollView/SB_ScrollDown", Button(0, 185, 30, 25, "v", "ScrollDown"));
		yield return O(p + "Contacts", W("UIContainer", 10, 305, 340, 25));
		yield return O(p + "Contacts/ShowOfflineButton", W("UIButton", 0, 0, 25, 25, "MessageOnClick", "ShowOffline", "Content", new GUIContent("o")));
		yield return O(p + "Contacts/ShowOfflineLabel", W("UILabel", 30, 0, 150, 25, "Content", new GUIContent("Show offline")));
		yield return O(p + "PartyOptions", W("UIContainer", 10, 305, 340, 25));
		yield return O(p + "PartyOptions/PromoteButton", Button(0, 0, 100, 25, "Make leader", "OnPromote"));
		yield return O(p + "PartyOptions/LeaveButton", Button(110, 0, 100, 25, "Leave party", "OnLeave"));
		yield return O(p + "Search", W("UIContainer", 10, 335, 340, 25));
		yield return O(p + "Search/SearchField", W("UITextField", 0, 0, 230, 25));
		yield return O(p + "Search/SearchButton", Button(240, 0, 90, 25, "Search", "OnSearch"));
		for (int i = 0; i < actions.Length; i++)
			yield return O(p + actions[i][0], Button(10 + 85 * (i % 4), 365 + 28 * (i / 4), 80, 25, actions[i][1], actions[i][2]), C("UIInspector"));
		for (int i = 0; i < statuses.Length; i++)
			yield return O(p + statuses[i][0], Button(10 + 68 * i, 305, 65, 25, statuses[i][1], statuses[i][2]), C("UIInspector"));
	}

	// The party panel's auto-group icon (UIAutoGroupGamesHudIcon, found by name as the party's group changes): the waiting icon and its
	// tooltips (waiting with its time, match found, quit queue, timed out), all hidden until the server queues the party for a game.
	static IEnumerable<Obj> AutoGroupIcon()
	{
		const string a = "GlobalHud/HUD/GroupParty/AutoGroupGames", p = a + "/";
		yield return O(a, W("UIContainer", 205, 0, 200, 120), C("UIAutoGroupGamesHudIcon"));
		yield return O(p + "AutoGroupWaitingIcon", Button(0, 0, 40, 40, "Games", "PlaceHolderMethod"));
		foreach (string tip in new[] { "ToolTipWaiting", "ToolTipMatchFound", "ToolTipQuitQueue", "ToolTipTimedOut" })
		{
			yield return O(p + tip, W("UIContainer", 45, 0, 150, 60, "Display", false));
			yield return O(p + tip + "/TitleText", W("UILabel", 0, 0, 150, 25));
			yield return O(p + tip + "/TimeRemainingText", W("UILabel", 0, 30, 150, 25));
		}
	}
}
