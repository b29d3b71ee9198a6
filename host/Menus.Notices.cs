// The start: the notices of the world that the HUD opens by name: the zone operators' notice
// (ZoneControl, which ServerManager fills with the notice's action, level, message and countdown);
// and the level-up reward window (LevelUpMenu), a popup bundle of the server stand-in that the
// notifications' container downloads for a message center's level-up with a reward.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	static IEnumerable<Obj> NoticeMenus()
	{
		const string z = "GlobalHud/HUD/ZoneControl", p = z + "/";
		// the notice stays up beside the other windows (the zone title of the level it comes in opens after it)
		yield return O("GlobalHud/HUD", C("HUDWindow", "ZoneControl.InteractionMenuAll", true));
		yield return O(z, MenuRoot(200, 150, 400, 240));
		yield return O(p + "Background", W("UILabel", 0, 0, 400, 240));
		foreach (var label in new[] { new { Name = "Action", Y = 20 }, new { Name = "ForwardToLevel", Y = 55 }, new { Name = "Message", Y = 90 }, new { Name = "Countdown", Y = 150 } })
			yield return O(p + label.Name, W("UILabel", 20, label.Y, 360, label.Name == "Message" ? 55 : 30));
		yield return O(p + "OkButton", Button(150, 195, 100, 30, "OK", "QuitMenu", "ZoneControl"));
	}

	// The level-up window (UILevelUpMenu): the level on the paper doll's side, the gift item (button, icon, rarity), the
	// register and mall buttons; Continue closes it (QuitMenu, which deletes its message and ends the notifications).
	static void AddLevelUpMenuBundle()
	{
		const string m = "LevelUpMenu", p = m + "/";
		Player.AddResource("HUD/" + m, Tree(m,
			O(m, W("UIContainer", 130, 100, 543, 366), C("UILevelUpMenu", "RegisteredImage", new Texture2D(1, 1), "NotRegisteredImage", new Texture2D(1, 1))),
			O(p + "4_PaperDollSide", W("UIContainer", 0, 0, 543, 366)),
			O(p + "4_PaperDollSide/1_Title", W("UILabel", 20, 10, 500, 40, "Content", new GUIContent("Level up!"))),
			O(p + "4_PaperDollSide/2_Level", W("UILabel", 20, 60, 300, 40)),
			O(p + "GiftItem", W("UIContainer", 380, 120, 120, 120, "Display", false)),
			O(p + "GiftItem/Rarity", W("UILabel", 0, 0, 120, 120)),
			O(p + "GiftItem/Icon", W("UILabel", 10, 10, 100, 100)),
			O(p + "GiftItem/Button", W("UIButton", 0, 0, 120, 120), C("UIItemInspector")),
			O(p + "SignUpNowLabel", W("UILabel", 20, 250, 300, 30, "Display", false)),
			O(p + "RegisterButton", Hidden("UIButton", 20, 290, 140, 35)),
			O(p + "GoToMallButton", Hidden("UIButton", 180, 290, 140, 35)),
			O(p + "ContinueButton", Button(380, 300, 140, 40, "Continue", "QuitMenu", m))));
	}
}
