using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pastes the clipboard contents shifted by its move offset, destroying the objects they overwrite.
/// For a cut, the original selection is also removed from the scene.
/// </summary>
public class CommandPasteSelectedObjects : Command
{
    private LEClipboard _clipBoard;                              // the clipboard.
    private List<SelectedObject> _objectsInClipBoard;            // objects to cut
    private List<SelectedObject> _objectsDestroyed;              // objects that are going to be overwritten are destroyed
    private List<SelectedObject> _previousSelection;             // if Clipboard was cutting, we need to keep note of whichever object was selected before this paste command.
    private bool _clipBoardWasCutting;                           // true if the clipboard was cutting.
    private Vector2 _clipBoardMoveOffset = new Vector2();
    private List<ScenePosition> _nonEditablePositions = null;    // list of tiles not modifiable
    private List<ScenePosition> _listHouseTiles = null;          // list of house tiles: when this level is a house we prevent placing object in the same tile as the house tiles
    private int _planeID;                                        // Object layer in which this paste is executed
    DraraRexMapGUI.ObjectLayer _mapGuiEditMode;               // type of object we are able to edit.  

    public CommandPasteSelectedObjects(LEData data, LEClipboard clipBoard, List<ScenePosition> nonEditablePositions, List<ScenePosition> listHouseTiles, int planeID, DraraRexMapGUI.ObjectLayer mapGuiEditMode)
        : base(data)
    {
        _mapGuiEditMode = mapGuiEditMode;
        _clipBoard = clipBoard;
        _clipBoardWasCutting = clipBoard.Cutting;

        _clipBoardMoveOffset = clipBoard.MoveOffset;
        _planeID = planeID;

        _objectsInClipBoard = new List<SelectedObject>();
        _objectsInClipBoard.AddRange(_clipBoard.CopiedObjects);

        // The selection and the set of objects to destroy are fixed here, at construction, and are
        // not recomputed on redo.
        _previousSelection = _data.GetSelected();

        // This runs before the edit lists are assigned, but it only needs the clipboard, offset
        // and plane, which are already set.
        _objectsDestroyed = CalculateObjectsToDestroy();

        _nonEditablePositions = nonEditablePositions;
        _listHouseTiles = listHouseTiles;
    }

    /// <summary>
    /// Checks every body tile of every pasted object, shifted by the move offset, against locked
    /// and house tiles.
    /// </summary>
    public override bool IsValid()
    {
        // checking all objects we are about to paste to see if something is not editable.
        foreach(SelectedObject obj in _objectsInClipBoard)
        {
            PrefabInfo prefInfo = obj.Prefab;
            foreach (Vector3 maskPosition in prefInfo.ObjectBodyPositions)
            {
                Vector3 realPosition = obj.Obj.PositionInGridAsVector3 + maskPosition;
                realPosition.x = realPosition.x + _clipBoardMoveOffset.x;
                realPosition.y = realPosition.y + _clipBoardMoveOffset.y;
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
        }

        return true;
    }

    public override void Abort()
    {
        _clipBoard.Clear();
    }

    private bool IsRedundent()
    {
        // if there is nothing to paste, the command is redundant
        if (_objectsInClipBoard.Count == 0)
            return true;

        // we have something to paste, so is not redundant
        return false;
    }

    // Create a list of all the objects we are going to overwrite (destroy) when pasting.
    private List<SelectedObject> CalculateObjectsToDestroy()
    {
        List<SelectedObject> objectsDestroyed = new List<SelectedObject>();

        // Calculate all the objects we are about to destroy due to paste
        foreach (SelectedObject obj in _objectsInClipBoard)
        {
            // calculate body don't overlap
            PrefabInfo prefabObjClipboard = obj.Prefab;

            List<Vector3> objClipboardBody = obj.Obj.GetObjectBodyPositions(prefabObjClipboard.ObjectBodyPositions);
            DraraRexMapGUI.ObjectLayer objClipboardLayer = DraraRexMapGUI.GetObjectLayer(obj.Name);

            foreach (Vector3 pos in objClipboardBody)
            {
                // The offset is applied only to x and y; z is left as it is.
                Vector3 objectToAddPos =  obj.Obj.PositionInGridAsVector3 + pos;

                // get 3d coordinates to search
                objectToAddPos.x = objectToAddPos.x + _clipBoardMoveOffset.x;
                objectToAddPos.y = objectToAddPos.y + _clipBoardMoveOffset.y;

                List<SelectedObject> currObjectsOnTile = _data.GetLEObjectsContainingThisTile(objectToAddPos, _planeID);

                foreach (var currObject in currObjectsOnTile)
                {
                    if (currObject != null)
                    {
                        DraraRexMapGUI.ObjectLayer currObjectInGridMapGuiLayerType = DraraRexMapGUI.GetObjectLayer(currObject.Name);

                        //then we remove accordingly to policy when pasting
                        if (DraraRexMapGUI.DoOverwriteObjectPolicy(currObjectInGridMapGuiLayerType, objClipboardLayer, _mapGuiEditMode))
                        {
                            objectsDestroyed.Add(currObject);
                        }
                    }
                }
            }
        }
        return objectsDestroyed;
    }

    public override bool Execute()
    {
        bool redundent = IsRedundent();

        if (!redundent)
        {
            // Delete objects that will be overwritten by the paste.
            foreach (SelectedObject obj in _objectsDestroyed)
                _data.Remove(obj);

            // unselected any objects currently selected
            _data.UnselectAll();

            _clipBoard.Visible = false;

            // Let's paste / execute the objects in clipboard
            foreach (SelectedObject obj in _objectsInClipBoard)
            {
                // Move objects around depending on the move offset
                obj.Obj.AddToPosition(new Vector3(_clipBoardMoveOffset.x, _clipBoardMoveOffset.y, 0.0f));

                // Success!  Select pasted item
                obj.Obj.Selected = true;

                PrefabInfo prefabInfo = obj.Prefab;
                if(prefabInfo != null)
                {
                    // A copy gets fresh ids on every Execute, including redo. A cut keeps its
                    // existing ids because the originals are removed.
                    if (_clipBoardWasCutting == false )
                    {
                        if ( prefabInfo.PrefabType != PrefabInfo.TypePrefab.MultipleBlocks)
                        {
                            obj.Obj.ObjectId = _data.NextObjectId;
                            ++_data.NextObjectId;
                        }
                    }
                }

                // add to scene for preview
                _data.Add(obj);
            }

            // Delete now from scene all the previous objects except the pasted objects.
            if (_clipBoardWasCutting)
            {
                foreach (SelectedObject obj in _previousSelection)
                {
                    _data.Remove(obj);
                }
            }

            // The offset is cleared so a re-run does not move the objects a second time.
            _clipBoardMoveOffset.x = 0;
            _clipBoardMoveOffset.y = 0;
        }

        return redundent;
    }

    public override void Unexecute()
    {
        // restore objects that were destroyed by the paste
        foreach (SelectedObject obj in _objectsDestroyed)
            _data.Add(obj);

        // remove pasted objects from the scene
        foreach (SelectedObject obj in _objectsInClipBoard)
            _data.Remove(obj);

        // if we were cutting, restore the selection
        if (_clipBoardWasCutting)
        {
            foreach (SelectedObject obj in _previousSelection)
                _data.Add(obj);
        }

        // first unselected any objects currently selected
        _data.UnselectAll();

        // now select the previously selected objects
        foreach (SelectedObject obj in _previousSelection)
        {
            obj.Obj.Selected = true;
        }

        // hide the clipboard and stop cutting
        _clipBoard.Visible = false;
        _clipBoard.Cutting = false;
    }

    /// <summary>
    /// A cut-then-paste reports only the restored overwritten objects as created on undo, because the pasted objects only move.
    /// </summary>
    public override List<SelectedObject> GetObjectsCreatedByCommand(bool bExecute)
    {
        List<SelectedObject> list = new List<SelectedObject>();

        if (_clipBoardWasCutting)
        {
            // pasted objects only move after cutting; only overwritten objects come back on undo
            if (!bExecute)
            {
                list.AddRange(_objectsDestroyed);
            }
        }
        else
        {
            if (bExecute)
            {
                list.AddRange(_objectsInClipBoard);
            }
            else
            {
                list.AddRange(_objectsDestroyed);
            }
        }
        return list;
    }

    public override List<SelectedObject> GetObjectsRemovedByCommand(bool bExecute)
    {
        List<SelectedObject> list = new List<SelectedObject>();

        // when cutting, only the objects overlapped by the paste are reported as removed
        if (_clipBoardWasCutting)
        {
            if (bExecute)
            {
                list.AddRange(_objectsDestroyed);
            }
        }
        // if not cutting, base clipboard on what was pasted
        else
        {
            if (bExecute)
            {
                list.AddRange(_objectsDestroyed);
            }
            else
            {
                list.AddRange(_objectsInClipBoard);
            }
        }

        return list;
    }
}
