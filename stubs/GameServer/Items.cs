// Stand-in for the game's server: the items side of the protocol (inventory, equipment, hotbar,
// crafting, group loot, trade, vendors, premium shop). Money: the in-game currency
// ("cash", bananas) is the character's own; premium currency, membership and guest pass are
// billing and answer unpaid unless World.SetPaidState was called, so premium and member-only
// purchases are refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private static Random _random { get { return Random.Shared; } }

		private static void AddItems()
		{
			Add("inventory.use", InventoryUse);
			Add("inventory.remove", (w, s, p) => Change(w, s, "inventory.remove", new Dictionary<int, int> { { Int(p, "itemId"), -Math.Max(1, Int(p, "count", 1)) } }, 0));
			Add("inventory.gift", (w, s, p) => Gift(w, s, "inventory.gift", p, false));
			Add("inventory.equip", InventoryEquip);
			Add("hotbar.set", (w, s, p) => HotbarChange(w, s, p, false));
			Add("hotbar.swap", (w, s, p) => HotbarChange(w, s, p, true));
			Add("hotbar.remove", (w, s, p) => { Arr(s.Character, "hotbar").Where(e => (int)e["slot"] == Int(p, "slot")).ToList().ForEach(e => Arr(s.Character, "hotbar").Remove(e)); SendHotbar(s); });
			Add("hotbar.use", HotbarUse);
			Add("character.craft", Craft);
			Add("loot.roll", (w, s, p) => Loot(w, s, p, true));
			Add("loot.pass", (w, s, p) => Loot(w, s, p, false));
			Add("trade.invite", TradeInvite);
			Add("trade.accept", TradeAccept);
			Add("trade.decline", (w, s, p) => { Session o = w.Online(Str(p, "name")); s.TradeInvites.Remove(Str(p, "name")); if (o != null) o.SendXt("trade.decline", new JsonObject { ["trader"] = s.Name, ["status"] = Int(p, "status", 1) }); });
			Add("trade.cancel", (w, s, p) => CancelTrade(w, s));
			Add("trade.propose", TradePropose);
			Add("trade.cancelProposition", (w, s, p) => TradeReset(s, "trade.cancelProposition"));
			Add("trade.rejectProposition", (w, s, p) => TradeReset(s, "trade.rejectProposition"));
			Add("trade.deal", TradeDeal);
			Add("cashshop.buy", (w, s, p) => Buy(w, s, "cashshop.buy", p["items"] as JsonArray, true, null));
			Add("cashshop.gift", (w, s, p) => Gift(w, s, "cashshop.gift", p, true));
			Add("npc.gift", NpcGift);
		}

		// ---- inventory ----
		private static JsonObject Catalog(World w, int id) { return w.FindItem(id); }

		private static int Count(JsonObject c, int id)
		{
			JsonNode e = Arr(c, "inventory").FirstOrDefault(i => (int)i["id"] == id);
			return e == null ? 0 : (int)e["count"];
		}

		/// <summary>Adds (or with a negative delta takes) copies of an item; returns the Item with the new count (0 = gone).</summary>
		private static JsonObject ChangeItem(JsonObject c, int id, int delta)
		{
			JsonArray inv = Arr(c, "inventory");
			JsonObject e = inv.FirstOrDefault(i => (int)i["id"] == id) as JsonObject;
			if (e == null) inv.Add(e = new JsonObject { ["id"] = id, ["count"] = 0, ["binding"] = 0, ["expiry"] = 0 });
			e["count"] = Math.Max(0, (int)e["count"] + delta);
			if ((int)e["count"] == 0)
			{
				inv.Remove(e);
				foreach (JsonArray list in new[] { Arr(c, "equipment") }) foreach (JsonNode n in list.Where(n => (int)n == id).ToList()) list.Remove(n);
				foreach (JsonNode h in Arr(c, "hotbar").Where(h => (int)h["itemId"] == id).ToList()) Arr(c, "hotbar").Remove(h);
			}
			return (JsonObject)e.DeepClone();
		}

		/// <summary>An inventory entry as its owner's client holds it: the copies not worn (the client takes the worn copy out of its
		/// inventory as it equips it and puts it back as it unequips it).</summary>
		private static JsonObject Unworn(JsonObject c, JsonObject item)
		{
			JsonObject e = (JsonObject)item.DeepClone();
			e["count"] = Math.Max(0, (int)e["count"] - Arr(c, "equipment").Count(n => (int)n == (int)e["id"]));
			return e;
		}

		private static void SendInventory(Session s, IEnumerable<JsonObject> changed, bool equip = false)
		{
			if (s == null) return;
			List<JsonObject> all = changed.Select(i => Unworn(s.Character, i)).ToList();
			s.SendXt("inventory.update", new JsonObject { ["items"] = Array(all.Where(i => (int)i["count"] > 0)), ["removed"] = Array(all.Where(i => (int)i["count"] == 0)), ["equip"] = equip });
		}

		/// <summary>Takes and gives items and in-game currency in one go; refuses (answer {error}) when the character lacks any.</summary>
		private static bool Change(World w, Session s, string cmd, Dictionary<int, int> items, int cash)
		{
			JsonObject c = s.Character;
			if (items.Any(i => i.Value < 0 && Count(c, i.Key) < -i.Value) || (int)c["cash"] + cash < 0)
			{
				s.SendXt(cmd, Error(items.Any(i => i.Value < 0 && Count(c, i.Key) < -i.Value) ? "item not owned" : "not enough bananas"));
				return false;
			}
			SendInventory(s, items.Select(i => ChangeItem(c, i.Key, i.Value)).ToList());
			if (cash != 0) { c["cash"] = (int)c["cash"] + cash; SendCash(w, s); }
			return true;
		}

		private static void InventoryUse(World w, Session s, JsonObject p)
		{
			int id = Int(p, "itemId");
			if (Count(s.Character, id) == 0) { s.SendXt("inventory.use", Error("item not owned")); return; }
			bool consumable = (bool?)Catalog(w, id)?["consumable"] ?? false;
			// an item with a delay (a pet egg): the first use starts its timer (expiry, unix seconds), a use once it has run out
			// resets it and counts (the egg hatches), a use while it runs changes nothing
			int delay = (int?)Catalog(w, id)?["delayUse"] ?? 0;
			if (delay > 0)
			{
				JsonObject e = (JsonObject)Arr(s.Character, "inventory").First(i => (int)i["id"] == id);
				long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), expiry = long.Parse(e["expiry"]?.ToJsonString() ?? "0");
				if (expiry == 0 || now < expiry) { if (expiry == 0) e["expiry"] = now + delay; consumable = false; }
				else e["expiry"] = 0L;
			}
			// a pack (the welcome pack, a hatched egg's pet) gives its contents as it is used up
			JsonArray pack = consumable ? Catalog(w, id)?["pack"] as JsonArray ?? new JsonArray() : new JsonArray();
			Console.WriteLine("GameServer: " + s.Name + " uses " + Catalog(w, id)?["name"] + (consumable ? ", used up" : delay > 0 ? ", its delay runs" : "") + (pack.Count > 0 ? ", gives " + string.Join(", ", pack.Select(i => Catalog(w, (int)i["id"])?["name"])) : ""));
			SendInventory(s, new[] { ChangeItem(s.Character, id, consumable ? -1 : 0) }.Concat(pack.Select(i => ChangeItem(s.Character, (int)i["id"], (int?)i["count"] ?? 1))).ToList());
		}

		/// <summary>{to, message, itemId, ...}: one copy to another character (online or not). Bought gifts (premium shop, vendor) are paid first.</summary>
		private static void Gift(World w, Session s, string cmd, JsonObject p, bool buy)
		{
			JsonObject account, to = w.FindCharacter(Str(p, "to"), out account);
			int id = Int(p, "itemId");
			if (to == null || to == s.Character) { s.SendXt(cmd, Error("unknown recipient")); return; }
			if (buy ? !Buy(w, s, cmd, new JsonArray(new JsonObject { ["itemId"] = id, ["count"] = 1 }), cmd == "cashshop.gift", to) : !Change(w, s, cmd, new Dictionary<int, int> { { id, -1 } }, 0)) return;
			if (!buy) { ChangeItem(to, id, 1); SendInventory(w.Online(Name(to)), new[] { ChangeItem(to, id, 0) }); }
			s.SendXt(cmd, new JsonObject { ["error"] = "" });
		}

		private static void InventoryEquip(World w, Session s, JsonObject p)
		{
			List<int> items = Ints(p, "items");
			if (items.Any(i => Count(s.Character, i) == 0)) { s.SendXt("inventory.equip", Error("item not owned")); return; }
			s.Character["equipment"] = Array(items);
			Push(Room(w, s), "inventory.equipped", new JsonObject { ["user"] = s.UserId, ["items"] = Array(items) });
		}

		// ---- hotbar ----
		private static JsonArray Hotbar(JsonObject c)
		{
			return Array(Arr(c, "hotbar").OrderBy(e => (int)e["slot"]).Select(e => new JsonObject
			{
				["slot"] = (int)e["slot"], ["item"] = new JsonObject { ["id"] = (int)e["itemId"], ["count"] = Count(c, (int)e["itemId"]), ["binding"] = 0, ["expiry"] = 0 }
			}));
		}

		private static void SendHotbar(Session s) { s.SendXt("hotbar.update", new JsonObject { ["slots"] = Hotbar(s.Character) }); }

		/// <summary>{slot, itemId}: puts an owned item on a button; a swap moves the button's item to the slot the item came from.</summary>
		private static void HotbarChange(World w, Session s, JsonObject p, bool swap)
		{
			int slot = Int(p, "slot"), id = Int(p, "itemId");
			if (Count(s.Character, id) == 0) { s.SendXt(swap ? "hotbar.swap" : "hotbar.set", Error("item not owned")); return; }
			JsonArray bar = Arr(s.Character, "hotbar");
			JsonNode from = bar.FirstOrDefault(e => (int)e["itemId"] == id), here = bar.FirstOrDefault(e => (int)e["slot"] == slot);
			if (here != null && swap && from != null) here["slot"] = (int)from["slot"];
			else if (here != null) bar.Remove(here);
			if (from != null) bar.Remove(from);
			bar.Add(new JsonObject { ["slot"] = slot, ["itemId"] = id });
			SendHotbar(s);
		}

		private static void HotbarUse(World w, Session s, JsonObject p)
		{
			JsonNode e = Arr(s.Character, "hotbar").FirstOrDefault(h => (int)h["slot"] == Int(p, "slot"));
			if (e == null) { s.SendXt("hotbar.use", Error("empty slot")); return; }
			int id = (int)e["itemId"];
			if ((bool?)Catalog(w, id)?["consumable"] ?? false) { SendInventory(s, new[] { ChangeItem(s.Character, id, -1) }); SendHotbar(s); }
			if (Catalog(w, id)?["damage"] != null) Attack(w, s, Catalog(w, id), p);   // a weapon: its hit (Combat.cs)
		}

		// ---- crafting ----
		private static void Craft(World w, Session s, JsonObject p)
		{
			int id = Int(p, "recipeId"), n = Math.Max(1, Int(p, "quantity", 1));
			JsonNode r = Arr(s.Character, "recipes").FirstOrDefault(x => (int)x["id"] == id);
			Dictionary<int, int> change = new Dictionary<int, int>();
			if (r != null)
			{
				foreach (JsonNode i in r["ingredients"].AsArray()) change[(int)i["item"]] = -(int)i["count"] * n;
				change[(int)r["item"]] = (change.TryGetValue((int)r["item"], out int d) ? d : 0) + n;
			}
			bool ok = r != null && !change.Any(i => i.Value < 0 && Count(s.Character, i.Key) < -i.Value) && Change(w, s, "character.craft", change, 0);
			s.SendXt("character.craft", new JsonObject { ["recipeId"] = id, ["result"] = ok ? n : 0 });   // how many were crafted (UICrafting: none, or "Crafted ... xN")
		}

		// ---- group loot ----
		/// <summary>{lootId}: the choice goes to the group; once every member in the level chose, the winner is drawn among those who rolled.</summary>
		private static void Loot(World w, Session s, JsonObject p, bool roll)
		{
			int lootId = Int(p, "lootId");
			List<Session> group = GroupSessions(w, s).Where(o => o.Level == s.Level).ToList();
			Push(group, roll ? "loot.roll" : "loot.pass", new JsonObject { ["user"] = s.UserId, ["lootId"] = lootId });
			Dictionary<int, bool> choices;
			if (!w.Loot.TryGetValue(lootId, out choices)) w.Loot[lootId] = choices = new Dictionary<int, bool>();
			choices[s.UserId] = roll;
			if (!group.All(o => choices.ContainsKey(o.UserId))) return;
			w.Loot.Remove(lootId);
			List<int> rollers = choices.Where(c => c.Value).Select(c => c.Key).ToList();
			int winner = rollers.Count == 0 ? -1 : rollers[_random.Next(rollers.Count)];
			Push(group, "loot.rollResult", new JsonObject { ["results"] = new JsonArray(new JsonObject { ["lootId"] = lootId, ["winner"] = winner }) });
		}

		// ---- trade ----
		private static void TradeInvite(World w, Session s, JsonObject p)
		{
			Session o = w.Online(Str(p, "name"));
			if (o == null || o == s || o.TradeWith != null || s.TradeWith != null || Blocks(o.Character, s.Name)) { s.SendXt("trade.invite", Error(o == null ? "not online" : "busy")); return; }
			o.TradeInvites.Add(s.Name);
			o.SendXt("trade.invite", new JsonObject { ["trader"] = s.Name });
		}

		private static void TradeAccept(World w, Session s, JsonObject p)
		{
			Session o = w.Online(Str(p, "name"));
			if (o == null || !s.TradeInvites.Remove(o.Name) || o.TradeWith != null || s.TradeWith != null) { s.SendXt("trade.accept", Error("no invitation")); return; }
			s.TradeWith = o; o.TradeWith = s;
			s.TradeOffer = o.TradeOffer = null; s.TradeDealt = o.TradeDealt = false;
			o.SendXt("trade.accept", new JsonObject { ["trader"] = s.Name, ["character"] = Light(s.Account, s.Character) });
			s.SendXt("trade.accept", new JsonObject { ["trader"] = o.Name, ["character"] = Light(o.Account, o.Character) });   // both open the trade window
		}

		private static void CancelTrade(World w, Session s)
		{
			Session o = s.TradeWith;
			if (o == null) return;
			s.TradeWith = o.TradeWith = null;
			o.SendXt("trade.cancel", new JsonObject { ["trader"] = s.Name });
		}

		private static void TradePropose(World w, Session s, JsonObject p)
		{
			Session o = s.TradeWith;
			if (o == null) { s.SendXt("trade.propose", Error("not trading")); return; }
			JsonArray items = Array(((p["items"] as JsonArray) ?? new JsonArray()).Select(i => new JsonObject { ["id"] = Int(i.AsObject(), "id"), ["count"] = Int(i.AsObject(), "count", 1) }));
			int bananas = Math.Max(0, Int(p, "bananas"));
			if (items.Any(i => Count(s.Character, (int)i["id"]) < (int)i["count"]) || bananas > (int)s.Character["cash"]) { s.SendXt("trade.propose", Error("not owned")); return; }
			s.TradeOffer = new JsonObject { ["items"] = items, ["bananas"] = bananas };
			s.TradeDealt = o.TradeDealt = false;
			o.SendXt("trade.propose", new JsonObject { ["trader"] = s.Name, ["items"] = Array(items.Select(i => new JsonObject { ["id"] = (int)i["id"], ["count"] = (int)i["count"], ["binding"] = 0, ["expiry"] = 0 })), ["bananas"] = bananas });
		}

		private static void TradeReset(Session s, string cmd)
		{
			Session o = s.TradeWith;
			if (o == null) return;
			if (cmd == "trade.cancelProposition") s.TradeOffer = null; else o.TradeOffer = null;
			s.TradeDealt = o.TradeDealt = false;
			o.SendXt(cmd, new JsonObject { ["trader"] = s.Name });
		}

		/// <summary>Both dealt: the offers change hands (checked again), trade.complete to both, then their inventories and cash.</summary>
		private static void TradeDeal(World w, Session s, JsonObject p)
		{
			Session o = s.TradeWith;
			if (o == null) { s.SendXt("trade.deal", Error("not trading")); return; }
			s.TradeDealt = true;
			o.SendXt("trade.deal", new JsonObject { ["trader"] = s.Name });
			if (!o.TradeDealt) return;
			Func<Session, bool> has = x => x.TradeOffer == null || (x.TradeOffer["items"].AsArray().All(i => Count(x.Character, (int)i["id"]) >= (int)i["count"]) && (int)x.Character["cash"] >= (int)x.TradeOffer["bananas"]);
			if (!has(s) || !has(o)) { CancelTrade(w, s); s.SendXt("trade.deal", Error("offer no longer owned")); return; }
			s.TradeWith = o.TradeWith = null;
			Push(new[] { s, o }, "trade.complete", new JsonObject());
			var changes = new Dictionary<Session, Tuple<Dictionary<int, int>, int>>();
			foreach (Session x in new[] { s, o })
			{
				Dictionary<int, int> change = new Dictionary<int, int>();
				int cash = 0;
				foreach (var side in new[] { Tuple.Create(x, -1), Tuple.Create(x == s ? o : s, 1) })
				{
					if (side.Item1.TradeOffer == null) continue;
					foreach (JsonNode i in side.Item1.TradeOffer["items"].AsArray()) change[(int)i["id"]] = (change.TryGetValue((int)i["id"], out int d) ? d : 0) + side.Item2 * (int)i["count"];
					cash += side.Item2 * (int)side.Item1.TradeOffer["bananas"];
				}
				changes[x] = Tuple.Create(change, cash);
			}
			foreach (Session x in new[] { s, o }) { Change(w, x, "trade.deal", changes[x].Item1, changes[x].Item2); x.TradeOffer = null; }
		}

		// ---- vendors and premium shop ----
		/// <summary>Billing's refusal of goods that need membership or premium currency (nc) beyond the account's paid state, else null.</summary>
		private static string Refusal(World.PaidState paid, bool member, long nc) { return member && !paid.Member ? "membership required" : nc > paid.Premium ? "payment required" : null; }

		/// <summary>Buys [{itemId, count}] for the buyer (or for a gift's recipient). Catalog price "price" is in-game currency
		/// from the character; "nc" is premium currency and "member" needs membership: both billing, refused while unpaid.
		/// In the premium shop every item is paid in premium currency: nothing is sold there without a premium balance.</summary>
		private static bool Buy(World w, Session s, string cmd, JsonArray items, bool premiumShop, JsonObject giftTo)
		{
			World.PaidState paid = w.Paid(s.Account);
			int cash = 0, nc = 0;
			bool member = false;
			Dictionary<int, int> change = new Dictionary<int, int>();
			foreach (JsonNode i in items ?? new JsonArray())
			{
				JsonObject e = Catalog(w, Int(i.AsObject(), "itemId"));
				int n = Math.Max(1, Int(i.AsObject(), "count", 1));
				if (e == null) { s.SendXt(cmd, Error("unknown item")); return false; }
				member |= (bool?)e["member"] ?? false;
				if (premiumShop || e["nc"] != null) nc += ((int?)e["nc"] ?? (int?)e["price"] ?? 0) * n; else cash += ((int?)e["price"] ?? 0) * n;
				change[(int)e["id"]] = (change.TryGetValue((int)e["id"], out int d) ? d : 0) + n;
			}
			string refusal = Refusal(paid, member, nc) ?? (premiumShop && paid.Premium == 0 ? "payment required" : null);
			if (refusal != null)
			{
				Console.WriteLine("GameServer: " + s.Name + " " + cmd + " " + string.Join(", ", change.Select(c => c.Value + "x" + c.Key)) + " refused: " + refusal + " (premium balance " + paid.Premium + ")");
				s.SendXt(cmd, new JsonObject { ["error"] = refusal, ["httpError"] = 402 });
				return false;
			}
			if (giftTo == null) { if (!Change(w, s, cmd, change, -cash)) return false; }
			else
			{
				if (!Change(w, s, cmd, new Dictionary<int, int>(), -cash)) return false;
				SendInventory(w.Online(Name(giftTo)), change.Select(c => ChangeItem(giftTo, c.Key, c.Value)).ToList());
			}
			if (nc > 0) { paid.Premium -= nc; SendCash(w, s); }
			if (giftTo == null) s.SendXt(cmd, new JsonObject { ["error"] = "" });
			return true;
		}
	}
}
