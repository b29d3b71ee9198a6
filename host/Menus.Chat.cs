// The start: the chat window that the HUD opens by name (Return in the level): the log of the chosen
// channel, the free chat field checked by the chat filter, and the canned chat panel with its favourites.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	// One row of the canned chat lists (UICanChat instantiates one per category, sentence or favourite and sets its text and message).
	static GameObject CannedChatRow() { return Tree("CannedChatItem", O("CannedChatItem", W("UIButton", 0, 0, 250, 20))); }

	// The chat window (UICanChat and UIChatLog on one root): the parts both find by name; the code moves and sizes the log view,
	// the canned chat button, the size toggle and the canned chat panel between the window's two sizes. The root's own area
	// leaves the mouse to what lies under it (at its lower right the quick slots and the experience bar), and the backgrounds end left of the slots.
	// The big window's background is drawn under its parts (Depth 2), the log's scroll buttons among them.
	static IEnumerable<Obj> ChatMenu()
	{
		const string p = "GlobalHud/HUD/Chat/";
		yield return O(p.TrimEnd('/'), W("UIContainer", 0, 60, 375, 460, "gameObject.active", false, "TriggerTooltip", false),
			C("UICanChat", "SelectedBackground", new Texture2D(1, 1), "CannedChatItemPrefab", new[] { CannedChatRow(), CannedChatRow(), CannedChatRow() },
				"Arrow", Tree("NextArrow", O("NextArrow", W("UILabel", 0, 0, 20, 14, "Content", new GUIContent(">")))), "FavoriteTexture", Textures(4).ToArray(),
				"TextColor", new[] { Color.yellow, Color.white }),
			C("UIChatLog", "TextureButton", Textures(5).ToArray(), "_toggleSizeButtonTextures", Textures(2).ToArray()));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 420, "Depth", 2));
		yield return O(p + "BackgroundFreeChat", W("UILabel", 0, 415, 276, 35));
		yield return O(p + "BackgroundMinimized", W("UILabel", 0, 440, 276, 50));
		yield return O(p + "0_BarScrollView", W("UIContainer", 0, 0, 300, 120));
		// the log view has the small window's height, in which the window opens, since the code places the log's text by it before
		// sizing the view; its text keeps the log's own line breaks
		yield return O(p + "0_BarScrollView/ScrollViewList", W("UIContainer", 23, 0, 252, 52));
		yield return O(p + "0_BarScrollView/ScrollViewList/TextChat", W("UILabel", 0, 0, 252, 101, "NoEndLine", true));
		yield return O(p + "0_BarScrollView/UpCanButton", Button(277, 0, 20, 20, "^", "ScrollChat", "Up"));
		yield return O(p + "0_BarScrollView/DownCanButton", Button(277, 80, 20, 20, "v", "ScrollChat", "Down"));
		// the channel buttons beside the log: map, party, whisper (its flash is a flip book) and trade; the guild channel has none
		yield return O(p + "ChatRoomButtons", W("UIContainer", 302, 0, 70, 110));
		string[][] rooms = { new[] { "1", "Map" }, new[] { "2", "Party" }, new[] { "3", "Whisper" }, new[] { "5", "Trade" } };
		foreach (string[] room in rooms)
			yield return O(p + "ChatRoomButtons/RoomButton" + room[0], Button(0, 28 * rooms.ToList().IndexOf(room), 70, 25, room[1], "ChangeChannel", room[0]), C("UIAnimation"));
		// the whisper's addressee: the big window moves it over Canned and [], to which it leaves the clicks
		yield return O(p + "FreeChatWhisper", W("UILabel", 20, 395, 255, 20, "TriggerTooltip", false));
		yield return O(p + "FreeChat", W("UICrispTextField", 20, 420, 255, 25));
		yield return O(p + "ChatTradeButton", Button(250, 420, 30, 25, "$", "OpenMenu", "ChatTrade"));
		yield return O(p + "CanChatButton", Button(93, 385, 80, 25, "Canned", "OpenCanChat", "true"));
		yield return O(p + "ChatWindowSizeToggleButton", Button(241, 383, 30, 25, "[]", "ToggleDisplayOfChatComponents", "0"));
		// the canned chat panel, drawn over the window's other parts (in the small window its buttons lie over the free chat field; the
		// panel's own area leaves the clicks to what lies under it): the sliding list inside its mask, the arrows, the sentence being
		// built, send and favourite
		yield return O(p + "CanChatMask", W("UIContainer", 10, 87, 280, 290, "Depth", 0, "TriggerTooltip", false));
		yield return O(p + "CanChatMask/CannedChatMask", W("UIContainer", 0, 0, 250, 210));
		yield return O(p + "CanChatMask/CannedChatMask/CanChatContainer", W("UIContainer", 0, 0, 250, 210), C("UITransitionHandler"));
		yield return O(p + "CanChatMask/UpButton", Button(255, 0, 25, 20, "^", "MoveCannedChat", "Up"));
		yield return O(p + "CanChatMask/DownButton", Button(255, 190, 25, 20, "v", "MoveCannedChat", "Down"));
		yield return O(p + "CanChatMask/Sentence", W("UILabel", 0, 218, 280, 30));
		yield return O(p + "CanChatMask/BackButton", Button(0, 255, 60, 25, "Back", "OpenCanChat", "true"));
		yield return O(p + "CanChatMask/SendButton", Button(150, 255, 60, 25, "Send", "SendMessage"));
		yield return O(p + "CanChatMask/FavButton", Button(215, 255, 60, 25, "Fav", "AddFavorite"));
		foreach (Obj o in ChatTradeMenu()) yield return o;
	}

	// The chat's item catalogue (UIChatTrade), opened beside the chat by a canned sentence that asks for an item: the category (its
	// background and name, the arrows that cycle it), the subtype filters of each category (a button named Toggle and the subtype,
	// its index as data), 24 slots (a rarity label and a button whose data is the item id: a click puts the item in the sentence)
	// and the pages.
	static IEnumerable<Obj> ChatTradeMenu()
	{
		const string m = "GlobalHud/HUD/ChatTrade", p = m + "/";
		yield return O(m, MenuRoot(380, 90, 340, 420), C("UIChatTrade", "Backgrounds", Textures(3).ToArray()));
		yield return O(p + "Background", W("UILabel", 0, 0, 340, 420, "Depth", 5));
		yield return O(p + "Category", W("UILabel", 40, 5, 200, 25));
		yield return O(p + "PreviousCategory", Button(5, 5, 30, 25, "<", "ChangePage", "3"));
		yield return O(p + "NextCategory", Button(245, 5, 30, 25, ">", "ChangePage", "2"));
		yield return O(p + "Close", Button(305, 5, 30, 25, "X", "QuitChatTrade"));
		var filters = new Dictionary<string, string[]>
		{
			["ToggleConsumables"] = new[] { "CONSUMABLE", "Potion", "SubCategory_Elixirs" },
			["ToggleClothes"] = new[] { "Monkey", "Face", "Hair", "Head", "Neck", "Shoulder", "Pants", "Hands", "Rear", "Feet" },
			["ToggleCrafting"] = new[] { "Reagent", "SubCategory_Craft_Material", "SubCategory_Recipe" },
		};
		foreach (var f in filters)
		{
			yield return O(p + f.Key, W("UIContainer", 5, 35, 330, 25, "Display", f.Key == "ToggleConsumables"));
			for (int i = 0; i < f.Value.Length; i++)
				yield return O(p + f.Key + "/Toggle" + f.Value[i], Button(330 / f.Value.Length * i, 0, 330 / f.Value.Length - 2, 25, f.Value[i], "SelectFilter", i.ToString()));
		}
		yield return O(p + "CatalogContainer", W("UIContainer", 5, 65, 330, 220));
		for (int i = 0; i < 24; i++)
		{
			string slot = p + "CatalogContainer/Slot" + i;
			yield return O(slot, W("UIContainer", 55 * (i % 6), 55 * (i / 6), 55, 55));
			yield return O(slot + "/Rarity", W("UILabel", 0, 0, 55, 55, "Depth", 2));
			yield return O(slot + "/Button", Button(3, 3, 49, 49, "", "SelectItem", "-1"), C("UIItemInspector"));
		}
		yield return O(p + "PreviousPage", Button(5, 290, 40, 25, "<", "ChangePage", "0"));
		yield return O(p + "NextPage", Button(295, 290, 40, 25, ">", "ChangePage", "1"));
	}

	// The emotes wheel (UIEmoteMenu), opened by a click on the player's own avatar while it stands idle: an emote button a code-known
	// emote (EmoteClicked with its name); over the members' emote (drawn under it), the group of disabled buttons shown to non-members (BlockedEmoteClicked).
	static IEnumerable<Obj> EmotesWheel()
	{
		const string m = "GlobalHud/HUD/EmotesWheel", p = m + "/";
		yield return O(m, MenuRoot(300, 180, 200, 200), C("UIEmoteMenu", "Backgrounds", Textures(2).ToArray()));
		yield return O(p + "CrowButton", Button(10, 80, 85, 40, "Crow", "EmoteClicked", "Crow01"));
		yield return O(p + "MusclePoseButton", W("UIButton", 105, 80, 85, 40, "MessageOnClick", "EmoteClicked", "MessageDataOnClick", "MusclePose01", "Content", new GUIContent("Muscles"), "Depth", 2));
		yield return O(p + "DisabledPremiumButtonGroup", W("UIContainer", 105, 80, 85, 40));
		yield return O(p + "DisabledPremiumButtonGroup/MusclePoseDisabled", Button(0, 0, 85, 40, "Members", "BlockedEmoteClicked", "MusclePose01"));
	}
}
