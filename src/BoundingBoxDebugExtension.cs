/*
 * Draws the mesh's local bounding box in world space through a LineRenderer on a child object.
 * Start creates that child with room for 24 points and finds the MeshFilter. internalUpdate
 * recomputes the eight corners from the mesh bounds through this object's transform and writes
 * them as one connected strip. OnDestroy destroys the child object.
 */
using UnityEngine;

public class BoundingBoxDebugExtension : GameObjectDebugInfo.Extension
{
	// Cache the positions in world space
	Vector3 topFrontLeft;
	Vector3 topFrontRight;
	Vector3 topBackLeft;
	Vector3 topBackRight;
	Vector3 bottomFrontLeft;
	Vector3 bottomFrontRight;
	Vector3 bottomBackLeft; 
	Vector3 bottomBackRight;
	
	private MeshFilter meshFilter;
	private GameObject  goLineRenderer;
	private LineRenderer lineRenderer;

	public void Start()
	{
		base.Start();
		this.goLineRenderer = new GameObject("Bounding Box Rendered");
		this.lineRenderer = this.goLineRenderer.AddComponent<LineRenderer>();
		// This count has to match the indices written in internalUpdate, 0 to 23; a smaller count
		// would leave the later SetPosition calls with no point to set.
		this.lineRenderer.SetVertexCount(24);
		this.goLineRenderer.transform.parent = this.gameObject.transform;

		// References to our transform and mesh
		this.meshFilter = this.gameObject.GetComponent<MeshFilter>();
	}

	public void OnDestroy()
	{
		GameObject.Destroy(this.goLineRenderer);
	}

	protected override void internalUpdate()
	{
		// Bounds are in mesh-local space, with +x as right, +y as top and +z as front; each corner
		// is center plus extents with signed axes, so center (0,0,0) and extents (1,2,3) give
		// topBackLeft (-1,2,-3) before TransformPoint applies position, rotation and scale.
		Bounds bounds = this.meshFilter.mesh.bounds;
		this.topFrontRight = this.gameObject.transform.TransformPoint( bounds.center + bounds.extents );
		this.topFrontLeft = this.gameObject.transform.TransformPoint( bounds.center + Vector3.Scale( bounds.extents, new Vector3(-1, 1, 1) ) ) ;
		this.topBackRight = this.gameObject.transform.TransformPoint( bounds.center + Vector3.Scale( bounds.extents, new Vector3(1, 1, -1) ) );
		this.topBackLeft = this.gameObject.transform.TransformPoint( bounds.center + Vector3.Scale( bounds.extents, new Vector3(-1, 1, -1) ) );
		this.bottomFrontRight = this.gameObject.transform.TransformPoint( bounds.center + Vector3.Scale( bounds.extents, new Vector3(1, -1, 1) ) ) ;
		this.bottomFrontLeft = this.gameObject.transform.TransformPoint( bounds.center + Vector3.Scale( bounds.extents, new Vector3(-1, -1, 1) ) ) ;
		this.bottomBackRight = this.gameObject.transform.TransformPoint( bounds.center + Vector3.Scale( bounds.extents, new Vector3(1, -1, -1) ) );
		this.bottomBackLeft = this.gameObject.transform.TransformPoint( bounds.center + Vector3.Scale( bounds.extents, new Vector3(-1, -1, -1) ) );

		// Consecutive points join into segments, so this order alternates box edges with diagonals
		// across faces or through the box; the first pass covers the front and back faces and
		// returns to topFrontLeft.
		this.lineRenderer.SetPosition(0, this.topFrontLeft);
		this.lineRenderer.SetPosition(1, this.topFrontRight);
		this.lineRenderer.SetPosition(2, this.bottomFrontLeft);
		this.lineRenderer.SetPosition(3, this.bottomFrontRight);
		this.lineRenderer.SetPosition(4, this.topBackLeft);
		this.lineRenderer.SetPosition(5, this.topBackRight);
		this.lineRenderer.SetPosition(6, this.bottomBackLeft);
		this.lineRenderer.SetPosition(7, this.bottomBackRight);
		this.lineRenderer.SetPosition(8, this.topFrontLeft);

		// The second pass links front and back corners on the top and bottom faces, for example
		// topFrontLeft to topBackLeft.
		this.lineRenderer.SetPosition(9, this.topBackLeft);
		this.lineRenderer.SetPosition(10, this.topFrontRight);
		this.lineRenderer.SetPosition(11, this.topBackRight);
		this.lineRenderer.SetPosition(12, this.bottomFrontLeft);
		this.lineRenderer.SetPosition(13, this.bottomBackLeft);
		this.lineRenderer.SetPosition(14, this.bottomFrontRight);
		this.lineRenderer.SetPosition(15, this.bottomBackRight);
		this.lineRenderer.SetPosition(16, this.topFrontLeft);

		// The last pass adds the vertical edges, each one reached from the previous corner by a
		// diagonal.
		this.lineRenderer.SetPosition(17, this.bottomFrontLeft);
		this.lineRenderer.SetPosition(18, this.topFrontRight);
		this.lineRenderer.SetPosition(19, this.bottomFrontRight);
		this.lineRenderer.SetPosition(20, this.topBackLeft);

		this.lineRenderer.SetPosition(21, this.bottomBackLeft);
		this.lineRenderer.SetPosition(22, this.topBackRight);
		this.lineRenderer.SetPosition(23, this.bottomBackRight);
	}
}
