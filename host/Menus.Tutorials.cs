// The start: the tutorials. The tutorial manager that the HUD keeps (UITutorialManager, with one active validator object
// a tutorial that a trigger may start), the init scene's tutorial trigger controller, the
// tutorial menus that the HUD opens by name (the tutorial bank holding the tutorials, the tutorial dialog, the navigator),
// the companion dialog that a companion event downloads before it opens it, and the companion trigger that the level
// places (TRG_Companion). No art: blank placeholders.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// The tutorial bank (the category menu of the tutorials that TutorialsXML files under "TutorialBank"): a tutorial a
	// UITutorial, its steps its children in name order; each step shows one message of TutorialMessage by its key, at the
	// anchor (a point of the screen over the avatar), and waits for its time, a skip or the right arrow.
	static IEnumerable<Obj> TutorialBank()
	{
		const string p = "GlobalHud/HUD/TutorialBank", welcome = p + "/Welcome";
		yield return O(p, MenuRoot(0, 0, 800, 600));
		yield return O(p + "/Anchor", W("UILabel", 380, 330, 40, 40));
		yield return O(welcome, C("UITutorial", "Name", "Welcome"));
		foreach (string step in new[] { "Welcome01", "Welcome02" })
			yield return O(welcome + "/" + step, C("TutorialButtonInteraction", "Description", step, "UIItem", "@" + p + "/Anchor", "ConditionType", "Wait", "TimeToWait", 6f, "ShowHintArrow", true));
	}

	// The tutorial dialog (UITutorialDialog): the hint bubble (its three background slices, text and skip button) and its arrow.
	static IEnumerable<Obj> TutorialDialog()
	{
		const string p = "GlobalHud/HUD/TutorialDialog", hint = p + "/HintWindow";
		yield return O(p, MenuRoot(0, 0, 800, 600), C("UITutorialDialog"));
		yield return O(hint, W("UIContainer", 0, 0, 300, 120));
		yield return O(hint + "/HintBackgroung_top", W("UILabel", 0, 0, 300, 20, "Depth", 3));
		yield return O(hint + "/HintBackgroung_mid", W("UILabel", 0, 20, 300, 40, "Depth", 3));
		yield return O(hint + "/HintBackgroung_bottom", W("UILabel", 0, 60, 300, 20, "Depth", 3));
		yield return O(hint + "/HintText", W("UIText", 10, 10, 280, 60));
		yield return O(hint + "/HintSkip", Button(220, 10, 70, 25, "Skip", "OnSkip"));
		yield return O(p + "/HintArrow", W("UILabel", 0, 0, 20, 20));
	}

	// The tutorial navigator (UITutorialNavigator): a category row (UITutorialCategory) a category of the navigator's tutorials,
	// each listing its tutorials (UITutorialElement) with a play button.
	static IEnumerable<Obj> TutorialNavigator()
	{
		const string p = "GlobalHud/HUD/TutorialNavigator";
		GameObject element = Tree("TutorialElement", O("TutorialElement", W("UIContainer", 0, 0, 260, 30), C("UITutorialElement")),
			O("TutorialElement/Background", W("UILabel", 0, 0, 260, 30, "Depth", 3)), O("TutorialElement/Name", W("UILabel", 10, 0, 180, 30)),
			O("TutorialElement/CompletedIcon", W("UILabel", 190, 5, 20, 20)), O("TutorialElement/PlayButton", Button(215, 0, 40, 30, "Play", "")));
		GameObject category = Tree("TutorialCategory", O("TutorialCategory", W("UIContainer", 0, 0, 280, 40), C("UITutorialCategory", "ElementsScrollView", "@TutorialCategory/TutorialList/Tutorials",
				"ElementPrefab", element, "UpArrow", Blank(), "DownArrow", Blank())),
			O("TutorialCategory/TutorialCategoryBackground", W("UIContainer", 0, 0, 280, 40)), O("TutorialCategory/TutorialCategoryBackground/TC_Name", W("UILabel", 10, 0, 220, 40)),
			O("TutorialCategory/TutorialCategoryBackground/TC_Arrow", W("UILabel", 240, 10, 20, 20)), O("TutorialCategory/TutorialCategoryBackground/TC_Button", Button(0, 0, 280, 40, "", "")),
			O("TutorialCategory/TutorialList", W("UIContainer", 10, 40, 270, 0)), O("TutorialCategory/TutorialList/Tutorials", W("UIScrollViewContainer", 0, 0, 270, 0)));
		yield return O(p, MenuRoot(250, 100, 300, 400), C("UITutorialNavigator", "ElementsScrollView", "@" + p + "/Categories", "ElementPrefab", category, "ArrowSortUp", Blank(), "ArrowSortDown", Blank()));
		yield return O(p + "/Title", W("UILabel", 10, 5, 240, 30, "Content", new GUIContent("Tutorials")));
		yield return O(p + "/CloseButton", Button(260, 5, 30, 30, "X", "QuitMenu", "TutorialNavigator"));
		yield return O(p + "/Categories", W("UIScrollViewContainer", 10, 40, 280, 350));
	}

	// The companion dialog (UIDialogBox): the message in pages, its title and icon, previous, next and exit. A companion event
	// downloads it by name before it opens it, so it is a bundle (www/Bundles/CompanionDialog), as the zone title is.
	static void AddCompanionDialog()
	{
		const string p = "CompanionDialog";
		Player.AddResource("HUD/CompanionDialog", Tree(p, O(p, W("UIContainer", 200, 380, 400, 160), C("UIDialogBox", "Background", "@" + p + "/DialogBackgroung_1",
				"ExitButton", "@" + p + "/ExitButton", "NextButton", "@" + p + "/NextButton", "PreviousButton", "@" + p + "/PreviousButton", "BackgroundTextures", new[] { Blank(), Blank(), Blank() })),
			O(p + "/DialogBackgroung_1", W("UILabel", 0, 0, 400, 160, "Depth", 3)), O(p + "/DialogBackgroung_2", W("UILabel", 0, 0, 60, 60, "Depth", 3)),
			O(p + "/Icon", W("UILabel", 5, 5, 50, 50)), O(p + "/DialogTitle", W("UITitle", 60, 5, 330, 25, "Content", new GUIContent())), O(p + "/DialogText", W("UIText", 60, 35, 330, 90)),
			O(p + "/PreviousButton", Button(60, 125, 60, 30, "<", "DialogChange", "Prev")), O(p + "/NextButton", Button(270, 125, 60, 30, ">", "DialogChange", "Next")),
			O(p + "/ExitButton", Button(335, 125, 60, 30, "OK", "CloseBubble"))));
	}

	// The companion trigger: a trigger box whose companion event (CompanionEvent, by level id and object id) starts a tutorial.
	static void AddCompanionTriggerPrefab()
	{
		Player.AddResource("Level/TRG_Companion", Player.CreatePrefab("TRG_Companion", go =>
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(0.5f, 3f, 4f);   // narrow: it stands between the spawn and the crate at the town square's left end
			go.AddComponent<CompanionTriggerController>();
			PrefabLevelEditorInfo info = go.AddComponent<PrefabLevelEditorInfo>();
			info.Name = "Companion trigger";
			info.Tribe = TribeFilters.TribeType.General;
		}));
	}

	static void AddTutorials(Dictionary<string, Obj[]> scenes, string hudScene)
	{
		AddInitManagers(scenes, new[] { O("TutorialTriggerController", C("TutorialTriggerController")) });   // (the voice-over controller comes with the quests)
		// the tutorial dialog opens over the tutorial bank that runs it (and over any menu that a tutorial points into)
		scenes[hudScene] = scenes[hudScene].Concat(new[] { O("GlobalHud/HUD", C("HUDWindow", "TutorialDialog.InteractionMenuAll", true)),
				O("GlobalHud/HUD/TutorialManager", C("UITutorialManager")), O("GlobalHud/HUD/TutorialManager/TutorialBank_Welcome") })
			.Concat(TutorialBank()).Concat(TutorialDialog()).Concat(TutorialNavigator()).ToArray();
		AddCompanionDialog();
		AddCompanionTriggerPrefab();
	}
}
