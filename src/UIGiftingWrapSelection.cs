/*
 * Lets the player pick a gift wrap for an item and shows a live 3D preview of it beside the
 * combined price. GiftWrapSetup receives the item and starts the wraps bundle download.
 * OnGiftWrapsDownloaded then fills the parallel _giftWraps and _giftWrapsTextures lists and shows
 * the first wrap. GiftWrapUpdate pages a three-button window over those lists: _firstWrap is the
 * list index shown on the first button, and _currentWrap is the chosen one. The shared paper-doll
 * camera is borrowed for the preview in Awake and given back in OnDisable.
 */
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIGiftingWrapSelection")]
public class UIGiftingWrapSelection : MonoBehaviour
{
	public string GiftWrapsPrefabName = string.Empty;

	public Texture2D[] WrapPriceBackground;

	public RenderTexture WrapCameraTexture;

	public GameObject WrapCameraBackground;

	public Texture WrapCameraBackgroundTexture;

	public Texture2D[] WrapBackgroundCurrency;

	private UIContainer _mainContainer;

	private UIVendorItem _uiVendorItem;

	private UILabel _uiPriceBanana;

	private UILabel _uiPriceNick;

	private UIButton _uiNextButton;

	private string _msgBananaError = "v_BANANAERROR";

	private string _msgNcError = "v_NCERROR";

	private ItemDescription _giftItem;

	private int _firstWrap;

	private int _currentWrap;

	private GameObject _displayWrapping;

	private UIButton[] _uiWrapButton = new UIButton[3];

	private UILabel[] _uiWrapIcons = new UILabel[3];

	private List<GameObject> _giftWraps = new List<GameObject>();

	private List<Texture2D> _giftWrapsTextures = new List<Texture2D>();

	/// <summary>
	/// Starting at float.MaxValue keeps Time.time - _lastUseTime negative, so Update sends no OnUse
	/// until a preview is shown and this is reset to the current time.
	/// </summary>
	private float _lastUseTime = float.MaxValue;

	private UITexture _wrapTextureDisplay;

	private Camera _wrapCamera;

	private GameObject _wrapCameraBackground;

	private RenderTexture _camBackUpTexture;

	private float _camBackUpFOV;

	private Vector3 _camBackUpPos = Vector3.zero;

	private UILabel[] _uiWrapBackground = new UILabel[3];

	private string _serverResponse = string.Empty;

	private void Awake()
	{
		// GetUIText writes the localized text back into the same field, so the key is replaced by
		// the message later shown by GiftWrapSelected.
		GameGlobals.LocalizationHandler.GetUIText(_msgBananaError, out _msgBananaError);
		GameGlobals.LocalizationHandler.GetUIText(_msgNcError, out _msgNcError);
		// The parts are found here, not in Start: the gift card's Start hands the gift on (GiftWrapSetup), and a wraps bundle
		// already loaded answers at once (OnGiftWrapsDownloaded), before this object's own Start.
		_mainContainer = GetComponent<UIContainer>();
		_uiVendorItem = base.transform.FindChild("VendorItem").GetComponent<UIVendorItem>();
		_wrapCamera = GameFlow.PaperDollCam;
		// The camera's position, target texture and field of view are saved before being changed,
		// so OnDisable can restore them for the paper-doll view.
		_camBackUpPos = _wrapCamera.transform.position;
		_camBackUpTexture = _wrapCamera.targetTexture;
		_camBackUpFOV = _wrapCamera.fieldOfView;
		_wrapCamera.targetTexture = WrapCameraTexture;
		_wrapCamera.fieldOfView = 60f;
		// Only x moves, to -10, near the backdrop and wrap instances, which are placed at a height
		// of about 9999.
		_wrapCamera.transform.position = new Vector3(-10f, _wrapCamera.transform.position.y, _wrapCamera.transform.position.z);
		_wrapCameraBackground = (GameObject)Object.Instantiate(WrapCameraBackground);
		_wrapCameraBackground.transform.position = new Vector3(-7.4f, 9999.9f, 0f);
		_wrapCameraBackground.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
		_wrapCameraBackground.GetComponentInChildren<MeshRenderer>().materials[0].mainTexture = WrapCameraBackgroundTexture;
		_wrapTextureDisplay = base.transform.FindChild("WrappingWindow").GetComponent<UITexture>();
		// The window shows the render texture the camera now draws into, which is how the preview
		// reaches the UI.
		_wrapTextureDisplay.Texture = WrapCameraTexture;
		UIContainer priceContainer = base.transform.FindChild("Price").GetComponent<UIContainer>();
		_uiPriceBanana = priceContainer.transform.FindChild("PriceBanana").GetComponent<UILabel>();
		_uiPriceNick = priceContainer.transform.FindChild("PriceNick").GetComponent<UILabel>();
		UIContainer wrappingContainer = base.transform.FindChild("Wrapping").GetComponent<UIContainer>();
		_uiWrapButton[0] = wrappingContainer.transform.FindChild("WrapButton01").GetComponent<UIButton>();
		_uiWrapIcons[0] = wrappingContainer.transform.FindChild("WrapButton01_Wrap").GetComponent<UILabel>();
		_uiWrapBackground[0] = wrappingContainer.transform.FindChild("WrapButton01_Background").GetComponent<UILabel>();
		_uiWrapButton[1] = wrappingContainer.transform.FindChild("WrapButton02").GetComponent<UIButton>();
		_uiWrapIcons[1] = wrappingContainer.transform.FindChild("WrapButton02_Wrap").GetComponent<UILabel>();
		_uiWrapBackground[1] = wrappingContainer.transform.FindChild("WrapButton02_Background").GetComponent<UILabel>();
		_uiWrapButton[2] = wrappingContainer.transform.FindChild("WrapButton03").GetComponent<UIButton>();
		_uiWrapIcons[2] = wrappingContainer.transform.FindChild("WrapButton03_Wrap").GetComponent<UILabel>();
		_uiWrapBackground[2] = wrappingContainer.transform.FindChild("WrapButton03_Background").GetComponent<UILabel>();
		_uiNextButton = base.transform.FindChild("NextButton").GetComponent<UIButton>();
	}

	public void GiftWrapSetup(ItemDescription itemDescription)
	{
		// A null item leaves the window unchanged.
		_giftItem = itemDescription;
		if (_giftItem != null)
		{
			// When the inventory menu is open, the premium box wrap goes straight to the gift card
			// with no texture and zero prices, and no bundle is downloaded.
			if (GameFlow.HUDWindow.Inventory.Menu != null)
			{
				GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>().SetGiftWrap(GameGlobals.ItemHandler.GetItemFromPrefabName("Gifting_Box_Premium01").ItemId, null, 0, 0);
			}
			else
			{
				SetWrapItemInfos();
				// Until OnGiftWrapsDownloaded runs, _giftWraps is empty, so SetTotalPrice counts
				// only the item's own price.
				GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnGiftWrapsDownloaded, null, GiftWrapsPrefabName, false);
			}
		}
	}

	private void Update()
	{
		// While a preview exists, OnUse is sent to it again every three seconds.
		// DontRequireReceiver tolerates prefabs without that handler.
		if (_displayWrapping != null && Time.time - _lastUseTime > 3f)
		{
			_lastUseTime = Time.time;
			_displayWrapping.SendMessage("OnUse", string.Empty, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void PreviousMenu()
	{
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.GiftCardMenu);
	}

	private void SetWrapItemInfos()
	{
		if (_uiVendorItem != null)
		{
			int iD = 0;
			bool hasLevelNeeded = GameGlobals.CharacterInfos.HasLevelNeeded(_giftItem);
			if (_giftItem.Currency == CurrencyType.NC)
			{
				iD += 2;
			}
			if (!hasLevelNeeded)
			{
				iD++;
			}
			// The vendor item's own price is hidden because the combined item-and-wrap totals are
			// shown in the price labels instead.
			_uiVendorItem.HideItemPrice();
			_uiVendorItem.SetItemName(_giftItem.ItemName);
			SetTotalPrice();
		}
	}

	private void SetTotalPrice()
	{
		if (_giftItem == null)
		{
			return;
		}
		if (GameFlow.IconBankManager.GetItemIcon(_giftItem.PrefabName) != null)
		{
			_uiVendorItem.SetItemPreviewIcon(GameFlow.IconBankManager.GetItemIcon(_giftItem.PrefabName), _giftItem.RarityId, _giftItem.LevelRequired, _giftItem.Tribe, _giftItem.ItemId.ToString(), _giftItem.DiscountPrice);
			_uiVendorItem.GetPreviewIconInsp().SetItem(_giftItem);
		}
		// num totals NC prices for the nick label and is checked against ZenveLin. num2 totals
		// other-currency prices for the banana label and is checked against Cash. Example: an NC
		// wrap at 50 and a non-NC item at 200 give nick 50 and banana 200.
		int num = 0;
		int num2 = 0;
		if (_giftWraps.Count > 0)
		{
			ItemDescription itemFromPrefabName = GameGlobals.ItemHandler.GetItemFromPrefabName(_giftWraps[_currentWrap].name);
			if (itemFromPrefabName != null)
			{
				if (itemFromPrefabName.Currency == CurrencyType.NC)
				{
					num += itemFromPrefabName.GetPrice();
				}
				else
				{
					num2 += itemFromPrefabName.GetPrice();
				}
			}
		}
		if (_giftItem.Currency == CurrencyType.NC)
		{
			num += _giftItem.GetPrice();
		}
		else
		{
			num2 += _giftItem.GetPrice();
		}
		// Each label is reset to white before its check, so a total the player can now afford
		// turns back from red.
		_uiPriceBanana.Style.normal.textColor = Color.white;
		if (GameGlobals.CharacterInfos.PlayerInfos.Character.Cash < num2)
		{
			_uiPriceBanana.Style.normal.textColor = Color.red;
		}
		_uiPriceNick.Style.normal.textColor = Color.white;
		if (GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < num)
		{
			_uiPriceNick.Style.normal.textColor = Color.red;
		}
		_uiPriceNick.SetText(num.ToString());
		_uiPriceBanana.SetText(num2.ToString());
	}

	public void GiftWrapUpdate(string action)
	{
		if (_giftWraps.Count > 0)
		{
			// The previous index is kept so the preview is rebuilt only when the selection
			// actually changes.
			int currentWrap = _currentWrap;
			if (action == "Previous")
			{
				_currentWrap--;
				// Moving before the first visible button scrolls the window back one, unless
				// already at index 0. Example: _firstWrap 2, _currentWrap 2, Previous gives 1, so
				// _firstWrap becomes 1.
				if (_currentWrap < _firstWrap && _currentWrap >= 0)
				{
					_firstWrap--;
					ResetWrapSelection();
				}
			}
			else if (action == "Next")
			{
				_currentWrap++;
				// With _firstWrap 0 and _currentWrap 2 in a list of 5, Next gives 3, which is past
				// the third button, so the window shifts to start at 1. At the list end, the clamp
				// below undoes the step instead.
				if (_currentWrap > _firstWrap + 2 && _currentWrap < _giftWraps.Count)
				{
					_firstWrap++;
					ResetWrapSelection();
				}
			}
			else if (action.Contains("Selection"))
			{
				// An action such as "Selection2" maps to its button's position in the window:
				// _currentWrap = _firstWrap + 1.
				action = action.Replace("Selection", string.Empty);
				int selectionNumber = int.Parse(action);
				_currentWrap = _firstWrap + selectionNumber - 1;
			}
			// Clamping keeps the index in range after Previous at 0 or Next at the last wrap.
			_currentWrap = Mathf.Clamp(_currentWrap, 0, _giftWraps.Count - 1);
			// Highlights the button whose offset from _firstWrap equals the selection. It reads
			// _giftWraps up to _firstWrap + 2, so the list needs at least three entries.
			for (int i = 0; i < _uiWrapButton.Length; i++)
			{
				_uiWrapButton[i].ButtonSelection(i == _currentWrap - _firstWrap);
				ItemDescription itemFromPrefabName = GameGlobals.ItemHandler.GetItemFromPrefabName(_giftWraps[_firstWrap + i].name);
				if (itemFromPrefabName != null && itemFromPrefabName.GetPrice() != 0)
				{
					// A paid wrap shows its price on a currency background: index 1 for NC, index
					// 0 otherwise. A free or unknown wrap gets index 2 and no text.
					_uiWrapBackground[i].Style.normal.background = ((itemFromPrefabName.Currency != CurrencyType.NC) ? WrapBackgroundCurrency[0] : WrapBackgroundCurrency[1]);
					_uiWrapBackground[i].Content.text = itemFromPrefabName.GetPrice().ToString();
				}
				else
				{
					_uiWrapBackground[i].Style.normal.background = WrapBackgroundCurrency[2];
					_uiWrapBackground[i].Content.text = string.Empty;
				}
			}
			if (currentWrap != _currentWrap)
			{
				// The old instance is destroyed before the new one is created, so only one preview
				// object exists at a time.
				Object.DestroyImmediate(_displayWrapping);
				SetWrappingDisplay(_currentWrap);
				_lastUseTime = Time.time;
				_displayWrapping.SendMessage("EnableRenderer", true, SendMessageOptions.DontRequireReceiver);
				_displayWrapping.SendMessage("OnUse", string.Empty, SendMessageOptions.DontRequireReceiver);
				SetTotalPrice();
			}
		}
	}

	public void GiftWrapSelected()
	{
		int result = 0;
		int result2 = 0;
		// The totals are read back from the label text that SetTotalPrice wrote; a failed parse
		// leaves 0.
		int.TryParse(_uiPriceNick.GetText(), out result);
		int.TryParse(_uiPriceBanana.GetText(), out result2);
		// Cash is checked before NC, so when both fall short only the banana error is shown.
		if (GameGlobals.CharacterInfos.PlayerInfos.Character.Cash < result2)
		{
			GameFlow.HUDWindow.PlayUISound("OnBuyError");
			_serverResponse = _msgBananaError;
		}
		else if (GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < result)
		{
			GameFlow.HUDWindow.PlayUISound("OnBuyError");
			_serverResponse = _msgNcError;
		}
		else
		{
			UIGiftingCard component = GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>();
			// The wrap's item id, its texture and both totals go to the gift card, then this
			// window hides. The return skips the error dialog.
			component.SetGiftWrap(GameGlobals.ItemHandler.GetItemFromPrefabName(_giftWraps[_currentWrap].name).ItemId, _giftWrapsTextures[_currentWrap], result2, result);
			_mainContainer.SetDisplay(false);
			return;
		}
		if (!string.IsNullOrEmpty(_serverResponse))
		{
			// The dialog targets this object, so its answer comes back through OnConfirmation.
			GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.VendorIndication, base.gameObject, _serverResponse, null, ConfirmationDefines.ConfirmationButton.No, null);
		}
	}

	public void OnGiftWrapsDownloaded(string name, object data)
	{
		_mainContainer.SetDisplay(true);
		_uiNextButton.SetDisplay(true);
		// The bundle's main asset carries a GiftingWrapSettings list. Only wraps flagged
		// CanBeGiftedByPlayers are kept, each appended to both lists at the same index so a wrap
		// and its texture stay paired.
		GameObject wrapsAsset = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
		GiftingWrapSettings wrapSettings = wrapsAsset.GetComponent<GiftingWrapSettings>();
		for (int i = 0; i < wrapSettings.WrapsSettings.Count; i++)
		{
			if (wrapSettings.WrapsSettings[i].CanBeGiftedByPlayers)
			{
				_giftWraps.Add(wrapSettings.WrapsSettings[i].WrapObject);
				_giftWrapsTextures.Add(wrapSettings.WrapsSettings[i].WrapTextures);
			}
		}
		for (int j = 0; j < _uiWrapButton.Length; j++)
		{
			_uiWrapButton[j].ButtonSelection(j == _currentWrap - _firstWrap);
		}
		ResetWrapSelection();
		for (int k = 0; k < _uiWrapButton.Length; k++)
		{
			_uiWrapButton[k].ButtonSelection(k == _currentWrap - _firstWrap);
			ItemDescription itemFromPrefabName = GameGlobals.ItemHandler.GetItemFromPrefabName(_giftWraps[_firstWrap + k].name);
			if (itemFromPrefabName != null && itemFromPrefabName.GetPrice() != 0)
			{
				_uiWrapBackground[k].Style.normal.background = ((itemFromPrefabName.Currency != CurrencyType.NC) ? WrapBackgroundCurrency[0] : WrapBackgroundCurrency[1]);
				_uiWrapBackground[k].Content.text = itemFromPrefabName.GetPrice().ToString();
			}
			else
			{
				_uiWrapBackground[k].Style.normal.background = WrapBackgroundCurrency[2];
				_uiWrapBackground[k].Content.text = string.Empty;
			}
		}
		// The first wrap in the list is previewed. _lastUseTime is set so that Update resends
		// OnUse three seconds later.
		SetWrappingDisplay(0);
		_lastUseTime = Time.time;
		_displayWrapping.SendMessage("EnableRenderer", true, SendMessageOptions.DontRequireReceiver);
		_displayWrapping.SendMessage("OnUse", string.Empty, SendMessageOptions.DontRequireReceiver);
	}

	private void SetWrappingDisplay(int index)
	{
		// Wraps are spawned at a fixed point near the backdrop placed in Awake, at the height the
		// borrowed camera was moved beside.
		_displayWrapping = (GameObject)Object.Instantiate(_giftWraps[index], new Vector3(-11.5f, 9999.24f, 2f), Quaternion.Euler(new Vector3(0f, 0f, 0f)));
	}

	private void ResetWrapSelection()
	{
		for (int i = 0; i < _uiWrapIcons.Length; i++)
		{
			// Each of the three icons shows the texture at _firstWrap + i, and the totals are then
			// recomputed.
			_uiWrapIcons[i].Style.normal.background = _giftWrapsTextures[_firstWrap + i];
		}
		SetTotalPrice();
	}

	public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		// Whichever of the NPC trade or cash shop menus is found open first has its UI disabled
		// before the dialog closes. With neither open, a warning is logged and the dialog is left
		// open.
		if (GameFlow.HUDWindow.Trade2NPC.Menu != null)
		{
			GameFlow.HUDWindow.Trade2NPC.Menu.GetComponent<UIContainer>().SetEnableUI(false);
		}
		else if (GameFlow.HUDWindow.CashShop.Menu != null)
		{
			GameFlow.HUDWindow.CashShop.Menu.GetComponent<UIContainer>().SetEnableUI(false);
		}
		else
		{
			Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
			return;
		}
		GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
	}

	private void OnDisable()
	{
		// Undoes Awake: the preview and backdrop instances are destroyed, and the camera gets back
		// its saved position, texture and field of view.
		if (_displayWrapping != null)
		{
			Object.DestroyImmediate(_displayWrapping);
		}
		if (_wrapCamera != null)
		{
			_wrapCamera.transform.position = _camBackUpPos;
			_wrapCamera.targetTexture = _camBackUpTexture;
			_wrapCamera.fieldOfView = _camBackUpFOV;
		}
		if (_wrapCameraBackground != null)
		{
			Object.DestroyImmediate(_wrapCameraBackground);
		}
	}
}
