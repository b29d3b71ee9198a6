/*
 * Builds the category button column for the achievement screen and routes each selection to the
 * descriptions window. Start caches the scroll view, scrollbar, template button and parent
 * UIAchievement. SetupCategoryButtons does nothing until static achievement data is present. Once
 * it is, it clones the template once per sorted category, stacks the clones vertically, sizes the
 * scroll view, destroys the template and selects "All". A click passes "All" for the first button
 * or a category id to GetAchivementDataForCategory. That method highlights the matching button and
 * either batch-loads everything or sorts that category's achievements by the parent's current sort
 * type. Update shows scrollbar effects only while the pointer is over the list or bar.
 */
using UnityEngine;
using System.Collections.Generic;
using Achievement.Categories;
using Achievement.Sorter;

public class UIAchievementCategory : MonoBehaviour
{
	/// <summary>
	/// Click payload of the first button; GetAchivementDataForCategory treats it as load-all
	/// instead of parsing it as an id.
	/// </summary>
	private const string ALL_CATEGORY_TITLE 			= "All";
	private const int SPACING_BETWEEN_BUTTONS 			= 3;
	private const int OFFSET_BUTTON_ON_SELECTION 		= 5;
	#region public members
	public UIAchievementDescriptionsWindow AchievementDescriptionWindow;
	#endregion

	#region private members
    private UIScrollBarsViewedContainer _scrollBarsViewedContainer;
	private UIScrollbar _verticalScrollBar;
	private UITransitionHandler _verticalScrollBarTransitionHandler;
	private UIAchievement _parentAchievementContainer;


	private Transform _selectedCategoryButton;
	private GameObject _categoryButtonGameObject;
	#endregion 

	private void Start()
	{
		_scrollBarsViewedContainer   = transform.FindChild("ScrollViewList").GetComponent<UIScrollBarsViewedContainer>();
        _verticalScrollBar 			= transform.FindChild("VerticalScrollBar").GetComponent<UIScrollbar>();
        _verticalScrollBarTransitionHandler = transform.FindChild("VerticalScrollBar").GetComponent<UITransitionHandler>();

        // The template lives inside the scroll list and is cloned for every category.
        _categoryButtonGameObject 	= _scrollBarsViewedContainer.transform.FindChild("AchievementCategoryButton").transform.gameObject;
        // The parent supplies the sort type used when a single category is shown.
        _parentAchievementContainer = transform.parent.GetComponent<UIAchievement>();
	}
	
	private void Update()
	{
		if (_scrollBarsViewedContainer.MouseInsideUI)
		{
			// Inside the list, the scrollbar transition runs while the mouse moves and stops when
			// it idles; outside, it stays off.
			_verticalScrollBarTransitionHandler.SetTransition(!_scrollBarsViewedContainer.IsMouseIdlingInside());
		}
		else
		{
			_verticalScrollBarTransitionHandler.SetTransition(false);
		}
		
		if (_verticalScrollBar.MouseInsideUI)
		{
			// The bar's background texture is shown only while the pointer is over the bar itself.
			_verticalScrollBar.Style.normal.background = _verticalScrollBar.BackgroundStyleTexture2D;
		}
		else
		{
			_verticalScrollBar.Style.normal.background = null;
		}
	}

	public void SetupCategoryButtons()
	{
		// Closed before the data check, so the timer also closes when the method returns early.
		GameFlow.HUDWindow.OpenLoadingTimer(false);

		if (GameFlow.AchievementStaticJson == null || GameFlow.AchievementStaticJson.GetAllCategoryTypes() == null)
		{
			Debug.LogWarning("AchievementStaticJson is still loading");
			return;
		}

		float totalWidthOfScrollableObject 		= 0;
		float totalHeightOfScrollableObject = 0;

		List<AchievementCategoryType> achievementCategoryTypes = GameFlow.AchievementStaticJson.GetAllCategoryTypes(); 
		// Sorted in place through ref; whichever category ends up first becomes the All button.
		AchievementSorter.SortCategoryList(ref achievementCategoryTypes);

		for (int i = 0; i < achievementCategoryTypes.Count; i ++)
		{
			GameObject categoryButton 			= (GameObject) Instantiate(_categoryButtonGameObject);
			categoryButton.transform.parent 	= _scrollBarsViewedContainer.gameObject.transform;
	
			UIContainer categoryButtonUIContainer 			= categoryButton.GetComponent<UIContainer>();
			categoryButtonUIContainer.name 		= achievementCategoryTypes[i].title;

			UIButton categoryButtonButton		= categoryButton.transform.FindChild("Button").GetComponent<UIButton>();
			categoryButtonButton.SetText(achievementCategoryTypes[i].title);
			if(i == 0){
				// The first button sends "All" instead of its own id, so that category is never
				// loaded on its own.
				categoryButtonButton.MessageDataOnClick = ALL_CATEGORY_TITLE;
			}else{
				categoryButtonButton.MessageDataOnClick	= achievementCategoryTypes[i].id.ToString();
			}

			AchievementIconStatus ages 			= categoryButton.transform.FindChild("Icon").GetComponent<AchievementIconStatus>();
			// Both names are built the same way, so the active and inactive icons get the same
			// texture.
			string bevelStateIcon 				= "ACH_" + achievementCategoryTypes[i].iconName + "_On";
			string backgroundStateIcon 			= "ACH_" + achievementCategoryTypes[i].iconName + "_On";

			ages.IconActive 					= GameFlow.IconBankManager.GetItemIcon(bevelStateIcon);
			ages.IconInActive 					= GameFlow.IconBankManager.GetItemIcon(backgroundStateIcon);
			
			UILabel achievementIcon 			= ages.transform.GetComponent<UILabel>();
			achievementIcon.Style.normal.background = ages.IconInActive;
			
			// Button i sits at (height + 3) * i; with 40-unit buttons, i = 2 sits at 86.
			categoryButtonUIContainer.SetPosition(categoryButtonUIContainer.GetPosition().x , (categoryButtonUIContainer.GetScale().y + SPACING_BETWEEN_BUTTONS) * i );
			
			if (i == achievementCategoryTypes.Count - 1)
			{
				totalWidthOfScrollableObject = categoryButtonUIContainer.GetScale().x;
				// Content height is the last button's top plus its height plus a 6-unit margin:
				// five 40-unit buttons give 43 * 4 + 40 + 6 = 218. An empty category list leaves
				// both totals at 0.
				totalHeightOfScrollableObject = (categoryButtonUIContainer.GetScale().y + SPACING_BETWEEN_BUTTONS) * i + categoryButtonUIContainer.GetScale().y + 6;
			}
		}
		
		_scrollBarsViewedContainer.UpdateChilds();
		_scrollBarsViewedContainer.ViewWindow.width = totalWidthOfScrollableObject;
		_scrollBarsViewedContainer.ViewWindow.height = totalHeightOfScrollableObject;
		
		// The scrollbar appears only when the stacked buttons are taller than the visible
		// container.
		_verticalScrollBar.SetDisplay((totalHeightOfScrollableObject > _scrollBarsViewedContainer.GetScale().y));

		// The template is destroyed after cloning; with it gone, a later call has nothing to
		// clone.
		Destroy(_categoryButtonGameObject);

		GetAchivementDataForCategory(ALL_CATEGORY_TITLE);

	}

	private void GetAchivementDataForCategory(string categoryId)
	{
		ChangeSelectedButtonFX(categoryId);
		if (categoryId == ALL_CATEGORY_TITLE)
		{
			AchievementDescriptionWindow.BatchLoadAllAchievements(true);
		}
		else
		{
			// int.Parse throws on a non-numeric id; ids arrive only from button payloads, which
			// are "All" or a category id.
			List<AchievementValueObject> achievementValueObjects = GameFlow.AchievementProxy.GetAchivementDataForCategory(int.Parse(categoryId));
	
			AchievementDescriptionWindow.SetupAndSortAchievementDescriptions(achievementValueObjects, _parentAchievementContainer.SortType);
		}
	}

	private void ChangeSelectedButtonFX(string categoryId)
	{
		//Change old background, turn off FX
		if(_selectedCategoryButton != null){
			_selectedCategoryButton.FindChild("Button").GetComponent<UIButton>().ButtonSelection(false);
			AchievementIconStatus oldFX		= _selectedCategoryButton.FindChild("Icon").GetComponent<AchievementIconStatus>();
			Texture2D fx_old				= oldFX.IconInActive;
			UILabel old_Icon				= _selectedCategoryButton.FindChild("Icon").GetComponent<UILabel>();
			old_Icon.Style.normal.background = fx_old;
		}
		//Change new background, turn on FX
		for(int i = 0; i < _scrollBarsViewedContainer.transform.childCount; i++){
			Transform childCategory	= _scrollBarsViewedContainer.transform.GetChild(i);
			UIButton childButton	= childCategory.transform.FindChild("Button").GetComponent<UIButton>();
			if(childButton.MessageDataOnClick == categoryId){
				childButton.ButtonSelection(true);
				AchievementIconStatus fxObj		= childCategory.FindChild("Icon").GetComponent<AchievementIconStatus>();
				Texture2D fx					= fxObj.IconActive;
				UILabel leftIcon				= childCategory.FindChild("Icon").GetComponent<UILabel>();
				leftIcon.Style.normal.background = fx;
				_selectedCategoryButton			= childCategory;
				break;
			}
		}
	}

	private void ScrollUp()
	{
		// Forwarded as a message so any component under the list that handles ScrollButton reacts.
		_scrollBarsViewedContainer.BroadcastMessage("ScrollButton", "Up");
	}

	private void ScrollDown()
	{
		_scrollBarsViewedContainer.BroadcastMessage("ScrollButton", "Down");
	}
}
