/*
 * Models a zip line as a segment between two endpoints derived from its box collider, and answers
 * projection and proximity queries against it. Awake adds each instance to GameFlow.ZipLines.
 * Start computes the endpoints _a and _b and, for UpOnly lines treated as floor, adds a lower
 * child collider. When the player is instantiated, each line unsubscribes and records as neighbors
 * other lines with an endpoint within 2 units of its own _a or _b. This depends on those lines
 * having already computed their endpoints in Start.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu ("GameObjects/ZipLines/ZipLineController")]
public class ZipLineController : DataComponentAccessor 
{
    [MQ]
    public bool UpOnly = false;

    [MQ]
    public bool DownOnly = false;

    [MQ]
    public bool ForcedAsFloor = false;

    [MQ]
    public bool IsIce = false;
    
    private Vector3 _a;
    private Vector3 _b;

    private List<ZipLineController> _neighbors = new List<ZipLineController>();
    
	private void Awake() 
    {
        GameFlow.ZipLines.Add(this);
	}

    private void Start()
    {
        GameFlow.Manager.ValidateKinematicRigidbody(gameObject);

        GameFlow.PlayerInstantiated += new GameFlow.PlayerInstantiatedHandler(PlayerInstantiated);

        BoxCollider col = GetComponent<BoxCollider>();
        Vector3 centerOffsetFromParent = new Vector3(col.center.x * transform.localScale.x, col.center.y * transform.localScale.y, col.center.z * transform.localScale.z);
        // Half the collider's X and Z extents in scaled units, with Y zeroed; for example, size.x
        // 4 and localScale.x 2 give 4 along local X.
        Vector3 lineSizeHalf = new Vector3(0.5f * col.size.x * transform.localScale.x, 0.0f, 0.5f * col.size.z * transform.localScale.z);
        
        Vector3 pTemp = transform.position + transform.localRotation * centerOffsetFromParent;
        _a = pTemp + transform.localRotation * lineSizeHalf;
        _b = pTemp - transform.localRotation * lineSizeHalf;

        // enable floor version for boxes without mesh

        bool forceFloor = false;
        MeshRenderer r = GetComponent<MeshRenderer>();

        // catches having to put ForcedAsFloor = true by hand in markup for any objects with UpOnly on, but who have no mesh.
        if(ForcedAsFloor || (r != null && !r.enabled))
        {
            forceFloor = true;
        }

        // The child copies the parent collider's size and center at unit local scale, so it takes
        // on the parent's scale, and sits 0.2 lower along local Y.
        if(UpOnly && forceFloor == true)
        {
            //create a box collider child object
            GameObject subObject = new GameObject(name + "col01");
            subObject.transform.position = transform.position;
            subObject.transform.rotation = transform.rotation;
            subObject.transform.parent = transform;
            subObject.transform.localScale = new Vector3(1,1,1);
            subObject.transform.Translate(0,-0.2f,0);
            
            BoxCollider boxCol = (BoxCollider)subObject.AddComponent(typeof(BoxCollider)) ;
            
            // equalize dimensions
            boxCol.size = GetComponent<BoxCollider>().size;
            boxCol.center = GetComponent<BoxCollider>().center;
        }
    }

    private void PlayerInstantiated(bool isIntantiated) 
    {
        if( isIntantiated == true)
        {
            GameFlow.PlayerInstantiated -= new GameFlow.PlayerInstantiatedHandler(PlayerInstantiated);

            foreach(ZipLineController zipLine in GameFlow.ZipLines) 
            {
                if(zipLine != this)
                {
                    if(zipLine.IsNearLineBounds(_a) == true)
                    {
                        _neighbors.Add(zipLine);
                    }
                    else if(zipLine.IsNearLineBounds(_b) == true)
                    {
                        _neighbors.Add(zipLine);
                    }
                }
            }
        }
    }

    public Vector3 GetClosetPointOnZipLine(Vector3 p, bool withinLineSegment)
    {
        Vector3 v = p - _a;
        Vector3 u = _b - _a;
        float vDotU= u.x * u.x + u.y * u.y;
        float vDotU2 = v.x * u.x + v.y * u.y;
        // Projects p onto the line using X and Y only, ignoring Z; t is 0 at _a and 1 at _b.
        // Example: _a (0,0), _b (4,0) and p (2,3) give t = 8/16 = 0.5, so the closest point is
        // (2,0). Endpoints with equal X and Y make the divisor zero.
        float t = vDotU2 / vDotU;

        if(withinLineSegment)
        {
            if(t < 0.0f)
            {
                t = 0.0f;
            }
            else if (t > 1.0f)
            {
                t = 1.0f;
            }
        }

        Vector3 closet = _a + (u * t); 
        return closet;    
    }

    public bool IsOutOfCurrentZipLineBounds(Vector3 p)
    {
        Vector3 v = p - _a;
        Vector3 u = _b - _a;
        float vDotU = u.x * u.x + u.y * u.y;
        float vDotU2 = v.x * u.x + v.y * u.y;
        float t = vDotU2 / vDotU;

        // Uses the same XY projection as GetClosetPointOnZipLine and is true when p falls past
        // either end.
        if(t < 0.0f || t > 1.0f)
        {
            return true;
        }

        return false;
    }

    public bool IsNearLineBounds(Vector3 p)
    {
        Vector3 s = p - _a;
        Vector3 e = p - _b;
        float wideness = 2.0f; 

        // Compares squared distances, so no square root is needed; a point within 2 units of
        // either endpoint counts as near.
        if(s.sqrMagnitude < (wideness * wideness) || e.sqrMagnitude < (wideness * wideness))
        {
            return true;
        }

        return false;
    }

    public float GetLowerBound()
    {
        float minY = _a.y;

        if(_b.y < _a.y)
        {
            minY = _b.y;
        }

        return minY;
    }

    public List<ZipLineController> GetNeighbors()
    {
        return _neighbors;
    }

    private void OnDisable()
    {
        GameFlow.PlayerInstantiated -= new GameFlow.PlayerInstantiatedHandler(PlayerInstantiated);
    }
}
