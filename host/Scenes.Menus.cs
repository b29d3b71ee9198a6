// The start: the HUD's menus that the HUD opens by name (hidden children of the HUD, the objects each holds).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	// A menu's root: inactive in the scene, the HUD makes a copy of it when the menu opens.
	static Comp MenuRoot(float x, float y, float w, float h) { return W("UIContainer", x, y, w, h, "gameObject.active", false); }
	static Comp Button(float x, float y, float w, float h, string text, string message, string data = "")
	{
		return W("UIButton", x, y, w, h, "MessageOnClick", message, "MessageDataOnClick", data, "Content", new GUIContent(text));
	}

	// The options window (UIOptionsWindow): each setting's value label in Background (QualitySettings, MusicSettings...)
	// between its Previous and Next buttons, the bug report and quit buttons, accept and cancel.
	static IEnumerable<Obj> OptionsMenu()
	{
		const string p = "GlobalHud/HUD/OptionsMenu/Background/";
		yield return O("GlobalHud/HUD/OptionsMenu", MenuRoot(250, 50, 300, 330), C("UIOptionsWindow"));
		yield return O(p.TrimEnd('/'), W("UIContainer", 0, 0, 300, 330));
		yield return O(p + "Title", W("UILabel", 10, 10, 280, 30, "Content", new GUIContent("Options")));
		var rows = new[] { new[] { "Quality", "QualitySettings", "QualityUpdate" }, new[] { "Music", "MusicSettings", "VolumeUpdate" },
			new[] { "Sound FX", "SFXSettings", "SFXUpdate" }, new[] { "Voice", "VOSettings", "VOUpdate" } };
		for (int i = 0; i < rows.Length; i++)
		{
			float y = 50 + 45 * i;
			yield return O(p + rows[i][1] + "Name", W("UILabel", 10, y, 90, 30, "Content", new GUIContent(rows[i][0])));
			yield return O(p + rows[i][1] + "Previous", Button(100, y, 30, 30, "<", rows[i][2], "Previous"));
			yield return O(p + rows[i][1], W("UILabel", 135, y, 120, 30));
			yield return O(p + rows[i][1] + "Next", Button(260, y, 30, 30, ">", rows[i][2], "Next"));
		}
		yield return O(p + "ReportBugButton", Button(10, 230, 135, 30, "Report a bug", "OnSubmitBugButtonPressed"), C("UIInspector"));
		yield return O(p + "QuitGameButton", Button(155, 230, 135, 30, "Quit game", "OnQuitGameButtonPressed"));
		yield return O(p + "AcceptButton", Button(10, 285, 135, 35, "Accept", "AcceptChanges"));
		yield return O(p + "CancelButton", Button(155, 285, 135, 35, "Cancel", "QuitMenu", "OptionsMenu"));
	}

	static void AddMenus(Dictionary<string, Obj[]> scenes)
	{
		string scene = scenes.First(s => s.Value.Any(o => o.Path == "GlobalHud/HUD")).Key;
		// the HUD's settings button opens the options window (HUDWindow.ShowSettingsButton shows and hides it); it stands beside the
		// HUD's frame, not in it, so that it shows on the selection screen too, where the frame is hidden and the window opens on its own
		scenes[scene] = scenes[scene].Concat(new[]
		{
			O("GlobalHud/Settings", W("UIContainer", 600, 10, 70, 30, "Depth", 1, "TriggerTooltip", false)),
			O("GlobalHud/Settings/OptionsButton", W("UIButton", 0, 0, 70, 30, "MessageOnClick", "OpenMenu", "MessageDataOnClick", "OptionsMenu", "Content", new GUIContent("Options"),
				"ObjectToMessage", "@GlobalHud/HUD", "MessageToParent", false)),
			O("GlobalHud/HUD", C("HUDWindow", "SettingsButton", "@GlobalHud/Settings/OptionsButton")),
		}).Concat(OptionsMenu()).ToArray();
		AddPopupMenus(scenes, scene);
		AddQuestMenus(scenes, scene);
		AddVendorMenus(scenes, scene);
		AddLevelMenus(scenes, scene);
		AddReportMenus(scenes, scene);
		AddTravelMenus(scene, scenes);
		AddSocialMenus(scenes, scene);
		AddInventoryMenus(scenes, scene);
		AddShopMenus(scenes, scene);
		AddInstantBuyMenus(scenes, scene);
		AddTradeMenus(scenes, scene);
		AddAchievementMenus(scenes, scene);
		AddTutorials(scenes, scene);
		AddPetMenus(scenes, scene);
		AddDelayedMenus(scenes, scene);
		AddLootMenus(scenes, scene);
		AddInspectMenus(scenes, scene);
	}
}
