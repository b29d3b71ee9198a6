using UnityEngine;

public class KontagentLauncherTracking : AbstractKontagentTracking
{
    public KontagentLauncherTracking(MonoBehaviour del) :
        base(del)
    {
    }

    public void TrackLogin(bool firstTimeToday, string dob, string gender)
    {
    }

    public void TrackLaunchGame()
    {
    }
}
