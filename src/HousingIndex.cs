using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// this class maintains books of all the housingNode objects that are registered to it.
/// after INIT has been recieved, it will ensure that the correct housingNode are populated with their housingItems.
/// subsequent to that, it can query for paths and return their items
/// </summary>
public class HousingIndex
{
	private bool _ready = false;
	/// <summary>
	/// Keyed by node path, so two nodes resolving to the same path make RegisterNode throw on
	/// Dictionary.Add.
	/// </summary>
	private Dictionary<string, HousingNode> _housingItemsMap = new Dictionary<string, HousingNode>();
	/// <summary>
	/// Only paths that were actually bound during init are listed here; paths with no registered
	/// node are logged and left out.
	/// </summary>
	private List<string> _pathsReceivedFromServer = new List<string>();

	public bool IsReady
	{
		get
		{
			return _ready;
		}
	}

	/// <summary>
	/// Registering also turns user edits on for the node; unregistering turns them off again.
	/// </summary>
	public void RegisterNode(HousingNode housingNode)
	{
		_housingItemsMap.Add(housingNode.Path, housingNode);
		housingNode.SetUserEditsAllowed(true);
	}

	public void UnregisterNode(HousingNode housingNode)
	{
		_housingItemsMap.Remove(housingNode.Path);
		housingNode.SetUserEditsAllowed(false);
	}

	public bool HasNodeFromServerBindings(String path)
	{
		return _pathsReceivedFromServer.Contains(path);
	}

	/// <summary>
	/// Sends a delete, save and publish for every registered node, so one call produces one server
	/// round per node.
	/// </summary>
	public void UnbindAllNodes()
	{
		foreach (KeyValuePair<string, HousingNode> housingNode in _housingItemsMap)
			housingNode.Value.OnUserDelHousingItem();
	}

	/// <summary>
	/// Nodes must already be registered before this runs, because bindings whose path has no node
	/// are dropped rather than queued.
	/// </summary>
	public void OnInitHousingLevel(List<KeyValuePair<string, A2m.Server.HousingItem>> bindings)
	{
		Debug.Log("HousingIndex.OnInitHousingLevel(): " + bindings.Count);

		foreach (KeyValuePair<string, A2m.Server.HousingItem> binding in bindings)
		{
			Debug.Log(String.Format("   Binding {0} to item {1}", binding.Key, binding.Value.ItemId));
			if (_housingItemsMap.ContainsKey(binding.Key))
			{
				_housingItemsMap[binding.Key].SetHousingItem(binding.Value);
				_housingItemsMap[binding.Key].SetUserEditsAllowed(true);
				_pathsReceivedFromServer.Add(binding.Key);
			}
			else
			{
				Debug.LogError(String.Format("There's no registered object with path {0} in scene. Binding of object {1} failed.", binding.Key, binding.Value.ItemId));
			}
		}

		// Set even when some bindings failed, so IsReady means init was processed, not that every
		// binding succeeded.
		_ready = true;
	}
}
