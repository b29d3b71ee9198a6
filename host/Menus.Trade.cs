// The start: player-to-player trade, hidden children of the HUD: the contextual menu on another player's avatar (where a
// trade starts), the trade window (UITradeP2P) and what they open.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	// Another player's avatar as the screen's click layer finds it: tagged Slave, on the Slave layer (12, named in Main).
	static GameObject Clickable(GameObject avatar)
	{
		avatar.tag = "Slave";
		avatar.layer = 12;
		return avatar;
	}

	// The contextual menu on another player's avatar (UISocialContextualMenu and its buttons' handler): the player's name, level and
	// picture over the action set of how the two players stand (friends or not, grouped or not, do-not-disturb); each set's
	// background texture gives the menu its size, so the mouse over it keeps the menu open.
	static IEnumerable<Obj> SocialContextualWindow()
	{
		const string p = "GlobalHud/HUD/SocialContextualMenu/";
		Texture2D[] Sized() { return new[] { new Texture2D(180, 230), new Texture2D(180, 230) }; }
		yield return O(p.TrimEnd('/'), PopupRoot(310, 150, 180, 230), C("UISocialContextualMenu", "AddFriendAddGroupTexture", Sized(), "AddFriendRemoveGroupTexture", Sized(),
			"RemoveFriendAddGroupTexture", Sized(), "RemoveFriendRemoveGroupTexture", Sized(), "DoNotDisturbActionsTexture", Sized()), C("SocialContextualMenuButtonHandler"));
		yield return O(p + "7_PlayerIconSnapShot", W("UITexture", 5, 5, 40, 40));
		yield return O(p + "8_PlayerName", W("UILabel", 50, 5, 125, 20));
		yield return O(p + "13_PlayerLevel", W("UILabel", 50, 25, 125, 20));
		var sets = new Dictionary<string, string[][]>
		{
			["AddFriend_AddGroup"] = new[] { new[] { "Add friend", "OnFriendInviteButton" }, new[] { "Invite to group", "OnGroupInviteButton" } },
			["AddFriend_RemoveGroup"] = new[] { new[] { "Add friend", "OnFriendInviteButton" }, new[] { "Remove from group", "OnGroupRemoveButton" } },
			["RemoveFriend_AddGroup"] = new[] { new[] { "Remove friend", "OnFriendRemoveButton" }, new[] { "Invite to group", "OnGroupInviteButton" } },
			["RemoveFriend_RemoveGroup"] = new[] { new[] { "Remove friend", "OnFriendRemoveButton" }, new[] { "Remove from group", "OnGroupRemoveButton" } },
			["DoNotDisturbActions"] = new string[0][],
		};
		foreach (var set in sets)
		{
			yield return O(p + set.Key, W("UIContainer", 0, 0, 180, 230, "Depth", 1));
			var actions = new[] { new[] { "Inspect", "OnInspectButton" } }.Concat(set.Key == "DoNotDisturbActions" ? new string[0][] : new[] { new[] { "Trade", "OnTradeButton" }, new[] { "Chat", "OnChatButton" } }.Concat(set.Value)).ToArray();
			for (int i = 0; i < actions.Length; i++)
				yield return O(p + set.Key + "/" + actions[i][1], Button(10, 50 + 28 * i, 160, 25, actions[i][0], actions[i][1]));
		}
		yield return O(p + "ReportAndBlock", W("UIContainer", 0, 195, 180, 30));
		yield return O(p + "ReportAndBlock/10_BlockUnblockLabel", W("UILabel", 100, 5, 75, 20));
		yield return O(p + "ReportAndBlock/14_PlayerBlockedIcon", Hidden("UILabel", 80, 5, 20, 20));
		yield return O(p + "ReportAndBlock/12_Block", Button(10, 0, 80, 25, "Block", "OnBlockButton"));
		yield return O(p + "ReportAndBlock/12_Unblock", Button(10, 0, 80, 25, "Unblock", "OnUnblockButton"));
	}

	// The trade window (UITradeP2P, an inventory of its own): the player's side (name, level, the offered items a double click takes
	// back, bananas, Submit/Deal, Change, Reject), the other player's side as the server tells it, the note between them, and the
	// player's tradable items under them (the filter tabs over 24 slots; a double click offers one, or asks how many).
	static IEnumerable<Obj> TradeWindow()
	{
		const string p = "GlobalHud/HUD/TradeP2P/";
		yield return O(p.TrimEnd('/'), MenuRoot(20, 20, 720, 560), C("UITradeP2P", "TabsButtons", Enumerable.Range(0, 63).Select(i =>
			InventoryTabs.Where(t => t[1] == i.ToString()).Select(t => "@" + p + "3_ItemsSide/0_Tab" + t[0]).FirstOrDefault()).ToArray(),
			"BucketTextures", Blanks(4), "BucketHoverTextures", Blanks(2), "BucketOnClickTextures", Blanks(2), "Backgrounds", Blanks(2), "DealTexture", Blanks(2),
			"NormalBackground", new Texture2D(1, 1), "PostIt", new Texture2D(1, 1), "BackgroundSnapShot", new Texture2D(1, 1),
			"BackgroundPrefab", Tree("TradeSnapShotBackground", O("TradeSnapShotBackground", Quad()))));
		yield return O(p + "Background", W("UILabel", 0, 0, 720, 560, "Depth", 5));
		yield return O(p + "Exit", W("UIExitButton", 690, 5, 25, 25, "Depth", 0, "MessageOnClick", "CancelTrade", "SendToHudWindow", true, "WindowToClose", "@" + p.TrimEnd('/'), "Content", new GUIContent("X")));
		yield return O(p + "PictureUser", W("UITexture", 10, 10, 60, 60));
		yield return O(p + "PictureFriend", W("UITexture", 650, 10, 60, 60, "Texture", new RenderTexture(128, 128, 16)));
		foreach (string side in new[] { "UserSide", "FriendSide" })
		{
			string s = p + side + "/";
			bool user = side == "UserSide";
			yield return O(s.TrimEnd('/'), W("UIContainer", user ? 80 : 370, 10, 280, 165));
			yield return O(s + "Header", W("UIContainer", 0, 0, 280, 20));
			yield return O(s + "Header/Name", W("UILabel", 0, 0, 170, 20));
			yield return O(s + "Header/Level", W("UILabel", 170, 0, 110, 20));
			yield return O(s + "Frame", W("UILabel", 0, 22, 280, 100, "Depth", 3));
			yield return O(s + "Items", W("UIContainer", 0, 25, 280, 95));
			for (int i = 0; i < 6; i++)
			{
				string n = user ? "" : "F_";
				if (user)
					yield return O(s + "Items/ItemBtn_" + i, W("UIButton", 46 * i, 0, 44, 44, "Content", new GUIContent()), C("UIMouseEventsHandler", "PrefabObjectDrag", DragIcon), C("UIItemInspector"));
				else
					yield return O(s + "Items/F_Item_" + i, W("UILabel", 46 * i, 0, 44, 44), C("UIItemInspector"));
				yield return O(s + "Items/" + n + "ItemRarity_" + i, W("UILabel", 46 * i, 0, 44, 44, "Depth", 2));
				yield return O(s + "Items/" + n + "ItemQuantity_" + i, W("UILabel", 46 * i + 26, 28, 18, 16, "Depth", -1));
			}
			yield return O(s + "Bananas", W("UIContainer", 0, 125, 130, 30));
			yield return O(s + "Bananas/Label", W("UILabel", 0, 0, 60, 25, "Content", new GUIContent("Bananas")));
			yield return O(s + "Bananas/TextField", user ? W("UITextField", 60, 0, 70, 25, "MaxTextLength", 5, "Text", "0") : W("UILabel", 60, 0, 70, 25, "Content", new GUIContent("0")));
		}
		yield return O(p + "UserSide/Buttons", W("UIContainer", 135, 125, 145, 30));
		yield return O(p + "UserSide/Buttons/Offer", Button(0, 0, 47, 25, "SUBMIT", "OfferClick"));
		yield return O(p + "UserSide/Buttons/Change", Button(49, 0, 47, 25, "Change", "ChangeClick"));
		yield return O(p + "UserSide/Buttons/Cancel", Button(98, 0, 47, 25, "Reject", "RejectClick"));
		yield return O(p + "PostIt", W("UILabel", 10, 180, 700, 25));
		const string side2 = p + "3_ItemsSide", grid = side2 + "/1_InventoryGrid";
		yield return O(side2, W("UIContainer", 10, 210, 700, 345));
		for (int t = 0; t < InventoryTabs.Length; t++)
			yield return O(side2 + "/0_Tab" + InventoryTabs[t][0], Button(5 + 100 * t, 0, 95, 25, InventoryTabs[t][0], "SetItemType", InventoryTabs[t][1]));
		yield return O(grid, W("UIContainer", 5, 30, 640, 240));
		for (int i = 0; i < 24; i++)
			foreach (Obj o in InventorySlot(grid, i + 1, 80 * (i % 8), 80 * (i / 8))) yield return o;
		yield return O(side2 + "/3_Bananas", W("UILabel", 5, 280, 90, 25));
		yield return O(side2 + "/9_PrevPage", Button(270, 280, 30, 25, "<", "ChangePage", "Prev"));
		yield return O(side2 + "/PageCountLabel", W("UILabel", 300, 280, 50, 25));
		yield return O(side2 + "/10_NextPage", Button(350, 280, 30, 25, ">", "ChangePage", "Next"));
	}

	static void AddTradeMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		scenes[scene] = scenes[scene].Concat(SocialContextualWindow()).Concat(TradeWindow()).ToArray();
	}
}
