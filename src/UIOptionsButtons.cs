/*
 * Shows a preview of whichever HUD button the current tooltip belongs to. Awake looks up a title
 * label, a preview container and ten buttons by their scene object names, then blanks the preview.
 * Each frame, Update reads the name of the current tooltip object. On a match it copies that
 * button's normal background and a fixed title into the preview. Any other name, or no tooltip,
 * clears both.
 */
using UnityEngine;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/Others/UIOptionsButtons")]
public class UIOptionsButtons : MonoBehaviour
{
	#region Fields
	
	private UILabel  _selectionTitle;
	private UIContainer _selectionImage;
	private UIButton _inventory;
	private UIButton _lab;
	private UIButton _mail;
	private UIButton _achievements;
	private UIButton _leaderBoard;
	private UIButton _clan;
	private UIButton _quest;
	private UIButton _ugc;
	private UIButton _options;
	private UIButton _reputation;	
	#endregion
	
	#region Standard Unity Functions
	/// <summary>
	/// GameObject.Find returns only active objects, so each named object must exist and be active
	/// when Awake runs; otherwise GetComponent is called on null and throws.
	/// </summary>
	void Awake()
	{
		_selectionTitle     = GameObject.Find("z_OBSelectionTitle").GetComponent<UILabel>();
		_selectionImage     = GameObject.Find("z_OBSelectionImage").GetComponent<UIContainer>();
		_inventory			= GameObject.Find("InventoryButton").GetComponent<UIButton>();	
		_lab				= GameObject.Find("LabButton").GetComponent<UIButton>();
		_mail				= GameObject.Find("MailButton").GetComponent<UIButton>();
		_achievements		= GameObject.Find("AchievementsButton").GetComponent<UIButton>();
		_leaderBoard		= GameObject.Find("LeaderboardButton").GetComponent<UIButton>();	
		_clan				= GameObject.Find("ClanButton").GetComponent<UIButton>();
		_quest				= GameObject.Find("QuestButton").GetComponent<UIButton>();
		_ugc				= GameObject.Find("UGCButton").GetComponent<UIButton>();
		_options			= GameObject.Find("OptionsButton").GetComponent<UIButton>();
		_reputation			= GameObject.Find("ReputationButton").GetComponent<UIButton>();
		
		// Starts with an empty preview so nothing shows before the first hover.
		_selectionImage.Style.normal.background = null;
		_selectionTitle.SetText(string.Empty);
	}
	
	
	// Update is called once per frame
	void Update () {
	    string name;
	    // GetToolTip is called twice per frame; the string "null" matches no case and so reaches
	    // the default branch.
	    if (GameGlobals.GetToolTip() != null) {
	        name = GameGlobals.GetToolTip().name;
	    }
	    else {
	        name = "null";
	    }

	    switch (name)
		{
			case ("InventoryButton"):
				// The preview reuses the button's own normal-state texture, so changing a button's
				// style changes its preview too.
				_selectionImage.Style.normal.background = _inventory.Style.normal.background;
				_selectionTitle.SetText("Inventory");
				break;
			case ("LabButton"):
				_selectionImage.Style.normal.background = _lab.Style.normal.background;
				_selectionTitle.SetText("Lab");
				break;
			case ("MailButton"):
				_selectionImage.Style.normal.background = _mail.Style.normal.background;
				_selectionTitle.SetText("Mail");
				break;
			case ("AchievementsButton"):
				_selectionImage.Style.normal.background = _achievements.Style.normal.background;
				_selectionTitle.SetText("Achievements");
				break;
			case ("LeaderboardButton"):
				_selectionImage.Style.normal.background = _leaderBoard.Style.normal.background;
				_selectionTitle.SetText("Leaderboard");
				break;
			case ("ClanButton"):
				_selectionImage.Style.normal.background = _clan.Style.normal.background;
				_selectionTitle.SetText("Clan");
				break;
			case ("QuestButton"):
				_selectionImage.Style.normal.background = _quest.Style.normal.background;
				_selectionTitle.SetText("Quest");
				break;
			case ("UGCButton"):
				_selectionImage.Style.normal.background = _ugc.Style.normal.background;
				_selectionTitle.SetText("UGC");
				break;
			case ("OptionsButton"):
				_selectionImage.Style.normal.background = _options.Style.normal.background;
				_selectionTitle.SetText("Options");
				break;
			case ("ReputationButton"):
				_selectionImage.Style.normal.background = _reputation.Style.normal.background;
				_selectionTitle.SetText("Reputation");
				break;
			// Runs on every unmatched frame, so the title and image are rewritten each frame while
			// nothing listed is hovered.
			default:
				_selectionTitle.SetText(string.Empty);
				_selectionImage.Style.normal.background = null;
				break;		
		}
	}
	#endregion
}
