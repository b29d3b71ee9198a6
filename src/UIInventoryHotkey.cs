using UnityEngine;
using System;
using A2m;
using A2m.Server;


[AddComponentMenu("UI/HUD/Windows/Others/UIInventoryHotkey")]
public class UIInventoryHotkey : MonoBehaviour 
{
	public int HotkeyIndex = 0 ;
	public Texture2D DefaultInspectorIcon ;
	private UIButton _uiButton ;
	private Texture _imageItem ;
	private A2m.Server.Item _hotbarItem;
	public A2m.Server.Item HotbarItem{get{ return _hotbarItem;}}
	
	private UIItemInspector _inspector ;
	
	
	void Awake()
	{
		// Fetches the inspector the handler uses before subscribing, so an update arriving before
		// Start finds it.
		_inspector = GetComponent<UIItemInspector>() ;
		AddDelegateListener() ;
	}
	
	// Use this for initialization
	void Start () 
	{
		_uiButton = GetComponent<UIButton>() ;
		OnHotbarUpdate(GameGlobals.CharacterInfos.PlayerInfos.Character.Hotbar) ; //Init at game start
	}
	
	void UpdateCooldown()
	{
		if(GameFlow.PlayerStatus == null)
		{
			return ;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(GameFlow.PlayerStatus != null)
		{
			if(string.IsNullOrEmpty(GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex]))
			{
				_hotbarItem = null ;
				_uiButton.Content.image = null ;
			}
			else
			{
				//Criterion to destroy one time objects
				if(_hotbarItem != null && _hotbarItem.ItemDescription.InventoryCategoryID == default(A2m.Server.ItemFilterCategory))
				{
					int count = GameFlow.InventoryManager.GetItemCountFromInventory(GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex]) ;
					if(count == 0)
					{
						GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex] = null ;
						_uiButton.Content.image = null ;
					}
				}
				
				// Runs even right after clearing above, so the icon only disappears on the
				// following frame.
				_uiButton.Content.image = _imageItem ;
			}
		}
	}
	
	void SetItemInHotbar(A2m.Server.Item hotbarItem)
	{
		if(hotbarItem != null && hotbarItem.ItemId != 0)
		{
			SetObjectInSlot(hotbarItem.ItemDescription) ;
		}
	}
	
	private void OnHotbarUpdate(A2m.Server.HotbarController hotbar)
	{
		A2m.Server.Item hotbarItem = hotbar.getItem(HotkeyIndex);
		
		_inspector.RemoveItem() ;
		
		if( hotbarItem != null && hotbarItem.ItemDescription != null && hotbarItem.ItemDescription.PrefabName != string.Empty && hotbarItem.ItemId != 0)
		{
			_hotbarItem = hotbarItem;
			SetItemInHotbar(hotbarItem) ;
		}
		else
		{
			_inspector.ItemIcon = DefaultInspectorIcon ;
		}
	}
	
	// Drop Object
    public void OnDropObject(string msg)
    {
       // Drops the last three characters of the drop message to get the inventory id; a message
       // shorter than three characters makes Remove throw.
       string id = msg.Remove(msg.Length-3, 3);
		OnDropObject(GameFlow.InventoryManager.GetItemInfoFromInventory(id)) ;
    }
	
	public void OnDropObject(A2m.Server.ItemDescription itemDescription) 
	{
		if ( GameFlow.InventoryManager.IsItemUseableInHotkey(itemDescription))
		{
			GameFlow.HUDWindow.PlayUISound("OnSelect") ;
			// Only requests the change; the icon and inspector refresh when the handler raises
			// OnHotbarUpdate.
			GameGlobals.HotbarHandler.SetHotbarItem(HotkeyIndex,itemDescription.ItemId);
			
		}
	}
	
	private void SetObjectInSlot(A2m.Server.ItemDescription item)
	{
		// Reads item.PrefabName before the null check below, so a null item throws here.
		_imageItem = GameFlow.IconBankManager.GetItemIcon(item.PrefabName) ;
		
		if(item != null) //In case we preview something
		{
			_inspector.SetItem(item) ;
		}
		else
		{
			_inspector.ItemIcon = DefaultInspectorIcon ;
		}
		
		//Remove potential previous same object in other hotkeys
		for (int i = 0 ; i < GameFlow.PlayerStatus.HotbarPrefabName.Length ; i++)
		{
			// Clears every slot holding the same prefab, including this one, so one item appears
			// in at most one hotkey before it is written back below.
			if(GameFlow.PlayerStatus.HotbarPrefabName[i] == item.PrefabName)
			{
				GameFlow.PlayerStatus.HotbarPrefabName[i] = null ;
			}	
		}
		
		GameFlow.PlayerStatus.HotbarPrefabName[HotkeyIndex] = item.PrefabName ;
		
		/*
		Bundle has a lag. Item must be instantiated by Slave: when Slave is ready, add the object to the inventory
		*/
		
		if(GameFlow.Slave != null) //In case we preview something in inventory
		{
			DownloadPrefab_SyncEvent syncEvent = new DownloadPrefab_SyncEvent(GameFlow.Slave.name, Clock.time, item.PrefabName) ;
			GameFlow.RoomManager.PushEventInQueue(syncEvent, HUDWindow.PrefabLoadMode.Inventory) ;
		}
	}
	
	void OnDisable()
	{
	}
	
	void OnApplicationQuit()
	{
		// Unsubscribes only on quit; a destroyed slot stays registered with the handler.
		RemoveDelegateListener() ;
	}
	
	void AddDelegateListener()
	{
		GameGlobals.HotbarHandler.OnHotbarUpdate += OnHotbarUpdate;
	}
	
	void RemoveDelegateListener() 	
	{
		GameGlobals.HotbarHandler.OnHotbarUpdate -= OnHotbarUpdate;
	}
}
