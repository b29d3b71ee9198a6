/*
 * Combines this object's child meshes for static batching once on Awake, logging before and after.
 */
using UnityEngine;

public class SetupBatching : MonoBehaviour
{
    // Use this for initialization
    public void Awake()
    {
        LogFacade.debug(LogFacade.Context.SetupBatching, "Setting up static batching...");
        StaticBatchingUtility.Combine(gameObject);
        LogFacade.debug(LogFacade.Context.SetupBatching, "Done");
    }

}
