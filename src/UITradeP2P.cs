/*
 * Drives a two-sided player-to-player trade window, where index 0 of each paired array is the
 * local user's side and index 1 is the partner's. The user moves items from a working copy of
 * tradable inventory (_itemInventory) into up to six offer slots (_userTradingItem, keyed by
 * prefab name) and types a banana amount. Button clicks send ProposeItems, DealTrade,
 * CancelProposition or RejectProposition to the trade handler. The handler's events, subscribed in
 * OpenMenu and removed in OnDisable, fill the partner's slots and move _offerState, where 0 means
 * not offered, 1 means proposed and 2 means deal accepted, per side. The partner's portrait is
 * captured from a queued avatar clone once its customization finishes, and after a completed trade
 * Update closes the window about two seconds later.
 */
using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

public class UITradeP2P : UIBaseInventory, IInspectable
{
	/// <summary>
	/// Index 0 is the proposal layout and index 1 the deal layout (see ChangeToDeal), so at least
	/// two entries are required.
	/// </summary>
	public Texture2D[] Backgrounds;
	public GameObject BackgroundPrefab;
	public Texture BackgroundSnapShot;

	/// <summary>
	/// Entry 0 marks the user's frame after DealClick and entry 1 marks the partner's frame on
	/// OnTradeDeal and OnTradeComplete; DealClick compares the partner frame against entry 1 to
	/// tell whether the partner has already dealt.
	/// </summary>
	public Texture2D[] DealTexture;

	public Texture2D NormalBackground;

	/// <summary>
	/// First-in, first-out queue of avatar clones waiting for a portrait; OnCustomizationDone
	/// consumes the oldest entry.
	/// </summary>
	private List<SnapShotRequest> _snapShotRequests = new List<SnapShotRequest>();

	public Texture2D PostIt;

	/// <summary>
	/// Item dragged with a stack count above one, held while the quantity dialog is open; its
	/// ItemNumber is the dialog's maximum and OnConfirmation reads its prefab name.
	/// </summary>
	private ItemDescription _itemWaitingQuantity;

	/// <summary>
	/// Slot count for each side; it also caps the number of distinct prefab entries in
	/// _userTradingItem in OnTradeDragObject.
	/// </summary>
	private const int TRADE_SLOTS_AVAILABLE = 6;

	private UILabel _background;
	private bool _tradeSuccessful;

	/// <summary>
	/// -1 means no trade has completed; OnTradeComplete stores the completion time and Update
	/// measures the two-second delay from it.
	/// </summary>
	private float _tradeSuccessfulTime = -1f;

	/// <summary>
	/// Cached on first snapshot, because afterwards the friend picture holds a Texture2D instead of
	/// its render target.
	/// </summary>
	private RenderTexture _friendRenderTexture;

	/// <summary>
	/// Element 0 starts as the localization key and Localization replaces it with the display name,
	/// while element 1 receives the description; PostProcessInspectorContent shows one of these
	/// pairs.
	/// </summary>
	private string[] _submitTextInspector = {"INSP_Trade_Submit", string.Empty};
	private string[] _dealTextInspector = {"INSP_Trade_Accept", string.Empty};
	
	/// <summary>
	/// Each of these starts as a localization key and Localization overwrites it in place with the
	/// display text, so none of them may be shown before Start has run Localization.
	/// </summary>
	private string _successTxt = "TR_SUCCESS";
	private string _rejectTxt = "REJECTPROPO";
	private string _propositionReceivedTxt = "PROPORECEIVED";
	private string _waitingPropoTxt = "WAITINGPROPO";
	private string _cancelPropoWaitTxt = "CANCELWAITPROPO";
	private string _dragTxt = "DRAGPROPO";
	private string _cancelPropoTxt = "CANCELPROPO";
	private string _rejectedPropoTxt = "REJECTEDPROPO";
	private string _waitPropoTxt = "WAITPROPO";
	private string _nothingPropoText = "NOTHINGPROPO";
	private string _waitingDealTxt = "WAITINGDEAL";
	private string _submitTextButton = "SUBMIT";
	private string _dealTextButton = "DEAL";
	
	private UILabel[] _level = new UILabel[2];
	private UILabel[] _name = new UILabel[2];
	private UITexture[] _picture = new UITexture[2];

	private UIContainer[] _bananas = new UIContainer[2];
	private UIContainer[] _items = new  UIContainer[2];
	private UIContainer[] _containers = new UIContainer[2];
	
	private UILabel[] _frames = new UILabel[2];

	/// <summary>
	/// Per-side trade state: 0 nothing offered, 1 proposition sent, 2 deal accepted.
	/// </summary>
	private int[] _offerState = new int[2];

	#region Item user
	private UILabel[] _friendItemList = new UILabel[TRADE_SLOTS_AVAILABLE];
	private UILabel[] _friendItemRarityArray = new UILabel[TRADE_SLOTS_AVAILABLE];
	private UILabel[] _friendItemQuantityArray = new UILabel[TRADE_SLOTS_AVAILABLE];
	private UILabel _friendBananas;
	/// <summary>
	/// Last banana text Update accepted; it is put back when the field holds something that is not
	/// an integer.
	/// </summary>
	private string _oldBananasText = string.Empty;
	
	private UIButton[] _userItemList = new UIButton[TRADE_SLOTS_AVAILABLE];
	private UILabel[] _userItemRarityArray = new UILabel[TRADE_SLOTS_AVAILABLE];
	private UILabel[] _userItemQuantityArray = new UILabel[TRADE_SLOTS_AVAILABLE];
	private UIMouseEventsHandler[] _mouseTradeBtnHandlerArray = new UIMouseEventsHandler[TRADE_SLOTS_AVAILABLE];
	
	/// <summary>
	/// Prefab name mapped to the total count the user offers; the number of entries, not the total
	/// count, is compared against the six slots.
	/// </summary>
	private Dictionary<string, int> _userTradingItem = new Dictionary<string, int>();

	/// <summary>
	/// Working copy of the tradable inventory shown by the base inventory listing; counts go down
	/// as items enter the offer and up as they come back, without touching the real inventory.
	/// </summary>
	private Dictionary<string, ItemDescription> _itemInventory = new Dictionary<string, ItemDescription>();
	#endregion

	private UIButton _offerButton;
	private UIButton _changeButton;
	private UIButton _cancelButton;
	private UITextField _userBananas;
	private UILabel _postIt;
	
	/// <summary>
	/// Child widgets are found by hierarchy path, so a renamed or moved child makes FindChild
	/// return null and the following GetComponent throw.
	/// </summary>
	private void Start()
	{
		base.Start();

		_offerState[0] = 0;
		_offerState[1] = 0;

		#region friend side
		_level[1] = transform.FindChild("FriendSide/Header/Level").GetComponent<UILabel>();
		_name[1] = transform.FindChild("FriendSide/Header/Name").GetComponent<UILabel>();
		_picture[1] = transform.FindChild("PictureFriend").GetComponent<UITexture>();

		_bananas[1] = transform.FindChild("FriendSide/Bananas").GetComponent<UIContainer>();
		_items[1] = transform.FindChild("FriendSide/Items").GetComponent<UIContainer>();
		_containers[1] = transform.FindChild("FriendSide").GetComponent<UIContainer>();

		_friendBananas = transform.FindChild("FriendSide/Bananas/TextField").GetComponent<UILabel>();
		_frames[1] = transform.FindChild("FriendSide/Frame").GetComponent<UILabel>();

		// init friend item slots
		for (int i = 0; i < TRADE_SLOTS_AVAILABLE; i++)
		{
			UILabel item = _items[1].transform.FindChild("F_Item_" + i).GetComponent<UILabel>();
			_friendItemList[i] = item;
			item.SetDisplay(false);

			_friendItemRarityArray[i] = _items[1].transform.FindChild("F_ItemRarity_" + i).GetComponent<UILabel>();

			_friendItemQuantityArray[i] = _items[1].transform.FindChild("F_ItemQuantity_" + i).GetComponent<UILabel>();
			_friendItemQuantityArray[i].SetDisplay(false);
		}
		#endregion
		
		#region user side
		_background = transform.FindChild("Background").GetComponent<UILabel>();

		_level[0] = transform.FindChild("UserSide/Header/Level").GetComponent<UILabel>();
		_name[0] = transform.FindChild("UserSide/Header/Name").GetComponent<UILabel>();
		_picture[0] = transform.FindChild("PictureUser").GetComponent<UITexture>();

		_items[0] = transform.FindChild("UserSide/Items").GetComponent<UIContainer>();
		_containers[0] = transform.FindChild("UserSide").GetComponent<UIContainer>();

		_offerButton = transform.FindChild("UserSide/Buttons/Offer").GetComponent<UIButton>();
		_cancelButton = transform.FindChild("UserSide/Buttons/Cancel").GetComponent<UIButton>();
		_changeButton = transform.FindChild("UserSide/Buttons/Change").GetComponent<UIButton>();
		_userBananas = transform.FindChild("UserSide/Bananas/TextField").GetComponent<UITextField>();

		_frames[0] = transform.FindChild("UserSide/Frame").GetComponent<UILabel>();
		_postIt = transform.FindChild("PostIt").GetComponent<UILabel>();
		
		_offerButton.SetDisplay(true);
		_changeButton.SetDisplay(false);
		_cancelButton.SetDisplay(false);

		// init user item slots
		for (int i = 0; i < TRADE_SLOTS_AVAILABLE; ++i)
		{
			UIButton item = _items[0].transform.FindChild("ItemBtn_" + i).GetComponent<UIButton>();
			UIMouseEventsHandler mouseObj = item.GetComponent<UIMouseEventsHandler>();
			_mouseTradeBtnHandlerArray[i] = mouseObj;

			_userItemRarityArray[i] = _items[0].transform.FindChild("ItemRarity_" + i).GetComponent<UILabel>();

			_userItemQuantityArray[i] = _items[0].transform.FindChild("ItemQuantity_" + i).GetComponent<UILabel>();
			
			_userItemList[i] = item;
		}
		#endregion

		// Must run before any of the text fields are displayed, since they still hold keys until
		// then.
		Localization();

		_postIt.SetText(_dragTxt);
		_offerButton.Content.text = _submitTextButton;
		FillHeader(0, null);

		// This copy is taken once per Start; only this window's view changes when items move into
		// the offer.
		_itemInventory = GameFlow.InventoryManager.GetAllTradaableCopyItemsInInventory();
		
		_userBananas.ForceFocus(true);

		_background.Style.normal.background = Backgrounds[0];

		// With an empty offer this hides all six user slots.
		UpdateItems();

		SetItemType(ItemFilterCategory.Weapon);
	}

	/// <summary>
	/// Each key field is overwritten with its localized text, so a second call would look up
	/// already translated text as a key.
	/// </summary>
	private void Localization()
	{
		GameGlobals.LocalizationHandler.GetUIText(_submitTextInspector[0], out _submitTextInspector[0],
		                                          out _submitTextInspector[1]);
		GameGlobals.LocalizationHandler.GetUIText(_dealTextInspector[0], out _dealTextInspector[0],
		                                          out _dealTextInspector[1]);
		
		GameGlobals.LocalizationHandler.GetUIText(_dealTextButton, out _dealTextButton);
		GameGlobals.LocalizationHandler.GetUIText(_submitTextButton, out _submitTextButton);
		GameGlobals.LocalizationHandler.GetUIText(_rejectTxt, out _rejectTxt);
		GameGlobals.LocalizationHandler.GetUIText(_propositionReceivedTxt, out _propositionReceivedTxt);
		GameGlobals.LocalizationHandler.GetUIText(_waitingPropoTxt, out _waitingPropoTxt);
		GameGlobals.LocalizationHandler.GetUIText(_cancelPropoWaitTxt, out _cancelPropoWaitTxt);
		GameGlobals.LocalizationHandler.GetUIText(_dragTxt, out _dragTxt);
		GameGlobals.LocalizationHandler.GetUIText(_cancelPropoTxt, out _cancelPropoTxt);
		GameGlobals.LocalizationHandler.GetUIText(_rejectedPropoTxt, out _rejectedPropoTxt);
		GameGlobals.LocalizationHandler.GetUIText(_waitPropoTxt, out _waitPropoTxt);
		GameGlobals.LocalizationHandler.GetUIText(_nothingPropoText, out _nothingPropoText);
		GameGlobals.LocalizationHandler.GetUIText(_waitingDealTxt, out _waitingDealTxt);
		GameGlobals.LocalizationHandler.GetUIText(_successTxt, out _successTxt);
	}

	/// <summary>
	/// A trade-slot icon dropped on the inventory sends its slot message here, which returns those
	/// items from the offer.
	/// </summary>
	protected override void OnDragObjectAction(string msg)
	{
		UnTradeInventoryItem(msg);
	}
	
	/// <summary>
	/// Filters the working copy, so items already placed in the offer are missing or shown with
	/// reduced counts.
	/// </summary>
	protected override List<ItemDescription> GetItemsToShow(ItemFilterCategory category)
	{
		List<ItemDescription> itemByFilter = new List<ItemDescription>();

		foreach (KeyValuePair<string, ItemDescription> item in _itemInventory)
		{
			if (item.Value.InventoryCategoryID == category)
			{
				itemByFilter.Add(item.Value);
			}
		}

		return itemByFilter;
	}

	#region Item user Method
	
	/// <summary>
	/// The message comes from AddItemInUserSlots as "TradeP2P_" + prefab + "_" + two-digit count.
	/// For "TradeP2P_X_03", the last two characters give count 3, removing the last three
	/// characters leaves "TradeP2P_X", and stripping the prefix gives "X".
	/// </summary>
	public void UnTradeInventoryItem(string msg)
	{
		int count = Int32.Parse(msg.Substring(msg.Length - 2, 2));
		string prefabName = msg.Remove(msg.Length - 3, 3);
		// Messages without the prefix come from plain inventory icons and are ignored here.
		if (!prefabName.Contains("TradeP2P_"))
		{
			return;
		}
		prefabName = prefabName.Replace("TradeP2P_", string.Empty);
		GameFlow.HUDWindow.PlayUISound("OnSelect");

		// Retrieve Item Description
		if (GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName) == null)
		{
			GameFlow.Log("Stored Item null. Probably wrong prefab name " + prefabName);
			return;
		}

		ItemDescription item = new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName));
		// The count goes back to the working inventory first and is then taken off the offer,
		// which also refreshes the slots.
		AddItem(prefabName, count);
		RemoveTradeItem(count, item);
		GameFlow.HUDWindow.Inspector.UpdateInspectedInformation();
	}

	/// <summary>
	/// Subtracts the count and drops the entry once it falls below one; an absent prefab changes
	/// nothing, but the slots are still redrawn.
	/// </summary>
	public void RemoveTradeItem(int count, ItemDescription itemSearched)
	{
		if (_userTradingItem.ContainsKey(itemSearched.PrefabName))
		{
			_userTradingItem[itemSearched.PrefabName] -= count;
			
			if (_userTradingItem[itemSearched.PrefabName] < 1)
			{
				_userTradingItem.Remove(itemSearched.PrefabName);
			}
		}

		UpdateItems();
	}
	
	/// <summary>
	/// Handles an item dragged or double-clicked from the inventory, with a message of the form
	/// prefab + "_" + two-digit count. Trade-slot messages carry the prefix and are ignored, so
	/// dragging an offered item onto itself does nothing.
	/// </summary>
	public void OnTradeDragObject(string msg)
	{
		if (msg.Contains("TradeP2P_"))
		{
			return;
		}

		int index = _userTradingItem.Count;

		// Refused once six distinct prefabs are offered, even for more of an already offered
		// prefab, and refused while the user's proposition stands.
		if (index >= TRADE_SLOTS_AVAILABLE || _offerState[0] != 0)
		{
			GameFlow.HUDWindow.PlayUISound("OnBuyError");
			return;
		}

		int quantity = int.Parse(msg.Substring(msg.Length - 2, 2));
		string name = msg.Remove(msg.Length - 3, 3);

		GameFlow.HUDWindow.PlayUISound("OnSelect");
		
		ItemDescription item = new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(name));

		// For a stack, the quantity dialog asks how many to offer; OpenMenuLoadedTradeP2P
		// configures it and OnConfirmation applies the answer.
		if (quantity > 1)
		{
			_itemWaitingQuantity = item;
			_itemWaitingQuantity.ItemNumber = quantity;
			GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedTradeP2P;
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Quantity);
		}
		else
		{
			if (item == null)
			{
				GameFlow.Log("Stored Item null. Probably wrong prefab name");
				return;
			}
			// A single item moves one unit from the working inventory into the offer right away.
			RemoveShowedItem(name, 1);
			AddTradeItem(1, item);
		}
	}

	/// <summary>
	/// Adds to an existing entry or creates one, then redraws the slots.
	/// </summary>
	public void AddTradeItem(int count, ItemDescription item)
	{
		if (_userTradingItem.ContainsKey(item.PrefabName))
		{
			_userTradingItem[item.PrefabName] += count;
		}
		else
		{
			_userTradingItem.Add(item.PrefabName, count);
		}

		UpdateItems();
	}

	//To update Hud when we trade items
	public void OnUnTradeObject(string prefabName)
	{
		// Nothing is done when the offer is empty.
		if (_userTradingItem.Count <= 0)
		{
			return;
		}

		// The whole entry for that prefab is dropped, but only while the inventory menu exists and
		// is displayed.
		if (_userTradingItem.ContainsKey(prefabName) && GameFlow.HUDWindow.Inventory.Menu != null &&
		    GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIContainer>().GetDisplay())
		{
			_userTradingItem.Remove(prefabName);
		}

		UpdateItems();
	}
	#endregion

	// Fill header of a trade side
	private void FillHeader(int indexTab, CharacterLightData player)
	{
		// Index 1 uses the given player and fetches the header labels again if Start has not yet
		// done so, which covers SetAvatarFriend arriving first.
		if (indexTab == 1)
		{
			if (_name[1] == null)
			{
				_level[1] = transform.FindChild("FriendSide/Header/Level").GetComponent<UILabel>();
				_name[1] = transform.FindChild("FriendSide/Header/Name").GetComponent<UILabel>();
			}

			_name[1].Content.text = player.Name;
			_level[1].Content.text = "Level " + player.GlobalLevel.ToString();
		}
		else
		{
			// Index 0 ignores the player argument and reads the local player's level and the first
			// party member's name and picture.
			_level[0].Content.text = "Level " + ((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel.ToString();
			_name[0].Content.text = GameFlow.HUDWindow.GroupParty.PartyMembers[0].Name;
			_picture[0].Texture = GameFlow.HUDWindow.GroupParty.PartyMembers[0].UISnapshot.Texture;
		}
	}

	/// <summary>
	/// Locks the user's side, sets state 1 and sends the offer; if the partner has already
	/// proposed, the window switches straight to the deal layout.
	/// </summary>
	private void OfferClick()
	{
		_frames[0].Style.normal.background = NormalBackground;
		_items[0].SetEnableUI(false);

		_userBananas.ForceFocus(false);
		_userBananas.BlockFocus = true;
		_offerButton.SetDisplay(false);
		_changeButton.SetDisplay(true);
		_cancelButton.SetDisplay(false);
		
		_offerState[0] = 1;

		if (_offerState[1] == 1)
		{
			ChangeToDeal(true);
		}
		else
		{
			_postIt.SetText(_waitPropoTxt);
		}

		//Create item Dictionnary Item for the trade
		Dictionary<int, int> itemList = new Dictionary<int, int>();

		// Offer keys are prefab names, so each one is mapped to its item id through the real
		// inventory for the server call.
		foreach (KeyValuePair<string, int> item in _userTradingItem)
		{
			ItemDescription ownedItem = GameFlow.InventoryManager.GetItemInfoFromInventory(item.Key);
			itemList.Add(ownedItem.ItemId, item.Value);
		}

		// Dragging out of the slots is blocked while the proposition stands; AddItemInUserSlots
		// turns it back on for each filled slot.
		for (int i = 0; i < TRADE_SLOTS_AVAILABLE; ++i)
		{
			_mouseTradeBtnHandlerArray[i].Drag = false;
		}

		int userBananasToTransfer = 0;
		// A field that does not parse leaves the amount at 0, as TryParse does on failure.
		int.TryParse(_userBananas.Text, out userBananasToTransfer);
		GameGlobals.TradeHandler.ProposeItems(itemList, userBananasToTransfer);
	}

	/// <summary>
	/// Calls with an index of six or more are ignored, so extra stacks are silently not shown.
	/// </summary>
	private void AddItemInTraderSlots(int i, ItemDescription item)
	{
		if (i >= TRADE_SLOTS_AVAILABLE)
		{
			return;
		}
		
		_friendItemList[i].Content.image = GameFlow.IconBankManager.GetItemIcon(item.PrefabName);
		_friendItemList[i].Content.text = string.Empty;
		_friendItemList[i].SetDisplay(true);
		_friendItemList[i].TriggerInspectorOnDisable = true;
		_friendItemList[i].GetComponent<UIItemInspector>().SetItem(item);
		
		_friendItemQuantityArray[i].Content.text = item.ItemNumber.ToString();
		_friendItemQuantityArray[i].SetDisplay(item.ItemNumber > 1);
		
		// Rarity ids start at 1, so id 1 selects the first rarity background.
		_friendItemRarityArray[i].Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[item.RarityId - 1];
		_friendItemRarityArray[i].SetDisplay(true);
	}

	/// <summary>
	/// True switches to the deal layout and rebinds the offer button to DealClick; false returns to
	/// the proposal layout, rebinds it to OfferClick and hides it, leaving only the change button.
	/// </summary>
	private void ChangeToDeal(bool isBecomingDeal)
	{
		if (isBecomingDeal == true)
		{
			_postIt.Content.text = string.Empty;
			setFriendSideDisplay(true);
			_background.Style.normal.background = Backgrounds[1];
			_offerButton.Content.text = _dealTextButton;
			_offerButton.MessageOnClick = "DealClick";
			_offerButton.SetDisplay(true);
			_changeButton.SetDisplay(true);
			_cancelButton.SetDisplay(true);
		}
		else
		{
			UpdateItems();
			setFriendSideDisplay(false);
			_background.Style.normal.background = Backgrounds[0];
			_offerButton.Content.text = _submitTextButton;
			_offerButton.MessageOnClick = "OfferClick";
			_offerButton.SetDisplay(false);
			_changeButton.SetDisplay(true);
			_cancelButton.SetDisplay(false);
		}
	}

	/// <summary>
	/// If the partner's frame does not yet carry the deal mark, the note tells the user to wait for
	/// the partner's deal.
	/// </summary>
	private void DealClick()
	{
		if (_frames[1].Style.normal.background != DealTexture[1])
		{
			_postIt.Style.normal.background = PostIt;
			_postIt.SetText(_waitingDealTxt);
		}

		_frames[0].Style.normal.background = DealTexture[0];

		// All buttons are hidden, so after accepting the deal the user cannot withdraw from this
		// window.
		_cancelButton.SetDisplay(false);
		_offerButton.SetDisplay(false);
		_changeButton.SetDisplay(false);

		_offerState[0] = 2;

		GameGlobals.TradeHandler.DealTrade();
	}

	/// <summary>
	/// Returns the user's side to editing with state 0; shared by ChangeClick and
	/// OnTradePropositionRejected.
	/// </summary>
	private void Change()
	{
		_frames[0].Style.normal.background = null;
		ChangeToDeal(false);
		_items[0].SetEnableUI(true);

		_userBananas.BlockFocus = false;
		_userBananas.ForceFocus(true);
		
		_offerButton.SetDisplay(true);
		_cancelButton.SetDisplay(false);
		_changeButton.SetDisplay(false);

		_offerState[0] = 0;
	}

	/// <summary>
	/// Withdraws the user's proposition; a partner who had proposed or dealt is set back to 1,
	/// because any accepted deal no longer applies.
	/// </summary>
	private void ChangeClick()
	{
		_frames[1].Style.normal.background = null;
		_frames[0].Style.normal.background = null;
		Change();

		if (_offerState[1] == 0)
		{
			_postIt.SetText(_cancelPropoTxt);
		}
		else if (_offerState[1] == 1 || _offerState[1] == 2)
		{
			_offerState[1] = 1;
			_postIt.SetText(_cancelPropoWaitTxt);
		}

		GameGlobals.TradeHandler.CancelProposition();
	}

	/// <summary>
	/// Turns down the partner's offer; the user's side stays locked at state 1 with only the change
	/// button visible, and the partner side drops to 0 and is hidden.
	/// </summary>
	private void RejectClick()
	{
		_frames[1].Style.normal.background = null;
		_frames[0].Style.normal.background = null;
		_frames[0].Style.normal.background = NormalBackground;
		_background.Style.normal.background = Backgrounds[0];
		_postIt.SetText(_rejectTxt);
		_items[0].SetEnableUI(false);
		_userBananas.BlockFocus = true;
		_offerButton.SetDisplay(false);
		_changeButton.SetDisplay(true);
		_cancelButton.SetDisplay(false);
		setFriendSideDisplay(false);

		_offerState[0] = 1;
		_offerState[1] = 0;
		
		GameGlobals.TradeHandler.RejectProposition();
	}

	private void setFriendSideDisplay(bool display)
	{
		_bananas[1].SetDisplay(display);
		_frames[1].SetDisplay(display);
		_items[1].SetDisplay(display);
	}
	
	#region Confirmation
	/// <summary>
	/// Only quantity answers are handled. An accepted amount is added to the offer and deducted
	/// from the working inventory, and the entry is removed when the amount covers the whole stack.
	/// </summary>
	protected override void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Quantity)
		{
			if (answer.IsAccepted)
			{
				if (_userTradingItem.ContainsKey(_itemWaitingQuantity.PrefabName))
				{
					_userTradingItem[_itemWaitingQuantity.PrefabName] += answer.Quantity;
				}
				else
				{
					_userTradingItem.Add(_itemWaitingQuantity.PrefabName, answer.Quantity);
				}
				
				if (_itemInventory[_itemWaitingQuantity.PrefabName].ItemNumber <= answer.Quantity)
				{
					_itemInventory.Remove(_itemWaitingQuantity.PrefabName);
				}
				else
				{
					_itemInventory[_itemWaitingQuantity.PrefabName].ItemNumber -= answer.Quantity;
				}
				
				UpdateItems();
				SetItemType(_currentType);
			}

			// Dragging is restored whether the dialog was accepted or declined, balancing
			// DisableDrag in OpenMenuLoadedTradeP2P.
			EnableDrag();
		}
		else
		{
			Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
		}
	}
	
	#endregion

	private void OpenMenuLoadedTradeP2P(string menuToOpen, object data)
	{
		// Unsubscribes first, so the handler runs once per quantity request.
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedTradeP2P;
		if (menuToOpen == GameFlow.HUDWindow.Quantity.MenuName)
		{
			DisableDrag();
			UIQuantity quantity = GameFlow.HUDWindow.Quantity.Menu.GetComponent<UIQuantity>();
			quantity.SetStats(gameObject, _itemWaitingQuantity.ItemNumber, ConfirmationDefines.ConfirmationTypes.Quantity);
		}
	}

	#region Item User side Method
	/// <summary>
	/// Fills one user slot and builds its drag and double-click message with a two-digit count:
	/// quantity 7 gives "TradeP2P_X_07" and 12 gives "TradeP2P_X_12". UnTradeInventoryItem parses
	/// exactly those last two characters.
	/// </summary>
	private void AddItemInUserSlots(int i, ItemDescription item)
	{
		if (i >= TRADE_SLOTS_AVAILABLE)
		{
			return;
		}
		_userItemList[i].SetDisplay(true);

		int quantity = item.ItemNumber;
		int rarityID = item.RarityId - 1;
		_userItemRarityArray[i].Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[rarityID];

		_userItemList[i].Content.image = GameFlow.IconBankManager.GetItemIcon(item.PrefabName);

		string quantityDisplay;
		
		if (quantity > 9)
		{
			quantityDisplay = "TradeP2P_" + item.PrefabName + "_" + quantity;
		}
		else
		{
			quantityDisplay = "TradeP2P_" + item.PrefabName + "_0" + quantity;
		}

		_userItemList[i].MessageOnDoubleClick = "UnTradeInventoryItem";
		_userItemList[i].MessageDataOnDoubleClick = quantityDisplay;

		_userItemQuantityArray[i].SetText(quantity.ToString());
		_userItemQuantityArray[i].SetDisplay(quantity > 1);

		_mouseTradeBtnHandlerArray[i].Drag = true;
		_mouseTradeBtnHandlerArray[i].SetDragInfo(GameFlow.IconBankManager.GetItemIcon(item.PrefabName), quantityDisplay);

		_mouseTradeBtnHandlerArray[i].GetComponent<UIItemInspector>().SetItem(item);

		_userItemList[i].TriggerInspectorOnDisable = true;
	}

	/// <summary>
	/// Lays the offer into slots in dictionary order, splitting counts above MaxStackSize. With
	/// MaxStackSize 10 and a count of 25, the loop fills two stacks of 10 (25, 15, then 5 left) and
	/// a third slot of 5; a count of exactly 10 takes the first branch and fills one slot.
	/// </summary>
	private void UpdateItems()
	{
		int i = 0;

		foreach (KeyValuePair<string, int> item in _userTradingItem)
		{
			if (item.Value <= this.MaxStackSize)
			{
				ItemDescription userItem =
					new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(item.Key));

				userItem.ItemNumber = item.Value;
				AddItemInUserSlots(i, userItem);
				++i;
			}
			else
			{
				int j = item.Value;
				while (j >= this.MaxStackSize)
				{
					ItemDescription itemStack =
						new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(item.Key));
					
					itemStack.ItemNumber = this.MaxStackSize;
					AddItemInUserSlots(i, itemStack);
					j -= this.MaxStackSize;
					++i;
				}
				if (j > 0)
				{
					ItemDescription temp =
						new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(item.Key));
					temp.ItemNumber = j;
					AddItemInUserSlots(i, temp);
					++i;
				}
			}
		}

		// Clears every slot after the last filled one, which removes leftovers when the offer
		// shrinks.
		for (int j = i; j < TRADE_SLOTS_AVAILABLE; j++)
		{
			_userItemList[j].Content.image = null;
			_userItemList[j].Content.text = string.Empty;
			_userItemList[j].MessageDataOnDoubleClick = string.Empty;
			_userItemList[j].SetDisplay(false);
			_userItemList[j].GetComponent<UIItemInspector>().GameItem = null;
			
			_userItemRarityArray[j].Style.normal.background = null;
			_userItemQuantityArray[j].SetDisplay(false);
			_userItemList[j].TriggerInspectorOnDisable = false;
		}
	}
	#endregion

	/// <summary>
	/// Renders the partner's avatar clone into a portrait by placing it at y -9010 with a backdrop
	/// on layer 19, moving the paper-doll camera and lights beside it, and rendering into the
	/// friend picture's render texture. A 128 by 128 area is then copied with ReadPixels into a new
	/// Texture2D that replaces the picture.
	/// </summary>
	private void TakeSnapShot(SnapShotRequest snapShotRequest)
	{
		float depth = -9010f;

		Vector3 basePosition = new Vector3(0, depth, 0);

		snapShotRequest.clonedVisual.transform.position = basePosition;

		snapShotRequest.clonedVisual.transform.localRotation = Quaternion.Euler(0, 180, 0);
		snapShotRequest.clonedVisual.transform.localScale = new Vector3(1, 1, 1);

		GameObject backGround = (GameObject) Instantiate(BackgroundPrefab);
		backGround.layer = 19;
		backGround.transform.position = basePosition - new Vector3(-1, -0.85f, 1);
		backGround.transform.Rotate(0, 0, 0);
		backGround.transform.localScale = new Vector3(1, 1, 1);

		MeshRenderer meshRenderer = backGround.GetComponentInChildren<MeshRenderer>();

		meshRenderer.materials[0].mainTexture = BackgroundSnapShot;

		Camera cam = GameFlow.PaperDollCam;
		GameObject visual = GameObject.Find("PaperDollLights");

		// The camera's target, its position and the light position are saved so the paper-doll
		// view is restored once the capture is done.
		RenderTexture renderTexture = cam.targetTexture;
		Vector3 camPosition = cam.transform.position;
		Vector3 visualPosition = visual.transform.position;

		cam.transform.position = new Vector3(basePosition.x, basePosition.y + 0.8f, 2.1f);
		visual.transform.position = new Vector3(basePosition.x, basePosition.y + 5f, 4f);
		Color oldbackgroundColor = cam.backgroundColor;

		UITexture uiTexture = _picture[1];
		// The friend picture's original RenderTexture is kept on first use, since after a snapshot
		// the picture holds a Texture2D.
		if (_friendRenderTexture == null)
		{
			_friendRenderTexture = (RenderTexture)uiTexture.Texture;
		}
		RenderTexture renderTextureUI = _friendRenderTexture;

		//Put RenderTarget in ui target
		cam.targetTexture = renderTextureUI;

		//Take Snapshot
		cam.RenderDontRestore();
		cam.backgroundColor = oldbackgroundColor;

		Texture2D picture = new Texture2D(128, 128);
		picture.ReadPixels(new Rect(0, 0, 128, 128), 0, 0);
		picture.Apply();

		uiTexture.SetTexture(picture);

		//Restor camera positon 
		cam.transform.position = camPosition;
		cam.targetTexture = renderTexture;
		visual.transform.position = visualPosition;

		// The clone's avatar and the backdrop are destroyed once the picture is copied.
		CustomAvatarController custom = snapShotRequest.clonedVisual.GetComponent<CustomAvatarController>();
		Destroy(custom.Avatar);
		Destroy(backGround);
	}

	/// <summary>
	/// A null character is ignored. Otherwise this fills the partner header, spawns an avatar,
	/// starts its customization with this object passed along, and queues the visual for a
	/// snapshot.
	/// </summary>
	public void SetAvatarFriend(CharacterLightData character)
	{
		if (character == null)
		{
			return;
		}
		FillHeader(1, character);
		 
		GameObject slavePlayerObj =
			(GameObject) Instantiate(GameFlow.RoomManager.slaveAvatarPrefab, Vector3.zero, Quaternion.Euler(new Vector3(0, -90, 0)));

		AvatarController av = slavePlayerObj.GetComponent<AvatarController>();
		GameObject visual = av.GetVisual();

		CustomAvatarController custom = visual.GetComponent<CustomAvatarController>();
		custom.SetCustomizationWithCB(character, false, gameObject);
		AddSnapShotRequest(visual);
	}

	private void AddSnapShotRequest(GameObject visualObj)
	{
		SnapShotRequest temp;
		temp.clonedVisual = visualObj;

		// Every child is put on layer 19, the same layer as the snapshot backdrop.
		foreach (Transform t in temp.clonedVisual.GetComponentsInChildren<Transform>())
		{
			t.gameObject.layer = 19;
		}

		temp.timeStamp = Time.time;
		_snapShotRequests.Add(temp);
		
		temp.clonedVisual.animation.Play();
	}
	

	private struct SnapShotRequest
	{
		public GameObject clonedVisual;
		public float timeStamp;
	}

	/// <summary>
	/// Captures the oldest queued request and removes it; with an empty queue nothing happens.
	/// </summary>
	private void OnCustomizationDone()
	{
		if (_snapShotRequests.Count > 0)
		{
			TakeSnapShot(_snapShotRequests[0]);
			_snapShotRequests.RemoveAt(0);
		}
	}

	// called when opening the menu
	public void OpenMenu()
	{
		// Listeners are added here only, as OnDisable removes them once; adding them more than once
		// without a disable would deliver each event twice and keep a closed window subscribed.
		AddDelegateListener();
		FillHeader(0, null);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Pairs with AddDelegateListener in OpenMenu, so each opening subscribes exactly once.
		RemoveDelegateListener();
	}

	private void OnApplicationQuit()
	{
		// Also unsubscribes when the application quits.
		RemoveDelegateListener();
	}

	private void AddDelegateListener()
	{
		GameGlobals.TradeHandler.OnTradeProposition += OnTradeProposition;
		GameGlobals.TradeHandler.OnTradeDeal += OnTradeDeal;
		GameGlobals.TradeHandler.OnTradePropositionCanceled += OnTradePropositionCanceled;
		GameGlobals.TradeHandler.OnTradeComplete += OnTradeComplete;
		GameGlobals.TradeHandler.OnTradePropositionRejected += OnTradePropositionRejected;
	}

	/// <summary>
	/// Marks the partner frame with the deal texture and starts the close timer; setting
	/// _tradeSuccessful also stops CancelTrade from cancelling a finished trade.
	/// </summary>
	private void OnTradeComplete()
	{
		_frames[1].Style.normal.background = DealTexture[1];
		_postIt.Style.normal.background = null;
		_postIt.SetText(string.Empty);
		_tradeSuccessful = true;
		_tradeSuccessfulTime = Time.time;
	}

	/// <summary>
	/// Redraws the partner's whole proposal each time, using the same stack splitting as
	/// UpdateItems, and leaves the partner side read-only. Partner state becomes 1; if the user has
	/// already proposed, the deal layout opens, otherwise the partner side stays hidden behind a
	/// note.
	/// </summary>
	private void OnTradeProposition(Dictionary<ItemDescription, int> items, int bananas)
	{
		int i = 0;

		//Item that the partner propose
		foreach (KeyValuePair<ItemDescription, int> item in items)
		{
			if (item.Value <= MaxStackSize)
			{
				ItemDescription userItem = new ItemDescription(item.Key);
				userItem.ItemNumber = item.Value;
				AddItemInTraderSlots(i, userItem);
				++i;
			}
			else
			{
				int j = item.Value;
				while (j >= MaxStackSize)
				{
					ItemDescription itemStack = new ItemDescription(item.Key);
					itemStack.ItemNumber = MaxStackSize;
					AddItemInTraderSlots(i, itemStack);
					j -= MaxStackSize;
					++i;
				}
				if (j > 0)
				{
					ItemDescription temp = new ItemDescription(item.Key);
					temp.ItemNumber = j;
					AddItemInTraderSlots(i, temp);
					++i;
				}
			}
		}

		//Clean slot in case that the other partner retire his item in proposition
		for (int j = i; j < TRADE_SLOTS_AVAILABLE; j++)
		{
			_friendItemList[j].Content.image = null;
			_friendItemList[j].Content.text = string.Empty;
			_friendItemList[j].SetDisplay(false);
			_friendItemList[j].TriggerInspectorOnDisable = false;
			_friendItemList[j].GetComponent<UIItemInspector>().RemoveItem();
			
			_friendItemQuantityArray[j].Content.text = string.Empty;
			_friendItemQuantityArray[j].SetDisplay(false);
			
			_friendItemRarityArray[j].Style.normal.background = null;
			_friendItemRarityArray[j].SetDisplay(false);
		}

		_friendBananas.Content.text = bananas.ToString();

		_items[1].SetEnableUI(false);
		_bananas[1].SetEnableUI(false);

		_offerState[1] = 1;

		if (_offerState[0] == 1)
		{
			ChangeToDeal(true);
			_postIt.SetText(string.Empty);
		}
		else
		{		
			_postIt.SetText(_propositionReceivedTxt);
			setFriendSideDisplay(false);
		}
	}

	/// <summary>
	/// The partner withdrew. If both sides had proposed or dealt, the user drops to 1 and returns
	/// to the proposal layout. If the user had not proposed, the partner slots are emptied and
	/// bananas reset to 0. Other combinations only clear the frames and the note.
	/// </summary>
	private void OnTradePropositionCanceled(string trader)
	{
		_postIt.Style.normal.background = null;
		_frames[0].Style.normal.background = null;
		_frames[1].Style.normal.background = null;
		_postIt.Content.image = null;

		if (_offerState[0] == 1 || _offerState[0] == 2)
		{
			if (_offerState[1] == 1 || _offerState[1] == 2)
			{
				_postIt.SetText(_waitingPropoTxt);
				_offerState[1] = 0;
				_offerState[0] = 1;
				_frames[1].Style.normal.background = null;
				ChangeToDeal(false);
				return;
			}
		}

		if (_offerState[0] == 0)
		{
			if (_offerState[1] == 1 || _offerState[1] == 2)
			{
				for (int i = 0; i < TRADE_SLOTS_AVAILABLE; i++)
				{
					_friendItemQuantityArray[i].SetDisplay(false);
					_friendItemQuantityArray[i].Content.text = string.Empty;
					
					_friendItemRarityArray[i].Style.normal.background = null;
					_friendItemRarityArray[i].SetDisplay(false);
					
					_friendItemList[i].Content.image = null;
					_friendItemList[i].SetDisplay(false);
					
				}

				_friendBananas.Content.text = "0";
				_offerState[1] = 0;
				_frames[1].Style.normal.background = null;

				_postIt.SetText(_nothingPropoText);

				return;
			}
		}
	}

	/// <summary>
	/// The partner rejected the user's offer; the trader name is passed to string.Format with the
	/// localized text, and the user's side returns to editing.
	/// </summary>
	private void OnTradePropositionRejected(string trader)
	{
		GameFlow.HUDWindow.PlayUISound("OnBuyError");
		_frames[0].Style.normal.background = null;
		_frames[1].Style.normal.background = null;
		_postIt.Style.normal.background = null;
		_postIt.SetText(string.Format(_rejectedPropoTxt, trader));
		_offerState[1] = 1;
		_offerState[0] = 0;
		Change();
	}

	/// <summary>
	/// The partner accepted the deal; DealClick checks this frame texture to choose its note.
	/// </summary>
	private void OnTradeDeal(string trader)
	{
		_offerState[1] = 2;

		_frames[1].Style.normal.background = DealTexture[1];
	}

	private void RemoveDelegateListener()
	{
		GameGlobals.TradeHandler.OnTradeProposition -= OnTradeProposition;
		GameGlobals.TradeHandler.OnTradeDeal -= OnTradeDeal;
		GameGlobals.TradeHandler.OnTradePropositionCanceled -= OnTradePropositionCanceled;
		GameGlobals.TradeHandler.OnTradeComplete -= OnTradeComplete;
		GameGlobals.TradeHandler.OnTradePropositionRejected -= OnTradePropositionRejected;
	}

	private void Update()
	{
		// Two seconds after OnTradeComplete, the window is closed and the success message is
		// shown.
		if (_tradeSuccessfulTime != -1f && Time.time - _tradeSuccessfulTime > 2.0f)
		{

			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.TradeP2P);
			GameFlow.HUDWindow.PlayUISound("OnAccept");
			GameFlow.HUDWindow.PopupMessage(_successTxt);
		}
		
		// While the inventory menu exists, its exit button is hidden on every frame.
		if (GameFlow.HUDWindow.Inventory.Menu != null)
		{
			UIExitButton button = GameFlow.HUDWindow.Inventory.Menu.GetComponentInChildren<UIExitButton>();
			button.SetDisplay(false);
		}

		// Clamps the banana field each frame. With 500 cash, "800" becomes "500" and "-5" becomes
		// "0"; "12a" fails to parse and the last accepted text is restored; an empty field is
		// accepted as is.
		int bananasOffered = -1;

		if (_userBananas.Text == string.Empty)
		{
			_oldBananasText = _userBananas.Text;
		}
		else if (Int32.TryParse(_userBananas.Text, out bananasOffered))
		{
			if (bananasOffered > GameGlobals.CharacterInfos.PlayerInfos.Character.Cash)
			{
				_userBananas.Text = GameGlobals.CharacterInfos.PlayerInfos.Character.Cash.ToString();
			}
			else if (bananasOffered < 0)
			{
				_userBananas.Text = "0";
			}
			_oldBananasText = _userBananas.Text;
		}
		else
		{
			_userBananas.Text = _oldBananasText;
		}
	}

	/// <summary>
	/// A cancel is not sent once OnTradeComplete has reported the trade as done.
	/// </summary>
	private void CancelTrade()
	{
		if (_tradeSuccessful == false)
		{
			GameGlobals.TradeHandler.CancelTrade();
		}
	}
	
	#region Inventory
	protected override int GetUsableQuantity(ItemDescription item)
	{
		// even if the item display 0 in term of quantity we can trade the last one (means you have 1).
		if (item.HasDelayUseDuration())
		{
			// A delay-use item whose timer is started or expired keeps one unit back, so a count
			// of 3 gives 2 usable.
			if (item.IsDelayUseTimerStarted() || item.IsDelayUseTimerExpired(GameGlobals.Now))
			{
				return item.ItemNumber - 1;
			}
		}
		return item.ItemNumber;
	}
	
	/// <summary>
	/// Returns a quantity to the working inventory, adding to an existing entry or creating one,
	/// then redraws the listing with the current filter.
	/// </summary>
	private void AddItem(string prefabName, int quantity)
	{
		ItemDescription itemDescprition = new ItemDescription(GameFlow.InventoryManager.GetItemInfoFromInventory(prefabName));
		itemDescprition.ItemNumber = quantity;
		if (_itemInventory.ContainsKey(prefabName))
		{
			_itemInventory[prefabName].ItemNumber += quantity;
		}
		else
		{
			_itemInventory.Add(prefabName, itemDescprition);
		}
		SetItemType(_currentType);
	}

	/// <summary>
	/// when using an item from inventory.
	/// populate slot for offer when double clicking.
	/// </summary>
	public override void UseInventoryItem(string prefabName)
	{
		// The name passed must end with "_" and a two-digit count, since OnTradeDragObject parses
		// that suffix.
		OnTradeDragObject(prefabName);
		GameFlow.HUDWindow.Inspector.UpdateInspectedInformation();
	}

	/// <summary>
	/// Subtracts the quantity from the working inventory and drops the entry at zero or below, then
	/// redraws the listing.
	/// </summary>
	public void RemoveShowedItem(string prefabName, int quantity)
	{
		if (_itemInventory.ContainsKey(prefabName))
		{
			_itemInventory[prefabName].ItemNumber = _itemInventory[prefabName].ItemNumber - quantity;
			if (_itemInventory[prefabName].ItemNumber <= 0)
			{
				_itemInventory.Remove(prefabName);
			}
		}
		else
		{
			_itemInventory.Remove(prefabName);
		}
		SetItemType(_currentType);
	}
	#endregion
	
	/// <summary>
	/// These two inspector hooks leave the content unchanged.
	/// </summary>
	public void PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}

	public void UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}

	/// <summary>
	/// Replaces the inspector text only while the mouse is over the offer button. State 0 shows the
	/// submit text and state 1 the deal text; in state 2 the content is left as it is.
	/// </summary>
	public void PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		if (_offerButton.MouseInsideUI == false)
		{
			return;
		}

		if (_offerState[0] == 0)
		{
			inspectorInfos.InspectedName = _submitTextInspector[0];
			inspectorInfos.Description = _submitTextInspector[1];
		}
		else if (_offerState[0] == 1)
		{
			inspectorInfos.InspectedName = _dealTextInspector[0];
			inspectorInfos.Description = _dealTextInspector[1];
		}
	}
}
