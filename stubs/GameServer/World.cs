// Stand-in for the game's server: the world state kept in memory (accounts, characters, items,
// rooms, mail), seeded from data.json. Billing is kept apart from the data file: every account is
// unpaid (no premium balance, no membership, no guest pass) unless SetPaidState is called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class World
	{
		public class PaidState { public bool Member; public int Premium; public bool GuestPass; }
		public class Group { public string Leader; public readonly List<string> Members = new List<string>(); }

		public readonly object Lock = new object();
		public readonly JsonObject Data;
		public readonly List<Session> Sessions = new List<Session>();
		public readonly Dictionary<int, Dictionary<int, bool>> Loot = new Dictionary<int, Dictionary<int, bool>>(); // lootId -> user -> rolled
		public readonly List<Group> Groups = new List<Group>();
		public readonly long ClockStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();   // server time (ms) that every room's clock counts from (sync.clock's roomStart)
		private readonly Dictionary<string, JsonObject> _sids = new Dictionary<string, JsonObject>();
		private readonly Dictionary<string, JsonObject> _tokens = new Dictionary<string, JsonObject>();
		private readonly Dictionary<int, PaidState> _paid = new Dictionary<int, PaidState>();
		private readonly Dictionary<string, int> _rooms = new Dictionary<string, int>();
		private int _nextId;
		private static Random _random { get { return Random.Shared; } }

		public World(JsonObject data)
		{
			Data = data;
			foreach (JsonNode n in Accounts) foreach (JsonNode c in Characters(n.AsObject())) _nextId = Math.Max(_nextId, (int)c["id"]);
			foreach (JsonNode n in Accounts) _nextId = Math.Max(_nextId, (int)n["id"]);
		}

		public static World Load(string path)
		{
			JsonDocumentOptions o = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			return new World(JsonNode.Parse(File.ReadAllText(path), null, o).AsObject());
		}

		public JsonArray Accounts { get { return Data["accounts"].AsArray(); } }
		public JsonArray Catalog { get { return Data["items"].AsArray(); } }
		public string StartLevel { get { return (string)Data["startLevel"]; } }

		public static JsonArray Characters(JsonObject account) { if (!(account["characters"] is JsonArray)) account["characters"] = new JsonArray(); return account["characters"].AsArray(); }

		public int NextId() { return ++_nextId; }

		public JsonObject FindAccount(string name)
		{
			return Accounts.Select(a => a.AsObject()).FirstOrDefault(a => string.Equals((string)a["name"], name, StringComparison.OrdinalIgnoreCase));
		}

		public JsonObject FindCharacter(string name, out JsonObject account)
		{
			foreach (JsonNode a in Accounts)
				foreach (JsonNode c in Characters(a.AsObject()))
					if (string.Equals((string)c["name"], name, StringComparison.OrdinalIgnoreCase)) { account = a.AsObject(); return c.AsObject(); }
			account = null;
			return null;
		}

		public JsonObject FindItem(int id)
		{
			return Catalog.Select(i => i.AsObject()).FirstOrDefault(i => (int)i["id"] == id);
		}

		/// <summary>A one-use login key for the account (host change).</summary>
		public string IssueSid(JsonObject account)
		{
			string sid = Guid.NewGuid().ToString("N");
			_sids[sid] = account;
			return sid;
		}

		/// <summary>The account of a login key: a one-use key of a host change or shard call, or the account's web auth token.</summary>
		public JsonObject UseSid(string sid)
		{
			JsonObject a;
			if (sid == null) return null;
			if (_sids.TryGetValue(sid, out a)) { _sids.Remove(sid); return a; }
			return _tokens.TryGetValue(sid, out a) ? a : null;
		}

		/// <summary>The account's web auth token (made at the first web login; the launcher may keep it in place of the password).</summary>
		public string AuthToken(JsonObject account)
		{
			foreach (KeyValuePair<string, JsonObject> t in _tokens) if (t.Value == account) return t.Key;
			string token = Guid.NewGuid().ToString("N");
			_tokens[token] = account;
			return token;
		}

		/// <summary>Web login: the account's password, or its auth token.</summary>
		public JsonObject CheckWebLogin(string name, string secret)
		{
			JsonObject a = FindAccount(name);
			if (a == null || string.IsNullOrEmpty(secret)) return null;
			JsonObject t;
			return (string)a["password"] == secret || (_tokens.TryGetValue(secret, out t) && t == a) ? a : null;
		}

		/// <summary>The room id of a room (a level's name, or one of its rooms).</summary>
		public int RoomId(string room)
		{
			int id;
			if (!_rooms.TryGetValue(room, out id)) _rooms[room] = id = _rooms.Count + 1;
			return id;
		}

		public PaidState Paid(JsonObject account)
		{
			PaidState p;
			return _paid.TryGetValue((int)account["id"], out p) ? p : new PaidState();
		}

		/// <summary>Billing: for a test's own call only; nothing in the data file or the command line sets it.</summary>
		public void SetPaidState(string accountName, bool member, int premium, bool guestPass)
		{
			lock (Lock) _paid[(int)FindAccount(accountName)["id"]] = new PaidState { Member = member, Premium = premium, GuestPass = guestPass };
		}

		/// <summary>A free character name, as its three syllables (first, middle, last: those of the client's NamegenSyllabes).</summary>
		public string[] RandomName()
		{
			string[] a = { "Bo", "Ki", "Za", "Lu", "Mo", "Pi", "Ra", "Te" }, b = { "bo", "ko", "nana", "mi", "ru", "zo", "li", "ba" }, c = { "", "la", "ni", "to", "ka", "mu", "ri", "no" };
			JsonObject ignored;
			for (int i = 0; ; i++)
			{
				string[] n = { a[_random.Next(a.Length)], b[_random.Next(b.Length)], i > 20 ? _random.Next(1000).ToString() : c[_random.Next(c.Length)] };
				if (FindCharacter(string.Concat(n), out ignored) == null) return n;
			}
		}

		public IEnumerable<Session> InRoom(string level)
		{
			return Sessions.Where(s => s.Character != null && s.Level == level);
		}

		public Session Online(string characterName)
		{
			return Sessions.FirstOrDefault(s => s.Character != null && string.Equals((string)s.Character["name"], characterName, StringComparison.OrdinalIgnoreCase));
		}
	}
}
