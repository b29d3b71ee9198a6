// The start: the HUD's menus that the HUD opens by name (hidden children of the HUD, the objects each holds).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	static void AddMenus(Dictionary<string, Obj[]> scenes)
	{
	}
}
