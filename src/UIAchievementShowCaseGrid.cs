/*
 * Lays out every achievement as an icon grid, six per row, adding batches of 24 as the vertical
 * scrollbar advances. SetupAchievementIconGrid resets counters, clears the cached list and
 * existing rows, then loads the first batch; later batches come from VerticalScrollUpdate.
 * BatchLoadAchievementGrid fetches and designer-sorts the full list when it is empty, then fills
 * icons into the current row, creating a new row from the template once six slots are used. The
 * scroll view is sized for the full achievement count from the first batch, so its height stays
 * the same as batches arrive. _numberOfRowsFilled counts icons in the current row;
 * _numberOfColsFilled counts rows created.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIAchievementShowCaseGrid : MonoBehaviour 
{
	#region private members
	/// <summary>
	/// Number of icons placed per BatchLoadAchievementGrid call.
	/// </summary>
	private const int ALL_ACH_TOTAL_TO_LOAD_PER_BATCH = 24;
	private const int NUMBER_OF_ACH_PER_ROW = 6;
	private const int SPACING_BETWEEN_ROWS = 3;
	/// <summary>
	/// Scales the computed content height up by 4%.
	/// </summary>
	private const float SCROLLBAR_MULTIPLIER = 1.04f;

	private GameObject _achievementRowGameObject;
	private GameObject _scrollBarsViewGameObject;
	private UIScrollbar _verticalScrollBar;
	
	private List<AchievementValueObject> _achievementValueObjects;

	/// <summary>
	/// Index of the next achievement to place; also the count placed so far.
	/// </summary>
	private int _totalAchievementsLoaded;

	private int _numberOfRowsFilled;
	private int _numberOfColsFilled;

	/// <summary>
	/// Batches scrolling has asked for so far; compared with the batch scrolling currently reaches.
	/// </summary>
	private int _scrollBarScrollValue;
	#endregion

	private void Start()
	{
		_achievementRowGameObject 	= transform.FindChild("AchievementRowTemplate").transform.gameObject;
		_scrollBarsViewGameObject 	= transform.FindChild("ScrollViewList").transform.gameObject;
		_verticalScrollBar 			= transform.FindChild("VerticalScrollBar").GetComponent<UIScrollbar>();
	}

	public void SetupAchievementIconGrid()
	{
		GameFlow.HUDWindow.OpenLoadingTimer(false);
		
		_scrollBarScrollValue 	= 0;
		_totalAchievementsLoaded = 0;
		// _numberOfRowsFilled needs no reset here: the first item (i == 0) always creates a row,
		// which zeroes it.
		_numberOfColsFilled = 0;

		// Emptying the list makes the next batch load fetch and sort the data again.
		if (_achievementValueObjects != null) _achievementValueObjects.Clear(); 

		DestroyAllChildrenUnderScrollBar();
		
		BatchLoadAchievementGrid();
	}

	private void QuitMenu()
	{
		DestroyAllChildrenUnderScrollBar();
	}

	private void BatchLoadAchievementGrid()
	{
		if (_achievementValueObjects == null || _achievementValueObjects.Count == 0)
		{
			// All achievements are fetched at once; batching only limits how many icons are built
			// per call.
			_achievementValueObjects = GameFlow.AchievementProxy.BatchGetAllAchievementData(GameFlow.AchievementStaticJson.GetAllStaticData().Count, true);
			Achievement.Sorter.AchievementSorter.SortAchievementByDesignerSort(ref _achievementValueObjects);	
		}

		// The template is shown while rows are cloned from it and hidden again after the loop.
		_achievementRowGameObject.GetComponent<UIContainer>().SetDisplay(true);

		float totalWidthOfScrollableObject 	= 0;
		float totalHeightOfScrollableObject 	= 0;

		UIContainer achievementRowUIContainer     = _achievementRowGameObject.GetComponent<UIContainer>();
		
		totalWidthOfScrollableObject = achievementRowUIContainer.GetScale().x;
		// Rounds up so a partial last row counts: 50 achievements give 9 rows of height.
		int totalNumberOfBatches = (GameFlow.AchievementStaticJson.GetAllStaticData().Count + NUMBER_OF_ACH_PER_ROW - 1) / NUMBER_OF_ACH_PER_ROW;
		// Rows of height 80 with 50 achievements give (80 + 3) * 1.04 * 9, about 777.
		totalHeightOfScrollableObject = (achievementRowUIContainer.GetScale().y + SPACING_BETWEEN_ROWS) * SCROLLBAR_MULTIPLIER * totalNumberOfBatches;

		GameObject presentAchievementRow 	= null;


		int itemsLoaded = (_totalAchievementsLoaded + ALL_ACH_TOTAL_TO_LOAD_PER_BATCH);

		// Clamped to the list size: with 50 achievements and 48 placed, 72 becomes 50, so the last
		// batch places 2.
		if( itemsLoaded >= _achievementValueObjects.Count)
		{
			itemsLoaded = _achievementValueObjects.Count;
		}

		int i = _totalAchievementsLoaded;
		for (; i < (itemsLoaded); i ++)
		{
			// A new row starts at the first item or when the current row's six slots are used;
			// later batches continue the partly filled row.
			if (i == 0 || _numberOfRowsFilled > NUMBER_OF_ACH_PER_ROW-1)
			{
				presentAchievementRow 			= CreateNewRow();
			}

			// Row slots are children named "0_AchievementIcon" through "5_AchievementIcon".
			UIContainer achievementIconUIContainer 	= presentAchievementRow.transform.FindChild(_numberOfRowsFilled.ToString()+"_AchievementIcon").GetComponent<UIContainer>();
			
			AchievementIconStatus achievementIconImages	= achievementIconUIContainer.transform.FindChild("Icon").GetComponent<AchievementIconStatus>();
			string bevelStateIcon 						= "ACH_" + _achievementValueObjects[i].Icon + "_On";
			string backgroundStateIcon 					= "ACH_" + _achievementValueObjects[i].Icon + "_On";

			achievementIconImages.IconActive 			= GameFlow.IconBankManager.GetItemIcon(bevelStateIcon);
			achievementIconImages.IconInActive 			= GameFlow.IconBankManager.GetItemIcon(backgroundStateIcon);

			AchievementIconStatus achievementPlaque		= achievementIconUIContainer.transform.FindChild("Plaque").GetComponent<AchievementIconStatus>();
			UILabel achievementPlaqueUILabel 			= achievementIconUIContainer.transform.FindChild("Plaque").GetComponent<UILabel>();
			UILabel darkCircle							= achievementIconUIContainer.transform.FindChild("DarkCircle").GetComponent<UILabel>();


			// Completed achievements show active icon and plaque art; all others show the inactive
			// art under a dark circle.
			bool isAchievementDone = (_achievementValueObjects[i].GetStatus() == AchievementValueObject.AchievementCompletionStatus.COMPLETED); 
			achievementIconUIContainer.transform.FindChild("Icon").GetComponent<UILabel>().Style.normal.background = (isAchievementDone) ? achievementIconImages.IconActive : achievementIconImages.IconInActive ;
			achievementPlaqueUILabel.Style.normal.background = (isAchievementDone) ? achievementPlaque.IconActive : achievementPlaque.IconInActive ;
			darkCircle.SetDisplay(!isAchievementDone);


			UILabel achievementName 					= achievementIconUIContainer.transform.FindChild("Name").GetComponent<UILabel>();
			achievementName.SetText(_achievementValueObjects[i].Title);

			_numberOfRowsFilled ++;
		}
		
		// After the loop i equals itemsLoaded, so the next batch starts where this one stopped.
		_totalAchievementsLoaded = i;

		if (Debug.isDebugBuild)
			Debug.Log("_totalAchievementsLoaded : " + _totalAchievementsLoaded);

		_achievementRowGameObject.GetComponent<UIContainer>().SetDisplay(false);
		UpdateScrollBarParams(totalWidthOfScrollableObject, totalHeightOfScrollableObject);
	}

	private GameObject CreateNewRow()
	{
		GameObject achievementRow	 	= (GameObject) Instantiate(_achievementRowGameObject);
		
		UIContainer achievementUIConatiner 			= achievementRow.GetComponent<UIContainer>();
		// Each row sits at (height + 3) times the rows created before it: the third row of 80-unit
		// rows sits at 166.
		achievementUIConatiner.SetPosition(achievementUIConatiner.GetPosition().x , (achievementUIConatiner.GetScale().y + SPACING_BETWEEN_ROWS) * _numberOfColsFilled );
		
		achievementRow.transform.parent = _scrollBarsViewGameObject.transform;
		
		_numberOfRowsFilled = 0;
		_numberOfColsFilled ++;

		return achievementRow;
	}

	private void UpdateScrollBarParams(float totalWidthOfScrollableObject, float totalHeightOfScrollableObject)
	{

		UIScrollBarsViewedContainer sBarViewObject = _scrollBarsViewGameObject.GetComponent<UIScrollBarsViewedContainer>();		
		sBarViewObject.UpdateChilds();
		
		sBarViewObject.ViewWindow.width = totalWidthOfScrollableObject;
		sBarViewObject.ViewWindow.height = totalHeightOfScrollableObject;

	}

	private void DestroyAllChildrenUnderScrollBar()
	{
		if (Debug.isDebugBuild)
			Debug.Log("DestroyAllChildrenUnderScrollBar");

		// The scrollbar returns to the top so the first batch can be reached again.
		_verticalScrollBar.SetValue(0.0f);

		for (int i = 0; i < _scrollBarsViewGameObject.transform.childCount ; i++)
		{
			// Destroy is deferred to the end of the frame, so childCount stays stable during this
			// loop.
			Destroy(_scrollBarsViewGameObject.transform.GetChild(i).gameObject);
		}
	}

	void VerticalScrollUpdate(float value)
	{
		// The value is read as a percentage: with 50 achievements, 50 / 24 = 2 batches, and 60
		// gives 2 * 60 / 100 + 1 = 2.
		int val = (int) Mathf.Ceil(value);
		int totalNumberOfBatches = GameFlow.AchievementStaticJson.GetAllStaticData().Count / ALL_ACH_TOTAL_TO_LOAD_PER_BATCH;
		int currentBatch = ((totalNumberOfBatches* val) / 100) + 1;

		// Loads one batch for each step scrolling reaches beyond any already loaded, so a jump of
		// several steps loads them all and scrolling back up never reloads.
		while (currentBatch > _scrollBarScrollValue)
		{
			_scrollBarScrollValue++;

			// Once every achievement is placed, a further call places nothing, because the clamp
			// leaves the loop empty.
			if (_totalAchievementsLoaded <= GameFlow.AchievementStaticJson.GetAllStaticData().Count)
			{
				if (Debug.isDebugBuild)
				{
					Debug.Log("Batch loading ===== Float.value = " + val + " totalNumberOfBatches : " + totalNumberOfBatches + " currentBatch : " + currentBatch + " _scrollBarScrollValue : " + _scrollBarScrollValue);
				}
				
				BatchLoadAchievementGrid();
			}
		}
	}
}
