/*
 * Flattens an item description into a tracking record holding its id, name, regular price, a
 * currency label (NC, bananas or invalid) and a status of normal or sale.
 */
using A2m.Server;

class TradeItemObjectForTracking {
	public int id;
	public string name;
	public int price;
	public string currencyType;
	public string status;
	
	
	public TradeItemObjectForTracking() {
		
	}
	
	public static TradeItemObjectForTracking packageItemTracking( ItemDescription tradeItem ) {
		TradeItemObjectForTracking tradeItemTracking = new TradeItemObjectForTracking();
		tradeItemTracking.id = tradeItem.ItemId;
		tradeItemTracking.name = tradeItem.ItemName;
		// The regular price is recorded even when the item is on sale; only the status reflects
		// the discount.
		tradeItemTracking.price = tradeItem.RegularPrice;
		if( tradeItem.Currency == CurrencyType.NCP ) {
			tradeItemTracking.currencyType = "NC";
		} else if( tradeItem.Currency == CurrencyType.BAN ) {
			tradeItemTracking.currencyType = "bananas";
		} else {
			tradeItemTracking.currencyType = "invalid";
		}
		
		// A discount price of -1 marks the item as not on sale.
		if( tradeItem.DiscountPrice.Equals(-1) ) {
			tradeItemTracking.status = "normal";
		} else {
			tradeItemTracking.status = "sale";
		}
		return tradeItemTracking;
	}
}
