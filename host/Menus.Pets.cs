// The start: the pet menus that the HUD opens by name: the pet masters' cards (the character's battle pets, one card a pet,
// the chosen pet's big card with its abilities, the evolution family), the match making (play the AI opponent at a
// difficulty, or another player) and the battle arena's own HUD (pet selection, the battle's pets, abilities, turns
// and results). No art: blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

static partial class Host
{
	// A script whose serialized fields name its parts: a child a widget field (named as the field without its underscore, of
	// the field's widget type, stacked down its parent), blank placeholders for its texture fields; the values given first
	// (fields and their values, buttons' messages by field as "field.MessageOnClick") take their place.
	static IEnumerable<Obj> Script(string path, Comp frame, string type, float w, float rowHeight, params object[] values)
	{
		var given = new List<object>();
		var messages = new Dictionary<string, string>();
		// Reads values two at a time; a trailing value without a partner is skipped, because i + 1
		// must stay below the length.
		for (int i = 0; i + 1 < values.Length; i += 2)
		{
			string name = (string)values[i];
			// "_evolvePetButton.MessageOnClick" with "EvolvePet" stores "EvolvePet" under
			// "_evolvePetButton" and is not passed on as a field.
			if (name.EndsWith(".MessageOnClick")) messages[name.Substring(0, name.Length - ".MessageOnClick".Length)] = (string)values[i + 1];
			else { given.Add(name); given.Add(values[i + 1]); }
		}
		var parts = new List<Obj>();
		// The set starts with the given pairs, so they come before any generated ones. row counts
		// only the widget children created.
		var set = new List<object>(given);
		int row = 0;
		foreach (FieldInfo f in TypeOf(type).GetFields(Members | BindingFlags.DeclaredOnly))
		{
			// Skips given fields, NonSerialized fields, and non-public fields without
			// SerializeField, as Unity's serializer does.
			if (given.Contains(f.Name) || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
			Type t = f.FieldType;
			object value = null;
			if (typeof(UIBaseComponent).IsAssignableFrom(t))
			{
				// The child is named after the field with its leading underscores trimmed:
				// "_evolvePetButton" becomes ".../evolvePetButton".
				string child = path + "/" + f.Name.TrimStart('_');
				string message;
				// Only an exact UIButton becomes a button, captioned with the trimmed name and
				// sending its stored message or an empty string. Other widgets use their type's
				// name. Children stack at y = rowHeight * row, so with a row height of 16 the
				// third sits at y 32.
				parts.Add(O(child, t == typeof(UIButton) ? Button(0, rowHeight * row, w, rowHeight, f.Name.TrimStart('_'), messages.TryGetValue(f.Name, out message) ? message : "") : W(t.Name, 0, rowHeight * row, w, rowHeight)));
				row++;
				value = "@" + child;
			}
			else if (t == typeof(Texture2D)) value = Blank();
			else if (t == typeof(Texture2D[])) value = BlankList(13).ToArray();
			else if (t == typeof(List<Texture2D>)) value = BlankList(13);
			if (value != null) { set.Add(f.Name); set.Add(value); }
		}
		// The script object is yielded first and its generated widgets after it.
		yield return O(path, frame, C(type, set.ToArray()));
		foreach (Obj o in parts) yield return o;
	}

	// A big pet card (UIPetBattlePetBigCardWithDetails): its labels and its abilities (UIPetBattlePetAbility), the evolve button.
	static IEnumerable<Obj> BigCard(string path, float x, float y)
	{
		var parts = new List<Obj>();
		var abilities = new List<object>();
		string[] names = { "_abilityOne", "_abilityTwo", "_abilityThree" };
		for (int i = 0; i < 3; i++)
		{
			string ability = path + "/Ability" + (i + 1);
			// Abilities sit at y 220, 280 and 340, so the third ends at 400, inside the card's
			// height of 420.
			parts.AddRange(Script(ability, W("UIContainer", 10, 220 + 60 * i, 280, 60), "UIPetBattlePetAbility", 140, 12));
			// Giving the three ability fields here makes Script skip them, so they point at these
			// ability objects instead of generated widgets.
			abilities.Add(names[i]); abilities.Add("@" + ability);
		}
		// The card's root comes first, then its widgets, then the three ability subtrees. The
		// evolve button's message is EvolvePet.
		return Script(path, W("UIContainer", x, y, 300, 420), "UIPetBattlePetBigCardWithDetails", 140, 16, abilities.Concat(new object[] { "_evolvePetButton.MessageOnClick", "EvolvePet",
			"_elementAssociation", new List<UIPetBattlePetsCard.ElementAssociation>() }).ToArray()).Concat(parts);
	}

	// The pet masters' cards (UIPetBattlePetsCardsMenu): twelve card slots (UIPetBattlePetsCard, three rows of four), the big card of
	// the chosen pet, the evolution family (three big cards), pages, battle points, the legend, and the way to the match making.
	static IEnumerable<Obj> PetBattlePetsCardMenu()
	{
		const string p = "GlobalHud/HUD/PetBattlePetsCardMenu", cards = p + "/Cards", family = p + "/EvolutionFamily";
		var parts = new List<Obj>();
		for (int i = 0; i < 12; i++)
			parts.AddRange(Script(cards + "/Card" + i, W("UIContainer", 0, 0, 100, 140), "UIPetBattlePetsCard", 100, 10, "_elementAssociationTextures", new List<UIPetBattlePetsCard.ElementAssociation>()));
		// At x 440 with a width of 300, the big card ends at 740, the menu's width.
		parts.AddRange(BigCard(p + "/BigCard", 440, 40));
		// The family container starts hidden. With a row height of 0, any widgets Script generates
		// for it sit at y 0 with zero height.
		parts.AddRange(Script(family, W("UIContainer", 0, 0, 740, 480, "Display", false), "UIPetBattlePetEvolutionFamily", 0, 0,
			"_tierCards", Enumerable.Range(1, 3).Select(i => "@" + family + "/Tier" + i).ToArray()));
		// The tier cards sit at x 0, 240 and 480, each at y 20.
		for (int i = 1; i <= 3; i++) parts.AddRange(BigCard(family + "/Tier" + i, 240 * (i - 1), 20));
		// The menu root and its fixed parts come first, followed by every card, big card and
		// family part.
		return new[]
		{
			O(p, MenuRoot(30, 40, 740, 520), C("UIPetBattlePetsCardsMenu", "_bigCardContainer", "@" + p + "/BigCard", "_petEvolutionFamilyContainer", "@" + family, "_cardsContainer", "@" + cards,
				"_spacingBetweenCards", new Vector2(105, 145), "_pageNumberLabel", "@" + p + "/PageNumber", "_totalBattlePointsLabel", "@" + p + "/BattlePoints", "_legendPopup", "@" + p + "/Legend",
				"_nextButton", "@" + p + "/NextButton", "_previousButton", "@" + p + "/PreviousButton", "_showPetEvolutionFamily", "@" + p + "/EvolutionButton", "_legendButton", "@" + p + "/LegendButton")),
			O(p + "/Title", W("UILabel", 10, 5, 300, 30, "Content", new GUIContent("Pet Masters"))),
			O(p + "/BattlePoints", W("UILabel", 320, 5, 100, 30)),
			O(p + "/CloseButton", Button(700, 5, 30, 30, "X", "QuitMenu", "PetBattlePetsCardMenu")),
			O(cards, W("UIContainer", 10, 40, 420, 440)),
			O(p + "/PreviousButton", Button(10, 485, 40, 30, "<", "GotoPreviousPage")),
			O(p + "/PageNumber", W("UILabel", 60, 485, 60, 30)),
			O(p + "/NextButton", Button(130, 485, 40, 30, ">", "GotoNextPage")),
			O(p + "/EvolutionButton", Button(180, 485, 90, 30, "Evolutions", "OpenEvolutionDisplay")),
			O(p + "/LegendButton", Button(280, 485, 60, 30, "Legend", "")),
			O(p + "/Legend", W("UILabel", 280, 400, 150, 80)),
			O(p + "/BattleButton", Button(600, 485, 130, 30, "Battle!", "OpenMenu", "PetBattleArenaMatchMaking")),
		}.Concat(parts);
	}

	// The match making (UIPetMastersMatchMaking): a battle against the AI opponent at one of three difficulties, or against a player.
	static IEnumerable<Obj> PetBattleArenaMatchMaking()
	{
		const string p = "GlobalHud/HUD/PetBattleArenaMatchMaking";
		yield return O(p, MenuRoot(250, 150, 300, 250), C("UIPetMastersMatchMaking"));
		yield return O(p + "/Title", W("UILabel", 10, 5, 240, 30, "Content", new GUIContent("Pet Masters Arena")));
		yield return O(p + "/CloseButton", Button(260, 5, 30, 30, "X", "QuitMenu", "PetBattleArenaMatchMaking"));
		string[] difficulties = { "Easy", "Medium", "Hard" };
		// Buttons at y 50, 95 and 140, each 35 high. The argument is the difficulty word that also
		// ends the caption.
		for (int i = 0; i < 3; i++) yield return O(p + "/Ai" + difficulties[i], Button(20, 50 + 45 * i, 260, 35, "Play the computer: " + difficulties[i], "OnPlayAi", difficulties[i]));
		yield return O(p + "/PvP", Button(20, 190, 260, 35, "Play a player", "OnPlayPvP"));
	}

	// The arena's HUD (PetBattleArenaHUDWindow under PetBattleArena): the pet selection (the character's pets and the rental ones
	// to drag onto the three places, the timer, the inspected card), the battle (each pet's health, name, states and floating
	// numbers, the chosen pet's two abilities, the turn and its timer, skip, quit, help, the ability sliders) and the results.
	static IEnumerable<Obj> PetBattleArena()
	{
		const string p = "GlobalHud/HUD/PetBattleArena", sel = p + "/SelectionUI", battle = p + "/BattleUI", bg = sel + "/PetSelectionUIBackground", card = sel + "/PetCardInspect";
		// The root gets its timers (20 and 30 seconds), six ability popup positions 130 apart at y
		// 420, and named objects for its highlight and effect fields. The death effect's object
		// holds a child with a ParticleEmitter.
		var o = new List<Obj>
		{
			O(p, MenuRoot(0, 0, 800, 600), C("PetBattleArenaHUDWindow", "RentalPets", new[] { 5101, 5002, 5102, 5003, 5103 }, "TIMER_SEC", 20, "TURN_TIMER_SEC", 30,
				"PetSelectionPetBGs", BlankList(5).ToArray(), "BattleHUDHealthBlinkFrames", BlankList(4).ToArray(), "AbilityPopupPosArray", Enumerable.Range(0, 6).Select(i => new Vector2(130 * i, 420)).ToArray(),
				"TierCardBGs", BlankList(3).ToArray(), "ElementalBGs", BlankList(13).ToArray(), "ElementalIcons", BlankList(13).ToArray(), "_yourTurnTexture", Blank(), "_opponentTurnTexture", Blank(),
				"petHighlightPrefab", O("PetHighlight"), "petRollOverHighlightPrefab", O("PetRollOverHighlight"), "petAvailableHighlightPrefab", O("PetAvailableHighlight"),
				"targetEnemyPrefab", O("TargetEnemy"), "targetFriendlyPrefab", O("TargetFriendly"), "cooldownVFXPrefab", O("CooldownVFX"), "stunVFXPrefab", O("StunVFX"),
				"deathVFXPrefab", Tree("DeathVFX", O("DeathVFX"), O("DeathVFX/Particles", C("ParticleEmitter"))), "shieldVFXPrefab", O("ShieldVFX"), "dmgShieldVFXPrefab", O("DmgShieldVFX"),
				"petSpawnSmokeVFXPrefab", O("PetSpawnSmoke"), "EndgameWinningVFX", O("EndgameWinning"))),
			// the pet selection
			O(sel, W("UIContainer", 0, 0, 800, 600)),
			O(bg, W("UIContainer", 200, 420, 400, 170)),
			O(bg + "/MyPets", W("UIContainer", 10, 10, 380, 150)),
			O(sel + "/BattleBtn", Button(306, 380, 120, 35, "Battle!", "PetSelectionStartBattle")),
			O(sel + "/SelectPetsLabel", W("UILabel", 306, 380, 200, 30, "Content", new GUIContent("Select three pets"))),
			O(sel + "/ArrowLeft", Button(160, 480, 35, 35, "<", "PetSelectionLeftArrow")),
			O(sel + "/ArrowRight", Button(605, 480, 35, 35, ">", "PetSelectionRightArrow")),
			O(sel + "/Player1Selecting", W("UILabel", 20, 60, 200, 30, "Content", new GUIContent("Selecting..."))),
			O(sel + "/Player2Selecting", W("UILabel", 580, 60, 200, 30, "Content", new GUIContent("Selecting..."))),
			O(sel + "/TimerBG", W("UIContainer", 370, 20, 60, 40)),
			O(sel + "/TimerBG/TimerBGText", W("UILabel", 0, 0, 60, 40)),
			O(sel + "/PetDragOffIcon", W("UIContainer", 0, 0, 40, 40)),
			O(card, W("UIContainer", 20, 100, 200, 300)),
		};
		// Player one's targets sit at x 100, 187 and 274, player two's at 447, 534 and 621, each
		// 80 wide at y 250.
		for (int i = 1; i <= 3; i++)
		{
			// over the arena's pet places (x -6, -4, -2 and 2, 4, 6 as the arena camera shows them), whose colliders take the drop
			o.Add(O(sel + "/PetDragP1P" + i, W("UILabel", 100 + 87 * (i - 1), 250, 80, 30)));
			o.Add(O(sel + "/PetDragP2P" + i, W("UILabel", 447 + 87 * (i - 1), 250, 80, 30)));
		}
		// Nine slots 42 apart: slot 9 sits at x 336 and ends at 376, inside the 380-wide MyPets.
		// Each button also gets a drag handler with DragIcon.
		for (int i = 1; i <= 9; i++)
		{
			float x = 42 * (i - 1);
			o.Add(O(bg + "/MyPets/MyPet" + i + "Button", Button(x, 0, 40, 40, "", ""), C("UIMouseEventsHandler", "PrefabObjectDrag", DragIcon)));
			// The icon shares the button's rect. Below it, the quantity sits at y 40 and the
			// try-me label at y 55, ending at 70.
			o.Add(O(bg + "/MyPets/MyPet" + i, W("UILabel", x, 0, 40, 40)));
			o.Add(O(bg + "/MyPets/MyPet" + i + "Quantity", W("UILabel", x, 40, 40, 15)));
			o.Add(O(bg + "/MyPets/MyPet" + i + "TryMe", W("UILabel", x, 55, 40, 15)));
		}
		// Every inspected card label starts at the card's origin, 200x20.
		foreach (string part in new[] { "CardAbility1Name", "CardAbility2Name", "CardAbility2Type1OverIconText", "CardAccuracy", "CardBGColor", "CardHP", "CardLevel", "CardName", "CardPetIcon" })
			o.Add(O(card + "/" + part, W("UILabel", 0, 0, 200, 20)));
		o.Add(O(card + "/CardBG", W("UIContainer", 0, 0, 200, 300)));
		// 2 abilities × 4 types × 3 parts gives 24 labels, named like
		// "CardAbility2Type3RoundsText".
		for (int a = 1; a <= 2; a++)
			for (int i = 1; i <= 4; i++)
				foreach (string part in new[] { "Icon", "Text", "RoundsText" }) o.Add(O(card + "/CardAbility" + a + "Type" + i + part, W("UILabel", 0, 0, 60, 20)));
		// the battle
		o.AddRange(new[]
		{
			O(battle, W("UIContainer", 0, 0, 800, 600)),
			O(battle + "/Bottom", W("UIContainer", 300, 540, 200, 50)),
			O(battle + "/Bottom/SkipButton", Button(120, 10, 80, 30, "Skip", "PetBattleArenaSkipTurn")),
			O(battle + "/Bottom/TurnStatus", W("UILabel", 0, 10, 110, 30)),
			O(battle + "/TopLeft", W("UIContainer", 0, 0, 200, 40)),
			O(battle + "/TopLeft/QuitButton", Button(0, 0, 80, 30, "Quit", "PetBattleArenaQuit")),
			O(battle + "/TopLeft/HelpButton", Button(90, 0, 80, 30, "Help", "PetBattleArenaHelpButton")),
			O(battle + "/TimerBG", W("UIContainer", 370, 5, 60, 40)),
			O(battle + "/TimerBG/TimerText", W("UILabel", 0, 0, 60, 40)),
			O(battle + "/SkippingTurnBG", W("UIContainer", 300, 250, 200, 40)),
			O(battle + "/SkippingTurnBG/SkippingTurnText", W("UILabel", 0, 0, 200, 40)),
			O(battle + "/AbilityContainer", W("UIContainer", 0, 420, 260, 100)),
			O(battle + "/AbilityContainer/AbilityButtonBG", W("UIContainer", 0, 0, 260, 100)),
			O(battle + "/AbilityContainer/AbilityButtonBG/Ability1Button", Button(0, 0, 125, 40, "Ability 1", "PetBattleArenaAbility1")),
			O(battle + "/AbilityContainer/AbilityButtonBG/Ability2Button", Button(130, 0, 125, 40, "Ability 2", "PetBattleArenaAbility2")),
			O(battle + "/BattleHelp", W("UIContainer", 200, 100, 400, 300)),
			O(battle + "/BattleHelp/HelpCloseButton", Button(360, 5, 30, 30, "X", "PetBattleHelpScreenClose")),
			O(battle + "/BattleHelp/HelpOKButton", Button(150, 250, 100, 30, "OK", "PetBattleHelpScreenClose")),
			O(battle + "/TopLeftAbilitySlider", W("UIContainer", 0, 50, 250, 40)),
			O(battle + "/TopLeftAbilitySlider/LeftAbilityPetIcon", W("UILabel", 0, 0, 40, 40)),
			O(battle + "/TopLeftAbilitySlider/LeftAbilityText", W("UILabel", 45, 0, 200, 40)),
			O(battle + "/TopRightAbilitySlider", W("UIContainer", 550, 50, 250, 40)),
			O(battle + "/TopRightAbilitySlider/RightAbilityPetIcon", W("UILabel", 0, 0, 40, 40)),
			O(battle + "/TopRightAbilitySlider/RightAbilityText", W("UILabel", 45, 0, 200, 40)),
			O(battle + "/StateTooltip", W("UIContainer", 300, 300, 200, 60)),
			O(battle + "/StateTooltip/TooltipText10", W("UIText", 0, 0, 200, 30)),
			O(battle + "/StateTooltip/TooltipText12", W("UIText", 0, 30, 200, 30)),
		});
		// Six labels sit under the two ability buttons at y 45, at x 0 and 130.
		foreach (string part in new[] { "Icon", "Text", "CheckMark" })
			for (int i = 1; i <= 2; i++) o.Add(O(battle + "/AbilityContainer/AbilityButtonBG/Ability" + i + "Button" + part, W("UILabel", 130 * (i - 1), 45, 125, 20)));
		// Placed at y -120, so it sits above the ability container, which starts at y 420; Script
		// stacks its widgets 10 apart.
		o.AddRange(Script(battle + "/AbilityContainer/AbilityInspectBG", W("UIContainer", 0, -120, 260, 110), "UIPetBattleArenaAbilityInspect", 120, 10));
		// Player one's pets sit at x 10, 140 and 270, player two's at 410, 540 and 670; the last
		// ends at 790, inside the width of 800.
		for (int side = 1; side <= 2; side++)
			for (int i = 1; i <= 3; i++)
			{
				string pet = battle + "/P" + side + "Pet" + i;
				float x = side == 1 ? 10 + 130 * (i - 1) : 410 + 130 * (i - 1);
				o.Add(O(pet, W("UIContainer", x, 100, 120, 50), C("UIPetBattleHealthBarDisplay", "PetAliveTexture", Blank(), "PetDeadTexture", Blank())));
				o.Add(O(pet + "/Name", W("UILabel", 0, 0, 120, 20)));
				o.Add(O(pet + "/HealthBar", W("UILabel", 0, 20, 120, 10)));
				o.Add(O(pet + "/HealthBarFill", W("UILabel", 0, 20, 120, 10)));
				o.Add(O(pet + "/HealthBarBlink", W("UILabel", 0, 20, 120, 10)));
				o.Add(O(pet + "/HealthText", W("UILabel", 0, 30, 120, 20)));
				// "P1Pet1Top" is a sibling of "P1Pet1", not a child, because the path is joined
				// without a slash. It sits at y 150, right under the panel's 100 + 50.
				o.Add(O(pet + "Top", W("UIContainer", x, 150, 120, 25)));
				foreach (string state in new[] { "CooldownBG", "Stun", "HideBG", "ShieldBG", "DmgShieldBG" })
					o.Add(O(pet + "Top/" + state, W("UIContainer", 0, 0, 24, 24)));
				// ShieldBG holds two texts, cooldown and mitigation; the other states hold one
				// each.
				foreach (string text in new[] { "CooldownBG/CooldownText", "Stun/CooldownText", "HideBG/CooldownText", "ShieldBG/CooldownText", "ShieldBG/MitigationText", "DmgShieldBG/DamageText" })
					o.Add(O(pet + "Top/" + text, W("UILabel", 0, 0, 24, 24)));
				// Spans y 60 to 100, ending where the pet's panel begins.
				o.Add(O(pet + "Above", W("UIContainer", x, 60, 120, 40)));
				foreach (string text in new[] { "Miss", "Hide", "Heal", "Stun", "Shield", "Block", "FloatNumber" })
					o.Add(O(pet + "Above/" + text, W("UILabel", 0, 0, 120, 20)));
			}
		// the results
		o.AddRange(Script(p + "/ResultsUI", W("UIContainer", 150, 50, 500, 500), "UIPetBattleResults", 240, 12,
			"_resultsBubblesPositions", new[] { 100f, 160f, 220f }, "ResultsBG", new[] { Named("PetArenaWinner"), Named("PetArenaLoser"), Named("PetArenaSurrender") },
			"_petResultsUIGoHomeButton", "@" + p + "/ResultsUI/GoHome", "_homeButtonNonSurrenderPos", new Vector2(250, 460)));
		// Yielded after the results' Script output, at the position given above.
		o.Add(O(p + "/ResultsUI/GoHome", Button(250, 460, 120, 30, "Go home", "PetBattleResultsGoHome")));
		return o;
	}

	/// <summary>
	/// A fresh blank whose name is set, for fields that tell textures apart by name.
	/// </summary>
	static Texture2D Named(string name) { Texture2D t = Blank(); t.name = name; return t; }

	static void AddPetMenus(Dictionary<string, Obj[]> scenes, string hudScene)
	{
		// Managers are added first, then the three menus appended to the HUD scene's array, then
		// the prefabs; the scene indexer throws if hudScene is absent.
		AddInitManagers(scenes, PetManagers());
		scenes[hudScene] = scenes[hudScene].Concat(PetBattlePetsCardMenu()).Concat(PetBattleArenaMatchMaking()).Concat(PetBattleArena()).ToArray();
		AddPetPrefabs();
	}
}
