namespace A2m.Server
{
	// Items side of the protocol (see Commands.cs for the conventions).
	// Item = {id:i, count:i (the new count; 0 = gone), binding:i (bound copies), expiry:l (unix seconds the delay-use timer ends, 0 = not running)}
	// The character answers (CharacterList, CharacterData) also carry equipment:[i item ids]; CharacterData adds
	// hotbar:[{slot:i, item:Item}], inventory:[Item], recipes:[{id:i, item:i, ingredients:[{item:i, count:i}]}] (ItemHandler.ReadCharacterItems).
	// NpcHandler's vendor answer: vendor = {goId:s, vendorId:i, name:s, items:[i], backstore:[i], idolsNeeded:i, idolsCollected:i, greeting:Conversation, leaving:Conversation}.
	// Item catalog and texts are files (ItemCatalog, ItemCatalogDict_<locale>, UIText, UITextDict_<locale>, MiscTextDict_<locale>), not messages.
	public static partial class Commands
	{
		// ---- inventory ----
		// push: {items:[Item] (added or changed), removed:[Item], equip:b (update caused by equipping)}
		public const string InventoryUpdate = "inventory.update";
		// {itemId:i} -> InventoryUpdate (effects of the item applied by the server)
		public const string InventoryUse = "inventory.use";
		// {itemId:i, count:i} -> InventoryUpdate
		public const string InventoryRemove = "inventory.remove";
		// {to:s, message:s, itemId:i, card:i, wrapping:i} -> {error:s}, then InventoryUpdate for giver (and receiver when online)
		public const string InventoryGift = "inventory.gift";
		// push to the player when a looted item found no room: {}
		public const string InventoryFull = "inventory.full";
		// {items:[i] (worn item ids)} -> push to all in the room: InventoryEquipped
		public const string InventoryEquip = "inventory.equip";
		// push: {user:i, items:[i] (worn item ids)}
		public const string InventoryEquipped = "inventory.equipped";
		// push: {items:[Item] (won), lootable:[i] (item ids shown on the wheel), goId:s (looted object), debug:b}
		public const string InventoryWheelOfLoot = "inventory.wheelOfLoot";
		// ---- group loot ----
		// {lootId:i} -> push to the group: {user:i, lootId:i}
		public const string LootRoll = "loot.roll";
		// {lootId:i} -> push to the group: {user:i, lootId:i}
		public const string LootPass = "loot.pass";
		// push to the group once all chose: {results:[{lootId:i, winner:i (user id)}]}
		public const string LootRollResult = "loot.rollResult";
		// ---- hotbar ----
		// push and answer to the hotbar requests: {slots:[{slot:i, item:Item}]} (the whole hotbar)
		public const string HotbarUpdate = "hotbar.update";
		// {slot:i, itemId:i} -> HotbarUpdate
		public const string HotbarSet = "hotbar.set";
		// {slot:i, itemId:i} (item moves from its button to this one, the button's item to the old one) -> HotbarUpdate
		public const string HotbarSwap = "hotbar.swap";
		// {slot:i} -> HotbarUpdate
		public const string HotbarRemove = "hotbar.remove";
		// {slot:i, target:i (user id), x:f, y:f, z:f} -> InventoryUpdate when the item is used up
		public const string HotbarUse = "hotbar.use";
		// ---- trade between players ----
		// {name:s} -> push to that player: {trader:s (inviter)}; {error:s} when not possible
		public const string TradeInvite = "trade.invite";
		// {name:s (inviter)} -> push to the inviter: {trader:s, character:CharacterLight (with equipment)}
		public const string TradeAccept = "trade.accept";
		// {name:s (inviter), status:i (1 declined, 2 busy, 3 timed out)} -> push to the inviter: {trader:s, status:i}
		public const string TradeDecline = "trade.decline";
		// {} -> push to the other: {trader:s}
		public const string TradeCancel = "trade.cancel";
		// {items:[{id:i, count:i}], bananas:i} -> push to the other: {trader:s, items:[Item], bananas:i}
		public const string TradePropose = "trade.propose";
		// {} -> push to the other: {trader:s}
		public const string TradeCancelProposition = "trade.cancelProposition";
		// {} -> push to the other: {trader:s}
		public const string TradeRejectProposition = "trade.rejectProposition";
		// {} -> push to the other: {trader:s}; when both dealt: TradeComplete to both, then InventoryUpdate and CharacterCash
		public const string TradeDeal = "trade.deal";
		// push to both: {}
		public const string TradeComplete = "trade.complete";
		// ---- premium shop (billing: the stand-in refuses, answering httpError 402) ----
		// {shop:i (Cashshop), items:[{itemId:i, count:i}]} -> {error:s, httpError:i}; on success InventoryUpdate and CharacterCash
		public const string CashShopBuy = "cashshop.buy";
		// {shop:i, to:s, message:s, itemId:i, card:i, wrapping:i} -> {error:s, httpError:i}
		public const string CashShopGift = "cashshop.gift";
		// push after login: {releaseDate:l (unix seconds of the newest shop item)}
		public const string CashShopNewItems = "cashshop.newItems";
		// ---- housing ----
		// push on entering one's house: {nodes:[{path:s, itemId:i, extra:s}]}
		public const string HousingInit = "housing.init";
		// {path:s, itemId:i, extra:s} -> {error:s}
		public const string HousingSetNode = "housing.setNode";
		// {path:s} -> {error:s}
		public const string HousingDelNode = "housing.delNode";
		// {} -> {error:s} (keeps the draft)
		public const string HousingSave = "housing.save";
		// {} -> {error:s} (visitors see the saved house)
		public const string HousingPublish = "housing.publish";
		// ---- descriptions and events ----
		// {goId:s} -> {goId:s, nameId:i, textId:i (text ids of MiscTextDict/ItemCatalogDict), itemId:i (0 = not an item)}
		public const string DescriptionGameObject = "description.gameObject";
		// {goId:s, levelId:i} -> {goId:i, levelId:i, destination:s, locked:b, memberOnly:b, premium:b, idols:i, hasItem:b, questDone:b,
		//   conditions:[{items:[i], quests:[i], questNames:[s], itemOp:i, questOp:i (0 AND, 1 OR)}]}
		public const string DescriptionPortal = "description.portal";
		// push after entering a level: {eventId:i, ad:b, popupMenu:b, popupIcon:b, autoPopup:b, timedEvent:s, secondary:[{eventId:i, ad:b, icon:b}]}
		public const string EventInfo = "description.eventInfo";
		// push when the player should be reminded to choose a tribe: {}
		public const string TribeReminder = "description.tribeReminder";
		// ---- zone control ----
		// push: {action:s, level:s (forward level), keepLevel:b, message:s, countdown:s}
		public const string ZoneNotification = "zone.notification";
		// push: {status:i (0 off, 1 on)}
		public const string ZoneTradeService = "zone.tradeService";
		// {} -> {version:{<part>:s}}
		public const string ZonePublishVersion = "zone.publishVersion";
	}
}
