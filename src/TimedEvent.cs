/*
 * Models an event with a date range and daily active time windows. IsInActiveDateRange tests the
 * text dates against a moment, by default the game clock; FindNearestActiveInterval sorts the
 * windows in place by start time of day and reports the running window or the next one to open.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TimedEvent : AbstractModel
{
	public int Id;
	public string Name = string.Empty;
	public string StartDate = string.Empty;
	public string EndDate = string.Empty;
	public List<TimeWindow> ActiveTimeWindows = new List<TimeWindow>();
		
	public TimedEvent() {}
			
	public bool IsInActiveDateRange()
	{
		return IsInActiveDateRange(GameGlobals.Now);
	}
	
	public bool IsInActiveDateRange( DateTime now )
	{
		DateTime start, end;
		// Both ends are inclusive (start <= now <= end), and an unparseable date on either side
		// yields false.
		return DateTime.TryParse(StartDate, out start) && DateTime.TryParse(EndDate, out end)
			&& start.CompareTo(now) < 1 && end.CompareTo(now) > -1;
	}

	public class PartyStartAndEndTime
	{
		public TimeSpan StartTime;
		public TimeSpan EndTime;
		
		public PartyStartAndEndTime()
		{
		}
	}
	
	internal class SortTimeEventsByAscendingStartDates : IComparer<TimeWindow>
	{
		public SortTimeEventsByAscendingStartDates()
		{
		}

		public virtual int Compare(TimeWindow a, TimeWindow b)
		{
			DateTime itemTime1 = DateTime.Parse(a.Start);
			DateTime itemTime2 = DateTime.Parse(b.Start);

			// Only the time of day is compared, so the calendar date in Start is ignored.
			return itemTime1.TimeOfDay.TotalSeconds.CompareTo(itemTime2.TimeOfDay.TotalSeconds);
		}
	}

	public PartyStartAndEndTime FindNearestActiveInterval()
	{
		PartyStartAndEndTime partyStartAndEndTime = new PartyStartAndEndTime();
		TimeSpan currentTime = GameGlobals.Now.TimeOfDay;

		TimeSpan distanceToNearestInterval = currentTime;
		double largestDifference = 0;

		ActiveTimeWindows.Sort(new SortTimeEventsByAscendingStartDates());

		for (int i = 0; i < ActiveTimeWindows.Count; i++)
		{
			TimeWindow item = ActiveTimeWindows[i];
			DateTime itemTime1 = DateTime.Parse(item.Start);
			DateTime itemTime2 = DateTime.Parse(item.End);

			// Strict on both ends: a time inside a window returns StartTime zero and that window's
			// end, while a time exactly at its start falls to the else branch.
			if (currentTime.CompareTo(itemTime1.TimeOfDay) == 1 && currentTime.CompareTo(itemTime2.TimeOfDay) == -1)
			{
				partyStartAndEndTime.StartTime = TimeSpan.Zero;
				partyStartAndEndTime.EndTime = itemTime2.TimeOfDay;
				break;
			}
			else
			{
				// Preset from the earliest window so that, if no window is running or starts
				// later, the result is that start with EndTime zero.
				if(i == 0)
				{
					partyStartAndEndTime.EndTime = TimeSpan.Zero;
					partyStartAndEndTime.StartTime = itemTime1.TimeOfDay;
				}

				// Because windows are sorted and the threshold starts at zero, the first window
				// starting after now wins: at 14:00 with starts 10:00 and 18:00, StartTime becomes
				// 18:00.
				if((itemTime1.TimeOfDay.TotalSeconds - currentTime.TotalSeconds) > largestDifference)
				{
					largestDifference = itemTime1.TimeOfDay.TotalSeconds - currentTime.TotalSeconds;
					partyStartAndEndTime.StartTime = itemTime1.TimeOfDay;
					break;
				}
			}
		}

		HUDWindow.Log("--------------------->>>> currentTime : " + currentTime + " partyStartAndEndTime.StartTime : " + partyStartAndEndTime.StartTime + " partyStartAndEndTime.EndTime : " + partyStartAndEndTime.EndTime);

		return partyStartAndEndTime;
	}
		
	public override bool IsLoaded ()
    {
        _isLoaded = Id != 0;
		
		return _isLoaded;
	}
	
	public override string ToString()
	{
		return string.Format("[TimedEvent#{0}] {1}: {2} - {3}", Id, Name, StartDate, EndDate);
	}

	public override void copy (object timedEvent)
	{
		TimedEvent model = (TimedEvent) timedEvent;
    	Id = model.Id;
    	Name = model.Name;
    	StartDate = model.StartDate;
    	EndDate = model.EndDate;
		// Assigns the list reference, so both models share one list and a later sort in either
		// reorders both.
		ActiveTimeWindows = model.ActiveTimeWindows;
	}
}
