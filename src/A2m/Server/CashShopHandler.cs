using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The shop channel a premium purchase goes through.
	public enum Cashshop
	{
		CashShop = 0,
		NcShop = 1,
		Nc = 2,
		NC = 3,
		A2MCASH = 4,
		Premium = 5
	}

	// Premium-currency purchases and gifts. Payment is the billing service's: the client only asks,
	// the items come as inventory updates, a refusal as OnEwalletError with the service's code.
	public class CashShopHandler : Handler
	{
		public delegate void OnEwalletErrorDelegate(int httpError);
		public delegate void OnNewCashshopItemAvailableDelegate(long newestReleaseItemDate);

		public event OnEwalletErrorDelegate OnEwalletError;
		public event OnNewCashshopItemAvailableDelegate OnNewCashshopItemAvailable;

		public CashShopHandler(GameClient client, ItemHandler items) : base(client)
		{
			On(Commands.CashShopBuy, OnPurchaseAnswer);
			On(Commands.CashShopGift, OnPurchaseAnswer);
			On(Commands.CashShopNewItems, data => { if (OnNewCashshopItemAvailable != null) OnNewCashshopItemAvailable(Fields.Long(data, "releaseDate")); });
		}

		// items: item id -> quantity
		public void BuyItems(Cashshop shop, Dictionary<int, int> items)
		{
			Send(Commands.CashShopBuy, "shop", (int)shop, "items", ItemCounts(items));
		}

		public void GiftItem(Cashshop shop, string recipient, string message, int itemId, int cardType, int wrappingType)
		{
			Send(Commands.CashShopGift, "shop", (int)shop, "to", recipient, "message", message, "itemId", itemId, "card", cardType, "wrapping", wrappingType);
		}

		private void OnPurchaseAnswer(Hashtable data)
		{
			int httpError = Fields.Int(data, "httpError");
			if ((httpError != 0 || !string.IsNullOrEmpty(Fields.Error(data))) && OnEwalletError != null)
			{
				OnEwalletError(httpError);
			}
		}
	}
}
