// The start: the social parts that are not HUD menus: the studio's gift window of the character
// selection screen (in its PlayerSelection bundle) and the XMPP messaging manager kept with the HUD.
using System.Collections.Generic;
using UnityEngine;

static partial class Host
{
	// The gift window (UISpecialGifting, found by UISelectionPlayer among its children): the parts it finds by name; its accept button sends AcceptGift up to it.
	static IEnumerable<Obj> SpecialGifting()
	{
		const string p = "PlayerSelection/SpecialGifting/";
		yield return O(p.TrimEnd('/'), W("UIContainer", 200, 100, 400, 320, "Display", false), C("UISpecialGifting"));
		yield return O(p + "Title", W("UILabel", 20, 10, 360, 30));
		yield return O(p + "ItemIcon", W("UILabel", 170, 50, 60, 60));
		yield return O(p + "Message", W("UILabel", 20, 120, 360, 60));
		for (int i = 1; i <= 3; i++) yield return O(p + "Addressee_Line" + i, W("UILabel", 20, 170 + 30 * i, 360, 25));
		yield return O(p + "AcceptButton", W("UIButton", 150, 280, 100, 30, "MessageOnClick", "AcceptGift", "Content", new GUIContent("Accept")));
	}
}
