/*
 * A per-object cooldown flag: Spawn clears readiness and starts a timer that restores it after
 * DELAY_BEFORE_SPAWN seconds.
 */
using System.Collections;
using UnityEngine;

public class DelayBeforeNextSpawn : MonoBehaviour
{
    private bool _isReadyForNextSpawn = true;
    public static float DELAY_BEFORE_SPAWN = 2;

    public void Spawn()
    {
        _isReadyForNextSpawn = false;
        // Cancelling the earlier timer makes every new spawn wait the full delay again.
        StopAllCoroutines();
        StartCoroutine(SpawnDelay());
    }

    public bool IsReadyForRespawn()
    {
        return _isReadyForNextSpawn;
    }

    private IEnumerator SpawnDelay()
    {
        yield return new WaitForSeconds(DELAY_BEFORE_SPAWN);

        _isReadyForNextSpawn = true;
    }
}
