using UnityEngine;

/// <summary>
/// Raises TargetZoneReached whenever any collider enters, with no filtering by object.
/// </summary>
[AddComponentMenu("GameObjects/Trigger/CompanionTriggerTargetZone")]
public class CompanionTriggerTargetZone : MonoBehaviour
{
    /* CompanionTriggerTargetZone : This class is for trapping target zones.
	* TargetZoneReached is raised whenever a collider enters this zone.
	*/
    public delegate void TargetZoneEventHandler();
    public event TargetZoneEventHandler TargetZoneReached;

    private void OnTriggerEnter(Collider hit)
    {
        if (TargetZoneReached != null)
        {
            TargetZoneReached();
        }
    }
}
