// The start: the notification and event menus that the HUD opens by name: the notifications' container
// (the popups of the events signed up for, one at a time) and the event popup, which is also the main
// event's notification popup that the container downloads (a bundle of the server stand-in).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// The event popup (UIEventPopup): its title, text and accept button, found by name; the close button quits the menu.
	static Obj[] EventPopupParts(string root, string menu = "EventPopupMenu")
	{
		string p = root + "/";
		return new[]
		{
			O(root, W("UIContainer", 200, 120, 400, 300), C("UIEventPopup")),
			O(p + "TitleText", W("UIText", 20, 10, 360, 40)),
			O(p + "DescriptionText", W("UIText", 20, 60, 360, 160)),
			O(p + "AcceptButton", Button(140, 240, 120, 35, "Go", "AcceptButtonClick")),
			O(p + "CloseButton", Button(365, 5, 30, 25, "X", "QuitMenu", menu)),
		};
	}

	static IEnumerable<Obj> EventMenus()
	{
		// the notifications' container (UINotificationInfoContainer): its arrows page through the popups, the close button ends it
		const string n = "GlobalHud/HUD/NotificationInfoContainer", p = n + "/";
		yield return O(n, MenuRoot(0, 0, 800, 600), C("UINotificationInfoContainer", "NextPopupArrow", "@" + p + "NextPopupArrow", "PreviousPopupArrow", "@" + p + "PreviousPopupArrow"));
		yield return O(p + "PreviousPopupArrow", Button(150, 280, 40, 40, "<", "ShowPreviousPopupForDisplay"));
		yield return O(p + "NextPopupArrow", Button(610, 280, 40, 40, ">", "ShowNextPopupOrClose"));
		yield return O(p + "CloseButton", Button(610, 120, 40, 30, "X", "QuitMenu", "NotificationInfoContainer"));
		// the event popup as a menu of the HUD (opened by name) and as the bundle that the notifications download
		Obj[] popup = EventPopupParts("GlobalHud/HUD/EventPopupMenu");
		popup[0] = O(popup[0].Path, MenuRoot(200, 120, 400, 300), C("UIEventPopup"));
		foreach (Obj o in popup) yield return o;
		// the social events' popup that the activity hub's Social button opens (an event popup of the event it is given)
		popup = EventPopupParts("GlobalHud/HUD/SocialEventsNotificationMenu", "SocialEventsNotificationMenu");
		popup[0] = O(popup[0].Path, MenuRoot(200, 120, 400, 300), C("UIEventPopup"));
		foreach (Obj o in popup) yield return o;
	}

	// The spring event's popup (event_prefabs.xml: the event's replacement of EventPopupMenu), a bundle that the notifications download.
	static void AddEventBundles()
	{
		Obj[] popup = EventPopupParts("EventPopupMenu_Spring");
		popup[0] = O(popup[0].Path, W("UIContainer", 200, 120, 400, 300), C("UIEventPopup", "EventId", 1));
		Player.AddResource("HUD/EventPopupMenu_Spring", Tree("EventPopupMenu_Spring", popup));
	}
}
