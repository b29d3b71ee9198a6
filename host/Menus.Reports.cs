// The start: the HUD's report menus (hidden children of the HUD, the objects each holds): the bug report that the options
// window's "Report a bug" opens and the abuse report that the social menus open on a character.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	// The parts that UIBaseReport finds by name: title, category, the priority label that is also the abuser's name field,
	// description, the report's text area in its scroll view (ScrollView), the send button; close quits the menu. The backgrounds
	// lie behind the others (Depth 2); they, the root and the text areas' containers are no tooltip of their own.
	static IEnumerable<Obj> ReportMenu(string menu, string script, string title, string description)
	{
		string p = "GlobalHud/HUD/" + menu + "/";
		yield return O(p.TrimEnd('/'), W("UIContainer", 200, 20, 400, 470, "gameObject.active", false, "TriggerTooltip", false), C(script, "ScrollView", "@" + p + "14_ScrollTextArea"));
		yield return O(p + "00_Background", W("UILabel", 0, 0, 400, 470, "Depth", 2, "TriggerTooltip", false));
		yield return O(p + "02_Title", W("UIText", 20, 10, 360, 30, "Content", new GUIContent(title)));
		yield return O(p + "03_Category", W("UILabel", 55, 45, 290, 25));
		yield return O(p + "06_Priority", W("UILabel", 20, 75, 360, 25), W("UITextField", 20, 75, 360, 25));
		yield return O(p + "09_Description", W("UILabel", 20, 105, 360, 25, "Content", new GUIContent(description)));
		yield return O(p + "14_ScrollTextArea", W("UIScrollBarsViewedContainer", 20, 135, 340, 110, "TriggerTooltip", false));
		yield return O(p + "14_ScrollTextArea/15_TextArea", W("UITextArea", 0, 0, 340, 110));
		yield return O(p + "11_ScrollUp", Button(365, 135, 25, 25, "^", "OnScrollUp"));
		yield return O(p + "12_ScrollDown", Button(365, 220, 25, 25, "v", "OnScrollDown"));
		yield return O(p + "13_SendReport", Button(20, 420, 170, 35, "Send", "OnConfirm"));
		yield return O(p + "Close", Button(210, 420, 170, 35, "Cancel", "QuitMenu", menu));
	}

	// The bug report: the under-13 layout (its own background, the required contact e-mail field) besides the report's, hidden until
	// the report shows it; the report's text area lies above the yes/no window's buttons, which its confirmation opens over it.
	static IEnumerable<Obj> BugReportMenu()
	{
		const string p = "GlobalHud/HUD/BugReport/";
		return ReportMenu("BugReport", "UIBugReport", "Report a bug", "Describe the bug (three words or more):").Concat(new[]
		{
			O(p + "19_Background_U13", W("UILabel", 0, 0, 400, 470, "Depth", 2, "TriggerTooltip", false, "Display", false)),
			O(p + "18_EmailDescription", W("UILabel", 20, 330, 360, 25, "Display", false)),
			O(p + "16_EmailTextArea", W("UIContainer", 20, 360, 360, 30, "TriggerTooltip", false)),
			O(p + "16_EmailTextArea/17_TextArea", W("UITextArea", 0, 0, 360, 30, "Display", false)),
		});
	}

	// The abuse report: the category between its previous and next buttons, the abuser's name in the field.
	static IEnumerable<Obj> AbuseReportMenu()
	{
		const string p = "GlobalHud/HUD/AbuseReport/";
		return ReportMenu("AbuseReport", "UIAbuseReport", "Report abuse", "What happened:").Concat(new[]
		{
			O(p + "CategoryPrevious", Button(20, 45, 30, 25, "<", "OnCategoryPrev")),
			O(p + "CategoryNext", Button(350, 45, 30, 25, ">", "OnCategoryNext")),
		});
	}

	static void AddReportMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		scenes[scene] = scenes[scene].Concat(BugReportMenu()).Concat(AbuseReportMenu()).ToArray();
	}
}
