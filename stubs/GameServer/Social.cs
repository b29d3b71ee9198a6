// Stand-in for the game's server: the social side of the protocol (chat, friends, groups, mail,
// system mail, message center, reports, debug values, ping).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Handlers
	{
		private const int MaxFavorites = 10;

		private static void AddSocial()
		{
			Add("chat.canned", (w, s, p) => Chat(w, s, "chat.canned", p, new JsonObject { ["sentence"] = Int(p, "sentence", -1), ["specific"] = Int(p, "specific", -1), ["item"] = Int(p, "item", -1) }));
			Add("chat.sendFavorite", ChatSendFavorite);
			Add("chat.free", (w, s, p) => Chat(w, s, "chat.free", p, new JsonObject { ["text"] = Str(p, "text") ?? "", ["valid"] = WhiteListed(Str(p, "text") ?? "") }));
			Add("chat.quick", (w, s, p) => Push(GroupSessions(w, s), "chat.quick", new JsonObject { ["user"] = s.UserId, ["icon"] = Int(p, "icon") }));
			Add("chat.favorites", (w, s, p) => s.SendXt("chat.favorites", new JsonObject { ["favorites"] = Arr(s.Character, "favorites").DeepClone() }));
			Add("chat.saveFavorite", ChatSaveFavorite);
			Add("chat.removeFavorite", (w, s, p) => { Arr(s.Character, "favorites").Where(f => (int)f["slot"] == Int(p, "slot")).ToList().ForEach(f => Arr(s.Character, "favorites").Remove(f)); s.SendXt("chat.removeFavorite", new JsonObject { ["slot"] = Int(p, "slot") }); });
			Add("friends.list", (w, s, p) => FriendsList(w, s));
			Add("friends.invite", FriendsInvite);
			Add("friends.respond", FriendsRespond);
			Add("friends.add", (w, s, p) => FriendsAdd(w, s, Str(p, "name")));
			Add("friends.delete", FriendsDelete);
			Add("friends.block", FriendsBlock);
			Add("friends.unblock", (w, s, p) => { Remove(Arr(s.Character, "blocked"), Str(p, "name")); s.SendXt("friends.unblock", new JsonObject { ["name"] = Str(p, "name") }); });
			Add("friends.search", FriendsSearch);
			Add("friends.status", FriendsStatus);
			Add("group.invite", GroupInvite);
			Add("group.join", GroupJoin);
			Add("group.leave", (w, s, p) => LeaveGroup(w, s, null));
			Add("group.kick", (w, s, p) => { World.Group g = GroupOf(w, s.Name); Session o = w.Online(Str(p, "name")); if (g != null && g.Leader == s.Name && o != null && o != s && GroupOf(w, o.Name) == g) LeaveGroup(w, o, s); else GroupError(s, 511, Str(p, "name")); });
			Add("group.promote", GroupPromote);
			Add("group.find", (w, s, p) => { JsonObject g = new JsonObject { ["game"] = Str(p, "game"), ["time"] = 0, ["asGroup"] = Bool(p, "asGroup") }; s.SendXt("group.queue", (JsonObject)g.DeepClone()); s.SendXt("group.found", (JsonObject)g.DeepClone()); s.SendXt("group.joinGame", new JsonObject { ["game"] = Str(p, "game") }); });
			Add("mail.inbox", (w, s, p) => s.SendXt("mail.inbox", new JsonObject { ["headers"] = Array(Mails(w, s).OrderByDescending(m => (int)m["id"]).Select(MailHeader)) }));
			Add("mail.read", MailRead);
			Add("mail.send", MailSend);
			Add("mail.delete", MailDelete);
			Add("supergive.mails", (w, s, p) => s.SendXt("supergive.mails", new JsonObject { ["mails"] = Array(SystemMails(w, s).Select(m => m.DeepClone())) }));
			Add("supergive.ack", SupergiveAck);
			Add("messages.poll", (w, s, p) => s.SendXt("messages.poll", new JsonObject { ["messages"] = Arr(s.Character, "messages").DeepClone() }));
			Add("messages.delete", (w, s, p) => { Arr(s.Character, "messages").Where(m => (long)m["mid"] == (long)(p["mid"] ?? 0)).ToList().ForEach(m => Arr(s.Character, "messages").Remove(m)); s.SendXt("messages.delete", new JsonObject { ["mid"] = p["mid"]?.DeepClone() }); });
			Add("report.bug", (w, s, p) => Report(w, s, "report.bug", p));
			Add("report.abuse", (w, s, p) => Report(w, s, "report.abuse", p));
			Add("debug.values", (w, s, p) => s.SendXt("debug.values", Admin(s) ? new JsonObject { ["values"] = Obj(w.Data, "debugValues").DeepClone() } : Error("not allowed")));
			Add("ping", (w, s, p) => s.SendXt("ping", new JsonObject { ["clientTime"] = p["clientTime"]?.DeepClone() }));
		}

		private static bool Admin(Session s) { return ((int?)s.Account["admin"] ?? 0) > 0; }
		private static bool Has(JsonArray names, string name) { return names.Any(n => string.Equals(n.ToString(), name, StringComparison.OrdinalIgnoreCase)); }
		private static void Remove(JsonArray names, string name) { foreach (JsonNode n in names.Where(n => string.Equals(n.ToString(), name, StringComparison.OrdinalIgnoreCase)).ToList()) names.Remove(n); }
		private static bool Blocks(JsonObject c, string name) { return Has(Arr(c, "blocked"), name); }

		/// <summary>The pushes that follow the own character.data: chat favourites, friends, group.</summary>
		private static void AfterCharacterData(World w, Session s)
		{
			s.SendXt("chat.favorites", new JsonObject { ["favorites"] = Arr(s.Character, "favorites").DeepClone() });
			FriendsList(w, s);
			s.SendXt("group.update", GroupAnswer(w, GroupOf(w, s.Name)));
			Online(w, s, true);
		}

		// ---- chat ----
		/// <summary>The listeners of a channel (CannedChatChannel): 3 whisper (the addressee), 2 party (the group), 4 guild and 0 client (the sender only), else the room; those who block the sender hear nothing.</summary>
		private static IEnumerable<Session> Listeners(World w, Session s, int channel, string to)
		{
			IEnumerable<Session> l = channel == 3 ? new[] { w.Online(to) }.Where(o => o != null) : channel == 2 ? GroupSessions(w, s) : channel == 4 || channel == 0 ? new Session[0] : Others(w, s);
			return l.Where(o => !Blocks(o.Character, s.Name)).Append(s).Distinct();
		}

		private static void Chat(World w, Session s, string cmd, JsonObject p, JsonObject message)
		{
			int channel = Int(p, "channel", 1);
			if (channel == 3 && w.Online(Str(p, "to")) == null) { s.SendXt(cmd, Error("not online")); return; }
			message["channel"] = channel;
			message["from"] = s.Name;
			Push(Listeners(w, s, channel, Str(p, "to")), cmd, message);
		}

		private static void ChatSendFavorite(World w, Session s, JsonObject p)
		{
			JsonNode f = Arr(s.Character, "favorites").FirstOrDefault(x => (int)x["slot"] == Int(p, "slot"));
			if (f == null) { s.SendXt("chat.canned", Error("no such favourite")); return; }
			Chat(w, s, "chat.canned", p, new JsonObject { ["sentence"] = (int)f["sentence"], ["specific"] = (int)f["specific"], ["item"] = -1 });
		}

		private static void ChatSaveFavorite(World w, Session s, JsonObject p)
		{
			JsonArray favs = Arr(s.Character, "favorites");
			int slot = Enumerable.Range(0, MaxFavorites).FirstOrDefault(i => !favs.Any(f => (int)f["slot"] == i), -1);
			if (slot < 0) { s.SendXt("chat.saveFavorite", new JsonObject { ["error"] = "too many favourites", ["code"] = -2 }); return; }
			JsonObject fav = new JsonObject { ["slot"] = slot, ["sentence"] = Int(p, "sentence", -1), ["specific"] = Int(p, "specific", -1) };
			favs.Add(fav.DeepClone());
			s.SendXt("chat.saveFavorite", fav);
		}

		// ---- friends ----
		private static JsonObject Friend(World w, string name)
		{
			JsonObject account, c = w.FindCharacter(name, out account);
			Session o = w.Online(name);
			return new JsonObject { ["id"] = (int?)c?["id"] ?? -1, ["name"] = c != null ? Name(c) : name, ["level"] = (int?)c?["level"] ?? 1, ["online"] = o != null, ["status"] = (int?)c?["status"] ?? 0 };
		}

		private static void FriendsList(World w, Session s)
		{
			s.SendXt("friends.list", new JsonObject
			{
				["friends"] = Array(Arr(s.Character, "friends").Select(n => Friend(w, n.ToString()))),
				["blocked"] = Array(Arr(s.Character, "blocked").Select(n => { JsonObject f = Friend(w, n.ToString()); f["blocked"] = true; return f; }))
			});
		}

		/// <summary>friends.online to the friends of a character that comes online or goes offline.</summary>
		private static void Online(World w, Session s, bool online)
		{
			foreach (Session o in w.Sessions.Where(o => o != s && o.Character != null && Has(Arr(o.Character, "friends"), s.Name)).ToArray())
				o.SendXt("friends.online", new JsonObject { ["name"] = s.Name, ["online"] = online, ["level"] = (int?)s.Character["level"] ?? 1 });
		}

		private static void FriendsInvite(World w, Session s, JsonObject p)
		{
			Session o = w.Online(Str(p, "name"));
			if (o == null || o == s || Blocks(o.Character, s.Name)) { s.SendXt("friends.invite", Error(o == null ? "unknown or offline" : "refused")); return; }
			o.FriendInvites.Add(s.Name);
			o.SendXt("friends.invitation", new JsonObject { ["name"] = s.Name, ["level"] = (int?)s.Character["level"] ?? 1 });
		}

		private static void MakeFriends(JsonObject a, JsonObject b)
		{
			if (!Has(Arr(a, "friends"), Name(b))) Arr(a, "friends").Add(Name(b));
			if (!Has(Arr(b, "friends"), Name(a))) Arr(b, "friends").Add(Name(a));
		}

		private static void FriendsRespond(World w, Session s, JsonObject p)
		{
			string inviter = Str(p, "name");
			Session o = w.Online(inviter);
			if (!s.FriendInvites.Remove(inviter ?? "") || o == null) { s.SendXt("friends.add", new JsonObject { ["name"] = inviter, ["error"] = "no invitation" }); return; }
			if (!Bool(p, "accept") || Int(p, "status") != 0) { o.SendXt("friends.declined", new JsonObject { ["name"] = s.Name, ["status"] = Int(p, "status", 1) }); return; }
			MakeFriends(s.Character, o.Character);
			s.SendXt("friends.add", new JsonObject { ["friend"] = Friend(w, o.Name) });
			o.SendXt("friends.accepted", new JsonObject { ["name"] = s.Name, ["friend"] = Friend(w, s.Name) });
		}

		private static void FriendsAdd(World w, Session s, string name)
		{
			JsonObject account, c = w.FindCharacter(name, out account);
			if (c == null || c == s.Character || Blocks(c, s.Name)) { s.SendXt("friends.add", new JsonObject { ["name"] = name, ["error"] = c == null ? "unknown character" : "refused" }); return; }
			MakeFriends(s.Character, c);
			s.SendXt("friends.add", new JsonObject { ["friend"] = Friend(w, Name(c)) });
		}

		private static void FriendsDelete(World w, Session s, JsonObject p)
		{
			string name = Str(p, "name");
			JsonObject account, c = w.FindCharacter(name, out account);
			if (c == null || !Has(Arr(s.Character, "friends"), name)) { s.SendXt("friends.delete", new JsonObject { ["name"] = name, ["error"] = "not a friend" }); return; }
			Remove(Arr(s.Character, "friends"), name);
			Remove(Arr(c, "friends"), s.Name);
			s.SendXt("friends.delete", new JsonObject { ["name"] = Name(c) });
			w.Online(Name(c))?.SendXt("friends.delete", new JsonObject { ["name"] = s.Name });
		}

		private static void FriendsBlock(World w, Session s, JsonObject p)
		{
			string name = Str(p, "name");
			JsonObject account, c = w.FindCharacter(name, out account);
			if (c == null || c == s.Character) { s.SendXt("friends.block", Error("unknown character")); return; }
			Remove(Arr(s.Character, "friends"), Name(c));
			if (!Blocks(s.Character, Name(c))) Arr(s.Character, "blocked").Add(Name(c));
			JsonObject f = Friend(w, Name(c));
			f["blocked"] = true;
			s.SendXt("friends.block", new JsonObject { ["blocked"] = f });
		}

		private static void FriendsSearch(World w, Session s, JsonObject p)
		{
			string part = Str(p, "name") ?? "";
			s.SendXt("friends.search", new JsonObject { ["users"] = Array(w.Sessions.Where(o => o != s && o.Character != null && o.Name.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0).Select(o =>
			{
				JsonObject f = Friend(w, o.Name);
				f["friend"] = Has(Arr(s.Character, "friends"), o.Name);
				f["blocked"] = Blocks(s.Character, o.Name);
				return f;
			})) });
		}

		private static void FriendsStatus(World w, Session s, JsonObject p)
		{
			s.Character["status"] = Int(p, "status");
			IEnumerable<Session> to = Others(w, s).Concat(GroupSessions(w, s)).Concat(w.Sessions.Where(o => o.Character != null && Has(Arr(s.Character, "friends"), o.Name))).Where(o => o != s).Distinct();
			Push(to, "friends.status", new JsonObject { ["name"] = s.Name, ["status"] = Int(p, "status") });
		}

		// ---- groups ----
		private static World.Group GroupOf(World w, string name) { return w.Groups.FirstOrDefault(g => g.Members.Contains(name, StringComparer.OrdinalIgnoreCase)); }

		/// <summary>The online members of the session's group (the session alone when it has none).</summary>
		private static IEnumerable<Session> GroupSessions(World w, Session s)
		{
			World.Group g = GroupOf(w, s.Name);
			return g == null ? new[] { s } : g.Members.Select(w.Online).Where(o => o != null).ToList();
		}

		private static JsonObject GroupAnswer(World w, World.Group g)
		{
			if (g == null) return new JsonObject();
			return new JsonObject { ["group"] = new JsonObject { ["leader"] = g.Leader, ["members"] = Array(g.Members.Select(n =>
			{
				Session o = w.Online(n);
				return new JsonObject { ["name"] = n, ["level"] = (int?)o?.Character["level"] ?? -1, ["levelName"] = o?.Level ?? "", ["room"] = o?.Level ?? "" };
			})) } };
		}

		private static void GroupPush(World w, World.Group g, IEnumerable<Session> extra, string cmd, string name)
		{
			JsonObject a = GroupAnswer(w, g);
			a["name"] = name;
			Push(g.Members.Select(w.Online).Where(o => o != null).Concat(extra).Distinct(), cmd, a);
		}

		/// <summary>A member changed level or room: group.update to the group.</summary>
		private static void GroupChanged(World w, Session s)
		{
			World.Group g = GroupOf(w, s.Name);
			if (g != null) Push(GroupSessions(w, s), "group.update", GroupAnswer(w, g));
		}

		private static void GroupError(Session s, int code, string name) { s.SendXt("group.error", new JsonObject { ["code"] = code, ["leader"] = s.Name, ["name"] = name }); }

		private static void GroupInvite(World w, Session s, JsonObject p)
		{
			Session o = w.Online(Str(p, "name"));
			World.Group g = GroupOf(w, s.Name);
			if (o == null || o == s) { GroupError(s, 501, Str(p, "name")); return; }
			if (g != null && g.Leader != s.Name) { GroupError(s, 502, o.Name); return; }
			if (GroupOf(w, o.Name) != null || Blocks(o.Character, s.Name)) { GroupError(s, 503, o.Name); return; }
			o.GroupInvite = s.Name;
			o.SendXt("group.invitation", new JsonObject { ["leader"] = s.Name });
		}

		private static void GroupJoin(World w, Session s, JsonObject p)
		{
			string leader = Str(p, "leader");
			Session l = w.Online(leader);
			if (s.GroupInvite == null || !string.Equals(s.GroupInvite, leader, StringComparison.OrdinalIgnoreCase) || l == null) { GroupError(s, 504, leader); return; }
			s.GroupInvite = null;
			if (!Bool(p, "accept") || Int(p, "status") != 0) { l.SendXt("group.declined", new JsonObject { ["name"] = s.Name, ["status"] = Int(p, "status", 1) }); return; }
			World.Group g = GroupOf(w, l.Name);
			if (g == null) { w.Groups.Add(g = new World.Group { Leader = l.Name }); g.Members.Add(l.Name); }
			if (GroupOf(w, s.Name) != null) { GroupError(s, 503, s.Name); return; }
			g.Members.Add(s.Name);
			GroupPush(w, g, new Session[0], "group.join", s.Name);
		}

		/// <summary>A member leaves (or is kicked by the leader); with one member left the group is disbanded.</summary>
		private static void LeaveGroup(World w, Session s, Session kicker)
		{
			World.Group g = GroupOf(w, s.Name);
			if (g == null) { if (kicker == null && s.Character != null) s.SendXt("group.leave", Error("not in a group")); return; }
			g.Members.RemoveAll(n => string.Equals(n, s.Name, StringComparison.OrdinalIgnoreCase));
			if (g.Leader == s.Name && g.Members.Count > 0) g.Leader = g.Members[0];
			GroupPush(w, g, new[] { s }, kicker != null ? "group.kick" : "group.leave", s.Name);
			if (kicker != null) s.SendXt("group.error", new JsonObject { ["code"] = 509, ["leader"] = kicker.Name, ["name"] = s.Name });
			if (g.Members.Count > 1) return;
			w.Groups.Remove(g);
			foreach (Session last in g.Members.Select(w.Online).Where(o => o != null)) last.SendXt("group.disband", new JsonObject());
		}

		private static void GroupPromote(World w, Session s, JsonObject p)
		{
			World.Group g = GroupOf(w, s.Name);
			string name = g?.Members.FirstOrDefault(n => string.Equals(n, Str(p, "name"), StringComparison.OrdinalIgnoreCase));
			if (g == null || g.Leader != s.Name || name == null) { GroupError(s, 512, Str(p, "name")); return; }
			g.Leader = name;
			GroupPush(w, g, new Session[0], "group.promote", name);
		}

		// ---- mail ----
		private static IEnumerable<JsonObject> Mails(World w, Session s)
		{
			return Arr(w.Data, "mail").Select(m => m.AsObject()).Where(m => string.Equals((string)m["to"], s.Name, StringComparison.OrdinalIgnoreCase));
		}

		private static JsonObject MailHeader(JsonObject m)
		{
			return new JsonObject { ["id"] = (int)m["id"], ["from"] = (string)m["from"], ["to"] = (string)m["to"], ["subject"] = (string)m["subject"], ["category"] = (int?)m["category"] ?? 0, ["status"] = (int?)m["status"] ?? 0 };
		}

		private static void MailRead(World w, Session s, JsonObject p)
		{
			JsonObject m = Mails(w, s).FirstOrDefault(x => (int)x["id"] == Int(p, "id"));
			if (m == null) { s.SendXt("mail.read", new JsonObject { ["id"] = Int(p, "id"), ["error"] = "no such mail" }); return; }
			m["status"] = 1;
			s.SendXt("mail.read", new JsonObject { ["id"] = (int)m["id"], ["header"] = MailHeader(m), ["body"] = (string)m["body"], ["background"] = (int?)m["background"] ?? -1, ["package"] = (int?)m["package"] ?? -1, ["item"] = (int?)m["item"] ?? -1 });
		}

		/// <summary>{to, subject, body, background, package, item}: an attached item (package or item, one copy when they are the same) leaves the sender's inventory with the mail.</summary>
		private static void MailSend(World w, Session s, JsonObject p)
		{
			string to = Str(p, "to");
			JsonObject account, c = w.FindCharacter(to, out account);
			if (c == null || Blocks(c, s.Name)) { s.SendXt("mail.send", new JsonObject { ["to"] = to, ["error"] = c == null ? "unknown character" : "refused" }); return; }
			List<int> attached = new[] { Int(p, "package", -1), Int(p, "item", -1) }.Where(i => i > 0).Distinct().ToList();
			if (attached.Count > 0 && !Change(w, s, "mail.send", attached.GroupBy(i => i).ToDictionary(g => g.Key, g => -g.Count()), 0)) return;
			JsonArray mail = Arr(w.Data, "mail");
			JsonObject m = new JsonObject
			{
				["id"] = mail.Select(x => (int)x["id"]).DefaultIfEmpty(0).Max() + 1, ["from"] = s.Name, ["to"] = Name(c), ["subject"] = Str(p, "subject") ?? "", ["body"] = Str(p, "body") ?? "",
				["category"] = attached.Count > 0 ? 1 : 0, ["status"] = 0, ["background"] = Int(p, "background", -1), ["package"] = Int(p, "package", -1), ["item"] = Int(p, "item", -1)
			};
			mail.Add(m);
			Session o = w.Online(Name(c));
			s.SendXt("mail.send", new JsonObject { ["to"] = Name(c) });
			o?.SendXt("mail.new", new JsonObject { ["header"] = MailHeader(m) });
		}

		/// <summary>{id}: the addressee deletes the mail (a gift's Open): its attached items (package and item, one copy when they are the same) go to the addressee's inventory.</summary>
		private static void MailDelete(World w, Session s, JsonObject p)
		{
			JsonObject m = Mails(w, s).FirstOrDefault(x => (int)x["id"] == Int(p, "id"));
			if (m == null) { s.SendXt("mail.delete", new JsonObject { ["id"] = Int(p, "id"), ["error"] = "no such mail" }); return; }
			Arr(w.Data, "mail").Remove(m);
			List<JsonObject> given = new[] { Int(m, "package", -1), Int(m, "item", -1) }.Where(i => i > 0).Distinct().Select(i => ChangeItem(s.Character, i, 1)).ToList();
			Console.WriteLine("GameServer: " + s.Name + " deleted mail " + m["id"] + " from " + m["from"] + ", attached " + (given.Count == 0 ? "nothing" : string.Join(", ", given.Select(i => i["id"] + " (now " + i["count"] + ")"))));
			if (given.Count > 0) SendInventory(s, given);
			s.SendXt("mail.delete", new JsonObject { ["id"] = Int(p, "id") });
		}

		// ---- system mail, reports ----
		/// <summary>The gift mails to the characters of the session's account (the selection screen asks before a character is chosen).</summary>
		private static IEnumerable<JsonObject> SystemMails(World w, Session s)
		{
			return Arr(w.Data, "supergive").Select(m => m.AsObject()).Where(m => World.Characters(s.Account).Any(c => string.Equals((string)m["to"], Name(c.AsObject()), StringComparison.OrdinalIgnoreCase)));
		}

		private static void SupergiveAck(World w, Session s, JsonObject p)
		{
			JsonObject m = SystemMails(w, s).FirstOrDefault(x => (int)x["id"] == Int(p, "id"));
			if (m == null) { s.SendXt("supergive.ack", new JsonObject { ["id"] = Int(p, "id"), ["error"] = "no such mail" }); return; }
			Arr(w.Data, "supergive").Remove(m);
			JsonObject account, c = w.FindCharacter((string)m["to"], out account);
			List<JsonObject> given = Ints(m, "items").Select(i => ChangeItem(c, i, 1)).ToList();
			if (c == s.Character) SendInventory(s, given);
			s.SendXt("supergive.ack", new JsonObject { ["id"] = (int)m["id"] });
		}

		private static void Report(World w, Session s, string cmd, JsonObject p)
		{
			int ticket = w.NextId();
			// kept with its attachments decoded (name: text); the player's text is "detail" in a bug report, "message" in an abuse report
			JsonObject report = new JsonObject { ["ticket"] = ticket, ["kind"] = cmd, ["from"] = s.Name };
			foreach (JsonNode a in p["attachments"] as JsonArray ?? new JsonArray())
				report[Str(a.AsObject(), "name")] = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Str(a.AsObject(), "data") ?? ""));
			Arr(w.Data, "reports").Add(report);
			Console.WriteLine("GameServer: " + cmd + " #" + ticket + " from " + s.Name + ": " + (Str(report, "detail") ?? Str(report, "character") + " (" + Str(report, "category") + "): " + Str(report, "message")));
			s.SendXt(cmd, new JsonObject { ["ticket"] = ticket });
		}
	}
}
