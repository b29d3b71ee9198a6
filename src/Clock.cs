/*
 * Exposes one global game time: while a Synchronizer is attached and its clock reports
 * synchronized, reads come from that clock, otherwise they fall back to Unity's local time.
 * Assigning Synchronizer is the only way the cached clock changes.
 */
using A2m.Server;
using System;
using UnityEngine;

public static class Clock {

	// The Synchronizer sets the Clock
	static A2m.Server.Synchronizer _synchronizer;
	static SyncClock _syncClock;
	
	static Clock() 
	{
		Synchronizer = null;
	}

	public static Synchronizer Synchronizer 
	{
		get { return _synchronizer; }
		
		set { 
			_synchronizer = value;
			if (_synchronizer != null) {
				// Caches the synchronizer's clock so every getter reads it directly, and applies
				// the drift-prediction setting when the clock is attached.
				_syncClock = _synchronizer.Clock;
				_syncClock.EnableDriftPrediction = Configuration.IsEnableClockDriftPrediction;
			} else {
				_syncClock = null;
			}
		}
	}

	public static float time {
		get {
			if (_syncClock != null && _syncClock.IsSynchronized) {
				return (float)_syncClock.GetTime();
			} else {
				return Time.time;
			}
		}
	}

	public static float LagEstimate {
		get {
			if (_syncClock != null && _syncClock.IsSynchronized) {
				return _syncClock.LagEstimate;
			} else {
				return Time.time;
			}
		}
	}

	public static long ClientServerDiff {
		get {
			if (_syncClock != null && _syncClock.IsSynchronized) {
				return _syncClock.ClientServerDiff;
			} else {
				return (long)Time.time;
			}
		}
	}

    /// <summary>
    /// Unlike the getters, these two conversions have no fallback and use the cached clock
    /// directly, so they need a synchronizer attached first.
    /// </summary>
    public static double DateTimeToRoomTime(DateTime dateTime) {
        return _syncClock.DateTimeToRoomTime(dateTime);
    }

    public static DateTime RoomTimeToDateTime(double roomTime) {
        return _syncClock.RoomTimeToDateTime(roomTime);
    }

    public static bool IsSynchronized {
        get { return _syncClock != null && _syncClock.IsSynchronized; }
    }
} 
