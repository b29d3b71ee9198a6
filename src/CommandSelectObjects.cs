using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Changes the selection to the objects in a tile rectangle on one plane, filtered by solid or
/// transparent layer. It never adds or removes objects.
/// </summary>
public class CommandSelectObjects : Command
{
    public enum SelectionMode
    {
        Add,
        Remove,
        Replace
    }

    private float _minX;
    private float _minY;
    private float _maxX;
    private float _maxY;
    private int _planeID;

    private List<SelectedObject> _newSelection = null;                          // keeps record of all the NEW objects that are going to be selected = all the objects in the given area.
    /// <summary>
    /// Both lists are refilled on every Execute and cleared by Unexecute.
    /// </summary>
    private List<SelectedObject> _previousSelection = null;                     /* keeps record of the previously selected objects.  This is used to both
                                                                                   revert the changes to _data, and also to preview the results of the selection. */
    private SelectionMode _selectionMode;
    private DraraRexMapGUI.ObjectLayer _objectLayerToSelect;

    public CommandSelectObjects(LEData data, int planeID, float minX, float minY, float maxX, float maxY, SelectionMode selectionMode, DraraRexMapGUI.ObjectLayer objectLayerToSelect) : base(data)
    {
        _planeID = planeID;

        _minX = minX;
        _minY = minY;
        _maxX = maxX;
        _maxY = maxY;

        _selectionMode = selectionMode;

        _newSelection = new List<SelectedObject>();
        _previousSelection = new List<SelectedObject>();

        _objectLayerToSelect = objectLayerToSelect;
    }

    // this constructor is for overriding purposes only and will not function as expected.
    public CommandSelectObjects(LEData data) : base(data)
    {
        _planeID = 0;

        _minX = 0;
        _maxX = _minX - 1;
        _minY = 0;
        _maxY = _minY - 1;

        _newSelection = new List<SelectedObject>();
        _previousSelection = new List<SelectedObject>();

        _selectionMode = SelectionMode.Replace;
    }

    /// <summary>
    /// Add and Remove with nothing inside the area are no-ops. Replace is a no-op when every newly
    /// selected object matches a previous one by name, plane and rounded position.
    /// </summary>
    private bool IsRedundent()
    {
        // If the new selection does not select anything in 'Add' or 'Remove' mode,
        //  it is redundent.
        switch (_selectionMode)
        {
            case SelectionMode.Add:
            case SelectionMode.Remove:
                if (_newSelection.Count == 0)
                    return true;
                break;

            case SelectionMode.Replace:
            default:
                // we want to prevent adding twice the same group of already selected items.

                // Quick easy check
                if (_previousSelection.Count != _newSelection.Count)
                    return false;

                // Quick item count check is not enough.
                // we need to loop and compare positions and Name
                foreach (SelectedObject currentSelectionObj in _newSelection)
                {
                    // search for this object in Previously selection
                    //  IF IT DOES NOT EXIST
                    //      Someting is different!
                    //      We keep the command!

                    bool found = false;
                    foreach (SelectedObject prevObj in _previousSelection)
                    {
                        if (prevObj.Name == currentSelectionObj.Name && prevObj.PlaneID == currentSelectionObj.PlaneID)
                        {
                            if (Math.Round(prevObj.Obj.Position.x) == Math.Round(currentSelectionObj.Obj.Position.x) &&
                                Math.Round(prevObj.Obj.Position.y) == Math.Round(currentSelectionObj.Obj.Position.y) &&
                                Math.Round(prevObj.Obj.Position.z) == Math.Round(currentSelectionObj.Obj.Position.z))
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (!found)
                        return false;
                }

                // all objects are present. the selection is redundant
                return true;
        }

        return false;
    }

    // Calculate the new selection depending on which mode is set
    private List<SelectedObject> CalculateNewSelection()
    {
        List<SelectedObject> selectionNew = new List<SelectedObject>();

        Vector3 objPos;
        objPos = new Vector3();

        // Bounds are inclusive and stepped by 1: min 0 and max 2 visit tiles 0, 1 and 2.
        for (float y = _minY; y <= _maxY; ++y)
        {
            for (float x = _minX; x <= _maxX; ++x)
            {
                objPos.x = x;
                objPos.y = y;

                List<SelectedObject> objectsOnTile = _data.GetLEObjectsContainingThisTile(objPos, _planeID);
                
                foreach (var selectedObject in objectsOnTile)
                {
                    if (selectedObject != null)
                    {
                        bool solidObject = DraraRexMapGUI.IsSolidObject(selectedObject.Name);
                        if ( (_objectLayerToSelect == DraraRexMapGUI.ObjectLayer.Solid && solidObject) ||
                              (_objectLayerToSelect == DraraRexMapGUI.ObjectLayer.Transparent && !solidObject) ||
                              (_objectLayerToSelect == DraraRexMapGUI.ObjectLayer.SolidAndTransparent))
                        {
                            selectionNew.Add(selectedObject);
                        }
                    }
                }
            }
        }
        return selectionNew;
    }

    public override bool Execute()
    {
        // before doing anything, let's keep track of the objects that are currently selected
        // since after all we are about to change the selection.
        _previousSelection = _data.GetSelected();

        // create a new array given the new area selection
        _newSelection = CalculateNewSelection();

        bool redundent = IsRedundent();

        if (!redundent)
        {
            switch (_selectionMode)
            {
                case SelectionMode.Add:
                    // select the new objects
                    SetSelection(_newSelection, true);
                    break;

                case SelectionMode.Remove:
                    // deselect new repositioned objects
                    SetSelection(_newSelection, false);
                    break;

                case SelectionMode.Replace:
                    // deselect the previous selected objects, and select the new objects
                    SetSelection(_previousSelection, false);
                    SetSelection(_newSelection, true);
                    break;
            }
        }
        return redundent;
    }

    public override void Unexecute()
    {
        switch (_selectionMode)
        {
            case SelectionMode.Add:
                // restore new selected objects to unselected
                SetSelection(_newSelection, false);

                // restore to previous selection
                SetSelection(_previousSelection, true);
                break;

            // Remove only deselected members of the new set, so restoring the previous selection
            // is enough to undo it.
            case SelectionMode.Remove:
                // restore previous selection
                SetSelection(_previousSelection, true);
                break;

            case SelectionMode.Replace:
                // clear selection made during this command's selection
                SetSelection(_newSelection, false);

                // restore prevoius selection
                SetSelection(_previousSelection, true);
                break;
        }
        _newSelection.Clear();
        _previousSelection.Clear();
    }

    private void SetSelection(List<SelectedObject> selection, bool selectOn)
    {
        foreach (SelectedObject sObj in selection)
        {
            sObj.Obj.Selected = selectOn;
        }
    }

    public override List<SelectedObject> GetObjectsCreatedByCommand(bool bExecute)
    {
        List<SelectedObject> list = new List<SelectedObject>();

        // this command never creates new objects

        return list;
    }

    public override List<SelectedObject> GetObjectsRemovedByCommand(bool bExecute)
    {
        List<SelectedObject> list = new List<SelectedObject>();

        // this command never removes new objects

        return list;
    }
}
