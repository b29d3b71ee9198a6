/*
 * Marks numbered player spawn locations and lets a single global SpawnerController step between
 * them. Each SpawnPoint files itself under the room's spawn point folder if unparented, reports
 * whether it sits on the back plane, and draws an editor gizmo. SpawnerController registers itself
 * in GameFlow while enabled. It moves the current spawn point either by Index or by x position,
 * wrapping to the first or last point when none lies further on, then tells the scene builder
 * about the choice.
 */
using UnityEngine;
using System;

[AddComponentMenu("GameObjects/Spawners/SpawnPoint")]
public class SpawnPoint : DataComponentAccessor
{
    [MQ]
    public int Index = 1;

    /// <summary>
    /// Only unparented points are moved into the folder; an existing parent is kept.
    /// </summary>
    public void Start()
    {
        if(transform.parent == null)
            transform.parent = RoomManager.GetSpawnPointsFolder().transform;
    }

    /// <summary>
    /// A z above 1 counts as the back plane.
    /// </summary>
    public bool IsOnBackPlane() {
        if (this.transform.position.z > 1.0f)
            return true;
        return false;
    }

    public string PositionToString() {
        // Reports x and y, with z replaced by the plane flag 1 or 0.
        return string.Format("({0}, {1}, {2})", this.transform.position.x, this.transform.position.y, IsOnBackPlane() ? 1 : 0);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        float radius = 1.0f;


        // Draws a 1.5-unit forward ray and a radius-1 circle in the local XZ plane. The circle
        // uses 37 angles from 0 to 360 degrees in 10-degree steps; the first point only seeds
        // previousPoint, giving 36 segments.
        Vector3 dir = radius * 1.5f * this.transform.TransformDirection(Vector3.forward);
        Gizmos.DrawRay(this.transform.position, dir);

        Vector3 previousPoint = new Vector3(0, 0, 0);
        Vector3 currentPoint = new Vector3(0, 0, 0);

        for (int i = 0; i <= 360; i += 10)
        {
            
            var angle = (float)i * Mathf.Deg2Rad;

            currentPoint.x = radius * Mathf.Cos(angle);
            currentPoint.y = 0;
            currentPoint.z = radius * Mathf.Sin(angle);

            if(i > 0)
                Gizmos.DrawLine(this.transform.TransformPoint(previousPoint), this.transform.TransformPoint(currentPoint));

            previousPoint = currentPoint;
        }
    }
}

public class SpawnerController : MonoBehaviour {

    SpawnPoint _currentSpawnPoint = null;
    GameObject _sceneBuilder;

    public int SpawnPointIndex
    {
        // Returns 0 when no point has been chosen, so a forward step then goes to the lowest index
        // above 0.
        get { return _currentSpawnPoint ? _currentSpawnPoint.Index : 0; }
    }

    private void Awake()
    {
        // Moved under the permanent manager folder and registered as the global instance.
        gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
        GameFlow.SpawnerController = this;

    }

    private void OnEnable()
    {
        GameFlow.SpawnerController = this;
    }

    private void OnDisable()
    {
        GameFlow.SpawnerController = null;
    }

    /// <summary>
    /// Direction -1 picks the highest index below the current one, and any other value picks the
    /// lowest above it; ties go to the later point found. With indices 1, 3, 5 and current 3,
    /// forward gives 5 and back gives 1; forward from 5 finds none and wraps to the first, 1.
    /// </summary>
    private SpawnPoint ChangeSpawnPoint(int dir) {
        SpawnPoint spawnPoint = null;
        int currentIndex = SpawnPointIndex;

        foreach (SpawnPoint sp in (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint)))
        {
            if (dir == -1)
            {
                if (sp.Index < currentIndex)
                {
                    if (spawnPoint == null || sp.Index >= spawnPoint.Index)
                    {
                        spawnPoint = sp;
                    }
                }
            }
            else
            {
                if (sp.Index > currentIndex)
                {
                    if (spawnPoint == null || sp.Index <= spawnPoint.Index)
                    {
                        spawnPoint = sp;
                    }
                }
            }
        }

        // Wraps around: stepping back past the lowest index goes to the highest, and forward past
        // the highest goes to the lowest.
        if (!spawnPoint)
        {
            if (dir == -1)
            {
                spawnPoint = GetLastSpawnPoint();
            }
            else
            {
                spawnPoint = GetFirstSpawnPoint();
            }
        }

        // The current point is kept when nothing is found, but the scene builder still receives
        // the null result.
        if (spawnPoint)
        {
            _currentSpawnPoint = spawnPoint;
        }
        
        if (GetSceneBuilder())
        {
            _sceneBuilder.SendMessage("ChangeSpawnPoint", spawnPoint);
            // If no SpawnPoint exists, spawnPoint is null here and is logged as "null".
            Debug.Log(string.Format("SpawnerController.ChangeSpawnPoint({0}): {1}", dir, spawnPoint ? spawnPoint.PositionToString() : "null"));
        }

        return spawnPoint;
    }

    /// <summary>
    /// Works like ChangeSpawnPoint but by x. It picks the nearest point past position in the given
    /// direction that is more than 10 units away (squared distance 100). From x 0, a point at x 5
    /// near the same height is skipped in favour of one at x 20. The wrap-around fallback ignores
    /// the distance test.
    /// </summary>
    private SpawnPoint ChangeSpawnPointByX(int dir, Vector3 position) {
        float compareX = dir == -1 ? float.MinValue : float.MaxValue;
        SpawnPoint spawnPoint = null;

        foreach (SpawnPoint sp in (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint)))
        {
            if (dir == -1)
            {
                if (sp.transform.position.x < position.x)
                {
                    if (sp.transform.position.x > compareX)
                    {
                        if ((sp.transform.position - position).sqrMagnitude > 100.0f)
                        {
                            spawnPoint = sp;
                            compareX = sp.transform.position.x;
                        }
                    }
                }
            }
            else
            {
                if (sp.transform.position.x > position.x)
                {
                    if (sp.transform.position.x < compareX)
                    {
                        if ((sp.transform.position - position).sqrMagnitude > 100.0f)
                        {
                            spawnPoint = sp;
                            compareX = sp.transform.position.x;
                        }
                    }
                }
            }
        }

        if (!spawnPoint)
        {
            if (dir == -1)
            {
                spawnPoint = GetLastSpawnPointByX();
            }
            else
            {
                spawnPoint = GetFirstSpawnPointByX();
            }
        }

        if (spawnPoint)
        {
            _currentSpawnPoint = spawnPoint;
        }

        if (GetSceneBuilder())
        {
            _sceneBuilder.SendMessage("ChangeSpawnPoint", spawnPoint);
            Debug.Log(string.Format("SpawnerController.ChangeSpawnPointByX({0}, ({1}, {2}, {3})): {4}", dir, position.x, position.y, position.z > 1.0f ? 1 : 0, spawnPoint ? spawnPoint.PositionToString() : "null"));
        }

        return spawnPoint;
    }

    public SpawnPoint GetFirstSpawnPoint() {
        SpawnPoint firstSpawnPoint = null;
        // The start values exclude indices of 9999 or more here, and negative ones in
        // GetLastSpawnPoint; on equal indices the first point found wins.
        int compareIndex = 9999;

        foreach (SpawnPoint sp in (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint))) {
            if (sp.Index < compareIndex) {
                firstSpawnPoint = sp;
                compareIndex = sp.Index;
            }
        }

        return firstSpawnPoint;
    }

    public SpawnPoint GetLastSpawnPoint() {
        SpawnPoint lastSpawnPoint = null;
        int compareIndex = -1;

        foreach (SpawnPoint sp in (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint))) {
            if (sp.Index > compareIndex) {
                lastSpawnPoint = sp;
                compareIndex = sp.Index;
            }
        }

        return lastSpawnPoint;
    }

    /// <summary>
    /// Finds the leftmost point by x here and the rightmost in GetLastSpawnPointByX; the first
    /// found wins on ties.
    /// </summary>
    public SpawnPoint GetFirstSpawnPointByX() {
        SpawnPoint firstSpawnPoint = null;
        float compareX = float.MaxValue;

        foreach (SpawnPoint sp in (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint)))
        {
            if (sp.transform.position.x < compareX)
            {
                firstSpawnPoint = sp;
                compareX = sp.transform.position.x;
            }
        }

        return firstSpawnPoint;
    }

    public SpawnPoint GetLastSpawnPointByX() {
        SpawnPoint lastSpawnPoint = null;
        float compareX = float.MinValue;

        foreach (SpawnPoint sp in (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint)))
        {
            if (sp.transform.position.x > compareX)
            {
                lastSpawnPoint = sp;
                compareX = sp.transform.position.x;
            }
        }

        return lastSpawnPoint;
    }

    public SpawnPoint PrevSpawnPointByX(Vector3 position)
    {
        return ChangeSpawnPointByX(-1, position);
    }

    public SpawnPoint NextSpawnPointByX(Vector3 position)
    {
        return ChangeSpawnPointByX(1, position);
    }

    public SpawnPoint PrevSpawnPoint() {
        return ChangeSpawnPoint(-1);
    }

    public SpawnPoint NextSpawnPoint()
    {
        return ChangeSpawnPoint(1);
    }

    /// <summary>
    /// Caches the scene builder's GameObject and reports whether it exists, using Unity's
    /// object-to-bool test.
    /// </summary>
    public bool GetSceneBuilder()
    {
        if (!_sceneBuilder)
        {
            _sceneBuilder = GameFlow.SceneBuilder.gameObject;
        }

        if (_sceneBuilder)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the first point with this index in the order the search yields, or null if none
    /// matches.
    /// </summary>
    public SpawnPoint GetSpawnPointByIndex(int index)
    {
        foreach (SpawnPoint sp in (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint)))
        {
            if (sp.Index == index)
            {
                return sp;
            }
        }
        return null;
    }
}
