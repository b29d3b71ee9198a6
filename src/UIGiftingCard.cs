/*
 * Drives the gifting window: it holds the item, wrap, card, message and recipient chosen across
 * its sub-panels, builds the price confirmation text and sends the gift request when that
 * confirmation is accepted. The usual order is SetGiftWrap (stores prices, opens friend
 * selection), SetFriend, SetCardType, then SendGift; while the inventory menu is open, SetFriend
 * jumps straight to SendGift. Sub-panel scripts call back into this component through
 * GameFlow.HUDWindow.GiftCardMenu. OnConfirmation receives the answer, dispatches by
 * GiftingContext, shows a sent notice and resets the context; OnDeleteFriend tears the window down
 * if the chosen recipient is removed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

[AddComponentMenu("UI/HUD/Windows/Others/UIGiftingCard")]
public class UIGiftingCard : MonoBehaviour
{
    #region Public members

	/// <summary>
	/// Each of these message fields starts as a lookup key; Awake overwrites it with the localized
	/// text returned through GetUIText's out parameter.
	/// </summary>
	private string _msgGiftGuestPassConfirmation = "G_SendGiftGuestPassConfirmation"; // For gifting guest pass
    private string _msgGiftConfirmation = "G_SENDGIFTCONFIRMATION"; // For gifting items

    private string _msgFreeGiftConfirmation = "G_SENDFREEGIFTCONFIRMATION"; // For free gift

    private string _msgGiftSent = "G_GIFTSENT";

    private string _recipientDeleted = "G_RECIPIENTDELETED";
	
	#endregion
		
	#region Private members  
	
	/// <summary>
	/// Messages for the chosen card type; replaced by SetCardType and stepped through by
	/// GiftCardMessageUpdate.
	/// </summary>
	private List<string> _giftCardMessages = new List<string>();

	/// <summary>
	/// Card and wrap types stay -1 until SetCardType and SetGiftWrap run; both are sent as they are
	/// with the gift request.
	/// </summary>
	private int _cardType = -1;

	private int _wrappingType = -1;
	
	private UIContainer _uiGiftCardContainer;
	private UIContainer _uiFriendSelectionContainer;
	private UIContainer _uiCardSelectionContainer;
	private UIContainer _uiGiftWrapSelectionContainer;

	private UILabel _uiCardBackground;
	private UILabel _uiWrappingIcon;
	private UILabel _uiFriendName;
	private UILabel _uiFriendName2;
	private UILabel _uiGiftCardMessage;

	private int _vendorId = -1;
	private string _vendorGoId = string.Empty;
	
	private string _recipient = string.Empty;
	private Texture2D _uiWrappingTexture;
	private Texture2D _uiCardBackgroundTexture;
	
	//confirmation info
	int _currentMessageIndex = 0;
	/// <summary>
	/// Prices stored by SetGiftWrap; SendGift treats the gift as paid when either is above zero.
	/// </summary>
	int _bananaPrice = 0;
	int _NCPrice = 0;
    A2m.Server.ItemDescription _item = null;

	/// <summary>
	/// True from SendGift opening the Vendor confirmation until a Vendor answer is handled;
	/// OnDeleteFriend and CloseMenu use it to decide whether that window needs closing.
	/// </summary>
	bool _confirmationWindowOpened = false;

	/// <summary>
	/// Chooses which handler OnConfirmation sends the gift through; reset to None after every
	/// Vendor answer.
	/// </summary>
	GiftingContext giftingContext = GiftingContext.None;
	#endregion
	
	#region Properties
	
	public string GiftVendorGoId
	{
		get
		{
			return _vendorGoId;	
		}
		set
		{
			_vendorGoId = value;	
		}
	}
	
	public int GiftVendorId
	{
		get
		{
			return _vendorId;
		}
		set
		{
			_vendorId = value;	
		}
	}

    /// <summary>
    /// Start passes this item to the wrap selection, so it should be set before the component's
    /// first Start.
    /// </summary>
    public A2m.Server.ItemDescription GiftItem
	{
		get
		{
			return _item;	
		}
		set
		{
			_item = value;
		}
	}
    public GiftingContext GiftingContext
	{
		get
		{
			return giftingContext;	
		}
		set
		{
			giftingContext = value;
		}
	}

	#endregion
	
	
	#region MonoBehavior functions
	
    void Awake()
    {
        GameGlobals.LocalizationHandler.GetUIText(_recipientDeleted, out _recipientDeleted);
        GameGlobals.LocalizationHandler.GetUIText(_msgGiftGuestPassConfirmation, out _msgGiftGuestPassConfirmation);
        GameGlobals.LocalizationHandler.GetUIText(_msgGiftConfirmation, out _msgGiftConfirmation);
        GameGlobals.LocalizationHandler.GetUIText(_msgFreeGiftConfirmation, out _msgFreeGiftConfirmation);
        GameGlobals.LocalizationHandler.GetUIText(_msgGiftSent, out _msgGiftSent);
    }
	
	// Use this for initialization
	void Start () 
	{
		// Children are found by exact name, so renaming any of these objects in the prefab breaks
		// the lookups.
		_uiGiftCardContainer = transform.FindChild("GiftCard").GetComponent<UIContainer>();
		_uiFriendSelectionContainer = transform.FindChild("FriendSelection").GetComponent<UIContainer>();
		_uiCardSelectionContainer = transform.FindChild("CardSelection").GetComponent<UIContainer>();
		
		Transform wrapSelection = transform.FindChild("WrapSelection");
		
		_uiGiftWrapSelectionContainer = wrapSelection.GetComponent<UIContainer>();
		
		wrapSelection.GetComponent<UIGiftingWrapSelection>().GiftWrapSetup(_item);
		
		_uiCardBackground = _uiGiftCardContainer.transform.FindChild("CardBackground").GetComponent<UILabel>();
		_uiWrappingIcon = _uiGiftCardContainer.transform.FindChild("WrappingIcon").GetComponent<UILabel>();
		_uiFriendName = _uiGiftCardContainer.transform.FindChild("RecipientName").GetComponent<UILabel>();
		_uiFriendName2 = _uiGiftCardContainer.transform.FindChild("DestinationMessage02").GetComponent<UILabel>();
		_uiGiftCardMessage = _uiGiftCardContainer.transform.FindChild("GiftMessage").GetComponent<UILabel>();

		// Subscribed here so a friend removed while this window is open can cancel the gift in
		// progress.
		GameGlobals.FriendsHandler.OnDeleteFriend += OnDeleteFriend;
	}
	
	#endregion

	#region Public member functions
	
	
	public void SetFriend(string recipientName)
	{
		_recipient= recipientName;
		
		//skip the card creation for refacto inventory case
		if(GameFlow.HUDWindow.Inventory.Menu == null)
		{
			_uiCardSelectionContainer.SetDisplay(true);
		}
		else
		{
			SendGift();
		}
	}

	public void OnDeleteFriend(A2m.Server.SyncedPlayer player, string friendCharacName, bool responseCode)
	{
		// Only reacts when the deleted friend is the current recipient; the popup text is
		// formatted with that friend's name.
		if (!string.IsNullOrEmpty(_recipient) && _recipient == friendCharacName)
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.GiftCardMenu);
			
			if (_confirmationWindowOpened == true)
			{
				GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Vendor);
				GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(ConfirmationDefines.ConfirmationTypes.VendorIndication);
			}
			
			GameFlow.HUDWindow.PopupMessage(string.Format(_recipientDeleted, friendCharacName));
		}
	}
	
	public void SetGiftWrap(int giftWrap, Texture2D giftWrapTexture, int bananaPrice, int NCPrice)
	{
		_bananaPrice = bananaPrice;
		_NCPrice = NCPrice;
		
		_uiWrappingTexture = giftWrapTexture;
		_wrappingType = giftWrap;
		
		
		OpenFriendSelection();
	}
	
	public void SetCardType(int cardType, Texture2D cardBackGround)
	{
		_uiCardBackgroundTexture = cardBackGround;
		_cardType = cardType;
		
		// Fetches the messages for this type first so SetGiftCardData can show the first one.
		_giftCardMessages = GameFlow.GiftCardMessages.GetCardMessages(_cardType);
		SetGiftCardData();
		
		_uiGiftCardContainer.SetDisplay(true);
	}
	
	/// <summary>
	/// Any action other than "Previous" moves forward, and the index wraps at both ends: with 3
	/// messages, Previous from 0 gives -1, which becomes 2; Next from 2 gives 3, which becomes 0.
	/// Nothing changes when the list is empty.
	/// </summary>
	public void GiftCardMessageUpdate(string action)
	{
		if (_giftCardMessages != null && _giftCardMessages.Count > 0)
		{
			if (action == "Previous")
			{
				_currentMessageIndex--;
			}
			else
			{
				_currentMessageIndex++;
			}
			
			if (_currentMessageIndex < 0)
			{
				_currentMessageIndex = _giftCardMessages.Count - 1;
			}
			else if (_currentMessageIndex >= _giftCardMessages.Count)
			{
				_currentMessageIndex = 0;
			}
			
			_uiGiftCardMessage.SetText(_giftCardMessages[_currentMessageIndex]);
		}
	}
	
	public void SendGift()
	{
		// The whole method, including opening the confirmation, is skipped when no message list is
		// held.
		if (_giftCardMessages != null)
		{	

		string message = string.Empty;

		// Paid gifts take priority over the inventory and free cases, whichever menu is open.
		if(_bananaPrice > 0 || _NCPrice > 0)
		{

			message = _msgGiftConfirmation;

			const string MARKER_START = "<AND_MARKER>";
			const string MARKER_END= "</AND_MARKER>";

			int indiceStart = message.IndexOf(MARKER_START);
			int indiceEnd = message.IndexOf(MARKER_END);

			// Captures the marker span, tags included, from the text before any placeholder is
			// replaced, so it can be cut out when one price is missing.
			string markerSentence = message.Substring(indiceStart,(indiceEnd - indiceStart) + MARKER_END.Length);
			
			// For example, with banana 0 and NC 200, the banana placeholder and the marker span
			// are both removed and <NC_PRICE> becomes the formatted 200 followed by " NC"; with
			// both prices set, the span stays and only its tags are stripped below, keeping the
			// text between them.
			if(_bananaPrice > 0)
			{	
				message = message.Replace("<BANANA_PRICE>", GameFlow.GetFormattedCount(_bananaPrice ) + "<icon index = 01 size = 032X032> ");
			}
			else
			{
				// remove the "<AND_MARKER>" segment

				message = message.Replace("<BANANA_PRICE>", string.Empty);
				message = message.Replace(markerSentence, string.Empty);

			}
			
			if(_NCPrice > 0)
			{
				message = message.Replace("<NC_PRICE>", GameFlow.GetFormattedCount( _NCPrice) + " NC");
			}
			else
			{
				// remove the "<AND_MARKER>" segment
				message = message.Replace("<NC_PRICE>", string.Empty);
				message = message.Replace(markerSentence, string.Empty);

			}

			message = message.Replace(MARKER_START, string.Empty);
			message = message.Replace(MARKER_END, string.Empty);

		}
		else if(GameFlow.HUDWindow.Inventory.Menu != null)
		{
				// show the normal message for ingredient 
				message = string.Format(_msgGiftGuestPassConfirmation, _recipient);
		}
		else
		{
			message = _msgFreeGiftConfirmation;
		}
		
		// The flag is set before opening so OnDeleteFriend and CloseMenu know this Vendor window
		// may need closing; OnConfirmation handles the Vendor answer.
		_confirmationWindowOpened = true;
		GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Vendor,
		this.gameObject,
		message,
		GameFlow.HUDWindow.Currency);
		}
	}
	
	#endregion
	
	#region Private member functions
	/// <summary>
	/// Applies the chosen textures and recipient name, and resets the message index to 0 so the
	/// first message shown matches the index later sent with the gift.
	/// </summary>
	void SetGiftCardData()
	{
		_uiWrappingIcon.Style.normal.background = _uiWrappingTexture;
		_uiCardBackground.Style.normal.background = _uiCardBackgroundTexture;
		
		_uiFriendName.SetText("Hello " + _recipient);
		_uiFriendName2.SetText(_recipient);
		
		_currentMessageIndex = 0;
		
		if (_giftCardMessages.Count > 0)
		{
			_uiGiftCardMessage.SetText(_giftCardMessages[0]);
		}

	}
	#endregion

	#region Public UI Methods
	public void CardPreviousMenu()
	{
		_uiGiftCardContainer.SetDisplay(false);
		
		_uiCardSelectionContainer.SetDisplay(true);
	}

	public void OpenFriendSelection()
	{
		_uiFriendSelectionContainer.SetDisplay(true);
		// SendMessage lets the friend selector restore its highlight and confirm button;
		// DontRequireReceiver avoids an error if no component on that object has
		// UpdateFriendSelected.
		_uiFriendSelectionContainer.SendMessage("UpdateFriendSelected", null, SendMessageOptions.DontRequireReceiver);

	}
	
	public void OpenWrapSelection()
	{
		_uiGiftWrapSelectionContainer.SetDisplay(true);
	}
	
	
	/// <summary>
	/// Vendor answers send the gift when accepted and reset the context either way;
	/// VendorIndication answers (the gift-sent notice) close the gift menu. Both then close the
	/// answered window; any other type is only logged and left open.
	/// </summary>
	public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
    {
		if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Vendor)
		{	
            try
            {
                if (answer.IsAccepted == true)
                {

                    TradeItemObjectForTracking trackObject = TradeItemObjectForTracking.packageItemTracking(_item);
					

					// BananaShop sends through the NPC handler with the vendor id, CashShop
					// through the cash shop handler, Inventory through the inventory handler
					// without the card, wrap or message index; the two shop cases also log
					// tracking and analytics.
					switch (giftingContext)
					{
						case GiftingContext.BananaShop :
							Omniture.LogOmniture("MQStats.buyProducts", new object[]{_vendorGoId,_vendorId, JsonMapper.ToJson(trackObject), true});
							if (Debug.isDebugBuild)
							{
								Debug.Log("_vendorId.ToString() : " + _vendorId.ToString() + " _recipient : " + _recipient + " _currentMessageIndex.ToString() : " + _currentMessageIndex.ToString() + " _item.ItemId : " + _item.ItemId + " _cardType : " + _cardType + " _wrappingType : " + _wrappingType);
							}
							GameGlobals.NpcHandler.GiftItem(_vendorId.ToString(), _recipient, _currentMessageIndex.ToString(), _item.ItemId, _cardType, _wrappingType);
							Analytics.Purchases.OnBananaItemPurchase("Gifting" + _vendorId.ToString(),_item);

							break;
						case GiftingContext.CashShop : 
							Omniture.LogOmniture("MQStats.buyProducts", new object[]{string.Empty,101, JsonMapper.ToJson(trackObject), true});
							GameGlobals.CashShopHandler.GiftItem(A2m.Server.Cashshop.CashShop, _recipient, _currentMessageIndex.ToString(), _item.ItemId, _cardType, _wrappingType);
							Analytics.Purchases.OnNcItemPurchase("Gifting" + _vendorId.ToString(),_item);

							break;
						case GiftingContext.Inventory :
							GameGlobals.InventoryHandlerInfo.GiftItem(_recipient, string.Empty, _item.ItemId, 13, 2905);
							break;
						default :
							Debug.LogWarning("Trying to gift " + _item.ItemId + " to " + _recipient + " with no gifting context");
							break;
					}
					
					// The sent notice opens before the Vendor window is closed at the end of the
					// method; answering it reaches the VendorIndication branch.
					GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.VendorIndication,
					this.gameObject,
					_msgGiftSent.Replace("<RECEIVER>",_recipient),
					null,
					ConfirmationDefines.ConfirmationButton.No);
				}
			}
			finally
			{
				// In finally so the context returns to None even if a send call throws.
				giftingContext = GiftingContext.None;
			}
			_confirmationWindowOpened = false;	
		}
		else if(answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.VendorIndication)
		{
		
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.GiftCardMenu);
			
		}
		else
		{
			UnityEngine.Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
            return;
		}

        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
    }
	
	public void CloseMenu()
	{
		if (_confirmationWindowOpened == true)
		{
			GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Vendor);	
		}
	}
	
	#endregion
}
