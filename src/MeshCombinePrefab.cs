/*
 * Marks a prefab for mesh combining and provides static checks: whether an object may carry this
 * component, whether it may be destroyed after combining, and whether it should be combined.
 * HaveComponentOfType is the shared helper. It searches the object and, optionally, its child
 * hierarchy depth-first.
 */
using UnityEngine;


[AddComponentMenu("PrefabInfos/MeshCombinePrefab")]
public class MeshCombinePrefab : MonoBehaviour
{
	
	public enum MeshcombineType {None, ByLoadUnit, Global, ByLoadUnit3x3};
	
	public bool DestroyGameObjectAfterCombine = false;

	public MeshcombineType CombineType = MeshcombineType.ByLoadUnit;

	public static bool CanAddMeshCombineComponent(GameObject gobj)
	{

		bool ret = true;
		// A multiple-blocks component anywhere in the hierarchy allows the component, whatever
		// else is present.
		if (HaveComponentOfType(gobj, typeof(PrefabMultipleBlocksInfo), true))
		{
			return true;
		}

		if (HaveComponentOfType(gobj, typeof(Animation), true))
		{
			return false;
		}

		if (!HaveComponentOfType(gobj, typeof(MeshFilter), true))
		{
			return false;
		}

		// Only scripts on the root object are checked here, not on its children. Any script other
		// than the five listed types rules it out.
		Component []componentsArray = gobj.GetComponents(typeof(MonoBehaviour));
		foreach (Component comp in componentsArray)
		{
			if ((comp.GetType() != typeof(ObjectSizeInfo)) &&
			    (comp.GetType() != typeof(ServerObjectSizeInfo)) &&
			    (comp.GetType() != typeof(PrefabLevelEditorInfo)) &&
			    (comp.GetType() != typeof(MeshCombinePrefab)) &&
			    (comp.GetType() != typeof(PrefabMultipleBlocksInfo)))				
			{
				ret = false;
			}
		}
		return ret;
	}

	public static bool CanSetDestroyGameObjectAfterCombineToTrue(GameObject gobj)
	{

		bool haveComponentMultipleBlocks = HaveComponentOfType(gobj, typeof(PrefabMultipleBlocksInfo), true);
		if (haveComponentMultipleBlocks)
		{
			return true;
		}

		// Without multiple blocks, destruction is allowed only when no collider exists anywhere in
		// the hierarchy.
		bool haveCollider = HaveComponentOfType(gobj, typeof(Collider),true);
		return !haveCollider;
	}

	public static bool DoMeshCombineObject(GameObject gobj)
	{
		// Unlike the other checks, this one looks only at the root object, never its children.
		Animation animation = gobj.GetComponent<Animation>();
		if (animation != null)
		{
			return false;
		}

		MeshCombinePrefab mcp= gobj.GetComponent<MeshCombinePrefab>();
		if (mcp != null)
		{
			// A component set to None disables combining just as a missing component does.
			if (mcp.CombineType != MeshCombinePrefab.MeshcombineType.None)
			{
				return true;
			}
		}
		return false;
	}

	public static bool HaveComponentOfType(GameObject gobj, System.Type tt, bool checkChildren)
	{
		Component []componentsArray = gobj.GetComponents(tt);
		if (componentsArray.Length>0)
		{
			return true;
		}
		if (checkChildren)
		{
			foreach (Transform child in gobj.transform)
			{
				if (HaveComponentOfType(child.gameObject, tt, checkChildren))
				{
					return true;
				}
			}
		}
		return false;
	}
}
