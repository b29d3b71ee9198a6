/*
 * Drives one hotbar slot button in the HUD: it listens for hotbar-change and level-change events,
 * shows the assigned item's icon, stack count and availability tint, and passes drag-and-drop
 * results to the hotbar handler. Each frame Update redraws the cooldown overlay from the player
 * status, refreshes the stack count from the inventory, and then runs either the swap animation or
 * the fade-in that follows it. The slot's entry in GameFlow.PlayerStatus.HotbarPrefabName at
 * HotkeyIndex is shared state: several methods write it, and it is cleared when the item runs out
 * or leaves the slot. SetSwapItem starts a timed swap that fades the icon out, changes it midway
 * in PerformSwapItem, and fades it back in; while the swap flag is set, hotbar updates,
 * SetItemInHotbar and DropObject return early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;
using Hotkeys.Types;

/// <summary>
/// HUD item used for displaying the hot key button
/// </summary>
[AddComponentMenu("UI/HUD/Windows/Others/UIHotkey")]
public class UIHotkey : MonoBehaviour
{
   
    /// <summary>
    /// Used to distinguish if it is a ability, inventory, misc or social hotkey
    /// </summary>
    public HotkeyTypes HotkeyType = HotkeyTypes.MiscOrSocial;

    /// <summary>
    /// A zero based index for the hotbar
    /// </summary>
    public int HotkeyIndex;
    
    /// <summary>
    /// alternate hotkey index for second solution (fallback plan)
    /// </summary>
    public int AltHotkeyIndex;
    
    /// <summary>
    /// Cooldown HUD piece associated with this hot key button
    /// </summary>
    public UIContainer UICooldown;

    /// <summary>
    /// UILabel used for stack figures.
    /// </summary>
    public UILabel LabelCount;

    /// <summary>
    /// When the item info screen is displayed before the inspector is actually populated.
    /// So with the default icon being empty, it shows that inspector window with an empty icon
    /// Hence, a default icon img is stored in the associated UIItemInspector component
    /// and this slot accepts and assigns it to the default icon in UIItemInspector
    /// </summary>
    public Texture2D DefaultInspectorIcon;

    /// <summary>
    /// Background of the hotkey
    /// </summary>
    public UILabel BackGroundLabel;

    /// <summary>
    /// Hotkey Icon
    /// </summary>
    public UILabel IconLabel;

    /// <summary>
    /// Slot for the empty background. When changing zones, reset to the empty background
    /// </summary>
    public Texture2D EmptyBackgroundTexture;

    /// <summary>
    /// Slot for the occupied background.
    /// </summary>
    public Texture2D OccupiedBackgroundTexture;

    /// <summary>
    /// flag for newb zone unlock
    /// </summary>
    protected bool _isNewbZoneUnlocked;

    /// <summary>
    /// hotkey button reference
    /// </summary>
    protected UIButton _hotkeyButton;

    /// <summary>
    /// cooldown label reference
    /// for animating the "time left" in the cooldown UI rect
    /// </summary>
    protected UILabel _uiCooldownLabel;

    /// <summary>
    /// default height of the hotkey "time" UI element
    /// used for resetting values
    /// </summary>
    protected float _statingCDContainerYPos;

    /// <summary>
    /// Seconds the tutorial glow stays on; SetTutorialGlow turns this into an absolute deadline
    /// that Update checks.
    /// </summary>
    private const float TIME_UNTIL_TUTORIAL_GLOW = 4f;
    /// <summary>
    /// Absolute Time.time at which Update switches the glow off; 0 means no deadline is pending.
    /// </summary>
    private float _timeUntilGlowReset;
    /// <summary>
    /// Visibility last computed by SetNewbZoneDisplay and exposed through Display.
    /// </summary>
    private bool _display;
    /// <summary>
    /// Counts down from QUICK_SLOT_FADE_IN_DURATION after a swap ends; while it is positive, Update
    /// runs the fade-in and skips the glow check.
    /// </summary>
    private float _quickSlotInTimer;
    private const float QUICK_SLOT_FADE_IN_DURATION = 0.5f;
    // we're not going to do a flip, so it's 0.5f but on both sides of 0 (peak to peak).
    private const float QUICK_SLOT_SWAP_DURATION = 1f;
    /// <summary>
    /// True while a swap animation runs; hotbar events, item setting and drops are ignored for this
    /// slot until it clears.
    /// </summary>
    private bool _swapQuickSlots;
    /// <summary>
    /// Counts down from QUICK_SLOT_SWAP_DURATION; the midpoint, 0.5 seconds left, is where the icon
    /// changes.
    /// </summary>
    private float _swapQuickSlotTimer;
    private ItemDescription _swapQuickSlotItem;
    /// <summary>
    /// Object whose Animation clip is played when isSpecialAbility is called with trigger set
    /// during a swap.
    /// </summary>
    private GameObject _swapQuickSlotAbility;
    private Texture2D _imageItem;
    private Texture2D _swapImageItem;
    /// <summary>
    /// Prefab name that was in the shared hotbar array before SetSwapItem overwrote it.
    /// </summary>
    private string _swapBackQuickSlotItemName = string.Empty;
    private Vector2 _quickSlotItemIconScale = new Vector2(0.0f, 0.0f);
    /// <summary>
    /// 0 before the icon has changed in a swap and 1 after PerformSwapItem, so the change happens
    /// once; isSpecialAbility reports true only from stage 1.
    /// </summary>
    private int _swapStage;

    /// <summary>
    /// A reference to the function called when this hot key is clicked on
    /// </summary>
    private UIMouseEventsHandler _mouseEventsHandler;

    public bool Display
    {
        get { return _display; }
    }

    public bool SwapQuickSlots
    {
        get { return _swapQuickSlots; }
    }

    /// <summary>
    /// The currently assigned hotbar item
    /// </summary>
    protected Item _hotbarItem;

    public Item HotbarItem()
    {
        return _hotbarItem;
    }

    /// <summary>
    /// Enabling re-reads this slot from the character's hotbar; disabling does nothing here.
    /// </summary>
    public void EnableUI(bool enable)
    {
        if (enable)
        {
            OnHotbarUpdate(GameGlobals.CharacterInfos.PlayerInfos.Character.Hotbar);
        }
    }

    protected float _cooldownDuration;

    /// <summary>
    /// First message loop of the script upon creation.
    /// </summary>
    protected virtual void Start()
    {
        // Subscribes to level-change and hotbar-update events; they are only removed in
        // OnApplicationQuit.
        AddDelegateListener();
        _hotkeyButton = GetComponent<UIButton>();
        _mouseEventsHandler = GetComponent<UIMouseEventsHandler>();
        // The first UILabel under UICooldown; its height is the full travel of the cooldown
        // overlay.
        _uiCooldownLabel = UICooldown.GetComponentInChildren<UILabel>();
        // Resting y of the cooldown container, so UpdateCooldown can offset from the same base
        // every frame.
        _statingCDContainerYPos = UICooldown.RenderWindow.WindowParams.y;
        _timeUntilGlowReset = 0;
    }

    #region Mouse Click Handling

    /// <summary>
    /// Only the slot whose HotkeyIndex equals the parsed index reacts, and other slots ignore the
    /// message. int.Parse throws FormatException on a non-numeric string. The click stays
    /// registered for 0.25 seconds, after which the coroutine clears it.
    /// </summary>
    private void RegisterMouseClick(string stringIndex)
    {
        int selectedSlot = int.Parse(stringIndex);
        if (HotkeyIndex == selectedSlot)
        {
            GameFlow.PlayerStatus.RegisterMouseClickHotkeyEvent(selectedSlot, true);
            StartCoroutine(RemoveClickRegistrationAfterSeconds());
        }
    }

    private IEnumerator RemoveClickRegistrationAfterSeconds()
    {
        yield return new WaitForSeconds(0.25f);
        GameFlow.PlayerStatus.RegisterMouseClickHotkeyEvent(HotkeyIndex, false);

        StopCoroutine("RemoveClickRegistrationAfterSeconds");
    }
    #endregion

    /// <summary>
    /// Updates the cooldown visuals for this hot key only
    /// </summary>
    protected virtual void UpdateCooldown()
    {
        if (UICooldown != null && GameFlow.PlayerStatus != null)
        {
            if (GameFlow.PlayerStatus.GetRemainingCooldownTime(this.HotkeyIndex) != 0)
            {
                if (!UICooldown.GetDisplay())
                {
                    UICooldown.SetDisplay(true);
                }

                // Fraction of the cooldown already elapsed, scaled to the label height and rounded
                // up. Example: 3 of 12 seconds left and height 40 gives (1 - 0.25) * 40 = 30.
                float newHeightValue = Mathf.Ceil((1 - (GameFlow.PlayerStatus.GetRemainingCooldownTime(HotkeyIndex) /
                    GameFlow.PlayerStatus.GetCooldownTime(HotkeyIndex))) * _uiCooldownLabel.RenderWindow.WindowParams.height);
                // The label and the container are moved by the same amount in opposite directions,
                // 30 each in the example, starting from the stored resting y.
                _uiCooldownLabel.RenderWindow.WindowParams.y = -newHeightValue;
                UICooldown.RenderWindow.WindowParams.y = _statingCDContainerYPos + newHeightValue;
            }
            else if (UICooldown.GetDisplay())
            {
                UICooldown.SetDisplay(false);
                _uiCooldownLabel.RenderWindow.WindowParams.y = 0; // reset value
            }
        }
    }

    /// <summary>
    /// The cooldown is always updated first. While a swap runs, the frame ends after the swap step,
    /// so count refresh, fade-in and glow expiry wait.
    /// </summary>
    protected virtual void Update()
    {
        UpdateCooldown();

        if (_swapQuickSlots)
        {
            // Once the swap timer has run out, the frame ends here every time, and the slot stays
            // in swap mode until ResetSwapItem or a new SetSwapItem changes the flag.
            if (_swapQuickSlotTimer <= 0.0f)
            {
                _swapQuickSlotTimer = 0f;
                return;
            }
            UpdateSwapQuickSlot();
            return;
        }

        if (GameFlow.PlayerStatus != null)
        {
            // An empty name for this slot clears the item, icon and count on every frame.
            if (String.IsNullOrEmpty(GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex]))
            {
                _hotbarItem = null;
                IconLabel.ChangeNormalBackground(null);
                SetLabelCount(0);
            }
            else if (_hotbarItem != null)
            {
                // Only stackable items show a count; abilities and special abilities get the label
                // hidden. Example: 3 in inventory shows "3", while 0 clears the slot's name, so
                // the next frame takes the empty-name branch and drops _hotbarItem.
                if (_hotbarItem.ItemDescription.InventoryCategoryID != ItemFilterCategory.ABILITIES && _hotbarItem.ItemDescription.CategoryId != ItemCategory.SPECIAL_ABILITY)
                {
                    int inventoryItem = GameFlow.InventoryManager.GetItemCountFromInventory(GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex]);
                    SetLabelCount(inventoryItem);

                    if (inventoryItem == 0)
                    {
                        // set back to null, because get hotkey item will return false now
                        GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex] = null;
                        IconLabel.ChangeNormalBackground(null);
                    }
                }
                else
                {
                    SetLabelCount(0);
                }
            }
        }

        // During the fade-in the glow deadline is not checked. Once the fade-in is done, a passed
        // deadline is reset to 0 and the glow is switched off.
        if (_quickSlotInTimer > 0)
        {
            UpdateFadeInQuickSlots();
            return;
        }
        else if (_timeUntilGlowReset != 0 && Time.time > _timeUntilGlowReset)
        {
            _timeUntilGlowReset = 0;
            SetTutorialGlow(false);
        }   
    }

    /// <summary>
    /// A null item or an ItemId of 0 counts as empty and changes nothing. SetNewbZoneDisplay(false)
    /// sets _display, but the SetDisplayOfHotKey(true) call after it shows the slot anyway.
    /// </summary>
    protected virtual void SetItemInHotbar(Item hotbarItem)
    {
        if (_swapQuickSlots)
        {
            return;
        }

        if (hotbarItem != null && hotbarItem.ItemId != 0)
        {
            _cooldownDuration = hotbarItem.ItemDescription.CooldownTime;
            SetObjectBonus(hotbarItem.ItemDescription);
            SetObjectInSlot(hotbarItem.ItemDescription);
            SetNewbZoneDisplay(false);

            SetDisplayOfHotKey(true);
        }
    }

    protected void SetObjectBonus(ItemDescription itemDesc)
    {
        int count = 0;
        foreach (ItemEffect effect in itemDesc.ItemEffects)
        {
            if (effect.Value > 0)
                count += effect.Value;
        }
        // Only items in the ITEMS filter category refresh the stack label here; other categories
        // keep their current count.
        if (itemDesc.InventoryCategoryID == ItemFilterCategory.ITEMS)
        {
            int itemCount = GameFlow.InventoryManager.GetItemCountFromInventory(itemDesc.PrefabName);
            SetLabelCount(itemCount);
        }
    }
    /// <summary>
    /// A quantity of 0 or 1 hides the label and empties its text; 2 or more is shown. For example,
    /// 5 shows "5" and 1 shows nothing.
    /// </summary>
    private void SetLabelCount(int quantity)
    {
        if (LabelCount != null)
        {
            bool display = quantity > 1;
            LabelCount.SetDisplay(display);
            LabelCount.Content.text = (display ? quantity.ToString() : string.Empty);
        }
    }

    private void OnHotbarUpdate(HotbarController hotbar)
    {
        if (_swapQuickSlots)
        {
            return;
        }

        Item newItem = hotbar.getItem(HotkeyIndex);

        // Before the new item is stored, other components on this GameObject that implement
        // RemoveItem are notified; DontRequireReceiver means none need to exist.
        SendMessage("RemoveItem", null, SendMessageOptions.DontRequireReceiver);
        _hotbarItem = newItem;
        // A slot counts as filled only with a description, a non-empty prefab name and a non-zero
        // id. Anything else resets it: tint from the availability of null, a cleared shared name
        // and drag info, the default inspector icon and the empty background.
        if (newItem != null && newItem.ItemDescription != null && newItem.ItemDescription.PrefabName != string.Empty && newItem.ItemId != 0)
        {
            IconLabel.SetDisplay(true);
            SetItemInHotbar(newItem);
            BackGroundLabel.ChangeNormalBackground(OccupiedBackgroundTexture);
        }
        else
        {
            IconLabel.SetDisplay(false);
            UpdateAvailableFlag(null);
            // setting this back to null because item is no longer part of the character
            GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex] = null;
            _mouseEventsHandler.SetDragInfo(null, string.Empty);

            // just in case equipment of this type has previously loaded in the inspector
            UIItemInspector uiInspector = GetComponent<UIItemInspector>();
            if (uiInspector != null)
                if(DefaultInspectorIcon != null)
                    uiInspector.ItemIcon = DefaultInspectorIcon;

            BackGroundLabel.ChangeNormalBackground(EmptyBackgroundTexture);
        }
    }

    /// <summary>
    /// If the lookup by full name fails, it retries with the last three characters removed; for
    /// example, "Abc123" becomes "Abc". Names shorter than three characters make String.Remove
    /// throw, and the result can still be null.
    /// </summary>
    private ItemDescription GetItemDescriptionOfDroppedObject(string prefabName)
    {
        ItemDescription itemDescription = GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName);
        if (itemDescription == null)
        {
            prefabName = prefabName.Remove((prefabName.Length - 3), 3);
            itemDescription = GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName);
        }
        return itemDescription;
    }

    /// <summary>
    /// An item matching this slot's HotkeyType is placed here; any other item goes to the inventory
    /// window's AddItemToHotKey.
    /// </summary>
    public virtual void OnDropObject(string prefabName)
    {
        ItemDescription itemDescription = GetItemDescriptionOfDroppedObject(prefabName);
        if (GameFlow.InventoryManager.IsItemOfHotkeyType(itemDescription, HotkeyType))
        {
            OnDropObject(itemDescription, false);
        }
        else
        {
            GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>().AddItemToHotKey(itemDescription);
        }
    }

    /// <summary>
    /// Places the item here without the HotkeyType check that the string overload of OnDropObject
    /// makes.
    /// </summary>
    public virtual void OnEquipItemOnDrop(string prefabName)
    {
        ItemDescription itemDescription = GetItemDescriptionOfDroppedObject(prefabName);
        OnDropObject(itemDescription, false);
    }

    /// <summary>
    /// Usable items go through DropObject, and unusable special abilities are forwarded to the
    /// special-ability slot. In every case with a description, the click data and occupied
    /// background are set here, even if neither branch applied.
    /// </summary>
    public virtual void OnDropObject(ItemDescription itemDescription, bool swapItems)
    {
        if (itemDescription != null)
        {
            if(GameFlow.InventoryManager.IsItemUseableInHotkey(itemDescription))
            {
                DropObject(itemDescription, swapItems);
            }
            else if(itemDescription.CategoryId == ItemCategory.SPECIAL_ABILITY)
            {
                // play this only if this hotbar contains special ability
                GameFlow.HUDWindow.GetUIHotKey((int)HUDWindow.HotKeys.SPECIAL_ABILITY_HOT_KEY).OnDropObject(itemDescription, swapItems);
            }
            _hotkeyButton.MessageDataOnClick = itemDescription.PrefabName;

            BackGroundLabel.ChangeNormalBackground(OccupiedBackgroundTexture);
        }
    }

    /// <summary>
    /// Does nothing while a swap runs. Otherwise it plays the select sound and sends the item id
    /// for this index to the hotbar handler; this method changes no visuals itself.
    /// </summary>
    protected void DropObject(ItemDescription itemDescription, bool swapItems)
    {
        if (_swapQuickSlots)
        {
            return;
        }

        GameFlow.HUDWindow.PlayUISound("OnSelect");

        if (swapItems)
        {
            GameGlobals.HotbarHandler.SwapHotbarItem(HotkeyIndex, itemDescription.ItemId);
        }
        else
        {
            GameGlobals.HotbarHandler.SetHotbarItem(HotkeyIndex, itemDescription.ItemId);
        }
    }

    /// <summary>
    /// Clears the click data and background here and removes the item from the hotbar handler.
    /// </summary>
    public void OnDroppedOnNoObject(string prefabName)
    {
        _hotkeyButton.MessageDataOnClick = string.Empty;
        BackGroundLabel.ChangeNormalBackground(EmptyBackgroundTexture);
        GameGlobals.HotbarHandler.RemoveHotbarItem(HotkeyIndex);
    }

    /// <summary>
    /// The same icon is used for the slot and for the drag info, so a dragged slot shows what it
    /// holds. The shared prefab name is written here, and Update reads it every frame.
    /// </summary>
    protected virtual void SetObjectInSlot(ItemDescription item)
    {
        if (item != null)
        {
            _imageItem = GameFlow.IconBankManager.GetItemIcon(item.PrefabName);
            IconLabel.ChangeNormalBackground(_imageItem);

            SendMessage("SetItem", item, SendMessageOptions.DontRequireReceiver);
            GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex] = item.PrefabName;
            _mouseEventsHandler.SetDragInfo(_imageItem, item.PrefabName);

            // With a Slave present, a download event for the prefab is queued in Equipped mode.
            if (GameFlow.Slave != null)
            {
                var evt = new DownloadPrefab_SyncEvent(GameFlow.Slave.name, Clock.time, item.PrefabName);
                GameFlow.RoomManager.PushEventInQueue(evt, HUDWindow.PrefabLoadMode.Equipped);
            }

            // Items that are not available are shown gray on the count, icon and background;
            // available ones are shown white.
            Color greyUnavailable = GameFlow.PlayerStatus.IsItemAvailable(item) ? Color.white : Color.gray;
            LabelCount.SetColor(greyUnavailable);
            IconLabel.SetColor(greyUnavailable);
            BackGroundLabel.SetColor(greyUnavailable);
        }
    }

    /// <summary>
    /// Re-checks the tint after a level change; empty slots keep their tint.
    /// </summary>
    private void OnChangeLevel()
    {
        if (_hotbarItem != null)
        {
            UpdateAvailableFlag(_hotbarItem.ItemDescription);
        }
    }

    protected virtual void UpdateAvailableFlag(ItemDescription item)
    {
        if (GameFlow.PlayerStatus != null)
        {
            Color greyUnavailble = GameFlow.PlayerStatus.IsItemAvailable(item) ? Color.white : Color.gray;
            LabelCount.SetColor(greyUnavailble);
            IconLabel.SetColor(greyUnavailble);
            BackGroundLabel.SetColor(greyUnavailble);
        }
    }

    /// <summary>
    /// The slot becomes visible when onLoadLevel is true or once SetTutorialGlow has set
    /// _isNewbZoneUnlocked, which nothing here clears again. Input blocking is lifted only on level
    /// load.
    /// </summary>
    public virtual void SetNewbZoneDisplay(bool onLoadLevel)
    {
        if (onLoadLevel) // refreshing the input on level change
        {
            _hotkeyButton.InteractionBlocked = false;
        }

        _display = onLoadLevel;
        if (_isNewbZoneUnlocked)
        {
            _display = true;
        }

        SetDisplayOfHotKey(_display);
    }

    /// <summary>
    /// Calls Update straight away, including any derived override, so the cooldown, count and swap
    /// or fade state match the new visibility in the same frame.
    /// </summary>
    private void SetDisplayOfHotKey(bool display)
    {
        UICooldown.SetDisplay(display);
        LabelCount.SetDisplay(display);
        BackGroundLabel.SetDisplay(display);
        _hotkeyButton.SetDisplay(display);
        _hotkeyButton.TriggerTooltipOnNotDisplay = display;
        IconLabel.SetDisplay(display);
        Update();
    }

    /// <summary>
    /// Turns on a tutorial glow for this element.
    /// </summary>
    /// <param name="glow"> whether to turn on the glow or not </param>
    public void SetTutorialGlow(bool glow)
    {
        // Turning the glow on sets a deadline 4 seconds ahead for Update. Either call marks the
        // newb zone as unlocked, so later SetNewbZoneDisplay calls always show the slot.
        if (glow)
        {
            _timeUntilGlowReset = Time.time + TIME_UNTIL_TUTORIAL_GLOW;
        }
        _hotkeyButton.SetTutorialGlow(glow, UIButton.DEFAULT_GLOW_SPEED, true);
        _isNewbZoneUnlocked = true;
    }

    private void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    private void AddDelegateListener()
    {
        GameFlow.OnChangeLevel += OnChangeLevel;
        GameGlobals.HotbarHandler.OnHotbarUpdate += OnHotbarUpdate;
    }

    private void RemoveDelegateListener()
    {
        GameFlow.OnChangeLevel -= OnChangeLevel;
        GameGlobals.HotbarHandler.OnHotbarUpdate -= OnHotbarUpdate;
    }

    /// <summary>
    /// The fade-in timer runs from 0.5 to 0, so (t - 0.5) / 0.5 goes from 0 to -1, and its absolute
    /// value raises alpha from 0 to 1; at t = 0.25, alpha is 0.5. With no player status or item, it
    /// returns before the timer advances, so the fade and glow expiry stay pending.
    /// </summary>
    private void UpdateFadeInQuickSlots()
    {
        if (_quickSlotInTimer <= 0)
        {
            _quickSlotInTimer = .0f;
        }

        if (GameFlow.PlayerStatus == null || _hotbarItem == null)
        {
            return;
        }

        _quickSlotInTimer -= Time.deltaTime;
        Color quickSlotAlpha = Color.white;
        if (_hotbarItem != null)
        {
            // The base colour keeps the availability tint, so an unavailable item fades in gray.
            quickSlotAlpha = GameFlow.PlayerStatus.IsItemAvailable(_hotbarItem.ItemDescription) ? Color.white : Color.gray;
        }

        float alpha = (_quickSlotInTimer - QUICK_SLOT_FADE_IN_DURATION) / QUICK_SLOT_FADE_IN_DURATION;
        if (alpha < 0)
        {
            alpha = -alpha; //  absolute
        }
        quickSlotAlpha.a = alpha;

        Vector2 scale = _quickSlotItemIconScale;
        scale = scale * alpha;

        IconLabel.SetColor(quickSlotAlpha);
        BackGroundLabel.SetColor(quickSlotAlpha);
        LabelCount.SetColor(quickSlotAlpha);
    }

    /// <summary>
    /// The swap timer runs from 1 to 0: alpha is 1 at t = 1, 0.5 at t = 0.75 and 0 at t = 0.5. On
    /// the first frame below 0.5 the value goes negative, stage 0 triggers the icon change, and
    /// alpha rises back to 1 as t reaches 0.
    /// </summary>
    private void UpdateSwapQuickSlot()
    {
        // Ends the swap and hands over to the 0.5-second fade-in.
        if (_swapQuickSlotTimer <= 0)
        {
            _swapQuickSlots = false;
            _quickSlotInTimer = QUICK_SLOT_FADE_IN_DURATION;
            return;
        }
        _swapQuickSlotTimer -= Time.deltaTime;
        Color quickSlotAlpha = Color.white;
        float alpha = (_swapQuickSlotTimer - QUICK_SLOT_FADE_IN_DURATION) / QUICK_SLOT_FADE_IN_DURATION;
        if (alpha < 0)
        {
            alpha = -alpha; //  absolute
            if (_swapStage == 0)
            {
                PerformSwapItem();
            }
        }
        quickSlotAlpha.a = alpha;

        Vector2 scale = _quickSlotItemIconScale;
        scale = scale * alpha;

        this.IconLabel.SetColor(quickSlotAlpha);
        // The stack count stays hidden and the background stays white for the whole swap; only the
        // icon fades.
        this.LabelCount.SetDisplay(false);
        this.BackGroundLabel.SetColor(Color.white);
    }

    /// <summary>
    /// An explicit texture wins for the icon. Otherwise the item's icon from the icon bank is used,
    /// and with neither, the previous swap image is kept. The shared slot name becomes the item's
    /// prefab name, or "None" when there is no item.
    /// </summary>
    public void SetSwapItem(ItemDescription item, GameObject gobj, float duration, Texture2D texture)
    {
        _swapQuickSlotItem = item;
        _swapQuickSlotAbility = gobj;
        _swapQuickSlotTimer = QUICK_SLOT_SWAP_DURATION;
        if (texture != null)
        {
            this._swapImageItem = texture;
        }
        else if (item != null)
        {
            this._swapImageItem = GameFlow.IconBankManager.GetItemIcon(item.PrefabName);   
        }
        _swapBackQuickSlotItemName = GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex];
        if (item != null)
        {
            GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex] = item.PrefabName;
        }
        else
        {
            GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex] = "None";
        }

        if (GameFlow.Slave != null)
        {
            // For the sync event, the GameObject's name is preferred over the item's prefab name,
            // and it stays empty when both are null.
            string prefabName = string.Empty;
            if (gobj != null)
            {
                prefabName = gobj.name;
            }
            else if (item != null)
            {
                prefabName = _swapQuickSlotItem.PrefabName;
            }

            var evt = new DownloadPrefab_SyncEvent(GameFlow.Slave.name, Clock.time, prefabName);
            GameFlow.RoomManager.PushEventInQueue(evt, HUDWindow.PrefabLoadMode.SetEquipped);
        }
        _quickSlotItemIconScale = IconLabel.GetScale();
        // The stage is reset and the flag is set last, so the next Update starts the swap
        // animation from full alpha.
        _swapStage = 0;
        _swapQuickSlots = true;
    }

    private void PerformSwapItem()
    {
        IconLabel.ChangeNormalBackground(this._swapImageItem);
        IconLabel.SetDisplay(true);
        _swapQuickSlots = true;
        _swapStage = 1;
    }

    /// <summary>
    /// Stops the swap at once and starts the fade-in; the icon stays whatever was last assigned.
    /// </summary>
    public void ResetSwapItem()
    {
        _swapQuickSlots = false;
        _quickSlotInTimer = QUICK_SLOT_FADE_IN_DURATION;
    }

    /// <summary>
    /// Reports true only after the icon has changed in a running swap; with trigger set, it also
    /// plays the swapped ability's animation.
    /// </summary>
    public bool isSpecialAbility(bool trigger)
    {
        if (_swapQuickSlots && _swapStage > 0)
        {
            if (trigger)
            {
                TriggerSpecialAbility(_swapQuickSlotAbility);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Plays nothing unless the object has an Animation component; its default clip's name is
    /// passed to the slave controller.
    /// </summary>
    private void TriggerSpecialAbility(GameObject abil)
    {
        if (abil != null)
        {
            var anim = abil.GetComponent<Animation>();
            if (anim != null)
            {
                GameFlow.SlaveController.HandleTrickAnim(anim.clip.name);
            }
        }
    }
}
