// Stand-in for the game's server: the NPCs, the quests and the NPC vendors. The data holds each level's NPCs
// ("npcs": goId, name, dialog, quests, vendor), the quest catalogue ("quests": giver and validator goIds, the previous
// quest, the objectives {id, kind "collect" (a level object's Trigger) or "defeat" (an enemy's death), target, count},
// the reward: cash, xp and items) and the vendors ("vendors": id, the items it sells, its greeting and leaving
// conversations). The interaction key on an NPC reaches the server as the player's Trigger sync event on the NPC's goId;
// it is answered with the NPC's conversation (npc.conversation), a quest to give or to close (npc.quests) or its shop
// (npc.vendor). A character's quests: {id, status (QuestStatus.QuestState), objectives [{id, left, done}]}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int QuestAccepted = 0, QuestAskToClose = 1, QuestAvailable = 2;   // QuestStatus.QuestState
		private const int NpcQuestAvailable = -3, NpcQuestInProgress = -2, NpcQuestCompleted = -1, NpcDialog = 0, NpcGeneralStore = 8;   // NPCController.NPCStatus

		/// <summary>The quests an NPC offered to a session (a quest is accepted only once its giver offered it).</summary>
		private static readonly ConditionalWeakTable<Session, HashSet<int>> _offered = new ConditionalWeakTable<Session, HashSet<int>>();

		private static void AddQuests()
		{
			Add("npc.dialogDone", NpcDialogDone);
			Add("quest.accept", QuestAccept);
			Add("quest.setActive", QuestSetActive);
			Add("quest.chooseReward", QuestChooseReward);
			Add("npc.buy", NpcBuy);
			Add("npc.sell", NpcSell);
		}

		private static IEnumerable<JsonObject> Npcs(World w, string level) { return (w.Data["npcs"]?[level ?? ""] as JsonArray ?? new JsonArray()).OfType<JsonObject>(); }
		private static JsonObject Npc(World w, Session s, string goId) { return Npcs(w, s.Level).FirstOrDefault(n => (string)n["id"] == goId); }
		private static JsonObject QuestData(World w, int id) { return (w.Data["quests"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(q => (int)q["id"] == id); }
		private static JsonObject VendorData(World w, int id) { return (w.Data["vendors"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(v => (int)v["id"] == id); }
		private static JsonObject Taken(Session s, int id) { return Arr(s.Character, "quests").OfType<JsonObject>().FirstOrDefault(q => (int)q["id"] == id); }
		private static JsonObject Conversation(int dialog, string type, int conversation) { return new JsonObject { ["dialogId"] = dialog, ["type"] = type, ["conversationId"] = conversation, ["prefab"] = "" }; }

		/// <summary>Not taken, not done, its previous quest done.</summary>
		private static bool Available(Session s, JsonObject q)
		{
			int id = (int)q["id"];
			return Taken(s, id) == null && !Ints(s.Character, "completedQuests").Contains(id) && (q["previous"] == null || Ints(s.Character, "completedQuests").Contains((int)q["previous"]));
		}

		/// <summary>The NPC's quests that it closes and has done (validator), then the ones it gives.</summary>
		private static JsonObject ToClose(World w, Session s, string goId)
		{
			return Arr(s.Character, "quests").OfType<JsonObject>().FirstOrDefault(t => (int)t["status"] == QuestAskToClose && (string)QuestData(w, (int)t["id"])?["validator"] == goId);
		}

		private static JsonObject ToGive(World w, Session s, JsonObject npc)
		{
			return Ints(npc, "quests").Select(id => QuestData(w, id)).FirstOrDefault(q => q != null && (string)q["giver"] == (string)npc["id"] && Available(s, q));
		}

		private static int NpcStatus(World w, Session s, JsonObject npc)
		{
			string goId = (string)npc["id"];
			if (ToClose(w, s, goId) != null) return NpcQuestCompleted;
			if (ToGive(w, s, npc) != null) return NpcQuestAvailable;
			if (Arr(s.Character, "quests").OfType<JsonObject>().Any(t => (string)QuestData(w, (int)t["id"])?["validator"] == goId)) return NpcQuestInProgress;
			return npc["vendor"] != null ? NpcGeneralStore : NpcDialog;
		}

		/// <summary>npc.status of the level's NPCs (at level entry and as the character's quests change).</summary>
		private static void SendNpcStatus(World w, Session s)
		{
			foreach (JsonObject npc in Npcs(w, s.Level)) s.SendXt("npc.status", new JsonObject { ["goId"] = (string)npc["id"], ["status"] = NpcStatus(w, s, npc), ["descriptionId"] = 0 });
		}

		/// <summary>An accepted quest of the character has an open collect objective on the level object.</summary>
		private static bool CollectOpen(World w, Session s, string target)
		{
			return Arr(s.Character, "quests").OfType<JsonObject>().Where(t => (int)t["status"] == QuestAccepted).Any(t => Arr(t, "objectives").OfType<JsonObject>().Any(m => !(bool)m["done"]
				&& ((QuestData(w, (int)t["id"])?["objectives"] as JsonArray) ?? new JsonArray()).OfType<JsonObject>().Any(o => (int)o["id"] == (int)m["id"] && (string)o["kind"] == "collect" && (string)o["target"] == target)));
		}

		private static JsonObject QuestStatus(JsonObject q, int status)
		{
			return new JsonObject { ["id"] = (int)q["id"], ["status"] = status, ["objectives"] = Array(((q["objectives"] as JsonArray) ?? new JsonArray()).Select(o => new JsonObject { ["id"] = (int)o["id"], ["left"] = (int?)o["count"] ?? 1, ["done"] = false })) };
		}

		// ---- the interaction key on an NPC ----
		/// <summary>A player's Trigger sync events (target&amp;23&amp;time&amp;i(success)&amp;s(by)&amp;i(activate)): the interaction key on an NPC,
		/// and a level object that a collect objective names.</summary>
		private static void QuestSyncEvents(World w, Session s, string events)
		{
			if (s.Level == null || string.IsNullOrEmpty(events)) return;
			foreach (string e in events.Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] f = e.Split('&');
				if (f.Length < 6 || f[1] != "23" || f[5] != "i1") continue;
				if (Npc(w, s, f[0]) != null) NpcInteract(w, s, f[0]);
				else QuestProgress(w, s, "collect", f[0]);
			}
		}

		/// <summary>The NPC's "Once" dialog until the character has read it, then a quest to close or to give, else its shop, else its dialog.</summary>
		private static void NpcInteract(World w, Session s, string goId)
		{
			JsonObject npc = Npc(w, s, goId), q;
			string name = (string)npc["name"] ?? "";
			bool said = false;
			if (npc["once"] != null && !Ints(s.Character, "dialogsDone").Contains((int)npc["once"]))
			{
				s.SendXt("npc.conversation", new JsonObject { ["goId"] = goId, ["name"] = name, ["conversation"] = Conversation((int)npc["once"], "Once", 1) });
				said = true;
			}
			JsonObject taken = ToClose(w, s, goId);
			if (taken != null)
			{
				q = QuestData(w, (int)taken["id"]);
				s.SendXt("npc.quests", new JsonObject { ["goId"] = goId, ["name"] = name, ["quests"] = new JsonArray(taken.DeepClone()), ["conversation"] = Conversation((int)q["dialog"], "Quest", (int)q["closeConversation"]) });
			}
			else if ((q = ToGive(w, s, npc)) != null)
			{
				_offered.GetOrCreateValue(s).Add((int)q["id"]);
				s.SendXt("npc.quests", new JsonObject { ["goId"] = goId, ["name"] = name, ["quests"] = new JsonArray(QuestStatus(q, QuestAvailable)), ["conversation"] = Conversation((int)q["dialog"], "Quest", (int)q["offerConversation"]) });
			}
			else if (npc["vendor"] != null && VendorData(w, (int)npc["vendor"]) is JsonObject v)
			{
				s.SendXt("npc.vendor", new JsonObject { ["vendor"] = new JsonObject
				{
					["goId"] = goId, ["vendorId"] = (int)v["id"], ["name"] = name, ["items"] = v["items"].DeepClone(), ["backstore"] = new JsonArray(), ["idolsNeeded"] = 0, ["idolsCollected"] = 0,
					["greeting"] = Conversation((int)v["dialog"], "Vendor", 1), ["leaving"] = Conversation((int)v["dialog"], "Vendor", 2)
				} });
			}
			else if (!said && npc["dialog"] != null)
				s.SendXt("npc.conversation", new JsonObject { ["goId"] = goId, ["name"] = name, ["conversation"] = Conversation((int)npc["dialog"], "Talk", 1) });
		}

		/// <summary>{goId, dialogId}: a "Once" dialog read: the NPC says it no more.</summary>
		private static void NpcDialogDone(World w, Session s, JsonObject p)
		{
			JsonArray done = Arr(s.Character, "dialogsDone");
			if (Npc(w, s, Str(p, "goId")) != null && !done.Any(d => (int)d == Int(p, "dialogId"))) done.Add(Int(p, "dialogId"));
		}

		// ---- quests ----
		/// <summary>A quest of the catalogue that an NPC of the level offered and that is still available goes into the log: null, else why not.</summary>
		private static string AcceptQuest(World w, Session s, int id)
		{
			JsonObject q = QuestData(w, id);
			string error = q == null ? "unknown quest" : !_offered.GetOrCreateValue(s).Contains(id) || Npc(w, s, (string)q["giver"]) == null ? "not offered" : !Available(s, q) ? "quest not available" : null;
			if (error != null) return error;
			Arr(s.Character, "quests").Add(QuestStatus(q, QuestAccepted));
			s.Character["activeQuest"] = id;
			Console.WriteLine("GameServer: " + s.Name + " accepts quest " + id);
			SendNpcStatus(w, s);
			foreach (JsonObject o in ((q["objectives"] as JsonArray) ?? new JsonArray()).OfType<JsonObject>().Where(o => (string)o["kind"] == "collect" && QuestCollectibles(w, s.Level).Contains((string)o["target"])))
				PushEvent(new[] { s }, (string)o["target"], TriggerEvent, true, s.Name, true);   // its lost thing becomes active for the taker (QuestCollectibleController)
			return null;
		}

		/// <summary>{questId, positionBonus}: the quest accepted, with its objectives.</summary>
		private static void QuestAccept(World w, Session s, JsonObject p)
		{
			string error = AcceptQuest(w, s, Int(p, "questId"));
			if (error != null) { s.SendXt("quest.accept", Error(error)); return; }
			s.SendXt("quest.accept", new JsonObject { ["quest"] = Taken(s, Int(p, "questId")).DeepClone(), ["active"] = true });
		}

		/// <summary>{questId}: the tracked quest (0: none). A quest that its giver offered is accepted as it is set active (the giver's
		/// description closes: QuestGiverInteraction), as the client's log already holds it.</summary>
		private static void QuestSetActive(World w, Session s, JsonObject p)
		{
			int id = Int(p, "questId");
			if (id > 0 && Taken(s, id) == null && AcceptQuest(w, s, id) != null) return;
			s.Character["activeQuest"] = id;
		}

		/// <summary>What happens in the level (a collect of a level object, an enemy's death) advances the objectives that name it:
		/// quest.objectiveUpdate (what is left), quest.objectiveComplete, and quest.objectivesDone when the quest may be closed.</summary>
		private static void QuestProgress(World w, Session s, string kind, string target)
		{
			foreach (JsonObject t in Arr(s.Character, "quests").OfType<JsonObject>().Where(t => (int)t["status"] == QuestAccepted).ToList())
			{
				int id = (int)t["id"];
				JsonObject q = QuestData(w, id);
				foreach (JsonObject o in ((q?["objectives"] as JsonArray) ?? new JsonArray()).OfType<JsonObject>().Where(o => (string)o["kind"] == kind && ((string)o["target"] == null || (string)o["target"] == target)))
				{
					JsonObject mine = Arr(t, "objectives").OfType<JsonObject>().FirstOrDefault(m => (int)m["id"] == (int)o["id"]);
					if (mine == null || (bool)mine["done"]) continue;
					int left = (int)mine["left"] - 1;
					mine["left"] = left;
					Console.WriteLine("GameServer: " + s.Name + " quest " + id + " objective " + o["id"] + " (" + kind + " " + target + "), " + left + " left");
					s.SendXt("quest.objectiveUpdate", new JsonObject { ["questId"] = id, ["objectiveId"] = (int)o["id"], ["count"] = left });
					if (left > 0) continue;
					mine["done"] = true;
					s.SendXt("quest.objectiveComplete", new JsonObject { ["questId"] = id, ["objectiveId"] = (int)o["id"] });
					if (kind == "collect" && QuestCollectibles(w, s.Level).Contains(target)) PushEvent(new[] { s }, target, TriggerEvent, false, s.Name, true);   // gathered: no longer active for the gatherer
				}
				if ((int)t["status"] == QuestAccepted && Arr(t, "objectives").All(m => (bool)m["done"]))
				{
					t["status"] = QuestAskToClose;
					s.SendXt("quest.objectivesDone", new JsonObject { ["questId"] = id });
					SendNpcStatus(w, s);
				}
			}
		}

		/// <summary>{goId (the validator), questId, reward, questReward}: a quest whose objectives are done is closed by its validator:
		/// its cash, items and xp to the character, then quest.complete.</summary>
		private static void QuestChooseReward(World w, Session s, JsonObject p)
		{
			int id = Int(p, "questId");
			JsonObject t = Taken(s, id), q = QuestData(w, id);
			string error = t == null || q == null ? "quest not taken" : (int)t["status"] != QuestAskToClose ? "objectives not done" : (string)q["validator"] != Str(p, "goId") || Npc(w, s, (string)q["validator"]) == null ? "not the validator" : null;
			if (error != null) { s.SendXt("quest.complete", Error(error)); return; }
			Arr(s.Character, "quests").Remove(t);
			Arr(s.Character, "completedQuests").Add(id);
			if ((int?)s.Character["activeQuest"] == id) s.Character["activeQuest"] = -1;
			Dictionary<int, int> items = ((q["items"] as JsonArray) ?? new JsonArray()).OfType<JsonObject>().ToDictionary(i => (int)i["id"], i => (int?)i["count"] ?? 1);
			Console.WriteLine("GameServer: " + s.Name + " closes quest " + id + ": " + ((int?)q["cash"] ?? 0) + " bananas, " + ((int?)q["xp"] ?? 0) + " xp, " + items.Count + " item(s)");
			Change(w, s, "quest.complete", items, (int?)q["cash"] ?? 0);
			if ((int?)q["xp"] is int xp && xp > 0) AddXp(w, s, xp);
			s.SendXt("quest.complete", new JsonObject { ["questId"] = id });
			SendNpcStatus(w, s);
		}

		// ---- vendors ----
		/// <summary>The vendor of an NPC of the player's level.</summary>
		private static JsonObject VendorOf(World w, Session s, string goId)
		{
			JsonObject npc = Npc(w, s, goId);
			return npc?["vendor"] != null ? VendorData(w, (int)npc["vendor"]) : null;
		}

		/// <summary>{vendorId, items:[{itemId, count}], goId}: only what that vendor sells, at the catalogue's price.</summary>
		private static void NpcBuy(World w, Session s, JsonObject p)
		{
			JsonObject v = VendorOf(w, s, Str(p, "goId"));
			JsonArray items = (p["items"] as JsonArray) ?? new JsonArray();
			if (v == null || (int)v["id"] != Int(p, "vendorId") || items.Any(i => !Ints(v, "items").Contains(Int(i.AsObject(), "itemId")))) { s.SendXt("npc.buy", Error("not sold here")); return; }
			Buy(w, s, "npc.buy", items, false, null);
		}

		/// <summary>{vendorId, to, message, itemId, card, wrapping}: as NpcBuy, only what a vendor of the level sells.</summary>
		private static void NpcGift(World w, Session s, JsonObject p)
		{
			int vendor = Int(p, "vendorId"), id = Int(p, "itemId");
			bool sold = Ints(VendorData(w, vendor), "items").Contains(id) && Npcs(w, s.Level).Any(n => Int(n, "vendor", -1) == vendor);
			Console.WriteLine("GameServer: " + s.Name + " npc.gift " + id + " to " + Str(p, "to") + ": " + (sold ? "sold by vendor " + vendor : "refused, not sold by vendor " + vendor + " here"));
			if (sold) Gift(w, s, "npc.gift", p, true); else s.SendXt("npc.gift", Error("not sold here"));
		}

		/// <summary>{goId, items:[{itemId, count}]}: to a vendor of the level, for the catalog's "sell" price (half the price when none).</summary>
		private static void NpcSell(World w, Session s, JsonObject p)
		{
			if (VendorOf(w, s, Str(p, "goId")) == null) { s.SendXt("npc.sell", Error("no vendor")); return; }
			Dictionary<int, int> change = new Dictionary<int, int>();
			int cash = 0;
			foreach (JsonNode i in (p["items"] as JsonArray) ?? new JsonArray())
			{
				int id = Int(i.AsObject(), "itemId"), n = Math.Max(1, Int(i.AsObject(), "count", 1));
				JsonObject e = Catalog(w, id);
				cash += ((int?)e?["sell"] ?? ((int?)e?["price"] ?? 0) / 2) * n;
				change[id] = (change.TryGetValue(id, out int d) ? d : 0) - n;
			}
			if (Change(w, s, "npc.sell", change, cash)) s.SendXt("npc.sell", new JsonObject { ["error"] = "" });
		}
	}
}
