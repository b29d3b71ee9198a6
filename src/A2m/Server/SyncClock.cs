/*
 * Each UpdateClock sends the client's time, and the answer brings the server's time. OnClockAnswer
 * takes half the round trip as the lag, derives the client-to-server offset from it and, from the
 * second answer on, a drift rate. ServerNow adds these to the local clock, and GetTime turns the
 * result into seconds since the room start. The values written by answers are read and written
 * under _lock, so a reader never mixes values from two answers. OnSynchronized fires only once, on
 * the first answer.
 */
using System;
using System.Threading;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Estimates the server clock from sync.clock round trips. Room time is in seconds since the
	// room clock's start that the server answers (roomStart): every player in a room counts the same time.
	public class SyncClock : IDisposable
	{
		public delegate void OnSynchronizedDelegate();
		public event OnSynchronizedDelegate OnSynchronized;

		private static readonly DateTime JavaEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private readonly GameClient _client;
		private readonly object _lock = new object();
		private long _clientServerDiff;
		private long _roomStart;
		private float _lagEstimate;
		private double _driftPerMs;
		private long _lastSyncClientTime;
		private bool _synchronized;
		private Timer _qaTimer;

		public bool EnableDriftPrediction;
		public float QaLagOffset;
		public int QaUpdateInterval = 10000;

		public SyncClock(GameClient client)
		{
			_client = client;
			_client.Register(Commands.SyncClock, OnClockAnswer);
		}

		public bool IsSynchronized { get { return _synchronized; } }
		public long ClientServerDiff { get { return _clientServerDiff; } }
		public float LagEstimate { get { return _lagEstimate + QaLagOffset / 1000f; } }

		public static long ConvertDotNetDateToJavaDate(DateTime date)
		{
			return (long)(date.ToUniversalTime() - JavaEpoch).TotalMilliseconds;
		}

		private static long Now()
		{
			return ConvertDotNetDateToJavaDate(DateTime.UtcNow);
		}

		private long ServerNow()
		{
			lock (_lock)
			{
				long now = Now();
				// With drift prediction on, the offset is extrapolated from the last answer: a
				// rate of 0.001 ms per ms applied 5000 ms after that answer adds 5 ms.
				double drift = EnableDriftPrediction ? _driftPerMs * (now - _lastSyncClientTime) : 0.0;
				return now + _clientServerDiff + (long)drift + (long)QaLagOffset;
			}
		}

		public double GetTime()
		{
			return (ServerNow() - _roomStart) / 1000.0;
		}

		public double DateTimeToRoomTime(DateTime dateTime)
		{
			// The date is converted as it is, with neither the client-server offset nor the QA lag
			// applied.
			return (ConvertDotNetDateToJavaDate(dateTime) - _roomStart) / 1000.0;
		}

		public DateTime RoomTimeToDateTime(double roomTime)
		{
			return JavaEpoch.AddMilliseconds(_roomStart + roomTime * 1000.0);
		}

		public DateTime RoomTimeToDateTime()
		{
			return RoomTimeToDateTime(GetTime());
		}

		public void UpdateClock()
		{
			if (_client.IsConnected())
			{
				_client.Send(Commands.SyncClock, "clientTime", Now());
			}
		}

		public void QaStartUpdateTimer()
		{
			QaStopUpdateTimer();
			int interval = Math.Max(100, QaUpdateInterval);
			// A due time of 0 sends a request at once, then again every interval in ms, with 100
			// ms as the lowest interval.
			_qaTimer = new Timer(state => UpdateClock(), null, 0, interval);
		}

		public void QaStopUpdateTimer()
		{
			if (_qaTimer != null)
			{
				_qaTimer.Dispose();
				_qaTimer = null;
			}
		}

		private void OnClockAnswer(Hashtable data)
		{
			long sent = Fields.Long(data, "clientTime");
			long serverTime = Fields.Long(data, "serverTime");
			long now = Now();
			// Half the round trip, never negative. For example, sent at 1000 and answered at 1200
			// with serverTime 5000 gives lag 100 and diff 5000 + 100 − 1200 = 3900.
			long lag = Math.Max(0, (now - sent) / 2);
			bool first;
			lock (_lock)
			{
				long diff = serverTime + lag - now;
				if (_synchronized && now > _lastSyncClientTime)
				{
					// Drift is the change of the offset per elapsed client millisecond: 3900
					// becoming 3910 over 10000 ms gives 0.001. The now check keeps the divisor
					// positive.
					_driftPerMs = (double)(diff - _clientServerDiff) / (now - _lastSyncClientTime);
				}
				_clientServerDiff = diff;
				_lastSyncClientTime = now;
				_lagEstimate = lag / 1000f;
				first = !_synchronized;
				if (first)
				{
					// The room start comes from the first answer only, and later answers leave it
					// unchanged.
					_roomStart = Fields.Long(data, "roomStart");
				}
				_synchronized = true;
			}
			// Raised after the lock is released.
			if (first && OnSynchronized != null)
			{
				OnSynchronized();
			}
		}

		public void Dispose()
		{
			QaStopUpdateTimer();
			_client.Unregister(Commands.SyncClock, OnClockAnswer);
		}
	}
}
