// Stand-in for the third-party multiplayer client API: the client class. It talks to the game
// server's stand-in (stubs/GameServer) over TCP, one JSON object a line.
// client->server: {"t":"login","zone","name","pass"} {"t":"logout"} {"t":"xt","ext","cmd","p":{...}}
// server->client: {"t":"login","ok","name","id","error"} {"t":"logout"} {"t":"xt","p":{"_cmd",...}}
//                 {"t":"joinRoom","id","name"} {"t":"joinRoomError","error"} {"t":"admin","msg"} {"t":"mod","msg","from","fromId"}
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using SmartFoxClientAPI.Data;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace SmartFoxClientAPI
{
	public class SmartFoxClient
	{
		public enum Severity { Debug, Info, Warning, Error }

		public delegate void OnConnectionDelegate(bool success, string error);
		public delegate void OnConnectionLostDelegate();
		public delegate void OnLoginDelegate(bool success, string name, string error);
		public delegate void OnExtensionResponseDelegate(object dataObj, string type);
		public delegate void OnJoinRoomDelegate(Room room);
		public delegate void OnJoinRoomErrorDelegate(string error);
		public delegate void OnAdminMessageDelegate(string message);
		public delegate void OnModeratorMessageDelegate(string message, User sender);

		public OnConnectionDelegate onConnection;
		public OnConnectionLostDelegate onConnectionLost;
		public OnLoginDelegate onLogin;
		public OnExtensionResponseDelegate onExtensionResponse;
		public OnJoinRoomDelegate onJoinRoom;
		public OnJoinRoomErrorDelegate onJoinRoomError;
		public OnAdminMessageDelegate onAdminMessage;
		public OnModeratorMessageDelegate onModeratorMessage;

		/// <summary>When true, events wait in a queue until ProcessEventQueue; otherwise they fire on the reader thread.</summary>
		public bool runInQueueMode;
		public bool debug;
		public Severity LogSeverityLevel = Severity.Info;
		public int myUserId = -1;
		public string myUserName = string.Empty;

		private readonly object _lock = new object();
		private readonly Queue<Action> _events = new Queue<Action>();
		private TcpClient _tcp;
		private StreamWriter _writer;
		private bool _connected;
		private Room _room;

		public SmartFoxClient() : this(false) { }
		public SmartFoxClient(bool debug) { this.debug = debug; }

		public void Trace(bool on) { debug = on; }

		public bool IsConnected() { return _connected; }

		public Room GetActiveRoom() { return _room; }

		/// <summary>Milliseconds since 1 Jan 1970 (UTC).</summary>
		public long GetTime() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

		/// <summary>Connects in the background; onConnection reports the result.</summary>
		public void Connect(string ip, int port)
		{
			if (_connected) { Log(Severity.Warning, "Connect: already connected"); return; }
			TcpClient tcp = new TcpClient();
			_tcp = tcp;
			Thread t = new Thread(() => Run(tcp, ip, port));
			t.IsBackground = true;
			t.Name = "SmartFoxClient reader";
			t.Start();
		}

		public void Disconnect()
		{
			TcpClient tcp = _tcp;
			_connected = false;
			if (tcp != null) tcp.Close();
		}

		public virtual void Dispose()
		{
			Disconnect();
			lock (_lock) _events.Clear();
		}

		public void Login(string zone, string name, string pass)
		{
			Send(new Hashtable { { "t", "login" }, { "zone", zone }, { "name", name }, { "pass", pass } });
		}

		public void Logout()
		{
			Send(new Hashtable { { "t", "logout" } });
		}

		/// <summary>Sends an extension request; paramObj is a Hashtable or an ArrayList, type is "json".</summary>
		public void SendXtMessage(string xtName, string cmd, ICollection paramObj, string type)
		{
			// The type argument is ignored in this stub, and every request goes out as one JSON
			// line; in the SmartFox client API it chooses between the XML, JSON and string
			// protocols.
			Send(new Hashtable { { "t", "xt" }, { "ext", xtName }, { "cmd", cmd }, { "p", paramObj } });
		}

		/// <summary>Runs the events queued since the last call (queue mode).</summary>
		public void ProcessEventQueue()
		{
			while (true)
			{
				Action a;
				lock (_lock)
				{
					if (_events.Count == 0) return;
					a = _events.Dequeue();
				}
				a();
			}
		}

		private void Dispatch(Action a)
		{
			if (runInQueueMode) { lock (_lock) _events.Enqueue(a); }
			else a();
		}

		private void Send(Hashtable msg)
		{
			StreamWriter w = _writer;
			if (!_connected || w == null) { Log(Severity.Error, "Send: not connected"); return; }
			string line = Json.Write(msg);
			Log(Severity.Debug, "[Sending]: " + line);
			try { lock (w) { w.Write(line + "\n"); w.Flush(); } }
			catch (Exception e) { Log(Severity.Error, "Send: " + e.Message); Disconnect(); }
		}

		private void Run(TcpClient tcp, string ip, int port)
		{
			try
			{
				tcp.Connect(ip, port);
			}
			catch (Exception e)
			{
				Dispatch(() => { var h = onConnection; if (h != null) h(false, e.Message); });
				return;
			}
			NetworkStream stream = tcp.GetStream();
			_writer = new StreamWriter(stream, new UTF8Encoding(false));
			_connected = true;
			Dispatch(() => { var h = onConnection; if (h != null) h(true, null); });
			try
			{
				StreamReader reader = new StreamReader(stream, Encoding.UTF8);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Length == 0) continue;
					Log(Severity.Debug, "[Received]: " + line);
					Hashtable msg;
					try { msg = Json.Read(line) as Hashtable; }
					catch (JsonException e) { Log(Severity.Error, "bad message: " + e.Message); continue; }
					if (msg != null) Handle(msg);
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
			{
			}
			tcp.Close();
			if (_tcp != tcp) return; // a newer Connect replaced this connection
			_connected = false;
			myUserId = -1;
			_room = null;
			Dispatch(() => { var h = onConnectionLost; if (h != null) h(); });
		}

		private void Handle(Hashtable msg)
		{
			switch (msg["t"] as string)
			{
				case "login":
					bool ok = msg["ok"] is bool && (bool)msg["ok"];
					string name = msg["name"] as string;
					string error = msg["error"] as string;
					if (ok)
					{
						myUserId = Convert.ToInt32(msg["id"]);
						myUserName = name;
					}
					Dispatch(() => { var h = onLogin; if (h != null) h(ok, name, error); });
					break;
				case "logout":
					myUserId = -1;
					break;
				case "xt":
					object p = msg["p"];
					Dispatch(() => { var h = onExtensionResponse; if (h != null) h(p, "json"); });
					break;
				case "joinRoom":
					Room room = new Room(msg["name"] as string);
					Dispatch(() => { _room = room; var h = onJoinRoom; if (h != null) h(room); });
					break;
				case "joinRoomError":
					string jerr = msg["error"] as string;
					Dispatch(() => { var h = onJoinRoomError; if (h != null) h(jerr); });
					break;
				case "admin":
					string amsg = msg["msg"] as string;
					Dispatch(() => { var h = onAdminMessage; if (h != null) h(amsg); });
					break;
				case "mod":
					string mmsg = msg["msg"] as string;
					User from = new User(msg["fromId"] == null ? -1 : Convert.ToInt32(msg["fromId"]), msg["from"] as string ?? "Moderator");
					Dispatch(() => { var h = onModeratorMessage; if (h != null) h(mmsg, from); });
					break;
				default:
					Log(Severity.Warning, "unknown message type: " + msg["t"]);
					break;
			}
		}

		private void Log(Severity level, string text)
		{
			if (!debug || level < LogSeverityLevel) return;
			Dispatch(() => Console.WriteLine("[SmartFoxClient] " + text));
		}
	}
}
