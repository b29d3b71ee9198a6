// The start: the HUD's parts of level play that the level's objects and the avatar's death open
// (hidden children of the HUD, the objects each holds): a chest's gathering meter, and the respawn
// window of a dead avatar (UIWaitingRespawn, which the HUD finds among its children).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	// The gathering meter of a chest or a quest collectible (UIMeter: its back shrinks as the gathering ends; it follows the object). Its one
	// transition is the fade-out that UIMeter.HideMeter starts as the gathering ends, which closes the menu (UIMeter.QuitMenu).
	static IEnumerable<Obj> MeterMenu()
	{
		yield return O("GlobalHud/HUD/Meter", W("UIContainer", 350, 250, 100, 20, "gameObject.active", false, "TransitionAtStart", false),
			C("UITransitionHandler", "Fade", true, "CloseWindowFade", true), C("UIMeter"));
		yield return O("GlobalHud/HUD/Meter/Meter_Back", W("UILabel", 0, 0, 100, 20));
	}

	// The respawn window: its countdown (2_Time), the waiting bar (WaitingMeterOff shrinks as the wait ends), the revive button and its text.
	static IEnumerable<Obj> WaitingRespawn()
	{
		const string p = "GlobalHud/HUD/WaitingRespawn/";
		yield return O(p.TrimEnd('/'), W("UIContainer", 300, 250, 200, 100, "Display", false), C("UIWaitingRespawn", "NonMemberTexture", Blanks(3), "MemberTexture", Blanks(3)));
		yield return O(p + "2_Time", W("UILabel", 0, 0, 200, 30));
		yield return O(p + "4_WaitingRespawnBar", W("UIContainer", 0, 40, 200, 60));
		yield return O(p + "4_WaitingRespawnBar/WaitingMeterOff", W("UILabel", 0, 0, 200, 20), C("UITransitionHandler", "ScaleX", true));   // the bar scales back over the wait
		yield return O(p + "4_WaitingRespawnBar/ReviveButton", W("UIButton", 50, 25, 100, 30, "MessageOnClick", "Revive"));
		yield return O(p + "4_WaitingRespawnBar/ButtonText", W("UILabel", 50, 25, 100, 30));
	}

	static void AddLevelMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		scenes[scene] = scenes[scene].Concat(MeterMenu()).Concat(WaitingRespawn()).ToArray();
	}
}
