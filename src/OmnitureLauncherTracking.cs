/*
 * Sends the launcher's login page-view hit, page name dlcStart, under channel Application through
 * the shared analytics base class.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class OmnitureLauncherTracking : AbstractOmnitureTracking
{
    public OmnitureLauncherTracking(MonoBehaviour del) :
        base(del)
    {
    }

	public void TrackLogin(string signupExperience, DateTime registrationDate)
	{
		Dictionary<string, object> p = new Dictionary<string, object>();
        PutChannel(ref p, "Application");

		string events = "event47,event16";

        PutProp(ref p, 33, "game");

        Debug.Log("b " + registrationDate);
        // DateTime.MinValue means no registration date, so prop22/eVar22 are left out; otherwise
        // the date is sent as yyyy-MM-dd.
        if(!DateTime.MinValue.Equals(registrationDate))
        {
            PutProp(ref p, 22, registrationDate.ToString("yyyy-MM-dd"));
        }

		// event42 is added only for a known signup experience, giving event47,event16,event42.
		if(!string.IsNullOrEmpty(signupExperience) && (signupExperience != "unknown"))
		{
            PutProp(ref p, 12, signupExperience);
            events += ",event42";
		}

        PutEvents(ref p, events);

		TrackOmniture(ref p, "dlcStart");
	}
}
