/*
 * Undoable command that takes one object out of the level data and adds it back on undo; Execute
 * always returns false, so it is never redundant.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommandRemoveObject : Command
{
    private SelectedObject _objectToRemove = null;               // object to be removed..
    
    public CommandRemoveObject(LEData data, SelectedObject obj) : base (data)
    {
        _objectToRemove = obj;
        // A null object is only logged; the command is still built.
        if(_objectToRemove == null)
        {
            GameFlow.LogError("Error CommandRemoveObject: the command should exists only if there is an object to be removed");
        }
    }

    public override bool Execute()
    {
        _data.Remove(_objectToRemove);
        return false;
    }

    public override void Unexecute()
    {
        _data.Add(_objectToRemove);
    }

    /// <summary>
    /// The object counts as created on undo and as removed on execute.
    /// </summary>
    public override List<SelectedObject> GetObjectsCreatedByCommand(bool bExecute)
    {
        List<SelectedObject> list = new List<SelectedObject>();

        if (!bExecute)
            list.Add(_objectToRemove);

        return list;
    }

    public override List<SelectedObject> GetObjectsRemovedByCommand(bool bExecute)
    {
        List<SelectedObject> list = new List<SelectedObject>();

        if (bExecute)
            list.Add(_objectToRemove);
            
        return list;
    }
}
