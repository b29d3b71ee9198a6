using System;
using A2m.Common;
using A2m.Server;
using UnityEngine;

/// <summary>
/// UI of one specific pet hotkey
/// </summary>
[AddComponentMenu("UI/HUD/Windows/Others/UIPetHotkey")]
public class UIPetHotkey : UIHotkey
{
    #region Class Members

    public const int KEY_INDEX_VALUE = 4;           // Quickslot keyboard key index corresponding of the pet
    private const float TIME_BEFORE_PET_ABILITY_AFTER_SPAWN = 5.0f; // Time in second after a pet spawn on map before using its ability
    private const float ROTATION_ANGLE_PER_SECOND = 15; //the angle of rotation of the pictogram when the ability is activated
    
    public Texture2D PremiumIcon;                   // Icon used when pet is not owned by player
    public GameObject UILoadingObject;
    public UILabel ActivationGlowIcon;

    private bool           _isLocked;               // TRUE if the player has a pet but must be a subscriber
    private UILabel        _uiAbilityHotKeyIconActive;  //the pictogram showed when the ability is active
    private float          _currentRotationAngle;


    private string _msgPetCantUseItem = "V_PET_CANT_USE_ITEM";                          // Message "the pet is already busy"
    private string _msgPetCantUseItemNoPet = "V_PET_CANT_USE_ITEM_NO_PET";              // Message "the player has no pet at all"
    private string _msgPetCantUseItemFull = "V_PET_CANT_USE_ITEM_FULL";                 // Message "you can't feed your pet anymore"

    #endregion

    #region Public Properties

    public bool IsLocked
    {
        get { return _isLocked; }
    }

    #endregion

    #region MonoBehaviour Functions

    /// <summary>
    /// Mandatory Unity function that gets the element to manage, etc...
    /// </summary>
    protected override void Start()
    {
        base.Start();

        //Ensure being always up to date with the message of subscription status
        GameFlow.SubscribeStatusUpdated += SubscribeStatusUpdated;
        SubscribeStatusUpdated(GameFlow.Subscribe);
        
        GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItem, out _msgPetCantUseItem);
        GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItemNoPet, out _msgPetCantUseItemNoPet);
        GameGlobals.LocalizationHandler.GetUIText(_msgPetCantUseItemFull, out _msgPetCantUseItemFull);
        
        _uiAbilityHotKeyIconActive = this.transform.parent.FindChild("AbilityHotKeyIconActive").GetComponent<UILabel>();
    }

    /// <summary>
    /// Initialize the Unity element in newbzone
    /// </summary>
    /// <param name="onLoadLevel">TRUE if we are in a regular map, FALSE if we are in home</param>
    public override void SetNewbZoneDisplay(bool onLoadLevel)
    {
        base.SetNewbZoneDisplay(onLoadLevel);

        SubscribeStatusUpdated(GameFlow.Subscribe);
    }

    #endregion

    #region UIHotkey Overriden Functions

   protected override void UpdateAvailableFlag(ItemDescription item)
    {
        UpdateHotkeyFlag();
        
    }

    public bool UpdateHotkeyFlag()
    {
        // Stays false unless the player is in a trail outside a mini game, where the character's
        // PetAutonomous flag decides it.
        bool  isAutonomous = false;
        Color canUseColor  = Color.white;
        Texture2D icon = null;
        
        // With no hotbar item the icon stays null and the slot is drawn white with no pet icon.
        if(_hotbarItem != null)
        {
             bool isInTrail = PlayerStatus.IsInATrail();
	         // Outside a trail, or inside a mini game, the slot is drawn gray and autonomy is
	         // forced off.
	         if(GameFlow.PlayerStatus != null && isInTrail && (GameFlow.InfoLevel == null || !GameFlow.InfoLevel.IsAMiniGame()))
	         {
		         isAutonomous = GameGlobals.CharacterInfos.PlayerInfos.Character.PetAutonomous;
		         canUseColor  = Color.white;

	         }
	         else
	         {
		         canUseColor = Color.gray;
	         }
	         
	         string itemIconName = _hotbarItem.ItemDescription.PrefabName;
	         icon = GameFlow.IconBankManager.GetItemIcon(itemIconName);
        }

               
        LabelCount.SetColor(canUseColor);
        IconLabel.SetColor(canUseColor);
        
        // The icon moves between the normal label and the active pictogram, so only one of them
        // shows it at a time.
        IconLabel.Style.normal.background = (isAutonomous)?null:icon;
        _uiAbilityHotKeyIconActive.Style.normal.background = (isAutonomous)?icon:null;
        ActivationGlowIcon.SetDisplay(isAutonomous);
        // Resets the pictogram rotation so each change of state starts from an upright icon.
        _currentRotationAngle = 0.0f;
        BackGroundLabel.SetColor(canUseColor);
        
        // The pet's mode is pushed on every refresh; with no spawned pet only the UI changes.
        if(GameFlow.Pet != null)
        {
            GameFlow.Pet.PetMode(isAutonomous);
        }
        
        return (isAutonomous);
    }

    /// <summary>
    /// Uses the pet ability (skill / action). Defines the ability on server, if available.
    /// </summary>
    /// <param name="cooldown">Cooldown of the ability</param>
    public void UsePetAbility(float cooldown)
    { 
        // Stored before the server call so UpdateCooldown divides by this duration when it draws
        // the bar.
        _cooldownDuration = cooldown;
        GameFlow.PlayerStatus.UsePetAbility();
    }

    /// <summary>
    /// Sets the hotbar item for the hotkey.
    /// </summary>
    /// <param name="hotbarItem">The hotbar item</param>
    protected override void SetItemInHotbar(Item hotbarItem)
    {
        // An item id of 0 counts as an empty slot and leaves the current display untouched.
        if (hotbarItem != null && hotbarItem.ItemId != 0)
        {
            // Set current item name
            SetObjectBonus(hotbarItem.ItemDescription);

            // Set object associated to it
            SetObjectInSlot(hotbarItem.ItemDescription);

            // Initiate the newbzone effect
            SetNewbZoneDisplay(true);
        }
    }

    /// <summary>
    /// Updates the cooldown bar for skill / item usage. Do not confuse with the character cooldown for blink.
    /// </summary>
    protected override void UpdateCooldown()
    {
        if (UICooldown != null && GameFlow.PlayerStatus != null)
        {
            float remainingTime = GameFlow.PlayerStatus.GetRemainingCooldownTime(HotkeyIndex, _cooldownDuration);
            // Zero remaining time means no active cooldown; any other value keeps the bar visible.
            if(remainingTime != 0f)
            {
                if (!UICooldown.GetDisplay())
                    UICooldown.SetDisplay(true);
                
                //Mathf.Ceil because the progression of the cooldown should be rounded to avoid decimal. 
                //We don't need precise decimal evolution of the graphical item, just the graphical change dput.  
                float currentValue = Mathf.Ceil((1f - (remainingTime / _cooldownDuration)) * _uiCooldownLabel.RenderWindow.WindowParams.height);
                
                // The label shifts up by the amount its container shifts down, so the label stays
                // in place on screen while the container moves.
                _uiCooldownLabel.RenderWindow.WindowParams.y = -currentValue;
                UICooldown.RenderWindow.WindowParams.y = (_statingCDContainerYPos + currentValue);
            }
            else if (UICooldown.GetDisplay())
            {
                UICooldown.SetDisplay(false);
                // Puts the label back at its resting offset so the next cooldown starts from the
                // top.
                _uiCooldownLabel.RenderWindow.WindowParams.y = 0f;
            }
        }

    }

    /// <summary>
    /// The lock applies only when the button is shown, a non-subscriber, and the player has no NC
    /// pets; subscribers are never locked.
    /// </summary>
    public void SubscribeStatusUpdated(bool subscribed)
    {
        _isLocked = false;
        if (_hotkeyButton.GetDisplay()) // Display only when not in newb zone !
        {
            _isLocked = !subscribed;
            if (_isLocked)
            {
                _isLocked = !GameFlow.InventoryManager.CheckIfPlayerHasNCPets();
            }
        }
    }

    #endregion

    public override void OnEquipItemOnDrop(string prefabName)
    {
        base.OnEquipItemOnDrop(prefabName);
    }

    #region Nomad Callback Function

    /// <summary>
    /// Nomad function fired up when an object has been dropped on this very hotkey
    /// </summary>
    /// <param name="prefabName">Name of the prefab</param>
    public override void OnDropObject(string prefabName)
    {
        base.OnDropObject(prefabName);
    }

    /// <summary>
    /// Nomad function fired up when an object has been dropped on this very hotkey
    /// </summary>
    /// <param name="itemDescription">Description of the item</param>
    /// <param name="swapItems">TRUE if items should be swapped between inventory and quickslot</param>
    public override void OnDropObject(ItemDescription itemDescription, bool swapItems)
    {
        if (itemDescription != null)
        {
            // PREMIUM MEMBER QUICKSLOT
            if (itemDescription.CategoryId == ItemCategory.Premium)
            {
                // item is purchasable with gold OR gems
                // is user premium or user buys item instantly with gems
                if ((itemDescription.Currency == CurrencyType.Gold && !itemDescription.MemberOnly) ||
                    (GameFlow.Subscribe || itemDescription.Currency == CurrencyType.Gems))
                {
                    DropObject(itemDescription, false);
                }
                else
                {
                    GameFlow.HUDWindow.PlayUISound("OnBuyError");
                }
            }
            else
            //PET FOOD
            if (itemDescription.CategoryId == ItemCategory.Food && itemDescription.SubCategoryId == ItemSubCategory.PET)
            {
                #region PET FEEDING
                // Checks run in order: no pet, then pet not idle, then energy full. Only the first
                // failing check shows its message.
                if (GameFlow.Pet == null)
                {
                    //inform : "no pet today"
                    GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItemNoPet);

                }
                else if (GameFlow.Pet.StateMachine.GetCurrentState().GetType() != typeof(PetStateIdle))
                {
                    //inform : "busy"
                    GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItem);

                }
                else if (GameGlobals.CharacterInfos.PetProfile.getEnergy() >= GameGlobals.CharacterInfos.PetMaximumEnergy)
                {
                    //inform: "full"
                    GameFlow.HUDWindow.PopupMessage(_msgPetCantUseItemFull);

                }
                else
                {
                    //do it.
                    GameGlobals.InventoryHandlerInfo.UseItem(itemDescription);
                    // Uses the item, records it on the player status, then closes the inventory
                    // window.
                    GameFlow.PlayerStatus.ItemUsed(itemDescription);
                    GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Inventory);
                }
                #endregion
            }
        }
    }

    /// <summary>
    /// Sets the object in slot.
    /// </summary>
    /// <param name="item">The item</param>
    protected override void SetObjectInSlot(ItemDescription item)
    {
        // Read before the base call because the base call may overwrite the hotbar entry.
        string lastObjectUsedInSlot = GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex];
        base.SetObjectInSlot(item);

        // Only a different prefab delays the ability by the spawn wait; dropping the same pet
        // again keeps the current cooldown.
        if (item != null && item.PrefabName != lastObjectUsedInSlot && GameFlow.PlayerStatus != null)
        {
                UsePetAbility(TIME_BEFORE_PET_ABILITY_AFTER_SPAWN);
        }
    }

    public void PetUpdateDownload(bool downloadDone)
    {
        if(UILoadingObject != null)
        {
            UILoadingObject.GetComponent<UILabel>().SetDisplay(!downloadDone);
            
            UILoadingObject.GetComponent<UIAnimation>().enabled = !downloadDone;
            
        }
    }


    #endregion

    private void OnEnable()
    {
        // Removing the handler first keeps repeated enables from subscribing it twice.
        GameFlow.SubscribeStatusUpdated -= SubscribeStatusUpdated;
        GameFlow.SubscribeStatusUpdated += SubscribeStatusUpdated;
    }

    private void OnDisable()
    {
        GameFlow.SubscribeStatusUpdated -= SubscribeStatusUpdated;
    }

    
}
