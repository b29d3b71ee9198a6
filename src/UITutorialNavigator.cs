/*
 * Builds a scrolling list of tutorial categories and starts the tutorial the player picks. Start
 * instantiates one category element per category, stacks them vertically and sizes the scroll
 * view. On the next Update it opens the category stored in TutorialData, if there is one.
 * CategorySelected tells each element whether to show its dropdown and then restacks the list;
 * TutorialSelected closes the navigator and starts the chosen tutorial in the remembered category.
 * CloseMenu clears the stored category and destroys every element.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("UI/HUD/Windows/Others/UITutorialNavigator")]
public class UITutorialNavigator : MonoBehaviour
{
    public GameObject ElementsScrollView;
    public GameObject ElementPrefab;
    private UIScrollViewContainer _elementsScrollView;
    private List<GameObject> _tutorialCategoryObjectList = new List<GameObject>();

    /// <summary>
    /// Extra scrollable space added below the last element.
    /// </summary>
    private const float END_SPACING = 55;

    public Texture2D ArrowSortUp;
    public Texture2D ArrowSortDown;

    private string _tutorialCategory;
    private bool _init;


    void Start()
    {
        _elementsScrollView = ElementsScrollView.GetComponent<UIScrollViewContainer>();
        InitTutorialData();
    }

    private void InitTutorialData()
    {
        List<string> tutorialCategories = GameFlow.TutorialsXML.GetTutorialCategories();

        float totalHeight = 0;

        float y = 0;

        foreach (string category in tutorialCategories)
        {
            string displayedCategory = GameFlow.TutorialMessageXML.GetTutorialMessageLocalization(category);

            if(string.IsNullOrEmpty(displayedCategory))
            {
                displayedCategory = category; 
                Debug.LogError("Missing localization for tutorial category " + category);
            }
            // Removes line feeds from the localized or fallback category name.
            displayedCategory = displayedCategory.Replace(char.ConvertFromUtf32(10), string.Empty);

            GameObject tutorialElement = (GameObject)Instantiate(ElementPrefab);
            tutorialElement.name = "Category_" + category.ToString();
            tutorialElement.transform.parent = _elementsScrollView.gameObject.transform;

            UIContainer container = tutorialElement.GetComponent<UIContainer>();
            _elementsScrollView.UpdateChilds();

            // Elements stack from the top. For example, heights 40, 40 and 60 give y values 0, 40
            // and 80, and a view height of 140 + 55 = 195.
            container.RenderWindow.WindowParams.y = y;
            y += container.RenderWindow.WindowParams.height;
            totalHeight += container.RenderWindow.WindowParams.height;

            UITutorialCategory uiTutorialElement = tutorialElement.GetComponent<UITutorialCategory>();
            uiTutorialElement.CategoryName = category;
            uiTutorialElement.SetCategoryName(displayedCategory);
            uiTutorialElement.SetButtonInteraction();
            _tutorialCategoryObjectList.Add(tutorialElement);
        }
        _elementsScrollView.ViewWindow.height = totalHeight + END_SPACING;
        _init = true;
    }

    void Update()
    {

        // _init works as a one-shot flag: the stored category is restored once, after the list has
        // been built.
        if (_init)
        {
            _init = false;
            if (string.IsNullOrEmpty(TutorialData.TutorialCategory) == false)
            {
                CategorySelected(TutorialData.TutorialCategory);
            }
        }
    }

    public void ScrollUp()
    {
        // RequireReceiver makes Unity log an error if nothing under the scroll view handles
        // ScrollButton.
        _elementsScrollView.BroadcastMessage("ScrollButton", "Up", SendMessageOptions.RequireReceiver);
    }

    public void ScrollDown()
    {
        _elementsScrollView.BroadcastMessage("ScrollButton", "Down", SendMessageOptions.RequireReceiver);
    }

    public void CloseMenu()
    {
        // Cleared so that reopening the navigator doesn't auto-select the last category.
        TutorialData.TutorialCategory = string.Empty;

        if (_tutorialCategoryObjectList.Count != 0)
        {
            for (int i = 0; i < _tutorialCategoryObjectList.Count; i++)
            {
                // Unity defers Destroy until the end of the frame, so the component can still be
                // read on the next line to detach it from the scroll view.
                Destroy(_tutorialCategoryObjectList[i]);
                UIBaseComponent renderer = _tutorialCategoryObjectList[i].GetComponent<UIBaseComponent>();
                _elementsScrollView.RemoveChild(renderer);
            }
            _tutorialCategoryObjectList.Clear();
        }

    }

    public void CategorySelected(string category)
    {
        _tutorialCategory = category;
        foreach (GameObject tutorialElement in _tutorialCategoryObjectList)
        {
            UITutorialCategory uiTuturialElement = tutorialElement.GetComponent<UITutorialCategory>();
            // Each element receives true only when its name matches the category, and false
            // otherwise.
            tutorialElement.BroadcastMessage("ShowDropDownList", uiTuturialElement.CategoryName == category);
        }
        AdjustDisplay();
    }

    public void TutorialSelected(string tutorialName)
    {
        // Ignored until a category has been selected, since the tutorial data needs both the
        // category and the tutorial name.
        if (string.IsNullOrEmpty(_tutorialCategory) == false)
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.TutorialNavigator);

            TutorialData.SetTutorialData(_tutorialCategory, tutorialName, false);
            GameFlow.TutorialManager.StartTutorial(false);
        }
    }

    /// <summary>
    /// Recomputes positions from the elements' current heights, which may have changed after
    /// ShowDropDownList, using the same stacking as InitTutorialData.
    /// </summary>
    private void AdjustDisplay()
    {
       
        float y = 0;
        float totalHeight = 0;

        foreach (GameObject tutorialElement in _tutorialCategoryObjectList)
        {
            UIContainer container = tutorialElement.GetComponent<UIContainer>();

            container.RenderWindow.WindowParams.y = y;
            totalHeight += container.RenderWindow.WindowParams.height;
            y += container.RenderWindow.WindowParams.height;
        }

        _elementsScrollView.ViewWindow.height = totalHeight + END_SPACING;
    }

}
