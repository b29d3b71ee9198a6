/*
 * Represents one wardrobe equipment slot tied to a single item subcategory, BodyPartType. Equip
 * takes an inventory prefab name, or null to re-show what the character already wears in that
 * slot. It checks that the subcategory matches and shows the icon through SetObjectInSlot. When
 * asked to, it also writes the item into the character's equipment, refreshes the paper-doll
 * avatar and removes one copy from the inventory. Unequip reverses this: it clears the icon,
 * unequips the slot on the character and gives the held item back to the inventory. _equiped,
 * _gameItem and _itemDescriptionPrefabName together track what the slot shows, and LockSlot blocks
 * Equip.
 */
using A2m.Server;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIWardRobe")]
public class UIWardRobe : MonoBehaviour
{
    #region Variables

    public ItemSubCategory BodyPartType;
    public Texture2D DefaultInspectorIcon; // Might be overkill, but the idea is to be able to reset each slot to its default icon when player unequips an item.
	private UIButton _uiButton;
	private UIMouseEventsHandler _uiMouseEventHandler;

	private InventoryManager _inventory;
	private CustomAvatarController _paperDollCustomizationController;

	/// <summary>
	/// Set only by SetObjectInSlot when an icon is found, and cleared by Unequip.
	/// </summary>
	private bool _equiped = false;
    private bool _isLocked;

    /// <summary>
    /// When non-null, Unequip returns this item to the inventory; when null, Unequip sends the
    /// equipment to the server instead.
    /// </summary>
    private A2m.Server.ItemDescription _gameItem;
    private string _itemDescriptionPrefabName;

    #endregion


    #region Public Access

    void Start()
    {
       
    
        // Equip and Unequip rely on these references, so they assume Start has run; only
        // SetObjectInSlot re-fetches the button if it is still null.
        _inventory = GameFlow.InventoryManager;
		_uiButton = GetComponent<UIButton>();
		_uiMouseEventHandler = GetComponent<UIMouseEventsHandler>();

		GameObject paperDoll = GameFlow.PaperDollMonkey;
		_paperDollCustomizationController = paperDoll.GetComponent<CustomAvatarController>();

		AddDelegateListener ();

    }

	private ItemSubCategory GetSlotType()
	{
		return BodyPartType;
	}

	private bool IsSlotMatching(ItemDescription itemDescription)
	{
		return itemDescription.SubCategoryId == BodyPartType;
	}

    public bool Equip(string prefabName, bool saveAndApply)
    {
        // A locked slot refuses every request, including the null-prefab lookup path.
        if (_isLocked)
        {
            return false;
        }
        ItemSubCategory slotType = GetSlotType();
        ItemDescription itemDescription = null;
		bool isBound = false;
        if (prefabName == null) // we try to unequip a slot here.
        {
            // Reads what the character currently wears in this slot; an empty slot means there is
            // nothing to show.
            itemDescription = GameGlobals.CharacterInfos.PlayerInfos.Character.Equipment.getSlot(slotType);
            if (itemDescription == null)
                return false;
            prefabName = itemDescription.PrefabName;
        }
        else
        {
            itemDescription = _inventory.GetItemInfoFromInventory(prefabName);
            // The bound state is looked up only for binding items while the inventory menu is
            // open; otherwise isBound stays false.
            if (itemDescription.Binding == ItemBinding.Binded && GameFlow.HUDWindow.Inventory.Menu != null)
            {
                isBound = GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>().IsSelectedItemAlreadyBound();
            }
        }
        // An item from another subcategory is ignored, and Equip returns false.
        if (IsSlotMatching(itemDescription))
        {
            // The previous item is taken off first without refreshing the avatar, which returns it
            // to the inventory if _gameItem was set.
            if (_equiped)
                Unequip(false);

            SetObjectInSlot(prefabName);
			GetComponent<UIItemInspector>().SetItem(itemDescription, GameFlow.IconBankManager.GetItemIcon(prefabName));
            
            // Returns true only on this branch; the preview path records _gameItem but still
            // returns false.
            if (saveAndApply) 
			{
                // Apply and send to server
				GameGlobals.CharacterInfos.PlayerInfos.Character.Equipment.equipSlot(slotType, itemDescription, isBound);
				_paperDollCustomizationController.SetCustomization(GameGlobals.CharacterInfos.PlayerInfos.Character, false);
				_gameItem = itemDescription;

				// One copy leaves the inventory, so the slot and the inventory never both list it.
				_inventory.RemoveItemFromInventory(prefabName, 1);
				if (GameFlow.HUDWindow.Inventory.Menu != null)
				{
					GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>().Refresh();
				}
                return true;
			}
            else
            {
                _gameItem = itemDescription;
            }
        }
        return false;
    }


    /// <summary>
    /// Removes an equiped(wardrobe) item. Places it back in player's inventory.
    /// </summary>
    public bool Unequip(bool apply)
    {
        if (!_equiped)
        {
            return false;
        }
        _equiped = false;
        _uiButton.Content.image = null;
        // DontRequireReceiver means no error is raised if no component handles RemoveItem.
        _uiButton.SendMessage("RemoveItem", null, SendMessageOptions.DontRequireReceiver);

        ItemSubCategory slotType = GetSlotType();

        // Unequip and Send to server
        GameGlobals.CharacterInfos.PlayerInfos.Character.Equipment.unequipSlot(slotType);

        // Equip passes false here because it refreshes the avatar itself right afterwards.
        if (apply)
        {
            _paperDollCustomizationController.SetCustomization(GameGlobals.CharacterInfos.PlayerInfos.Character, false);
        }
        if (_gameItem != null)
        {
            AddEquipedItemToInventory();
            _gameItem = null;
        }
        else
        {
            GameGlobals.InventoryHandlerInfo.SendEquipedItem(GameGlobals.CharacterInfos.PlayerInfos.Character.Equipment);
        }

        //Reset Icon after Unequipping.
        if (DefaultInspectorIcon != null)
        {
		    GetComponent<UIItemInspector>().ItemIcon = DefaultInspectorIcon;  
        }


        return true;
    }

	private void AddEquipedItemToInventory()
	{
		_inventory.AddItemToInventory(_gameItem, 1, 0);

		if (GameFlow.HUDWindow.Inventory.Menu != null)
		{
			GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>().Refresh();
		}
	}

	public void SetObjectInSlot(string prefabName)
	{
		// The slot changes only if the icon bank has an icon for this prefab; otherwise _equiped
		// and the stored name keep their old values.
		if (GameFlow.IconBankManager.GetItemIcon(prefabName) != null)
		{
		    if (_uiButton == null)
                _uiButton = transform.GetComponent<UIButton>();

            _uiButton.SetDisplay(true);
			_uiButton.Content.image = GameFlow.IconBankManager.GetItemIcon(prefabName);
			_uiButton.MessageDataOnDoubleClick = prefabName;

			if (_uiMouseEventHandler != null)
			{
				// Drag data pairs the icon with the prefab name prefixed by "WardRobe_".
				_uiMouseEventHandler.SetDragInfo((Texture2D)_uiButton.Content.image, "WardRobe_" + _uiButton.MessageDataOnDoubleClick);
			}

			_equiped = true;
            _itemDescriptionPrefabName = prefabName;
		}
	}

	#endregion
		

	#region Private

    private void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

	private void AddDelegateListener()
    {
	}
	
	private void RemoveDelegateListener()
	{
	}

    #endregion

	public bool IsEquipped()
	{
		return _equiped;
	}

    public void LockSlot(bool lockSlot)
    {
        // Locking hides the button and unlocking shows it again.
        _isLocked = lockSlot;
        _uiButton.SetDisplay(!_isLocked);
    }

    public string GetEquipedItemPrefabName()
    {
        return _itemDescriptionPrefabName;
    }

    public A2m.Server.ItemDescription GetGameItem()
    {
        return _gameItem;
    }

    public void SetGameItem(A2m.Server.ItemDescription item)
    {
        // Replaces the held item without changing _equiped or the slot icon.
        _gameItem = item;
        GetComponent<UIItemInspector>().SetItem(_gameItem);
    }
}
