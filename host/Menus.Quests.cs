// The start: the HUD's NPC and quest menus (hidden children of the HUD, the objects each holds): the NPC dialog box, the
// quest description, the quest turn-in and its hands, the journal (QuestPending) with its quest line map and quest list,
// the failable quest notice (the NPC trade window: Menus.Vendor.cs); the NPC status icons; the voice-over controller that dialogs ask.
using System.Collections.Generic;
using System.Linq;
using A2m.Server;
using UnityEngine;

static partial class Host
{
	const string QuestHud = "GlobalHud/HUD/";

	static Comp ExitButton(float x, float y, float w, float h, string text, string window)
	{
		return W("UIExitButton", x, y, w, h, "MessageOnClick", "QuitMenu", "SendToHudWindow", true, "WindowToClose", "@" + QuestHud + window, "Content", new GUIContent(text));
	}

	// The dialog box (UIDialogBox: DialogText, DialogTitle, its background textures and buttons): Next and Previous turn
	// the pages, the last page's Exit closes it (the speaking NPC hears OnDialogBoxClose).
	static IEnumerable<Obj> DialogBoxMenu()
	{
		const string p = QuestHud + "DialogBox/";
		yield return O(p.TrimEnd('/'), MenuRoot(150, 380, 500, 150), C("UIDialogBox", "BackgroundTextures", Blanks(3), "Background", "@" + p + "Background",
			"ExitButton", "@" + p + "ExitButton", "NextButton", "@" + p + "NextButton", "PreviousButton", "@" + p + "PreviousButton"));
		yield return O(p + "Background", W("UILabel", 0, 0, 500, 150));
		yield return O(p + "DialogTitle", W("UITitle", 10, 5, 480, 25, "Content", new GUIContent()));
		yield return O(p + "DialogText", W("UIText", 10, 35, 480, 80));
		yield return O(p + "PreviousButton", Button(10, 115, 80, 30, "<", "DialogChange", "Prev"));
		yield return O(p + "NextButton", Button(410, 115, 80, 30, "Next", "DialogChange", "Next"));
		yield return O(p + "ExitButton", Button(410, 115, 80, 30, "OK", "CloseBubble"));
	}

	// An objective line of the quest windows and the journal: its check box and text.
	static GameObject ObjectiveLine() { return Tree("QuestObjectiveLine", O("QuestObjectiveLine", W("UIContainer", 0, 0, 300, 20)), O("QuestObjectiveLine/CheckBox", W("UILabel", 0, 0, 20, 20)), O("QuestObjectiveLine/Objective", W("UILabel", 25, 0, 275, 20))); }

	// The quest window's parts (UIQuestDescription and UIQuestTurnIn find them by name): title, marker, text, objectives,
	// the banana and reputation rewards, three reward items and five rewards to choose.
	static IEnumerable<Obj> QuestWindowParts(string menu)
	{
		string p = QuestHud + menu + "/";
		yield return O(p + "0_Background", W("UILabel", 0, 0, 500, 400));
		yield return O(p + "QuestLineTitle", W("UILabel", 20, 10, 460, 30));
		yield return O(p + "1_QuestMarker", W("UILabel", 460, 10, 30, 30));
		yield return O(p + "1_MonkeysNeeded", W("UILabel", 420, 10, 30, 30));
		yield return O(p + "LevelRequirement", W("UILabel", 20, 40, 200, 20));
		yield return O(p + "2_QuestInfo", W("UIContainer", 20, 60, 460, 190));
		yield return O(p + "2_QuestInfo/2_QI_Description", W("UILabel", 0, 0, 460, 80));
		yield return O(p + "2_QuestInfo/3_QI_Objectives", W("UIContainer", 0, 80, 460, 100));
		yield return O(p + "2_QuestInfo/4_QI_KeyMissing", W("UIContainer", 0, 160, 460, 30));
		yield return O(p + "2_QuestInfo/4_QI_KeyMissing/2_QI_KeyIcon", W("UILabel", 0, 0, 30, 30), C("UIItemInspector"));
		yield return O(p + "2_QuestInfo/4_QI_KeyMissing/3_QI_KeyCount", W("UILabel", 35, 0, 60, 30));
		yield return O(p + "3_Rewards", W("UIContainer", 20, 255, 460, 60));
		yield return O(p + "3_Rewards/5_RW_RewardTitle", W("UILabel", 0, 0, 200, 20, "Content", new GUIContent("Rewards:")));
		yield return O(p + "3_Rewards/2_BananaReputationContainer", W("UIContainer", 200, 20, 260, 40));
		yield return O(p + "3_Rewards/2_BananaReputationContainer/3_RW_BananaGain", W("UILabel", 0, 0, 60, 30));
		yield return O(p + "3_Rewards/2_BananaReputationContainer/4_RW_RewardBananaIcon", W("UILabel", 60, 0, 30, 30, "Content", new GUIContent("bananas")));
		yield return O(p + "3_Rewards/2_BananaReputationContainer/2_RW_ReputationGain", W("UILabel", 130, 0, 60, 30));
		yield return O(p + "3_Rewards/2_BananaReputationContainer/4_RW_RewardReputationIcon", W("UILabel", 190, 0, 30, 30, "Content", new GUIContent("xp")));
		for (int i = 1; i < 4; i++)
		{
			yield return O(p + "3_Rewards/4_RW_RewardItemPicture_" + i, W("UILabel", 40 * (i - 1), 20, 35, 35), C("UIItemInspector"));
			yield return O(p + "3_Rewards/6_RW_RewardItemQuantity_" + i, W("UILabel", 40 * (i - 1), 45, 35, 15));
		}
		yield return O(p + "4_ChooseReward", W("UIContainer", 20, 315, 460, 40));
		for (int i = 1; i < 6; i++)
		{
			yield return O(p + "4_ChooseReward/CR_RewardItemPicture_" + i, W("UIButton", 40 * (i - 1), 0, 35, 35), C("UIItemInspector"));
			yield return O(p + "4_ChooseReward/CR_RewardItemQuantity_" + i, W("UILabel", 40 * (i - 1), 25, 35, 15));
		}
		for (int i = 1; i < 5; i++) yield return O(p + (10 + i) + "_Or0" + i, W("UILabel", 40 * i - 5, 315, 10, 20));
	}

	static object[] QuestWindowValues()
	{
		return new object[] { "BackgroundPremium", Blanks(3), "ElementPremium", Blanks(3), "MonkeysNeeded", Blanks(4), "MonkeysNeededInspectorUIName", new[] { "", "", "", "" },
			"uiQuestType", Enumerable.Range(0, 4).Select(i => new UIQuestDescription.UIQuestType { QuestMarker = new Texture2D(1, 1), NpcTab = new Texture2D(1, 1) }).ToArray(),
			"CheckBox", new Texture2D(1, 1), "CheckBoxChecked", new Texture2D(1, 1), "ObjectifColor", Color.white, "ObjectifCompletedColor", Color.green, "ObjectifPrefab", ObjectiveLine() };
	}

	// The quest description that a quest giver opens (and the journal's details): OK closes it, which accepts and tracks the quest.
	static IEnumerable<Obj> QuestDescriptionMenu()
	{
		const string p = QuestHud + "QuestDescription/";
		yield return O(p.TrimEnd('/'), MenuRoot(150, 60, 500, 400), C("UIQuestDescription", QuestWindowValues()));
		foreach (Obj o in QuestWindowParts("QuestDescription")) yield return o;
		yield return O(p + "5_QuitButton", ExitButton(465, 5, 30, 30, "X", "QuestDescription"));
		yield return O(p + "5_GoThereButton", ExitButton(200, 360, 100, 30, "Go there", "QuestDescription"));
		yield return O(p + "5_NotNowButton", ExitButton(310, 360, 100, 30, "Not now", "QuestDescription"));
	}

	// The quest turn-in that the validator opens after the hands: Turn in (or Space) closes it, and the validator asks for the reward.
	static IEnumerable<Obj> QuestTurnInMenu()
	{
		const string p = QuestHud + "QuestTurnIn/";
		yield return O(p.TrimEnd('/'), MenuRoot(150, 60, 500, 400), C("UIQuestTurnIn", QuestWindowValues().Concat(new object[] { "PremiumHighlight", new Texture2D(1, 1) }).ToArray()));
		foreach (Obj o in QuestWindowParts("QuestTurnIn")) yield return o;
		yield return O(p + "5_QuitButton", ExitButton(465, 5, 30, 30, "X", "QuestTurnIn"));
		yield return O(p + "5_GoThereButton", ExitButton(200, 360, 100, 30, "Turn in", "QuestTurnIn"));
	}

	// The hands that show the quest done (UIHands: its hand label, a texture by cursor type: 0 an NPC, 1 the grab of a checkpoint, 2 a trade);
	// Continue closes them and the validator goes on to the turn-in.
	static IEnumerable<Obj> HandsMenu()
	{
		const string p = QuestHud + "Hands/";
		yield return O(p.TrimEnd('/'), MenuRoot(0, 0, 800, 600), C("UITransitionHandler"), C("UIHands", "Textures", Blanks(3)));
		yield return O(p + "LeftHand", W("UILabel", 350, 250, 100, 100, "Content", new GUIContent("Quest complete!")), C("UITransitionHandler"));
		yield return O(p + "ContinueButton", ExitButton(350, 360, 100, 30, "Continue", "Hands"));
	}

	// A quest of the journal's list (UIQuestItem: its title and quest type, the players it takes, the compass of the tracked quest
	// and its highlight; its row button tracks it (QuestSelected), ? shows its details (QuestInfos)).
	static GameObject JournalQuestItem()
	{
		// the root last: its fields name the parts, whose components are added first
		return Tree("QuestItem", O("QuestItem/Highlight", W("UILabel", 0, 0, 270, 40, "Depth", 3)),
			O("QuestItem/DetailIcon", W("UILabel", 5, 10, 20, 20, "Depth", 2)),
			O("QuestItem/3_QI_Title", W("UILabel", 30, 2, 170, 20, "Depth", 2)),
			O("QuestItem/3_QI_QuestType", W("UILabel", 30, 20, 170, 18, "Depth", 2)),
			O("QuestItem/7_QI_MonkeysNeeded", W("UILabel", 205, 10, 20, 20, "Depth", 2)),
			O("QuestItem/2_QI_Activate", W("UIButton", 0, 0, 225, 40, "Content", new GUIContent())),
			O("QuestItem/5_QI_ViewDetails", Button(230, 8, 35, 24, "?", "QuestInfos")),
			O("QuestItem", W("UIQuestItem", 0, 0, 270, 40, "DetailIcon", "@QuestItem/DetailIcon", "HighlightLabel", "@QuestItem/Highlight",
				"QuestItemBackground", Blanks(4), "ActivateButtonHighlight", Blanks(4), "DetailHighlight", Blanks(4), "Highlight", Blanks(2))));
	}

	// The pieces that the quest line map (UIQuestLineMap) lays out: the map itself (UIQuestMapList), a quest line's container and
	// title, a quest's node (its inspector tells the quest's state) and the bar to the next, the splits to a side line, the reward.
	static GameObject MapPiece(string name, float x, float y, float w, float h, params Comp[] more)
	{
		return Tree(name, O(name, new[] { W(name == "QuestLineMapList" || name == "QuestLineContainer" ? "UIContainer" : "UILabel", x, y, w, h) }.Concat(more).ToArray()));
	}

	// The journal (UIQuestPending, which J, the activity hub's Quests button and the menu bar's journal button open): the tribe's tab
	// and name, the list of the quests in the log (a scroll view of quest items, its scroll buttons), the quest line map of the tribe
	// beside it, the legend, X (its CloseMenu tracks the quest chosen in the list).
	static IEnumerable<Obj> QuestPendingMenu()
	{
		const string p = QuestHud + "QuestPending/", map = p + "QuestLineMap";
		yield return O(p.TrimEnd('/'), MenuRoot(40, 40, 700, 470), C("UIQuestPending", "TabButton", new[] { "@" + p + "Bone" }, "QuestScrollView", "@" + p + "QuestList",
			"QuestPrefab", JournalQuestItem(), "QuestCompleteIcon", new Texture2D(1, 1), "CompassIcon", new Texture2D(1, 1), "MonkeysNeeded", Blanks(4),
			"TribeBackgrounds", new List<UIQuestPending.TribeBackground> { new UIQuestPending.TribeBackground { Tribe = TribeType.Bone, Background = new Texture2D(1, 1) } }));
		yield return O(p + "Background", W("UILabel", 0, 0, 700, 470, "Depth", 6));
		yield return O(p + "TribeName", W("UILabel", 20, 10, 200, 30));
		yield return O(p + "Bone", Button(230, 10, 80, 25, "Bone", "SetTribe", "Bone"));
		yield return O(p + "MonkeyBackground", W("UILabel", 20, 380, 40, 40));
		yield return O(p + "MonkeyLabel", W("UILabel", 65, 380, 200, 40));
		yield return O(p + "LegendImage", W("UILabel", 430, 370, 260, 90));
		yield return O(p + "QuestList", W("UIScrollViewContainer", 10, 60, 280, 300));
		yield return O(p + "ScrollUp", Button(295, 60, 25, 25, "^", "ScrollUp"));
		yield return O(p + "ScrollDown", Button(295, 335, 25, 25, "v", "ScrollDown"));
		yield return O(map, W("UIContainer", 330, 60, 360, 300), C("UIQuestLineMap", "QuestLineElements", Blanks(15), "uiQuestLineMapPrefab", MapPiece("QuestLineMapList", 0, 0, 10, 10, C("UIQuestMapList")),
			"uiNodePrefab", MapPiece("QuestNode", 0, 20, 30, 30, C("UIInspector")), "uiNodeBarPrefab", MapPiece("QuestNodeBar", 30, 30, 36, 10),
			"uiNodeBarNextPrefab", MapPiece("QuestNodeBarNext", 30, 30, 36, 10), "uiNodeSplitPrefab", MapPiece("QuestNodeSplit", -36, 0, 36, 50),
			"uiNodeSplitStraightPrefab", MapPiece("QuestNodeSplitStraight", -36, 0, 10, 50), "uiQuestLineTitlePrefab", MapPiece("QuestLineTitle", 0, 0, 200, 20),
			"uiQuestLineContainerPrefab", MapPiece("QuestLineContainer", 0, 0, 100, 55), "uiRewardItemPrefab", MapPiece("QuestReward", 36, 20, 30, 30, C("UIItemInspector"))));
		yield return O(map + "/QuestLineHighlight", Hidden("UIButton", 0, 0, 360, 60));
		yield return O(p + "CloseButton", ExitButton(665, 5, 30, 30, "X", "QuestPending"));
	}

	// The failable quest notice that a mini quest (MiniQuestController) opens when it fails: its text, Retry (OnRetry) and Exit (OnAbort),
	// which the mini quest points at itself.
	static IEnumerable<Obj> FailableQuestMenu()
	{
		const string p = QuestHud + "FailableQuestMenu/FailableRetry/";
		yield return O(QuestHud + "FailableQuestMenu", MenuRoot(250, 150, 300, 180));
		yield return O(p.TrimEnd('/'), W("UIContainer", 0, 0, 300, 180));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 180, "Depth", 2));
		yield return O(p + "Description_Yellow", W("UILabel", 20, 20, 260, 80));
		yield return O(p + "ConfirmationButton", Button(30, 130, 110, 30, "Retry", "OnRetry"));
		yield return O(p + "ExitButton", Button(160, 130, 110, 30, "Exit", "OnAbort"));
	}

	static void AddQuestMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		var hud = DialogBoxMenu().Concat(QuestDescriptionMenu()).Concat(QuestTurnInMenu()).Concat(HandsMenu()).Concat(QuestPendingMenu()).Concat(FailableQuestMenu()).ToList();
		// the NPC's windows leave the HUD's input free: the dialog box shows its buttons only then, and reads the arrows and Space;
		// the journal stays open under the quest description that its ? opens (and takes its clicks again as it closes)
		hud.Add(O("GlobalHud/HUD", C("HUDWindow", "NPCIconList", NpcIcons(), "TribeOrb", "FX_TribeOrb", "DialogBox.BlockInput", false, "QuestDescription.BlockInput", false, "QuestTurnIn.BlockInput", false, "Hands.BlockInput", false,
			"QuestDescription.InteractionMenu", new List<string> { "QuestPending" })));
		scenes[scene] = scenes[scene].Concat(hud).ToArray();
		// the voice-over controller that the dialog box asks for an NPC's voice (none ships: the box shows at once)
		AddInitManagers(scenes, new[] { O("VoiceOverController", C("VoiceOverController")) });
	}
}
