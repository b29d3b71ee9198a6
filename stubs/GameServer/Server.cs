// Stand-in for the game's server: the game port. TCP on 127.0.0.1, one JSON object a line.
// client->server: {"t":"login","zone","name","pass"} {"t":"logout"} {"t":"xt","ext","cmd","p":{...}}
// server->client: {"t":"login","ok","name","id","error"} {"t":"logout"} {"t":"xt","p":{"_cmd",...}}
//                 {"t":"joinRoom","id","name"} {"t":"joinRoomError","error"} {"t":"admin","msg"} {"t":"mod","msg","from","fromId"}
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public class Server : IDisposable
	{
		public readonly World World;
		private readonly TcpListener _listener;
		private int _nextUserId;

		public Server(World world, int port)
		{
			World = world;
			_listener = new TcpListener(IPAddress.Loopback, port);
		}

		/// <summary>The port listened on (useful when started with port 0).</summary>
		public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

		public void Start()
		{
			_listener.Start();
			Thread t = new Thread(Accept) { IsBackground = true, Name = "GameServer accept" };
			t.Start();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient c = _listener.AcceptTcpClient();
					Session s = new Session(World, c, Interlocked.Increment(ref _nextUserId));
					Thread t = new Thread(s.Run) { IsBackground = true, Name = "GameServer session " + s.UserId };
					t.Start();
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			catch (InvalidOperationException) { }   // stopped between two accepts
		}

		public void Dispose()
		{
			_listener.Stop();
			lock (World.Lock) foreach (Session s in World.Sessions.ToArray()) s.Close();
		}
	}

	public class Session
	{
		public readonly int UserId;
		public JsonObject Account;
		public string Zone;         // the zone (world) the session logged in to
		public JsonObject Character;
		public string Level;        // the level whose room the session is in
		public string Room;         // that room (a level may have several)
		public string PendingRoom;  // the room picked for the level started
		public string PendingLevel; // the level started (level.start) and not yet played (level.play)
		public JsonObject PendingPlace; // where that level is entered instead of its spawn point (the world event's place)
		public long ClockStart;     // server time (ms) that the client's room clock counts from (World.ClockStart), from its first sync.clock in the level (0 before)
		public readonly HashSet<string> FriendInvites = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // inviters
		public readonly HashSet<string> TradeInvites = new HashSet<string>(StringComparer.OrdinalIgnoreCase);  // inviters
		public string GroupInvite;     // the leader who invited
		public Session TradeWith;      // the trade partner
		public JsonObject TradeOffer;  // {items:[{id,count}], bananas}
		public bool TradeDealt;
		public bool Invincible;
		private readonly World _world;
		private readonly TcpClient _tcp;
		private readonly StreamWriter _writer;

		public Session(World world, TcpClient tcp, int userId)
		{
			_world = world;
			_tcp = tcp;
			UserId = userId;
			_writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false));
		}

		public string Name { get { return Character != null ? (string)Character["name"] : Account != null ? (string)Account["name"] : ""; } }

		public void Run()
		{
			lock (_world.Lock) _world.Sessions.Add(this);
			try
			{
				StreamReader r = new StreamReader(_tcp.GetStream(), Encoding.UTF8);
				string line;
				while ((line = r.ReadLine()) != null)
				{
					if (line.Length == 0) continue;
					JsonObject msg;
					try { msg = JsonNode.Parse(line).AsObject(); }
					catch (Exception e) when (e is JsonException || e is InvalidOperationException) { Console.WriteLine("GameServer: bad message: " + line); continue; }
					lock (_world.Lock) Handle(msg);
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			lock (_world.Lock)
			{
				Handlers.LeaveCharacter(_world, this);
				_world.Sessions.Remove(this);
			}
			_tcp.Close();
		}

		public void Close() { _tcp.Close(); }

		public void Send(JsonObject msg)
		{
			string line = msg.ToJsonString();
			try { lock (_writer) { _writer.Write(line + "\n"); _writer.Flush(); } }
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
		}

		/// <summary>An extension answer or push: {"t":"xt","p":{"_cmd":cmd,...}}.</summary>
		public void SendXt(string cmd, JsonObject p)
		{
			p["_cmd"] = cmd;
			Send(new JsonObject { ["t"] = "xt", ["p"] = p });
		}

		private void Handle(JsonObject msg)
		{
			switch ((string)msg["t"])
			{
				case "login": Login((string)msg["zone"], (string)msg["name"], (string)msg["pass"]); break;
				case "logout":
					Console.WriteLine("GameServer: " + Name + " logs out");
					Handlers.LeaveCharacter(_world, this);
					Account = null;
					Send(new JsonObject { ["t"] = "logout" });
					break;
				case "xt":
					string cmd = (string)msg["cmd"];
					JsonObject p = msg["p"] as JsonObject ?? new JsonObject();
					if (Account == null) { SendXt(cmd, new JsonObject { ["error"] = "not logged in" }); break; }
					Handlers.Handle(_world, this, cmd, p);
					break;
				default: Console.WriteLine("GameServer: unknown message type " + msg["t"]); break;
			}
		}

		/// <summary>Name and password of an account, or name "." with a login key (from a host change or ".key").
		/// The game's own login screen sends a name with no password (development login): it is admitted.</summary>
		private void Login(string zone, string name, string pass)
		{
			JsonObject account = null;
			if (Account != null) { LoginAnswer(false, "already logged in"); return; }
			if (name == ".") account = _world.UseSid(pass != null && pass.StartsWith(".") ? pass.Substring(1) : pass);
			else
			{
				JsonObject a = _world.FindAccount(name);
				if (a != null && (string.IsNullOrEmpty(pass) || (string)a["password"] == pass)) account = a;
			}
			if (string.IsNullOrEmpty(zone) || account == null) { LoginAnswer(false, "invalid user name or password"); return; }
			foreach (Session other in _world.Sessions.ToArray())
				if (other != this && other.Account == account)
				{
					other.Send(new JsonObject { ["t"] = "admin", ["msg"] = "logged in from another place" });
					other.Close();
				}
			Account = account;
			Zone = zone;
			LoginAnswer(true, null);
			Send(new JsonObject { ["t"] = "joinRoom", ["id"] = 0, ["name"] = "lobby" });   // the zone's lobby: the client's login completes when it is joined
			Handlers.AfterLogin(_world, this);
		}

		private void LoginAnswer(bool ok, string error)
		{
			Send(new JsonObject { ["t"] = "login", ["ok"] = ok, ["name"] = ok ? (string)Account["name"] : null, ["id"] = ok ? UserId : -1, ["error"] = error });
		}
	}
}
