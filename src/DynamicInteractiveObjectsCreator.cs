/*
 * Recycles fixed pools of ground, sky and space hazards by moving them ahead of the follow camera
 * as it advances along x. Each pool remembers the camera x of its last spawn. While the monkey is
 * launched or jetpacking, a pool whose distance is exceeded places its pre-picked hazard and
 * starts that hazard's cooldown, then picks the next ready one. Entering the idle state parks
 * every hazard off-screen once and reruns Start, and the halted state re-arms that reset. Ground
 * hazard particle emitters stay off until that hazard is spawned.
 */
using UnityEngine;

public class DynamicInteractiveObjectsCreator : MonoBehaviour
{
    /// <summary>
    /// Space hazards are placed only while the monkey's y is below this height.
    /// </summary>
    [SerializeField] private float _stopSpawningAfterHeight = 10000f;
    [SerializeField] private float _spawnGroundHazardsAfterDistance = 30f;
    [SerializeField] private float _spawnSkyHazardsAfterDistance = 10f;
    [SerializeField] private float _spawnSpaceHazardsAfterDistance = 10f;

    /// <summary>
    /// A spawned hazard's x falls between baseline plus this offset and baseline plus twice this
    /// offset.
    /// </summary>
    [SerializeField] private float _hazardXPositionOffset = 1f;
    [SerializeField] private float _hazardYPositionOffset = 1f;

    /// <summary>
    /// Only written, each frame from the monkey's rigidbody, which keeps the current velocity
    /// visible in the inspector.
    /// </summary>
    [SerializeField] private Vector3 _debugMonkeyVelocity = Vector3.zero;

    /// <summary>
    /// Where ResetAllHazards parks every hazard of all three pools.
    /// </summary>
    private static Vector3 RESET_HAZARD_POSITION = new Vector3(-100f, 12f, 2f);

    public GameObject MonkeyGameObject;
    public GameObject[] LibraryOfGroundHazards;
    public GameObject[] LibraryOfSkyHazards;
    public GameObject[] LibraryOfSpaceHazards;
    public Transform FollowCamTransform;
    public float SkyHazardsSpawnHeight = 10f;
    public float SpaceHazardsSpawnHeight = 30f;

    /// <summary>
    /// Camera x at the last spawn of each pool, or at Start; Update measures travelled distance
    /// from these.
    /// </summary>
    private float _relativeDistanceTraveledByCameraGround;
    private float _relativeDistanceTraveledByCameraSky;
    private float _relativeDistanceTraveledByCameraSpace;

    /// <summary>
    /// Index of the hazard each pool places next, or -1 when none was ready at pick time; all start
    /// at 0.
    /// </summary>
    private int _lastGroundHazardIndex;
    private int _lastSkyHazardIndex;
    private int _lastSpaceHazardIndex;

    /// <summary>
    /// Ensures the idle-state reset runs once per idle phase; only the halted state clears it.
    /// </summary>
    private bool _hazardsReset;

    private void Start()
    {
        // Every baseline restarts at the camera's current x, both on the first Start and when
        // ResetAllHazards calls Start again.
        _relativeDistanceTraveledByCameraGround = _relativeDistanceTraveledByCameraSky = _relativeDistanceTraveledByCameraSpace = FollowCamTransform.position.x;

        // SpawnHazards and PickNextAvailableHazardIndex call GetComponent<DelayBeforeNextSpawn>
        // without a null check, so each hazard gets one here.
        AddDelayComponentToHazards(LibraryOfGroundHazards);
        AddDelayComponentToHazards(LibraryOfSkyHazards);
        AddDelayComponentToHazards(LibraryOfSpaceHazards);

        EnableHazardEmitters(LibraryOfGroundHazards, false);

        // Any nonzero MonkeyBlastTest value suppresses spawning both here and in Update.
        if(GameGlobals.MonkeyBlastTest == 0)
            SpawnGroundHazards();
    }

    private void Update()
    {
        // Example: ground baseline 100, camera at 131, threshold 30 gives 31 > 30, so a ground
        // hazard spawns and the baseline becomes 131.
        var groundDistance = FollowCamTransform.position.x - _relativeDistanceTraveledByCameraGround;
        var skyDistance = FollowCamTransform.position.x - _relativeDistanceTraveledByCameraSky;
        var spaceDistance = FollowCamTransform.position.x - _relativeDistanceTraveledByCameraSpace;

        _debugMonkeyVelocity = MonkeyGameObject.rigidbody.velocity;

        var currentState = MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState();
        if (currentState != null)
        {
            if (currentState.GetType() == typeof (StateMonkeyLaunched) ||
                currentState.GetType() == typeof (StateMonkeyJetpackActivate))
            {
                if(GameGlobals.MonkeyBlastTest == 0)
                {
                    if (groundDistance > _spawnGroundHazardsAfterDistance)
                    {
                        _relativeDistanceTraveledByCameraGround = FollowCamTransform.position.x;

                        SpawnGroundHazards();
                    }

                    if (skyDistance > _spawnSkyHazardsAfterDistance)
                    {
                        // The baseline moves even when SpawnSkyHazards declines because of the
                        // monkey's height, so that distance window passes without a sky hazard.
                        _relativeDistanceTraveledByCameraSky = FollowCamTransform.position.x;

                        SpawnSkyHazards();
                    }

                    if (spaceDistance > _spawnSpaceHazardsAfterDistance)
                    {
                        _relativeDistanceTraveledByCameraSpace = FollowCamTransform.position.x;

                        SpawnSpaceHazards();
                    }
                }
            }
            else if (MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState().GetType() == typeof (StateMonkeyIdle))
            {
                if (!_hazardsReset)
                {
                    _hazardsReset = true;
                    ResetAllHazards();
                }
            }
            else if (MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState().GetType() == typeof(StateMonkeyHalted))
            {
                _hazardsReset = false;
            }
        }
    }

    private void SpawnGroundHazards()
    {
        // The -1 height is never read for the ground pool, which always places at y 0.
        SpawnHazards(HazardType.GROUND, _lastGroundHazardIndex, -1f, LibraryOfGroundHazards);
        _lastGroundHazardIndex = PickNextAvailableHazardIndex(_lastGroundHazardIndex, LibraryOfGroundHazards);
    }

    private void SpawnSkyHazards()
    {
        float monkeyHeight = MonkeyGameObject.transform.position.y;

        // Both bounds are strict, so a monkey exactly at either height spawns nothing.
        if (monkeyHeight > SkyHazardsSpawnHeight && monkeyHeight < SpaceHazardsSpawnHeight)
        {
            SpawnHazards(HazardType.SKY, _lastSkyHazardIndex, SkyHazardsSpawnHeight, LibraryOfSkyHazards);
            _lastSkyHazardIndex = PickNextAvailableHazardIndex(_lastSkyHazardIndex, LibraryOfSkyHazards);
        }
    }

    private void SpawnSpaceHazards()
    {
        float monkeyHeight = MonkeyGameObject.transform.position.y;

        if (monkeyHeight < _stopSpawningAfterHeight)
        {
            SpawnHazards(HazardType.SPACE, _lastSpaceHazardIndex, SpaceHazardsSpawnHeight, LibraryOfSpaceHazards);
            _lastSpaceHazardIndex = PickNextAvailableHazardIndex(_lastSpaceHazardIndex, LibraryOfSpaceHazards);
        }
    }

    private void SpawnHazards(HazardType hazardType, int hazardIndex, float spawnHeight, GameObject[] hazardArray)
    {
        // With no hazard ready, nothing is placed, but the caller still runs a fresh pick for the
        // next interval.
        if (hazardIndex == -1)
        {
            return;
        }

        Vector2 randomHazardPosition = GetRandomXYPosition(hazardType);

        float randomX = randomHazardPosition.x;
        float randomY = randomHazardPosition.y;

        // Ground hazards always sit at y 0 and start emitting. Sky and space hazards move only
        // when the monkey is above spawnHeight. Otherwise they stay where they are, though their
        // cooldown still starts below.
        if (hazardType == HazardType.GROUND)
        {
            hazardArray[hazardIndex].transform.position = new Vector3(randomX, 0f, 0f);
            EnableHazardEmitters(hazardArray[hazardIndex].transform.gameObject, true);
        }
        else if (MonkeyGameObject.transform.position.y > spawnHeight)
        {
            hazardArray[hazardIndex].transform.position = new Vector3(randomX, randomY, 0f);
        }

        var delayBeforeNextSpawn = hazardArray[hazardIndex].GetComponent<DelayBeforeNextSpawn>();
        delayBeforeNextSpawn.Spawn();

        // Every HazardCollider under the hazard returns its parent animation to the idle clip, so
        // a recycled hazard does not keep showing its previous reaction.
        var hazardColliders = hazardArray[hazardIndex].GetComponentsInChildren<HazardCollider>();
        foreach (var hazardCollider in hazardColliders)
        {
            hazardCollider.ResetAnimation();
        }
    }

    private Vector2 GetRandomXYPosition(HazardType hazardType)
    {
        float baseDistance = 0f;

        if (hazardType == HazardType.GROUND)
        {
            baseDistance = _relativeDistanceTraveledByCameraGround;
        }
        else if (hazardType == HazardType.SKY)
        {
            baseDistance = _relativeDistanceTraveledByCameraSky;
        }
        else if (hazardType == HazardType.SPACE)
        {
            baseDistance = _relativeDistanceTraveledByCameraSpace;
        }

        // Example: baseline 131 and offset 1 give x between 132 and 133.
        float randomX = Random.Range(baseDistance + _hazardXPositionOffset, baseDistance + (_hazardXPositionOffset * 2));

        float randomY;

        // spawn hazards a little higher than the current monkey Y position
        if (MonkeyGameObject.rigidbody.velocity.y > 0)
        {
            // The y range is built around the camera's y: rising gives [cameraY, cameraY +
            // offset], and zero or negative y velocity gives [cameraY - offset, cameraY].
            randomY = Random.Range(FollowCamTransform.position.y, FollowCamTransform.position.y + _hazardYPositionOffset);
        }
        else // spawn hazards a little below the current monkey Y position
        {
            randomY = Random.Range(FollowCamTransform.position.y - _hazardYPositionOffset, FollowCamTransform.position.y);
        }

        Vector2 randomPosition = new Vector2(randomX, randomY);
        return randomPosition;
    }

    private int PickNextAvailableHazardIndex(int currentIndex, GameObject[] hazardsArray)
    {
        // The integer Random.Range excludes its upper bound, so the scan starts in 0..Length-2 and
        // only moves forward. Example: with Length 4 and start 2, hazard 2 cooling and hazard 3
        // ready gives 3; if both are cooling, the result is -1.
        int nextIndex = Random.Range(0, hazardsArray.Length - 1);

        for (int i = nextIndex; i < hazardsArray.Length; i++)
        {
            var hazard = hazardsArray[i];
            nextIndex = i;

            var delayBeforeNextSpawn = hazard.GetComponent<DelayBeforeNextSpawn>();
            if (delayBeforeNextSpawn.IsReadyForRespawn())
            {
                break;
            }
        }

        // After the loop nextIndex is the last hazard inspected, which is ready only if the loop
        // broke on it.
        if (!hazardsArray[nextIndex].GetComponent<DelayBeforeNextSpawn>().IsReadyForRespawn()) // Could not find the next available spawning hazard
        {
            nextIndex = -1; // Don't launch any hazard
        }

        return nextIndex;
    }

    private void ResetAllHazards()
    {
        RepositionAllHazards(LibraryOfGroundHazards);
        RepositionAllHazards(LibraryOfSkyHazards);
        RepositionAllHazards(LibraryOfSpaceHazards);

        EnableHazardEmitters(LibraryOfGroundHazards, false);
        // Rerunning Start also resets all camera baselines and, outside test mode, places a ground
        // hazard immediately; the stored indices are kept.
        Start();
    }

    private void EnableHazardEmitters(GameObject[] hazards, bool enable)
    {
        for (int i = 0; i < hazards.Length; i++)
        {
            EnableHazardEmitters(hazards[i].transform.gameObject, enable);
        }
    }

    private void EnableHazardEmitters(GameObject hazard, bool enable)
    {
        var particleEmitters = hazard.GetComponentsInChildren<ParticleEmitter>();
        foreach (var particleEmitter in particleEmitters)
        {
            // ParticleEmitter.emit turns ongoing emission on or off.
            particleEmitter.emit = enable;
        }
    }

    private void RepositionAllHazards(GameObject[] hazards)
    {
        for (int i = 0; i < hazards.Length; i++)
        {
            hazards[i].transform.position = RESET_HAZARD_POSITION;
        }
    }

    private void AddDelayComponentToHazards(GameObject[] hazards)
    {
        foreach (var hazard in hazards)
        {
            if (hazard.GetComponent<DelayBeforeNextSpawn>() == null)
            {
                hazard.AddComponent<DelayBeforeNextSpawn>();
            }
        }
    }

    private enum HazardType
    {
        GROUND,
        SKY,
        SPACE,
    }
}
