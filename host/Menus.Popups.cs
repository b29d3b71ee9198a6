// The start: the HUD's popup menus that every job opens by name (hidden children of the HUD, the objects each holds):
// the popup message, the yes/no confirmation, the message, the toaster notification, the contextual popup's frame and the quantity chooser.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	const string PopupHud = "GlobalHud/HUD/";

	// A popup's root: a hidden menu (MenuRoot) drawn over the HUD's parts and windows (a container draws its lower depths last, on top).
	static Comp PopupRoot(float x, float y, float w, float h, params object[] values)
	{
		return W("UIContainer", x, y, w, h, new object[] { "gameObject.active", false, "Depth", -1 }.Concat(values).ToArray());
	}

	// The popup message (UIPopupMessage on the label it writes: HUDWindow.PopupMessage finds it in the menu's children).
	static IEnumerable<Obj> PopupMsgMenu()
	{
		yield return O(PopupHud + "PopupMsg", PopupRoot(200, 100, 400, 60));
		yield return O(PopupHud + "PopupMsg/0_Title", W("UILabel", 0, 0, 400, 60), C("UIPopupMessage"));
	}

	// The yes/no window (UIConfirmation and ConfirmationManager find Background, Title, Yes and No by name); a longer text takes a
	// taller background (Backgrounds[1], [2]) and moves the buttons down by 50 or 100, inside the window.
	static IEnumerable<Obj> ConfirmationMsgMenu()
	{
		const string p = PopupHud + "ConfirmationMsg/";
		yield return O(p.TrimEnd('/'), PopupRoot(250, 175, 300, 250), C("UIConfirmation", "Backgrounds", new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) }));
		yield return O(p + "Background", W("UILabel", 0, 0, 300, 150));
		yield return O(p + "Title", W("UIText", 20, 20, 260, 60));
		yield return O(p + "Yes", Button(40, 100, 100, 30, "YES", "Confirmation", "true"));
		yield return O(p + "No", Button(160, 100, 100, 30, "NO", "Confirmation", "false"));
	}

	// The message that fades out and closes itself (its UITransitionHandler; the text is the label in its children).
	static IEnumerable<Obj> MessageMenu()
	{
		yield return O(PopupHud + "Message", PopupRoot(250, 250, 300, 60, "TransitionAtStart", false), C("UITransitionHandler", "Fade", true, "Duration", 3f, "CloseWindowFade", true));
		yield return O(PopupHud + "Message/Text", W("UILabel", 0, 0, 300, 60));
	}

	// The toaster (UIToasterNotification's fields): the notification, with its title, icon, progress meter, close button and the
	// accept/deny buttons that answer it (OnAction), slides in where the code places it from the bar icon it points to. The frame
	// lies up and left of the HUD so that this place is beside the side menu bar and above the activity hub; it takes no clicks.
	static IEnumerable<Obj> ToasterMenu()
	{
		const string p = PopupHud + "ToasterEventNotification/", n = p + "Notification/";
		yield return O(p.TrimEnd('/'), PopupRoot(-260, -180, 1060, 780, "TriggerTooltip", false), C("UIToasterBackgrounds", "SmallBackgroundPointDown", new Texture2D(1, 1), "LargeBackgroundPointDown", new Texture2D(1, 1),
			"LargeBackgroundPointDownRightAlignedArrow", new Texture2D(1, 1), "SmallBackgroundPointLeft", new Texture2D(1, 1), "LargeBackgroundPointLeft", new Texture2D(1, 1),
			"SmallBackgroundPointUp", new Texture2D(1, 1), "LargeBackgroundPointUp", new Texture2D(1, 1)),
			C("UIToasterNotification", "NotificationContainer", "@" + n.TrimEnd('/'), "AcceptDenyButtonContainer", "@" + n + "AcceptDeny", "ActionAcceptButton", "@" + n + "AcceptDeny/Accept",
				"ActionDenyButton", "@" + n + "AcceptDeny/Deny", "BackgroundLabel", "@" + n + "Background", "ToasterBackgrounds", "@" + p.TrimEnd('/'), "IconLabel", "@" + n + "Icon",
				"TitleLabel", "@" + n + "Title", "TransitionHandler", "@" + n.TrimEnd('/'), "ProgressMeter", "@" + n + "ProgressMeter", "ExitButton", "@" + n + "ExitButton"));
		yield return O(n.TrimEnd('/'), W("UIContainer", 0, 0, 250, 90, "TransitionAtStart", false), C("UITransitionHandler", "Slide", true, "Duration", 0.3f));
		yield return O(n + "Background", W("UILabel", 0, 0, 250, 90));
		yield return O(n + "Icon", W("UILabel", 10, 10, 50, 50));
		yield return O(n + "Title", W("UILabel", 70, 10, 150, 40));
		yield return O(n + "ExitButton", Button(227, -1, 20, 20, "x", "OnAction", "dismiss"));
		yield return O(n + "ProgressMeter", W("UIContainer", 70, 50, 150, 15), C("UIToasterProgressMeter", "Background", "@" + n + "ProgressMeter/Background",
			"ProgressMeter", "@" + n + "ProgressMeter/Meter", "ProgressText", "@" + n + "ProgressMeter/Text", "MeterBackgrounds", "@" + n + "ProgressMeter"),
			C("AchievementIconStatus", "IconActive", new Texture2D(1, 1), "IconInActive", new Texture2D(1, 1)));
		foreach (string part in new[] { "Background", "Meter", "Text" }) yield return O(n + "ProgressMeter/" + part, W("UILabel", 0, 0, 150, 15));
		yield return O(n + "AcceptDeny", W("UIContainer", 60, 55, 180, 30));
		yield return O(n + "AcceptDeny/Accept", Button(0, 0, 85, 25, "ACCEPT", "OnAction", "accept"));
		yield return O(n + "AcceptDeny/Deny", Button(95, 0, 85, 25, "NOT NOW", "OnAction", "deny"));
	}

	// The quantity chooser (UIQuantity reads its text field; - and + change the count, OK and Cancel answer the window that opened it).
	static IEnumerable<Obj> QuantityMenu()
	{
		const string p = PopupHud + "Quantity/";
		yield return O(p.TrimEnd('/'), PopupRoot(300, 200, 200, 130), C("UIQuantity"));
		yield return O(p + "Title", W("UILabel", 10, 5, 180, 25, "Content", new GUIContent("Quantity")));
		yield return O(p + "Minus", Button(10, 40, 40, 30, "-", "ChangeQuantity", "-1"));
		yield return O(p + "TextField", W("UITextField", 60, 40, 80, 30, "MaxTextLength", 3, "Text", "1"));
		yield return O(p + "Plus", Button(150, 40, 40, 30, "+", "ChangeQuantity", "1"));
		yield return O(p + "Accept", Button(10, 90, 85, 30, "OK", "QuantityConfirmation", "true"));
		yield return O(p + "Cancel", Button(105, 90, 85, 30, "Cancel", "QuantityConfirmation", "false"));
	}

	static void AddPopupMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		var hud = PopupMsgMenu().Concat(ConfirmationMsgMenu()).Concat(MessageMenu()).Concat(ToasterMenu()).Concat(QuantityMenu()).ToList();
		// the contextual popup's frame: the popup itself is the prefab that PrefabSelectors names, downloaded into it
		hud.Add(O(PopupHud + "ContextualPopupMenu", PopupRoot(200, 100, 400, 300)));
		// these menus open over the windows that open them (which wait for their answer); the notices and the yes/no window leave
		// the HUD's input free (UIConfirmation reads its Jump key: Space answers yes), the quantity and the contextual popup block it
		var values = new List<object>();
		foreach (string menu in new[] { "PopupMsg", "ConfirmationMsg", "Message", "ToasterEventNotification", "ContextualPopupMenu", "Quantity" })
		{
			values.AddRange(new object[] { menu + ".InteractionMenuAll", true });
			if (menu != "ContextualPopupMenu" && menu != "Quantity") values.AddRange(new object[] { menu + ".BlockInput", false });
		}
		hud.Add(O("GlobalHud/HUD", C("HUDWindow", values.ToArray())));
		scenes[scene] = scenes[scene].Concat(hud).ToArray();
	}
}
