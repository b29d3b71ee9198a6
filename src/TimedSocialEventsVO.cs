/*
 * Data for one timed social event: popup names, daily time windows and a member-only flag.
 */
using System.Collections.Generic;

public class TimedSocialEventsVO
{
	public string ActivePopupName;

	public string PartyPopupName;

	public List<TimeWindow> TimeWindows = new List<TimeWindow>();

	public bool IsMemberOnly;
}
