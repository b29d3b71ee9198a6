// The start: the inspect window that the contextual menu on another player's avatar, the friends notebook and the party open
// (UIInspectMenu), a hidden child of the HUD: the inspected player's wardrobe slots (UIWardRobe each, the items that the
// player wears, from its character data) around its picture (the paper doll camera's texture), its level, name and tribe,
// and the resistances and attacks of what it wears.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	static IEnumerable<Obj> InspectWindow()
	{
		const string m = "GlobalHud/HUD/InspectMenu", side = m + "/4_PaperDollSide", slots = side + "/0_PD_BodySlots";
		string[] parts = { "Head", "Legs", "Torso", "UpperFace", "LowerFace", "Ears", "Wrist", "Backpack", "Tail", "Scalp" };
		var fields = new List<object> { "PaperDollWindow", "@" + side + "/1_PaperDollWindow", "tribeIcons", Blanks(4) };
		foreach (string part in parts) fields.AddRange(new object[] { part + "_EquipObj", "@" + slots + "/" + part });
		yield return O(m, MenuRoot(250, 60, 300, 470), C("UIInspectMenu", fields.ToArray()));
		yield return O(m + "/Background", W("UILabel", 0, 0, 300, 470, "Depth", 5));
		yield return O(m + "/Close", W("UIExitButton", 270, 5, 25, 25, "MessageOnClick", "QuitMenu", "SendToHudWindow", true, "WindowToClose", "@" + m, "Content", new GUIContent("X")));
		yield return O(side, W("UIContainer", 10, 10, 280, 450));
		yield return O(side + "/8_PlayerName", W("UILabel", 0, 0, 140, 25));
		yield return O(side + "/2_Level", W("UILabel", 140, 0, 120, 25));
		yield return O(side + "/7_Tribe", W("UILabel", 0, 335, 280, 40));
		yield return O(slots, W("UIContainer", 0, 30, 280, 300));
		for (int i = 0; i < parts.Length; i++)
		{
			float x = i < 5 ? 0 : 225, y = 60 * (i % 5);
			yield return O(slots + "/" + parts[i], W("UIButton", x, y, 55, 55, "Content", new GUIContent(), "Depth", -1), C("UIItemInspector"), C("UIWardRobe"));
			yield return O(slots + "/" + parts[i] + "Label", W("UILabel", x, y, 55, 55, "Content", new GUIContent(parts[i])));
		}
		yield return O(side + "/1_PaperDollWindow", W("UITexture", 60, 30, 160, 300));
		yield return O(m + "/5_Model3d", W("UIContainer", 70, 40, 160, 300));
		string[][] rows = { new[] { "3_PD_Resistances", "0_Health", "1_ResBlunt", "2_ResFire", "3_ResPoison", "5_ResIce", "6_ResAir" },
			new[] { "4_PD_Attacks", "0_Healing", "1_AttackBlunt", "2_AttackFire", "3_AttackPoison", "5_AttackIce", "6_AttackAir" } };
		for (int r = 0; r < rows.Length; r++)
		{
			yield return O(side + "/" + rows[r][0], W("UIContainer", 0, 380 + 35 * r, 280, 30));
			for (int s = 1; s < rows[r].Length; s++)
				yield return O(side + "/" + rows[r][0] + "/" + rows[r][s], W("UILabel", 23.5f + 47 * (s - 1), 0, 45, 30));
		}
	}

	static void AddInspectMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		scenes[scene] = scenes[scene].Concat(InspectWindow()).ToArray();
	}
}
