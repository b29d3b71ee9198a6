using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Merges the skinned meshes of body-part objects into the one skinned mesh of an avatar: geometry
// is appended, bones are matched by name to the avatar's skeleton, and the parts' materials are
// tinted with the avatar's fur, skin and hair colours.
public class SkinnedMeshCombiner : MonoBehaviour
{
	public class ColorParams
	{
		public Color fur = Color.white;
		public Color skin = Color.white;
		public Color hair = Color.white;
	}

	private List<GameObject> _items = new List<GameObject>();

	public void Init()
	{
		_items.Clear();
	}

	public void AddItemToList(GameObject item)
	{
		if (item != null)
		{
			_items.Add(item);
		}
	}

	// Works one part a frame. Without a target, the first skinned mesh of this object takes the
	// result, or a new one is added.
	public IEnumerator CombineMeshes(ColorParams colors, SkinnedMeshRenderer target = null)
	{
		if (target == null)
		{
			target = GetComponentInChildren<SkinnedMeshRenderer>();
		}
		if (target == null)
		{
			target = gameObject.AddComponent<SkinnedMeshRenderer>();
		}
		Dictionary<string, Transform> skeleton = new Dictionary<string, Transform>();
		foreach (Transform t in GetComponentsInChildren<Transform>())
		{
			if (!skeleton.ContainsKey(t.name))
			{
				skeleton.Add(t.name, t);
			}
		}
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> triangles = new List<int>();
		List<Transform> bones = new List<Transform>();
		List<Material> materials = new List<Material>();
		foreach (GameObject item in _items)
		{
			if (item == null)
			{
				continue;
			}
			foreach (SkinnedMeshRenderer part in item.GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				if (part == target || part.sharedMesh == null)
				{
					continue;
				}
				Mesh mesh = part.sharedMesh;
				int offset = vertices.Count;
				Vector3[] partVertices = mesh.vertices;
				vertices.AddRange(partVertices);
				Vector3[] partNormals = mesh.normals;
				normals.AddRange(partNormals.Length == partVertices.Length ? partNormals : new Vector3[partVertices.Length]);
				Vector2[] partUv = mesh.uv;
				uv.AddRange(partUv.Length == partVertices.Length ? partUv : new Vector2[partVertices.Length]);
				foreach (int index in mesh.triangles)
				{
					triangles.Add(index + offset);
				}
				foreach (Transform bone in part.bones)
				{
					Transform own;
					Transform mapped = bone != null && skeleton.TryGetValue(bone.name, out own) ? own : bone;
					if (!bones.Contains(mapped))
					{
						bones.Add(mapped);
					}
				}
				foreach (Material material in part.sharedMaterials)
				{
					if (material != null)
					{
						materials.Add(Tint(new Material(material), colors));
					}
				}
			}
			yield return null;
		}
		Mesh combined = new Mesh();
		combined.name = name + "_Combined";
		combined.vertices = vertices.ToArray();
		combined.normals = normals.ToArray();
		combined.uv = uv.ToArray();
		combined.triangles = triangles.ToArray();
		target.sharedMesh = combined;
		target.bones = bones.ToArray();
		target.sharedMaterials = materials.ToArray();
	}

	// A material named for fur, skin or hair takes that colour.
	private static Material Tint(Material material, ColorParams colors)
	{
		string materialName = material.name.ToLower();
		if (materialName.Contains("hair"))
		{
			material.color = colors.hair;
		}
		else if (materialName.Contains("skin"))
		{
			material.color = colors.skin;
		}
		else if (materialName.Contains("fur"))
		{
			material.color = colors.fur;
		}
		return material;
	}
}
