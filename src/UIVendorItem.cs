/*
 * Drives a single vendor item display, either a grid tile or a confirmation-window entry. Awake
 * caches child labels by name. SetItemPrice then sets the background, the price text and the
 * stored background textures. SetItemPreviewIcon sets the icon, rarity, level lock, sale display
 * and cart state. The locked path calls SetGreyedOut, which reads the textures that SetItemPrice
 * stored, so SetItemPrice should be called first. SetItemInteractionMessages wires the click and
 * double-click messages shared by the selection, cart and gift buttons.
 */
using System;
using UnityEngine;
using A2m.Server;


public class UIVendorItem : UIContainer {
	public UIButton ItemSelection;
	public UIButton GiftButton;
	public UIButton ShopCartButton;
	
	public Texture2D[] LevelBackgroundTextures;
	public Texture2D TryOnClothing;
	public Texture2D TakeOffClothing;

	public Texture2D[] ItemRarityBackground;
	public Texture2D[] ItemRarityBackgroundGreyedout;

	/// <summary>
	/// When this is true, the confirmation-window coordinates are used for the price, discount and
	/// slash labels instead of the tile coordinates.
	/// </summary>
	public bool IsConfirmationWindow = false;

	private UILabel _itemPriceLabel = null;
	private UILabel _previewIconLabel = null;
	private UILabel _nameLabel = null;
	private UILabel _rarety = null;
	private UILabel _background = null;
	private UILabel _levelRequiredLabel = null;
	private UILabel _greyOutIconLabel = null;
	private UILabel _levelLock = null;
	private UILabel _saleTag = null;
	private UILabel _limitedEditionTag = null;
	private UIItemInspector _previewIconInsp = null;
	private UIMouseEventsHandler _mouseEventsHandler = null;
	private UILabel _itemDiscountPriceLabel = null;
	private UILabel _itemOriginalPriceSlashGraphic = null;
	private UIButton _greyedOutShoppingCartButton = null;
	private string _itemId;
	private UILabel _memberPetLockIcon;

	/// <summary>
	/// These are positions inside each label's render window. The first set is for tiles and the
	/// second for the confirmation window.
	/// </summary>
	private static Vector2 ITEM_DISCOUNT_LABEL_POS = new Vector2 (22.0f, 133.0f);
	private static Vector2 ITEM_PRICE_LABEL_POS = new Vector2 (15.0f, 133.0f);
	private static Vector2 ITEM_PRICE_LABEL_POS_ON_DISCOUNT = new Vector2 (35.0f, 133.0f);
	private static Vector2 ITEM_PRICE_SLASH_POS = new Vector2 (21.0f, 134.0f);

	private static Vector2 CONFIRMATION_WINDOW_ITEM_DISCOUNT_LABEL_POS = new Vector2 (190.0f, 62.0f);
	private static Vector2 CONFIRMATION_WINDOW_ITEM_PRICE_LABEL_POS = new Vector2 (142.0f, 62.0f);
	private static Vector2 CONFIRMATION_WINDOW_ITEM_PRICE_LABEL_POS_ON_DISCOUNT = new Vector2 (142.0f, 62.0f);
	private static Vector2 CONFIRMATION_WINDOW_ITEM_PRICE_SLASH_POS = new Vector2 (142.0f, 65.0f);

	/// <summary>
	/// These values index LevelBackgroundTextures: 0 for unlocked and 1 for locked.
	/// </summary>
	private enum LevelLockStates {
		Unlocked,
		Locked
	}
	
	/// <summary>
	/// These are stored by SetItemPrice and SetLimitedEdition so that SetGreyedOut can switch
	/// between them.
	/// </summary>
	private Texture2D _regularBackgroundTexture;
	private Texture2D _greyOutBackgroundTexture;
	private bool _localized;

	public UILabel GetPreviewIconLabel() {
		return _previewIconLabel;
	}

	public UIItemInspector GetPreviewIconInsp() {
		return _previewIconInsp;
	}

	public void SetDrag(bool isActivate) {
		_mouseEventsHandler.Drag = isActivate;
	}

	public void SetItemName(string name) {
		_nameLabel.SetText(name);
	}

	public void HideItemPrice() {
		_itemPriceLabel.SetDisplay(false);
	}

	public void SetHoverTexture(Texture2D hoverTexture) {
		ItemSelection.ChangeHoverBackground(hoverTexture);
	}

	public string GetItemIdAsString() {
		return _itemId;
	}

	public override void Awake() {
		base.Awake();
		// The children v_ItemPrice, v_PreviewIcon, v_Name, v_Rarety and v_Background are looked up
		// without null checks, so they must exist. The children below are optional, and their
		// fields stay null when a child is absent.
		_mouseEventsHandler = GetComponentInChildren<UIMouseEventsHandler>();
		_itemPriceLabel = transform.FindChild("v_ItemPrice").GetComponent<UILabel>();
		_previewIconLabel = transform.FindChild("v_PreviewIcon").GetComponent<UILabel>();
		_previewIconInsp = transform.FindChild("v_PreviewIcon").GetComponent<UIItemInspector>();
		_nameLabel = transform.FindChild("v_Name").GetComponent<UILabel>();
		_rarety = transform.FindChild("v_Rarety").GetComponent<UILabel>();
		_background = transform.FindChild("v_Background").GetComponent<UILabel>();
		
		if(transform.FindChild("v_MemberPetLockIcon") != null) {
			_memberPetLockIcon = transform.FindChild("v_MemberPetLockIcon").GetComponent<UILabel>();
			_memberPetLockIcon.SetDisplay(false);
		}

		if (transform.FindChild("v_LevelRequired") != null) {
			_levelRequiredLabel = transform.FindChild("v_LevelRequired").GetComponent<UILabel>();
		}

		if (transform.FindChild("v_LevelLock") != null) {
			_levelLock = transform.FindChild("v_LevelLock").GetComponent<UILabel>();
		}

		if (transform.FindChild("v_SaleTag") != null) {
			_saleTag = transform.FindChild("v_SaleTag").GetComponent<UILabel>();
			_saleTag.SetDisplay(false);
		}

		if (transform.FindChild("v_DiscountTag") != null) {
			_limitedEditionTag = transform.FindChild("v_DiscountTag").GetComponent<UILabel>();
			_limitedEditionTag.SetDisplay(false);
		}

		if (transform.FindChild("v_ItemDiscountPrice")) {
			_itemDiscountPriceLabel = transform.FindChild("v_ItemDiscountPrice").GetComponent<UILabel>();
			_itemDiscountPriceLabel.SetDisplay(false);
		}

		if (transform.FindChild ("v_GreyOutLayer")) {
			_greyOutIconLabel = transform.FindChild ("v_GreyOutLayer").GetComponent<UILabel> ();
		}

		if (transform.FindChild("v_ItemOriginalPriceSlash")) {
			_itemOriginalPriceSlashGraphic = transform.FindChild("v_ItemOriginalPriceSlash").GetComponent<UILabel>();
			_itemOriginalPriceSlashGraphic.SetDisplay(false);
		}

		if (transform.FindChild("v_GreyedOutCartButton")) {
			_greyedOutShoppingCartButton = transform.FindChild("v_GreyedOutCartButton").GetComponent<UIButton>();
			_greyedOutShoppingCartButton.SetDisplay(false);
		}
	}

	/// <summary>
	/// This holds a localization key until LocaliseText overwrites it, through the out parameter,
	/// with the looked-up text. The _localized flag keeps that lookup to a single pass.
	/// </summary>
	string _vendorItemFree = "VENDOR_ITEM_FREE";
	void LocaliseText() {
		if (!_localized) {
			GameGlobals.LocalizationHandler.GetUIText(_vendorItemFree, out _vendorItemFree);
			_localized = true;
		}
	}
	
	public void SetDragInfo(Texture2D texture, string prefabName) {
		_mouseEventsHandler.SetDragInfo(texture, prefabName);
	}
	
	/// <summary>
	/// Every overload forwards to SetItemPreviewIconWithCashShop, passing false for any flag it
	/// does not take.
	/// </summary>
	public void SetItemPreviewIcon(Texture2D icon, int rarity, int levelRequired, A2m.Server.TribeType tribe, string tradeItemId, int discountedPrice) {
		SetItemPreviewIconWithCashShop(icon, rarity, levelRequired, tribe, tradeItemId, discountedPrice, false, false, false);
	}

	public void SetItemPreviewIcon(Texture2D icon, int rarity, int levelRequired, A2m.Server.TribeType tribe, string tradeItemId, int discountedPrice, bool hasTrailPass, bool isInTutorial, bool hasItemAlready) {
		SetItemPreviewIconWithCashShop(icon, rarity, levelRequired, tribe, tradeItemId, discountedPrice, hasTrailPass, isInTutorial, hasItemAlready);
	}

	public void SetItemPreviewIcon(Texture2D icon, int rarity, int levelRequired, A2m.Server.TribeType tribe, string tradeItemId, int discountedPrice, bool hasTrailPass, bool isInTutorial) {
		SetItemPreviewIconWithCashShop(icon, rarity, levelRequired, tribe, tradeItemId, discountedPrice, hasTrailPass, isInTutorial, false);
	}

	public void SetMemberPetLockIcon(bool display) {
		if(_memberPetLockIcon != null) {
			_memberPetLockIcon.SetDisplay(display);
		}
	}

	private void SetItemPreviewIconWithCashShop(Texture2D icon, int rarity, int levelRequired, 
		A2m.Server.TribeType tribe, string tradeItemId, int discountedPrice, bool hasTrailPass, bool isInTutorial, bool hasItemAlready) {
		_previewIconLabel.ChangeNormalBackground(icon);
		_itemId = tradeItemId;

		// If either inspector-assigned rarity array is empty, the HUD window's rarity backgrounds
		// are used instead. Rarity is 1-based, so rarity 1 maps to index 0.
		if (ItemRarityBackground.Length.Equals (0) || ItemRarityBackgroundGreyedout.Length.Equals(0)) {
			_rarety.ChangeNormalBackground (GameFlow.HUDWindow.ItemRarityBackground [rarity - 1]);
		}		


		// Everything below runs only when the tile has a level-required label. Without one, only
		// the icon, the id and possibly the rarity are set.
		if (_levelRequiredLabel != null) {
			//exemption for pets
			ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(Int32.Parse(_itemId));

			if (item.CategoryId == ItemCategory.PET) {
				_levelRequiredLabel.SetDisplay(false);
			} else {
				_levelRequiredLabel.SetDisplay(true);
			}

			if (_saleTag != null) {
				// The discount and slash labels are used here without null checks, so any tile
				// that has a sale tag needs both of those children.
				if (!discountedPrice.Equals (-1)) {
					_saleTag.SetDisplay (true);
					Vector2 discountLabelPos;
					Vector2 priceLabelPos;
					Vector2 priceSlashPos;


					if (IsConfirmationWindow) {
						discountLabelPos = CONFIRMATION_WINDOW_ITEM_DISCOUNT_LABEL_POS;
						priceLabelPos = CONFIRMATION_WINDOW_ITEM_PRICE_LABEL_POS;
						priceSlashPos = CONFIRMATION_WINDOW_ITEM_PRICE_SLASH_POS;
					} else {
						discountLabelPos = ITEM_DISCOUNT_LABEL_POS;
						priceLabelPos = ITEM_PRICE_LABEL_POS;
						priceSlashPos = ITEM_PRICE_SLASH_POS;
					}

					_itemDiscountPriceLabel.RenderWindow.WindowParams.x = discountLabelPos.x;
					_itemDiscountPriceLabel.RenderWindow.WindowParams.y = discountLabelPos.y;
					_itemDiscountPriceLabel.Style.alignment = TextAnchor.UpperRight;

					_itemPriceLabel.RenderWindow.WindowParams.x = priceLabelPos.x;
					_itemPriceLabel.RenderWindow.WindowParams.y = priceLabelPos.y;
					_itemPriceLabel.Style.alignment = TextAnchor.UpperLeft;

					_itemOriginalPriceSlashGraphic.RenderWindow.WindowParams.x = priceSlashPos.x;
					_itemOriginalPriceSlashGraphic.RenderWindow.WindowParams.y = priceSlashPos.y;

					// Only the discount text is set here; the price label keeps the regular price
					// written by SetItemPrice, which the slash graphic crosses out.
					_itemDiscountPriceLabel.SetText (GameFlow.GetFormattedCount(discountedPrice));
					_itemOriginalPriceSlashGraphic.SetDisplay (true);
					_itemDiscountPriceLabel.SetDisplay (true);
				} else {
					_saleTag.SetDisplay (false);
					_itemOriginalPriceSlashGraphic.SetDisplay (false);
					_itemDiscountPriceLabel.SetDisplay (false);
				}
			}

			// The unlocked path applies when the character meets the level requirement and is not
			// in the tutorial. In the tutorial, every item takes the locked path.
			if(GameGlobals.CharacterInfos.HasLevelNeeded(levelRequired) && !isInTutorial) { 
				if (_levelRequiredLabel != null) {
					_levelRequiredLabel.SetTextColor (new Color (50.0f / 255.0f, 39.0f / 255.0f, 39.0f / 255.0f, 1.0f));
				}

				// The net effect is that the cart is greyed out when hasTrailPass or
				// hasItemAlready is true.
				if (!hasTrailPass) {
					GreyOutShoppingButton (hasItemAlready, tradeItemId);
				}
				else {
					GreyOutShoppingButton(hasTrailPass, tradeItemId);
				}

				if (_levelLock != null) {
					_levelLock.SetDisplay(false);
				}
				
				if (LevelBackgroundTextures != null && LevelBackgroundTextures.Length > 0) {
					_levelRequiredLabel.ChangeNormalBackground (LevelBackgroundTextures [(int)LevelLockStates.Unlocked]);
				}

				if (ItemRarityBackground.Length > 0) {
					// Rarity indexes this array 1-based as well, so rarity 3 uses element 2.
					_rarety.ChangeNormalBackground(ItemRarityBackground[rarity - 1]);
				}

				if (_greyOutIconLabel != null) {
					_greyOutIconLabel.SetDisplay (false);
				}

				_previewIconLabel.SetColor (Color.white);
			} 
			else {
				_levelRequiredLabel.SetTextColor (new Color (50.0f / 255.0f, 39.0f / 255.0f, 39.0f / 255.0f, 1.0f));

				if (_levelLock != null) {
					_levelLock.SetDisplay(true);
				}
				
				// Locked items get the grey background, a lock icon, a gray icon tint and the
				// locked level background.
				SetGreyedOut(true);

				// Empty double-click message and data make SetItemInteractionMessages disable the
				// cart and gift buttons.
				SetItemInteractionMessages("Equip", tradeItemId, string.Empty, string.Empty);

				if (LevelBackgroundTextures != null && LevelBackgroundTextures.Length > 0) {
					_levelRequiredLabel.ChangeNormalBackground (LevelBackgroundTextures [(int)LevelLockStates.Locked]);
				}

				if (ItemRarityBackgroundGreyedout.Length > 0) {
					_rarety.ChangeNormalBackground(ItemRarityBackgroundGreyedout[rarity - 1]);
				}

				_previewIconLabel.SetColor (Color.gray);

				if (_greyOutIconLabel != null) {
					_greyOutIconLabel.SetDisplay (false);
				}
			}

			_levelRequiredLabel.SetText(levelRequired.ToString());
		}
	}

	private void GreyOutShoppingButton(bool greyOutButton, string tradeItemId) {
		// Tiles without a greyed cart child keep their current button state and messages.
		if (_greyedOutShoppingCartButton == null) return;
		
		if (greyOutButton) {
			_greyedOutShoppingCartButton.SetDisplay(true);
			ShopCartButton.SetDisplay (false);
			// The double-click message is empty but the data is not, so SetItemInteractionMessages
			// still enables the gift button. The cart button is enabled but hidden, with an empty
			// message.
			SetItemInteractionMessages("Equip", tradeItemId, string.Empty, tradeItemId);
		} else {
			_greyedOutShoppingCartButton.SetDisplay(false);
			ShopCartButton.SetDisplay(true);
			SetItemInteractionMessages("Equip", tradeItemId, "BuyItem", tradeItemId);
		}
	}

	public void SetItemPrice(CurrencyType currencyType, int itemPrice, Texture2D texture, Texture2D clickTexture = null,  Texture2D hoverTexture = null, Texture2D greyOutTexture = null) {
		LocaliseText();

		_background.ChangeNormalBackground(texture);

		if (ItemSelection != null) {
			ItemSelection.FlashOnClick = clickTexture;
			// The selection effect reuses the click texture.
			ItemSelection.ChangeHoverBackground(hoverTexture);
			ItemSelection.SelectionFX = ItemSelection.FlashOnClick;
		}

		// Any price of zero or less shows the localized free text. For example, 0 shows the free
		// text and 1500 shows the formatted count.
		if(itemPrice <= 0) {
			_itemPriceLabel.SetText(_vendorItemFree);
		} else {
			_itemPriceLabel.SetText(GameFlow.GetFormattedCount(itemPrice));
		}
		_itemPriceLabel.Style.padding.right = 5;
		
		_regularBackgroundTexture = texture;
		_greyOutBackgroundTexture = greyOutTexture;

		// On tiles with a limited-edition tag, the price label is moved and centred every time,
		// and the tag is hidden. SetLimitedEdition shows it again, and a later SetItemPreviewIcon
		// with a discount moves the price label again.
		if (_limitedEditionTag != null) {
			if (IsConfirmationWindow) {
				_itemPriceLabel.RenderWindow.WindowParams.x = CONFIRMATION_WINDOW_ITEM_PRICE_LABEL_POS_ON_DISCOUNT.x;
				_itemPriceLabel.RenderWindow.WindowParams.y = CONFIRMATION_WINDOW_ITEM_PRICE_LABEL_POS_ON_DISCOUNT.y;
				
			} else {
				_itemPriceLabel.RenderWindow.WindowParams.x = ITEM_PRICE_LABEL_POS_ON_DISCOUNT.x;
				_itemPriceLabel.RenderWindow.WindowParams.y = ITEM_PRICE_LABEL_POS_ON_DISCOUNT.y;
			}
			
			_itemPriceLabel.Style.alignment = TextAnchor.UpperCenter;
            _limitedEditionTag.SetDisplay(false);

        }
	}

    /// <summary>
    /// This requires the v_DiscountTag child. It also replaces the stored regular texture, so
    /// SetGreyedOut(false) restores the limited-edition background.
    /// </summary>
    public void SetLimitedEdition(Texture2D itemBackgroundTexture) {
        _background.ChangeNormalBackground(itemBackgroundTexture);
        _regularBackgroundTexture = itemBackgroundTexture;
        _limitedEditionTag.SetDisplay(true);
    }
    
    public void SetItemInteractionMessages(string messageOnClick, string messageDataOnClick, string messageOnDoubleClick, string messageDataOnDoubleClick) {
		if (ShopCartButton != null && GiftButton != null) {
			// The cart and gift buttons are disabled only when both double-click arguments are
			// empty. Otherwise the gift button always sends "Gift" with the double-click data.
			if(messageOnDoubleClick.Equals(String.Empty) && messageDataOnDoubleClick.Equals(String.Empty)) {
				ShopCartButton.enabled = false;
				GiftButton.enabled = false;
			}
			else {
				GiftButton.enabled = true;
				GiftButton.MessageOnClick = "Gift";
				GiftButton.MessageDataOnClick = messageDataOnDoubleClick;

				ShopCartButton.enabled = true;
				ShopCartButton.MessageOnClick = messageOnDoubleClick;
				ShopCartButton.MessageDataOnClick = messageDataOnDoubleClick;
			}
		}

		if (ItemSelection != null) {
			ItemSelection.MessageOnDoubleClick = messageOnDoubleClick;
			ItemSelection.MessageDataOnDoubleClick = messageDataOnDoubleClick;
			ItemSelection.MessageOnClick = messageOnClick;
			ItemSelection.MessageDataOnClick = messageDataOnClick;
			// The selection button always uses double-click, so buying is bound to a double-click
			// and the single click sends the click message.
			ItemSelection.UseDoubleClick = true;
		}
	}
	public void ChangeToTryOnClothing() {
		// Both textures must be assigned, even though only one is applied here.
		if(TryOnClothing != null && TakeOffClothing != null) {
			ItemSelection.ChangeHoverBackground(TryOnClothing);
		}
	}
	
	public void ChangeToTakeOffClothing() {
		if(TryOnClothing != null && TakeOffClothing != null) {
			ItemSelection.ChangeHoverBackground(TakeOffClothing);
		}
	}
	
	public void SetGreyedOut(bool greyOut) {
		// When no grey texture was stored, greying out falls back to the regular background.
		_background.ChangeNormalBackground(greyOut && _greyOutBackgroundTexture != null ? _greyOutBackgroundTexture : _regularBackgroundTexture);
	}
}
