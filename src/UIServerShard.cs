/*
 * Lists the room instances that the level editor service returns for the local user, builds one
 * row per instance from ShardInfosPrefab, and lets the player pick one and travel there. Awake
 * caches child controls and, when InfoLevel is null or reports a trail level, subscribes to
 * OnGetRoomInstanceList and requests the list. The callback fills _roomInstances and
 * _shardDestinations, and ShardSelection, ChangeOrder and Travel work on these two collections,
 * linked by the instance key embedded in each row's name. Row positions are recomputed from list
 * order after every sort.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using InspectorDefines;
using ConfirmationDefines;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/SubWindow/UIServerShard")]
public class UIServerShard : MonoBehaviour
{
	/// <summary>
	/// class attributes
	/// </summary>
	public GameObject ShardInfosPrefab;
    
    private UIButton _uiConfirm;
    private UILabel _uiShardError;
    private UILabel _uiShardError02;
    private UIScrollBarsViewedContainer _uiShardList;
    /// <summary>
    /// Maps the sort type names passed to ChangeOrder to their header buttons. Each button's
    /// MessageDataOnDoubleClick holds an integer whose sign records the sort direction.
    /// </summary>
    private Dictionary<string, UIButton> _uifilters = new Dictionary<string, UIButton>();
    /// <summary>
    /// Maps each instance key to its RoomInstanceInfo. The callback replaces the whole table, and
    /// Travel looks up _currentKey here.
    /// </summary>
    private Hashtable _roomInstances = new Hashtable();
    /// <summary>
    /// Holds the row containers in display order: the row at index i sits at y equal to i times the
    /// row height.
    /// </summary>
    private List<UIContainer> _shardDestinations = new List<UIContainer>();
    private string _currentKey = string.Empty;  
    private InstanceSorter _instanceSorter = new InstanceSorter();

	/// <summary>
	/// class methods
	/// </summary>
	public void Awake()
	{
        _uiConfirm = transform.FindChild("4_Confirm").GetComponent<UIButton>();   
        _uiShardError = transform.FindChild("22_ErrorMessage").GetComponent<UILabel>();
        _uiShardError02 = transform.FindChild("23_ErrorMessage02").GetComponent<UILabel>();
        _uifilters.Add("name", transform.FindChild("18_NameOrder").GetComponent<UIButton>()); 
        _uifilters.Add("count", transform.FindChild("19_CountOrder").GetComponent<UIButton>()); 
        _uifilters.Add("friend", transform.FindChild("20_FriendOrder").GetComponent<UIButton>()); 
        _uifilters.Add("group", transform.FindChild("21_GroupOrder").GetComponent<UIButton>()); 
        _uiShardList = transform.FindChild("15_ShardList").GetComponent<UIScrollBarsViewedContainer>();
        // Outside a trail level, the second error label is shown and no request is made, so the
        // list stays empty.
        if (GameFlow.InfoLevel != null && !GameFlow.InfoLevel.IsATrailLevel())
        {
            _uiShardError02.SetDisplay(true);
        }
        else
        {
            GameGlobals.ExtLevelEditor.OnGetRoomInstanceList += OnGetRoomInstanceList;
            GameGlobals.ExtLevelEditor.GameGetRoomInstanceList();
        }
    }

    public void Start()
	{
	}

    // Travel to selected map
    public void Travel()
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");
        // Expects ShardSelection to have set _currentKey to a key in _roomInstances. With the
        // initial empty key the lookup yields null, and reading LevelName throws.
        RoomInstanceInfo instanceInfo = (RoomInstanceInfo)_roomInstances[_currentKey];
        GameGlobals.ExtLevelEditor.GameSelectRoomInstance(GameGlobals.CharacterInfos.PlayerInfos.Character.CharacterId, instanceInfo.LevelName, instanceInfo.HostId, instanceInfo.RoomName);
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ServerShard);
    }

    // Set the current destination instance
    public void ShardSelection(string key)
    {
        // Reveals the confirm button if it is hidden, then records the key that Travel will look
        // up.
        if (!_uiConfirm.GetDisplay())
        {
            _uiConfirm.SetDisplay(true);
        }
        _currentKey = key;
        foreach (UIContainer instanceEntry in _shardDestinations)
        {
            UIButton iconButton = instanceEntry.transform.GetComponentInChildren<UIButton>();
            // Rows are named name + "_" + key, so removing that prefix recovers the key: on an
            // object named Shard, the row Shard_k2 yields k2.
            string instanceKey = instanceEntry.name.Replace(name + "_", string.Empty);
            if (instanceKey == key)
            {
                // The selected row copies its onFocused background into normal to look
                // highlighted, and every other row's normal background is cleared.
                iconButton.Style.normal.background = iconButton.Style.onFocused.background;   
            }
            else
            {
                iconButton.Style.normal.background = null;
            }
        }
    }

    // Callback for the request results
    public void OnGetRoomInstanceList(SyncedPlayer player, RoomInstanceList instanceInfoList)
    {
        // Responses for other users are ignored.
        if (player.User.GetId() == GameGlobals.Connection.myUserId)
        {
            // hide scrollbars if no filters needed
            if (instanceInfoList.roomInstanceList.Count < 7)
            {
                UIButton upButton = transform.FindChild("16_UpSB").GetComponent<UIButton>();
                upButton.SetDisplay(false);
                UIButton downButton = transform.FindChild("14_DownSB").GetComponent<UIButton>();
                downButton.SetDisplay(false);
                UIScrollbar scrollBar = transform.FindChild("17_VerticalSB").GetComponent<UIScrollbar>();
                scrollBar.SetDisplay(false);
            }
            if (instanceInfoList.roomInstanceList.Count == 0)
            {
                 _uiShardError.SetDisplay(true);
            }
            else
            {
                // The response's hashtable becomes the lookup source for Travel, and the row list
                // is rebuilt from the entries.
                _roomInstances = instanceInfoList.roomInstanceList;
                _shardDestinations.Clear();
                foreach (DictionaryEntry instanceEntry in instanceInfoList.roomInstanceList)
                {
                    RoomInstanceInfo instanceInfos = (RoomInstanceInfo)instanceEntry.Value;
                    GameObject instanceCategoryItemObject = (GameObject)UnityEngine.Object.Instantiate(ShardInfosPrefab);
                    UIContainer instanceCategoryItemContainer = instanceCategoryItemObject.GetComponent<UIContainer>();
                    UILabel instanceName = instanceCategoryItemObject.transform.FindChild("ShardInfos01").GetComponent<UILabel>();
                    UILabel instancePopulation = instanceCategoryItemObject.transform.FindChild("ShardInfos02").GetComponent<UILabel>();
                    UILabel instanceFriends = instanceCategoryItemObject.transform.FindChild("ShardInfos03").GetComponent<UILabel>();
                    UILabel instanceGroup = instanceCategoryItemObject.transform.FindChild("ShardInfos04").GetComponent<UILabel>();
                    UIButton instanceButton = instanceCategoryItemObject.transform.FindChild("ShardSelection05").GetComponent<UIButton>();
                    
                    instanceCategoryItemObject.transform.parent = _uiShardList.transform;
                    // ShardSelection relies on the key embedded in the row name, and
                    // MessageDataOnClick carries the same key on the row's button.
                    instanceCategoryItemObject.name = name + "_" + (string)instanceEntry.Key;
                    instanceButton.name = name + "_" + (string)instanceEntry.Key + "_01";
                    instanceButton.MessageDataOnClick = (string)instanceEntry.Key;
                    
                    // Shows the last dot-separated segment, then the first: a RoomName of a.b.c is
                    // displayed as c : a.
                    string[] levelName = instanceInfos.RoomName.Split('.');     // split the name of the level, to keep a compact format
                    instanceName.SetText(levelName[levelName.Length - 1] + " : " + levelName[0]);
                    instancePopulation.SetText(instanceInfos.TotalPopulation + "/30");
                    instanceFriends.SetText(instanceInfos.CountFriends);
                    instanceGroup.SetText(instanceInfos.CountGroup);
                    
                    // The converted population picks the colour band. Below 10 uses the
                    // container's active colour, and exactly 30 replaces the text with FULL and
                    // uses the focused colour. Any other value, 10 to 29 or above 30, uses the
                    // normal colour.
                    int totalPopulation = System.Convert.ToInt32(instanceInfos.TotalPopulation);
                    if (totalPopulation < 10)
                    {
                        instanceName.Style.onHover.textColor = instanceCategoryItemContainer.Style.active.textColor;
                        instancePopulation.Style.normal.textColor = instanceCategoryItemContainer.Style.active.textColor;   // get active color
                        instanceFriends.Style.normal.textColor = instanceCategoryItemContainer.Style.active.textColor;
                        instanceGroup.Style.normal.textColor = instanceCategoryItemContainer.Style.active.textColor;
                    }
                    else if (totalPopulation != 30)
                    {
                        instanceName.Style.onHover.textColor = instanceCategoryItemContainer.Style.normal.textColor;
                        instancePopulation.Style.normal.textColor = instanceCategoryItemContainer.Style.normal.textColor;   // get normal color
                        instanceFriends.Style.normal.textColor = instanceCategoryItemContainer.Style.normal.textColor;
                        instanceGroup.Style.normal.textColor = instanceCategoryItemContainer.Style.normal.textColor;
                    }
                    else
                    {
                        instancePopulation.SetText("FULL");
                        instanceName.Style.onHover.textColor = instanceCategoryItemContainer.Style.focused.textColor;         // if instance is full, get focus color
                        instancePopulation.Style.normal.textColor = instanceCategoryItemContainer.Style.focused.textColor;
                        instanceFriends.Style.normal.textColor = instanceCategoryItemContainer.Style.focused.textColor;
                        instanceGroup.Style.normal.textColor = instanceCategoryItemContainer.Style.focused.textColor;
                    }
                    
                    _shardDestinations.Add(instanceCategoryItemContainer);
                }
                // Order by default with name
                _instanceSorter.SortType = "name";
                // The initial order is by name, without reversing.
                _shardDestinations.Sort (_instanceSorter);
                int i = 0;
                foreach (UIContainer shardDestination in _shardDestinations)
                {
                    // With a row height of 40, the rows land at y 0, 40, 80 and so on.
                    shardDestination.RenderWindow.WindowParams.y = shardDestination.RenderWindow.WindowParams.height * i;
                    ++i;
                }
                _uiShardList.UpdateChilds();
                // The view height assumes every row shares the first row's height. This branch
                // only runs with a non-empty list, so index 0 exists.
                _uiShardList.ViewWindow.height = _shardDestinations.Count * _shardDestinations[0].RenderWindow.WindowParams.height;
            }
        }
    }
    
    // Change the order of the list
    public void ChangeOrder(string filterToggle)
    {
        // Unknown filter names are ignored.
        if (_uifilters.ContainsKey(filterToggle))
        {
            UIButton filterButton = _uifilters[filterToggle];
            // choose the type of the order
            _instanceSorter.SortType = filterToggle;
            _shardDestinations.Sort (_instanceSorter);

            // change the double click value to reorganize the list
            int messageFilter = int.Parse(filterButton.MessageDataOnDoubleClick);       
            // MessageDataOnDoubleClick must parse as an integer, and negating it flips the
            // direction on each call. A stored 1 becomes -1 and the sorted list is reversed; the
            // next call turns -1 back into 1 and keeps the sorted order.
            messageFilter *= -1;
            // Swapping the normal and onFocused backgrounds shows the direction, and the swap
            // happens on every call, in step with the sign flip.
            Texture2D filterButtonBackG = filterButton.Style.normal.background;
            filterButton.Style.normal.background = filterButton.Style.onFocused.background;
            filterButton.Style.onFocused.background = filterButtonBackG;
            filterButton.MessageDataOnDoubleClick = messageFilter.ToString();

            // revert the organization of thge list
            if (messageFilter < 0)
            {
                _shardDestinations.Reverse();
            }
            int i = 0;
            foreach (UIContainer shardDestination in _shardDestinations)
            {
                shardDestination.RenderWindow.WindowParams.y = shardDestination.RenderWindow.WindowParams.height * i;
                ++i;
            }
            
             // set others buttons to the base
            foreach (KeyValuePair<string, UIButton> buttonFilter in _uifilters)
            {
                if(buttonFilter.Value.name != filterButton.name)
                {
                    if(buttonFilter.Value.MessageDataOnDoubleClick == "-1")
                    {
                        Texture2D buttonFilterBackG = buttonFilter.Value.Style.normal.background;
                        buttonFilter.Value.Style.normal.background = buttonFilter.Value.Style.onFocused.background;
                        buttonFilter.Value.Style.onFocused.background = buttonFilterBackG;
                        buttonFilter.Value.MessageDataOnDoubleClick = "1";
                    }
                }
            }  
            
        }
    }
    
    // remove the callback when the menu will be deleted
    private void OnDisable()
    {
        // Removing a handler that Awake never added, as on a non-trail level, has no effect on a
        // C# event.
        GameGlobals.ExtLevelEditor.OnGetRoomInstanceList -= OnGetRoomInstanceList;
    }
    private void CloseMenu() {}
}
