// The start: the avatar editor's creation bundles (Customization, PF_CCS_AllTribes01, NameGenerator) and the
// contextual popup that PrefabSelectors names by default, as the prefabs that www/Bundles/<name>.1.unity3d name.
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	/// <summary>
	/// Builds a UIButton that shows text and, when clicked, sends message with data. Data is empty
	/// unless it is given.
	/// </summary>
	static Comp EditorButton(float x, float y, float w, float h, string text, string message, string data = "")
	{
		return W("UIButton", x, y, w, h, "MessageOnClick", message, "MessageDataOnClick", data, "Content", new GUIContent(text));
	}

	// A popup of choices (UICustomization and UINameGenerator find the grid in it): hidden, its grid sends the chosen index.
	static Obj[] ChoiceGrid(string path, float x, float y, float w, float h, int columns, string message)
	{
		// The grid sits at the popup's origin and has the same size, so it fills the popup;
		// columns sets how many choices go in each row.
		return new[]
		{
			O(path, W("UIContainer", x, y, w, h, "Display", false)),
			O(path + "/Grid", W("UISelectionGrid", 0, 0, w, h, "XCount", columns, "Toggle", true, "MessageOnClick", message)),
		};
	}

	/// <summary>
	/// Returns n contents, each a new 1×1 texture; when n is 0 the array is empty.
	/// </summary>
	static GUIContent[] Pictures(int n) { return Enumerable.Range(0, n).Select(i => new GUIContent(new Texture2D(1, 1))).ToArray(); }

	// The creation screen (UICustomization): gender, face, fur and hair choices around the model, each popup beside its button
	// (the left ones below the HUD's party panel, which the HUD draws over this screen).
	static GameObject CustomizationPrefab()
	{
		AnimationClip pose = new AnimationClip();
		// The model is a VisualMonkey root carrying Animation, SkinnedMeshCombiner and
		// CustomAvatarController, plus a Body child with a SkinnedMeshRenderer.
		GameObject monkey = Tree("VisualMonkey", O("VisualMonkey", C("Animation"), C("SkinnedMeshCombiner"), C("CustomAvatarController")), O("VisualMonkey/Body", C("SkinnedMeshRenderer")));
		// eight swatches: fur and skin colour, the hair colour that goes with it
		CustomizationColorInfo[] colours = Enumerable.Range(0, 8).Select(i => new CustomizationColorInfo
		{
			texture = new Texture2D(1, 1), furColor = Color.Lerp(new Color(0.96f, 0.82f, 0.59f), new Color(0.3f, 0.15f, 0.07f), i / 7f), hairColor = Color.Lerp(Color.white, Color.black, i / 7f)
		}).ToArray();
		// The list alternates field names and their values. A value such as
		// "@Customization/FaceSelection" names the part at that path in this tree. Both colour
		// lists get the same eight swatches: with i / 7, the fur goes from the light tone at i = 0
		// to the dark tone exactly at i = 7, and i = 3 sits about 0.43 of the way.
		var values = new object[]
		{
			"VisualMonkey", monkey, "defaultAvatarScale", Vector3.one,
			"maleFaceSelectionOptions", Pictures(4), "femaleFaceSelectionOptions", Pictures(4), "maleHairSelectionOptions", Pictures(4), "femaleHairSelectionOptions", Pictures(4),
			"furColorOptions", colours, "hairColorOptions", colours,
			"faceSelectionContainer", "@Customization/FaceSelection", "faceSelectionButton", "@Customization/FaceButton",
			"furSelectionContainer", "@Customization/FurSelection", "furSelectionButton", "@Customization/FurButton",
			"hairSelectionContainer", "@Customization/HairSelection", "hairSelectionButton", "@Customization/HairButton",
			"hairColorSelectionContainer", "@Customization/HairColorSelection", "hairColorSelectionButton", "@Customization/HairColorButton",
			"maleGenderButton", "@Customization/MaleButton", "femaleGenderButton", "@Customization/FemaleButton", "randomButton", "@Customization/RandomButton",
		};
		string[] clips = { "MonkeyNormalAnim", "MonkeyLookAnim", "GenderFemaleINAnim", "GenderFemaleLOOPAnim", "GenderFemaleOUTAnim", "GenderMaleOUTAnim", "FaceINAnim", "FaceLOOPAnim",
			"FaceOUTAnim", "SkinLOOPAnim", "HairStyleINAnim", "HairStyleLOOPAnim", "HairStyleOUTAnim", "HairColorINAnim", "HairColorLOOPAnim", "HairColorOUTAnim" };
		// Eighteen sound fields, each paired with the Voice of its own name.
		string[] sounds = { "FaceINSound", "FaceLOOPSound", "FaceOUTSound", "GenderINSound", "GenderLOOPSound", "GenderMaleOutSound", "GenderFemaleOutSound", "HairStyleINSound",
			"HairStyleLOOPSound", "HairStyleOUTSound", "HairColorINSound", "HairColorLOOPSound", "HairColorOUTSound", "SkinLoopSound", "NinjaDescriptionSound",
			"VikingDescriptionSound", "WizardDescriptionSound", "PirateDescriptionSound" };
		// Every name is followed by its value, so the list keeps alternating; for example
		// "FaceINAnim" becomes "FaceINAnim", pose.
		values = values.Concat(clips.SelectMany(c => new object[] { c, pose })).Concat(sounds.SelectMany(s => new object[] { s, Voice(s) })).ToArray();
		// Positions are on an 800×600 screen. The gender buttons send "male" or "female". The
		// confirmation's Yes and No buttons send "true" or "false" with the same message, and the
		// quit dialog's No button sends empty data.
		Obj[] parts =
		{
			O("Customization", W("UIContainer", 0, 0, 800, 600, "TriggerTooltip", false)),
			O("Customization/MaleButton", EditorButton(300, 20, 90, 30, "Male", "SetGender", "male")),
			O("Customization/FemaleButton", EditorButton(410, 20, 90, 30, "Female", "SetGender", "female")),
			O("Customization/FaceButton", EditorButton(20, 260, 100, 40, "Face", "FaceSelectionClicked")),
			O("Customization/FurButton", EditorButton(20, 320, 100, 40, "Fur", "FurSelectionClicked")),
			O("Customization/HairButton", EditorButton(680, 100, 100, 40, "Hair", "HairSelectionClicked")),
			O("Customization/HairColorButton", EditorButton(680, 160, 100, 40, "Hair colour", "HairColorSelectionClicked")),
			O("Customization/RandomButton", EditorButton(680, 220, 100, 40, "Random look", "RandomizeCustomization")),
			O("Customization/BackButton", EditorButton(20, 540, 100, 40, "Back", "BackButtonClick")),
			O("Customization/ConfirmationContainer", W("UIContainer", 200, 200, 400, 200, "Display", false)),
			O("Customization/ConfirmationContainer/BlackBackground", W("UILabel", 0, 0, 400, 200)),
			O("Customization/ConfirmationContainer/Information", W("UILabel", 20, 20, 360, 100)),
			O("Customization/ConfirmationContainer/Yes", EditorButton(80, 150, 100, 30, "Yes", "ConfirmationAccepted", "true")),
			O("Customization/ConfirmationContainer/No", EditorButton(220, 150, 100, 30, "No", "ConfirmationAccepted", "false")),
			O("Customization/ExitGameConfirmation", W("UIContainer", 200, 200, 400, 200)),
			O("Customization/ExitGameConfirmation/Question", W("UILabel", 20, 20, 360, 100, "Content", new GUIContent("Quit the game?"))),
			O("Customization/ExitGameConfirmation/Yes", EditorButton(80, 150, 100, 30, "Yes", "OnQuitGameButtonPressed", "true")),
			O("Customization/ExitGameConfirmation/No", EditorButton(220, 150, 100, 30, "No", "OnQuitGameButtonPressed")),
		};
		// Each popup starts 10 pixels beside its button, on the same row. The Face button spans 20
		// to 120, so its popup begins at 130. The Hair button starts at 680, so its 200-wide popup
		// at 470 ends at 670. Face and hair grids use 2 columns; the colour grids use 4.
		parts = parts.Concat(ChoiceGrid("Customization/FaceSelection", 130, 260, 200, 100, 2, "SetFace")).Concat(ChoiceGrid("Customization/FurSelection", 130, 320, 200, 100, 4, "SetFur"))
			.Concat(ChoiceGrid("Customization/HairSelection", 470, 100, 200, 100, 2, "SetHair")).Concat(ChoiceGrid("Customization/HairColorSelection", 470, 160, 200, 100, 4, "SetHairColor")).ToArray();
		// the script last: Tree sets a part's values as it adds it, so the parts it names are there by then
		return Tree("Customization", parts.Concat(new[] { O("Customization", C("UICustomization", values)) }).ToArray());
	}

	// The name generator (UINameGenerator): three syllables with their lists, a random name, the name's OK; the taken-name
	// choices and the tribe choice it falls back on.
	static GameObject NameGeneratorPrefab()
	{
		// n is both the root's name and the prefix of every path below it.
		const string n = "NameGenerator";
		Obj[] parts =
		{
			O(n, W("UIContainer", 0, 0, 800, 600, "TriggerTooltip", false)),
			// the script (moved last below: see CustomizationPrefab)
			O(n, C("UINameGenerator", "SyllableMenu1", "@NameGenerator/Name/Syllable1/Menu", "SyllableMenu2", "@NameGenerator/Name/Syllable2/Menu",
				"SyllableMenu3", "@NameGenerator/Name/Syllable3/Menu", "NinjaTribeButton", "@NameGenerator/TribeSelectionPopupContainer/Samurai", "VikingTribeButton", "@NameGenerator/TribeSelectionPopupContainer/Iroquois",
				"PirateTribeButton", "@NameGenerator/TribeSelectionPopupContainer/Mafia", "WizardTribeButton", "@NameGenerator/TribeSelectionPopupContainer/Gladiator", "OkTribeButton", "@NameGenerator/TribeSelectionPopupContainer/OkButton")),
			O(n + "/Name", W("UIContainer", 150, 200, 500, 390, "TriggerTooltip", false)),
			O(n + "/Name/RandomButton", EditorButton(0, 340, 160, 40, "Random name", "Randomize")),
			O(n + "/Name/OkButton", EditorButton(340, 340, 160, 40, "Create", "NameChosen")),
			O(n + "/UnavailableContainer", W("UIContainer", 200, 150, 400, 300, "Display", false)),
			O(n + "/UnavailableContainer/Information", W("UILabel", 20, 20, 360, 40)),
			O(n + "/UnavailableContainer/CancelButton", EditorButton(150, 250, 100, 30, "Cancel", "AlternativeChoice", "4")),
			O(n + "/TribeSelectionPopupContainer", W("UIContainer", 200, 150, 400, 300, "Display", false)),
			O(n + "/TribeSelectionPopupContainer/OkButton", EditorButton(150, 250, 100, 30, "OK", "AdoptMonkey")),
			O(n + "/LoadingTimer", W("UIContainer", 300, 250, 200, 100, "Display", false)),
			O(n + "/LoadingTimer/Background", W("UILabel", 0, 0, 200, 100)),
		};
		// The three syllable columns sit 170 apart, at x = 0, 170 and 340. Each toggle button
		// sends i − 1 (0 to 2), and each menu grid sends SelectSyllable1Name, SelectSyllable2Name
		// or SelectSyllable3Name.
		for (int i = 1; i <= 3; i++)
		{
			string s = n + "/Name/Syllable" + i;
			parts = parts.Concat(new[] { O(s, W("UIContainer", 170 * (i - 1), 0, 160, 330, "TriggerTooltip", false)), O(s + "/SyllableButton" + i, EditorButton(0, 290, 160, 40, "", "ToggleSyllableMenu", (i - 1).ToString())) })
				.Concat(ChoiceGrid(s + "/Menu", 0, 0, 160, 280, 1, "SelectSyllable" + i + "Name")).ToArray();
		}
		// Four alternative-name buttons sit at y = 70, 110, 150 and 190 and send "0" to "3"; the
		// Cancel button sends "4" with the same message.
		for (int i = 0; i < 4; i++) parts = parts.Concat(new[] { O(n + "/UnavailableContainer/Choice" + i, EditorButton(20, 70 + 40 * i, 360, 30, "", "AlternativeChoice", i.ToString())) }).ToArray();
		// These names must match the paths the script's tribe-button fields point at. Each button
		// is 85 wide and placed at 20 + 95 × i, giving x = 20, 115, 210 and 305 with 10-pixel
		// gaps. Each button sends "TRIBE_" plus its upper-cased name, for example "TRIBE_SAMURAI".
		string[] tribes = { "Samurai", "Iroquois", "Mafia", "Gladiator" };
		for (int i = 0; i < tribes.Length; i++)
			parts = parts.Concat(new[] { O(n + "/TribeSelectionPopupContainer/" + tribes[i], EditorButton(20 + 95 * i, 100, 85, 40, tribes[i], "SetTribe", "TRIBE_" + tribes[i].ToUpperInvariant())) }).ToArray();
		// The loops above only append, so index 1 is still the script. It is left out by position
		// and appended last.
		return Tree(n, parts.Where((o, i) => i != 1).Concat(new[] { parts[1] }).ToArray());
	}

	// The default contextual popup (membership): its exit button closes the menu that holds it, its goto button reaches the popup's accept.
	static GameObject ContextualPopupPrefab()
	{
		const string p = "ContextualPopupMembership";
		// Only the root carries UIContextualPopup. The goto button sends AcceptButtonClick with
		// "avatar", and the close button is a UIExitButton that sends QuitMenu.
		return Tree(p,
			O(p, W("UIContainer", 0, 0, 400, 300), C("UIContextualPopup")),
			O(p + "/Title", W("UILabel", 20, 20, 360, 160, "Content", new GUIContent("Members only: become a member to create more characters."))),
			O(p + "/GotoButton", EditorButton(40, 230, 150, 40, "Become a member", "AcceptButtonClick", "avatar")),
			O(p + "/ExitButton", W("UIExitButton", 210, 230, 150, 40, "MessageOnClick", "QuitMenu", "Content", new GUIContent("Close"))));
	}

	/// <summary>
	/// Each prefab is built anew here and added under its resource name, so calling this again
	/// builds new objects.
	/// </summary>
	static void AddAvatarEditorPrefabs()
	{
		Player.AddResource("AvatarEditor/Customization", CustomizationPrefab());
		// the creation scene: the tribe backgrounds slide in AllBackgrounds, seen by its camera
		Player.AddResource("AvatarEditor/PF_CCS_AllTribes01", Tree("PF_CCS_AllTribes01", O("PF_CCS_AllTribes01/AllBackgrounds"), O("PF_CCS_AllTribes01/Camera_CRS", C("Camera"))));
		Player.AddResource("AvatarEditor/NameGenerator", NameGeneratorPrefab());
		// The popup is filed under HUD instead of AvatarEditor.
		Player.AddResource("HUD/ContextualPopupMembership", ContextualPopupPrefab());
	}
}
