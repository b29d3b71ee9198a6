/*
 * Exposes an owner GameObject, its prefab names grouped by dependency type, a waiting flag and a
 * settable delegate that receives the dependencies object.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void OnDependenciesLoaded(IPrefabDependencies dependencies);

public interface IPrefabDependencies
{
    GameObject GetOwner();

    bool IsWaiting();
    OnDependenciesLoaded OnDependenciesLoaded { get; set; }

    Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>> GetPrefabDependencies();
}
