/*
 * Builds a vertical list by cloning the ListItem prefab once per string. Each clone becomes a
 * child, is offset by its index times its own height, and is wired to send a click message
 * carrying its item name. Most UpdateItemList overloads only store their arguments, and Update
 * does the building on the next frame; the overload taking a button name builds at once. Clearing
 * is also deferred: Update destroys queued children before it adds new ones, so clearing and then
 * updating in the same frame leaves only the new items.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("UI/Components/Containers/Others/UIItemListContainer")]
public class UIItemListContainer : UIContainer
{
    /// <summary>
    /// Children queued by ClearItemList for destruction in the next Update.
    /// </summary>
    private List<GameObject> todelete = new List<GameObject>();

    public GameObject ListItem;
    
    protected string[] _itemsToAdd;
    protected bool _updateList = false;
    /// <summary>
    /// Index of the next item, used in its name and vertical offset. Only ClearItemList resets it,
    /// so further updates append below the existing items.
    /// </summary>
    protected int _childCount = 0;
    private bool _clearList = false;
    private UIScrollBarsViewedContainer _scrollView;
    private string _messageOnClick = string.Empty;
    private string _appendToItemName = string.Empty;
    private string _buttonName = string.Empty;
    /// <summary>
    /// -1 turns truncation off.
    /// </summary>
    private int _maxCharacter = -1;
    private List<GameObject> _listItems = new List<GameObject>();

    public override void Start()
    {
        base.Start();

        _scrollView = transform.parent.gameObject.GetComponent<UIScrollBarsViewedContainer>();
    }

    /// <summary>
    /// Only queues destruction; the old children stay until the next Update. _listItems and the
    /// index reset at once.
    /// </summary>
    public void ClearItemList()
    {
        foreach (Transform transform in this.transform)
        {
            todelete.Add(transform.gameObject);
        }

        _listItems.Clear();
        _childCount = 0;
        _clearList = true;      
    }

    public List<GameObject> GetItemsList()
    {
        return _listItems;
    }

    /// <summary>
    /// Deferred build. Unlike the other overloads it leaves _appendToItemName, _buttonName and
    /// _maxCharacter as earlier calls set them.
    /// </summary>
    public void UpdateItemList(string[] itemList, string messageOnClick)
    {
        _itemsToAdd = itemList;
        _messageOnClick = messageOnClick;
        _updateList = true;        
    }

    public void UpdateItemList(string[] itemList, string messageOnClick, string appendToItemName)
    {
        _itemsToAdd = itemList;
        _messageOnClick = messageOnClick;
        _updateList = true;
        _appendToItemName = appendToItemName;
        _buttonName = string.Empty;
    }

    public void UpdateItemList(string[] itemList, string messageOnClick, string appendToItemName, int maxCharacter)
    {
        _itemsToAdd = itemList;
        _messageOnClick = messageOnClick;
        _updateList = true;
        _appendToItemName = appendToItemName;
        _maxCharacter = maxCharacter;
        _buttonName = string.Empty;
    }

    /// <summary>
    /// Builds immediately instead of in Update. It is the only path that records the clones in
    /// _listItems and puts the item text in each clone's name.
    /// </summary>
    public void UpdateItemList(string[] itemList, string messageOnClick, string appendToItemName , string buttonName)
    {
        _itemsToAdd = itemList;
        _messageOnClick = messageOnClick;
        _appendToItemName = appendToItemName;
        _buttonName = buttonName;

        // Row pitch is the prefab height plus 0.4. With a height of 20 and 5 items the container
        // and scroll view become 102 tall, while each item's own y offset uses its height without
        // the 0.4.
        float height = ListItem.GetComponent<UIBaseComponent>().RenderWindow.WindowParams.height + 0.4f;

        if (_scrollView != null)
            _scrollView.SetViewWindow(_itemsToAdd.Length * height, 0.0f);

        RenderWindow.WindowParams.height = _itemsToAdd.Length * height;

        foreach (string item in _itemsToAdd)
        {
            GameObject go = (GameObject)GameObject.Instantiate(ListItem, Vector3.zero, Quaternion.identity);
            go.name += _appendToItemName + _childCount.ToString() + "_"+ item;
            UIBaseComponent uiItem = go.GetComponent<UIBaseComponent>();
            go.transform.parent = transform;
            uiItem.RenderWindow.WindowParams.y += _childCount * uiItem.RenderWindow.WindowParams.height;

            SetItemParameters(uiItem, item , _messageOnClick);
            _uiChilds.Add(uiItem);
            uiItem.UpdateUIParents();

            //LIST OF ITEMS
            _listItems.Add(go);
            _childCount++;
        }
    }

    /// <summary>
    /// Without a button name the item itself must be a UIButton and shows the item text. Otherwise
    /// the named child button is wired and its text is left unchanged. Truncation keeps
    /// maxCharacter−1 characters plus "...": with a maximum of 10, "LongItemName" becomes
    /// "LongItemN...". A name exactly as long as the maximum is truncated too.
    /// </summary>
    protected virtual void SetItemParameters(UIBaseComponent uiItem, string itemName, string messageOnClick)
    {
        UIButton button;
        if (_buttonName == string.Empty)
        {
            button = (UIButton)uiItem;
            if (_maxCharacter == -1 || itemName.Length < _maxCharacter)
            {
                button.Content.text = itemName;
            }
            else
            {
                string txt = itemName.Substring(0, _maxCharacter-1);
                txt += "...";
                button.Content.text = txt;
            }
        }
        else
        {
            button = (UIButton)uiItem.transform.FindChild(_buttonName).GetComponent<UIButton>();
        }

        button.name += itemName;
        button.MessageOnClick = messageOnClick;
        button.MessageDataOnClick = itemName;
    }

    public override void Update()
    {
        base.Update();

        // Runs before the add step below, so a clear and a refill requested in the same frame take
        // effect in that order.
        if (_clearList)
        {
            foreach (GameObject go in todelete)
            {
                _uiChilds.Remove(go.GetComponent<UIBaseComponent>());
                GameObject.Destroy(go);
            }

            todelete.Clear();
            _clearList = false;
        }

        if (_updateList)
        {
            float height = ListItem.GetComponent<UIBaseComponent>().RenderWindow.WindowParams.height + 0.4f;

            if (_scrollView != null)
                _scrollView.SetViewWindow(_itemsToAdd.Length * height, 0.0f);

            RenderWindow.WindowParams.height = _itemsToAdd.Length * height;

            foreach (string item in _itemsToAdd)
            {
                GameObject go = (GameObject)GameObject.Instantiate(ListItem, Vector3.zero, Quaternion.identity);
                go.name += _appendToItemName + _childCount.ToString();
                UIBaseComponent uiItem = go.GetComponent<UIBaseComponent>();

                go.transform.parent = transform;

                uiItem.RenderWindow.WindowParams.y += _childCount * uiItem.RenderWindow.WindowParams.height;

                SetItemParameters(uiItem, item , _messageOnClick);
                _uiChilds.Add(uiItem);
                uiItem.UpdateUIParents();

                _childCount++;
            }

            _updateList = false;
        }
        
    }

}
