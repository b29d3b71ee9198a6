/*
 * Undoable command that places one prefab instance in the level data and removes whatever the
 * overwrite policy says it displaces. IsValid checks each body tile of the prefab against the
 * non-editable and house tiles. Execute builds the removal list, skips all changes when the add
 * would only replace an identical object, then removes, adds and assigns an ID. Unexecute restores
 * the removed objects and empties the list, so a redo rebuilds it from the current data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CommandAddObject : Command {
    private SelectedObject _objectToAdd   = null;
    private bool           _executed      = false;
    private PrefabInfo     _prefabToAdd   = null;        // prefab we want to add.  
    DraraRexMapGUI.ObjectLayer _mapGuiEditMode;       // type of object we are able to edit.  

    List<SelectedObject>   _objectsToRemove = null;      // objects we are going to remove/overwrite
    List<ScenePosition> _nonEditablePositions = null;    // tiles not editable
    List<ScenePosition> _listHouseTiles = null;          // house tiles when this level is a house.  Things placed in the same position as house tiles are invalid.

    public CommandAddObject(LEData data, PrefabInfo prefab, List<ScenePosition> nonEditablePositions, List<ScenePosition> listHouseTiles, int planeID, ObjectInfo obj, DraraRexMapGUI.ObjectLayer mapGuiEditMode)
        : base(data)
    {
        _mapGuiEditMode = mapGuiEditMode;
        _objectToAdd = new SelectedObject(obj, prefab.Name, planeID);
        _prefabToAdd = prefab;

        _objectsToRemove = new List<SelectedObject>();
        _nonEditablePositions = nonEditablePositions;
        _listHouseTiles = listHouseTiles;

        // A bridge on a plane other than plane0 is only logged; construction goes on.
        if(prefab.PrefabType == PrefabInfo.TypePrefab.Bridge && planeID != LEData.Plane0Id)
        {
            GameFlow.LogError("Error CommandAddObject: bridge has to be associated with plane0");
        }

        if(_prefabToAdd == null)
        {
            GameFlow.LogError("CommandAddObject _prefabToAdd == null");
            return;
        }
        if (_prefabToAdd.ObjectBodyPositions == null)
        {
            GameFlow.LogError("CommandAddObject _prefabToAdd.ObjectBodyPositions == null");
            return;
        }
    }

    public SelectedObject ObjectToAdd
    {
        get { return _objectToAdd; }
    }

    public PrefabInfo PrefabToAdd
    {
        get { return _prefabToAdd; }
    }
    public void AddObjectToRemove(SelectedObject obj)
    {
        _objectsToRemove.Add(obj);
    }

    /// <summary>
    /// Each mask offset is added to the object's grid position and truncated to ints, so position
    /// (4,2) with offset (1,0) tests tile (5,2); the add is rejected if any such tile is
    /// non-editable or a house tile.
    /// </summary>
    public override bool IsValid()
    {
        // do I have enough space to add the block?
        foreach (Vector3 maskPosition in _prefabToAdd.ObjectBodyPositions)
        {
            Vector3 realPosition = _objectToAdd.Obj.PositionInGridAsVector3 + maskPosition;
            ScenePosition tilePosition = new ScenePosition((int)realPosition.x, (int)realPosition.y);
            if (_nonEditablePositions.Contains(tilePosition))
            {
                return false;
            }

            if (_listHouseTiles.Contains(tilePosition))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Redundant only when exactly one object would be replaced and it has the same name, plane and
    /// rounded position; a new object at (3.0,5.0,0) over one at (2.9,5.1,0) matches, since both
    /// round to (3,5,0).
    /// </summary>
    public virtual bool IsRedundent()
    {
        if (_objectsToRemove.Count != 1)
            return false;

        // Let's find out if it's exactly the same object on the same position so we can avoid adding an identical object in the same position
        if (_objectToAdd.Name == _objectsToRemove[0].Name && _objectToAdd.PlaneID == _objectsToRemove[0].PlaneID)
        {
            if (Math.Round(_objectToAdd.Obj.PositionInGridAsVector3.x) == Math.Round(_objectsToRemove[0].Obj.PositionInGridAsVector3.x))
            {
                if (Math.Round(_objectToAdd.Obj.PositionInGridAsVector3.y) == Math.Round(_objectsToRemove[0].Obj.PositionInGridAsVector3.y))
                {
                    if (Math.Round(_objectToAdd.Obj.PositionInGridAsVector3.z) == Math.Round(_objectsToRemove[0].Obj.PositionInGridAsVector3.z))
                        return true;
                }
            }
        }
        return false;
    }

    public override bool Execute()
    {
        // Bridges collect overwritten objects from every plane the bridge affects; other prefabs
        // only from their own plane.
        if (_prefabToAdd.PrefabType == PrefabInfo.TypePrefab.Bridge)
        {
            foreach (int planeID in _data.PlanesIDBridgeAffects())
            {
                CreateListObjectsToRemove(planeID);
            }
        }
        else
            CreateListObjectsToRemove(_objectToAdd.PlaneID);

        // Must run after the removal list is built, because it compares against that list; a true
        // result makes Execute change nothing and return true.
        bool redundent = IsRedundent();

        if (!redundent)
        {
            // remove objects if needed
            foreach (SelectedObject obj in _objectsToRemove)
                _data.Remove(obj);


            // if we are creating a bridge then add the bridge
            if( (_prefabToAdd.PrefabType == PrefabInfo.TypePrefab.Bridge && _data.PlanesIDBridgeAffects().Contains(_objectToAdd.PlaneID) ) ||
                 _prefabToAdd.PrefabType != PrefabInfo.TypePrefab.Bridge)
            {
                _data.Add(_objectToAdd);
            }

            // The ID is taken only on the first execute, so a redo keeps the object's ID;
            // MultipleBlocks prefabs never take one here, and NextObjectId advances after each
            // assignment.
            if (!_executed && _prefabToAdd.PrefabType != PrefabInfo.TypePrefab.MultipleBlocks)
            {
                // although object changes are initially uncommitted, the
                // object IDs are always finalized the first time 
                _objectToAdd.Obj.ObjectId = _data.NextObjectId;
                ++_data.NextObjectId;
            }

            _executed = true;
        }

        return redundent;
    }

    /// <summary>
    /// Clearing the list matters because CreateListObjectsToRemove appends to it; without this, a
    /// redo would hold each displaced object twice.
    /// </summary>
    public override void Unexecute()
    {
        _data.Remove(_objectToAdd);

        // add the deleted objects
        foreach (var obj in _objectsToRemove)
            _data.Add(obj);

        // clear the deleted objects list
        _objectsToRemove.Clear();
    }

    /// <summary>
    /// For each body tile of the new object, fetches the objects on that tile in the given plane.
    /// An object already listed, matched by ID, is skipped unless its prefab is MultipleBlocks,
    /// which can be listed once per overlapped tile. The overwrite policy then decides whether to
    /// remove it, based on its layer, the new object's layer and the edit mode.
    /// </summary>
    private void CreateListObjectsToRemove(int planeID)
    {
        DraraRexMapGUI.ObjectLayer objectToAddMapGuiLayerType = DraraRexMapGUI.GetObjectLayer(_objectToAdd.Name);

        List<Vector3> objectToAddBody = _objectToAdd.Obj.GetObjectBodyPositions(_prefabToAdd.ObjectBodyPositions);

        foreach (Vector3 pos in objectToAddBody)
        {
            List<SelectedObject> currObjectsOnTile = _data.GetLEObjectsContainingThisTile(_objectToAdd.Obj.PositionInGridAsVector3 + pos, planeID);

            foreach (var obj in currObjectsOnTile)
            {
                if (obj != null)
                {
                    PrefabInfo prefabObjCurrInGrid = obj.Prefab;

                    bool keepMultipleBlocksOptionOn = false;

                    if (prefabObjCurrInGrid != null && prefabObjCurrInGrid.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
                    {
                        keepMultipleBlocksOptionOn = true;
                    }

                    if (keepMultipleBlocksOptionOn || !ObjAlreadyInTheList(obj, _objectsToRemove))
                    {
                        DraraRexMapGUI.ObjectLayer currObjectOnTileMapGuiLayerType = DraraRexMapGUI.GetObjectLayer(obj.Name);

                        //then we remove accordingly to policy when overlapping
                        if (DraraRexMapGUI.DoOverwriteObjectPolicy(currObjectOnTileMapGuiLayerType, objectToAddMapGuiLayerType, _mapGuiEditMode))
                        {
                            _objectsToRemove.Add(obj);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Matches by ObjectId, not by reference, so two wrappers of the same object count as one.
    /// </summary>
    public bool ObjAlreadyInTheList(SelectedObject obj, List<SelectedObject> objlist)
    {
        ulong objId = obj.Obj.ObjectId;
        foreach (var item in objlist)
        {
            if (item.Obj.ObjectId == objId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// On execute the new object is reported as created; on undo the objects it displaced come back
    /// and are reported instead.
    /// </summary>
    public override List<SelectedObject> GetObjectsCreatedByCommand(bool bExecute)
    {
        List<SelectedObject> list = new List<SelectedObject>();

        if (bExecute)
        {
            list.Add(_objectToAdd);
        }
        else
        {
            list.AddRange(_objectsToRemove);
        }

        return list;
    }

    public override List<SelectedObject> GetObjectsRemovedByCommand(bool bExecute)
    {
        // Removal is the mirror of creation, so the flag is simply inverted.
        return GetObjectsCreatedByCommand(!bExecute);
    }
}
