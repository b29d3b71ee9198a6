using System;
using System.Collections;
using UnityEngine;
using A2m.Server;

/// <summary>
/// This class represents an object in a Housing Layout tree. It holds the Path of the Node in the server.
/// Architecturally speaking, this is the Node in the Composite pattern.
/// 
/// The class is abstract, as HousingNodes for controls, paint, etc, need to be able to react to housing events and interaction in their
/// own ways.
/// 
/// Directors and UI user actions should call OnUserSetHousingItem() on HousingNodes to have them take actually effect.
/// </summary>
public abstract class HousingNode : MonoBehaviour, IHousingAssignable
{
	public bool IsRoot;

	public string _path = string.Empty;
	private string PATH_SEPARATOR = "/";
	private bool _userEditsAllowed = false;

	public abstract void SetHousingItem(HousingItem item);

	/// <summary>
	/// Runs as a coroutine and waits frame by frame until the housing editor exists, since
	/// registration needs its HousingIndex.
	/// </summary>
	public IEnumerator Start()
	{
		// The path is built before registering because RegisterNode keys the node by Path.
		InitPath();

		while (!GameFlow.HousingEditor)
			yield return null;

		GameFlow.HousingEditor.HousingIndex.RegisterNode(this);
	}

	/// <summary>
	/// Lazily built on first read, so a parent node can be asked for its path before its own Start
	/// has run.
	/// </summary>
	public string Path
	{
		get
		{
			if (string.IsNullOrEmpty(_path))
				InitPath();

			return _path;
		}
	}

	public void SetUserEditsAllowed(bool userEditsAllowed)
	{
		_userEditsAllowed = userEditsAllowed;
	}

	/// <summary>
	/// Each user edit writes the node, saves and publishes straight away, so rapid edits each
	/// trigger a full save and publish.
	/// </summary>
	public void OnUserSetHousingItem(int itemid, string extraData)
	{
		if (!TestEditsAllowed())
			return;

		GameGlobals.HousingHandler.SetNode(Path, itemid, extraData);
		GameGlobals.HousingHandler.Save();

		GameGlobals.HousingHandler.Publish();
		Debug.Log(String.Format("GameGlobals.HousingHandler.SetNode({0}, {1})", Path, itemid));
	}

	public void OnUserDelHousingItem()
	{
		if (!TestEditsAllowed())
			return;

		GameGlobals.HousingHandler.DelNode(Path);
		GameGlobals.HousingHandler.Save();
		GameGlobals.HousingHandler.Publish();
		Debug.Log(String.Format("GameGlobals.HousingHandler.DelNode({0})", Path));
	}

	/// <summary>
	/// Silently ignores edits while they are disallowed, but throws if edits are allowed and the
	/// path is still empty.
	/// </summary>
	private bool TestEditsAllowed()
	{
		if (!_userEditsAllowed)
			return false;

		if (string.IsNullOrEmpty(Path))
			throw new System.InvalidOperationException("Attempting to assign a Housing Item when the scene is not initialized.");

		return true;
	}

	/// <summary>
	/// Returns the nearest HousingNode above this one, as this is by definition the parent item in the housing layout tree
	/// </summary>
	/// <returns></returns>
	private HousingNode GetImmediateParent()
	{
		Transform parent = transform.parent;
		
		while (parent != null)
		{
			HousingNode housingNode = parent.gameObject.GetComponent<HousingNode>();
			if (housingNode)
				return housingNode;
			parent = parent.parent;
		}

		return null;
    }

	// Path of a HousingNode is the path from the highest parent Object down to itself.
	private void InitPath()
	{
		ObjectUniqueId objectUniqueId = this.GetComponent<ObjectUniqueId>();

		// The id must be unique among siblings, otherwise two nodes share a path and the index
		// cannot tell them apart.
		if (string.IsNullOrEmpty(objectUniqueId.ObjectId))
			throw new ArgumentNullException("The Object ID associated with a HousingAssignable must not be null, and must be unique among nodes at the same level in the tree.");

		HousingNode parentHousingItemNode = GetImmediateParent();

		if (IsRoot)
			_path = PATH_SEPARATOR + objectUniqueId.ObjectId;
		else
			_path = (parentHousingItemNode ? parentHousingItemNode.Path : string.Empty) + PATH_SEPARATOR + objectUniqueId.ObjectId;
    }
}
