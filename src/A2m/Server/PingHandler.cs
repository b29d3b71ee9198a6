/*
 * Two threads share the sleep and round-trip fields under _lock: the timer's Tick sends a ping
 * stamped with the client time every 5 seconds while connected and records any sleep it sees, and
 * OnPingAnswer turns the answer's echoed clientTime into the round trip and takes the pending
 * wake-up. OnAwake fires at most once for each recorded sleep. Dispose stops the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Pings the server every few seconds to measure the round trip, and notices when the computer
	// slept: a timer tick that comes much later than due. The wake-up is reported with the next answer.
	public class PingHandler : Handler, IDisposable
	{
		public delegate void OnAwakeDelegate(DateTime start, TimeSpan duration);
		public event OnAwakeDelegate OnAwake;

		private const int IntervalMillis = 5000;
		private static readonly TimeSpan SleepThreshold = TimeSpan.FromSeconds(10);

		private readonly object _lock = new object();
		private Timer _timer;
		private long _roundTripMillis;
		private DateTime _lastTick = DateTime.UtcNow;
		private DateTime _sleepStart = DateTime.MinValue;
		private TimeSpan _sleepDuration = TimeSpan.Zero;
		private bool _awakePending;

		public PingHandler(GameClient client) : base(client)
		{
			On(Commands.Ping, OnPingAnswer);
			_timer = new Timer(Tick, null, IntervalMillis, IntervalMillis);
		}

		public long RoundTripMillis
		{
			get { lock (_lock) return _roundTripMillis; }
		}

		// True when a sleep of at least minSleepSeconds ended within the last withinSeconds.
		public bool WasAsleep(long withinSeconds, long minSleepSeconds)
		{
			lock (_lock)
			{
				if (_sleepStart == DateTime.MinValue || _sleepDuration < TimeSpan.FromSeconds(minSleepSeconds)) return false;
				// The sleep ended at start plus duration; it counts only if that end is at most
				// withinSeconds ago.
				return DateTime.UtcNow - (_sleepStart + _sleepDuration) <= TimeSpan.FromSeconds(withinSeconds);
			}
		}

		private void Tick(object state)
		{
			DateTime now = DateTime.UtcNow;
			lock (_lock)
			{
				// Lateness beyond the due interval: a previous tick at 0 s and this one at 20 s
				// give 20 − 0 − 5 = 15 s, above 10 s, so a 15 s sleep from the previous tick is
				// recorded.
				TimeSpan late = now - _lastTick - TimeSpan.FromMilliseconds(IntervalMillis);
				if (late > SleepThreshold)
				{
					_sleepStart = _lastTick;
					_sleepDuration = late;
					_awakePending = true;
				}
				_lastTick = now;
			}
			if (_client.IsConnected())
			{
				Send(Commands.Ping, "clientTime", SyncClock.ConvertDotNetDateToJavaDate(now));
			}
		}

		private void OnPingAnswer(Hashtable data)
		{
			bool awake;
			DateTime start;
			TimeSpan duration;
			lock (_lock)
			{
				// Clamped so a clientTime ahead of the local clock gives 0, not a negative round
				// trip.
				_roundTripMillis = Math.Max(0L, SyncClock.ConvertDotNetDateToJavaDate(DateTime.UtcNow) - Fields.Long(data, "clientTime"));
				awake = _awakePending;
				_awakePending = false;
				start = _sleepStart.ToLocalTime();
				duration = _sleepDuration;
			}
			// Raised outside the lock so handler code never holds up Tick.
			if (awake && OnAwake != null) OnAwake(start, duration);
		}

		public void Dispose()
		{
			// Exchange makes a second Dispose find null and do nothing.
			Timer timer = Interlocked.Exchange(ref _timer, null);
			if (timer != null) timer.Dispose();
		}
	}
}
