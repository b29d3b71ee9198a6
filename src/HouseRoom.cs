/*
 * Builds a box-shaped room under this object when it starts. Floor, wall and ceiling prefabs are
 * instantiated, parented to this transform, stretched from their mesh bounds toward RoomSize, and
 * given box colliders. Start runs InstallFloor, InstallWalls, then InstallCeiling, and none of
 * them reads another's result. The room origin is this transform's position at floor level: walls
 * sit half a room width or depth out from it, and the ceiling sits RoomSize.y above it. Each
 * piece's mesh bounds are logged as it is built.
 */
using UnityEngine;

public class HouseRoom : MonoBehaviour {
	public GameObject RoomFloor;
	public GameObject RoomCeiling;
	/// <summary>
	/// Indexed in WallTypes order: element 0 becomes the left wall, 1 the back, 2 the right and 3
	/// the front. At most four entries fit, since each created wall is stored in the four-slot
	/// _walls array.
	/// </summary>
	public GameObject[] RoomWalls;

	/// <summary>
	/// Target room extent in local units, with x as width, y as height and z as depth. Every scale
	/// factor below divides one of these by a mesh bound, so a mesh with a zero bound on that axis
	/// yields an infinite scale.
	/// </summary>
	public Vector3 RoomSize = new Vector3(5f,5f,5f);
	private enum WallTypes
	{
		Wall_Left,
		Wall_Back,
		Wall_Right,
		Wall_Front,

		/// <summary>
		/// Count sentinel equal to 4, not a wall; no case in InstallWalls matches it.
		/// </summary>
		Walls_Total
	};

	private GameObject _floor;
	private GameObject _ceiling;
	/// <summary>
	/// Filled by InstallWalls at the same index as RoomWalls.
	/// </summary>
	private GameObject[] _walls=new GameObject[4];


	
	// Cube size e.g. how big is each cube in the grid
   	public Vector3 gridSize = new Vector3(5f,3f,4f);
	/// <summary>
	/// Thickness given to every collider on its thin axis, and to the left and right wall scale on
	/// x.
	/// </summary>
	const float BOX_COLLIDER_DEFAULT_DEPTH = 0.1f;
	
	const int DEFAULT_GRID_SIZE_X=5;
	const int DEFAULT_GRID_SIZE_Y=3;
	const int DEFAULT_GRID_SIZE_Z=4;
	
	const int DEFAULT_CUBE_SIZE_X=3;
	const int DEFAULT_CUBE_SIZE_Y=3;
	const int DEFAULT_CUBE_SIZE_Z=3;
	
	const float DEFAULT_CURSOR_SIZE_WIDTH=3.0f;
	const float DEFAULT_CURSOR_SIZE_HEIGHT=3.0f;
	const float DEFAULT_CURSOR_SIZE_DEPTH=BOX_COLLIDER_DEFAULT_DEPTH;
	
	// which cube we are at in the grid
	Vector3 cubeSelected = new Vector3(0, 0, 0);
	
	// The actual size of the cube in pixels
	public Vector3 cubeSize = new Vector3(3f, 3f, 3f);
	
	public Vector3 cursorOffset = new Vector3(1.5f,1.5f,0f);
	public Vector3 cursorSize = new Vector3(3f, 3f, DEFAULT_CURSOR_SIZE_DEPTH);	
	
	void Start()
	{
		InstallFloor();
		InstallWalls();
		InstallCeiling();

	}
	
	private void InstallFloor()
	{
		_floor = (GameObject) Instantiate(this.RoomFloor, this.transform.position, Quaternion.identity);
		if (_floor == null) return;
		Mesh floorMesh = _floor.GetComponent<MeshFilter>().mesh;
		Bounds floorBounds = floorMesh.bounds;
		Debug.Log (" Floor bounds x " + floorBounds.size.x + " bounds y " + floorBounds.size.y + " bounds z " + floorBounds.size.z);
		Vector3 roomSize = this.RoomSize;
		
		// The collider spans the room in x and z, with the thin 0.1 depth in y; its size is
		// expressed in the floor's local space.
		_floor.AddComponent<BoxCollider>();
		BoxCollider boxCollider = _floor.GetComponent<BoxCollider>();
		Vector3 boxColliderSize = boxCollider.size;
		boxColliderSize.x = roomSize.x;
		boxColliderSize.y = BOX_COLLIDER_DEFAULT_DEPTH;
		boxColliderSize.z = roomSize.z;
		boxCollider.size = boxColliderSize;
		
		// Only x and z are stretched and the mesh keeps its own height; for example, RoomSize.x 5
		// over a mesh 10 units wide gives a scale x of 0.5.
		Vector3 roomScale = Vector3.one;
		roomScale.x = roomSize.x/floorBounds.size.x;
		roomScale.z = roomSize.z/floorBounds.size.z;
		
		// Reparenting comes before the local values so that position, rotation and scale are
		// relative to the room transform, which puts the floor's pivot at the room origin.
		_floor.transform.parent = this.transform;
		_floor.transform.localPosition = Vector3.zero;
		_floor.transform.localRotation = Quaternion.identity;
		_floor.transform.localScale = roomScale;
	}

		
	private void InstallCeiling()
	{
		this._ceiling = (GameObject) Instantiate(this.RoomCeiling, this.transform.position, Quaternion.identity);
		if (_ceiling == null) return;
		Mesh ceilingMesh = _ceiling.GetComponent<MeshFilter>().mesh;
		Bounds ceilingBounds = ceilingMesh.bounds;
		Debug.Log (" Ceiling bounds x " + ceilingBounds.size.x + " bounds y " + ceilingBounds.size.y + " bounds z " + ceilingBounds.size.z);
		Debug.Log (" Ceiling bounds center x " + ceilingBounds.center.x + " bounds y " + ceilingBounds.center.y + " bounds z " + ceilingBounds.center.z);
		Vector3 roomSize = this.RoomSize;
		Vector3 ceilingPosition = Vector3.zero;
			
		_ceiling.AddComponent<BoxCollider>();
		BoxCollider boxCollider = this._ceiling.GetComponent<BoxCollider>();
		Vector3 boxColliderSize = boxCollider.size;
		boxColliderSize.x = roomSize.x;
		boxColliderSize.y = BOX_COLLIDER_DEFAULT_DEPTH;
		boxColliderSize.z = roomSize.z;
		boxCollider.size = boxColliderSize;
		
		Vector3 roomScale = Vector3.one;
		roomScale.x = roomSize.x/ceilingBounds.size.x;
		roomScale.z = roomSize.z/ceilingBounds.size.z;
		
		// Cancels an off-centre mesh along x: a bounds centre x of 2 with a scale of 0.5 shifts
		// the ceiling by -1, so the scaled mesh is centred on the room's x origin.
		ceilingPosition.x -= ceilingBounds.center.x*roomScale.x;
		// Raises the ceiling to the room height above the floor origin.
		ceilingPosition.y += roomSize.y;
		
		_ceiling.transform.parent = this.transform;
		_ceiling.transform.localPosition = ceilingPosition;
		_ceiling.transform.localRotation = Quaternion.identity;
		_ceiling.transform.localScale = roomScale;
	}
	

	/// <summary>
	/// Creates one wall per RoomWalls entry; the loop index chooses the placement case, so array
	/// order decides which side each prefab becomes.
	/// </summary>
	private void InstallWalls()
	{
		Vector3 roomSize = this.RoomSize;
		for (int i=0;i<this.RoomWalls.Length;i++)
		{
			GameObject _newWall = (GameObject) Instantiate(this.RoomWalls[i], this.transform.position, Quaternion.identity);
			Mesh wallMesh = _newWall.GetComponent<MeshFilter>().mesh;
			Bounds wallBounds = wallMesh.bounds;
			Debug.Log (" Wall " + i + " bounds x " + wallBounds.size.x + " bounds y " + wallBounds.size.y + " bounds z " + wallBounds.size.z);
			if (_newWall != null)
			{
				_newWall.AddComponent<BoxCollider>();
				BoxCollider boxCollider = _newWall.GetComponent<BoxCollider>();
				Vector3 boxColliderSize = boxCollider.size;
				Vector3 wallScale = Vector3.one;
				Vector3 wallPosition = Vector3.zero;
				Quaternion wallRotation = Quaternion.identity;
	
				_newWall.transform.parent = this.transform;
				_newWall.transform.localPosition = Vector3.zero;
				_newWall.transform.localRotation = Quaternion.identity;
				
				// The left and right cases thin the wall to 0.1 on x, scale its height by
				// RoomSize.y over the mesh height and its length by RoomSize.z over the mesh
				// depth, then place it half the room width out and half the room height up; for
				// example, RoomSize.y 5 over a mesh 2 tall gives a y scale of 2.5 at a local y of
				// 2.5.
				switch (i)
				{
				case (int)WallTypes.Wall_Left:
					boxColliderSize.x = BOX_COLLIDER_DEFAULT_DEPTH;
					wallScale.x=BOX_COLLIDER_DEFAULT_DEPTH;
					// The collider takes the mesh-space size; the scale beside it stretches
					// both to the room.
					boxColliderSize.y = wallBounds.size.y;
					wallScale.y = roomSize.y/wallBounds.size.y;
					boxColliderSize.z = wallBounds.size.z;	
					wallScale.z = roomSize.z/wallBounds.size.z;
					wallPosition.y+=roomSize.y/2.0f;
					wallPosition.x-=roomSize.x/2.0f;
					// Turned 180 degrees about y, while the right wall keeps the identity
					// rotation.
					wallRotation = Quaternion.Euler(0f,180f,0f);
					break;
				// The back wall sits at +RoomSize.z/2, raised by half the room height, and is
				// turned -90 degrees about y.
				case (int) WallTypes.Wall_Back:
					boxColliderSize.z = BOX_COLLIDER_DEFAULT_DEPTH;
					wallScale.z=BOX_COLLIDER_DEFAULT_DEPTH;
					boxColliderSize.x = roomSize.x/wallBounds.size.z;
					wallScale.z = roomSize.x/wallBounds.size.z;
					boxColliderSize.y = wallBounds.size.y;	
					wallScale.y = roomSize.y/wallBounds.size.y;
					wallPosition.z+=roomSize.z/2.0f;
					wallPosition.y+=roomSize.y/2f;
					Debug.Log (" Wall_Back " + i + " roomSize.z " + roomSize.z + " bounds.size.z " + wallBounds.size.z + " z " + 
					wallPosition.z);
					wallRotation = Quaternion.Euler(0f,-90f,0f);

					break;
				case (int) WallTypes.Wall_Right:
					boxColliderSize.x = BOX_COLLIDER_DEFAULT_DEPTH;
					wallScale.x=BOX_COLLIDER_DEFAULT_DEPTH;
					boxColliderSize.y = wallBounds.size.y;
					wallScale.y = roomSize.y/wallBounds.size.y;
					boxColliderSize.z = wallBounds.size.z;	
					wallScale.z = roomSize.z/wallBounds.size.z;
					wallPosition.y+=roomSize.y/2.0f;
					wallPosition.x+=roomSize.x/2.0f;
			
					break;
				// The front wall gets only a collider sized to the full room face and a position
				// at -RoomSize.z/2; its scale and rotation stay at identity.
				case (int) WallTypes.Wall_Front:
					boxColliderSize.z = BOX_COLLIDER_DEFAULT_DEPTH;
					boxColliderSize.y = roomSize.y;
					boxColliderSize.x = roomSize.x;
					wallPosition.z-=roomSize.z/2.0f;

					break;
				}
				
				// Applied after the switch, so the case values replace the zeroed local transform
				// set just above.
				_newWall.transform.localScale = wallScale;
				_newWall.transform.localPosition = wallPosition;
				_newWall.transform.localRotation = wallRotation;
				boxCollider.size = boxColliderSize;
			}
			_walls[i] = _newWall; // may be null
		}
	}
	
}
