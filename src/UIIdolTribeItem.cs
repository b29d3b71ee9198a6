/*
 * Drives a collapsible tribe entry: a header with name, idol count and arrow, plus a dropdown list
 * of trail rows. Awake caches child widgets. Start records the header height as the closed height
 * and calls DrawTrails, so trails set through SetTribeTrails before Start are the ones drawn.
 * DrawTrails instantiates one IdolTrailPrefab row per trail and adds each row's height to the
 * opened height. ShowDropDownList switches the container between the two heights, and CloseMenu
 * detaches and destroys the rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIIdolTribeItem : MonoBehaviour 
{
    public GameObject IdolTrailScrollView;
    public UIButton TribeButton;
    public GameObject IdolTrailPrefab;
    public Texture2D SortUpArrow;
    public Texture2D SortDownArrow;

    [NonSerialized]
    private UILabel _tribeName;
    private UILabel _idols;
    private UILabel _arrow;
    private UIContainer _container;
    private UIScrollViewContainer _idolTrailScrollView;
    private UIContainer _trailsList;

    /// <summary>
    /// Trail key to trail name; the same key looks up the player's idol count in IdolCountPerLevel.
    /// </summary>
    private Dictionary<int,string> _tribeTrailsList = new Dictionary<int, string>();
    private List<GameObject> _uiTrailsGameObjectLists = new List<GameObject>();
    /// <summary>
    /// Rows are staged here during CloseMenu and destroyed only after every one has left the scroll
    /// view.
    /// </summary>
    private List<GameObject> _uiTrailsGameObjectListsToDelete = new List<GameObject>();

    /// <summary>
    /// Closed height is the header alone; opened height is the header plus every drawn trail row.
    /// </summary>
    private float _closedContainerHeight;
    private float _openedContainerHeight;

    private void Awake()
    {
        _tribeName = transform.FindChild("0_TribeTitleBackground/1_TB_Name").GetComponent<UILabel>();
        _idols = transform.FindChild("0_TribeTitleBackground/2_TB_Idols").GetComponent<UILabel>();
        _arrow = transform.FindChild("0_TribeTitleBackground/3_TB_Arrow").GetComponent<UILabel>();
        _container = GetComponent<UIContainer>();
        _idolTrailScrollView = IdolTrailScrollView.GetComponent<UIScrollViewContainer>();
        _trailsList = transform.FindChild("1_TrailsList").GetComponent<UIContainer>();
    }

    private void Start()
    {
        // Both heights start from the container's current height; DrawTrails then grows only the
        // opened one.
        _closedContainerHeight = _openedContainerHeight = _container.RenderWindow.WindowParams.height;
        DrawTrails();
    }

    public void CloseMenu()
    {
        // Walks backwards so removing index i-1 never shifts an entry that has not been visited
        // yet.
        for (int i = _uiTrailsGameObjectLists.Count; i > 0; i--)
        {
            _uiTrailsGameObjectListsToDelete.Add(_uiTrailsGameObjectLists[i-1]);

            UIBaseComponent uiBaseComponent = _uiTrailsGameObjectLists[i-1].GetComponent<UIBaseComponent>();
            _idolTrailScrollView.RemoveChild(uiBaseComponent);

            _uiTrailsGameObjectLists.Remove(_uiTrailsGameObjectLists[i-1]);
        }

        if (_uiTrailsGameObjectListsToDelete.Count > 0)
        {
            foreach (var t in _uiTrailsGameObjectListsToDelete)
            {
                Destroy(t);
            }

            _uiTrailsGameObjectListsToDelete.Clear();
        }
    }

    /// <summary>
    /// Rows stack from y = 0 in dictionary order. For example, two rows 20 high sit at y 0 and 20,
    /// and the opened height becomes closed + 40. Because counter starts at 1, only the 2nd, 4th
    /// and later even rows get a background. A trail with no entry in IdolCountPerLevel shows 0.
    /// </summary>
    public void DrawTrails()
    {
        float nextY = 0;
        int counter = 1;
        foreach (KeyValuePair<int, string> entry in _tribeTrailsList)
        {
            GameObject go = (GameObject)Instantiate(IdolTrailPrefab);
            go.name = "Trail_" + entry.Key.ToString();
            go.transform.parent = _idolTrailScrollView.gameObject.transform;
            UIContainer uiContainer = go.GetComponent<UIContainer>();
            _idolTrailScrollView.UpdateChilds();
            uiContainer.RenderWindow.WindowParams.y = nextY;
            _openedContainerHeight += uiContainer.RenderWindow.WindowParams.height;
            nextY += uiContainer.RenderWindow.WindowParams.height;
            UIIdolTrailItem trailItem = go.GetComponent<UIIdolTrailItem>();
            trailItem.SetBackground(counter % 2 == 0 ?  true : false);
            trailItem.SetTrailName(entry.Value);
            
            A2m.Server.CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
            Dictionary<int, int> trailsIdolCounter = character.IdolCountPerLevel;
            int idols = 0;
            if (trailsIdolCounter.ContainsKey(entry.Key))
            {
                idols = trailsIdolCounter[entry.Key];
            }

            trailItem.SetTrailIdols(idols);
            _uiTrailsGameObjectLists.Add(go);
            counter += 1;
        }
        // View width is fixed at 210. The outer container is set to the closed height, so the list
        // starts collapsed even though the inner views are sized for the opened height.
        _idolTrailScrollView.ViewWindow.width = 210;
        _idolTrailScrollView.ViewWindow.height = _openedContainerHeight;
        _container.RenderWindow.WindowParams.height = _closedContainerHeight;
        _trailsList.RenderWindow.WindowParams.height = _openedContainerHeight;    
        _idolTrailScrollView.RenderWindow.WindowParams.height = _openedContainerHeight;
        // Lets a parent relayout after the size change; DontRequireReceiver means nothing fails if
        // no ancestor handles AdjustDisplay.
        SendMessageUpwards("AdjustDisplay", null, SendMessageOptions.DontRequireReceiver);
    }

    public void SetTribeTrails(Dictionary<int, string> tribeTrails)
    {
        _tribeTrailsList = tribeTrails;
    }

    public void SetLabelColor(Color color)
    {
        _tribeName.SetTextColor(color);
        _idols.SetTextColor(color);
    }

    public void SetTribeName(string tribeName)
    {
        _tribeName.SetText(tribeName);
    }

    /// <summary>
    /// Pads only the earned count, e.g. (7, 40) gives "07/40" and (12, 40) gives "12/40".
    /// </summary>
    public void SetTribeIdols(int idols,int totalIdols)
    {
        string idolFormatted = idols.ToString() + "/" + totalIdols.ToString(); 
        if (idols < 10)
        {
            idolFormatted = "0"+idols.ToString()+"/" + totalIdols.ToString();
        }
        _idols.SetText(idolFormatted);
    }

    private void ShowDropDownList(bool show)
    {
        // If the button is already selected, a show request becomes a hide, so pressing an open
        // entry closes it. The button state and arrow texture are then set to match the final
        // value.
        if(TribeButton.IsSelected() && show)
        {
            show = false;
        }
        _trailsList.SetDisplay(show);
        if(show)
        {
            _container.RenderWindow.WindowParams.height = _openedContainerHeight;
        }
        else
        {
            _container.RenderWindow.WindowParams.height = _closedContainerHeight;    
        }
        TribeButton.ButtonSelection(show);
        _arrow.Style.normal.background = show ? SortUpArrow : SortDownArrow;
    }
}
