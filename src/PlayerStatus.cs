using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Describes the player's status
/// </summary>
public class PlayerStatus : InterObjStatus
{
	#region public variables
	/// <summary>
	/// The number of lives the player has
	/// </summary>
	public int Lives;

	[System.NonSerialized]
	public bool CrossingBridge = false;

	[System.NonSerialized]
	public string[] HotbarPrefabName = new string[5];

	public bool Underwater; // at surface is false
	#endregion

	#region public dictionnary
	/// <summary>
	/// Time at which each item being used was started, by prefab name
	/// </summary>
	public Dictionary<string, float> UsedItemCooldown = new Dictionary<string, float>(); //  [Item.PrefabName, UseTime]

	public Dictionary<string, float> AddedTimeCooldown = new Dictionary<string, float>();
	#endregion

	#region private variables
	private int _selectedHotbarIndex = 0;
	private InputController _inputController;
	private int _collectablePitchModifierIndex = 0;
	private float _pitchModifierTimer = 0;
	private bool _lastHotkeyPressStatus;
	private PlayerController _playerController;

    private bool _isItemUsed = false;
    private A2m.Server.ItemDescription _itemUsed;

	private bool _petInteractionKeyRequested = false;

	// Fields
	private const float PET_KEY_ON_SWITCH_DELAY = 3;
    private const float MELEE_AIRBORNE_MINIMUM_COOLDOWN = 1.9f;
    private string _msgPetSubscribe = "V_USE_SUBSCRIBE_ERROR";
	private string _msgPetEmptySlot = "V_USE_PET_EMPTYSLOT";
	private string _msgUseError = "V_USE_ERROR";
	private string _msgUseCooldown = "V_USE_COOLDOWN";
	private string _msgPlayerOutOfRange = "V_USE_OUTOFRANGE";
	private string _msgEmptySlot = "V_USE_EMPTYSLOT";
	private string _msgDeadError = "V_DEAD_ERROR";
	private string _msgCantuseInCities = "V_CANT_USE_IN_CITIES";
	private string _msgCanOnlyUseInCities = "V_CAN_ONLY_USE_IN_CITIES";
	private string _msgCantUseMember = "V_GUEST_PASS_MEMBER";
	private string _msgGuestPassUse = "V_GUEST_PASS_USE";
	private string _msgPetCantUseItem = "V_PET_CANT_USE_ITEM";
	private string _msgPetCantUseItemNoPetOnP = "V_PET_NO_PET_ON_P";
	private string _msgPetCantUseItemNoPet = "V_PET_CANT_USE_ITEM_NO_PET";
	private string _msgErrorOnPetActivation = "V_PET_CANT_ACTIVATE_PET";
	private string _msgPetCantUseItemFull = "V_PET_CANT_USE_ITEM_FULL";
	private string _msgCantUseInLevel = "V_CANT_USE_IN_LEVEL";

	private readonly float[] _collectablePitchModifierTable = { 1.0f, 1.122f, 1.26f };
	private float _petOnSwitchTimer = PET_KEY_ON_SWITCH_DELAY;

    private Dictionary<int, bool> _hotkeyIndexToMouseClick = new Dictionary<int, bool>();
	#endregion

	#region public methods
	/// <summary>
	/// Start
	/// </summary>
	public override void Start()
	{
		_inputController = GetComponent<InputController>();
		_playerController = GetComponent<PlayerController>();

		GameGlobals.LocalizationHandler.GetUIText(_msgUseError, out _msgUseError);
		GameGlobals.LocalizationHandler.GetUIText(_msgPetSubscribe, out _msgPetSubscribe);
		GameGlobals.LocalizationHandler.GetUIText(_msgPetEmptySlot, out _msgPetEmptySlot);
		GameGlobals.LocalizationHandler.GetUIText(_msgUseCooldown, out _msgUseCooldown);
		GameGlobals.LocalizationHandler.GetUIText(_msgPlayerOutOfRange, out _msgPlayerOutOfRange);
		GameGlobals.LocalizationHandler.GetUIText(_msgEmptySlot, out _msgEmptySlot);
		GameGlobals.LocalizationHandler.GetUIText(_msgDeadError, out _msgDeadError);
		GameGlobals.LocalizationHandler.GetUIText(_msgCantuseInCities, out _msgCantuseInCities);
		GameGlobals.LocalizationHandler.GetUIText(_msgCanOnlyUseInCities, out _msgCanOnlyUseInCities);
		GameGlobals.LocalizationHandler.GetUIText(_msgCantUseMember, out _msgCantUseMember);
		GameGlobals.LocalizationHandler.GetUIText(_msgGuestPassUse, out _msgGuestPassUse);
		GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItem, out _msgPetCantUseItem);
		GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItemNoPet, out _msgPetCantUseItemNoPet);
		GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItemNoPetOnP, out _msgPetCantUseItemNoPetOnP);
		GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItemFull, out _msgPetCantUseItemFull);
		GameGlobals.LocalizationHandler.GetUIText(_msgErrorOnPetActivation, out _msgErrorOnPetActivation);
		GameGlobals.LocalizationHandler.GetUIText(_msgCantUseInLevel, out _msgCantUseInLevel);

		base.Start();

		UseHealthBar = false;
        _hotkeyIndexToMouseClick.Add(0, false);
        _hotkeyIndexToMouseClick.Add(1, false);
        _hotkeyIndexToMouseClick.Add(2, false);
        _hotkeyIndexToMouseClick.Add(3, false);
        _hotkeyIndexToMouseClick.Add(4, false);
	}

	/// <summary>
	/// Awake is called when the script instance is being loaded.
	/// </summary>
	void Awake()
	{
		// GameFlow.PlayerStatus is set both on load and on enable, and cleared on disable. Code
		// that reads it must allow null while this component is disabled.
		GameFlow.PlayerStatus = this;
	}

	/// <summary>
	/// This function is called when the object becomes enabled and active.
	/// </summary>
	void OnEnable()
	{
		GameFlow.PlayerStatus = this;
	}

	/// <summary>
	/// This function is called when the behaviour becomes disabled () or inactive.
	/// </summary>
	void OnDisable()
	{
		GameFlow.PlayerStatus = null;
	}
	
	/// <summary>
	/// Return the ItemDescription of the item currently in use in the Hotbar
	/// </summary>
	public A2m.Server.ItemDescription GetItemInfoFromInventory()
	{
		// The selection is -1 after ItemUsed, which means nothing is selected. A -1 index must be
		// checked before it is used on the array.
		if (_selectedHotbarIndex != -1 && !string.IsNullOrEmpty(HotbarPrefabName[_selectedHotbarIndex]))
		{
			return GameFlow.InventoryManager.GetItemInfoFromInventory(HotbarPrefabName[_selectedHotbarIndex]);
		}
		return null;
	}

	/// <summary>
	/// Return the item currently selected in the hotbar
	/// </summary>
    public A2m.Server.ItemDescription GetUsedHotbarItemDescription()
    {
        // This comes from the server-side hotbar, not from HotbarPrefabName. The method returns
        // null whenever the two disagree on the prefab in the selected slot.
        if (_selectedHotbarIndex == -1)
        {
            return null;
        }
        A2m.Server.Item hotbarItem = GameGlobals.CharacterInfos.PlayerInfos.Character.Hotbar.getItem(_selectedHotbarIndex);
        A2m.Server.ItemDescription itemDescription = hotbarItem != null ? hotbarItem.ItemDescription : null;

        if (itemDescription != null)
        {
            if (HotbarPrefabName[_selectedHotbarIndex] == itemDescription.PrefabName)
            {
                return itemDescription;
            }
            else
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Use the hotbar item
    /// Return the activated item
    /// </summary>
    public A2m.Server.ItemDescription UseHotbarItem(bool isOnGround)
    {
        A2m.Server.ItemDescription itemDescription = null;

        string _hotbarPrefabName = string.Empty;
        // The index is captured before the server call. The item-used path sets the selection to
        // -1, and the server must still receive the slot that was pressed.
        int _oldSelectedHotbarIndex = _selectedHotbarIndex;

        if (_selectedHotbarIndex != -1 && !string.IsNullOrEmpty(HotbarPrefabName[_selectedHotbarIndex]))
        {
            itemDescription = GameFlow.InventoryManager.GetItemInfoFromInventory(HotbarPrefabName[_selectedHotbarIndex]);
            _hotbarPrefabName = HotbarPrefabName[_selectedHotbarIndex];

            // Only slots 0 to 3 consume an inventory count here. Slot 4 holds the pet and is not
            // decremented by a hotbar use.
            if (_selectedHotbarIndex <= 3)
            {
                //Update the inventory count
                GameFlow.InventoryManager.GetItemFromInventory(HotbarPrefabName[_selectedHotbarIndex]);
            }

            // Healing-type items of category _10 go to the party member selected in the party UI.
            // All other items target the local user.
            if (UsableOnSelectedMonkey())
            {
                GameGlobals.HotbarHandler.UseHotbarItem(_oldSelectedHotbarIndex, GameFlow.PartyManager.GetSelectedUserId(), transform.position.x, transform.position.y, transform.position.z);
            }
            else
            {
                GameGlobals.HotbarHandler.UseHotbarItem(_oldSelectedHotbarIndex, GameFlow.RoomManager.UserID, transform.position.x, transform.position.y, transform.position.z);
            }
        }

        // If ItemUsed was called since the last hotbar use (for example a guest pass confirmed
        // through a dialog), that item is returned once and cleared. In that case no cooldown is
        // recorded for the hotbar item.
        if (_itemUsed != null)
        {
            A2m.Server.ItemDescription oldItemUsed = _itemUsed;
            _itemUsed = null;
            return oldItemUsed;
        }
        else
        {
            if (itemDescription != null)
            {
                //Stupid segment of code to start the actionCD of ability-like items separately from the hotbar cooldown
                if (itemDescription.ItemNumber == 1 && itemDescription.InventoryCategoryID == A2m.Server.ItemFilterCategory._0)
                {
                    UsedItemCooldown.Remove(itemDescription.PrefabName); //Removing the itemToRemoveFromCD will force use of the hotbarCD
                }
                else
                {
                    if (_hotbarPrefabName != null)
                    {
                        //Mid-air use of Melee weapon : speed stack and animation risk
                        float additionnalCD = 0;
                        if (!isOnGround && itemDescription.CooldownTime < MELEE_AIRBORNE_MINIMUM_COOLDOWN)
                        {
                            // Melee items of these two action types used mid-air get their
                            // cooldown raised to the airborne minimum. Example: a 1.2 s cooldown
                            // used in the air gets 0.7 s added, so the total is 1.9 s.
                            if (itemDescription.ItemActionType == A2m.Server.ItemActionType._09 ||
                                itemDescription.ItemActionType == A2m.Server.ItemActionType._10)
                            {
                                //Extend the CD up to the airborne minimum
                                additionnalCD = MELEE_AIRBORNE_MINIMUM_COOLDOWN - itemDescription.CooldownTime;
                            }
                        }

                        // Every slot holding the same prefab shares one cooldown entry, keyed by
                        // prefab name. Using one copy puts all copies on cooldown.
                        for (int i = 0; i < HotbarPrefabName.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(HotbarPrefabName[i]) && HotbarPrefabName[i] == _hotbarPrefabName)
                            {
                                // The start time is pushed into the future by the extra amount.
                                // Remaining time then measures from that later start, and
                                // GetCooldownTime adds the same amount to the total so the HUD
                                // fraction stays consistent.
                                UsedItemCooldown[HotbarPrefabName[i]] = Time.time + additionnalCD;
                                AddedTimeCooldown[HotbarPrefabName[i]] = additionnalCD;
                            }
                        }
                    }
                }

            }
        }
        return itemDescription;
    }

	/// <summary>
	/// Use the pet's ability
	/// </summary>
	public void UsePetAbility()
	{
		// Slot 4 is the pet slot. Its prefab name keys the pet ability cooldown.
		UsedItemCooldown[HotbarPrefabName[4]] = Time.time;
	}

	/// <summary>
	/// Check if the currently equiped item can still be thrown
	/// </summary>
	/// <returns>True if the currently equiped item is valid and is throwable</returns>
    public bool IsUsingAValidThrowableItem()
    {
        A2m.Server.ItemDescription item = GetItemInfoFromInventory();

        return (item != null && (item.ItemActionType == A2m.Server.ItemActionType._01 || item.ItemActionType == A2m.Server.ItemActionType._09 || item.ItemActionType == A2m.Server.ItemActionType._10));
    }

	/// <summary>
	/// Check if the currently equiped item is usable on the selected monkey 
	/// (item can be used on any ground and health target)
	/// </summary>
	private bool UsableOnSelectedMonkey()
	{
        A2m.Server.ItemDescription item = GetItemInfoFromInventory();
        return (item != null && item.ItemActionType != A2m.Server.ItemActionType._01 && item.CategoryId == A2m.Server.ItemCategory._10
            && item.SubCategoryId != A2m.Server.ItemSubCategory._29);
	}

	/// <summary>
	/// Check if the currently equiped item can be used as a charge attack
	/// </summary>
    public bool IsUsingAValidChargeAttackItem()
    {
        A2m.Server.ItemDescription item = GetItemInfoFromInventory();
        return (item != null && item.ItemActionType == A2m.Server.ItemActionType._11);
    }

    /// <summary>
    /// Check if the currently equiped item area of effect (push away enemy mostly)
    /// </summary>
    public bool IsUsingAValidDamageZoneItem()
    {
        A2m.Server.ItemDescription item = GetItemInfoFromInventory();
        return (item != null && item.ItemActionType == A2m.Server.ItemActionType._14);
    }

	/// <summary>
	/// Check if the passed item is a pet item
	/// </summary>
    private bool IsPetItem(A2m.Server.ItemDescription itemDescription)
    {
        return (itemDescription != null && itemDescription.ItemActionType == A2m.Server.ItemActionType._13);
    }

	/// <summary>
	/// Check if the passed item is an special ability for the pet
	/// </summary>
    private bool IsPetUseItem(A2m.Server.ItemDescription itemDescription)
    {
        return (itemDescription != null && itemDescription.ItemActionType == A2m.Server.ItemActionType._15);
    }

    private bool IsGuestPassItem(A2m.Server.ItemDescription itemDescription)
    {
        return (itemDescription != null && itemDescription.SubCategoryId == A2m.Server.ItemSubCategory._48);
    }

	/// <summary>
	/// Remove a prefab name from the list of equiped items
	/// </summary>
	/// <param name="prefabName"> The prefab name </param>
	public void RemoveEquipedItem(string prefabName)
	{
		for (int i = 0; i < HotbarPrefabName.Length; i++)
		{
			if (!string.IsNullOrEmpty(HotbarPrefabName[i]) &&
				HotbarPrefabName[i].ToLower() == prefabName.ToLower())
			{
				HotbarPrefabName[i] = string.Empty;
				GameGlobals.HotbarHandler.RemoveHotbarItem(i);
			}
		}
	}

	/// <summary>
	/// Check if an item is equiped by the player
	/// </summary>
	/// <param name="prefabName">prefab name of the item</param>
	/// <returns>true if the player has this item</returns>
	public bool IsItemEquiped(string prefabName)
	{
		foreach (string s in HotbarPrefabName)
		{
			if (!string.IsNullOrEmpty(s) &&
				s.ToLower() == prefabName.ToLower())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// UnEquip an item from the player
	/// </summary>
	/// <param name="prefabName">Prefab name of the item</param>
	/// <returns>true if the item was equiped</returns>
	public bool UnEquipItem(string prefabName)
	{
		foreach (string s in HotbarPrefabName)
		{
			if (!string.IsNullOrEmpty(s) &&
				s.ToLower() == prefabName.ToLower())
			{
				return true;
			}
		}
		return false; // item is not equiped
	}

	/// <summary>
	/// Get the number of items in the inventory.
	/// </summary>
	public int GetNbItemsInInventory()
	{
		// The slot content is not checked for empty here. An empty slot is passed straight to the
		// inventory lookup.
		if (_selectedHotbarIndex == -1)
		{
			return 0;
		}
		return GameFlow.InventoryManager.GetItemCountFromInventory(HotbarPrefabName[_selectedHotbarIndex]);
	}

	/// <summary>
	/// Update
	/// </summary>
	void Update()
	{
		IsHotkeyPressed(true);
		UpdatePetMode();
		UpdatePetActionDisplay();
		UpdateCollectablePitch();
	}

	/// <summary>
	/// Update the collectable pitch.
	/// </summary>
	private void UpdateCollectablePitch()
	{
		if (_collectablePitchModifierIndex > 0)
		{
			_pitchModifierTimer += Time.deltaTime;
			if (_pitchModifierTimer > 0.5f)
			{
				--_collectablePitchModifierIndex;
				_collectablePitchModifierIndex = System.Math.Max(0, _collectablePitchModifierIndex);
				_pitchModifierTimer = 0;
			}
		}
	}

	/// <summary>
	/// Return true if item used not by hotkey
	/// </summary>
	public bool IsItemUsedNotByHotkey()
	{
		if (_isItemUsed)
		{
			_isItemUsed = false;
			return true;
		}
		return false;
	}

    /// <summary>
    /// Only slots 0 to 4 are registered in Start. Other indices are ignored here and read back as
    /// not clicked.
    /// </summary>
    public void RegisterMouseClickHotkeyEvent(int hotkeyIndex, bool isClicked)
    {
        if (_hotkeyIndexToMouseClick.ContainsKey(hotkeyIndex))
        {
            _hotkeyIndexToMouseClick[hotkeyIndex] = isClicked;
        }
    }

    public bool IsMouseClickOnHotkey(int hotkeyIndex)
    {
        if (_hotkeyIndexToMouseClick.ContainsKey(hotkeyIndex))
        {
            return _hotkeyIndexToMouseClick[hotkeyIndex];
        }
        else
        {
            return false;
        }
    }

	/// <summary>
	/// Returns true if at least one hotkey is pressed
	/// </summary>
	public bool IsHotkeyPressed(bool useOnPressed)
	{
		// The list index matches the hotbar slot index: Ability01 is slot 0 and Ability05 is slot
		// 4 (the pet).
		string[] keys = { "Ability01", "Ability02", "Ability03", "Ability04", "Ability05" };

		//player state is null when getting loading screen
		if (_playerController != null &&
			_playerController.GetSM() != null && _playerController.GetSM().GetCurrentState() != null)
		{
			// Hotkeys are ignored entirely in mini-games, and the press status is reset so that no
			// stale press carries over.
			if (GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName) != null && GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName).IsAMiniGame())
			{
				_lastHotkeyPressStatus = false;
				return false;
			}
			System.Type stateType = _playerController.GetSM().GetCurrentState().GetType();
            // Items cannot be used while the player is on a grappling hook or inside a launcher.
            // In those states the method falls through and returns false.
            if (stateType != typeof(StateGrapplingHook)&& stateType != typeof(StateInLauncher))
			{
				for (int i = 0; i < keys.Length; i++)
				{
					if (_inputController.HasBeenPressed(keys[i]) || IsMouseClickOnHotkey(i))
					{
						if (GameFlow.PlayerStatus.Dead())
						{
							GameFlow.HUDWindow.PopupMessage(_msgDeadError);
						}
						else if (string.IsNullOrEmpty(HotbarPrefabName[i]))
						{
							if (useOnPressed && GameFlow.HUDWindow.GetUIHotKey(i).BackGroundLabel.GetDisplay())
							{	//Pet Item is only available when subscribe check already done on (useOnPressed)
								if (i == 4)
								{
									// An empty pet slot means the player is either not subscribed
									// or has no pet set.
									GameFlow.HUDWindow.PopupMessage(!GameFlow.Subscribe ? _msgPetSubscribe : _msgPetCantUseItemNoPetOnP);
								}
								else
								{
									GameFlow.HUDWindow.PopupMessage(_msgEmptySlot);
								}
							}
						}
						else
						{
							A2m.Server.ItemDescription item = GameGlobals.ItemHandler.GetItemFromPrefabName(HotbarPrefabName[i]);

							if (GetRemainingCooldownTime(i) > 0.0f)
							{
								// No popup is shown on the frame the cooldown started, since a
								// value equal to Time.time means it started this frame. Items with
								// a cooldown of 0.7 s or less never show the cooldown message
								// either.
								if (UsedItemCooldown.ContainsKey(HotbarPrefabName[i]) && UsedItemCooldown[HotbarPrefabName[i]] != Time.time
									&& item != null && item.CooldownTime > 0.7f) //Remove popup for "native" weapons 
								{
									GameFlow.HUDWindow.PopupMessage(_msgUseCooldown);
								}
							}
							else if (IsItemAvailable(item) && isItemTargetingWeapon(item))
							{
								if (useOnPressed)
								{
									// For targeting weapons, a press toggles target tracking
									// instead of using the item.
									GameFlow.HUDWindow.TargetTracking = !GameFlow.HUDWindow.TargetTracking;
									GameFlow.HUDWindow.TargetAcquired = false;
									if (GameFlow.HUDWindow.Targetee != null)
									{
										GameFlow.HUDWindow.Targetee.SetColor(new Color(1f, 1f, 1f));
									}
								}
								// Targeting weapon has no special UI especial key (only grayed when not in a level)
								if (GameFlow.HUDWindow.HotKeysBlocked == false)
								{
								    GameFlow.HUDWindow.HotKeySwapKeyIndex = i;
								    GameFlow.HUDWindow.HotKeySwapKeyItem = item;
							    }
								
								// The targeting slot becomes the selected slot only on a polling
								// call with tracking on. A press by itself only toggles tracking.
								if ((!useOnPressed) && GameFlow.HUDWindow.TargetTracking)
								{
									_selectedHotbarIndex = i;
								}
							}
							//Normal or Special Ability
							else
							{
								// The argument is true only on the first frame of a press, because
								// _lastHotkeyPressStatus is still false then. Special abilities
								// report the press as unhandled.
								if (GameFlow.HUDWindow.GetUIHotKey(i).isSpecialAbility(!_lastHotkeyPressStatus))
								{
									_lastHotkeyPressStatus = true;
									return false;
								}
								// While tracking is on, a normal item press only cancels
								// targeting.
								if (GameFlow.HUDWindow.TargetTracking)
								{
									GameFlow.HUDWindow.ClearTargeting();
									_lastHotkeyPressStatus = true;
									return false;
								}
								// check if it is in inventory
								if (GameFlow.InventoryManager.GetItemFromInventory(HotbarPrefabName[i]) == null)
								{
									Debug.LogWarning("Trying to use an hotkey item that is not in the inventory");
									continue;
								}

								// The selection is set before the checks below, so the checks that
								// read the current item (UsableOnSelectedMonkey and the throwable
								// and charge tests) see this slot.
								_selectedHotbarIndex = i;

								// A healing item aimed at a party member who is out of range is
								// refused with a popup.
								if (GameFlow.PartyManager != null && !GameFlow.PartyManager.IsPlayerSelectedValid() && UsableOnSelectedMonkey())
								{
									GameFlow.HUDWindow.PopupMessage(_msgPlayerOutOfRange);
									return _lastHotkeyPressStatus;
								}
								if (item != null && !IsItemAvailable(item))
								{
									if(GameGlobals.NonTrailWeapons.Contains(item.ItemId))
									{
										GameFlow.HUDWindow.PopupMessage(_msgCanOnlyUseInCities);
									}
									else
									{
										GameFlow.HUDWindow.PopupMessage(_msgCantuseInCities);
									}
									continue;
								}

								if (IsPetItem(item))
								{
									// Pet items are allowed when the player is idle. They are also
									// allowed when swimming or climbing, unless the player is on a
									// switch or the pet is in a co-op switch or co-op jump state.
									if ((stateType != typeof(StateIdle)) &&
										((stateType != typeof(StateSwim)) || 
											(!_playerController.IsOnSwitch && 
											 GameFlow.Pet != null && 
											 (GameFlow.Pet.StateMachine.GetCurrentState().GetType() != typeof(PetStateCoopSwitch)) && 
											 (GameFlow.Pet.StateMachine.GetCurrentState().GetType() != typeof(PetStateCoopJump)))) && 
										((stateType != typeof(StateClimb)) || 
											(!_playerController.IsOnSwitch && 
											  GameFlow.Pet != null && 
											  (GameFlow.Pet.StateMachine.GetCurrentState().GetType() != typeof(PetStateCoopSwitch)) && 
											  (GameFlow.Pet.StateMachine.GetCurrentState().GetType() != typeof(PetStateCoopJump)))))
									{
										GameFlow.HUDWindow.PopupMessage(_msgUseError);
										continue;
									}
								}
								else
								{
									if (IsGuestPassItem(item))
									{
										if (GameFlow.Subscribe)
										{
											GameFlow.HUDWindow.PopupMessage(_msgCantUseMember);
											continue;
										}
										else
										{
											// A guest pass is only used after confirmation. The
											// answer arrives in OnConfirmation, and the guard
											// prevents opening a second dialog.
											if (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.ConfirmationMsg))
											{
												GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.GuestPassUse, this.gameObject, _msgGuestPassUse, null, item);
											}
											continue;
										}
									}
									else if (stateType == typeof(StateClimb) || stateType == typeof(StateHold))
									{
										GameFlow.HUDWindow.PopupMessage(_msgUseError);
										continue;
									}
									else if (stateType != typeof(StateUse) &&
										stateType != typeof(StateIdle) &&
										stateType != typeof(StateWalk) &&
										stateType != typeof(StateSwim) &&
										!IsUsingAValidThrowableItem() &&
										!IsUsingAValidChargeAttackItem() &&
										!IsUsingAValidDamageZoneItem())
									{
										GameFlow.HUDWindow.PopupMessage(_msgUseError);
										continue;
									}

									if (IsPetUseItem(item))
									{
										if (string.IsNullOrEmpty(HotbarPrefabName[4]) ||
											GameFlow.Pet == null)
										{
											GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItemNoPet);
											continue;
										}

										if (GameFlow.Pet.StateMachine.GetCurrentState().GetType() != typeof(PetStateIdle))
										{
											GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItem);
											continue;
										}

										// A pet ability item is refused when the pet's energy is
										// already at its maximum.
										if (GameGlobals.CharacterInfos.PetProfile.getEnergy() >= GameGlobals.CharacterInfos.PetMaximumEnergy)
										{
											GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItemFull);
											continue;
										}
									}

									if (isItemTargetingWeapon(item))
									{
										if (useOnPressed)
										{
											GameFlow.HUDWindow.TargetTracking = !GameFlow.HUDWindow.TargetTracking;
											GameFlow.HUDWindow.TargetAcquired = false;
										}
										continue;
									}
								}

								// Returns true on the first slot that passes every check. Later
								// slots are not looked at in this frame.
								_lastHotkeyPressStatus = true;

								return _lastHotkeyPressStatus;
							}
						}
					}
				}
			}
		}

		_lastHotkeyPressStatus = false;
		return _lastHotkeyPressStatus;
	}

	/// <summary>
	/// Call when an item is picked up
	/// </summary>
	/// <returns>
	/// The pitch to play
	/// </returns>
	public float ItemPickedUp()
	{
		// The pitch rises with each quick pickup: 1.0, then 1.122, then 1.26, and it stays capped
		// at 1.26. UpdateCollectablePitch steps it back down one level every 0.5 s without a
		// pickup.
		float pitch = _collectablePitchModifierTable[_collectablePitchModifierIndex];
		_pitchModifierTimer = 0;
		++_collectablePitchModifierIndex;
		_collectablePitchModifierIndex = System.Math.Min(_collectablePitchModifierIndex, _collectablePitchModifierTable.Length - 1);
		return pitch;
	}

	/// <summary>
	/// Return true if the selected hotbar item is the given ability
	/// </summary>
	/// <param name="abilityName"> The ability </param>
	public bool IsAbilityUsed(string abilityName)
	{
		//if there is no item return false
		if (_selectedHotbarIndex == -1 || string.IsNullOrEmpty(HotbarPrefabName[_selectedHotbarIndex]))
		{
			return false;
		}

		//check the name of the item currently in the hotbar
		return (HotbarPrefabName[_selectedHotbarIndex].Contains(abilityName));
	}

	/// <summary>
	/// Returns the remaining cooldown time in seconds 
	/// </summary>
	public float GetRemainingCooldownTime(int index)
	{
		// float.MaxValue is a sentinel meaning "use the item's own cooldown time".
		return GetRemainingCooldownTime(index, float.MaxValue);
	}

	/// <summary>
	/// Returns the remaining cooldown time in seconds 
	/// </summary>
	public float GetRemainingCooldownTime(int index, float itemCooldown)
	{
		if (!string.IsNullOrEmpty(HotbarPrefabName[index]) && UsedItemCooldown.ContainsKey(HotbarPrefabName[index]))
		{
			A2m.Server.Item item = GameGlobals.CharacterInfos.PlayerInfos.Character.Hotbar.getItem(index);
			// If the slot's server item no longer matches the local prefab, the slot counts as off
			// cooldown.
			if (item != null && item.ItemDescription.PrefabName == HotbarPrefabName[index])
			{
				// Example: a cooldown of 3 s started at a time of 10 s and read at 11.5 s leaves
				// 1.5 s. The result is clamped so it never goes below 0.
				float cooldown = itemCooldown == float.MaxValue ? item.ItemDescription.CooldownTime : itemCooldown;
				
				float remainingCooldownTime = cooldown - (Time.time - UsedItemCooldown[HotbarPrefabName[index]]);
				if (remainingCooldownTime < 0)
				{
					remainingCooldownTime = 0;
				}
				return remainingCooldownTime;
			}
		}
		return 0;
	}

	/// <summary>
	/// Gets the cooldown time in seconds .
	/// </summary>
	/// <param name='index'>
	/// HotbarIndex
	/// </param>
	public float GetCooldownTime(int index)
	{
		if (!string.IsNullOrEmpty(HotbarPrefabName[index]) && UsedItemCooldown.ContainsKey(HotbarPrefabName[index]))
		{
			A2m.Server.Item item = GameGlobals.CharacterInfos.PlayerInfos.Character.Hotbar.getItem(index);
			if (item != null)
			{
				float cd = item.ItemDescription.CooldownTime;
				if (AddedTimeCooldown.ContainsKey(HotbarPrefabName[index]))
				{
					cd += AddedTimeCooldown[HotbarPrefabName[index]];
				}
				return cd;
			}
		}
		return 0;
	}

	/// <summary>
	/// Set the last Item description of the last item used
	/// </summary>
	public void ItemUsed(A2m.Server.ItemDescription itemUsed)
	{
		_isItemUsed = true;
		_itemUsed = itemUsed;
		_selectedHotbarIndex = -1;
	}

	/// <summary>
	/// Get item index in the hotbar.
	/// </summary>
	public int GetItemIndex(string prefabName)
	{
		// If the prefab appears in several slots, the last matching index is returned. Matching is
		// case-insensitive.
		int index = -1;
		for (int i = 0; i < HotbarPrefabName.Length; i++)
		{
			if (!string.IsNullOrEmpty(HotbarPrefabName[i]) &&
				HotbarPrefabName[i].ToLower() == prefabName.ToLower())
			{
				index = i;
			}
		}
		return index;
	}

	/// <summary>
	/// Check if the item is available, depending on trail / town
	/// </summary>
	public bool IsItemAvailable(A2m.Server.ItemDescription item)
	{
		if (IsInATrail())
		{
			return isItemUsableInTrail(item);
		}
		else
		{
			//We are in a town, so check the availability in town.
			return isItemUsableInTown(item);
		}
	}

	/// <summary>
	/// Returns true if info level is null (TOW, GVS, PRT), inValid or a ATrail 
	/// </summary>
	public static bool IsInATrail()
	{
		// A missing or invalid level counts as a trail, so items are then checked against the
		// trail rules.
		return (GameFlow.InfoLevel == null || !GameFlow.InfoLevel.IsValid() || GameFlow.InfoLevel.IsATrailLevel());
	}

	/// <summary>
	/// Check if the player is in a social area
	/// </summary>
	public static bool IsInASocialArea()
	{
		return !IsInATrail();
	}

	#endregion

	#region private methods
	private bool isItemTargetingWeapon(A2m.Server.ItemDescription item)
	{
		if (item == null)
			return false;
		return GameGlobals.TargetWeapons.Contains(item.ItemId);
	}

	private bool isItemUsableInTrail(A2m.Server.ItemDescription item)
	{
		if (item == null)
		{
			return true;
		}
		// In a trail, every item is usable except those on the non-trail list. A null item always
		// passes.
		return !GameGlobals.NonTrailWeapons.Contains(item.ItemId);
	}

	private bool isItemUsableInTown(A2m.Server.ItemDescription item)
	{
		if (item == null)
		{
			return true;
		}

		//Show link and Guest Pass always available 
		if (item.SubCategoryId == A2m.Server.ItemSubCategory._48)
		{
			return true;
		}

		//Weapon Check
		if (item.InventoryCategoryID == A2m.Server.ItemFilterCategory._1)
		{
			//If the weapons is not available, show error message.
			if (!GameGlobals.WeaponsAvailableInSocialAreas || !GameGlobals.SocialWeapons.Contains(item.ItemId))
			{
				return false;
			}
		}

		//Ability Check
		if (item.InventoryCategoryID == A2m.Server.ItemFilterCategory._0)
		{
			// In social areas, abilities with action type _02 or _10 are refused.
			if (item.ItemActionType == A2m.Server.ItemActionType._02 || item.ItemActionType == A2m.Server.ItemActionType._10)
			{
				return false;
			}
		}

		return true;
	}

	private void UpdatePetMode()
	{
		if (_inputController.HasBeenPressed("Ability06"))
		{
			if (GameFlow.Pet != null && !string.IsNullOrEmpty(HotbarPrefabName[4]))
			{
				if (GameFlow.PlayerStatus.Dead())
				{
					GameFlow.HUDWindow.PopupMessage(_msgDeadError);
				}
				else
				{
					A2m.Server.ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(GameFlow.Pet.ItemId);
					// Pet mode can only be toggled in trail levels that are not mini-games.
					if (item != null && IsInATrail() && (GameFlow.InfoLevel == null || !GameFlow.InfoLevel.IsAMiniGame()))
					{
						GameGlobals.PetHandler.RequestPetModeToggle();
					}
					else if (item == null)
					{
						GameFlow.HUDWindow.PopupMessage(_msgPetEmptySlot);
					}
					else if (!IsInATrail())
					{
						GameFlow.HUDWindow.PopupMessage(_msgErrorOnPetActivation);
					}
				}
			}
			else if (GameFlow.HUDWindow.GetUIHotKey(4).Display)
			{
				GameFlow.HUDWindow.PopupMessage(!GameFlow.Subscribe ? _msgPetSubscribe : _msgPetEmptySlot);
			}
		}
	}

	/// <summary>
	/// Update the interaction key display for selecting pet modes,
	/// which happens when the player is on a switch
	/// </summary>
	private void UpdatePetActionDisplay()
	{
		if ((GameFlow.Pet != null) && (GameFlow.Pet.StateMachine != null) && (_playerController != null) && _playerController.IsOnSwitch &&
			(GameFlow.Pet.StateMachine.GetCurrentState().GetType() == typeof(PetStateIdle)))
		{
			// The interaction key appears only after the player has stayed 3 s on a switch with an
			// idle pet. Leaving the switch resets the timer and hides the key if it was shown.
			if (_petOnSwitchTimer > 0)
			{
				_petOnSwitchTimer -= Time.deltaTime;
				if (_petOnSwitchTimer <= 0)
				{
					_petInteractionKeyRequested = true;
					GameFlow.HUDWindow.InteractionKey.DisplayKey(
						true, this, KeyCode.P, GameFlow.Slave.transform, CompanionTriggerController.KEY_SLAVE_OFFSET);
				}
			}
		}
		else
		{
			_petOnSwitchTimer = PET_KEY_ON_SWITCH_DELAY;
			if (_petInteractionKeyRequested)
			{
				_petInteractionKeyRequested = false;
				GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
			}
		}
	}

	private void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.GuestPassUse)
		{
			A2m.Server.ItemDescription item = answer.ConfirmationData as A2m.Server.ItemDescription;
			if (answer.IsAccepted && item != null)
			{
				// The count is rechecked because the item may have been used up while the dialog
				// was open.
				int inventoryItemCount = GameFlow.InventoryManager.GetItemCountFromInventory(item.PrefabName);
				if (inventoryItemCount > 0)
				{
					GameGlobals.InventoryHandlerInfo.UseItem(item);
					GameFlow.PlayerStatus.ItemUsed(item);
				}
				else
				{
					GameFlow.HUDWindow.PopupMessage(_msgEmptySlot);
				}
			}
		}
		else
		{
			Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
			return;
		}

		// Unhandled types return early and leave their own window open. Only the guest pass window
		// is closed here.
		GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
	}

	public void TeleportTo(Vector3 pos)
	{
		gameObject.transform.position = pos;
		// A z position of 15 or more is the back plane. The plane switch, the HUD planes and the
		// colliders are updated only when the plane changes.
		bool onBackPlane = (pos.z >= 15);
		if (onBackPlane != IsOnBackPlane())
		{
			OnBackPlane = onBackPlane;

			GameFlow.HUDWindow.InGameUIPlane1.SetDisplay(onBackPlane);
			GameFlow.HUDWindow.InGameUIPlane0.SetDisplay(!onBackPlane);
			GameFlow.FireChangePlane(onBackPlane ? 1 : 0);

			GameFlow.SceneBuilder.OnChangePlaneActivateColliders(onBackPlane);
		}
	}

	public bool IsUsedItemWaitingForCooldown(A2m.Server.ItemDescription itemDescription, float cooldownDuration, bool removeIfExpired = true)
	{
		string itemId = itemDescription.PrefabName;
		if (!UsedItemCooldown.ContainsKey(itemId))
		{
			return false;
		}
		if (Time.time - UsedItemCooldown[itemId] < cooldownDuration)
		{
			return true;
		}
		// By default an expired entry is removed on read, so later checks fail fast at
		// ContainsKey.
		if (removeIfExpired)
		{
			RemoveUsedItemCooldown(itemDescription);
		}
		return false;
	}
	
	public void StartUsedItemCooldown(A2m.Server.ItemDescription itemDescription)
	{
		UsedItemCooldown[itemDescription.PrefabName] = Time.time;
	}
	
	public void RemoveUsedItemCooldown(A2m.Server.ItemDescription itemDescription)
	{
		UsedItemCooldown.Remove(itemDescription.PrefabName);
	}
	#endregion
}
