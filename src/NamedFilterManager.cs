using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps named filters combined with AND over a list of entries. SetEntries must be called before
/// Filter.
/// </summary>
public class NamedFilterManager<T>
{
	private Dictionary<string, GenericFilters.AcceptFilter<T>> _filters;
	private List<T> _entries;

	public NamedFilterManager()
	{
		ResetFilters();
		_entries = null;
	}

	public void SetEntries(List<T> entries)
	{
		_entries = entries;
	}

	public List<T> GetEntries()
	{
		return _entries;
	}

	public List<T> Filter()
	{
		List<T> filteredList = new List<T>(_entries.Count);
		foreach (var entry in _entries)
		{
			if (Filter(entry))
				filteredList.Add(entry);
		}
		return filteredList;
	}

	public void SetFilter(string name, GenericFilters.AcceptFilter<T> filter)
	{
		// Setting an existing name replaces that filter.
		if (_filters.ContainsKey(name))
		{
			_filters[name] = filter;
		}
		else
		{
			_filters.Add(name, filter);
		}
	}

	/// <summary>
	/// Remove a filter.
	/// </summary>
	/// <param name="name">Name of the filter.</param>
	/// <returns>True if the item is removed from the list; false if the item is not found in the list.</returns>
	public bool UnsetFilter(string name)
	{
		if (HasFilter(name))
		{
			_filters.Remove(name);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Remove all the filters.
	/// </summary>
	public void ResetFilters()
	{
		_filters = new Dictionary<string, GenericFilters.AcceptFilter<T>>();
	}

	/// <summary>
	/// Determines whether a filter with the given name is set.
	/// </summary>
	public bool HasFilter(string name)
	{
		return _filters.ContainsKey(name);
	}

	/// <summary>
	/// An entry passes only if every filter accepts it. With no filters set, everything passes.
	/// </summary>
	private bool Filter(T entry)
	{
		foreach (var filterPair in _filters)
		{
			if (!filterPair.Value(entry))
				return false;
		}
		return true;
	}
}
