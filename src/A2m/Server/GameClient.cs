/*
 * Wraps the SmartFox client so that game code talks to the server through one "game" extension.
 * Send packs key/value pairs into a Hashtable and sends them as JSON. Every extension response is
 * routed by its "_cmd" string to the delegates registered under that name. A handler must be
 * registered before its answer arrives, because an answer with no registered handler is dropped.
 * ClientState holds the one player that all handlers share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SmartFoxClientAPI;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	/// <summary>
	/// Shared by every handler through GameClient.ClientState; Player may be null, and the handlers
	/// check for that.
	/// </summary>
	public class ClientState
	{
		public SyncedPlayer Player;
	}

	// The studio's client: the third-party client plus the game extension. Requests go out as
	// SendXtMessage("game", cmd, params, "json"); answers are dispatched by their "_cmd" field to
	// the handlers that registered for it (see Commands for the names and fields).
	public class GameClient : SmartFoxClient
	{
		public const string Extension = "game";
		public delegate bool PrefetchSocketPolicyDelegate(string ip, int port);
		public delegate void ResponseDelegate(Hashtable data);

		private readonly PrefetchSocketPolicyDelegate _prefetchSocketPolicy;
		private readonly Dictionary<string, ResponseDelegate> _responders = new Dictionary<string, ResponseDelegate>();
		private readonly ClientState _clientState = new ClientState();

		public GameClient(PrefetchSocketPolicyDelegate prefetchSocketPolicy)
		{
			_prefetchSocketPolicy = prefetchSocketPolicy;
			onExtensionResponse += OnExtensionResponse;
		}

		public ClientState ClientState
		{
			get { return _clientState; }
		}

		public bool PrefetchSocketPolicy(string ip, int port)
		{
			// With no policy delegate the connection is allowed; otherwise the delegate's answer
			// decides.
			return _prefetchSocketPolicy == null || _prefetchSocketPolicy(ip, port);
		}

		public void Register(string cmd, ResponseDelegate responder)
		{
			ResponseDelegate current;
			_responders.TryGetValue(cmd, out current);
			// A missing entry leaves current null, and null plus a delegate is that delegate, so
			// the first registration needs no special case. Registering the same handler twice
			// makes it run twice.
			_responders[cmd] = current + responder;
		}

		public void Unregister(string cmd, ResponseDelegate responder)
		{
			ResponseDelegate current;
			if (_responders.TryGetValue(cmd, out current))
			{
				// Removing the last handler leaves a null entry in the dictionary, which
				// OnExtensionResponse skips.
				_responders[cmd] = current - responder;
			}
		}

		public void Send(string cmd, Hashtable parameters)
		{
			SendXtMessage(Extension, cmd, parameters ?? new Hashtable(), "json");
		}

		public void Send(string cmd, params object[] keysAndValues)
		{
			Hashtable parameters = new Hashtable();
			// Reads the arguments in pairs, so an odd trailing key with no value is left out:
			// ("a", 1, "b") sends only a=1.
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			{
				parameters[keysAndValues[i]] = keysAndValues[i + 1];
			}
			Send(cmd, parameters);
		}

		private void OnExtensionResponse(object dataObj, string type)
		{
			Hashtable data = dataObj as Hashtable;
			string cmd = data != null ? data["_cmd"] as string : null;
			ResponseDelegate responder;
			if (cmd != null && _responders.TryGetValue(cmd, out responder) && responder != null)
			{
				responder(data);
			}
		}

		public override void Dispose()
		{
			onExtensionResponse -= OnExtensionResponse;
			_responders.Clear();
			base.Dispose();
		}
	}
}
