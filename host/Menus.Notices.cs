// The start: the notices of the world that the HUD opens by name: the zone operators' notice
// (ZoneControl, which ServerManager fills with the notice's action, level, message and countdown).
using System.Collections.Generic;
using UnityEngine;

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
}
