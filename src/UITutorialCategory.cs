/*
 * Builds and toggles one collapsible tutorial category. Awake caches the child widgets, and Start
 * records the collapsed height. InitTutorialData then creates one element for each available
 * tutorial under the scroll view and grows the open height by each element's height. CategoryName
 * must be set before Start, since both InitTutorialData and SetButtonInteraction read it.
 * ShowDropDownList switches the container between the two heights, and CloseMenu removes and
 * destroys the created elements.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("UI/HUD/Windows/Others/UITutorialCategory")]
public class UITutorialCategory : MonoBehaviour 
{
    public GameObject ElementsScrollView;
    public GameObject ElementPrefab;
    public Texture2D UpArrow;
    public Texture2D DownArrow;

    private UIButton _categoryButton;
    private UILabel _categoryName; 
    private UILabel _arrow;
    private UIContainer _container;
    private UIScrollViewContainer _tutorialScrollView;
    private UIContainer _tutorialsList;

    /// <summary>
    /// Height with the list collapsed, taken from the container at Start. _openedContainerHeight
    /// adds the height of every tutorial element plus _spacingBetweenTutorials.
    /// </summary>
    private float _closedContainerHeight;
    private float _openedContainerHeight;
    private float _spacingBetweenTutorials = 20f;

    private List<GameObject> _tutorialObjectList  = new List<GameObject>();

    private void Awake()
    {
        _categoryName = transform.FindChild("TutorialCategoryBackground/TC_Name").GetComponent<UILabel>();
        _arrow = transform.FindChild("TutorialCategoryBackground/TC_Arrow").GetComponent<UILabel>();
        _container = GetComponent<UIContainer>();
        _tutorialScrollView = ElementsScrollView.GetComponent<UIScrollViewContainer>();
        _tutorialsList = transform.FindChild("TutorialList").GetComponent<UIContainer>();
        _categoryButton = transform.FindChild("TutorialCategoryBackground/TC_Button").GetComponent<UIButton>();
    }

    /// <summary>
    /// The category name, not visible on the UI
    /// </summary>
    public string CategoryName
    {
        get;
        set;
    }

	// Use this for initialization
	private void Start () 
	{
        // Both heights start equal so InitTutorialData can add element heights on top. For
        // example, a container 50 high with two elements 30 high opens to 50 + 30 + 30 + 20 = 130.
        _closedContainerHeight = _openedContainerHeight = _container.RenderWindow.WindowParams.height;
        InitTutorialData();
    }

    /// <summary>
    /// Creates the tutorial instances based on the tutorial category.
    /// </summary>
    public void InitTutorialData()
    {
        float nextPositionY = 0f;
        int tutorialCount = 1;

        List<string> tutorialList = GameFlow.TutorialsXML.GetAvailableTutorialNames(CategoryName);

        foreach (string tutorialName in tutorialList)
        {
            string tutorialLocalizedName = GameFlow.TutorialMessageXML.GetTutorialMessageLocalization(tutorialName);
            // Falls back to the raw tutorial name when no localization exists, and logs an error.
            if (string.IsNullOrEmpty(tutorialLocalizedName))
            {
                tutorialLocalizedName = tutorialName;
                Debug.LogError("Missing localization for tutorial name " + tutorialName);
            }

            // Removes line feed characters (code point 10) from the displayed name.
            tutorialLocalizedName = tutorialLocalizedName.Replace(System.Char.ConvertFromUtf32(10), string.Empty);

            GameObject tutorialElement = (GameObject)Object.Instantiate(ElementPrefab);
            tutorialElement.name = "Tutorial_" + tutorialName;
            tutorialElement.transform.parent = _tutorialScrollView.gameObject.transform;
            UIContainer tutorialContainer = tutorialElement.GetComponent<UIContainer>();

            _tutorialScrollView.UpdateChilds();

            // Elements stack top to bottom: each element's y is the sum of the heights of the
            // elements before it.
            tutorialContainer.RenderWindow.WindowParams.y = nextPositionY;

            _openedContainerHeight += tutorialContainer.RenderWindow.WindowParams.height;
            nextPositionY += tutorialContainer.RenderWindow.WindowParams.height;
            
            UITutorialElement tutorialScript = tutorialElement.GetComponent<UITutorialElement>();
            tutorialScript.TutorialName = tutorialName;
            // tutorialCount starts at 1, so odd elements pass false and even ones pass true, which
            // alternates the backgrounds.
            tutorialScript.SetBackground(tutorialCount % 2 == 0);
            tutorialScript.SetDisplayedTutorialName(tutorialLocalizedName);
            tutorialScript.SetButtonInteraction();

            bool tutoFinished = true;
            if (tutoFinished)
            {
                tutorialScript.DisplayCompletedIcon();
            }

            _tutorialObjectList.Add(tutorialElement);
            tutorialCount++;
        }

        // The list and the scroll view take the full open height, while the container itself stays
        // collapsed until ShowDropDownList opens it.
        _openedContainerHeight = _openedContainerHeight + _spacingBetweenTutorials;
        _tutorialScrollView.ViewWindow.height = _openedContainerHeight;
        _container.RenderWindow.WindowParams.height = _closedContainerHeight;
        _tutorialsList.RenderWindow.WindowParams.height = _openedContainerHeight;
        _tutorialScrollView.RenderWindow.WindowParams.height = _openedContainerHeight;
    }

    public void SetCategoryName(string name)
    {
        _categoryName.SetText(name);
    }

    public void SetButtonInteraction()
    {
        // A click sends CategorySelected with the category name as data.
        _categoryButton.name = "CategoryButton_" + CategoryName;
        _categoryButton.MessageOnClick = "CategorySelected";
        _categoryButton.MessageDataOnClick = CategoryName;
    }

    /// <summary>
    /// The list, height, arrow and selection follow the requested state, but collapse when the
    /// button is already selected. A second click closes the category.
    /// </summary>
    private void ShowDropDownList(bool show)
    {
        //If clicked again, close the drop down.
        if (_categoryButton.IsSelected() && show)
            show = false;

        _tutorialsList.SetDisplay(show);

        if (show)
        {
            _container.RenderWindow.WindowParams.height = _openedContainerHeight;
        }
        else
        {
            _container.RenderWindow.WindowParams.height = _closedContainerHeight;
        }

        _categoryButton.ButtonSelection(show);

        // The up arrow marks an open list and the down arrow a closed one.
        _arrow.Style.normal.background = (show) ? UpArrow : DownArrow;
    }

    /// <summary>
    /// Destroy the child of this object to stop updating the UI in UpdateTutorialState()
    /// </summary>
    public void CloseMenu()
    {
        // Each element is removed from the scroll view's child list before its GameObject is
        // destroyed. The list is then cleared, so a later call does nothing.
        if (_tutorialObjectList.Count != 0)
        {
            for (int i = 0; i < _tutorialObjectList.Count; i++)
            {
                UIBaseComponent tutorialComponent = _tutorialObjectList[i].GetComponent<UIBaseComponent>();
                _tutorialScrollView.RemoveChild(tutorialComponent);
                GameObject.Destroy(_tutorialObjectList[i]);
            }

            _tutorialObjectList.Clear();
        }
    }
}
