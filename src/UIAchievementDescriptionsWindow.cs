/*
 * Builds a scrolling list of achievement rows by cloning a hidden template row, adding rows in
 * batches of six instead of all at once. SetupAndSortAchievementDescriptions or
 * BatchLoadAllAchievements(true) sorts the data, resets the window and loads the first batch.
 * VerticalScrollUpdate then loads further batches as the scrollbar moves down.
 * _totalNumberOfDescriptionsLoaded marks where the next batch starts, and clones are pooled by row
 * index so a reset reuses them. The slide methods move rows around an expanded row and resize the
 * scroll view. Start must run first, since every other method uses the children and lists it sets
 * up.
 */
using UnityEngine;
using System.Collections.Generic;
using Achievement.Sorter;

public class UIAchievementDescriptionsWindow : MonoBehaviour
{
    const int SPACING_BETWEEN_DESCRIPTIONS = 5;
    /// <summary>
    /// Rows added per batch; with 14 achievements the batches cover indexes 0–5, 6–11 and 12–13.
    /// </summary>
    const int TOTAL_DESC_TO_LOAD_IN_ONE_BATCH = 6;
    /// <summary>
    /// Extra view height, counted in rows: 0.9 of the first row's height is added below the last
    /// row.
    /// </summary>
    const float SCROLLBAR_MULTIPLIER = 0.9f;
    const float SCROLLBAR_MULTIPLIER_EXPANDED = 2.1f;
    /// <summary>
    /// Every row is rescaled to this size when loaded, so with a row height of 90 and the 5-unit
    /// spacing, row i is placed at y = 95 * i, e.g. row 3 at 285.
    /// </summary>
    const float WIDTH_OF_DESC = 415f;
    const float HEIGHT_OF_DESC = 90f;

    UIScrollBarsViewedContainer _scrollBarsViewedContainer;
    UIScrollbar _verticalScrollBar;
    UITransitionHandler _verticalScrollBarTransitionHandler;
    GameObject _achievementDescriptionGameObject;
    GameObject _achievementRewardsGameObject;
    /// <summary>
    /// Pool of cloned rows, indexed by row position; it is never cleared, so after a reset the same
    /// objects are filled again with new data.
    /// </summary>
    List<GameObject> _stockOfDescriptionGameObjects;
    /// <summary>
    /// Rows currently loaded, in display order, so an entry's index is its row position; the slide
    /// methods rely on this.
    /// </summary>
    List<UIAchievementDescription> _achievementDescriptionList;
    List<AchievementValueObject> _achievementValueObjects;

    SortTypes _currentSortType;
    /// <summary>
    /// Highest scroll batch reached so far; VerticalScrollUpdate loads one batch per step until
    /// this reaches the batch under the scrollbar, and a reset sets it back to 0.
    /// </summary>
    int _scrollBarScrollValue;
    /// <summary>
    /// Count of rows loaded, which is also the data index where the next batch begins.
    /// </summary>
    int _totalNumberOfDescriptionsLoaded;
    /// <summary>
    /// Chooses whether VerticalScrollUpdate counts batches from the static data or from the current
    /// list, and whether it loads them through BatchLoadAllAchievements.
    /// </summary>
    bool _isDisplayingAllAchievements;
    /// <summary>
    /// Template scale captured in Start so ResetDescriptionWindow can restore it.
    /// </summary>
    Vector2 _defaultScaleOfDescriptionGameObject;

    void Start()
    {
        _scrollBarsViewedContainer = transform.FindChild("ScrollViewList").GetComponent<UIScrollBarsViewedContainer>();
        _verticalScrollBar = transform.FindChild("VerticalScrollBar").GetComponent<UIScrollbar>();
        _verticalScrollBarTransitionHandler = transform.FindChild("VerticalScrollBar").GetComponent<UITransitionHandler>();
        _achievementDescriptionGameObject = transform.FindChild("AchievementDescriptionTemplate").transform.gameObject;
        _defaultScaleOfDescriptionGameObject = _achievementDescriptionGameObject.GetComponent<UIContainer>().GetScale();
        _achievementDescriptionGameObject.GetComponent<UIContainer>().TransitionAtStart = false;
        _achievementDescriptionList = new List<UIAchievementDescription>();
        _stockOfDescriptionGameObjects = new List<GameObject>();
    }

    void Update()
    {
        if (_scrollBarsViewedContainer.MouseInsideUI)
        {
            // Inside the list, the scrollbar transition is on while the mouse moves and off once
            // it idles; outside the list it is always off.
            _verticalScrollBarTransitionHandler.SetTransition(!_scrollBarsViewedContainer.IsMouseIdlingInside());
        }
        else
        {
            _verticalScrollBarTransitionHandler.SetTransition(false);
        }

        if(_verticalScrollBar.MouseInsideUI)
        {
            // The bar's background texture is drawn only while the mouse is over the bar itself.
            _verticalScrollBar.Style.normal.background = _verticalScrollBar.BackgroundStyleTexture2D;
        }
        else
        {
            _verticalScrollBar.Style.normal.background = null;
        }
    }

    public List<AchievementValueObject> AchievementValueObjects
    {
        get { return _achievementValueObjects; }
    }

    public void SetupAndSortAchievementDescriptions(List<AchievementValueObject> achievementValueObjects, SortTypes sortType)
    {
        _isDisplayingAllAchievements = false;
        // The list is kept by reference and sorted before the reset and batch load, since rows are
        // built by reading it index by index from 0.
        _achievementValueObjects = achievementValueObjects;
        _currentSortType = sortType;
        AchievementSorter.SortList(ref _achievementValueObjects, _currentSortType);
        ResetDescriptionWindow();
        BatchSetupAchievementDescriptions(_currentSortType);
    }

    public void BatchLoadAllAchievements(bool resetWindow)
    {
        // With resetWindow true, the whole data set is fetched, sized by the static data count,
        // and sorted by progress; with false, the next batch is appended to the current list,
        // which is how VerticalScrollUpdate uses it.
        if(resetWindow)
        {
            ResetDescriptionWindow();
            _currentSortType = SortTypes.PROGRESS;
            _achievementValueObjects = GameFlow.AchievementProxy.BatchGetAllAchievementData(GameFlow.AchievementStaticJson.GetAllStaticData().Count, resetWindow);
            AchievementSorter.SortList(ref _achievementValueObjects, _currentSortType);
        } 

        _isDisplayingAllAchievements = true;
        BatchSetupAchievementDescriptions(_currentSortType);
    }

    void ResetDescriptionWindow()
    {
        // Hides the shown rows and zeroes both counters so the next batch starts at row 0; the
        // pool keeps its objects for reuse.
        _achievementDescriptionList.Clear();
        DestroyAllChildrenUnderScrollBar();
        _scrollBarScrollValue = 0;
        _totalNumberOfDescriptionsLoaded = 0;
        _achievementDescriptionGameObject.GetComponent<UIContainer>().SetScale(_defaultScaleOfDescriptionGameObject);
    }

    void BatchSetupAchievementDescriptions(SortTypes sortType)
    {
        // The template is shown while rows are built and hidden again at the end of
        // SetupBatchedAchievementDescriptions.
        _achievementDescriptionGameObject.GetComponent<UIContainer>().SetDisplay(true);
        int endLoopNumber = _totalNumberOfDescriptionsLoaded + TOTAL_DESC_TO_LOAD_IN_ONE_BATCH;

        // Clamps the batch end to the data size: with 12 of 14 rows loaded, 18 becomes 14, and
        // with all 14 loaded the loop below runs zero times.
        if(endLoopNumber >= _achievementValueObjects.Count)
        {
            endLoopNumber = _achievementValueObjects.Count; 
        }
        SetupBatchedAchievementDescriptions(endLoopNumber);
    }

    void SetupBatchedAchievementDescriptions(int totalToLoad)
    {
        int i;
        for (i = _totalNumberOfDescriptionsLoaded; i < totalToLoad; i++)
        {
            GameObject achievementDesc;
            // Because i runs without gaps from the loaded count, a pool smaller than i + 1 means
            // exactly this index is missing, so the new clone lands at index i.
            if (_stockOfDescriptionGameObjects.Count <= i)
            {
                achievementDesc = (GameObject)GameObject.Instantiate(_achievementDescriptionGameObject);
                _stockOfDescriptionGameObjects.Add(achievementDesc);
            }
            else
            {
                achievementDesc = _stockOfDescriptionGameObjects[i];
            }


            // Parented under the list container so that UpdateChilds below and
            // DestroyAllChildrenUnderScrollBar see it.
            achievementDesc.transform.parent = _scrollBarsViewedContainer.gameObject.transform;

            UIAchievementDescription achievementDescription = achievementDesc.GetComponent<UIAchievementDescription>();

            achievementDescription.SetupAchievementDescription(_achievementValueObjects[i], i);
            // Named by index then title, e.g. "3__" followed by the title.
            achievementDesc.name = i.ToString() + "__" + _achievementValueObjects[i].Title;

            UIContainer descriptionContainer = achievementDesc.GetComponent<UIContainer>();
            descriptionContainer.SetScale(WIDTH_OF_DESC, HEIGHT_OF_DESC);
            // Keeps the current x and places row i at (row height + spacing) * i.
            descriptionContainer.SetPosition(descriptionContainer.GetPosition().x, (descriptionContainer.GetScale().y + SPACING_BETWEEN_DESCRIPTIONS) * i);


            // Marks only the final row of the whole data list, not the last row of each batch.
            if (i == _achievementValueObjects.Count-1)
            {
                achievementDescription.IsLastDescription = true;
            }

            achievementDescription.GetComponent<UIContainer>().SetDisplay(true);
            _achievementDescriptionList.Add(achievementDescription);
        }

        // After the loop, i equals totalToLoad, or keeps the old count when nothing was loaded.
        _totalNumberOfDescriptionsLoaded = i;

        _scrollBarsViewedContainer.UpdateChilds();
        _achievementDescriptionGameObject.GetComponent<UIContainer>().SetDisplay(false);
        // The template's height is passed as the extra conditions space, which reserves room for
        // one more row.
        UpdateAchievementDescriptionWindowScrollbar(_achievementDescriptionGameObject.GetComponent<UIContainer>().GetScale().y);

    }

    void VerticalScrollUpdate(float value)
    {
        int roundedValue = (int)Mathf.Ceil(value);
        int totalNumberOfBatches;

        // Batch counts use integer division, so 14 entries give 2 batches; when all achievements
        // are shown, the count comes from the static data instead of the loaded list.
        if(_isDisplayingAllAchievements)
        {
            totalNumberOfBatches = GameFlow.AchievementStaticJson.GetAllStaticData().Count / TOTAL_DESC_TO_LOAD_IN_ONE_BATCH;
        }     
        else
        {
            totalNumberOfBatches = _achievementValueObjects.Count / TOTAL_DESC_TO_LOAD_IN_ONE_BATCH;
        }

        // With 3 batches at 50%, currentBatch is 3 * 50 / 100 + 1 = 2. One batch is loaded for
        // each step this exceeds the highest batch already reached, so a jump of several steps
        // loads them all and scrolling back up never reloads.
        int currentBatch = totalNumberOfBatches * roundedValue / 100 + 1;
        while (_scrollBarScrollValue < currentBatch)
        {
            _scrollBarScrollValue++;
            // Each step loads one more batch, appending through BatchLoadAllAchievements(false) so
            // the window is not reset.
            if(_isDisplayingAllAchievements && _totalNumberOfDescriptionsLoaded <= GameFlow.AchievementStaticJson.GetAllStaticData().Count)
            {      
                if (Debug.isDebugBuild)
                {     
                    Debug.Log("Batch loading ===== Float.value = " + roundedValue + " totalNumberOfBatches : " + totalNumberOfBatches + " currentBatch : " + currentBatch + " _scrollBarScrollValue : " + _scrollBarScrollValue);
                }
                BatchLoadAllAchievements(false);          
            }
            else if(!_isDisplayingAllAchievements && _totalNumberOfDescriptionsLoaded <= _achievementValueObjects.Count)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Batch loading ===== Float.value = " + roundedValue + " totalNumberOfBatches : " + totalNumberOfBatches + " currentBatch : " + currentBatch + " _scrollBarScrollValue : " + _scrollBarScrollValue);
                }
                BatchSetupAchievementDescriptions(_currentSortType);
            }
        }
    }

    /// <summary>
    /// Hides rather than destroys: the scrollbar is set back to 0, then each child of the list
    /// container is hidden and runs its hide transition, so every child is expected to carry
    /// UIContainer and UIAchievementDescription.
    /// </summary>
    void DestroyAllChildrenUnderScrollBar()
    {
        _verticalScrollBar.SetValue(0);
        for (int i = 0; i < _scrollBarsViewedContainer.transform.childCount; i++ )
        {
            _scrollBarsViewedContainer.transform.GetChild(i).GetComponent<UIContainer>().SetDisplay(false);
            _scrollBarsViewedContainer.transform.GetChild(i).GetComponent<UIAchievementDescription>().TransitionAndHideConditions();
        }
        _achievementDescriptionGameObject.GetComponent<UIContainer>().SetDisplay(true);
    }

    /// <summary>
    /// Expands the selected row: rows from 0 to the selected index slide up, while every row below
    /// hides its conditions and slides down. For index 2, rows 0 and 1 pass true, row 2 passes
    /// false and rows 3 onward slide down; the view then grows by the conditions' total scale.
    /// </summary>
    void SlideOutOtherConditions(AchievementDescriptionSlideParams slideParams)
    {
        //slide the cell up
        int startIndex = slideParams.IndexOfSelectedDescription + 1;

        for(int descriptionsAboveIndex = 0; descriptionsAboveIndex < startIndex; descriptionsAboveIndex++)
        {
            if (descriptionsAboveIndex == slideParams.IndexOfSelectedDescription)
            {
                _achievementDescriptionList[descriptionsAboveIndex].SlideDescriptionUp(false);
            }
            else
            {
                _achievementDescriptionList[descriptionsAboveIndex].SlideDescriptionUp(true);
            }
        }

        for (int descriptionBelowIndex = startIndex; descriptionBelowIndex < _achievementDescriptionList.Count; descriptionBelowIndex++ )
        {
            _achievementDescriptionList[descriptionBelowIndex].TransitionAndHideConditions();
            _achievementDescriptionList[descriptionBelowIndex].SlideDescriptionDown(slideParams);
        }
        UpdateAchievementDescriptionWindowScrollbar(slideParams.TotalScaleOfConditions);
    }

    /// <summary>
    /// Collapses by sliding only the rows below the selected one back up; rows above stay in place
    /// and the view height is not recalculated here.
    /// </summary>
    void SlideInOtherConditions(AchievementDescriptionSlideParams slideParams)
    {
        int startIndex = slideParams.IndexOfSelectedDescription + 1;
        for (int descriptionBelowIndex = startIndex; descriptionBelowIndex < _achievementDescriptionList.Count; descriptionBelowIndex++)
        {
            _achievementDescriptionList[descriptionBelowIndex].SlideDescriptionUp(true);
        }
    }

    /// <summary>
    /// Sizes are read from row 0, or from the row template while no row is loaded (an empty
    /// achievement list).
    /// </summary>
    void UpdateAchievementDescriptionWindowScrollbar(float conditionsScale)
    {
        // Example: 10 rows of height 90 give 950; adding 81 for the multiplier, 5 for spacing, a
        // conditionsScale of 90 and one more row of 90 makes 1216, and the scrollbar shows only
        // when this exceeds the container's height.
        UIContainer firstCell = (_achievementDescriptionList.Count > 0 ? _achievementDescriptionList[0].gameObject : _achievementDescriptionGameObject).GetComponent<UIContainer>();
        float widthSize = firstCell.GetScale().x;
        float height = (firstCell.GetScale().y + SPACING_BETWEEN_DESCRIPTIONS) * _achievementDescriptionList.Count;

        float newScrollBarHeight = height + (firstCell.GetScale().y * SCROLLBAR_MULTIPLIER) + SPACING_BETWEEN_DESCRIPTIONS + conditionsScale + firstCell.GetScale().y;

        _scrollBarsViewedContainer.ViewWindow.width = widthSize;
        _scrollBarsViewedContainer.ViewWindow.height = newScrollBarHeight;
        _verticalScrollBar.SetDisplay(newScrollBarHeight > _scrollBarsViewedContainer.GetScale().y);
    }
}
