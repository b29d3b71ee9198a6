/*
 * Launcher-side tracking subclass bound to the given MonoBehaviour; its Setup check passes only
 * once baseUrl and apiKey are both non-empty.
 */
using UnityEngine;

public class KontagentLauncherTracking : AbstractKontagentTracking
{
    public KontagentLauncherTracking(MonoBehaviour del) :
        base(del)
    {
    }

    // The launcher sets baseUrl, apiKey and sessionId itself at login.
    protected override bool Setup()
    {
        return !string.IsNullOrEmpty(baseUrl) && !string.IsNullOrEmpty(apiKey);
    }

    public void TrackLogin(bool firstTimeToday, string dob, string gender)
    {
    }

    public void TrackLaunchGame()
    {
    }
}
