/*
 * Drives the achievement screen header and sort choice. Start shows the loading timer, marks proxy
 * data as local-player data, requests previous-session data and caches two labels and the
 * descriptions window by child name. UpdateHeroScoreLabel shows the score, and shows the newly
 * completed count only when it is positive. DropdownClicked turns the chosen dropdown label into a
 * sort type and re-sorts the list the descriptions window already holds; SortType exposes that
 * choice to other components. Opening the showcase hooks a one-shot handler on the HUD's
 * instantiate event, which clears the new-completion count and asks the showcase to fetch its
 * data.
 */
using UnityEngine;
using Achievement.Sorter;

public class UIAchievement : MonoBehaviour
{
	public UIDropdownMenu SortingDropDownMenu;
	#region private members
	private SortTypes _sortType;
	private UILabel _heroScoreLabel;
	private UILabel _deltaOfCompletedAchsLabel;
	private UIAchievementDescriptionsWindow _achievementDescriptionsWindow;
	#endregion

	private void Start()
	{
		GameFlow.HUDWindow.OpenLoadingTimer(true);

		GameFlow.AchievementProxy.IsDataForLocalPlayer = true;
		GameFlow.AchievementCharacterJson.GetPreviousSessionCharacterAchievementData();

        // Children are looked up by exact name; if one is renamed, FindChild returns null and the
        // GetComponent call throws.
        _heroScoreLabel 			        = transform.FindChild("3_HeroScore").GetComponent<UILabel>();
        _deltaOfCompletedAchsLabel 			= transform.FindChild("4_DeltaOfCompletedAchs").GetComponent<UILabel>();
		_achievementDescriptionsWindow     	= transform.FindChild("AchievementDescriptionsWindow").GetComponent<UIAchievementDescriptionsWindow>();
	}

	public SortTypes SortType
	{
		get { return _sortType;}
	}

	public void UpdateHeroScoreLabel(int heroScore)
	{
        _heroScoreLabel.SetText("Medal Points: " + heroScore.ToString());

        int deltaOfCompletedAchs = GameFlow.AchievementProxy.DeltaOfLocalPlayerCompletedAchs;
		if (Debug.isDebugBuild)
			Debug.Log("deltaOfCompletedAchs : " + deltaOfCompletedAchs);

		// Zero or negative deltas hide the badge instead of showing a number.
		if (deltaOfCompletedAchs <= 0)
		{
			_deltaOfCompletedAchsLabel.SetDisplay(false);
		}
		else
		{
			_deltaOfCompletedAchsLabel.SetDisplay(true);
			_deltaOfCompletedAchsLabel.SetText(deltaOfCompletedAchs.ToString());
		}
	}
	
	private void ShowDisplayCase()
	{
		// Subscribed before OpenMenu so that the event raised when the menu finishes instantiating
		// reaches the handler.
		GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedAchievementShowCase;
		GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.AchievementShowCase);
	}
	
	private void OpenMenuLoadedAchievementShowCase(string menuToOpen, object data)
	{
		// Removed before the name check, whichever menu raised the event, so repeated opens never
		// stack handlers.
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedAchievementShowCase;
		if (menuToOpen == GameFlow.HUDWindow.AchievementShowCase.MenuName)
		{
			// Cleared only once the showcase menu has actually been instantiated.
			GameFlow.AchievementProxy.DeltaOfLocalPlayerCompletedAchs = 0;
			UIAchievementShowCase achievementShowCase = GameFlow.HUDWindow.AchievementShowCase.Menu.GetComponent<UIAchievementShowCase>();
			achievementShowCase.GetAchievementDataForLocalPlayer();
		}
	}
	
	private void DropdownClicked(string dropdownMenuName)
	{
		if (Debug.isDebugBuild)
			Debug.Log("DropdownClicked in UIAchievementCategory : " + dropdownMenuName);
		
		// PROGRESS is the fallback for any label not matched below.
		_sortType = SortTypes.PROGRESS;

		if (dropdownMenuName == "A-Z")
		{
			_sortType = SortTypes.ALPHA_ASC;
		}
		else if (dropdownMenuName == "Z-A")
		{
			_sortType = SortTypes.ALPHA_DESC;
		}
		else if (dropdownMenuName == "Points") 
		{
			_sortType = SortTypes.POINTS;
		}
		else if (dropdownMenuName == "Completed") 
		{
			_sortType = SortTypes.COMPLETED;
		}
        

		// Re-sorts the list the window already holds rather than fetching new data.
		_achievementDescriptionsWindow.SetupAndSortAchievementDescriptions(_achievementDescriptionsWindow.AchievementValueObjects, _sortType);
	}
}
