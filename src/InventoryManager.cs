/*
 * Keeps the local player's item inventory, keyed by prefab name, and fills it from character data
 * and inventory-update events raised by the game's handlers. Those events add items to a pending
 * list. Update moves that list into a working list when no batch is in progress, and
 * UpdateInventoryItems applies it: it sets counts, adds new items, drops empty ones and refreshes
 * the UI. Items with a started delay-use timer sit in an expiry-ordered set, which a coroutine
 * checks every second before raising a ready notification. Asset-bundle downloads for hotkey items
 * and pets are tracked per prefab and retried a limited number of times.
 */
using A2m.Server;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds at most one ItemDescription per prefab name, with ItemNumber as that prefab's stack count;
/// every lookup below goes through that key.
/// </summary>
public class InventoryManager : MonoBehaviour
{
	public delegate void OnItemAdded();
	public delegate void OnDelayedItemReady(ItemDescription item);
	public delegate void OnItemAddedToInventoryDelegate(ItemDescription item, bool success);
	public delegate void OnRefreshInventoryDelegate();

	/// <summary>
	/// Raised at the end of each OnInventoryUpdate call, before the queued items have been applied
	/// to the inventory.
	/// </summary>
	public OnItemAdded OnItemAddedNotifier;
	/// <summary>
	/// Raised by ProcessFirstDelayedItem after an expired item leaves the queue; Start subscribes
	/// OnDelayedItemReadyDefaultHandler to it.
	/// </summary>
	public OnDelayedItemReady OnDelayedItemReadyNotifier;
	/// <summary>
	/// Invoked by RefreshInventory after the inventory menu, if open, has refreshed.
	/// </summary>
	public OnRefreshInventoryDelegate OnRefreshInventory;

	// Names of Starter weapons. Used for newbs.
	private const string WPN_MEL_STARTERAXE01 = "WPN_MEL_StarterAxe01";
	private const string WPN_MEL_STARTERCUTLASS01 = "WPN_MEL_StarterCutlass01";
	private const string WPN_MEL_STARTERSTAFF01 = "WPN_MEL_StarterStaff01";
	private const string WPN_MEL_STARTERSWORD01 = "WPN_MEL_StarterSword01";

	/// <summary>
	/// Makes OnCharacterData seed the inventory only once; no shown code sets it back to false.
	/// </summary>
	private bool _characterDataReceived = false;
	/// <summary>
	/// True while the working list is being applied; Update will not start another batch until
	/// UpdateInventoryItems clears it.
	/// </summary>
	private bool _downloadingItems = false;
	// A dictionary for savings the items in [ItemPrefabName -> ItemDescription]. If the player contains the prefab name as key then he has the object.
	private SortedDictionary<ItemDescription, ItemDescription> _delayedItems = new SortedDictionary<ItemDescription,ItemDescription>(new DelayedItemExpiryComparator());
	private Dictionary<string, ItemDescription> _itemInventory = new Dictionary<string, ItemDescription>();
	/// <summary>
	/// An entry here means this class started the download and is waiting for it; completion and
	/// failure events for prefabs without an entry are ignored.
	/// </summary>
	private Dictionary<string, ItemDownloadData> _pendingDownloadData = new Dictionary<string, ItemDownloadData>();
	/// <summary>
	/// Filled by the event handlers and drained by Update; it may hold both added and removed
	/// items.
	/// </summary>
	private List<Item> _itemsToUpdateTable = new List<Item>();
	private const int DELAYED_ITEM_PROCESSING_INTERVAL = 1; // interval in seconds

	/// <summary>
	/// Snapshot of the pending list that UpdateInventoryItems walks and then clears.
	/// </summary>
	private List<Item> _itemsToDownloadTable = new List<Item>();
	/// <summary>
	/// Starts as a localization key; the first inventory-full event replaces it with the localized
	/// text, so later events skip the lookup.
	/// </summary>
	private string _inventoryIsFull = "INVENTORYFULL";
	/// <summary>
	/// Attempt starts at 0 and is incremented on each failure, so the third failure (counts 1, 2,
	/// 3) gives up: one initial download plus two retries.
	/// </summary>
	private const int DOWNLOAD_MAX_RETRY = 3;
	private SceneData _sceneData;

	void Awake()
	{
		// Parents the manager under the permanent manager folder and registers it globally.
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
		GameFlow.InventoryManager = this;
	}

	void Start()
	{
		// Each subscription here has a matching removal in OnApplicationQuit.
		GameGlobals.CharacterHandler.OnCharacterData += OnCharacterData;
		GameGlobals.InventoryHandlerInfo.OnInventoryUpdate += OnInventoryUpdate;
		GameGlobals.InventoryHandlerInfo.OnInventoryFull += OnInventoryFull;
		GameFlow.SceneData.DownloadFailureHandler.OnABDownloadFailedFatally += ItemDownloadFailed;
		OnDelayedItemReadyNotifier += OnDelayedItemReadyDefaultHandler;
		// AddItemToInventory(ItemDescription, ...) reads _sceneData, so that overload relies on
		// Start having already run.
		_sceneData = GameFlow.SceneData;
		// Starts the once-per-second delayed-item check that runs for the life of the component.
		StartCoroutine(ProcessDelayedItems());
	}

	void OnEnable()
	{
		// OnEnable and OnDisable set and clear the global reference, so GameFlow.InventoryManager
		// is null while this component is disabled.
		GameFlow.InventoryManager = this;
	}

	void OnDisable()
	{
		GameFlow.InventoryManager = null;
	}

	void OnApplicationQuit()
	{
		GameGlobals.CharacterHandler.OnCharacterData -= OnCharacterData;
		GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= OnInventoryUpdate;
		GameGlobals.InventoryHandlerInfo.OnInventoryFull -= OnInventoryFull;
		GameFlow.SceneData.DownloadFailureHandler.OnABDownloadFailedFatally -= ItemDownloadFailed;
	}

	private void Update()
	{
		// Batches pending items: anything that arrives while a batch is applied stays in
		// _itemsToUpdateTable and is picked up on a later frame.
		if(_itemsToUpdateTable.Count > 0)
		{
			if(_downloadingItems == false)
			{
				_downloadingItems = true;
				_itemsToDownloadTable = new List<Item>(_itemsToUpdateTable);
				_itemsToUpdateTable.Clear();
				UpdateInventoryItems();
			}
		}
	}

	/// <summary>
	/// Chooses how to announce an expired delayed item, comparing its expiry with an estimated app
	/// launch time.
	/// </summary>
	public void OnDelayedItemReadyDefaultHandler(ItemDescription item)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log(item.ItemName + " expired on " + item.DelayUseExpiry);
		}

		// Even when serverTime and localTime are effectively identical,
		// app launch is often (at least 15s) before the server timer starts.
		// To work around this, we asume app launch to be at least runningTime
		// seconds in the past.
		DateTime startTime = GameGlobals.Now.Subtract(new TimeSpan(0, 0,(int) Time.time));

		if (Debug.isDebugBuild)
		{
			// Should not spam blue console msgs in release mode
			Debug.LogWarning(item.ItemName + " expired on " + item.DelayUseExpiry + ". App has been running for " + Time.time + "s. Started at " + startTime);
		}
		// Example: with GameGlobals.Now at 12:00:00 and Time.time at 600, startTime is 11:50:00.
		// An expiry of 11:45 is treated as expired before launch and becomes an accumulated mail
		// notification; an expiry of 11:55 expired during the session and gets a toast.
		if (item.DelayUseExpiry <= startTime)
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("Creating mail notification for expired item " + item.ItemName);
			}

			GameFlow.HUDWindow.NotificationProxy.AccumulateReadyDelayedItemNotification(item);
		}
		else
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.LogWarning("Creating toast notification for expired item " + item.ItemName);
			}
			InventoryToaster.ShowDelayedItemReady(item);
		}
	}

	/// <summary>
	/// For delay-use items: if the timer has not started, it starts now and the item is queued for
	/// expiry; if it has started and expired, it is reset and the use counts as used. A started but
	/// unexpired timer changes nothing. The handler's UseItem call is made in all three cases.
	/// </summary>
	public void UseItem(ItemDescription item, bool markAsUsed = false)
	{
		if (item.HasDelayUseDuration())
		{
			if (!item.IsDelayUseTimerStarted())
			{
				item.StartDelayUseTimer(GameGlobals.Now);
				HandleDelayedItemTimer(item);
			}
			else if (item.IsDelayUseTimerExpired( GameGlobals.Now ))
			{
				item.ResetDelayUseTimer();
				markAsUsed = true;
			}
		}

		GameGlobals.InventoryHandlerInfo.UseItem(item);
		if (markAsUsed) {
			GameFlow.PlayerStatus.ItemUsed(item);
		}

		if (item.SubCategoryId == ItemSubCategory.WelcomePack)
		{
			// Welcome packs open their menu only after the player leaves the use state.
			OnAnimationComplete(item, OnSuperpackAnimationCompleteCallback);			
		}
	}

	/// <summary>
	/// Refreshes the inventory menu only if it is instantiated, then notifies OnRefreshInventory
	/// listeners.
	/// </summary>
	public void RefreshInventory() {
		if (GameFlow.HUDWindow.Inventory.Menu != null) {
			GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>().Refresh();
		}

		if (OnRefreshInventory != null) {
			OnRefreshInventory();
		}
	}

	void OnInventoryFull(SyncedPlayer player)
	{
		// Still equal to the key only before the first lookup.
		if(_inventoryIsFull == "INVENTORYFULL")
		{
			GameGlobals.LocalizationHandler.GetUIText(_inventoryIsFull, out _inventoryIsFull);
		}
		GameFlow.HUDWindow.PopupMessage(_inventoryIsFull);
	}

	/// <summary>
	/// Added items are shown as new unless the update came from an equip change. Both lists are
	/// queued because UpdateInventoryItems decides by each item's Count whether to add, update or
	/// remove.
	/// </summary>
	void OnInventoryUpdate(List<Item> itemsAdded, List<Item> itemsRemoved, bool fromEquipedUpdate)
	{
		if(fromEquipedUpdate == false)
		{
			GameFlow.HUDWindow.NewItemInventory(itemsAdded, true);
		}

		//add the items regardless as we will need to update the ui etc
		_itemsToUpdateTable.AddRange(itemsAdded);
		_itemsToUpdateTable.AddRange(itemsRemoved);

		if(OnItemAddedNotifier != null)
			OnItemAddedNotifier();
	}

	/// <summary>
	/// Clears the map and queues every item from the full character data; the map is rebuilt on a
	/// later Update.
	/// </summary>
	public void OnCharacterData(int userId, SyncedPlayer player, CharacterLightData characterLightData, string levelName)
	{
		if(player == null || _characterDataReceived)
		{ return; }
		_characterDataReceived = true;

		_itemInventory.Clear();
		// Assumes characterLightData is really a CharacterData; the cast throws otherwise.
		foreach(var itemPair in ((CharacterData)characterLightData).Inventory.Items)
		{
			Item tmpItem = itemPair.Value;

			// Skips items already queued so the seed does not add duplicates.
			if (!_itemsToUpdateTable.Contains(tmpItem))
			{
				_itemsToUpdateTable.Add(tmpItem);
			}
		}
	}

	/// <summary>
	/// Applies the working list item by item. Example: a held prefab with Count 0 is removed and
	/// unequipped; with Count 5 its number, binding count and expiry are overwritten rather than
	/// added to. An unheld prefab with Count above 0 is added. An unheld prefab with Count 0 is
	/// skipped and logs a warning. Entries with a null item, description or prefab name are
	/// skipped.
	/// </summary>
	public void UpdateInventoryItems()
	{
		foreach(var item in _itemsToDownloadTable)
		{
			if (item == null)
			{
				LogFacade.debug(LogFacade.Context.InventoryManager, "null item in inventory");
				continue;
			}
			if (item.ItemDescription == null)
			{
				LogFacade.debug(LogFacade.Context.InventoryManager, "Invalid item in inventory, id=" + item.ItemId);
				continue;
			}
			string itemPrefabName = item.ItemDescription.PrefabName;
			if (string.IsNullOrEmpty(itemPrefabName))
			{
				LogFacade.debug(LogFacade.Context.InventoryManager, "Invalid item name in inventory, id=" + item.ItemId);
				continue;
			}
			// The item is already in the inventory.
			if (IsItemInInventory(itemPrefabName))
			{
				// Remove the item completely from the inventory
				if (item.Count <= 0)
				{
					_itemInventory.Remove(itemPrefabName);

					if (GameFlow.PlayerStatus != null && GameFlow.PlayerStatus.IsItemEquiped(itemPrefabName))
					{
						GameFlow.PlayerStatus.RemoveEquipedItem(itemPrefabName);
					}
				}
				// Just update the number
				else
				{
					_itemInventory[itemPrefabName].ItemNumber = item.Count;
					_itemInventory[itemPrefabName].BindingCount = item.BindingCount;
					_itemInventory[itemPrefabName].DelayUseExpiry = item.DelayUseExpiry;
				}
			}
			else if (item.Count > 0)
			{
				AddItemToInventory(item.ItemDescription, item.Count, item.BindingCount, item.DelayUseExpiry);
			}
			// Runs after the add or update so the timer check sees the stored ItemDescription and
			// its new expiry.
			if(_itemInventory.ContainsKey(itemPrefabName))
			{
				HandleDelayedItemTimer(_itemInventory[itemPrefabName]);
			}
			else
			{
				Debug.LogWarning("Tried to handle possible delayed timer for Item="+item.ItemDescription.ItemName+", prefab=" +itemPrefabName+" but the item is not in the inventory.");
			}
		}
		// Clearing the flag here lets Update start the next batch; the UI refreshes once per
		// batch.
		_itemsToDownloadTable.Clear();
		_downloadingItems = false;
		RefreshInventory();
	}

	public int GetItemCountFromInventory(string prefabName)
	{
		if(IsItemInInventory(prefabName))
		{
			return _itemInventory[prefabName].ItemNumber;
		}
		return 0;
	}

	/// <summary>
	/// Removes a single unit, dropping the entry when exactly one is left.
	/// </summary>
	public void RemoveItemFromInventory(string prefabName)
	{
		if (!IsItemInInventory(prefabName))
		{
			GameFlow.LogError("Inventory doesn't contain " + prefabName);
			return;
		}

		if (_itemInventory[prefabName].ItemNumber == 1)
		{
			_itemInventory.Remove(prefabName);
		}
		else
		{
			_itemInventory[prefabName].DecreaseItemNumber();
		}
	}

	/// <summary>
	/// Merges into an existing stack by prefab name and adds to its count; otherwise the passed
	/// object itself is stored.
	/// </summary>
	private void AddItem(ItemDescription itemToStore)
	{
		if (IsItemInInventory(itemToStore.PrefabName))
		{
			_itemInventory[itemToStore.PrefabName].IncreaseItemNumber(itemToStore.ItemNumber);
		}
		else
		{
			AddItemToInventory(itemToStore);
		}
	}
	
	public void AddItemToInventory(ItemDescription gameItem, int quantity, int bindingCount) {
		AddItemToInventory(gameItem, quantity, bindingCount, gameItem.DelayUseExpiry);
	}

	/// <summary>
	/// Builds a new ItemDescription from gameItem and sets count, binding count and expiry before
	/// merging, so these fields come from the arguments.
	/// </summary>
	public void AddItemToInventory(ItemDescription gameItem, int quantity, int bindingCount, DateTime delayUseExpiry)
	{
		ItemDescription itemClone = new ItemDescription(gameItem);
		itemClone.ItemNumber = quantity;
		itemClone.BindingCount = bindingCount;
		itemClone.DelayUseExpiry = delayUseExpiry;
		AddItem(itemClone);
	}

	/// <summary>
	/// Counts below 1 are ignored. A new prefab is stored and its number set to count; an existing
	/// stack grows by count.
	/// </summary>
	public void AddItemToInventory(ItemDescription itemToStore, int count)
	{
		if(count < 1) { return; }

		if (!IsItemInInventory(itemToStore.PrefabName))
		{
			AddItemToInventory(itemToStore);
			_itemInventory[itemToStore.PrefabName].ItemNumber = count;
		}
		else
		{
			_itemInventory[itemToStore.PrefabName].IncreaseItemNumber(count);
		}
	}

	/// <summary>
	/// For a hotkey-usable item or pet known to the level's prefab library, starts its bundle
	/// download when the HUD is in full prefab mode. The callback fires when that finishes. It then
	/// stores the given object unless the prefab is already held.
	/// </summary>
	public void AddItemToInventory(ItemDescription itemToStore, OnItemAddedToInventoryDelegate itemReadyCallback = null)
	{
		PrefabInfo itemInfo = _sceneData.LevelData.PrefabLibs.GetPrefabByName(itemToStore.PrefabName);
		if (itemInfo != null)
		{
			if (itemToStore.UsableInHotkey || itemToStore.InventoryCategoryID == ItemFilterCategory.Pet)
			{
				// if hotkey mode is set to customAnimations we don't want to download the items as they would
				// forever be stuck in the downloadQueue - there is no need to download them anyway.
				if (GameFlow.HUDWindow.PrefabMode == GlobalSettings.PrefabModes.full)
				{
					// Start time is recorded so HandleItemDownloadFailure can tell a slow download
					// from a missing one.
					_pendingDownloadData.Add(itemToStore.PrefabName, new ItemDownloadData(Time.time, itemReadyCallback));
					GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(ItemDownloadCompleted, null, itemToStore.PrefabName, true);
				}
			}

		}
		// When the prefab is already held, nothing is merged here and the stored count is
		// unchanged.
		if (IsItemInInventory(itemToStore.PrefabName))
		{
			return;
		}
		_itemInventory.Add(itemToStore.PrefabName, itemToStore);


		if (itemToStore.InventoryCategoryID == ItemFilterCategory.Pet && itemToStore.IsNcItem()) {
			// The as-cast yields null if that hotkey is not a UIPetHotkey.
			UIPetHotkey petHotKey = GameFlow.HUDWindow.GetUIHotKey(4) as UIPetHotkey;
			petHotKey.SubscribeStatusUpdated(GameFlow.Subscribe);
			petHotKey.SetNewbZoneDisplay(true);
		}
	}

	/// <summary>
	/// Removes objectNumber units. Example: ItemNumber 1 and objectNumber 2 removes nothing; 3 and
	/// 3 removes the entry; 5 and 2 leaves 3.
	/// </summary>
	public void RemoveItemFromInventory(string prefabName, int objectNumber)
	{
		if (!IsItemInInventory(prefabName))
		{
			return;
		}
		if (_itemInventory[prefabName].ItemNumber == 1)
		{
			if (objectNumber == 1)
			{
				_itemInventory.Remove(prefabName);
			}
		}
		else if (_itemInventory[prefabName].ItemNumber <= objectNumber)
		{
			_itemInventory.Remove(prefabName);
		}
		else
		{
			_itemInventory[prefabName].DecreaseItemNumber(objectNumber);
		}
	}

	/// <summary>
	/// The list is new, but it holds the inventory's own ItemDescription objects.
	/// </summary>
	public List<ItemDescription> GetItems()
	{
		return new List<ItemDescription>(_itemInventory.Values);
	}

	/// <summary>
	/// Returns the prefab's loaded main asset. If its asset info or main asset is missing, it hands
	/// off to HandleItemDownloadFailure, which may start or time out a download, and returns null.
	/// </summary>
	public GameObject GetItemFromInventory(string prefabName)
	{
		if (IsItemInInventory(prefabName))
		{
			AssetInfo itemAssetInfo = GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects[prefabName];
			if (itemAssetInfo != null)
			{
				AssetBundleDownload itemBundle = GameFlow.SceneData.AssetBundleObjects[itemAssetInfo.Name];
				GameObject item = (GameObject)itemBundle.GetMainAsset();
				if (item != null)
				{
					return item;
				}
				Debug.LogWarning("GetItemFromInventory could not get main asset for item with prefab " + prefabName);
			}
			else
			{
				Debug.LogWarning("GetItemFromInventory could not get asset info for item with prefab " + prefabName);
			}
			HandleItemDownloadFailure(prefabName);
			return null;
		}
		return null;
	}

	public ItemDescription GetItemInfoFromInventory(string prefabName)
	{
		if (IsItemInInventory(prefabName))
		{
			return _itemInventory[prefabName];
		}
		return null;
	}

	/// <summary>
	/// Replaces an entry only when the prefab is already held; unknown prefabs are ignored.
	/// </summary>
	public void SetItemInfoInInventory(ItemDescription item)
	{
		if (IsItemInInventory(item.PrefabName))
		{
			_itemInventory[item.PrefabName] = item;
		}
	}

	/// <summary>
	/// Linear scan that returns the first entry with a matching ItemId.
	/// </summary>
	public ItemDescription GetItemInfoFromInventoryByID(int itemID)
	{
		foreach (KeyValuePair<string, ItemDescription> pair in _itemInventory)
		{
			if(pair.Value.ItemId == itemID)
			{
				return pair.Value;
			}
		}
		return null;
	}

	public List<ItemDescription> GetItemsWithKey(ItemFilterCategory category)
	{
		List<ItemDescription> items = new List<ItemDescription>();
		foreach (KeyValuePair<string, ItemDescription> pair in _itemInventory)
		{
			if (pair.Value.InventoryCategoryID == category)
			{
				items.Add(pair.Value);
			}
		}
		return items;
	}

	public List<ItemDescription> GetItemsWithCategory(ItemCategory category)
	{
		List<ItemDescription> items = new List<ItemDescription>();
		foreach (KeyValuePair<string, ItemDescription> pair in _itemInventory)
		{
			if (pair.Value.CategoryId == category)
			{
				items.Add(pair.Value);
			}
		}
		return items;
	}

	/// <summary>
	/// Returns the live dictionary, so changes made by callers change the inventory.
	/// </summary>
	public Dictionary<string, ItemDescription> GetAllItemsInInventory()
	{
		return _itemInventory;
	}

	public bool CheckIfPlayerHasNewbWeapons()
	{
		return IsItemInInventory(WPN_MEL_STARTERAXE01) ||
			IsItemInInventory(WPN_MEL_STARTERCUTLASS01) ||
			IsItemInInventory(WPN_MEL_STARTERSTAFF01) ||
			IsItemInInventory(WPN_MEL_STARTERSWORD01);
	}

	public bool CheckIfPlayerHasPets()
	{
		List<ItemDescription> hits = GetItemsWithCategory(ItemCategory.Pet);
		// GetItemsWithCategory always returns a list, so the null check never fails here.
		return (hits != null && hits.Count > 0);
	}

	public bool CheckIfPlayerHasNCPets() {
		List<ItemDescription> hits = GetItemsWithCategory(ItemCategory.Pet);
		foreach(ItemDescription i in hits) {
			if(i.IsNcItem()) {
				return true;
			}
		}
		return false;
	}

	public int GetNumberOfNCPetsOnPlayer() {
		int count = 0;
		List<ItemDescription> petsOnPlayer = GetItemsWithCategory(ItemCategory.Pet);
		
		foreach(ItemDescription i in petsOnPlayer) {
			if(IsNcPet(i)) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Skips game-token items, bound items and stacks no larger than their binding count. Example:
	/// ItemNumber 5 with BindingCount 2 yields a copy whose ItemNumber is 3.
	/// </summary>
	public Dictionary<string, ItemDescription> GetAllTradaableCopyItemsInInventory()
	{
		Dictionary<string, ItemDescription> tradeableItems = new Dictionary<string, ItemDescription>();
		foreach(KeyValuePair<string, ItemDescription> kvp in _itemInventory)
		{
			if (kvp.Value.Currency != Item.Type_GAMETOKENS && !kvp.Value.IsItemBound() && kvp.Value.ItemNumber > kvp.Value.BindingCount)
			{
				ItemDescription tmpItem = new ItemDescription(kvp.Value);
				tmpItem.ItemNumber = tmpItem.ItemNumber - tmpItem.BindingCount;
				tradeableItems.Add(kvp.Key, tmpItem);
			}
		}
		return tradeableItems;
	}

	public Dictionary<string, ItemDescription> GetAllSellableCopyItemsInInventory()
	{
		Dictionary<string, ItemDescription> copy = new Dictionary<string, ItemDescription>();
		foreach(KeyValuePair<string, ItemDescription> kvp in _itemInventory)
		{
			if(kvp.Value.SellPrice > 0 && kvp.Value.Currency != Item.Type_GAMETOKENS) 
			{
				copy.Add(kvp.Key, new ItemDescription(kvp.Value));
			}
		}
		return copy;
	}

	public List<ItemDescription> GetAllItemsUsableInHotkeysOfCategory(ItemFilterCategory category)
	{
		List<ItemDescription> items = new List<ItemDescription>();
		foreach(KeyValuePair<string, ItemDescription> pair in _itemInventory)
		{
			if (pair.Value.InventoryCategoryID == category && pair.Value.UsableInHotkey)
			{
				items.Add(pair.Value);
			}
		}
		return items;
	}

	/// <summary>
	/// Hotkey types not listed in the switch accept any item.
	/// </summary>
	public bool IsItemOfHotkeyType(ItemDescription itemDescription, Hotkeys.Types.HotkeyTypes hotkeyType)
	{
		switch (hotkeyType)
		{
			case Hotkeys.Types.HotkeyTypes.Melee:
				return IsMeleeWeapon(itemDescription);
			case Hotkeys.Types.HotkeyTypes.Ranged:
				return IsRangedWeapon(itemDescription);
			case Hotkeys.Types.HotkeyTypes.Consumable:
				return IsConsumable(itemDescription);
			case Hotkeys.Types.HotkeyTypes.MiscOrSocial:
				return IsMiscOrSocialWeapon(itemDescription);		
		}

		return true;
	}

	public bool IsItemUseableInHotkey(ItemDescription itemDescription)
	{
		return itemDescription != null && itemDescription.UsableInHotkey && GameGlobals.CharacterInfos.HasLevelNeeded(itemDescription);
	}

	/// <summary>
	/// Checks in order: level requirement, then subscription for member-only non-NC items, then
	/// tribe-ability access.
	/// </summary>
	public bool IsItemAvailableForPlayer(ItemDescription item)
	{
		if (!GameGlobals.CharacterInfos.HasLevelNeeded(item))
		{
			return false;
		}

		if (item.MemberOnly && !item.IsNcItem())
		{
			return GameFlow.Subscribe;
		}

		if (PlayerAbilityAccessTracker.IsTribeAbility(item) && !PlayerAbilityAccessTracker.DoesPlayHaveAbilityAccess(item))
		{
			return false;
		}

		return true;
	}

	public bool IsItemInInventory(string prefabName)
	{
		return _itemInventory.ContainsKey(prefabName);
	}

	public bool IsNcPet(ItemDescription itemDescription)
	{
		return itemDescription.CategoryId == ItemCategory.Pet && itemDescription.IsNcItem();
	}

	/// <summary>
	/// Items in GameGlobals.SocialWeapons are excluded from both the melee and ranged slots.
	/// </summary>
	private static bool IsMeleeWeapon(ItemDescription itemDescription)
	{
		return itemDescription.ItemActionType == ItemActionType.Melee && !GameGlobals.SocialWeapons.Contains(itemDescription.ItemId);
	}

	private static bool IsRangedWeapon(ItemDescription itemDescription)
	{
		return itemDescription.ItemActionType == ItemActionType.Throwable && !GameGlobals.SocialWeapons.Contains(itemDescription.ItemId);
	}

	private static bool IsConsumable(ItemDescription itemDescription)
	{
		switch (itemDescription.ItemActionType)
		{
			case ItemActionType.Consumable:
			case ItemActionType.HealthGum:
			case ItemActionType.Diet:
            case ItemActionType.Recall:
				return true;
		}

		return false;
	}

	/// <summary>
	/// Accepts any hotkey-usable item except welcome packs, so it overlaps the melee, ranged and
	/// consumable types.
	/// </summary>
	private bool IsMiscOrSocialWeapon(ItemDescription itemDescription)
	{
		return IsItemUseableInHotkey(itemDescription) && itemDescription.SubCategoryId != ItemSubCategory.WelcomePack;
	}

	/// <summary>
	/// Three cases. A download pending for under 10 seconds is left to finish. One pending longer
	/// is treated as a failure and goes through ItemDownloadFailed, which may retry. A prefab with
	/// no pending entry gets a fresh download with no callback.
	/// </summary>
	private void HandleItemDownloadFailure(string itemPrefabName)
	{
		if (_pendingDownloadData.ContainsKey(itemPrefabName))
		{
			// Attempted to use item before it finished downloading.
			if ((Time.time - _pendingDownloadData[itemPrefabName].StartTime) < 10f)
			{
				Debug.LogWarning("Item used not downloaded yet");
				return;
			}

			// Wait is taking too long, give up.
			ItemDownloadFailed(itemPrefabName, "Download Timeout");
			return;
		}

		// Hmm, looks like download wasn't attempted. Lets try this again.
		_pendingDownloadData.Add(itemPrefabName, new ItemDownloadData(Time.time, null));
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(ItemDownloadCompleted, null, itemPrefabName, true);
	}

	private void ItemDownloadFailed(string prefabName, string error)
	{
		if (_pendingDownloadData.ContainsKey(prefabName) == false)
		{
			// We called download. Some other script failed to download it.
			return;
		}

		// Try redownload.
		_pendingDownloadData[prefabName].Attempt++;
		// Each retry resets StartTime, so the 10-second wait in HandleItemDownloadFailure restarts
		// with it.
		if (_pendingDownloadData[prefabName].Attempt < DOWNLOAD_MAX_RETRY)
		{
			_pendingDownloadData[prefabName].StartTime = Time.time;
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(ItemDownloadCompleted, null, prefabName, true);
		}
		else
		{
			// After the last failure the caller receives null and false, and the entry is dropped.
			if (_pendingDownloadData[prefabName].ItemReadyCallback != null)
			{
				_pendingDownloadData[prefabName].ItemReadyCallback(null, false);
			}
			_pendingDownloadData.Remove(prefabName);
			Debug.LogError("Item download error " + prefabName + " " + error);
		}
	}
	/// <summary>
	/// Gives the caller the stored inventory entry and true, then drops the pending entry whether
	/// or not a callback was set.
	/// </summary>
	private void ItemDownloadCompleted(string prefabName, object data)
	{
		if (_pendingDownloadData.ContainsKey(prefabName) == false)
		{
			// We called download. Another script requested this be downloaded.
			return;
		}
		if (_pendingDownloadData[prefabName].ItemReadyCallback != null)
		{
			if (IsItemInInventory(prefabName))
			{
				_pendingDownloadData[prefabName].ItemReadyCallback(_itemInventory[prefabName], true);
			}
			else
			{
				Debug.LogError("Inventory does not contain downloaded item " + prefabName);
			}
		}
		_pendingDownloadData.Remove(prefabName);
	}

	private delegate void OnAnimationCompleteCallback(ItemDescription item);
	void OnAnimationComplete(ItemDescription item, OnAnimationCompleteCallback onCompleteCallback)
	{
		// Declared before it is assigned so the anonymous method can unsubscribe itself.
		StateMachine.StateChangeHander onStateChangeHandler = null;
		onStateChangeHandler = delegate (State lastState, State currentState)
		{
			// Reacts only to a transition out of StateUse, then removes itself so the callback
			// runs once.
			if (lastState.GetType() != typeof(StateUse))
			{
				return;
			}
			GameFlow.PlayerController.GetSM().OnStateChange -= onStateChangeHandler;
			onCompleteCallback(item);
		};
		GameFlow.PlayerController.GetSM().OnStateChange -= onStateChangeHandler;
		GameFlow.PlayerController.GetSM().OnStateChange += onStateChangeHandler;
	}

	private void OnSuperpackAnimationCompleteCallback(ItemDescription item)
	{
		// Removing first keeps the handler subscribed only once across repeated welcome-pack uses.
		GameFlow.HUDWindow.MenuInstantiateDone -= OnWelcomePackMenuOpen;
		GameFlow.HUDWindow.MenuInstantiateDone += OnWelcomePackMenuOpen;
		GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.WelcomePackMenu, item);
	}

	/// <summary>
	/// Stays subscribed and ignores other menus; data is the item passed to OpenMenu.
	/// </summary>
	private void OnWelcomePackMenuOpen(string menuName, object data)
	{
		if (menuName != GameFlow.HUDWindow.WelcomePackMenu.MenuName)
		{
			return;
		}

		GameFlow.HUDWindow.WelcomePackMenu.Menu.GetComponent<UIWelcomePack>().ShowPackContents((ItemDescription)data);
	}

	/// <summary>
	/// Queues only held items (count at least 1) that have a delay duration and a started timer;
	/// with the expiry comparator, an item with the same expiry as a queued one counts as already
	/// present.
	/// </summary>
	private void HandleDelayedItemTimer(ItemDescription item)
	{
		if (item.ItemNumber < 1 || !item.HasDelayUseDuration() || !item.IsDelayUseTimerStarted())
		{
			return;
		}
		if (!_delayedItems.ContainsKey(item))
		{
			_delayedItems.Add(item, item);
		}
	}

	/// <summary>
	/// Exceptions are caught per pass so one failure does not end the loop; it checks again after
	/// the interval.
	/// </summary>
	private IEnumerator ProcessDelayedItems()
	{

		while (true)
		{
			try
			{
				ProcessFirstDelayedItem();
			}
			catch (Exception e)
			{
				Debug.LogWarning("Caught exception while processing delayed items. Will retry later.  Exception was: " + e);
			}

			yield return new WaitForSeconds(DELAYED_ITEM_PROCESSING_INTERVAL);
		}
	}

	/// <summary>
	/// Handles only the earliest valid item per pass, so several items that expire together are
	/// released one per second.
	/// </summary>
	private void ProcessFirstDelayedItem()
	{
		ItemDescription firstDelayItem = GetNextValidDelayedItem();
		if (firstDelayItem == null || !firstDelayItem.IsDelayUseTimerExpired( GameGlobals.Now ))
		{
			if (Debug.isDebugBuild && firstDelayItem != null)
			{
				// only print once per 15 seconds
				if (firstDelayItem.GetDelayUseTimerDurationRemainder( GameGlobals.Now ) % 15 == 0)
				{
					// should not spam blue console msgs in release mode
					Debug.Log(string.Format("Delayed item {0}: remaining duration {1}s; ready at: {2}",
								firstDelayItem.ItemName,
								firstDelayItem.GetDelayUseTimerDurationRemainder( GameGlobals.Now ),
								firstDelayItem.DelayUseExpiry)
					);

				}
			}
			return;
		}

		// Removed before listeners run, so a handler that re-queues the item is not undone.
		_delayedItems.Remove(firstDelayItem);
		RefreshInventory();

		if(OnDelayedItemReadyNotifier != null)
			OnDelayedItemReadyNotifier(firstDelayItem);
	}

	/// <summary>
	/// Walks the queue in expiry order, removing entries whose prefab is no longer held, and stops
	/// at the first one still in the inventory; an empty queue yields null.
	/// </summary>
	private ItemDescription GetNextValidDelayedItem()
	{
		IEnumerator<ItemDescription> delayedItem = _delayedItems.Values.GetEnumerator();
		ItemDescription firstDelayItem = null;

		// Ignore any items that are no longer part of the
		// inventory.
		while (delayedItem.MoveNext())
		{
			firstDelayItem = delayedItem.Current;
			if (IsItemInInventory(firstDelayItem.PrefabName))
			{
				// Found one we can process.
				break;
			}

			Debug.LogWarning("Item " + firstDelayItem.ItemName + " is queued as a delayed item but it is no longer in the inventory. Removing from queue.");
			_delayedItems.Remove(firstDelayItem);
		}
		delayedItem.Dispose();

		return firstDelayItem;
	}

	/// <summary>
	/// Per-prefab download bookkeeping: failure count, time of the latest attempt, and the optional
	/// caller callback.
	/// </summary>
	private class ItemDownloadData
	{
		public int Attempt;
		public float StartTime;
		public OnItemAddedToInventoryDelegate ItemReadyCallback;

		public ItemDownloadData(float startTime, OnItemAddedToInventoryDelegate itemReadyCallback)
		{
			this.StartTime = startTime;
			this.ItemReadyCallback = itemReadyCallback;
		}
	}

	/// <summary>
	/// Orders by DelayUseExpiry alone; equal expiries return 0 and are treated as the same key.
	/// </summary>
	private class DelayedItemExpiryComparator : IComparer<ItemDescription>
	{
		public int Compare(ItemDescription a, ItemDescription b )
		{
			return a.DelayUseExpiry.CompareTo( b.DelayUseExpiry );
		}
	}
}
