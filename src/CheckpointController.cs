/*
 * After the base startup, passes SpawnpointID to the TriggerCheckPoint component found on this
 * GameObject.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Checkpoints/CheckpointController")]
public class CheckpointController : TriggerCheckPoint
{
    [MQ]
    public int SpawnpointID = 1;

    public override void Start()
    {
        base.Start();

        TriggerCheckPoint triggerController = GetComponent<TriggerCheckPoint>();
        triggerController.SetSpawnpointIndex(SpawnpointID);
    }
}
