/*
 * Drives the connect-then-login sequence on a GameClient and turns its callbacks into four events.
 * Login checks its settings, then logs in at once on a live connection, or connects first and
 * finishes the login from OnConnection with the zone, name and password it stored. Failures of
 * connect, login and room join all come out through OnError, each with its own code.
 */
using System;
using System.Net;
using SmartFoxClientAPI.Data;

namespace A2m.Server
{
	// Connects the client to a shard, logs in and reports the connection's life as events.
	public class ConnectionManager : IDisposable
	{
		/// <summary>
		/// Only Password requires a password; with UnSecure a null password is sent as empty.
		/// </summary>
		public enum AuthType
		{
			Password,
			UnSecure
		}

		public delegate void OnLoginDelegate();
		public delegate void OnJoinRoomDelegate();
		public delegate void OnErrorDelegate(Error error);
		public delegate void OnDisconnectDelegate();

		public event OnLoginDelegate OnLogin;
		public event OnJoinRoomDelegate OnJoinRoom;
		public event OnErrorDelegate OnError;
		public event OnDisconnectDelegate OnDisconnect;

		public readonly GameClient server;
		public string socketHost = "127.0.0.1";
		public int socketPort = 9339;
		public bool useHttpTunnel;

		private string _zone;
		private string _name;
		private string _password;
		private bool _loginPending;

		public ConnectionManager(GameClient client)
		{
			server = client;
			server.onConnection += OnConnection;
			server.onConnectionLost += OnConnectionLost;
			server.onLogin += OnServerLogin;
			server.onJoinRoom += OnServerJoinRoom;
			server.onJoinRoomError += OnServerJoinRoomError;
		}

		public void Login(string zone, string name, string password, AuthType authType)
		{
			IPAddress address;
			// Checks run before any state changes, so a throw leaves the previous login settings
			// intact. A host name such as "localhost" fails, since only a numeric address parses.
			if (string.IsNullOrEmpty(socketHost) || !IPAddress.TryParse(socketHost, out address))
			{
				throw new ConnectionManagerError("Server address must be numeric: " + socketHost);
			}
			if (socketPort <= 0 || socketPort > 65535)
			{
				throw new ConnectionManagerError("Bad server port: " + socketPort);
			}
			if (useHttpTunnel)
			{
				throw new ConnectionManagerError("HTTP tunnel is not available");
			}
			if (string.IsNullOrEmpty(name) || (authType == AuthType.Password && password == null))
			{
				throw new ConnectionManagerError("A name and a password are required");
			}
			_zone = zone;
			_name = name;
			_password = password ?? string.Empty;
			if (server.IsConnected())
			{
				server.Login(_zone, _name, _password);
			}
			else
			{
				// Without a connection the policy is fetched first; the pending flag tells
				// OnConnection to send the login once the socket is up.
				if (!server.PrefetchSocketPolicy(socketHost, socketPort))
				{
					throw new ConnectionManagerError("Socket policy refused for " + socketHost + ":" + socketPort);
				}
				_loginPending = true;
				server.Connect(socketHost, socketPort);
			}
		}

		public void Logout()
		{
			// Clearing the flag first stops a connection that succeeds later from sending the
			// login.
			_loginPending = false;
			if (server.IsConnected())
			{
				server.Logout();
				server.Disconnect();
			}
		}

		private void OnConnection(bool success, string error)
		{
			if (success)
			{
				if (_loginPending)
				{
					_loginPending = false;
					server.Login(_zone, _name, _password);
				}
			}
			else
			{
				// A failed connect drops the pending login and reports CONNECT_REFUSED.
				_loginPending = false;
				RaiseError(Error.Code.CONNECT_REFUSED, error);
			}
		}

		private void OnConnectionLost()
		{
			if (OnDisconnect != null)
			{
				OnDisconnect();
			}
		}

		private void OnServerLogin(bool success, string name, string error)
		{
			if (success)
			{
				if (OnLogin != null)
				{
					OnLogin();
				}
			}
			else
			{
				// A refused login reports CONNECT_SECURITY, and a failed room join reports
				// DATA_BAD.
				RaiseError(Error.Code.CONNECT_SECURITY, error);
			}
		}

		private void OnServerJoinRoom(Room room)
		{
			if (OnJoinRoom != null)
			{
				OnJoinRoom();
			}
		}

		private void OnServerJoinRoomError(string error)
		{
			RaiseError(Error.Code.DATA_BAD, error);
		}

		private void RaiseError(Error.Code code, string message)
		{
			if (OnError != null)
			{
				OnError(new Error(Error.Severity.ERROR, code, message));
			}
		}

		public void Dispose()
		{
			// Removes exactly the five handlers the constructor added; a new subscription there
			// needs its removal here.
			server.onConnection -= OnConnection;
			server.onConnectionLost -= OnConnectionLost;
			server.onLogin -= OnServerLogin;
			server.onJoinRoom -= OnServerJoinRoom;
			server.onJoinRoomError -= OnServerJoinRoomError;
		}
	}
}
