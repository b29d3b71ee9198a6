// The start: the inventory window that the menu bar's inventory button (key I) opens and the recipe book of its craft button,
// hidden children of the HUD. The inventory: the items
// (UIInventory: the filter tabs, the grid of 20 slots (a wardrobe slot dropped on one unequips), bananas, premium balance, trash (items dropped on it), pages, trade) on the left, the paper doll
// (UIPaperDoll: the wardrobe slots, UIWardRobe each, the stats, the level and the avatar's picture) on the right.
// Screen places (800x600): the window left of the side menu bar. While it is open the inventory docks the HUD's quick slots at
// 475,332 (UIInventory.MoveCombatQuickSlot), under the avatar's picture, where the window leaves a hole: its background is
// drawn around it and the window itself takes no hover, so that the quick slots, drawn before the window, are the part under
// the mouse there, and an item dragged from the grid drops on a quick slot.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	const string InventoryMenu = "GlobalHud/HUD/Inventory";

	// What a dragged item shows under the mouse (UIMouseEventsHandler.PrefabObjectDrag).
	static readonly GameObject DragIcon = Tree("DragIcon", O("DragIcon", W("UILabel", 0, 0, 40, 40)));

	// The filter tabs (UIBaseInventory.TabsButtons is indexed by the filter's value): equipment, consumables, wardrobe.
	static readonly string[][] InventoryTabs = { new[] { "Equipment", "62" }, new[] { "Consumables", "28" }, new[] { "Wardrobe", "60" } };

	// The grid's slot i (1..20), hidden as an empty slot is until the shown list fills it: the object, its button (click selects, double click uses; a drag carries "prefab_count"),
	// the item's inspector (the HUD's inspector shows it under the mouse), rarity, icon, quantity, the lock icons, the message label and the delayed use overlay.
	static IEnumerable<Obj> InventorySlot(string grid, int i, float x, float y)
	{
		string slot = grid + "/InventoryGridObject_" + i;
		yield return O(slot, W("UIContainer", x, y, 80, 80, "MessageOnDragObject", "OnDragObjectAction", "Display", false));
		yield return O(slot + "/InventoryGridBtn_" + i, W("UIButton", 4, 3, 72, 72, "MessageOnClick", "InventoryItemSelected", "MessageOnDoubleClick", "UseInventoryItem", "Content", new GUIContent()),
			C("UIMouseEventsHandler", "PrefabObjectDrag", DragIcon), C("UIItemInspector"));
		yield return O(slot + "/InventoryGridRarity", W("UILabel", 0, 0, 80, 80, "Depth", 3));
		yield return O(slot + "/InventoryGridIcon", W("UILabel", 10, 10, 60, 60, "Depth", 2));
		yield return O(slot + "/InventoryGridQuantity", W("UILabel", 50, 55, 28, 20, "Depth", -1));
		yield return O(slot + "/InventoryMemberLockIcon", Hidden("UILabel", 5, 5, 20, 20));
		yield return O(slot + "/InventoryLevelLockIcon", Hidden("UILabel", 5, 5, 20, 20));
		yield return O(slot + "/InventoryMessageLabel", Hidden("UILabel", 0, 50, 80, 30));
		yield return O(slot + "/CooldownOverlay", W("UICooldownTimerOverlay", 0, 0, 80, 80, "Display", false, "Depth", 1));
		yield return O(slot + "/CooldownOverlay/Background", W("UILabel", 0, 0, 80, 80));
	}

	// The items side: the tabs over the grid (5 x 4), and under it the balances, trash, pages and trade.
	static IEnumerable<Obj> InventoryItemsSide()
	{
		const string side = InventoryMenu + "/3_ItemsSide", grid = side + "/1_InventoryGrid";
		yield return O(side, W("UIContainer", 10, 10, 410, 450));
		for (int t = 0; t < InventoryTabs.Length; t++)
			yield return O(side + "/0_Tab" + InventoryTabs[t][0], Button(5 + 100 * t, 0, 95, 25, InventoryTabs[t][0], "SetItemType", InventoryTabs[t][1]));
		yield return O(grid, W("UIContainer", 5, 30, 400, 320));
		for (int i = 0; i < 20; i++)
			foreach (Obj o in InventorySlot(grid, i + 1, 80 * (i % 5), 80 * (i / 5))) yield return o;
		yield return O(side + "/3_Bananas", W("UILabel", 5, 360, 90, 25));
		yield return O(side + "/4_ZenveLin", W("UILabel", 100, 360, 90, 25));
		yield return O(side + "/7_TrashButton", W("UIButton", 200, 360, 60, 25, "MessageOnDragObject", "OnTrashObjectAction", "Content", new GUIContent("Trash")));
		yield return O(side + "/9_PrevPage", Button(270, 360, 30, 25, "<", "ChangePage", "Prev"));
		yield return O(side + "/PageCountLabel", W("UILabel", 300, 360, 50, 25));
		yield return O(side + "/10_NextPage", Button(350, 360, 30, 25, ">", "ChangePage", "Next"));
		yield return O(side + "/11_TradeButton", Button(5, 395, 90, 25, "Trade", "OpenTrade"));
	}

	// The paper doll side: the avatar's picture (the paper doll camera's texture) with the wardrobe slots around it (double click or
	// a drag onto the items unequips), the level, the docked quick slots' place under the picture, and under it the stats (a label
	// and its button each).
	static IEnumerable<Obj> InventoryPaperDollSide()
	{
		const string side = InventoryMenu + "/4_PaperDollSide", slots = side + "/0_PD_BodySlots";
		string[] parts = { "Head", "Legs", "Torso", "UpperFace", "LowerFace", "Ears", "Wrist", "Backpack", "Tail", "Scalp" };
		var doll = new List<object> { "PaperDollWindow", "@" + side + "/1_PaperDollWindow", "StatsButtons", new string[0] };
		foreach (string part in parts) doll.AddRange(new object[] { part + "_EquipObj", "@" + slots + "/" + part });
		yield return O(side, W("UIContainer", 430, 10, 280, 450, "TriggerTooltip", false), C("UIPaperDoll", doll.ToArray()));   // over the hole: no hover
		yield return O(slots, W("UIContainer", 0, 30, 280, 230));
		for (int i = 0; i < parts.Length; i++)
		{
			float x = i < 5 ? 0 : 236, y = 46 * (i % 5);
			yield return O(slots + "/" + parts[i], W("UIButton", x, y, 44, 44, "MessageOnDoubleClick", "OnUnequip", "Content", new GUIContent(), "Depth", -1),
				C("UIMouseEventsHandler", "Drag", true, "PrefabObjectDrag", DragIcon), C("UIItemInspector"), C("UIWardRobe"));
			yield return O(slots + "/" + parts[i] + "Label", W("UILabel", x, y, 44, 44, "Content", new GUIContent(parts[i])));
		}
		yield return O(side + "/1_PaperDollWindow", W("UITexture", 60, 30, 160, 230));
		yield return O(side + "/5_Model3d", W("UIContainer", 60, 30, 160, 230));
		yield return O(side + "/2_LevelLbl", W("UILabel", 0, 0, 280, 25), C("UIInspector"));
		string[][] rows = { new[] { "3_PD_Resistances", "0_Health", "1_ResBlunt", "2_ResFire", "3_ResEarth", "4_ResAir", "5_ResIce" },
			new[] { "4_PD_Attacks", "0_Healing", "1_AttackBlunt", "2_AttackFire", "3_AttackEarth", "4_AttackAir", "5_AttackIce" } };
		for (int r = 0; r < rows.Length; r++)
		{
			string row = side + "/" + rows[r][0];
			yield return O(row, W("UIContainer", 0, 312 + 47 * r, 280, 45));
			for (int s = 1; s < rows[r].Length; s++)
			{
				yield return O(row + "/" + rows[r][s], W("UILabel", 45 * (s - 1), 0, 45, 45, "Depth", 1), C("UIAnimation"));
				yield return O(row + "/" + rows[r][s] + "Button", W("UIButton", 45 * (s - 1) + 3, 0, 40, 45, "MessageOnClick", "SlotsStatsHighlight", "MessageDataOnClick", (6 * r + s - 1).ToString()));
			}
		}
	}

	static IEnumerable<Obj> InventoryWindow()
	{
		yield return O(InventoryMenu, W("UIContainer", 20, 60, 720, 470, "gameObject.active", false, "TriggerTooltip", false), C("UIInventory", "TabsButtons", Enumerable.Range(0, 63).Select(i =>
			InventoryTabs.Where(t => t[1] == i.ToString()).Select(t => "@" + InventoryMenu + "/3_ItemsSide/0_Tab" + t[0]).FirstOrDefault()).ToArray(),
			"BucketTextures", Blanks(4), "BucketHoverTextures", Blanks(2), "BucketOnClickTextures", Blanks(2), "MessageLabelReadyDelayedItem", new Texture2D(1, 1)));
		// the background around the docked quick slots' hole (455,272 to 685,317 in the window)
		yield return O(InventoryMenu + "/Background", W("UILabel", 0, 0, 720, 272, "Depth", 5));
		yield return O(InventoryMenu + "/BackgroundLeftOfQuickSlots", W("UILabel", 0, 272, 455, 45, "Depth", 5));
		yield return O(InventoryMenu + "/BackgroundRightOfQuickSlots", W("UILabel", 685, 272, 35, 45, "Depth", 5));
		yield return O(InventoryMenu + "/BackgroundUnderQuickSlots", W("UILabel", 0, 317, 720, 153, "Depth", 5));
		yield return O(InventoryMenu + "/Close", W("UIExitButton", 690, 5, 25, 25, "MessageOnClick", "QuitMenu", "SendToHudWindow", true, "WindowToClose", "@" + InventoryMenu, "Content", new GUIContent("X")));
		yield return O(InventoryMenu + "/MonkeyBackground", Hidden("UILabel", 490, 40, 160, 230));
		yield return O(InventoryMenu + "/MonkeyLabel", Hidden("UILabel", 490, 140, 160, 30));
		const string pet = InventoryMenu + "/9_Pet";
		yield return O(pet, Hidden("UIContainer", 430, 415, 280, 50));
		foreach (string label in new[] { "PetName", "PetEnergyBg", "PetEnergyBar", "PetEnergyValue" }) yield return O(pet + "/" + label, W("UILabel", 0, 0, 280, 20));
		foreach (Obj o in InventoryItemsSide().Concat(InventoryPaperDollSide())) yield return o;
	}

	// The recipe book (UICrafting): the book's two sections (gear, alchemy) with their filters (body parts, potion types) over the
	// recipes of a page (UIRecipe each: its button selects it), and on the right the selected recipe's item, its ingredients (what
	// the inventory holds of each / what it takes) and Create, which asks how many (the quantity chooser) and crafts them.
	static IEnumerable<Obj> RecipeBookWindow()
	{
		const string p = "GlobalHud/HUD/RecipeBook/";
		Comp Label(float x, float y, float w, float h) { return W("UILabel", x, y, w, h); }
		var entries = new List<Obj>();
		var catalogs = new Dictionary<string, string[]>();
		foreach (var book in new[] { new { Name = "13_TailoringCatalog", Count = 5 }, new { Name = "14_AlchemyCatalog", Count = 4 } })
		{
			entries.Add(O(p + book.Name, W("UIContainer", 10, 75, 280, 300)));
			catalogs[book.Name] = Enumerable.Range(0, book.Count).Select(i => "@" + p + book.Name + "/Recipe" + i).ToArray();
			for (int i = 0; i < book.Count; i++)
			{
				string r = p + book.Name + "/Recipe" + i;
				entries.Add(O(r, W("UIContainer", 0, 60 * i, 280, 55), C("UIRecipe", "Button", "@" + r + "/0_RecipeButton", "EmptyContainer", new Texture2D(1, 1))));
				entries.Add(O(r + "/0_RecipeButton", W("UIButton", 0, 0, 280, 55, "MessageOnClick", "OnSelectRecipe", "Depth", 1)));
				entries.Add(O(r + "/1_RecipeIcon", Label(5, 5, 45, 45), C("UIItemInspector")));
				entries.Add(O(r + "/2_RecipeName", Label(55, 5, 195, 45)));
				entries.Add(O(r + "/3_RecipeRarityIcon", Label(255, 5, 20, 20)));
			}
		}
		yield return O(p.TrimEnd('/'), MenuRoot(100, 60, 600, 440), C("UICrafting", "SelectedItem", "@" + p + "3_SelectedItem",
			"RequiredIngredients", Enumerable.Range(1, 4).Select(i => "@" + p + "4_RequiredIngredient" + i).ToArray(),
			"TailorCatalog", catalogs["13_TailoringCatalog"], "AlchemyCatalog", catalogs["14_AlchemyCatalog"], "BodyParts", "@" + p + "6_BodyParts", "PotionTypes", "@" + p + "7_PotionTypes",
			"EmptyIngredientLeft", new Texture2D(1, 1), "EmptyIngredientRight", new Texture2D(1, 1), "TailoringBook", new Texture2D(1, 1), "AlchemyBook", new Texture2D(1, 1),
			"TailoringBookNoTab", new Texture2D(1, 1), "AlchemyBookNoTab", new Texture2D(1, 1), "CraftableOnlyMouseHover", new Texture2D(1, 1), "CraftableOnlyMouseClick", new Texture2D(1, 1)));
		yield return O(p + "00_Background", W("UILabel", 0, 0, 600, 440, "Depth", 5));
		yield return O(p + "Close", Button(570, 5, 25, 25, "X", "QuitMenu", "RecipeBook"));
		yield return O(p + "1_CurrentPage", Label(130, 10, 110, 25));
		yield return O(p + "2_CurrentBookSection", Label(10, 10, 110, 25));
		yield return O(p + "12_TailoringButton", Button(400, 10, 80, 25, "Gear", "OnTailoringSection"));
		yield return O(p + "11_AlchemyButton", Button(485, 10, 80, 25, "Alchemy", "OnAlchemySection"));
		string[] bodyParts = { "0_BP_Head", "1_BP_Scalp", "2_BP_UpperFace", "3_BP_LowerFace", "4_BP_Ears", "5_BP_Shirt", "6_BP_Wrist", "7_BP_Back", "8_BP_Legs", "9_BP_Tail", "10_BP_Weapon" };
		yield return O(p + "6_BodyParts", W("UIContainer", 10, 40, 280, 30));
		for (int i = 0; i < bodyParts.Length; i++)
			yield return O(p + "6_BodyParts/" + bodyParts[i], Button(25 * i, 0, 24, 30, bodyParts[i].Substring(bodyParts[i].IndexOf("_BP_") + 4, 1), "OnChangeBodyFilter", i.ToString()));
		string[] potionTypes = { "0_PT_Potions", "1_PT_Elixirs", "2_PT_Bombs", "3_PT_Refined", "4_PT_Purified" };
		yield return O(p + "7_PotionTypes", W("UIContainer", 10, 40, 280, 30));
		for (int i = 0; i < potionTypes.Length; i++)
			yield return O(p + "7_PotionTypes/" + potionTypes[i], Button(56 * i, 0, 54, 30, potionTypes[i].Substring(5), "OnChangePotionFilter", i.ToString()));
		foreach (Obj o in entries) yield return o;
		yield return O(p + "3_SelectedItem", W("UIContainer", 310, 40, 280, 130));
		yield return O(p + "3_SelectedItem/1_SI_Icon", Label(0, 0, 60, 60), C("UIItemInspector"));
		yield return O(p + "3_SelectedItem/2_SI_Name", Label(70, 0, 210, 25));
		yield return O(p + "3_SelectedItem/3_SI_Description", Label(70, 30, 210, 52));
		for (int i = 1; i <= 4; i++)
		{
			string ing = p + "4_RequiredIngredient" + i;
			yield return O(ing, W("UIContainer", 310 + 70 * (i - 1), 180, 65, 65));
			yield return O(ing + "/0_Cooldown", W("UIContainer", 0, 0, 65, 65, "Depth", -1));
			yield return O(ing + "/0_Cooldown/Time", Label(0, 0, 65, 65));
			yield return O(ing + "/1_ReqIng" + i + "_Icon", Label(5, 5, 55, 40), C("UIItemInspector"));
			yield return O(ing + "/2_ReqIng" + i + "_Number", Label(5, 45, 55, 20));
		}
		yield return O(p + "5_CraftNowButton", Button(310, 260, 130, 25, "Craftable only", "OnChangeCraftNowFilter"));
		yield return O(p + "8_CreateButton", Button(450, 380, 130, 35, "Create", "OnCreate"));
		yield return O(p + "9_PreviousPageButton", Button(10, 390, 40, 25, "<", "OnPreviousPage"));
		yield return O(p + "10_NextPageButton", Button(250, 390, 40, 25, ">", "OnNextPage"));
		yield return O(p + "17_ErrorText", Hidden("UILabel", 310, 300, 280, 25));
		yield return O(p + "18_PostIt", Label(10, 200, 280, 60));
		yield return O(p + "19_DoneCrafting", W("UILabel", 310, 330, 280, 40, "Content", new GUIContent("Done!")), C("UITransitionHandler"));
	}

	static void AddInventoryMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		// the rarity backgrounds of the slots (a slot shows the one of its item's rarity, 1..5) and the paper doll's picture
		// the main asset of the item bundle www/Bundles.vgmt/jokeEdible01, which a quick slot uses (an empty item prefab)
		Player.AddResource("VirtualGoods/jokeEdible01", Player.CreatePrefab("jokeEdible01", go => { }));
		var hud = InventoryWindow().Concat(RecipeBookWindow()).Concat(new[] { O("GlobalHud/HUD", C("HUDWindow", "ItemRarityBackground", Blanks(5), "PaperDollTexture", new RenderTexture(160, 300, 16))) });
		scenes[scene] = scenes[scene].Concat(hud).ToArray();
	}
}
