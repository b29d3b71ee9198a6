/*
 * Abstract base for editor commands that act on shared level data, can be executed and unexecuted,
 * and report the objects they create or remove.
 */
using System.Collections.Generic;

public abstract class Command
{
	protected LEData _data;
	public Command(LEData data) { _data = data; }
	public abstract bool Execute();
	public abstract void Unexecute();
	public virtual bool IsValid() { return true; }
	public virtual void Abort() { }

	public abstract List<SelectedObject> GetObjectsCreatedByCommand(bool bExecute);
	public abstract List<SelectedObject> GetObjectsRemovedByCommand(bool bExecute);
}
