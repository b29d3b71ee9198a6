using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NOTE: and END user can't create these...this is a slave object. it only spawns when the housing scene opens
/// </summary>
public class HousingRoom : MonoBehaviour
{
	public GameObject EnabledNode;
	public GameObject DisabledNode;
	public bool IsActive;
	
	public bool EnabledNodeIsActive;
	public bool DisabledNodeIsActive;

	List<GameObject> StaticObjects;

	/// <summary>
	/// Children are sorted by name: a name containing "Disabled" or "Enabled" becomes that node,
	/// and everything else is treated as static geometry.
	/// </summary>
	public void Awake()
	{
		StaticObjects = new List<GameObject>();

		foreach (Transform t in this.transform)
		{
			GameObject go = t.gameObject;
			if (go.name.Contains("Disabled"))
				DisabledNode = go;
			else if (go.name.Contains("Enabled"))
				EnabledNode = go;
			else
				StaticObjects.Add(t.gameObject);
        }
	}

	/// <summary>
	/// Child rooms live under EnabledNode, and only children whose name contains "Room" count; a
	/// match without a HousingRoom component adds a null entry.
	/// </summary>
	public List<HousingRoom> GetChildRooms()
	{
		var ret = new List<HousingRoom>();
		if (EnabledNode)
		{
			foreach (Transform t in EnabledNode.transform)
			{
				GameObject go = t.gameObject;
				if (go.name.Contains("Room"))
					ret.Add(go.GetComponent<HousingRoom>());
			}
		}
		return ret;
	}

	/// <summary>
	/// Looks two levels up because a child room sits under the parent's EnabledNode.
	/// </summary>
	public HousingRoom GetParentRoom()
	{
		if (!transform.parent)
			return null;

		if(!transform.parent.parent) 
			return null;

		return transform.parent.parent.GetComponent<HousingRoom>();
	}

	private void SetEnabledNode(bool isActive)
	{
		EnabledNodeIsActive = isActive; // doesn't change child e.g. "room2" which is the boundary between parent and child
		if (!EnabledNode)
			return;
		// Child rooms under EnabledNode are left alone so that toggling a room never hides its
		// neighbours.
		foreach (Transform trans in EnabledNode.transform)
		{
			if (!trans.gameObject.name.Contains("Room"))
				trans.gameObject.active = isActive;
		}
	}

	private void SetDisabledNode(bool isActive)
	{
		DisabledNodeIsActive = isActive;
        if (!DisabledNode)
			return;
		foreach (Transform trans in DisabledNode.transform)
		{
			trans.gameObject.active = isActive;
		}
	}

	public void DeactivateAll(bool recursive)
	{
		SetEnabledNode(false);
		SetDisabledNode(false);

		foreach(var s in StaticObjects)
			s.active = false;

		if (recursive)
		{
			List<HousingRoom> children = GetChildRooms();
			foreach (HousingRoom r in children)
			{
				r.DeactivateAll(recursive);
			}
		}
		IsActive = false;
	}

	/// <summary>
	/// Does nothing when the state is unchanged, which also stops the parent and child recursion
	/// from looping.
	/// </summary>
	public virtual void SetActive(bool isActive)
	{
		if (IsActive == isActive)
			return;

		SetActiveRecursive(isActive);
	}

	/// <summary>
	/// Enabling walks up to activate inactive ancestors, then switches the other children to their
	/// disabled form; disabling turns off every child subtree.
	/// </summary>
	private void SetActiveRecursive(bool isActive)
	{
		if (isActive)
		{
			// if i am enabling i am INSIDE a new room, so i need to enable my parent, and de-activate my OTHER immediate children
			HousingRoom parent = GetParentRoom();
			if ((parent != null) && (parent.IsActive == false))
			{
				parent.SetActiveRecursive(true);
			}

			List<HousingRoom> children = GetChildRooms();
			foreach (HousingRoom r in children)
			{
				r.SetActiveRecursive(false);
			}
		}
		else
		{
			// if i am DISABLING i am lalready IN MY CHILD ROOM and i don't care about MY PARENT state
			List<HousingRoom> children = GetChildRooms();
			foreach (HousingRoom r in children)
			{
				r.DeactivateAll(true);
			}
		}
		 
		// set my state
		IsActive = isActive;
		// EnabledNode and DisabledNode always end up in opposite states.
		SetEnabledNode(isActive);
		SetDisabledNode(!isActive);

		foreach(var s in StaticObjects)
			s.active = true;
	}

	// for debugging...tells you the state of a given nod eand it's children
	private string GetState()
	{
		return string.Format("{0}: ({1}/{2})", this.gameObject.name, EnabledNodeIsActive, DisabledNodeIsActive);
	}

	private string GetState2()
	{
		string str = String.Empty;
		List<HousingRoom> children = GetChildRooms();
		foreach (HousingRoom r in children)
		{
			str = str + r.GetState2() + " ";
		}
		return GetState() + " " + str;
	}

	/// <summary>
	/// Climbs to the top room first, so the dump covers the whole tree.
	/// </summary>
	private string GetState3()
	{
		HousingRoom child = this;

		while (child)
		{
			if (child.GetParentRoom())
				child = child.GetParentRoom();
			else
				break;
		}

		return child.GetState2();
	}
}
