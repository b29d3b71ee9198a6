/*
 * Shows a confirmation window for buying one cash-shop item. Awake finds the preview widget and
 * the No and Cancel buttons. Start fills the preview from the item assigned through NcMallItem, so
 * that item must be set before Start runs. Confirmation then handles the player's answer: on
 * acceptance it buys one unit with A2MCASH, logs tracking and plays the cash shop's purchase
 * animation. On either answer it closes the confirmation menu.
 */
using static Analytics;
using LitJson;
using A2m.Server;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Trade2NPC/UINcMallPurchaseConfirmation")]
public class UINcMallPurchaseConfirmation : TutorialElement
{
    public const float INPUT_DELAY = 0.75f;

    /// <summary>
    /// Vendor id sent with the purchase tracking call, in place of a real vendor.
    /// </summary>
    public const int NC_MALL_VENDOR_ID = 101;

    /// <summary>
    /// Item id that is shown with a price of 1 and with both decline buttons hidden.
    /// </summary>
    private const int TUTORIAL_PANTS_ID = 2880;

    public Texture2D[] Backgrounds;

    private UIVendorItem _vendorItem;

    private ItemDescription _item;

    private UIButton _noButton;

    private UIButton _exitButton;

    /// <summary>
    /// Stays -1 until NcMallVendorId is assigned.
    /// </summary>
    private int _vendorId = -1;

    public int NcMallVendorId
    {
        get { return _vendorId; }
        set { _vendorId = value; }
    }

    public ItemDescription NcMallItem
    {
        get { return _item; }
        set { _item = value; }
    }

    private void Awake()
    {
        _vendorItem = transform.FindChild("VendorItem").GetComponent<UIVendorItem>();

        _noButton = transform.FindChild("No").GetComponent<UIButton>();
        _exitButton = transform.FindChild("CancelButton").GetComponent<UIButton>();
    }

    private void Start()
    {
        if (_item != null && _vendorItem != null)
        {
            // Stays -1 unless the item is inside its discount window at GameGlobals.Now.
            int discountPrice = -1;
            if (_item.IsInDiscountWindow(GameGlobals.Now))
            {
                discountPrice = _item.DiscountPrice;
            }
            _vendorItem.SetItemName(_item.ItemName);
            _vendorItem.SetItemPreviewIcon(GameFlow.IconBankManager.GetItemIcon(_item.PrefabName), _item.RarityId, _item.LevelRequired, _item.Tribe, _item.ItemId.ToString(), discountPrice);

            // For the tutorial item the displayed price is fixed to 1 and the window offers no
            // decline button.
            if (_item.ItemId == TUTORIAL_PANTS_ID)
            {
                _vendorItem.SetItemPrice(_item.Currency, 1, Backgrounds[0]);

                _noButton.SetDisplay(false);
                _exitButton.SetDisplay(false);
            }
            else
            {
                _vendorItem.SetItemPrice(_item.Currency, _item.RegularPrice, Backgrounds[0]);

                _noButton.SetDisplay(true);
                _exitButton.SetDisplay(true);
            }
        }
    }

    /// <summary>
    /// The answer arrives as text and goes through bool.Parse, which accepts "True" or "false" in
    /// any case and throws on other text before the menu is closed.
    /// </summary>
    public void Confirmation(string boolean)
    {
        if (GameFlow.HUDWindow != null)
            GameFlow.HUDWindow.PlayUISound("OnSelect");

        if (bool.Parse(boolean))
        {
            GameFlow.HUDWindow.PlayUISound("OnBuy");
            // Every confirmed purchase is for exactly one unit of the item.
            Dictionary<int, int> itemIdQuantity = new Dictionary<int, int>();
            itemIdQuantity.Add(_item.ItemId, 1);

            GameGlobals.CashShopHandler.BuyItems(Cashshop.A2MCASH, itemIdQuantity);

            TradeItemObjectForTracking item = TradeItemObjectForTracking.packageItemTracking(_item);
            // purchase tracking for NC mall purchase
            Omniture.LogOmniture("MQStats.buyProducts", new object[] { "", NC_MALL_VENDOR_ID, JsonMapper.ToJson(item), false });
            Purchases.OnNcItemPurchase("NcMall", itemIdQuantity);

            // The animation plays only when the cash shop is open and the item is not the tutorial
            // item.
            if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.CashShop))
            {
                if (_item.ItemId != TUTORIAL_PANTS_ID)
                {
                    UICashShop uiCashShop = GameFlow.HUDWindow.CashShop.Menu.GetComponentInChildren<UICashShop>();
                    uiCashShop.PlayVictoryPurchaseAnimation();
                }
            }
        }

        // Runs on both accept and decline.
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu);
    }
}
