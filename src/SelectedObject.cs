/*
 * Pairs a selected ObjectInfo with a name and a plane ID. Clone builds a new wrapper around
 * Obj.Clone() and passes along the same Name and PlaneID.
 */
using UnityEngine;

public class SelectedObject : System.ICloneable
{
	public ObjectInfo Obj;
	public string Name;
	public int PlaneID;
	
	public SelectedObject(ObjectInfo obj, string name, int planeID)
	{
		Obj = obj;
		Name = name;
		PlaneID = planeID;
	}
	
	public PrefabInfo Prefab
	{
		get { return Obj.Prefab; }
	}
	
	public object Clone()
	{
		return new SelectedObject((ObjectInfo)Obj.Clone(), Name, PlaneID);
	}
	
	public virtual void OnUpdateAttributes()
	{
		Obj.OnUpdateAttributes();
	}
}
