/*
 * Drives the HUD menu bar. Start builds one MenuBarItem for each child named after a Menus value,
 * with a hotkey taken from MenuKeyCode by enum position. Each frame, Update fades the background
 * after five seconds with no mouse-over and turns hotkey presses into button clicks for items that
 * are not locked. Lock requests from the tutorial, LockAllMenu and SetNewbZoneDisplay are routed
 * to the items, and every item's lock list is cleared on level load.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each entry holds its button, a greyed-out label and a hotkey. A non-empty lock-request list
/// makes Locked true and stops Display from showing the button.
/// </summary>
[AddComponentMenu("UI/HUD/Windows/UIMenuBar")]
public class MenuBarItem
{
    public UIButton InteractionButton;
    private UILabel _greyedOutLabel;
    public KeyCode  InteractionKey;
    private List<object> _lockRequests = new List<object>();
    
    public MenuBarItem(UIButton interactionButton, UILabel greyedOutLabel, KeyCode interactionKey)
    {
        InteractionButton   = interactionButton;
        InteractionKey      = interactionKey;
        _greyedOutLabel     = greyedOutLabel; 
    }

    public bool Locked()
    {
        return _lockRequests.Count > 0;
    }

    public void ResetLock()
    {
        _lockRequests.Clear();
        InteractionButton.SetDisplay(true);
    }

    public void Lock(object requester, bool lockItem)
    {
    }

    public void GreyOutButtons(bool lockButton)
    {
        // Passing true shows the button with its tooltip and hides the greyed-out label. Passing
        // false does the reverse.
        InteractionButton.SetDisplay(lockButton);
        //Activates the ToolTip component and subsequent TriggerToolTip function of UIButton to show tooltip when unlocked
        InteractionButton.TriggerTooltip = lockButton;

        _greyedOutLabel.SetDisplay(!lockButton);
    }
    
    public void Display(bool display)
    {
        // A request to show still leaves the button hidden while any lock request is held.
        if(display)
            InteractionButton.SetDisplay(_lockRequests.Count == 0);
        else
            InteractionButton.SetDisplay(false);
    }
}

public class UIMenuBar : TutorialElement
{
    //Completed Event Ids
    private const int T0CR_02_05 = 807;
    private const int T0CR_04_02 = 815;
    private const int T0CR_09_05 = 934;
    private const int T0CR_02_01 = 803;
    private const int T0CR_09_02 = 931;
    //Dictionary of Key = Menu.Menus value, Value = list of event Ids that should unlock the HUD icon 
    private static readonly Dictionary<string, List<int>> COMPANION_EVENTS_TO_UNLOCK_HUD_ICON_ON_EVENT_COMPLETION = new Dictionary<string, List<int>>
    {
        {Menus.MB_CraftButton.ToString(), new List<int>{ 36, 37 }},
        {Menus.MB_FriendsButton.ToString(), new List<int>{ 73, 42, 41 }},
        {Menus.MB_InventoryButton.ToString(), new List<int>{ 102 }},
        {Menus.MB_MapButton.ToString(), new List<int>{ 109, 110, 111 }},
        {Menus.MB_QuestJournalButton.ToString(), new List<int>{ 104, 105, 112 }}
    };
    
    /// <summary>
    /// Start walks these values in declared order and uses that position to index MenuKeyCode, so
    /// inserting a value before NONE shifts every hotkey.
    /// </summary>
    public enum Menus
    {
        MB_AchievementsButton,
        MB_BadgeButton,
        MB_FriendsButton,
        MB_InventoryButton,
        MB_GamesButton,
        MB_QuestJournalButton,
        MB_ShoppingButton,
        MB_SocialButton,
        MB_ChatButton,
        MB_CraftButton,
        MB_MapButton,
        MB_PetMastersInventory,
        MB_LeaderBoardButton,
        NONE                    // Keep the None option. In case of.
    }

    #region Global

    public  Texture2D[] Backgrounds;
    public  Dictionary<Menus, MenuBarItem> MenuItems { get { return _menuItems; } }
    #endregion
    #region Serialized Variables.
    [SerializeField] private bool _menubarContainsWorldMap;
    #endregion
    #region Private Variables.

    private Dictionary<Menus, MenuBarItem> _menuItems = new Dictionary<Menus, MenuBarItem>();
    /// <summary>
    /// There is one entry for each Menus value before NONE, 13 in all. Position 3 (inventory) gets
    /// I, position 5 (quest journal) gets J and position 10 (map) gets W.
    /// </summary>
    private KeyCode[] MenuKeyCode = { KeyCode.None, KeyCode.None, KeyCode.None, KeyCode.I, KeyCode.None, KeyCode.J, KeyCode.None, KeyCode.None, KeyCode.None, KeyCode.None, KeyCode.W, KeyCode.None, KeyCode.None };
    private UILabel _background;
    private float _lastMouseOverTime;
    private bool _fade;
    private bool _isInNewbZone;
    private bool _allHudIconsUnlocked;

    #endregion

    void Start ()
    {
        _background = transform.FindChild("MB_Background").GetComponent<UILabel>();

        // The index moves on for every value except NONE, even when no child exists for it, so
        // keys stay aligned with enum positions.
        int i = 0;
        foreach (UIMenuBar.Menus item in System.Enum.GetValues(typeof(UIMenuBar.Menus)))
        {
            if (item == UIMenuBar.Menus.NONE)
                continue;

            if (transform.FindChild(item.ToString()) != null)
            {
                UIButton interactionButton = transform.FindChild(item.ToString()).GetComponent<UIButton>();
                UILabel greyedOutLabel  = transform.FindChild(item.ToString()).GetComponent<UILabel>();
                KeyCode interactionKey  = MenuKeyCode[i];

                MenuBarItem menuBarItem = new MenuBarItem(interactionButton, greyedOutLabel, interactionKey);
                _menuItems.Add(item, menuBarItem);
            }
            ++i;
        }
        // The handler is removed only in OnApplicationQuit.
        GameFlow.OnLoadLevel += OnLoadLevel;
    }

    void Update()
    {
        UpdateFade();

        // Hotkeys are ignored while there is no level info and inside the MonkeyBlast and
        // PetMasters arena levels.
        if (GameFlow.InfoLevel == null) return;

        if (GameFlow.InfoLevel.IsMonkeyBlast() || GameFlow.InfoLevel.IsPetMastersArena()) return;

        // The checks on HudBusy and the focused text field keep keys typed into a field, or
        // pressed while the HUD is busy, from opening menus.
        if (!GameFlow.HUDWindow.HudBusy && GameGlobals.FocusTextField == null && GameFlow.InputController != null)
        {
            foreach (MenuBarItem item in _menuItems.Values)
            {
                if (!item.Locked())
                {
                    if (Input.GetKeyDown(item.InteractionKey))
                    {
                        item.InteractionButton.OnClick();
                    }
                }
            }

            // When the serialized flag is set, W also clicks the MapButton in the HUD's map and
            // notification container.
            if (_menubarContainsWorldMap && Input.GetKeyDown(KeyCode.W))
            {
                var button = GameFlow.HUDWindow.MapAndNotificationContainer.transform.FindChild("MapButton").GetComponent<UIButton>();
                button.OnClick();
            }
        } 
    }

    private void UpdateFade()
    {
        // The faded state reads Backgrounds[1], so a non-empty array needs at least two textures.
        if(Backgrounds.Length > 0)
        {
            if(_background.MouseInsideUI)
                _lastMouseOverTime = Time.time;
                
            // If the mouse was last over the background at 10 s, the bar fades once Time.time
            // passes 15 s.
            bool fade = (Time.time - _lastMouseOverTime > 5);
            
            // The texture is swapped only when the fade state changes, not every frame.
            if(fade != _fade)
            {
                _fade = fade;

                int backgroundIndex = _fade ? 1 : 0;
                _background.Style.normal.background = Backgrounds[backgroundIndex];
            }
        }
    }

    public void UnfadeMenuBar()
    {
        _lastMouseOverTime = Time.time;
    }

    public void SetNewbZoneDisplay()
    {
        //Unlock new HUD buttons after a new event is completed the first time
        int numUnlocked = 0;
        // With isNewHUDButton set to false, each item present takes the else branch and gets a
        // lock request with this bar as requester.
        foreach (Menus key in _menuItems.Keys)
        {
            bool isNewHUDButton = false;
           
            if (isNewHUDButton)
            {
                if (!_allHudIconsUnlocked)
                {
                    numUnlocked++;
                    if (numUnlocked == 8)
                    {
                        _allHudIconsUnlocked = true;
                    }
                }
                LockMenuRequest(this, key, false);
            }
            else
            {
                LockMenuRequest(this, key, true);
            }
        }
    }

    public void LockAllMenu(object requester, bool lockMenu)
    {
        foreach(Menus key in _menuItems.Keys)
        {
            if(key == Menus.NONE)
                continue;

            LockMenuRequest(requester, key, lockMenu);
        }
    }

    public void LockMenuRequest(object requester, Menus menu, bool lockMenu)
    {
        // Menus with no matching child have no entry and are ignored.
        if(_menuItems != null && _menuItems.ContainsKey(menu))
            _menuItems[menu].Lock(requester, lockMenu);
    }

    public void OnLoadLevel(string levelName)
    {
        // Zeroing the timestamp and the flag means the next UpdateFade, once Time.time is past 5,
        // sees a changed state and reapplies the faded texture.
        _lastMouseOverTime = 0;
        _fade = false;

        foreach(Menus key in _menuItems.Keys)
        {
            if(key == Menus.NONE)
                continue;

            _menuItems[key].ResetLock();
        }
    }

    void OnApplicationQuit()
    {
        GameFlow.OnLoadLevel -= OnLoadLevel;
    }

    public override bool TutorialEntrySetting(string setting, string context)
    {
        // The setting "Inventory" maps to the inventory button. A context of "Block" locks and any
        // other context unlocks.
        if(string.Compare(setting, "Inventory") == 0)
        {
            LockMenuRequest(this, Menus.MB_InventoryButton, string.Compare(context, "Block") == 0);
            return true;
        }
        else
            foreach (Menus menu in System.Enum.GetValues(typeof(Menus)))
            {
                // Other settings must equal a Menus name exactly.
                if(menu.ToString().Equals(setting))
                {
                    LockMenuRequest(this, menu, string.Compare(context, "Block") == 0);
                    return true;
                }
            }
        // A false result means the setting named no menu.
        return false;
    }
}
