/*
 * Holds the PortalInfos and best time that PortalController fills in; BestTime starts at -1.
 */
using A2m.Server;
using UnityEngine;

public class PortalInfoProvider : MonoBehaviour
{
    public PortalInfos PortalInfos;
    public float BestTime = -1;
}
