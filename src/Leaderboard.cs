/*
 * Pooling data: one struct groups pooled objects under a prefab name with an nbOwners count, the
 * other pairs an owner Transform with a pooled Transform.
 */
using UnityEngine;
using System.Collections.Generic;

public struct PoolObjectInfos
{
    public string prefabName;
    public List<PoolObject> poolObjects;
    public int nbOwners;
}

public struct BoundPoolObjectInstance
{
    public Transform ownerTransform;
    public Transform poolObjTransform;
}
