/*
 * Collects mesh instances grouped by material name so that meshes sharing a material can be merged
 * into one object. FromOneInstance fills a set from a single object's mesh filters. Add and the
 * two AddFor methods replicate another set's meshes at many placement matrices. OptimizeMesh then
 * builds child objects per material, splitting each list through
 * MeshInstance.SplitIntoMeshInstancesMaxVertices with a limit of 65000. Because materials are
 * keyed by name, two different materials with the same name share one entry, and the first one
 * stored is kept.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MeshesByMaterials 
{
  // Add any component derived from DataComponentAccessor in the following list if you want to copy it to the meshes created
  public static Type[] ComponentsToCopy = {typeof(AnimationTexture)};

	/// <summary>
	/// Holds the same keys as _materials. AddMaterial creates both entries together.
	/// </summary>
	private Dictionary<string /*Material.name*/,
		List<MeshInstance>> _meshListByMaterial;

	public Dictionary<string /*Material.name*/,
	  Material> _materials;

	public MeshesByMaterials()
	{
		_meshListByMaterial = new Dictionary<string, List<MeshInstance>>();
		_materials = new Dictionary<string, Material>();
	}

	public static MeshesByMaterials FromOneInstance(GameObject instance, bool disableRenderer)
	{
		MeshesByMaterials ret = new MeshesByMaterials();
	
		// Covers the root object's own mesh filter as well as its descendants'.
		MeshFilter []meshFilters = instance.GetComponentsInChildren<MeshFilter>();
		foreach (MeshFilter mf in meshFilters)
		{
			Renderer renderer = mf.renderer;
			Mesh mesh = mf.sharedMesh;
			// Filters are skipped when the renderer is missing or disabled or when there is no
			// shared mesh. With disableRenderer set, a second call on the same object therefore
			// finds nothing.
			if (renderer != null && 
			    renderer.enabled &&
			    mesh != null)  
			{
				Material []materials = renderer.sharedMaterials;
				for (int i = 0; i < materials.Length; i++)
				{
					if(materials[i]==null)
					{
						GameFlow.LogError("MeshesByMaterials FromOneInstance: Material " + i.ToString() + " is null! it will not be shown.", instance);
					}
					else
					{
						// One instance is created per material slot i, and the slot index selects
						// the submesh. The layer comes from the root object, not from the child
						// owning the filter.
						MeshInstance mi = new MeshInstance(mesh, i, mf.transform.localToWorldMatrix, instance.layer);
						ret.AddMeshWithMaterial(materials[i], mi);
					}
				}
				// The renderer is disabled even when some of its material slots were null and so
				// not collected.
				if (disableRenderer)
				{
					renderer.enabled = false;
				}
			}
		}
		return ret;
	}

    /// <summary>
    /// The MeshesByMaterials class must not be used after the material is destroyed.
	/// You are responsible for removing the references of this class or a variable with a destroyed material, because no
	/// exception will be generated.
    /// </summary>
    private void AddMaterial(Material material)
	{
        if (material == null)
        {
            GameFlow.LogError("MeshesByMaterial.AddMaterial() -> material is null! skipping.");
            return;
        }
		// If a different material with the same name arrives later, it is not stored, and its
		// meshes join the first material's list.
		string key = material.name;
		if (!_materials.ContainsKey(key))
		{
			_materials[key] = material;
			
		}
		if (!_meshListByMaterial.ContainsKey(key))
		{
			_meshListByMaterial[key] = new List<MeshInstance>();
			
		}
	}

    /// <summary>
    /// Caution: When MeshesByMaterials will send to GPU? if you destroy material ,then MeshesByMaterials will send a destoryed mesh.	
    /// </summary>
	public void AddMeshWithMaterial(Material material, MeshInstance meshInstance)
	{
        if (material == null)
        {
            GameFlow.LogError("MeshesByMaterial.AddMeshWithMaterial() -> material is null! skipping.");
            return;
        }
		AddMaterial(material);
		// AddMaterial has just guaranteed that this list exists.
		_meshListByMaterial[material.name].Add(meshInstance);
	}

    /// <summary>
    /// Caution: When MeshesByMaterials will send to GPU? if you destroy material ,then MeshesByMaterials will send a destoryed mesh.	
    /// </summary>
	public void AddMeshesWithMaterial(Material material, List<MeshInstance> meshInstances)
	{
        if (material == null)
        {
            GameFlow.LogError("MeshesByMaterial.AddMeshesWithMaterial() -> material is null! skipping.");
            return;
        }

		AddMaterial(material);
		_meshListByMaterial[material.name].AddRange(meshInstances);
	}
	
	public void Add(MeshesByMaterials meshesByMaterials, 
	                Matrix4x4 transform, 
	                Dictionary<string /*material.name gone without postfix*/, 
	                           List<DataComponentAccessor>> componentsByMaterial)
	{
		// The source's meshes are copied under the source's material-name keys, each rebuilt with
		// the placement matrix. Component lists are looked up by the same key, which matches
		// because GetComponentsToCopyByMaterial strips the instance suffix.
		foreach (KeyValuePair<string, Material> entry in meshesByMaterials._materials)
		{
			Material material = entry.Value;
			string keyMaterial = entry.Key;
			
			AddMaterial(material);
			List<DataComponentAccessor> componentList = null;
			if (componentsByMaterial != null && componentsByMaterial.ContainsKey(keyMaterial))
			{
				componentList = componentsByMaterial[keyMaterial];
			}
			foreach (MeshInstance mi in meshesByMaterials._meshListByMaterial[keyMaterial])
			{
				MeshInstance newMi = new MeshInstance(mi,
				                                      transform,
				                                      componentList,
				                                      mi.Layer);
				
				_meshListByMaterial[keyMaterial].Add(newMi);
			}
		}
	}

	public void Clear()
	{
		_meshListByMaterial.Clear();
		_materials.Clear();
	}

	public List<GameObject> OptimizeMesh(GameObject parentGO, 
	                                     bool generateTriangleStrips,
	                                     bool castShadows,
	                                     bool receiveShadows,
	                                     string prefixNameCombinedMeshGO)
	{
		List<GameObject> ret = new List<GameObject>();
		
		foreach (KeyValuePair<string, List<MeshInstance>> entry in _meshListByMaterial)
		{
			string materialName = entry.Key;
			// The array copy is what gets split into vertex-limited parts.
			MeshInstance[] meshInstanceArray = entry.Value.ToArray();
			
			List<MeshInstance[]> meshInstancesArrays = MeshInstance.SplitIntoMeshInstancesMaxVertices(meshInstanceArray, 65000);
			int numPart = 0;
			foreach (MeshInstance[] meshInstanceArraySplitted in meshInstancesArrays)
			{
				GameObject newMeshGO = new GameObject("Combined mesh");
				ret.Add(newMeshGO);
				newMeshGO.transform.parent = parentGO.transform;
				newMeshGO.transform.localScale = Vector3.one;
				newMeshGO.transform.localRotation = Quaternion.identity;
				newMeshGO.transform.localPosition = Vector3.zero;
				newMeshGO.AddComponent(typeof (MeshFilter));
				newMeshGO.AddComponent("MeshRenderer");
				if (_materials.ContainsKey(materialName))
				{
					newMeshGO.renderer.material = _materials[materialName];
				}
				newMeshGO.name = prefixNameCombinedMeshGO + "_" + materialName;
				// The part suffix appears only when a material needed splitting. For example,
				// prefix "Room" with material "Rock" split in two gives Room_Rock_part0 and
				// Room_Rock_part1; unsplit it is Room_Rock.
				if (meshInstancesArrays.Count > 1)
				{
					newMeshGO.name = newMeshGO.name + "_part" + numPart.ToString();
				}
				newMeshGO.renderer.castShadows = castShadows;
				newMeshGO.renderer.receiveShadows = receiveShadows;;
				// The layer and the copied components come from the first instance of each part
				// only.
				newMeshGO.layer = meshInstanceArraySplitted[0].Layer;
				MeshFilter meshFilter = newMeshGO.GetComponent<MeshFilter>();
				meshFilter.mesh = MeshInstance.Combine(meshInstanceArraySplitted, generateTriangleStrips);
				
				if (meshInstanceArraySplitted[0].HasComponents())
				{
					meshInstanceArraySplitted[0].CopyComponentsToGameObject(newMeshGO);
				}
				numPart++;
			}
		}
		
		return ret;
	}

	public void AddForListObjectPositions(SceneBuilderPrefabInstance prefabCurrentlyInstantiating, 
	                                      List<ObjectInfo> objs)
	{
		// The source's world-to-local matrix is applied before each placement's TRS, which moves
		// the meshes' captured world matrices back into the source's local space before placing
		// them.
		Matrix4x4 instanceTransformMatrix = prefabCurrentlyInstantiating.InstanceBundleMainAsset.transform.worldToLocalMatrix;
		PrefabInfo prefab = prefabCurrentlyInstantiating.Prefab;
		
		foreach (ObjectInfo oi in objs)
		{
			Quaternion rot;
			Vector3 translate = oi.PositionInstantiate;
			Vector3 scale = new Vector3(1,1,1);
			
			// Multiple-blocks prefabs keep unit scale. Stone and rock roots take the source's
			// rotation and shift z by -0.5, and other block prefabs turn 180 degrees around y. All
			// other prefabs use each object's own rotation and scale.
			if (prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
			{
				if (prefab.ObjectRootName.Contains("MQLEStone") ||
				    prefab.ObjectRootName.Contains("MQLERocks"))
				{
					rot = prefabCurrentlyInstantiating.InstanceBundleMainAsset.transform.rotation;
					translate.z -= 0.5f;
				}
				else
				{
					rot = Quaternion.Euler(new Vector3(0, 180, 0));
				}
			}
			else
			{
				rot = Quaternion.Euler(oi.Rotation);
				scale = oi.Scale;
			}

          
            Matrix4x4 transform = Matrix4x4.TRS(translate, rot, scale) * instanceTransformMatrix;

			Add(prefabCurrentlyInstantiating.InstanceBundleMeshesByMaterials,
			    transform, 
			    prefabCurrentlyInstantiating.ComponentsByMaterial);
		}
	}

	/// <summary>
	/// Same placement rules as AddForListObjectPositions, but the source is given explicitly and no
	/// components are attached.
	/// </summary>
	public void AddForListMultipleBlockPositions(GameObject sourceInstance, 
	                                             MeshesByMaterials sourceMeshesByMaterials, 
	                                             PrefabInfo prefab,
	                                             List<ObjectInfo> objs)
	{
		Matrix4x4 instanceTransformMatrix = sourceInstance.transform.worldToLocalMatrix;

		foreach (ObjectInfo oi in objs)
		{
			
			Quaternion rot;
			Vector3 translate = oi.PositionInstantiate;
			Vector3 scale = new Vector3(1, 1, 1);

			if(prefab.PrefabType == PrefabInfo.TypePrefab.MultipleBlocks)
            {
				if (prefab.ObjectRootName.Contains("MQLEStone") ||
				    prefab.ObjectRootName.Contains("MQLERocks"))
				{
					rot = sourceInstance.transform.rotation;
					translate.z -= 0.5f;
				}
				else
				{
					rot = Quaternion.Euler(new Vector3(0, 180, 0));
				}
			}
			else
			{
				rot = Quaternion.Euler(oi.Rotation);
				scale = oi.Scale;
			}

            Matrix4x4 transform = Matrix4x4.TRS(translate, rot, scale) * instanceTransformMatrix;

			Add(sourceMeshesByMaterials,
			    transform, 
			    null);
		}
	}

	/// <summary>
	/// Maps each renderer's first material name to the components, of the types in
	/// ComponentsToCopy, found on that renderer's object or under the source.
	/// </summary>
	public static Dictionary<string, List<DataComponentAccessor>> GetComponentsToCopyByMaterial(GameObject sourceInstance,
	                                                                                            PrefabInfo prefab)
	{
		Dictionary<string, List<DataComponentAccessor>> componentsByMaterial = new Dictionary<string, List<DataComponentAccessor>>();
		foreach (Type compType in ComponentsToCopy)
		{
			Component []comps  = sourceInstance.GetComponentsInChildren(compType);
			if (comps.Length > 0)
			{
				foreach (Component comp in comps)
				{
					// IsSubclassOf is false for the type itself, so an exact DataComponentAccessor
					// is skipped as well.
					if (!comp.GetType().IsSubclassOf(typeof (DataComponentAccessor)))
					{
						continue;
					}
					DataComponentAccessor dataComponentAccessor = (DataComponentAccessor) comp;
					
					// Renderer.materials returns per-renderer instances whose names end in "
					// (Instance)". Removing that suffix makes the keys match the shared material
					// names used by Add.
					if (dataComponentAccessor.gameObject.renderer.materials.Length > 0)
					{
						string materialName = dataComponentAccessor.gameObject.renderer.materials[0].name;
						materialName = materialName.Replace(" (Instance)", string.Empty);
						List<DataComponentAccessor> alreadyHave;
						if (!componentsByMaterial.TryGetValue(materialName, out alreadyHave))
						{
							alreadyHave = new List<DataComponentAccessor>();
							componentsByMaterial[materialName] = alreadyHave;
						}
						alreadyHave.Add(dataComponentAccessor);
					}
				}
			}
		}
		return componentsByMaterial;
	}
}
