/*
 * Declares an empty subclass of Trade2NPCVendorItemSorter, plus a small record that copies an
 * item's id, name, regular price and a currency label out of an ItemDescription.
 */
using A2m.Server;
using LitJson;

public class Trade2NPCVendorItemSorterOld : Trade2NPCVendorItemSorter
{
}

class TradeItemObjectForTrackingOld
{
	public int id;
	public string name;
	public int price;
	public string currencyType;

	public static TradeItemObjectForTrackingOld packageItemTracking(ItemDescription tradeItem)
	{
		TradeItemObjectForTrackingOld item = new TradeItemObjectForTrackingOld();
		item.id = tradeItem.ItemId;
		item.name = tradeItem.ItemName;
		item.price = tradeItem.RegularPrice;
		// Any currency other than NC or Bananas gets the label "invalid".
		if (tradeItem.Currency == CurrencyType.NC) item.currencyType = "NC";
		else if (tradeItem.Currency == CurrencyType.Bananas) item.currencyType = "bananas";
		else item.currencyType = "invalid";
		return item;
	}
}
