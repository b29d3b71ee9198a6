/*
 * Declares generic predicate delegates that accept or reject a single entry.
 */
using UnityEngine;

public class GenericFilters
{
	public delegate bool AcceptFilter<T>(T entry);
	public delegate bool RejectFilter<T>(T entry);
}
