/*
 * Shows one or more keys the player can buy, with their combined price and level requirement, and
 * asks for confirmation before buying them from the shop. SetKey fills the labels and stores the
 * keys in _keys; on the first call it also finds the child widgets and loads the localized text.
 * BuyKey compares the summed price with the character's ZenveLin. If the balance is too low it
 * opens registration or a ZenveLin window; otherwise it opens a Vendor confirmation.
 * OnConfirmation receives the answer and, on accept, buys one of each key in _keys, so SetKey must
 * run before either method.
 */
using A2m.Server;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[AddComponentMenu("UI/HUD/Windows/UIInstantPassBuy")]
public class UIInstantPassBuy : MonoBehaviour, IInspectable {

	/// <summary>
	/// Icon used in place of an item icon when more than one key is shown, both on the label and in
	/// the inspector.
	/// </summary>
	public Texture2D PremiumKeyTexture;

	public string VendorCatalog;

	/// <summary>
	/// These widgets are found by child name in Initialize and stay null until the first SetKey
	/// call.
	/// </summary>
	protected UILabel _keyCount;
	protected UILabel _keyLabel;
	protected UILabel _priceLabel;
	protected UILabel _descriptionLabel;
	protected UILabel _levelLabel;

	protected UIButton _buyKeyButton;

	/// <summary>
	/// Keys currently offered, set by SetKey and read by BuyKey, OnConfirmation and
	/// PreProcessInspectorContent; each one is bought with quantity 1.
	/// </summary>
	protected List<ItemDescription> _keys;

	/// <summary>
	/// Makes Initialize run only once. Localization overwrites each key with its text, so a second
	/// run would look up text as if it were a key.
	/// </summary>
	protected bool _init = false;

	/// <summary>
	/// BuyKey compares its argument with this value only to choose which analytics event to log.
	/// </summary>
	public static string BUY_KEY_FROM_QUEST = "From Quest";

	#region Localization
	/// <summary>
	/// Each field starts as a localization key, and Localization replaces it in place with the
	/// display text.
	/// </summary>
	private string _msgNcError = "v_NCERROR";

	/// <summary>
	/// BuyKey expects this text to contain &lt;AND_MARKER&gt;…&lt;/AND_MARKER&gt;,
	/// &lt;BANANA_PRICE&gt; and &lt;NC_PRICE&gt;.
	/// </summary>
	private string _msgConfirmBuy1Item = "V_CONFIRMBUY1ITEM";
	private string _msgConfirmBuyFree1Item = "V_CONFIRMBUYFREE1ITEM";

	/// <summary>
	/// Used as a format string, with the level range text filling {0}.
	/// </summary>
	private string _levelRequired = "PASS_LEVELREQUIRED";
	private string _eWalletDown = "Buy_NC_Item_Ewallet_Down";

	/// <summary>
	/// Every "1" in this text is replaced with the key count; with 3 keys, each "1" becomes "3".
	/// </summary>
	private string _setOfKeys = "SET_OF_KEYS";
	
	/// <summary>
	/// PreProcessInspectorContent expects this text to contain a
	/// &lt;KEY_REQUIRED_LIST&gt;…&lt;/KEY_REQUIRED_LIST&gt; block.
	/// </summary>
	private string _keyInspectDescription = "KEYS_DESCRIPTION";
	
	private string _buyKeys = "TRAILPASSES";

	private string _vendorItemFree = "VENDOR_ITEM_FREE";
	#endregion

	#region Inspector Content update

	void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos) {
	}

	void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos) {
	}

	#endregion

	#region MonoBehaviour
	/// <summary>
	/// Requests a balance refresh before any purchase check, and subscribes to subscription
	/// changes; OnDisable removes the handler.
	/// </summary>
	void Awake() {
		GameGlobals.CharacterHandler.RefreshNcBalance();
		GameGlobals.CharacterHandler.OnEwSubscriptionStatusChange += OnEwSubscriptionStatusChange;
	}

	/// <summary>
	/// Sets _init before the lookups. A missing child name makes GetComponent fail with a
	/// NullReferenceException.
	/// </summary>
	protected virtual void Initialize() {
		_init = true;

		_keyCount = transform.FindChild("KeyQuantity").GetComponent<UILabel>();
		_keyLabel = transform.FindChild("KeyLabel").GetComponent<UILabel>();
		_priceLabel = transform.FindChild("PriceLabel").GetComponent<UILabel>();
		_descriptionLabel = transform.FindChild("DescriptionLabel").GetComponent<UILabel>();
		_levelLabel = transform.FindChild("LevelLabel").GetComponent<UILabel>();
		_buyKeyButton = transform.FindChild("BuyKeyButton").GetComponent<UIButton>();

		Localization();
	}

	/// <summary>
	/// Each call passes a field's key and writes the returned text back into that same field.
	/// </summary>
	protected virtual void Localization() {

		GameGlobals.LocalizationHandler.GetUIText(_msgNcError, out _msgNcError);

		GameGlobals.LocalizationHandler.GetUIText(_msgConfirmBuy1Item, out _msgConfirmBuy1Item);
		GameGlobals.LocalizationHandler.GetUIText(_msgConfirmBuyFree1Item, out _msgConfirmBuyFree1Item);

		GameGlobals.LocalizationHandler.GetUIText(_levelRequired, out _levelRequired);
		GameGlobals.LocalizationHandler.GetUIText(_eWalletDown, out _eWalletDown);

		GameGlobals.LocalizationHandler.GetUIText(_setOfKeys, out _setOfKeys);
		GameGlobals.LocalizationHandler.GetUIText(_keyInspectDescription, out _keyInspectDescription);
		GameGlobals.LocalizationHandler.GetUIText(_buyKeys, out _buyKeys);

		GameGlobals.LocalizationHandler.GetUIText(_vendorItemFree, out _vendorItemFree);
	}

	/// <summary>
	/// Takes only the first item id of each portal condition, so there is one key per condition;
	/// the destination level is passed on for the level label.
	/// </summary>
	public virtual void SetKey(PortalInfos portalInfos) {
		List<ItemDescription> keys = new List<ItemDescription>();
		foreach (PortalCondition condition in portalInfos.Conditions) {
			keys.Add(GameGlobals.ItemHandler.GetItemFromId(condition.ItemIds[0]));
		}

		WorldGraphDefines.LevelInfo destinationLevelInfos = GameFlow.WorldGraph.GetDestinationInfoLevel(portalInfos);
		
		SetKey(keys, destinationLevelInfos);
	}
	
	public virtual void SetKey(List<ItemDescription> keyInformations, WorldGraphDefines.LevelInfo levelInfos) {
		if(!_init)
			Initialize();

		_keys = keyInformations;

		// Single key: shows the item's own icon and name. The count label and the button text are
		// left unchanged.
		if(_keys.Count == 1) {
			ItemDescription key = _keys[0];
			_keyLabel.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(key.PrefabName);
			_keyLabel.GetComponent<UIItemInspector>().SetItem(key);

			_descriptionLabel.Content.text = key.ItemName;

		} else {
			// Several keys: the count shows the number, for example "3", and the premium texture
			// stands in for the item icon.
			_keyCount.SetDisplay(true);
			_keyCount.SetText(keyInformations.Count.ToString());

			_keyLabel.Style.normal.background =  PremiumKeyTexture;
			UIItemInspector inspector = _keyLabel.GetComponent<UIItemInspector>();
			inspector.ItemIcon = PremiumKeyTexture;
			inspector.DefaultName = "SET_OF_KEYS";

			_descriptionLabel.Content.text = _setOfKeys.Replace("1", keyInformations.Count.ToString());
			_buyKeyButton.SetText(_buyKeys);
		}

		// A null level hides the level label instead of filling it.
		if( levelInfos != null ) {
			string levelRange = GameFlow.TextProcessor.GetLevelRangeText(string.Empty, levelInfos.Difficulty, false);
			_levelLabel.Content.text = string.Format(_levelRequired, levelRange);
		} else {
			_levelLabel.SetDisplay( false );
		}

		// Price
		int finalPrice = this.GetPrice(keyInformations);

		// Zero or a negative total shows the free text; two keys at 50 each show the formatted
		// value 100.
		if(finalPrice <= 0) {
			_priceLabel.Content.text = _vendorItemFree;
		} else {
			_priceLabel.Content.text = GameFlow.GetFormattedCount(finalPrice);
		}
	}

	/// <summary>
	/// Sums each key's own GetPrice; an empty list gives 0, which SetKey shows as free.
	/// </summary>
	protected int GetPrice(List<ItemDescription> keys) {
		int price = 0;
		foreach(ItemDescription key in keys)
			price += key.GetPrice();
		
		return price;
	}

	/// <summary>
	/// callBack must be non-null, because Equals is called on it.
	/// </summary>
	protected virtual void BuyKey(string callBack) {
		int keysPrice = this.GetPrice(_keys);
		
		if (callBack.Equals(BUY_KEY_FROM_QUEST))
		{
			Omniture.LogOmniture("MQStats.linkPremiumQuestBuyKey");
		}
		else
		{
			Omniture.LogOmniture("MQStats.linkPremiumTrailBuyKey");        
		}

		// ZENVELIN
		if (GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < keysPrice )
		{
			// Guest have to register
			if(!GameGlobals.CharacterInfos.PlayerInfos.Character.Registered)
			{
				//register
				GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.RegisterFromPremium);

				Omniture.LogOmniture("MQStats.trackRegisterPopup", "premium");
			}
			else
			{
				// Opening the window with this gameObject sends the answer back to OnConfirmation
				// as a ZenveLin answer.
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.ZenveLin, gameObject, _msgNcError, null, null);
			}
				
			return;
		}

		string message = string.Empty;
		// Removes the whole <AND_MARKER> block, markers included, and the banana placeholder, and
		// puts the price in place of <NC_PRICE>; 150 becomes the formatted 150 followed by " NC".
		// Both markers must be present and in order, or Substring throws.
		if(keysPrice > 0) {
			message = _msgConfirmBuy1Item;
			string andMarkerSub = "<AND_MARKER>";
			string endAndMarkerSub = "</AND_MARKER>";
			int begin = message.IndexOf(andMarkerSub);
			int end = message.IndexOf(endAndMarkerSub);
			string andSub = message.Substring(begin, end - begin + endAndMarkerSub.Length);

			message = message.Replace("<BANANA_PRICE>", string.Empty);
			message = message.Replace(andSub, string.Empty);
			message = message.Replace("<NC_PRICE>", GameFlow.GetFormattedCount(keysPrice) + " NC");
			message = message.Replace(andMarkerSub, string.Empty);
			message = message.Replace(endAndMarkerSub, string.Empty);
		} else {
			message = _msgConfirmBuyFree1Item;
		}

		// The Vendor answer comes back to OnConfirmation, which carries out the purchase.
		GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Vendor, gameObject, message, GameFlow.HUDWindow.Currency, null);
	}

	/// <summary>
	/// Receives answers for windows opened with this gameObject; only Vendor and ZenveLin answers
	/// close their confirmation window here.
	/// </summary>
	public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer) {
		// A rejected Vendor answer only closes the confirmation window and leaves this menu open.
		if(answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Vendor) {
			if(answer.IsAccepted) {
				if(!GameFlow.DebugToolsManager.IsEwalletActive()) {
					GameFlow.HUDWindow.PopupMessage(_eWalletDown);
				} else {
					GameFlow.HUDWindow.PlayUISound("OnBuy");

					// Maps item id to quantity 1. Two keys with the same ItemId would make
					// Dictionary.Add throw.
					Dictionary<int, int> itemsList = new Dictionary<int, int>();

					foreach (ItemDescription key in _keys) {
						itemsList.Add(key.ItemId, 1);
					}

					GameGlobals.CashShopHandler.BuyItems(Cashshop.NcShop, itemsList);
					Analytics.Purchases.OnNcItemPurchase("NCMall", itemsList);

					// Logs one tracking event per key, with the key packed as JSON.
					foreach (ItemDescription key in _keys) {
						TradeItemObjectForTracking packedKey = TradeItemObjectForTracking.packageItemTracking(key);
						Omniture.LogOmniture("MQStats.buyTrailKey", LitJson.JsonMapper.ToJson(packedKey));
					}
				}

				// Runs whether or not the e-wallet was active, so the menu closes in both cases.
				GameFlow.HUDWindow.QuitMenu(gameObject);

			}
		} else if( answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.ZenveLin ) {
			if(answer.IsAccepted) {
				GameFlow.HUDWindow.QuitMenu( gameObject );
				GameFlow.HUDWindow.GetZenveLin();
			}
		} else {
			// Returns before CloseConfirmationWindow, so a window of any other type stays open.
			Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
			return;
		}
		
		// Reached for Vendor and ZenveLin answers, whether they were accepted or not.
		GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
	}
	
	/// <summary>
	/// Waits one frame, then opens the configured logout URL.
	/// </summary>
	IEnumerator Logout() {
		yield return null;
		Application.OpenURL(Configuration.LogoutUrl);
	}

	void Cancel() {
		// Closes the window the HUD holds as InstantPassBuy, not this gameObject.
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.InstantPassBuy);
	}

	public void OnDisable() {
		GameGlobals.CharacterHandler.OnEwSubscriptionStatusChange -= OnEwSubscriptionStatusChange;
	}

	/// <summary>
	/// Only a true status closes the window; false is ignored.
	/// </summary>
	private void OnEwSubscriptionStatusChange(bool subcriptionStatus) {
        if(subcriptionStatus) {
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.InstantPassBuy);
		}

	}

	#endregion

	#region IInspectable implementation

	public void PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos) {
		// Applies only to the key label and only when more than one key is shown; SetKey must have
		// run first.
		if(inspectorInfos.InspectedObject == _keyLabel.gameObject && _keys.Count > 1) {
			inspectorInfos.Description = _keyInspectDescription;
			inspectorInfos.InspectedName = _setOfKeys.Replace("1", _keys.Count.ToString());

			// All the required item keys
			string listSubOpen = "<KEY_REQUIRED_LIST>";
			string listSubClose = "</KEY_REQUIRED_LIST>";

			int begin = inspectorInfos.Description.IndexOf(listSubOpen);
			int end = inspectorInfos.Description.IndexOf(listSubClose);
			
			string keyListSub1 = inspectorInfos.Description.Substring(begin, end - begin + listSubClose.Length);

			string keyList = string.Empty; ;
			foreach(ItemDescription key in _keys) {
				// With keys A and B the list becomes "A <br>B <br>", which replaces the whole
				// marker block, markers included.
				keyList = keyList + key.ItemName + " <br>";
			}
			inspectorInfos.Description = inspectorInfos.Description.Replace(keyListSub1, keyList);
			
			inspectorInfos.InspectedIcon = PremiumKeyTexture;
		}
	}
	#endregion
}
