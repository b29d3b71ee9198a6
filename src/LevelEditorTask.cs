/*
 * Walker classes that visit level editor objects one by one and accumulate results, plus a
 * clipboard for copied or cut selections. Each walker answers SetupFromPrefab for a prefab and
 * Walk for an object, and keeps its findings in public fields or properties read after the walk. A
 * walker instance holds results from every walk it has seen, so a fresh instance is needed for an
 * independent pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects, without duplicates and in first-seen order, the string form of every attribute marked
/// MQAttributePrefabDownload or whose key contains PrefabName.
/// </summary>
public class GatherPrefabDownloadedByComponentsWalker : IObjectInfoWalker
{
    List<string> _prefabDownloadedByComponents;

    public GatherPrefabDownloadedByComponentsWalker()
    {
        _prefabDownloadedByComponents = new List<string>();
    }

    #region IObjectInfoWalker Members

    bool IObjectInfoWalker.SetupFromPrefab(PrefabInfo prefab)
    {
        return true;
    }

    bool IObjectInfoWalker.Walk(PrefabInfo prefab, ref ObjectInfo obj)
    {
        // The key test is a case-sensitive substring match, so TargetPrefabName qualifies; values
        // whose string form is empty never enter the list.
        foreach (KeyValuePair<Type, Dictionary<string, IComponentAttribute>> c in obj.Attributes)
        {
            foreach (KeyValuePair<string, IComponentAttribute> attr in c.Value)
            {
                // ToString is called before the type check, so an attribute whose Data is null
                // is read as an empty name and skipped.
                string name = attr.Value.Data == null ? string.Empty : attr.Value.Data.ToString();

                if (attr.Value.AttributeType == typeof(MQAttributePrefabDownload))
                {
                    if (name != string.Empty && !_prefabDownloadedByComponents.Contains(name))
                        _prefabDownloadedByComponents.Add(name);
                }
                else if (attr.Key.Contains("PrefabName"))
                {
                    if (name != string.Empty && !_prefabDownloadedByComponents.Contains(name))
                        _prefabDownloadedByComponents.Add(name);
                }
            }
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Filters the collected names to those present as keys in prefabs, keeping collection order;
    /// the walker's own list is left unchanged.
    /// </summary>
    public List<string> GetListPrefabDownloadedByComponents(Dictionary< string, PrefabInfo > prefabs)
    {
        List<string> list = new List<string>();
        foreach (string prefabName in _prefabDownloadedByComponents)
        {
            if (prefabs.ContainsKey(prefabName))
                list.Add(prefabName);
        }
        return list;
    }
}

/// <summary>
/// Records each object ID once, sets aside repeated IDs, and tracks one past the highest ID seen.
/// </summary>
public class GetObjectIDListWalker : IObjectInfoWalker
{
    ulong _nextObjectID;
    List<ulong> _objectIDList;
    Dictionary<ulong, List<ObjectInfo>> _conflictingObjectsByID;

    public GetObjectIDListWalker()
    {
        _objectIDList = new List<ulong>();
        _conflictingObjectsByID = new Dictionary<ulong, List<ObjectInfo>>();
    }

    #region IObjectInfoWalker Members

    bool IObjectInfoWalker.SetupFromPrefab(PrefabInfo prefab)
    {
        // Reports false for MultipleBlocks prefabs and true for every other prefab type.
        if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
            return false;
        return true;
    }

    /// <summary>
    /// The first object with an ID goes into ObjectIDList; each later object with that ID is added
    /// to ConflictingObjectsByID, so the first holder never appears among the conflicts. For IDs 3,
    /// 7, 3 the list is [3, 7], ID 3 maps to the second object, and NextObjectID is 8. With nothing
    /// walked, NextObjectID stays 0.
    /// </summary>
    bool IObjectInfoWalker.Walk(PrefabInfo prefab, ref ObjectInfo obj)
    {
        // List.Contains scans linearly, so walking n objects costs on the order of n squared
        // comparisons.
        if (!_objectIDList.Contains(obj.ObjectId))
            _objectIDList.Add(obj.ObjectId);
        else
        {
            List<ObjectInfo> conflictingObjects = null;
            if (!_conflictingObjectsByID.TryGetValue(obj.ObjectId, out conflictingObjects))
            {
                conflictingObjects = new List<ObjectInfo>();
                _conflictingObjectsByID[obj.ObjectId] = conflictingObjects;
            }
            conflictingObjects.Add(obj);
        }

        if (obj.ObjectId >= _nextObjectID)
            _nextObjectID = obj.ObjectId + 1;

        return true;
    }

    #endregion

    public List<ulong> ObjectIDList
    {
        get { return _objectIDList; }
    }

    public Dictionary<ulong, List<ObjectInfo>> ConflictingObjectsByID
    {
        get { return _conflictingObjectsByID; }
    }

    public ulong NextObjectID
    {
        get { return _nextObjectID; }
    }
}

/// <summary>
/// Gathers selected objects whose prefab uses mesh combining and whose
/// DestroyGameObjectAfterMeshCombine equals the configured value, which is true with the
/// parameterless constructor.
/// </summary>
public class GetObjectsDestroyAfterMeshCombine : ISelectedObjectWalker
{
    public List<SelectedObject> DestroyableObjects = new List<SelectedObject>();

    private bool _destroyGameObjectAfterMeshCombineValue = true;

    public GetObjectsDestroyAfterMeshCombine()
    {
    }

    public GetObjectsDestroyAfterMeshCombine(bool destroyGameObjectAfterMeshCombineValue)
    {
        _destroyGameObjectAfterMeshCombineValue = destroyGameObjectAfterMeshCombineValue;
    }

    #region ISelectedObjectWalker Members

    bool ISelectedObjectWalker.SetupFromPrefab(PrefabInfo prefab)
    {
        if (prefab == null)
            return false;
        if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
            return false;
        return true;
    }

    bool ISelectedObjectWalker.Walk(PrefabInfo prefab, ref SelectedObject sobj)
    {
        try
        {
            // Tests the prefab argument rather than the object's own Prefab; Walk returns true
            // even after logging an exception, so one bad entry does not end the walk.
            if (    prefab != null
               && prefab.MeshCombineType != MeshCombinePrefab.MeshcombineType.None
               && prefab.DestroyGameObjectAfterMeshCombine == _destroyGameObjectAfterMeshCombineValue)
            {
                DestroyableObjects.Add(sobj);
            }
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message + " " + e.StackTrace);
        }
        return true;
    }

    #endregion
};

/// <summary>
/// Groups mesh-combined objects by prefab name. Walk checks the object's own Prefab, not the
/// argument, and returns false for a missing or MultipleBlocks prefab.
/// </summary>
public class GetObjectsToMeshCombine : ISelectedObjectWalker
{
    public Dictionary<string, List<SelectedObject>> ObjectsFoundByPrefabName = new Dictionary<string, List<SelectedObject>>();

    public GetObjectsToMeshCombine()
    {
    }

    #region ISelectedObjectWalker Members

    bool ISelectedObjectWalker.SetupFromPrefab(PrefabInfo prefab)
    {
        if (prefab == null)
            return false;
        if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
            return false;
        return true;
    }

    bool ISelectedObjectWalker.Walk(PrefabInfo prefab, ref SelectedObject obj)
    {
        if (obj.Prefab == null)
            return false;

        if (obj.Prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
            return false;

        if (obj.Prefab.MeshCombineType != MeshCombinePrefab.MeshcombineType.None)
        {
            if (!ObjectsFoundByPrefabName.ContainsKey(obj.Prefab.Name))
                ObjectsFoundByPrefabName[obj.Prefab.Name] = new List<SelectedObject>();
            ObjectsFoundByPrefabName[obj.Prefab.Name].Add(obj);
        }

        return true;
    }

    #endregion
};

public class GetObjectsWithComponentFromLEData : ISelectedObjectWalker
{
    public List<SelectedObject> ObjectsFound = new List<SelectedObject>();

    private Type _componentType;

    public GetObjectsWithComponentFromLEData(Type componentType)
    {
        _componentType = componentType;
    }

    #region ISelectedObjectWalker Members

    bool ISelectedObjectWalker.SetupFromPrefab(PrefabInfo prefab)
    {
        return true;
    }

    bool ISelectedObjectWalker.Walk(PrefabInfo prefab, ref SelectedObject obj)
    {
        // ContainsKey matches only the exact Type used as the key, not its base types.
        if (obj.Obj.Attributes.ContainsKey(_componentType))
            ObjectsFound.Add(obj);
        return true;
    }

    #endregion
};

public class GetTerrainCubes : ISelectedObjectWalker
{
    public Dictionary<string, List<SelectedObject>> ObjectsFoundByPrefabName = new Dictionary<string, List<SelectedObject>>();

    public GetTerrainCubes()
    {
    }

    #region ISelectedObjectWalker Members

    /// <summary>
    /// The inverse of GetObjectsToMeshCombine: only MultipleBlocks prefabs pass here.
    /// </summary>
    bool ISelectedObjectWalker.SetupFromPrefab(PrefabInfo prefab)
    {
        if (prefab == null)
            return false;
        if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
            return true;
        return false;
    }

    bool ISelectedObjectWalker.Walk(PrefabInfo prefab, ref SelectedObject obj)
    {
        if (obj.Prefab == null)
            return false;

        if (obj.Prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
        {
            if (!ObjectsFoundByPrefabName.ContainsKey(obj.Prefab.Name))
                ObjectsFoundByPrefabName[obj.Prefab.Name] = new List<SelectedObject>();
            ObjectsFoundByPrefabName[obj.Prefab.Name].Add(obj);
        }

        return true;
    }

    #endregion
};

/// <summary>
/// Holds one batch of cloned selected objects with a paste offset and visibility and cut flags.
/// </summary>
public class LEClipboard
{
    private List<SelectedObject> _copiedObjects;
    private Vector2 _moveOffset;
    private bool _visible;
    private bool _cutting;

    public LEClipboard()
    {
        _copiedObjects = new List<SelectedObject>();
        _moveOffset = new Vector2(0, 0);
        _visible = false;
        _cutting = false;
    }

    public List<SelectedObject> CopiedObjects
    {
        set
        {
            _copiedObjects = value;
        }
        get
        {
            return _copiedObjects;
        }

    }

    public Vector2 MoveOffset
    {
        set
        {
            _moveOffset = value;
        }
        get
        {
            return _moveOffset;
        }
    }

    public bool Visible
    {
        get
        {
            return _visible;
        }
        set
        {
            _visible = value;
        }
    }

    public bool Cutting
    {
        set
        {
            _cutting = value;
        }
        get
        {
            return _cutting;
        }
    }

    /// <summary>
    /// Copy and Cut both clear the clipboard first, so it holds one batch at a time, and they store
    /// Clone results rather than the passed objects; Cut differs only by setting Cutting.
    /// </summary>
    public void Copy(List<SelectedObject> objects)
    {
        Clear();
        _cutting = false;
        _visible = true;
        foreach (SelectedObject selObject in objects)
            _copiedObjects.Add((SelectedObject)selObject.Clone());
    }

    public void Cut(List<SelectedObject> objects)
    {
        Clear();
        _cutting = true;
        _visible = true;
        foreach (SelectedObject selObject in objects)
            _copiedObjects.Add((SelectedObject)selObject.Clone());
    }

    public void Clear()
    {
        // Clearing also resets MoveOffset to zero and hides the clipboard.
        _visible = false;
        _cutting = false;
        _copiedObjects.Clear();
        _moveOffset = new Vector2(0, 0);
    }

    public bool IsEmpty()
    {
        return _copiedObjects.Count == 0;
    }
};
