/*
 * Runs one XMPP connection for each ForceConnect. Connect checks the socket policy, then a
 * background thread connects, opens the stream and reads stanzas, answering the features, bind and
 * iq requests itself. Everything the read thread learns becomes a closure queued through Raise.
 * Those closures run only when the game calls CheckConnection, which also enforces the login
 * timeout and retries. _lock guards the socket, stream, online flag, contact and room sets, and
 * the event queue. Writes from any thread go straight to the stream under a lock on the stream
 * itself, and any read or write failure ends in Fall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace A2m.Server.Jabber
{
	// A small XMPP client for the messaging service: login (SASL ANONYMOUS or PLAIN without password),
	// chat messages, multi-user rooms on conference.<server>, the roster and presence subscriptions.
	// The network runs on its own thread; events are raised from CheckConnection, on the caller's thread.
	public class JabberHandler
	{
		public delegate bool PrefetchSocketPolicyDelegate(string ip, int port);
		public delegate void OnConnectionDelegate();
		public delegate void OnReceivedMessageDelegate(string message, string from);
		public delegate void OnRoomDelegate(string roomName);
		public delegate void OnPresenceReceivedDelegate(string monkeyName);
		public delegate void OnDebugMessageDelegate(string message);

		public event OnConnectionDelegate OnConnectionFall;
		public event OnConnectionDelegate OnConnectionSuccess;
		public event OnReceivedMessageDelegate OnReceivedMessage;
		public event OnRoomDelegate OnRoomJoined;
		public event OnRoomDelegate OnRoomLeaved;
		public event OnPresenceReceivedDelegate OnPresenceReceived;
		public event OnDebugMessageDelegate OnDebugMessage;

		/// <summary>
		/// These two ports are the defaults used by the two-argument ForceConnect.
		/// </summary>
		public int MessagingPort = 5222;
		public int CrossdomainPort = 843;
		/// <summary>
		/// Cleared by CloseConnection; while it is false, CheckConnection only delivers queued
		/// events.
		/// </summary>
		public bool Enabled;

		private const float LoginTimeout = 30f;
		private const float RetryInterval = 30f;
		private static readonly XNamespace MucNs = "http://jabber.org/protocol/muc";
		private static readonly XNamespace MucUserNs = "http://jabber.org/protocol/muc#user";

		private readonly PrefetchSocketPolicyDelegate _prefetchSocketPolicy;
		private readonly object _lock = new object();
		private readonly Queue<Action> _events = new Queue<Action>();
		private readonly HashSet<string> _available = new HashSet<string>();
		/// <summary>
		/// Maps a room name to the nicks present in it, filled from room presences.
		/// </summary>
		private readonly Dictionary<string, HashSet<string>> _rooms = new Dictionary<string, HashSet<string>>();
		/// <summary>
		/// Set before the thread connects, so a non-null _tcp means connecting or connected, not
		/// necessarily online.
		/// </summary>
		private TcpClient _tcp;
		private NetworkStream _stream;
		private string _user = string.Empty;
		private string _server = string.Empty;
		private string _resource = "game";
		private int _port;
		private int _crossdomainPort;
		/// <summary>
		/// Becomes true only after resource binding succeeds; CloseSocket resets it.
		/// </summary>
		private bool _online;
		/// <summary>
		/// Holds the secondsSinceReconnect value of the last attempt, which the timeout and retry
		/// checks measure from.
		/// </summary>
		private float _attemptAt;
		/// <summary>
		/// Incremented atomically because ids are taken on any calling thread.
		/// </summary>
		private int _iqId;

		public JabberHandler(PrefetchSocketPolicyDelegate prefetchSocketPolicy)
		{
			_prefetchSocketPolicy = prefetchSocketPolicy;
		}

		private string Conference { get { return "conference." + _server; } }

		public void ForceConnect(string user, string server)
		{
			ForceConnect(user, server, MessagingPort, CrossdomainPort);
		}

		public void ForceConnect(string user, string server, int port, int crossdomainPort)
		{
			// Drops any earlier connection first. Its thread then finds _tcp changed and stops
			// without raising a fall.
			CloseSocket();
			_user = user ?? string.Empty;
			_server = server ?? string.Empty;
			_port = port;
			_crossdomainPort = crossdomainPort;
			// The caller's clock restarts at a forced connect, so the attempt time goes back to
			// zero.
			_attemptAt = 0f;
			Enabled = true;
			Connect();
		}

		// Raises the queued events; gives up a login that takes longer than LoginTimeout and tries a fallen
		// connection again RetryInterval seconds after the last attempt (times counted from the forced connect).
		public void CheckConnection(float secondsSinceReconnect, float secondsSinceLogin)
		{
			while (true)
			{
				Action a;
				lock (_lock)
				{
					// Each event is dequeued under the lock but run outside it, so the read thread
					// is not held up while handlers run.
					if (_events.Count == 0) break;
					a = _events.Dequeue();
				}
				a();
			}
			if (!Enabled) return;
			bool connected;
			lock (_lock) connected = _tcp != null;
			// For example, with secondsSinceLogin at 40 and an attempt made at 20 with
			// secondsSinceReconnect now 45, the attempt is 25 seconds old and has not timed out.
			float sinceAttempt = Math.Min(secondsSinceLogin, secondsSinceReconnect - _attemptAt);
			if (connected && !_online && sinceAttempt > LoginTimeout)
			{
				Fall("login timed out");
			}
			else if (!connected && secondsSinceReconnect - _attemptAt >= RetryInterval)
			{
				// For example, an attempt at 0 that falls is retried once secondsSinceReconnect
				// reaches 30, and that time becomes the new attempt time.
				_attemptAt = secondsSinceReconnect;
				Connect();
			}
		}

		public void CloseConnection()
		{
			if (_online)
			{
				// Announces leaving and closes the stream only when logged in. Enabled is cleared
				// before the socket closes so that CheckConnection stops retrying.
				Write("<presence type='unavailable'/></stream:stream>");
			}
			Enabled = false;
			CloseSocket();
		}

		public void SetRessource(string resource)
		{
			// A null or empty value falls back to "game"; the resource is sent at the next bind.
			_resource = string.IsNullOrEmpty(resource) ? "game" : resource;
		}

		public void SendMessageOnJabber(string message, string to)
		{
			Write(new XElement("message", new XAttribute("to", Jid(to)), new XAttribute("type", "chat"), new XElement("body", message)));
		}

		// To every available contact and every joined room.
		public void BroadcastMessageOnJabber(string message)
		{
			List<string> contacts;
			List<string> rooms;
			lock (_lock)
			{
				contacts = _available.ToList();
				// Copies are taken under the lock and sent from outside it, so presences arriving
				// meanwhile cannot change the sets during the loops.
				rooms = _rooms.Keys.ToList();
			}
			foreach (string contact in contacts) SendMessageOnJabber(message, contact);
			foreach (string room in rooms)
			{
				Write(new XElement("message", new XAttribute("to", room + "@" + Conference), new XAttribute("type", "groupchat"), new XElement("body", message)));
			}
		}

		// Joins the room and submits the default configuration, which opens a room that did not exist.
		public void CreateRoom(string roomName)
		{
			JoinRoom(roomName);
			Write(new XElement("iq", new XAttribute("to", roomName + "@" + Conference), new XAttribute("type", "set"), new XAttribute("id", NextId()),
				new XElement(XName.Get("query", "http://jabber.org/protocol/muc#owner"), new XElement(XName.Get("x", "jabber:x:data"), new XAttribute("type", "submit")))));
		}

		public void JoinRoom(string roomName)
		{
			// A presence addressed to room@conference/nick with an empty MUC x element is the join
			// request; the nick is the user name.
			Write(new XElement("presence", new XAttribute("to", roomName + "@" + Conference + "/" + _user), new XElement(MucNs + "x")));
		}

		public void LeaveRoom(string roomName)
		{
			Write(new XElement("presence", new XAttribute("to", roomName + "@" + Conference + "/" + _user), new XAttribute("type", "unavailable")));
		}

		// The occupants of a joined room, or with no room name the available contacts.
		public List<string> RequestMemberList(string roomName)
		{
			lock (_lock)
			{
				HashSet<string> occupants;
				// Unknown rooms give an empty list, and every result is a copy of the set.
				if (!string.IsNullOrEmpty(roomName)) return _rooms.TryGetValue(roomName, out occupants) ? occupants.ToList() : new List<string>();
				return _available.ToList();
			}
		}

		public void AddToRoster(string jid)
		{
			Write(RosterSet(new XElement("item", new XAttribute("jid", Jid(jid)))));
		}

		public void RemoveFromRoster(string jid)
		{
			Write(RosterSet(new XElement("item", new XAttribute("jid", Jid(jid)), new XAttribute("subscription", "remove"))));
		}

		// Names the roster entry after the contact.
		public void UpdateRoster(string jid)
		{
			Write(RosterSet(new XElement("item", new XAttribute("jid", Jid(jid)), new XAttribute("name", Node(Jid(jid))))));
		}

		public void SubscribePresence(string jid, string message)
		{
			Write(new XElement("presence", new XAttribute("to", Jid(jid)), new XAttribute("type", "subscribe"), new XElement("status", message ?? string.Empty)));
		}

		public void UnsubscribePresence(string jid) { Presence(jid, "unsubscribe"); }
		public void AcceptSubscription(string jid) { Presence(jid, "subscribed"); }
		public void RefuseSubscription(string jid) { Presence(jid, "unsubscribed"); }

		private void Presence(string jid, string type)
		{
			Write(new XElement("presence", new XAttribute("to", Jid(jid)), new XAttribute("type", type)));
		}

		private XElement RosterSet(XElement item)
		{
			return new XElement("iq", new XAttribute("type", "set"), new XAttribute("id", NextId()), new XElement(XName.Get("query", "jabber:iq:roster"), item));
		}

		private string NextId()
		{
			// For example, the first id is "j1".
			return "j" + Interlocked.Increment(ref _iqId);
		}

		private string Jid(string name)
		{
			name = name ?? string.Empty;
			// A name without a domain is put on the current server as name@server; a full JID
			// passes unchanged.
			return name.Contains("@") ? name : name + "@" + _server;
		}

		private static string Node(string jid)
		{
			int at = jid.IndexOf('@');
			// The check is at > 0, so a string that starts with '@' is returned whole.
			return at > 0 ? jid.Substring(0, at) : jid;
		}

		private static string Bare(string jid)
		{
			int slash = jid.IndexOf('/');
			// Drops the resource after '/', leaving the bare JID.
			return slash >= 0 ? jid.Substring(0, slash) : jid;
		}

		private void Raise(Action a)
		{
			lock (_lock) _events.Enqueue(a);
		}

		private void Debug(string message)
		{
			// Queued like every event, so debug output also waits for CheckConnection.
			Raise(() => { if (OnDebugMessage != null) OnDebugMessage(message); });
		}

		private void Write(XElement element)
		{
			Write(element.ToString(SaveOptions.DisableFormatting));
		}

		private void Write(string xml)
		{
			NetworkStream stream;
			lock (_lock) stream = _stream;
			// Writes made before the stream exists, or after the socket has closed, are dropped
			// without error.
			if (stream == null) return;
			byte[] bytes = Encoding.UTF8.GetBytes(xml);
			try
			{
				// Locking on the stream keeps writes from different threads from interleaving
				// their bytes.
				lock (stream) stream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e)
			{
				// A failed write takes the same path as a dropped connection.
				Fall(e.Message);
			}
		}

		private void Connect()
		{
			if (_prefetchSocketPolicy != null && !_prefetchSocketPolicy(_server, _crossdomainPort))
			{
				// Without the policy no socket is opened, but the fall is still raised. Enabled
				// stays true, so CheckConnection tries again after RetryInterval.
				Debug("Jabber: socket policy refused for " + _server + ":" + _crossdomainPort);
				Raise(() => { if (OnConnectionFall != null) OnConnectionFall(); });
				return;
			}
			TcpClient tcp = new TcpClient();
			lock (_lock) _tcp = tcp;
			// It is a background thread, so it does not keep the process alive.
			Thread thread = new Thread(() => Run(tcp));
			thread.IsBackground = true;
			thread.Start();
		}

		private void CloseSocket()
		{
			TcpClient tcp;
			lock (_lock)
			{
				tcp = _tcp;
				_tcp = null;
				_stream = null;
				// Everything learned over the connection goes with it; contacts and rooms are
				// rebuilt from presences after the next login.
				_online = false;
				_available.Clear();
				_rooms.Clear();
			}
			if (tcp != null) tcp.Close();
		}

		private void Fall(string reason)
		{
			bool wasConnected;
			lock (_lock) wasConnected = _tcp != null;
			CloseSocket();
			// A second failure of the same connection, or one already closed by CloseConnection or
			// ForceConnect, raises nothing.
			if (!wasConnected) return;
			Debug("Jabber: " + reason);
			Raise(() => { if (OnConnectionFall != null) OnConnectionFall(); });
		}

		private void Run(TcpClient tcp)
		{
			try
			{
				tcp.Connect(_server, _port);
				lock (_lock)
				{
					// A ForceConnect or CloseConnection during the connect has replaced or cleared
					// _tcp, so this thread quits quietly.
					if (_tcp != tcp) return;
					_stream = tcp.GetStream();
				}
				bool restart = true;
				// After SASL success the XMPP stream is opened again on the same socket, so the
				// header is resent and a fresh reader is started.
				while (restart)
				{
					// The server name is escaped because it is placed inside an attribute value.
					Write("<?xml version='1.0'?><stream:stream to='" + SecurityEscape(_server) + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
					restart = ReadStream(tcp.GetStream());
				}
				Fall("stream closed");
			}
			catch (Exception e)
			{
				// Only the current connection reports its error; an exception from a replaced
				// socket is ignored.
				if (_tcp == tcp) Fall(e.Message);
			}
		}

		private static string SecurityEscape(string s)
		{
			return System.Security.SecurityElement.Escape(s ?? string.Empty);
		}

		// Reads one XMPP stream; true when it must be opened again (after authentication).
		private bool ReadStream(NetworkStream stream)
		{
			// Fragment conformance lets the reader take the stream's stanzas one at a time without
			// ever reaching a document end; DTDs are refused.
			XmlReaderSettings settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, DtdProcessing = DtdProcessing.Prohibit };
			XmlReader reader = XmlReader.Create(stream, settings);
			// Moves onto the stream root and then into its children, so stanzas are the elements
			// at depth 1.
			reader.MoveToContent();
			reader.Read();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Depth == 1)
				{
					// Read up to the element's end only: the server's next stanza comes after the answer to this one.
					XElement element;
					using (XmlReader stanza = reader.ReadSubtree()) element = XElement.Load(stanza);
					// After "success" this reader is abandoned, because the stream restarts.
					if (Handle(element)) return true;
					reader.Read();
				}
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == 0)
				{
					// The server's closing stream tag ends reading without a restart.
					return false;
				}
				else
				{
					reader.Read();
				}
			}
			return false;
		}

		private bool Handle(XElement e)
		{
			string from = (string)e.Attribute("from") ?? string.Empty;
			switch (e.Name.LocalName)
			{
				case "features":
					XElement mechanisms = e.Elements().FirstOrDefault(x => x.Name.LocalName == "mechanisms");
					if (mechanisms != null)
					{
						bool anonymous = mechanisms.Elements().Any(m => m.Value == "ANONYMOUS");
						// The PLAIN payload is NUL, user, NUL: an empty authorization id, the user
						// name and an empty password.
						string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + _user + "\0"));
						// ANONYMOUS is chosen whenever the server offers it; otherwise PLAIN is
						// used.
						Write("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='" + (anonymous ? "ANONYMOUS'/>" : "PLAIN'>" + plain + "</auth>"));
					}
					else if (e.Elements().Any(x => x.Name.LocalName == "bind"))
					{
						// Features sent after authentication offer bind; the fixed id "bind" is
						// matched in the iq case below.
						Write("<iq type='set' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" + SecurityEscape(_resource) + "</resource></bind></iq>");
					}
					return false;
				case "success":
					return true;
				case "failure":
					Fall("authentication refused");
					return false;
				case "iq":
					if ((string)e.Attribute("id") == "bind" && (string)e.Attribute("type") == "result")
					{
						// After binding, the client starts the session, asks for the roster and
						// sends its initial presence in a single write.
						Write("<iq type='set' id='session'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq><iq type='get' id='roster'><query xmlns='jabber:iq:roster'/></iq><presence/>");
						lock (_lock) _online = true;
						Raise(() => { if (OnConnectionSuccess != null) OnConnectionSuccess(); });
					}
					else if ((string)e.Attribute("type") == "get")
					{
						// Every get request from the server is answered with an error, since none
						// is handled.
						Write(new XElement("iq", new XAttribute("to", from), new XAttribute("id", (string)e.Attribute("id") ?? string.Empty), new XAttribute("type", "error")));
					}
					return false;
				case "message":
					XElement body = e.Elements().FirstOrDefault(x => x.Name.LocalName == "body");
					if (body != null)
					{
						// In group chat the sender is the nick after '/'; in a direct chat it is
						// the node of the bare JID.
						string sender = (string)e.Attribute("type") == "groupchat" ? from.Substring(from.IndexOf('/') + 1) : Node(Bare(from));
						string text = body.Value;
						Raise(() => { if (OnReceivedMessage != null) OnReceivedMessage(text, sender); });
					}
					return false;
				case "presence":
					HandlePresence(e, from);
					return false;
				default:
					Debug("Jabber: " + e.Name.LocalName);
					return false;
			}
		}

		private void HandlePresence(XElement e, string from)
		{
			// A presence with no type means available.
			string type = (string)e.Attribute("type") ?? "available";
			string bare = Bare(from);
			if (bare.EndsWith("@" + Conference, StringComparison.OrdinalIgnoreCase))
			{
				string room = Node(bare);
				string nick = from.Substring(from.IndexOf('/') + 1);
				// The player's own room presence is recognised by its nick or by the MUC
				// self-presence status code 110.
				bool self = nick == _user || e.Descendants(MucUserNs + "status").Any(s => (string)s.Attribute("code") == "110");
				lock (_lock)
				{
					HashSet<string> occupants;
					if (!_rooms.TryGetValue(room, out occupants)) _rooms[room] = occupants = new HashSet<string>();
					if (type == "unavailable") occupants.Remove(nick); else occupants.Add(nick);
					// When the player leaves a room, the whole room entry is forgotten.
					if (self && type == "unavailable") _rooms.Remove(room);
				}
				// Only the player's own presence raises room events; other occupants just update
				// the set.
				if (self) Raise(() => { if (type == "unavailable") { if (OnRoomLeaved != null) OnRoomLeaved(room); } else if (OnRoomJoined != null) OnRoomJoined(room); });
				return;
			}
			string name = Node(bare);
			if (type == "available")
			{
				lock (_lock) _available.Add(name);
				Raise(() => { if (OnPresenceReceived != null) OnPresenceReceived(name); });
			}
			else if (type == "unavailable")
			{
				lock (_lock) _available.Remove(name);
			}
			else
			{
				// Other presence types, such as subscription requests, are only logged.
				Debug("Jabber: presence " + type + " from " + bare);
			}
		}
	}
}
