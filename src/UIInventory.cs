/*
 * Runs the HUD inventory window on top of the base inventory grid, with a paper doll for equipment
 * and pets. A double click acts according to the filter tab being shown: it equips, uses, hotkeys
 * or asks for confirmation. When the window is opened from a quick slot
 * (_menuOpenedFromQuickSlotIndex not -1), the grid lists only items fit for hotkeys and selecting
 * one assigns it to the clicked slot. Start has to run FetchHandles before anything touches the
 * paper doll, the pet labels or the per-slot arrays. Portal details for key items are fetched on
 * hover and cached, and the inspector hooks add and strip a delayed-use status line and a
 * character name tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using A2m.Server;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Inventory/UIInventory")]
public class UIInventory : UIBaseInventory, IInspectable
{
    /// <summary>
    /// Inspector keys set on the paper doll's level label by GetPetName: the pet key while a pet
    /// name is shown, the player key otherwise.
    /// </summary>
    private const string PLAYER_LEVEL_INSPECT = "EXPERIENCE_BAR";
    private const string PET_LEVEL_INSPECT = "INSP_Pet_Level";

    /// <summary>
    /// Markup that AddDelayedUseDescription appends to an item's inspector description.
    /// StripDelayedUseString removes these exact constants, so a change here changes both adding
    /// and stripping.
    /// </summary>
    private const string STR_READY_TO_HATCH = "<line:20><a:c><color = FFFC00>DOUBLE CLICK<br>TO HATCH ! ! !</color></a>";
    private const string STR_READY_TO_START_DELAY = "<line:20><a:c><color = FFFC00>DOUBLE CLICK<BR>TO BEGIN HATCHING ! ! !</color></a>";

    /// <summary>
    /// The countdown is written as prefix + hours text + postfix. StripDelayedUseString cuts from
    /// the prefix through the first postfix found after it.
    /// </summary>
    private const string STR_HATCHES_IN_PREFIX = "<line:20><f2>Hatches In:<a:r>";
    private const string STR_HATCHES_IN_POSTFIX = "</a>";

    /// <summary>
    /// Minimum Time.time gap between two rewrites of the delayed-use line, so the inspector text
    /// changes at most twice a second.
    /// </summary>
    private const float DELAYED_USE_ITEM_INSPECT_UPDATE_INTERVAL = 0.5f;

    //--------------------- Member Data ---------------------
    
    private InspectorDefines.InspectedObjectInfos _inspectedItem = new InspectorDefines.InspectedObjectInfos();
    /// <summary>
    /// Image shown on a grid slot's message label once that slot's started delay-use timer has
    /// expired.
    /// </summary>
    public Texture2D MessageLabelReadyDelayedItem;

    /// <summary>
    /// Prefab held until a Binding confirmation answer arrives. OnConfirmation equips it only on
    /// acceptance and clears it on every Binding answer.
    /// </summary>
    private string _prefabNameToEquipOnConfirmation = string.Empty;

    /// <summary>
    /// These fields start as localization keys, and Localization overwrites each one in place with
    /// its text. _alreadyLearned is then used as a format string, with the recipe name as its first
    /// argument.
    /// </summary>
    private string _msgUseCooldown = "V_USE_COOLDOWN";
    private string _alreadyLearned = "AlreadyLearned";
    private string _msgUseError = "V_USE_ERROR";
    private string _msgCantuseInCities = "V_CANT_USE_IN_CITIES";
    private string _msgCanOnlyUseInCities = "V_CAN_ONLY_USE_IN_CITIES";
    private string _msgCantuseInMiniGames = "V_CANT_USE_IN_MINIGAMES";
    private string _msgCantUseMember = "V_GUEST_PASS_MEMBER";
    private string _msgGuestPassUse = "V_GUEST_PASS_USE";
    private string _msgPetCantUseItem = "V_PET_CANT_USE_ITEM";
    private string _msgPetCantUseItemNoPet = "V_PET_CANT_USE_ITEM_NO_PET";
    private string _msgPetCantUseItemFull = "V_PET_CANT_USE_ITEM_FULL";
    /// <summary>
    /// Index of the highlighted stat button (cases 0 to 11 in UpdateStatsHighlight), or -1 for
    /// none. FillList reapplies it after the grid is refilled.
    /// </summary>
    private int _statSelected = -1;

    /// <summary>
    /// Portal and level ids of the key last hovered. InspectedPortalInfoReady accepts only portal
    /// infos whose GoID and LevelID match these, so a late reply for an earlier key is not shown.
    /// </summary>
    private int _lastPortalIDRequest = -1;
    private int _lastLevelIDRequest = -1;
    /// <summary>
    /// Item id last seen by AddDelayedUseDescription. A change zeroes the throttle so that the next
    /// call rewrites at once.
    /// </summary>
    private int _lastItemId;
    /// <summary>
    /// Time.time before which AddDelayedUseDescription leaves the description as it is.
    /// </summary>
    private float delayedUseItemInspectNextUpdate = 0f;

    private UIPaperDoll _paperdoll = null;
    private UIButton _tradeButton = null;
    private UILabel _petName = null;
    private UILabel _petEnergyBg = null;
    private UILabel _petEnergyBar = null;
    /// <summary>
    /// Full-energy scale of the pet bar, read once in FetchHandles. UpdatePetDisplay multiplies its
    /// x by the energy fraction each frame.
    /// </summary>
    private Vector2 _petEnergyBarInitialScale;
    private UILabel _petEnergyValue = null;
    private UIInspector _paperdollLevelInspector = null;
    /// <summary>
    /// One overlay and one message label per grid button, indexed like the buttons from 0 to
    /// _nbOfItemBtn - 1.
    /// </summary>
    private UICooldownTimerOverlay[] _cooldownTimerOverlays;
    private UILabel[] _messageLabels;

    /// <summary>
    /// Key button currently hovered, or null. While it is set, PreProcessInspectorContent swaps the
    /// inspector's icon, name and description for the portal data.
    /// </summary>
    private UIButton _lastKeyButtonRequest;
    private A2m.Server.TribeType _lastLevelTribe;
    
    /// <summary>
    /// Quick slot the window was opened from, or -1 for the plain inventory. A value of 4 limits
    /// GetItemsToShow to pet items, and any other non -1 value shows hotkey-usable items. Any non
    /// -1 value also hides the trash button and makes a selection fill a slot, while double clicks
    /// no longer use items.
    /// </summary>
    private int _menuOpenedFromQuickSlotIndex = -1;
    
    /// <summary>
    /// Portal infos keyed "PortalID_LevelID". OnPortalInfos adds entries and this class never
    /// removes them, so hovering the same key again needs no new request.
    /// </summary>
    private Dictionary<string, A2m.Server.PortalInfos> _portalInfosList = new Dictionary<string, A2m.Server.PortalInfos>();

    /// <summary>
    /// Inspector will call this function before calculating inspector's content.
    /// </summary>
    /// <param name="InspectedObjectInfos">The inspected data.</param>
    void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        // The "<Stats>" marker gets a character name tag appended here.
        // PostProcessInspectorContent later removes both, and it rebuilds the same tag string to
        // find it.
        if ( inspectorInfos.InspectedName.Contains( "<Stats>") )
            inspectorInfos.InspectedName += "<CharName:" + ((A2m.Server.CharacterLightData)(GameGlobals.CharacterInfos.PlayerInfos.Character)).Name + ">";

        if(_lastKeyButtonRequest != null)
        {
            // The tribe of the hovered key's level indexes the HUD's tribe icon array. Name and
            // description come from the portal info that InspectedPortalInfoReady last wrote into
            // _inspectedItem.
            inspectorInfos.InspectedIcon = GameFlow.HUDWindow.TribeIcon[(int)_lastLevelTribe];
            inspectorInfos.InspectedName = _inspectedItem.InspectedName;
            inspectorInfos.Description = _inspectedItem.Description;
        }

    }

    void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        // Nothing is done without an info or without an item on it, since the delayed-use status
        // is read from the item.
        if (inspectorInfos == null)
        {
            return;
        }

        if (inspectorInfos.ItemDescription == null)
        {
            return;
        }

        AddDelayedUseDescription(ref inspectorInfos.Description, inspectorInfos.ItemDescription);
    }

    /// <summary>
    /// Inspector will call this function after calculating inspector's content.
    /// </summary>
    /// <param name="InspectedObjectInfos">The inspected data.</param>
    void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        // Replace drops every "<Stats>" marker, then the first name tag is cut by its index and
        // length. The tag is "<CharName:" (10 characters) plus the name plus ">", so a
        // three-letter name removes 14 characters.
        if (inspectorInfos.InspectedName.Contains("<Stats>"))
        {
            inspectorInfos.InspectedName = inspectorInfos.InspectedName.Replace("<Stats>", string.Empty);
            string levelBonusTuning = "<CharName:" + ((A2m.Server.CharacterLightData)(GameGlobals.CharacterInfos.PlayerInfos.Character)).Name + ">";

            int count = levelBonusTuning.Length;
            inspectorInfos.InspectedName = inspectorInfos.InspectedName.Remove(inspectorInfos.InspectedName.IndexOf(levelBonusTuning), count);
        }
    }


    /// <summary>
    /// Called from outside, before the window's Start. UpdateQuickSlotSelected takes the HUD's
    /// clicked index only when this call has left the field at -1.
    /// </summary>
    public void MenuOpenedFromQuickSlot (int quickSlotIndex)
    {
        _menuOpenedFromQuickSlotIndex = quickSlotIndex;
    }

    // Without a quick slot given, the window picks for the quick slot the HUD recorded as clicked
    // (-1: none, the window is the plain inventory).
    private void UpdateQuickSlotSelected()
    {
        if (_menuOpenedFromQuickSlotIndex == -1)
            _menuOpenedFromQuickSlotIndex = GameFlow.HUDWindow.QuickSlotClickedIndex;
    }

    protected override void Start()
    {
        // Must be set before FetchHandles, which sizes the overlay and label arrays from it and
        // looks up children InventoryGridObject_1 through InventoryGridObject_20.
        _nbOfItemBtn = 20;

        base.Start();
        FetchHandles();
        Localization();

        UpdateQuickSlotSelected();
        // Moves the HUD's combat quick slot next to the paper doll and retargets hotkey clicks.
        // OnQuitMenu undoes both.
        MoveCombatQuickSlot(true);
    }

    // The HUD's OnQuitMenu as the window closes: the base sends the trashed items, and the quick slots go back to their
    // place, where a click uses the slot again.
    public new void OnQuitMenu()
    {
        base.OnQuitMenu();
        MoveCombatQuickSlot(false);
    }
    
    private void Update()
    {
        // Pet energy is refreshed every frame and shown only while the pet name label is
        // displayed.
        UpdatePetDisplay((_petName != null) ? _petName.GetDisplay() : false);
    }

    protected override void FetchHandles()
    {
        base.FetchHandles ();

        // The child paths are fixed. Each one must exist in the window's hierarchy, or the
        // GetComponent call that follows it fails.
        _paperdoll = transform.FindChild("4_PaperDollSide").GetComponent<UIPaperDoll>();
        _tradeButton = transform.FindChild("3_ItemsSide/11_TradeButton").GetComponent<UIButton>();
        _petName = transform.FindChild("9_Pet/PetName").GetComponent<UILabel>();
        _petEnergyBg = transform.FindChild("9_Pet/PetEnergyBg").GetComponent<UILabel>();
        _petEnergyBar = transform.FindChild("9_Pet/PetEnergyBar").GetComponent<UILabel>();
        _petEnergyBarInitialScale = _petEnergyBar.GetScale();
        _petEnergyValue = transform.FindChild("9_Pet/PetEnergyValue").GetComponent<UILabel>();
        _paperdollLevelInspector = transform.FindChild( "4_PaperDollSide/2_LevelLbl").GetComponent<UIInspector>();

        _cooldownTimerOverlays = new UICooldownTimerOverlay[_nbOfItemBtn];
        _messageLabels = new UILabel[_nbOfItemBtn];
        Transform inventoryGrid = gameObject.transform.FindChild("3_ItemsSide/1_InventoryGrid");
        for (int i = 0; i < _nbOfItemBtn; i++)
        {
            // Grid children are numbered from 1 while the arrays start at 0, so slot i maps to
            // InventoryGridObject_(i+1).
            GameObject gridObject = inventoryGrid.FindChild("InventoryGridObject_" + (i + 1)).gameObject;
            _cooldownTimerOverlays[i] = gridObject.GetComponentInChildren<UICooldownTimerOverlay>();
            _messageLabels[i] = gridObject.transform.FindChild("InventoryMessageLabel").GetComponent<UILabel>();
        }
    }

    private void Localization ()
    {
        // Each call reads the field as a key and writes the localized text back through out. This
        // must run once, because a second run would look up the translated texts as keys.
        GameGlobals.LocalizationHandler.GetUIText(_msgUseCooldown, out _msgUseCooldown);
        GameGlobals.LocalizationHandler.GetUIText(_msgUseError, out _msgUseError);
        GameGlobals.LocalizationHandler.GetUIText(_msgCantuseInCities, out _msgCantuseInCities);
        GameGlobals.LocalizationHandler.GetUIText(_msgCanOnlyUseInCities, out _msgCanOnlyUseInCities);
        GameGlobals.LocalizationHandler.GetUIText(_msgCantuseInMiniGames, out _msgCantuseInMiniGames);
        GameGlobals.LocalizationHandler.GetUIText(_alreadyLearned, out _alreadyLearned);
        GameGlobals.LocalizationHandler.GetUIText(_msgCantUseMember, out _msgCantUseMember);
        GameGlobals.LocalizationHandler.GetUIText(_msgGuestPassUse, out _msgGuestPassUse);
        GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItem, out _msgPetCantUseItem);
        GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItemNoPet, out _msgPetCantUseItemNoPet);
        GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItemFull, out _msgPetCantUseItemFull);
    }

    /// <summary>
    /// Assigns the item to the HUD's recorded clicked quick slot, not to
    /// _menuOpenedFromQuickSlotIndex. Pets are accepted even if not hotkey-usable. Success closes
    /// the inventory; failure only plays an error sound.
    /// </summary>
    private static void SetItemInQuickSlots( ItemDescription itemDescription)
    {
        if ( GameFlow.InventoryManager.IsItemUseableInHotkey(itemDescription) || itemDescription.CategoryId == ItemCategory.Pet)
        {
            GameFlow.HUDWindow.PlayUISound( "OnSelect");
            GameGlobals.HotbarHandler.SetHotbarItem( GameFlow.HUDWindow.QuickSlotClickedIndex, itemDescription.ItemId);
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);
        }
        else
        {
            GameFlow.HUDWindow.PlayUISound( "OnBuyError");
        }
    }

    private void UseItemFromInventory(ItemDescription itemDescription)
    {
        // First gate for every double-click use. A missing item, too low a level or being in a
        // minigame ends with an error sound and no popup.
        if (itemDescription == null || !GameGlobals.CharacterInfos.HasLevelNeeded(itemDescription) || GameFlow.IsInMinigame)
        {
            GameFlow.HUDWindow.PlayUISound("OnBuyError");
            return;
        }

        // Member-only items do nothing at all for non-subscribers.
        if (itemDescription.MemberOnly && !GameFlow.Subscribe)
        {
            return;
        }

        // Delay-use items continue only once their timer has expired. Otherwise UseDelayUseItem
        // starts the timer or shows a not-ready popup, and the use ends here.
        if (itemDescription.HasDelayUseDuration() && !UseDelayUseItem(itemDescription))
        {
            return;
        }

        // The branch is chosen by the tab being shown (_currentType), not by the item's own
        // category. Equipment tabs equip through the paper doll and refresh the inspector.
        if (_currentType == ItemFilterCategory.WeaponEquipment ||
            _currentType == ItemFilterCategory.HeadEquipment ||
            _currentType == ItemFilterCategory.ArmorEquipment )
        {
            _paperdoll.Equip(itemDescription.PrefabName);
            GameFlow.HUDWindow.Inspector.UpdateInspectedInformation();
        }
        else if (_currentType == ItemFilterCategory.Consumables ||
            _currentType == ItemFilterCategory.Resources ||
            itemDescription.HasLoot())
        {
            // Consumables, resources and items with loot must pass four checks in order: not in a
            // minigame, idle or swimming, available (Consumables tab only), and off cooldown. Each
            // failing check shows its own popup.
            if (GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName).IsAMiniGame())
            {
                GameFlow.HUDWindow.PopupMessage(_msgCantuseInMiniGames);
                return;
            }

            if (GameFlow.PlayerController.GetSM().GetCurrentState().GetType() != typeof(StateIdle) &&
                GameFlow.PlayerController.GetSM().GetCurrentState().GetType() != typeof(StateSwim))
            {
                GameFlow.HUDWindow.PopupMessage(_msgUseError);
                return;
            }

            if (_currentType == ItemFilterCategory.Consumables &&
                !GameFlow.PlayerStatus.IsItemAvailable(itemDescription))
            {
                // The "can't use in cities" text is shown whenever PlayerStatus reports the item
                // as not available.
                GameFlow.HUDWindow.PopupMessage(_msgCantuseInCities);
                return;
            }

            if (GameFlow.PlayerController.PlayerStatus.IsUsedItemWaitingForCooldown(itemDescription, itemDescription.CooldownTime, true))
            {
                GameFlow.HUDWindow.PopupMessage(_msgUseCooldown);
                return;
            }

            // The cooldown starts before the use, and only when the item's ItemNumber is not 1.
            if (itemDescription.ItemNumber != 1)
                GameFlow.PlayerController.PlayerStatus.StartUsedItemCooldown(itemDescription);

            // A convertible is used, closing the window, only from the Consumables tab and only
            // when its action type is neither generic potion nor convertible backpack. Other
            // convertibles do nothing more after the cooldown step.
            if (itemDescription.SubCategoryId == ItemSubCategory.Convertibles)
            {
                if (_currentType == ItemFilterCategory.Consumables &&
                    itemDescription.ItemActionType != ItemActionType.PotionGeneric &&
                    itemDescription.ItemActionType != ItemActionType.ConvertibleBackPack)
                {
                    GameFlow.InventoryManager.UseItem(itemDescription, true);
                    GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);
                }
            }
            else if (itemDescription.HasLoot())
            {
                GameFlow.InventoryManager.UseItem(itemDescription, false);
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);
            }
            else
            {
                // Consumables and resources that are neither convertible nor loot-bearing go to a
                // hotkey instead of being used.
                AddItemToHotKey(itemDescription);
            }
        }
        else if(_currentType == ItemFilterCategory.RecipeBook)
        {
            // Only permanent recipes act, and the player must be idle (swimming is refused here).
            // A recipe whose parent item is already in the character's recipe list shows the
            // already-learned text with that recipe's name.
            if(itemDescription.CategoryId == ItemCategory.PermanentRecipes)
            {
                if (GameFlow.PlayerController.GetSM().GetCurrentState().GetType() != typeof(StateIdle))
                {
                    GameFlow.HUDWindow.PopupMessage(_msgUseError);
                    return;
                }

                ItemDescription recipeData = GameGlobals.ItemHandler.GetItemFromId(itemDescription.RecipeParentItemID);
                if (recipeData != null)
                {
                    CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
                    foreach (Recipe recipe in character.RecipeList.List)
                    {
                        if (recipe.ItemDescription.ItemId == recipeData.ItemId)
                        {
                            GameFlow.HUDWindow.PopupMessage(String.Format(_alreadyLearned, recipeData.ItemName));
                            return;
                        }
                    }
                }

                GameFlow.InventoryManager.UseItem(itemDescription, true);
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);
            }
        }
        else if(_currentType == ItemFilterCategory.SpecialItem)
        {
            // Guest passes are refused for subscribers. Otherwise a confirmation opens with the
            // item as data, and OnConfirmation uses the pass if it is accepted.
            if (itemDescription.SubCategoryId == ItemSubCategory.GuestPass)
            {
                if (GameFlow.Subscribe)
                {
                    GameFlow.HUDWindow.PopupMessage(_msgCantUseMember);
                    return;
                }

                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow( ConfirmationDefines.ConfirmationTypes.GuestPassUse, this.gameObject, _msgGuestPassUse, data: itemDescription);
            }
        }
        else if (_currentType == ItemFilterCategory.Pets)
        {
            // Pet food is checked in this order: not in a minigame, a pet present, the pet idle,
            // energy below maximum. The first check that fails shows its popup.
            if(itemDescription.CategoryId == ItemCategory.Consumables &&
                itemDescription.SubCategoryId == ItemSubCategory.PetFood)
            {
                if (GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName).IsAMiniGame())
                {
                    GameFlow.HUDWindow.PopupMessage(_msgCantuseInMiniGames);
                    return;
                }

                if (GameFlow.Pet == null)
                {
                    GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItemNoPet);
                    return;
                }

                if (GameFlow.Pet.StateMachine.GetCurrentState().GetType() != typeof(PetStateIdle))
                {
                    GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItem);
                    return;
                }

                if (GameGlobals.CharacterInfos.PetProfile.getEnergy() >= GameGlobals.CharacterInfos.PetMaximumEnergy)
                {
                    GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItemFull);
                    return;
                }

                GameFlow.InventoryManager.UseItem(itemDescription, true);
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);
            }
            else if (itemDescription.IsPet())
            {
                AddItemToHotKey(itemDescription);
            }
            else
            {
                GameFlow.InventoryManager.UseItem(itemDescription, false);
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);
            }
        }
    }

    /// <summary>
    /// Walks the hotkeys in index order and equips the item on the first one whose type accepts it,
    /// then stops. For melee, ranged or consumable hotkeys, hotkey 3 gets the item when the matched
    /// hotkey holds an item and hotkey 3 is empty. Every other case equips the matched hotkey. If
    /// no hotkey accepts the item, nothing happens.
    /// </summary>
    public void AddItemToHotKey(ItemDescription itemDescription)
    {
        for (var i = 0; i < GameFlow.HUDWindow.NumberOfHotkeys(); i++)
        {
            UIHotkey hotkey = GameFlow.HUDWindow.GetUIHotKey(i);
            if (GameFlow.InventoryManager.IsItemOfHotkeyType(itemDescription, hotkey.HotkeyType))
            {
                if (hotkey.HotkeyType == Hotkeys.Types.HotkeyTypes.Melee ||
                    hotkey.HotkeyType == Hotkeys.Types.HotkeyTypes.Ranged ||
                    hotkey.HotkeyType == Hotkeys.Types.HotkeyTypes.Consumable)
                {
                    var offhandSlot = 3;
                    UIHotkey handOffHandSlot = GameFlow.HUDWindow.GetUIHotKey(offhandSlot);
                    if (hotkey.HotbarItem() != null
                        && handOffHandSlot.HotbarItem() != null)
                    {
                        hotkey.OnEquipItemOnDrop(itemDescription.PrefabName);
                    }
                    else if (hotkey.HotbarItem() != null
                             && handOffHandSlot.HotbarItem() == null)
                    {
                        handOffHandSlot.OnEquipItemOnDrop(itemDescription.PrefabName);
                    }
                    else
                    {
                        hotkey.OnEquipItemOnDrop(itemDescription.PrefabName);
                    }
                }
                else
                {
                    hotkey.OnEquipItemOnDrop(itemDescription.PrefabName);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Forwards a drag message to the paper doll, and does nothing before FetchHandles has set it.
    /// </summary>
    public void EquipOnDragObject(string msg)
    {
        if (_paperdoll != null)
        {
            _paperdoll.EquipOnDragObject(msg);
        }
    }

    /// <summary>
    /// Double-click path. It is ignored when the window was opened from a quick slot, where
    /// InventoryItemSelected handles the choice instead. The slot number after the last underscore
    /// is cut off before the inventory lookup.
    /// </summary>
    public override void UseInventoryItem(string prefabName)
    {
        if (_menuOpenedFromQuickSlotIndex == -1)
        {
            string prefabNameWithoutSlotId = prefabName.Substring(0, prefabName.LastIndexOf('_')); //closeup_inventory_4

            A2m.Server.ItemDescription itemDescription = GameFlow.InventoryManager.GetItemInfoFromInventory(prefabNameWithoutSlotId); //4 if enable

            UseItemFromInventory(itemDescription);
        }
    }

    public override void InventoryItemSelected(string btnIndex)
    {
        base.InventoryItemSelected(btnIndex);

        // Only in quick-slot mode. The selected index is range-checked against the button array
        // before its double-click message is read.
        if (_menuOpenedFromQuickSlotIndex != -1)
        {
            if (_selectedItemIndex >= 0 && _selectedItemIndex < _inventoryBtnArray.Length)
            {
                string prefabName = _inventoryBtnArray[_selectedItemIndex].MessageDataOnDoubleClick;//closeup_inventory_4
                string prefabNameWithoutSlotId = prefabName.Substring(0, prefabName.LastIndexOf('_')); //closeup_inventory

                A2m.Server.ItemDescription itemDescription = GameFlow.InventoryManager.GetItemInfoFromInventory(prefabNameWithoutSlotId); //4 if enable

                // The "EquipedItem" tutorial context is raised before the assignment, whether or
                // not SetItemInQuickSlots accepts the item.
                TutorialContextChange("EquipedItem");

                SetItemInQuickSlots(itemDescription);
            }
        }
    }

    /// <summary>
    /// Button-message form of the tab switch. The string must hold the enum's integer value, since
    /// int.Parse throws on other text.
    /// </summary>
    private void SetItemType(string type)
    {
        SetItemType( (ItemFilterCategory)(int.Parse(type)) );
    }
    
    /// <summary>
    /// Clears grid highlights and the selection state of every stat button, but leaves
    /// _statSelected unchanged. The Pets tab then puts the paper doll and the pet panel into pet
    /// mode, using the pet hotkey's prefab.
    /// </summary>
    public override void SetItemType( ItemFilterCategory type)
    {
        base.SetItemType(type);

        ResetInventoryHighlights();

        for (int i = 0; i < _paperdoll.StatsButtons.Length; i++)
        {
            _paperdoll.StatsButtons[i].ButtonSelection(false);
        }

        if (_menuOpenedFromQuickSlotIndex != -1)
        {
            _trashButton.SetDisplay(false);
        }

        bool setPetPaperDoll = (type == ItemFilterCategory.Pets );
        PaperDollPetUpdate(setPetPaperDoll, GameFlow.PlayerStatus.HotbarPrefabName[4]); // 4 = petHotkeyId

        // GetPetName already ran inside PaperDollPetUpdate. This second call decides the outcome
        // and passes an empty name outside the Pets tab, which hides the pet name and energy
        // there.
        GetPetName( setPetPaperDoll ? GameFlow.PlayerStatus.HotbarPrefabName[4] : string.Empty );

        _paperdoll.SetPetMode( setPetPaperDoll );
        transform.FindChild("9_Pet").GetComponent<UIContainer>().SetDisplay( setPetPaperDoll );
    }

    public void PaperDollPetUpdate( bool setPet, string prefabName )
    {
        _paperdoll.SetPetPaperDoll( setPet, prefabName );

        GetPetName(prefabName);
    }

    /// <summary>
    /// An empty or unknown prefab gives an empty name. That hides the name label and the pet
    /// energy, and points the level inspector at the player key.
    /// </summary>
    private void GetPetName( string prefabName)
    {
        string name = string.Empty;

        if( !string.IsNullOrEmpty(prefabName) )
        {
            ItemDescription item = GameGlobals.ItemHandler.GetItemFromPrefabName(prefabName);
            if (item != null)
            {
                name = item.ItemName;
            }
        }

        var petSelected = ( name != string.Empty );
        
        _petName.SetDisplay(petSelected);
        _petName.SetText(name);

        UpdatePetDisplay(petSelected);
        _paperdollLevelInspector.InspectName = ((petSelected) ? PET_LEVEL_INSPECT : PLAYER_LEVEL_INSPECT);
    }

    /// <summary>
    /// The bar width is the initial x scale times energy / maximum. For example, an initial x of
    /// 200 with 30 of 120 energy gives 50. Without a pet profile, all three parts hide whatever
    /// display says.
    /// </summary>
    private void UpdatePetDisplay(bool display)
    {
        if (GameGlobals.CharacterInfos.PetProfile != null)
        {
            int currentPetHealth = GameGlobals.CharacterInfos.PetProfile.getEnergy();
            int maximumHealth = GameGlobals.CharacterInfos.PetMaximumEnergy;
            float petPercentage = (float)currentPetHealth / maximumHealth;

            _petEnergyBg.SetDisplay(display);
            _petEnergyBar.SetDisplay(display);
            _petEnergyBar.SetScale(_petEnergyBarInitialScale.x * petPercentage, _petEnergyBarInitialScale.y);
            _petEnergyValue.SetDisplay(display);
            _petEnergyValue.SetText(string.Format("{0} / {1}",
                GameFlow.GetFormattedCount(currentPetHealth),
                GameFlow.GetFormattedCount(maximumHealth)));
        }
        else
        {
            _petEnergyBg.SetDisplay(false);
            _petEnergyBar.SetDisplay(false);
            _petEnergyValue.SetDisplay(false);
        }
    }
    
    /// <summary>
    /// Hover handler that AddItemInInventorySlots wires onto SpecialItem buttons. Hover-on derives
    /// the key's level from the prefab name through the naming convention. It then serves cached
    /// portal infos or requests them with OnPortalInfos as callback. Hover-off clears the reference
    /// only when it is the same button.
    /// </summary>
    void KeyMessageHoverChanged(UIButton.MessageHoverChangedData changedData)
    {
        if (changedData.HoverOn)
        {
            //keep a reference on the button
            _lastKeyButtonRequest = changedData.Button;

            string prefabName = _lastKeyButtonRequest.MessageDataOnDoubleClick.Substring(0, _lastKeyButtonRequest.MessageDataOnDoubleClick.LastIndexOf('_'));
            string levelName = NamingConventionManager.GetItemNameFrom(NamingConventionManager.NameFrom.Key,prefabName);

            WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(levelName);

            if (levelInfo.IsValid())
            {
                List<DestNode> destNodes = GameFlow.WorldGraph.GetLevelWorldGraphNodes(levelInfo.LevelId);

                if (destNodes != null)
                {
                    // The node leading from the first node's target level back to its own level
                    // supplies the portal and level ids, which serve as both the request and the
                    // cache key.
                    DestNode destNode = GameFlow.WorldGraph.GetDestNodeTo(destNodes[0].ToLevelID, destNodes[0].LevelID);

                    if (destNode != null)
                    {
                        _lastPortalIDRequest = destNode.PortalID;
                        _lastLevelIDRequest = destNode.LevelID;
                        _lastLevelTribe = levelInfo.Tribe;

                        string portalsListKey = string.Format("{0}_{1}", _lastPortalIDRequest, _lastLevelIDRequest);
                        
                        if(_portalInfosList.ContainsKey(portalsListKey))
                        {
                            InspectedPortalInfoReady(_portalInfosList[portalsListKey]);

                        }
                        else
                        {

                            GameGlobals.DescriptionHandlerInfo.RequestPortalInfos(_lastPortalIDRequest.ToString(), _lastLevelIDRequest,
                                "UIInventory: " + destNode.LevelID, OnPortalInfos);
                        }
                    }
                }
            }
            else
            {
                // An unknown level clears the hovered key and refreshes the inspector, so
                // PreProcessInspectorContent stops substituting portal data.
                _lastKeyButtonRequest = null;
                GameFlow.HUDWindow.Inspector.UpdateInspectedInformation();
            }
            
        }
        else if(_lastKeyButtonRequest == changedData.Button)
        {
            _lastKeyButtonRequest = null;
        }
    }
    
    /// <summary>
    /// Every reply is cached under its own GoID and LevelID even if the hover has moved on.
    /// InspectedPortalInfoReady then decides whether it still applies.
    /// </summary>
    void OnPortalInfos(A2m.Server.PortalInfos portalInfos)
    {

        string key = string.Format("{0}_{1}", portalInfos.GoID, portalInfos.LevelID);
        _portalInfosList[key] = portalInfos;
        
        InspectedPortalInfoReady( portalInfos);
    }
    
    void InspectedPortalInfoReady(A2m.Server.PortalInfos portalInfos)
    {
        if (portalInfos != null
            && _lastKeyButtonRequest != null)
        {
            if (_lastPortalIDRequest == portalInfos.GoID
                && _lastLevelIDRequest == portalInfos.LevelID)
            {
                // The infos are attached to the hovered button through a PortalInfoProvider, which
                // is added the first time. The destination and a portal template then become the
                // inspected name and description before the inspector refreshes.
                PortalInfoProvider portalInfoProvider = _lastKeyButtonRequest.GetComponent<PortalInfoProvider>();

                if (portalInfoProvider == null)
                {
                    portalInfoProvider = _lastKeyButtonRequest.gameObject.AddComponent<PortalInfoProvider>();
                }

                portalInfoProvider.PortalInfos = portalInfos;

                _inspectedItem.InspectedName = portalInfos.Destination;
                _inspectedItem.Description = "<TEMPLATE_GENERIC_PORTAL>";

                GameFlow.HUDWindow.Inspector.UpdateInspectedInformation();
            }
        }
    }
    /// <summary>
    /// Quick slot 4 lists pet-category items only, other quick slots list hotkey-usable items of
    /// the tab's category, and the plain window defers to the base list.
    /// </summary>
    protected override List<ItemDescription> GetItemsToShow(ItemFilterCategory category)
    {
        if (_menuOpenedFromQuickSlotIndex == 4) // 4 correspond au petHotkeyId
        {
            return GameFlow.InventoryManager.GetItemsWithCategory(ItemCategory.Pet);
        }
        else if (_menuOpenedFromQuickSlotIndex != -1)
        {
            return GameFlow.InventoryManager.GetAllItemsUsableInHotkeysOfCategory(category);
        }
        
        return base.GetItemsToShow(category);
    }

    protected override void FillList()
    {
        base.FillList();

        // Reapplies the remembered stat highlight after the grid is rebuilt, so a selected stat
        // stays highlighted across refills.
        if (_statSelected != -1)
        {
            UpdateStatsHighlight(_statSelected, true);
        }
    }

    protected override void AddItemInInventorySlots( int i, ItemDescription item, int quantity )
    {
        base.AddItemInInventorySlots( i, item, quantity );
        
        // Guest passes show the gift button, which carries the item id that GiftBtnClicked parses
        // back, and turn on dragging for that slot. Other items hide the gift button.
        if (_inventoryGiftBtnArray[i] != null)
        {
            if (item != null && item.SubCategoryId == ItemSubCategory.GuestPass)
            {
                _inventoryGiftBtnArray[i].SetDisplay(true);
                _inventoryGiftBtnArray[i].MessageDataOnClick = item.ItemId.ToString();
                _mouseBtnHandlerArray[i].Drag = true;
            }
            else
            {
                _inventoryGiftBtnArray[i].SetDisplay(false);
            }
        }
       
        // SpecialItem buttons send hover changes to this window's KeyMessageHoverChanged instead
        // of their parent. Other buttons get the parent routing back, since the same buttons are
        // refilled with different items.
        if (_inventoryBtnArray[i] != null)
        {
            if(item != null && item.InventoryCategoryID == ItemFilterCategory.SpecialItem)
            {
                _inventoryBtnArray[i].MessageHoverChanged = "KeyMessageHoverChanged";
                _inventoryBtnArray[i].ObjectToMessage = this.gameObject;
                _inventoryBtnArray[i].MessageToParent = false;
            }
            else
            {
                _inventoryBtnArray[i].MessageHoverChanged = string.Empty;
                _inventoryBtnArray[i].ObjectToMessage = null;
                _inventoryBtnArray[i].MessageToParent = true;
            }
        }

        UpdateDelayUseDurationIndicator(i, item);
    }

    /// <summary>
    /// No delay use, or a timer not yet started, stops the overlay and hides the label. An expired
    /// timer shows the ready image with the overlay stopped. A running timer plays the overlay with
    /// remaining and total duration and hides the label.
    /// </summary>
    private void UpdateDelayUseDurationIndicator(int index, ItemDescription item)
    {
        if (item == null || !item.HasDelayUseDuration())
        {
            _cooldownTimerOverlays[index].Stop();
            _messageLabels[index].SetDisplay(false);
            return;
        }

        if (!item.IsDelayUseTimerStarted())
        {
            _cooldownTimerOverlays[index].Stop();
            _messageLabels[index].SetDisplay(false);
            return;
        }

        if (item.IsDelayUseTimerExpired(GameGlobals.Now))
        {
            _messageLabels[index].Content.image = MessageLabelReadyDelayedItem;
            _messageLabels[index].SetDisplay(true);
            _cooldownTimerOverlays[index].Stop();
            return;
        }

        int durationRemainder = item.GetDelayUseTimerDurationRemainder(GameGlobals.Now);
        _cooldownTimerOverlays[index].SetDuration(durationRemainder, item.DelayUseDuration).Play();
        _messageLabels[index].SetDisplay(false);
    }

    /// <summary>
    /// The handler is removed before being added, so repeated clicks leave a single subscription.
    /// OpenMenuGiftCardMenu removes itself once the gift card menu reports it is instantiated.
    /// </summary>
    private void GiftBtnClicked(string itemId)
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");

        ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(Int32.Parse(itemId));
        if (itemDescription != null)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuGiftCardMenu;
            GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuGiftCardMenu;

            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.GiftCardMenu, itemDescription);
        }
    }

    /// <summary>
    /// Instantiation events of other menus leave the handler subscribed, so it waits for the gift
    /// card menu in particular. Then it sets the inventory context, a vendor id of -1 and the gift
    /// item.
    /// </summary>
    void OpenMenuGiftCardMenu(string menuOpened, System.Object data)
    {
        if (menuOpened == GameFlow.HUDWindow.GiftCardMenu.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuGiftCardMenu;

            var itemDesc = data as A2m.Server.ItemDescription;
            if (itemDesc != null)
            {
                var menu = GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>();
                menu.GiftingContext = GiftingContext.Inventory;
                menu.GiftVendorId   = -1;
                menu.GiftItem       = itemDesc;
            }
        }
    }

    /// <summary>
    /// Records or clears the selected stat, clears grid and paper doll highlights, and selects only
    /// the matching stat button. It then maps the stat index to up to two effect types; indexes
    /// outside 0 to 11 leave both at 0.
    /// </summary>
    private void UpdateStatsHighlight(int stat, bool highlight)
    {
        _statSelected = ( highlight ) ? stat : -1;

        ResetInventoryHighlights();

        _paperdoll.ResetHightlights();

        for (int i = 0; i < _paperdoll.StatsButtons.Length; i++)
        {
            _paperdoll.StatsButtons[i].ButtonSelection( (i==stat) && highlight );
        }

        // Stats with a single effect type leave the second type at enum value 0.
        A2m.Server.ItemEffectType statType = 0;
        A2m.Server.ItemEffectType statType2 = 0;
        switch (stat)
        {
            //PHYS DMG
            case 0:
                statType = ItemEffectType.MeleeDamage;
                break;

            //PHYS DEF
            case 1:
                statType = ItemEffectType.MeleeDefense;
                statType2 = ItemEffectType.DefensePenetration;
                break;

            //MAGIC DMG
            case 2:
                statType = ItemEffectType.MagicDamage;
                break;

            //MAGIC DEF
            case 3:
                statType = ItemEffectType.MagicDefense;
                break;

            //CRITICITY 80%
            case 4:
                statType = ItemEffectType.CriticalDamagePercent;
                break;

            //CRITICITY 20%
            case 5:
                statType = ItemEffectType.CriticalChance;
                break;

            //PRECISION
            case 6:
                statType = ItemEffectType.HitChance;
                statType2 = ItemEffectType.CritEvade;
                break;
            
            //LIFE
            case 7:
                statType = ItemEffectType.LifeMax;
                statType2 = ItemEffectType.LifePower;
                break;
            
            //ENERGY
            case 8:
                statType = ItemEffectType.ManaMax;
                statType2 = ItemEffectType.ManaPower;
                break;
                
            //COOLDOWN
            case 9:
                statType = ItemEffectType.SkillCooldownRate;
                statType2 = ItemEffectType.SpellCooldownRate;
                break;
                
            //MOVEMENT SPEED
            case 10:
                statType = ItemEffectType.SpeedBoostGrounded;
                statType2 = ItemEffectType.SpeedBoostSwim;
                break;
            
            
            //STAMINA     
            case 11:
                statType = ItemEffectType.Stamina;
                statType2 = ItemEffectType.StaminaPower;
                break;
                
             default:
                break;
        }

        if (highlight)
        {
            // j walks the shown list from the current page's first item while i is the button
            // index. For example, page 2 with 20 buttons starts at j = 40 and stops before 60 or
            // at the list end.
            int j = _currentPage * _nbOfItemBtn;
            for (int i = 0; j < ((_currentPage + 1) * _nbOfItemBtn) && j < _showedList.Count && i < _nbOfItemBtn; i++, j++)
            {
                if (_showedList[j] != null)
                {
                    ItemDescription item = _showedList[j];
                    List< ItemEffect > effects = ProgressionScalingHandler.FilterEffects( item, item.ItemEffects );
                    foreach (ItemEffect effect in effects)
                    {
                        if (effect.Type == statType || effect.Type == statType2)
                        {
                            _inventoryBtnArray[i].ButtonSelection(true);
                            break;
                        }
                    }
                }
            }

            // Worn wardrobe items that have a matching effect after FilterEffects are highlighted
            // on the paper doll, using the same rule as the grid.
            for (int i = 0; i < _paperdoll.GetUIWardrobe().Length; i++ )
            {
                if (_paperdoll.GetUIWardrobe()[i].GetGameItem() != null)
                {
                    ItemDescription item = _paperdoll.GetUIWardrobe()[i].GetGameItem();
                    List< ItemEffect > effects = ProgressionScalingHandler.FilterEffects( item , item.ItemEffects );
                    foreach (ItemEffect effect in effects)
                    {
                        if (effect.Type == statType || effect.Type == statType2)
                        {
                            _paperdoll.HighlightSlot(item);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Button-message handler. The stat index is parsed with the invariant culture, and the
    /// highlight toggles against the stat button's current selection.
    /// </summary>
    public void SlotsStatsHighlight(string stat)
    {
        int statIndex = Int32.Parse(stat, CultureInfo.InvariantCulture);
        UpdateStatsHighlight(statIndex, !_paperdoll.StatsButtons[statIndex].IsSelected());
    }

    private void ResetInventoryHighlights()
    {
        for(int i = 0; i < _inventoryBtnArray.Length; ++i)
        {
            _inventoryBtnArray[i].ButtonSelection(false);
        }
    }

    /// <summary>
    /// A drop message for a wardrobe slot unequips that slot, whose name is whatever follows the
    /// "WardRobe_" prefix.
    /// </summary>
    protected override void OnDragObjectAction (string msg)
    {
        base.OnDragObjectAction (msg);

        if( msg.Contains("WardRobe_") )
        {
            string targetName = msg.Replace("WardRobe_", string.Empty);//WardRobe_Backslot
            _paperdoll.OnUnequip(targetName);
        }
    }

    /// <summary>
    /// Opens the social notebook, version 1 or 2 by a static flag, only if it is not already open.
    /// The subscribed callback calls FromInventory once the menu is instantiated.
    /// </summary>
    private void OpenTrade()
    {
        if (UISocialNoteBook.USE_VERSION_2)
        {
            if (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.SocialNoteBookV2))
            {
                GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuSocialNoteBookV2Downloaded;
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SocialNoteBookV2);
            }
        }
        else
        {
            if (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.SocialNoteBook))
            {
                GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuSocialNoteBookDownloaded;
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SocialNoteBook);
            }
        }
    }

    void OpenMenuSocialNoteBookDownloaded(string menuToOpen, System.Object data)
    {
        // Unsubscribes on the first instantiation event of any menu, so FromInventory runs only if
        // that first event is the notebook.
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuSocialNoteBookDownloaded;

        if (menuToOpen == GameFlow.HUDWindow.SocialNoteBook.MenuName)
        {
            GameFlow.HUDWindow.SocialNoteBook.Menu.GetComponent<UISocialNoteBook>().FromInventory();
        }
    }

    void OpenMenuSocialNoteBookV2Downloaded(string menuToOpen, System.Object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuSocialNoteBookV2Downloaded;

        if (menuToOpen == GameFlow.HUDWindow.SocialNoteBookV2.MenuName)
        {
            GameFlow.HUDWindow.SocialNoteBookV2.Menu.GetComponent<UISocialNoteBookVersion2>().FromInventory();
        }
    }

    /// <summary>
    /// Writes the changed item back into the global inventory manager.
    /// </summary>
    protected override void UpdateInventoryManager(ItemDescription item)
    {
        GameFlow.InventoryManager.SetItemInfoInInventory(item);
    }
    // ================================================================
    //                ConfirmationManager Callback Interface
    // ================================================================

    public void OnConfirmation( ConfirmationDefines.ConfirmationAnswer answer)
    {
        // Dispatches by confirmation type. Trash goes to the base handler, Binding equips the
        // stored prefab, and GuestPassUse uses the item carried in the answer data. Handled types
        // close their confirmation window at the end; an unhandled type only logs a warning and
        // leaves the window open.
        if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Trash)
        {
            OnConfirmTrash(answer);
        }
        else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Binding)
        {
            if (answer.IsAccepted && !string.IsNullOrEmpty(_prefabNameToEquipOnConfirmation))
            {
                _paperdoll.Equip(_prefabNameToEquipOnConfirmation);
            }

            _prefabNameToEquipOnConfirmation = string.Empty;
        }
        else if(answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.GuestPassUse)
        {
            var guestPass = answer.ConfirmationData as A2m.Server.ItemDescription;
            if (answer.IsAccepted && guestPass != null)
            {
                GameFlow.InventoryManager.UseItem(guestPass, true);
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);

                Omniture.LogOmniture( "MQStats.trackGPassUsed");
            }
        }
        else
        {
            Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
            return;
        }

        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
    }

    /// <summary>
    /// Appends the hatching state to the description if it is a delayed use item
    /// </summary>
    private void AddDelayedUseDescription(ref string currentDescription, ItemDescription itemDescription)
    {
        // Items without delay use are left unchanged, and so is every call within the half-second
        // interval. Otherwise the old status is stripped and one of three lines is appended: not
        // started, ready to hatch, or the countdown.
        if (!itemDescription.HasDelayUseDuration())
        {
            return;
        }

        if (Time.time < delayedUseItemInspectNextUpdate)
        {
            return;
        }
        delayedUseItemInspectNextUpdate = Time.time + DELAYED_USE_ITEM_INSPECT_UPDATE_INTERVAL;
        
        StripDelayedUseString(ref currentDescription);

        if (!itemDescription.IsDelayUseTimerStarted())
        {
            currentDescription += STR_READY_TO_START_DELAY;
            return;
        }

        int currentItemId = itemDescription.ItemId;
        // A different started item zeroes the throttle so that the next call rewrites at once.
        // This runs after the not-started return, so moving to an unstarted item does not reset
        // it.
        if (currentItemId != _lastItemId)
        {
            delayedUseItemInspectNextUpdate = 0f;
            _lastItemId = currentItemId;
        }

        // The same Now is used for the expiry check and the remainder, so both read one moment.
        DateTime now = GameGlobals.Now;
        if (itemDescription.IsDelayUseTimerExpired(now))
        {
            currentDescription += STR_READY_TO_HATCH;
            return;
        }

        int durationRemainder = itemDescription.GetDelayUseTimerDurationRemainder(now);

        string durationText = TimeUtils.ToHoursFormat(durationRemainder);

        currentDescription += STR_HATCHES_IN_PREFIX + durationText + STR_HATCHES_IN_POSTFIX;
    }

    /// <summary>
    /// Removes both fixed messages wherever they occur, then only the first countdown segment. A
    /// prefix at index 10 and the four-character postfix at 40 remove 40 + 4 - 10 = 34 characters,
    /// from the prefix start through the postfix end. If either marker is missing, that step
    /// changes nothing.
    /// </summary>
    private static void StripDelayedUseString(ref string currentDescription)
    {
        currentDescription = currentDescription.Replace(STR_READY_TO_HATCH, string.Empty);
        currentDescription = currentDescription.Replace(STR_READY_TO_START_DELAY, string.Empty);

        int hatchesInIndex = currentDescription.IndexOf(STR_HATCHES_IN_PREFIX);
        if (hatchesInIndex == -1)
        {
            return;
        }

        int postFixIndex = currentDescription.IndexOf(STR_HATCHES_IN_POSTFIX, hatchesInIndex);
        if (postFixIndex == -1)
        {
            return;
        }

        int strPostFixLen = STR_HATCHES_IN_POSTFIX.Length;

        int strToRemoveLen = postFixIndex + strPostFixLen - hatchesInIndex;
        currentDescription = currentDescription.Remove(hatchesInIndex, strToRemoveLen);
    }

    /// <summary>
    /// True moves the combat quick slot by the paper doll and turns hotkey clicks into drop
    /// targets. False restores the other position and click-to-use. The container's children are
    /// updated after both changes.
    /// </summary>
    public void MoveCombatQuickSlot ( bool moveUnderPaperDollWindow )
    {
        UIContainer combatQuickSlot = GameFlow.HUDWindow.CombatQuickSlot.GetComponent<UIContainer> ();
        if( moveUnderPaperDollWindow )
        {
            combatQuickSlot.SetPosition( 475f, 332f );
        }
        else
        {
            combatQuickSlot.SetPosition( 276f, 496f );
        }

        UpdateMessageOnClickForHotkeys( moveUnderPaperDollWindow );

        combatQuickSlot.UpdateChilds ();
    }

    /// <summary>
    /// In paper doll mode each hotkey button sends "OnDroppedOnNoObject" and its inspector shows
    /// without delay. Otherwise it sends "RegisterMouseClick" with the hotkey index as data, and
    /// inspection is delayed. Every hotkey needs both a UIButton and a UIItemInspector.
    /// </summary>
    private static void UpdateMessageOnClickForHotkeys( bool moveUnderPaperDollWindow )
    {
        string messageOnClick = "RegisterMouseClick";
        if( moveUnderPaperDollWindow )
        {
            messageOnClick = "OnDroppedOnNoObject";
        }

        for( var i = 0; i < GameFlow.HUDWindow.NumberOfHotkeys(); i++)
        {
            UIButton button = GameFlow.HUDWindow.GetUIHotKey (i).GetComponent<UIButton> ();
            UIItemInspector inspector = GameFlow.HUDWindow.GetUIHotKey (i).GetComponent<UIItemInspector>();
            if( moveUnderPaperDollWindow )
            {
                inspector.AddDelayBeforeInspectDisplay = false;
            }
            else
            {
                inspector.AddDelayBeforeInspectDisplay = true;
                button.MessageDataOnClick = i.ToString();
            }

            button.MessageOnClick = messageOnClick;
        }
    }
    
    /// <summary>
    /// Uses the delay use item.
    /// </summary>
    /// <returns><c>true</c>, if delay use item is ready to use/ready to hatch, <c>false</c> otherwise.</returns>
    /// <param name="itemDescription">Item description.</param>
    private bool UseDelayUseItem(ItemDescription itemDescription)
    {
        // Returns true only for an expired timer, which lets UseItemFromInventory go on. A running
        // timer shows a not-ready popup. A timer not yet started is started by using the item
        // without closing the window. Both of these cases return false.
        if (itemDescription.IsDelayUseTimerExpired(GameGlobals.Now))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Item is ready to use. Reset delay use timer");
            }
            return true;
        }
        
        if (itemDescription.IsDelayUseTimerStarted())
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Delay use item can be used at " + itemDescription.DelayUseExpiry);
            }

            GameFlow.HUDWindow.PopupMessage(GetDelayUseDelayedMessage(itemDescription));
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Starting delay use timer:  " + itemDescription.DelayUseDuration + "s");
            }

            GameFlow.InventoryManager.UseItem(itemDescription, false);
        }
        return false;
    }
    
    /// <summary>
    /// Eggs get "hatch" wording and every other subcategory gets "use". These texts are built here
    /// in English and are not looked up through Localization.
    /// </summary>
    private static string GetDelayUseDelayedMessage(ItemDescription itemDescription)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Delay use item sub cat: " + itemDescription.SubCategoryId);
        }
        
        if (itemDescription.SubCategoryId == ItemSubCategory.Egg)
        {
            return itemDescription.ItemName + " is not ready to hatch yet!" ;
        }
        
        return itemDescription.ItemName + " is not ready to use yet!";
    }
}
