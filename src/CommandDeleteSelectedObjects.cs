using System.Collections.Generic;

public class CommandDeleteSelectedObjects : Command
{
    private List<SelectedObject> _objectsDeleted = null;                        // keeps record of all the objects that we are about to delete.

    /// <summary>
    /// Deletes the current selection; Unexecute re-adds it still selected.
    /// </summary>
    public CommandDeleteSelectedObjects(LEData data)
        : base(data)
    {
        _objectsDeleted = new List<SelectedObject>();
    }

    private bool IsRedundent()
    {
        // if there is nothing to delete, the selection is redundant.
        if (_objectsDeleted.Count == 0)
            return true;

        // we have something to delete, so is not redundant
        return false;
    }

    // Calculate which objects to delete so we can undo/redo 
    private List<SelectedObject> CalculateObjectsToDelete()
    {
        return _data.GetSelected();
    }

    /// <summary>
    /// The list is taken when Execute runs, not at construction, so redo deletes whatever is
    /// selected at that moment.
    /// </summary>
    public override bool Execute()
    {
        _objectsDeleted = CalculateObjectsToDelete();

        bool redundent = IsRedundent();

        if (!redundent)
        {
            _data.DeleteSelected();
        }

        return redundent;
    }

    /// <summary>
    /// Clearing the list means a later Execute must read the selection again.
    /// </summary>
    public override void Unexecute()
    {
        // first unselected any objects currently selected in the scene
        _data.UnselectAll();

        // now select the previously selected objects
        foreach (SelectedObject obj in _objectsDeleted)
        {
            obj.Obj.Selected = true;
            _data.Add(obj);
        }

        _objectsDeleted.Clear();
    }

    public override List<SelectedObject> GetObjectsCreatedByCommand(bool bExecute)
    {
        List<SelectedObject> list = new List<SelectedObject>();

        if (!bExecute)
            list.AddRange(_objectsDeleted);

        return list;
    }

    public override List<SelectedObject> GetObjectsRemovedByCommand(bool bExecute)
    {
        return GetObjectsCreatedByCommand(!bExecute);
    }
}
