/*
 * Relays room state strings between players: SendState posts the local events, and OnStateAnswer
 * raises other players' events while skipping the local user's own. It owns a SyncClock, which the
 * constructor creates and asks for a first sync, and which is disposed together with it. After
 * Dispose, the _disposed flag makes sends and late answers do nothing.
 */
using System;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Carries the room's state events between the players and keeps the room clock.
	public class Synchronizer : IDisposable
	{
		public delegate void OnPlayerLeaveDelegate(int userId);
		public delegate void OnSyncStateDelegate(string receivedEvent);

		public event OnPlayerLeaveDelegate OnPlayerLeave;
		public event OnSyncStateDelegate OnSyncState;

		private readonly GameClient _client;
		private readonly SyncClock _clock;
		private bool _disposed;

		public Synchronizer(GameClient client)
		{
			_client = client;
			_clock = new SyncClock(client);
			_client.Register(Commands.SyncState, OnStateAnswer);
			_client.Register(Commands.SyncPlayerLeave, OnPlayerLeaveAnswer);
			_clock.UpdateClock();
		}

		public SyncClock Clock { get { return _clock; } }

		public void SendState(string events)
		{
			// Empty strings are never sent, and nothing is sent while disconnected.
			if (!_disposed && !string.IsNullOrEmpty(events) && _client.IsConnected())
			{
				_client.Send(Commands.SyncState, "events", events);
			}
		}

		private void OnStateAnswer(Hashtable data)
		{
			// Answers whose "user" is the local id carry the local player's own events back, so
			// they are not raised again.
			if (!_disposed && OnSyncState != null && Fields.Int(data, "user", -1) != _client.myUserId)
			{
				OnSyncState(Fields.Str(data, "events"));
			}
		}

		private void OnPlayerLeaveAnswer(Hashtable data)
		{
			if (!_disposed && OnPlayerLeave != null)
			{
				OnPlayerLeave(Fields.Int(data, "user", -1));
			}
		}

		public void Dispose()
		{
			_disposed = true;
			_client.Unregister(Commands.SyncState, OnStateAnswer);
			_client.Unregister(Commands.SyncPlayerLeave, OnPlayerLeaveAnswer);
			_clock.Dispose();
		}
	}
}
