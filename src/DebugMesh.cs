#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

using System.Collections.Generic;

public class DebugMesh : MonoBehaviour
{
	public float NormalScaling = 1.0f;
	public bool ShowNormals;
	public bool ShowBounds = true;

	public bool ListUV;

	public int MaxDraw = 500;

	public List<int> SubMeshesToDebug;

	/// <summary>
	/// Only draws for submesh indices in SubMeshesToDebug that have a matching shared material, and
	/// stops after MaxDraw indices per submesh.
	/// </summary>
	void OnDrawGizmosSelected()
	{

		// Runs when the absolute scaling exceeds 1.01, and writes scaled normals back into the
		// shared mesh asset.
		if ( Mathf.Abs( NormalScaling) - 1.0f >.01f)
		{
			MeshRenderer mr = gameObject.GetComponentInChildren<MeshRenderer>();
			MeshFilter mf = gameObject.GetComponentInChildren<MeshFilter>();

			Mesh m = mf.sharedMesh;
			Vector3[]ov = m.normals;
			Vector3[]nm = m.normals;

			foreach (var submesh in SubMeshesToDebug)
			{
				if (mr.sharedMaterials.Length>submesh)
				{
					int[]tris = m.GetTriangles(submesh);

					for (int i=0; i<tris.Length&&i<MaxDraw;i++) 
					{
						{
							Vector3 norm = ov[tris[i]];
							norm = norm.normalized*NormalScaling;
							nm[tris[i]] = norm;
						}
					}
				}
			}
			m.normals = nm;
		}
		if (ShowBounds)
		{
			MeshRenderer mr = gameObject.GetComponentInChildren<MeshRenderer>();
			// The sphere radius is the extents length, so it encloses the whole bounding box.
			Vector3 c= mr.bounds.center;
			float r = mr.bounds.extents.magnitude;
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(c, r);
		}
	
		if (ShowNormals) 
		{
			MeshRenderer mr = gameObject.GetComponentInChildren<MeshRenderer>();
			MeshFilter mf = gameObject.GetComponentInChildren<MeshFilter>();

			Mesh m = mf.sharedMesh;

			foreach (var submesh in SubMeshesToDebug) 
			{
				if (mr.sharedMaterials.Length>submesh)
				{
					int[]tris = m.GetTriangles(submesh);
					Vector3[]v = m.vertices;
					Vector3[]norm = m.normals;

					for (int i=0; i<tris.Length&&i<MaxDraw;i++) 
					{
						Vector3 v1 = v[tris[i]];
						Vector3 n1 = norm[tris[i]];
						// Vertex and normal are moved to world space; the normal is normalized
						// again because the matrix may scale it.
						v1 = gameObject.transform.localToWorldMatrix.MultiplyPoint(v1);
						n1 = gameObject.transform.localToWorldMatrix.MultiplyVector(n1);
						n1 = n1.normalized;
						Gizmos.color = new Color(1,1,0);
						Gizmos.DrawLine(v1, v1 + n1);
					}
				}
			}
		}
	}


}
