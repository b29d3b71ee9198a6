/*
 * Checks every two seconds whether each timed social event is inside one of its daily time
 * windows, and switches portal animations, toasts and notifications when that state changes.
 * StartNotificationTimer loads event definitions from GameFlow.EventPrefabsXML, creates one
 * register per event id on the first call, and restarts the polling coroutine. Each poll does
 * nothing while the loading screen is shown and passes over member-only events for players without
 * a subscription, then schedules the next poll. A per-event register records which side, started
 * or ended, was last handled, so each transition fires once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

public class TimedSocialEventNotifier : MonoBehaviour
{
	/// <summary>
	/// A single cached 2-second wait, reused by every poll.
	/// </summary>
	private WaitForSeconds waitForSeconds = new WaitForSeconds(TimedSocialEventNotifier.CHECK_TIMED_EVENT_AFTER_SECONDS);

	public void StartNotificationTimer()
	{
		this._timedSocialEventAssetNames = GameFlow.EventPrefabsXML.TimedSocialEventAssetNames;
		// Registers are built only on the first call and are kept on later calls, so transitions
		// already handled are not fired again after a restart.
		if (this._partyNotificationRegisterDictionary == null)
		{
			this._partyNotificationRegisterDictionary = new Dictionary<int, TimedSocialEventNotifier.PartyNotificationRegister>();
			foreach (int timedEventId in this._timedSocialEventAssetNames.Keys)
			{
				this._partyNotificationRegisterDictionary[timedEventId] = new TimedSocialEventNotifier.PartyNotificationRegister();
			}
		}
		// Stopping first keeps a single polling loop running when this method is called again.
		base.StopAllCoroutines();
		base.StartCoroutine(this.CheckForPartyStatusAfterSeconds(TimedSocialEventNotifier.CHECK_TIMED_EVENT_AFTER_SECONDS));
	}

	private IEnumerator CheckForPartyStatusAfterSeconds(float seconds)
	{
		yield return this.waitForSeconds;
		this.GetPartyStartAndEndTime();
		yield break;
	}

	private void GetPartyStartAndEndTime()
	{
		DateTime now = GameGlobals.Now;
		if (!GameFlow.IsLoadingScreenEnable())
		{
			foreach (int num in this._timedSocialEventAssetNames.Keys)
			{
				bool flag = GameFlow.EventPrefabsXML.IsMemberOnlyTimedEvent(num);
				if (!flag || GameFlow.Subscribe)
				{
					TimedSocialEventNotifier.PartyStartAndEndTime partyStartAndEndTime = this.FindNearestActiveInterval(num, now);
					TimedSocialEventNotifier.PartyNotificationRegister partyNotificationRegister = this._partyNotificationRegisterDictionary[num];
					// An EndTime of zero from FindNearestActiveInterval means no window contains
					// the current time.
					if (partyStartAndEndTime.EndTime == TimeSpan.Zero)
					{
						// The ended actions run only if the start side was handled last. Because
						// both flags begin true, the first poll for an inactive event still fires
						// them once.
						if (partyNotificationRegister.StartNotificationShown)
						{
							this.ChangePortalSetDressing(num, false);
							GameFlow.HUDWindow.ToasterEventsProxy.OnTimedEventEnded(num);
							GameFlow.HUDWindow.NotificationProxy.RemoveTimedSocialEvents(num);
						}
						partyNotificationRegister.StartNotificationShown = false;
						partyNotificationRegister.EndNotificationShown = true;
					}
					else
					{
						if (partyNotificationRegister.EndNotificationShown)
						{
							this.ChangePortalSetDressing(num, true);
							GameFlow.HUDWindow.ToasterEventsProxy.OnTimedEventStarted(num);
							GameFlow.HUDWindow.NotificationProxy.AccumlateTimedSocialEvents(num);
						}
						partyNotificationRegister.StartNotificationShown = true;
						partyNotificationRegister.EndNotificationShown = false;
					}
				}
			}
		}
		// The next poll is scheduled even while the loading screen is up, so polling goes on until
		// StopAllCoroutines.
		base.StartCoroutine(this.CheckForPartyStatusAfterSeconds(TimedSocialEventNotifier.CHECK_TIMED_EVENT_AFTER_SECONDS));
	}

	/// <summary>
	/// Compares only the time of day and ignores dates. Active means strictly after a window's
	/// start and strictly before its end, so a window whose end time is earlier than its start
	/// never counts. When active, it returns StartTime zero and EndTime set to that window's end.
	/// Otherwise EndTime is zero, and StartTime is the first window's start, or the start of the
	/// first window found that begins later today. Example: windows 10–11 and 14–15 at 12:00 give
	/// StartTime 14:00 and EndTime zero; at 14:30 they give EndTime 15:00. An empty list leaves
	/// both values zero.
	/// </summary>
	private TimedSocialEventNotifier.PartyStartAndEndTime FindNearestActiveInterval(int timedEventId, DateTime nowTime)
	{
		List<TimeWindow> timeWindows = this._timedSocialEventAssetNames[timedEventId].TimeWindows;
		TimedSocialEventNotifier.PartyStartAndEndTime partyStartAndEndTime = new TimedSocialEventNotifier.PartyStartAndEndTime();
		TimeSpan t = nowTime.TimeOfDay;
		double secondsUntilStart = 0.0;
		for (int i = 0; i < timeWindows.Count; i++)
		{
			TimeWindow timeWindow = timeWindows[i];
			DateTime startDateTime = timeWindow.StartDateTime;
			DateTime endDateTime = timeWindow.EndDateTime;
			if (t.CompareTo(startDateTime.TimeOfDay) == 1 && t.CompareTo(endDateTime.TimeOfDay) == -1)
			{
				partyStartAndEndTime.StartTime = TimeSpan.Zero;
				partyStartAndEndTime.EndTime = endDateTime.TimeOfDay;
				break;
			}
			if (i == 0)
			{
				partyStartAndEndTime.EndTime = TimeSpan.Zero;
				partyStartAndEndTime.StartTime = startDateTime.TimeOfDay;
			}
			if (startDateTime.TimeOfDay.TotalSeconds - t.TotalSeconds > secondsUntilStart)
			{
				secondsUntilStart = startDateTime.TimeOfDay.TotalSeconds - t.TotalSeconds;
				partyStartAndEndTime.StartTime = startDateTime.TimeOfDay;
				break;
			}
		}
		return partyStartAndEndTime;
	}

	private void ChangePortalSetDressing(int timedEventId, bool isEventActive)
	{
		string eventIdText = timedEventId.ToString();
		// The id goes into PortalController.receivedTimeEvents on every call, whether the event is
		// turning on or off.
		PortalController[] portals = UnityEngine.Object.FindObjectsOfType(typeof(PortalController)) as PortalController[];
		PortalController.receivedTimeEvents.Add(eventIdText);
		foreach (PortalController portalController in portals)
		{
			if (!string.IsNullOrEmpty(portalController.timedEventId) && portalController.timedEventId.Equals(eventIdText))
			{
				if (isEventActive)
				{
					Debug.Log("Portal is on");
					portalController.PortalAnimationOn();
				}
				else
				{
					Debug.Log("Portal is off");
					portalController.PortalAnimationOff();
				}
			}
		}
	}

	private static float CHECK_TIMED_EVENT_AFTER_SECONDS = 2f;

	private Dictionary<int, TimedSocialEventsVO> _timedSocialEventAssetNames;

	private Dictionary<int, TimedSocialEventNotifier.PartyNotificationRegister> _partyNotificationRegisterDictionary;

	internal class PartyStartAndEndTime
	{
		public TimeSpan StartTime;

		public TimeSpan EndTime;
	}

	/// <summary>
	/// Both flags start true, so the first poll treats either state as a change and fires its
	/// notifications.
	/// </summary>
	internal class PartyNotificationRegister
	{
		public bool StartNotificationShown = true;

		public bool EndNotificationShown = true;
	}
}
