/*
 * Shows a received gift card and lets the player unwrap the gift inside it. Start reads the mail
 * id from its container's Data, finds its child widgets and downloads two asset bundles, one for
 * card backgrounds and one for gift wraps, while a loading timer is shown. Each download callback
 * sets its own flag and calls CheckIfEverythingDownloaded, which requests the message detail once
 * both flags are set. OnGetMessageDetail keeps the matching message, and DisplaySelectedGiftCard
 * lays out the card from the settings entry picked by its BackgroundId. OpenGiftReceiving then
 * deletes the mail, closes the window and downloads the package prefab so PackagePrefabDownloaded
 * can put the item in the inventory.
 */
using UnityEngine;
using System.Collections.Generic;

using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/Others/UIGiftReceiving")]
public class UIGiftReceiving : MonoBehaviour
{
	#region Vars

	/// <summary>
	/// Passed to GiftZone.HideCurrentGift by OpenGiftReceiving.
	/// </summary>
	private const int HIDE_TIME = 20; // Amount of seconds for how long the notification will be hidden (if not opening)

	private UIButton 	_giftCardConfirmButton;
	
	private UIContainer _uiCompanionIntro;
	private UIText _companionDialogText;
	
	private UIContainer	_giftCardContainer;
	private UILabel 	_giftCardBackgroung;
	private UILabel		_giftCardWrapping;
	private UILabel		_giftCardMessage;
	private UILabel		_giftCardRecipientName;
	private UILabel		_giftCardFromName;
	private UILabel 	_giftCardSenderName;
	private UILabel		_giftCardSignature;

	/// <summary>
	/// Each field starts as a localization key, and Awake overwrites it with the localized text.
	/// The same field holds the key before Awake and the result after it.
	/// </summary>
	private string		_giftGuestPassMSG = "G_GiftGuestPassMSG";
	private string		_giftCardMessage04 = "GiftCardMessage04";

	/// <summary>
	/// Assigned only in OnGetMessageDetail. DisplaySelectedGiftCard and OpenGiftReceiving
	/// dereference it, so they depend on the detail reply having arrived.
	/// </summary>
	private EmailMessage 			_giftInfos;
	/// <summary>
	/// Replaced by the downloaded postcard settings list. Indexed by the message's BackgroundId.
	/// </summary>
	private List<GiftCardSettings>	_cardSettings = new List<GiftCardSettings>();
	private int						_giftMailId = -1;
	private List<GameObject>		_giftWraps = new List<GameObject>();
	/// <summary>
	/// Keyed by wrap object name. DisplaySelectedGiftCard looks entries up by an item's PrefabName,
	/// so the two names must match. Dictionary.Add throws if two wraps share a name.
	/// </summary>
	private Dictionary<string, Texture2D>	_giftWrapsTextures = new Dictionary<string, Texture2D>();
	private bool					_playIntro = false;
	/// <summary>
	/// Set by OpenGiftReceiving just before SendGiftOpenedMessage, which acts only while it is true
	/// and then clears it. The close sequence therefore runs once per open.
	/// </summary>
	private bool					_unwrappingGift = false;
	
	private AnimationController		_animCtrl;

	/// <summary>
	/// The two downloads can finish in either order. These flags let CheckIfEverythingDownloaded go
	/// on only after both have finished.
	/// </summary>
	private bool	_giftWrapsDownloaded = false;
	private bool	_cardBackgroundsDownloaded = false;

	/// <summary>
	/// Bundle names that Start passes to the download manager.
	/// </summary>
	public string	CardBackgroundsPrefabName = string.Empty;
	public string	GiftWrapsPrefabName = string.Empty;

	#region String dedicated to the companion event

	public string	ReceivedGiftCompanionEvent = string.Empty;

	#endregion String dedicated to the companion event

	#endregion

	#region Accessors

	/// <summary>
	/// Start overwrites this field with the parsed container Data, so any value set before Start
	/// runs is replaced.
	/// </summary>
	public int GiftMailId
	{
		get { return _giftMailId; }
		set { _giftMailId = value; }
	}

	public bool PlayIntro
	{
		get { return _playIntro; }
		set { _playIntro = value; }
	}

	#endregion
	
	//Called by unity
	#region Unity functions

	private void Awake()
	{
		GameGlobals.LocalizationHandler.GetUIText(_giftGuestPassMSG, out _giftGuestPassMSG);
		GameGlobals.LocalizationHandler.GetUIText(_giftCardMessage04, out _giftCardMessage04);
	}

	private void Start()
	{
		// Data must print as an integer. int.Parse throws otherwise, and Start stops before any
		// download begins.
		_giftMailId = int.Parse(transform.GetComponent<UIContainer>().Data.ToString());

		// FindChild returns null for a missing child, and the chained GetComponent call then fails
		// at once.
		_giftCardContainer = transform.FindChild("GiftCard").GetComponent<UIContainer>();
		_giftCardBackgroung = _giftCardContainer.transform.FindChild("CardBackground").GetComponent<UILabel>();
		_giftCardWrapping = _giftCardContainer.transform.FindChild("WrappingIcon").GetComponent<UILabel>();
		_giftCardMessage = _giftCardContainer.transform.FindChild("GiftMessage").GetComponent<UILabel>();
		_giftCardRecipientName = _giftCardContainer.transform.FindChild("RecipientName").GetComponent<UILabel>();
		_giftCardFromName = _giftCardContainer.transform.FindChild("DestinationMessage01").GetComponent<UILabel>();
		_giftCardSenderName = _giftCardContainer.transform.FindChild("DestinationMessage02").GetComponent<UILabel>();
		_giftCardSignature = _giftCardContainer.transform.FindChild("DestinationMessage03").GetComponent<UILabel>();
		_giftCardConfirmButton = _giftCardContainer.transform.FindChild("ConfirmButton").GetComponent<UIButton>();
		_uiCompanionIntro = transform.FindChild("CompanionIntro").GetComponent<UIContainer>();
		_companionDialogText = _uiCompanionIntro.transform.FindChild("DialogText").GetComponent<UIText>();

		// Both downloads are started together. Their callbacks meet in
		// CheckIfEverythingDownloaded.
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnCardBackgroundsDownloaded, null, CardBackgroundsPrefabName, false);
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnGiftWrapsDownloaded, null, GiftWrapsPrefabName, false);

		_animCtrl = GameFlow.Slave.GetComponent<AnimationController>();

		// Closed again by CheckIfEverythingDownloaded once both bundles are in.
		GameFlow.HUDWindow.OpenLoadingTimer(true);

		if(Debug.isDebugBuild)
			Debug.Log("_giftMailId : " + _giftMailId + " CardBackgroundsPrefabName : " + CardBackgroundsPrefabName + " GiftWrapsPrefabName : " + GiftWrapsPrefabName);
	}

	#endregion

	/// <summary>
	/// Shows the card, deletes the mail through the email handler, drops the gift from the gift
	/// zone and quits this menu, in that order.
	/// </summary>
	private void SendGiftOpenedMessage()
	{
		if (_unwrappingGift)
		{
			if(Debug.isDebugBuild)
				Debug.Log("_unwrappingGift");
			
			_giftCardContainer.SetDisplay(true);

			GameGlobals.EmailHandler.DeleteMessage(_giftInfos.EmailHeader.MessageId);

			GameFlow.HUDWindow.GiftZone.RemoveCurrentGift(GiftMailId);

			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.GiftReceiving);
			
			_unwrappingGift = false;
		}
	}

	/// <summary>
	/// Reads the GiftingWrapSettings component from the bundle's main asset. It stores every wrap
	/// object, along with its texture keyed by the object's name.
	/// </summary>
	private void OnGiftWrapsDownloaded(string name, System.Object data)
	{
		if(Debug.isDebugBuild)
			Debug.Log("OnGiftWrapsDownloaded");

		_giftWrapsDownloaded = true;

		GameObject prefab = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name) as GameObject;
		
		GiftingWrapSettings giftWrapSettings = prefab.GetComponent<GiftingWrapSettings>();
		
		for(int i = 0; i < giftWrapSettings.WrapsSettings.Count; i++)
		{
			_giftWraps.Add(giftWrapSettings.WrapsSettings[i].WrapObject);
			_giftWrapsTextures.Add(giftWrapSettings.WrapsSettings[i].WrapObject.name, giftWrapSettings.WrapsSettings[i].WrapTextures);
		}

		CheckIfEverythingDownloaded();
	}

	/// <summary>
	/// Keeps a reference to the prefab's postcard list rather than filling the existing one.
	/// </summary>
	private void OnCardBackgroundsDownloaded(string name, System.Object data)
	{
		if(Debug.isDebugBuild)
			Debug.Log("OnCardBackgroundsDownloaded : " + name);

		_cardBackgroundsDownloaded = true;

		GameObject prefab = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name) as GameObject;
		
		GiftingPostcardSettings giftPostcardSettings = prefab.GetComponent<GiftingPostcardSettings>();
		
		_cardSettings = giftPostcardSettings.PostcardSettings;

		CheckIfEverythingDownloaded();
	}

	/// <summary>
	/// Whichever callback arrives second finds both flags set and triggers the detail request.
	/// </summary>
	private void CheckIfEverythingDownloaded()
	{
		if(_giftWrapsDownloaded && _cardBackgroundsDownloaded)
		{
			if(Debug.isDebugBuild)
				Debug.Log("CheckIfEverythingDownloaded");

			GameFlow.HUDWindow.OpenLoadingTimer(false);
			
			// The handler is subscribed before the request is sent so the reply cannot be missed.
			// The event is shared, which is why OnGetMessageDetail checks the id.
			GameGlobals.EmailHandler.OnGetMessageDetail += OnGetMessageDetail;
			GameGlobals.EmailHandler.GetMessageDetail(_giftMailId);
		}
	}
	
	/// <summary>
	/// Replies for other ids are ignored. After the first match the handler unsubscribes, so later
	/// detail replies do not redraw the card.
	/// </summary>
	public void OnGetMessageDetail(int messageId, EmailMessage message)
	{
		if(messageId == _giftMailId)
		{
			if(Debug.isDebugBuild)
				Debug.Log("OnGetMessageDetail : " + messageId);
			
			GameFlow.HUDWindow.OpenLoadingTimer(false);

			GameGlobals.EmailHandler.OnGetMessageDetail -= OnGetMessageDetail;
			
			_giftInfos = message;

			#region Download the item or its Icon

			// Downloads the packaged item's prefab without a callback, so the bundle is already
			// requested before OpenGiftReceiving asks for it again.
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(null, null, GameGlobals.ItemHandler.GetItemFromId(_giftInfos.PackageId).PrefabName, false);

			#endregion Download the item or its Icon

			_uiCompanionIntro.SetDisplay(false);
			DisplaySelectedGiftCard();
		}
	}

	/// <summary>
	/// Plays the voice-over named by the prefab when the name is non-empty, and shows the companion
	/// intro in either case.
	/// </summary>
	private void VOTextDownloadedCB(string prefabName, System.Object data)
	{
		if(!string.IsNullOrEmpty(prefabName))
			GameFlow.VoiceOverController.PlayVO(prefabName);

		_uiCompanionIntro.SetDisplay(true);
	}

	/// <summary>
	/// Needs _giftInfos and _cardSettings to be set; a BackgroundId outside _cardSettings shows the
	/// card with its texts cleared.
	/// </summary>
	public void DisplaySelectedGiftCard()
	{
		_uiCompanionIntro.SetDisplay(false);
		
		// This branch needs an in-range index and a card that allows a message text.
		if(_giftInfos.BackgroundId >= 0 && _giftInfos.BackgroundId < _cardSettings.Count
			&& !_cardSettings[_giftInfos.BackgroundId].BackgroundWithoutMessage)
		{
			if(Debug.isDebugBuild)
				Debug.Log("_cardSettings[_giftInfos.BackgroundId].BackgroundWithoutMessage : " + _giftInfos.BackgroundId);

			// The settings rect gives the message label's size and then its position.
			Rect giftCardRect = _cardSettings[_giftInfos.BackgroundId].GiftCardMessageRect;
			
			_giftCardMessage.SetScale(giftCardRect.width, giftCardRect.height);
			_giftCardMessage.SetPosition(giftCardRect.x, giftCardRect.y);
			
			// One color from the settings is applied to all five text labels.
			Color messageColor = _cardSettings[_giftInfos.BackgroundId].TextColor;
			
			_giftCardMessage.SetTextColor(messageColor);
			_giftCardFromName.SetTextColor(messageColor);
			_giftCardSenderName.SetTextColor(messageColor);
			_giftCardSignature.SetTextColor(messageColor);
			_giftCardRecipientName.SetTextColor(messageColor);

			// How Body is read depends on the category. For GiftPack it is parsed as a message
			// number. For GuestPass the parse is tried, and the localized guest pass text is the
			// fallback. For any other category Body indexes the list for this background.
			if (_giftInfos.EmailHeader.CategoryId == EmailCategory.GiftPack)
			{
				_giftCardMessage.SetText(GameFlow.GiftCardMessages.GetCardMessage(int.Parse(_giftInfos.Body)));
			}
			else if (_giftInfos.EmailHeader.CategoryId == EmailCategory.GuestPass)
			{
				// For example, a GuestPass Body of "abc" fails TryParse, msg stays empty, and the
				// card shows _giftGuestPassMSG.
				string msg = string.Empty;
				int rand;
				if (int.TryParse(_giftInfos.Body, out rand))
				{
					msg = GameFlow.GiftCardMessages.GetCardMessage(rand);
				}
				if (string.IsNullOrEmpty(msg))
				{
					msg = _giftGuestPassMSG;
				}
				_giftCardMessage.SetText(msg);
			}
			else
			{
				// int.Parse throws on a non-numeric Body, and indexing throws when the number is
				// outside the list.
				_giftCardMessage.SetText(GameFlow.GiftCardMessages.GetCardMessages(_giftInfos.BackgroundId)[int.Parse(_giftInfos.Body)]);
			}

			// The localized prefix and the player's character name, joined by one space.
			_giftCardRecipientName.SetText(_giftCardMessage04 + " " + GameGlobals.CharacterInfos.PlayerInfos.Character.Name);
			_giftCardSenderName.SetText(_giftInfos.EmailHeader.From);
			
			// The wrapping icon changes only when the mail carries a package and the card settings
			// allow wrapping. The lookup uses the item's PrefabName as the texture key and throws
			// if no wrap has that name.
			if(_giftInfos.PackageId != -1 && _cardSettings[_giftInfos.BackgroundId].DisplayGiftCardWrapping)
			{
				ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromId(_giftInfos.PackageId);

				_giftCardWrapping.ChangeNormalBackground(_giftWrapsTextures[itemDesc.PrefabName]);
			}
		}
		else
		{
			// A card with no valid settings entry, or one flagged without a message, shows no
			// texts and no wrapping.
			_giftCardMessage.SetText(string.Empty);
			_giftCardRecipientName.SetText(string.Empty);
			_giftCardSenderName.SetText(string.Empty);
			_giftCardFromName.SetText(string.Empty);
			_giftCardSignature.SetText(string.Empty);
			_giftCardWrapping.ChangeNormalBackground(null);
		}
			
		// This block also runs for cards flagged without a message. When Body parses to an index
		// inside this background's list, that entry replaces the message text. For example, Body
		// "2" with a three-entry list shows entry 2, while Body "5" leaves the text set above. The
		// from-name and signature are cleared in both cases.
		if(_giftInfos.BackgroundId < _cardSettings.Count 
			&& _giftInfos.BackgroundId != -1)
		{
			int msgBody;
			bool bodyIsIndex = int.TryParse(_giftInfos.Body, out msgBody);

			List<string>	cardMsgList = GameFlow.GiftCardMessages.GetCardMessages(_giftInfos.BackgroundId);
			if (bodyIsIndex && cardMsgList.Count > msgBody)
			{
				string bodyMsg = cardMsgList[msgBody];
				_giftCardMessage.SetText(bodyMsg);
			}
			
			_giftCardFromName.SetText(string.Empty);
			_giftCardSignature.SetText(string.Empty);
			
			// The background label is sized to the texture's pixel width and height and then
			// placed at the settings position. The confirm button is positioned from the same
			// settings entry.
			_giftCardBackgroung.ChangeNormalBackground(_cardSettings[_giftInfos.BackgroundId].BackgroundImage);
			_giftCardBackgroung.SetScale(new Vector2(_cardSettings[_giftInfos.BackgroundId].BackgroundImage.width, _cardSettings[_giftInfos.BackgroundId].BackgroundImage.height));

			_giftCardBackgroung.SetPosition(_cardSettings[_giftInfos.BackgroundId].PostcardPosition);
			_giftCardConfirmButton.SetPosition(_cardSettings[_giftInfos.BackgroundId].ConfirmButtonPosition);
		}

		if(Debug.isDebugBuild)
			Debug.Log("_giftCardBackgroung.GetScale() : " + _giftCardBackgroung.GetScale());
		
		// For example, a background 512 wide moves the container to the origin, while one 400 wide
		// keeps its current position.
		if(_giftCardBackgroung.GetScale().x > 475)
		{
			_giftCardContainer.SetPosition(Vector2.zero);
		}
		
		_giftCardContainer.SetDisplay(true);
	}

	#region Open information functions: Gift and Crystal

	/// <summary>
	/// Requires the message detail to be loaded, and does nothing when the message has no Item. It
	/// runs the close sequence, removes the notification, starts the package download and asks the
	/// gift zone to hide this gift for HIDE_TIME seconds.
	/// </summary>
	public void OpenGiftReceiving()
	{
		if(_giftInfos.Item != null)
		{
			_unwrappingGift = true;
			SendGiftOpenedMessage();
			
			GameFlow.HUDWindow.NotificationProxy.RemoveGiftNotification(_giftMailId);

			UINotificationInfoContainer.Close();

			// Built from the item found by PackageId. Only its PrefabName is used here, to name
			// the bundle to download.
			ItemDescription item = new ItemDescription(GameGlobals.ItemHandler.GetItemFromId(_giftInfos.PackageId));

			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(PackagePrefabDownloaded, null, item.PrefabName, false);

			GameFlow.HUDWindow.GiftZone.HideCurrentGift(GiftMailId, HIDE_TIME);
		}
	}

	/// <summary>
	/// Looks up the item by the downloaded prefab's name, marks it as a gift and adds it to the
	/// inventory. It is used at once only when the player's state is exactly StateIdle or
	/// StateCrawl, since the check compares exact types.
	/// </summary>
	private void PackagePrefabDownloaded(string prefabName, System.Object data)
	{
		ItemDescription item = new ItemDescription(GameGlobals.ItemHandler.GetItemFromPrefabName(prefabName));
		item.SetActionTypeAsGift();

		GameFlow.InventoryManager.AddItemToInventory(item, null);

		if ((GameFlow.PlayerController.GetSM().GetCurrentState().GetType() == typeof(StateIdle)) || (GameFlow.PlayerController.GetSM().GetCurrentState().GetType() == typeof(StateCrawl)))
		{
			GameFlow.PlayerStatus.ItemUsed(item);
		}					
	}

	#endregion Open information functions: Gift and Crystal

	#region Destructor and Delegate functions

	private void OnDisable()
	{
		RemoveDelegateListener();
	}

	private void OnApplicationQuit()
	{
		RemoveDelegateListener();
	}

	private void RemoveDelegateListener()
	{
	}

	#endregion
}
