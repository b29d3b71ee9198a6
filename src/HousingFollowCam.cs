/*
 * Drives the housing camera as a singleton set in Awake. Each frame it follows the Monkey object
 * in play mode, or in hybrid mode with nothing selected, and otherwise eases back toward its
 * starting view. ChangeCamera switches between this camera and the game's follow camera according
 * to HousingManager's mode. MoveCamera, PanCamera and ZoomCamera apply per-call steps sent by the
 * input controller. CastRay turns a top-left-origin screen point into a physics hit. Start needs
 * HousingManager.Instance and a Camera component on this object.
 */
using UnityEngine;


public class HousingFollowCam : MonoBehaviour {
	public static HousingFollowCam Instance;
	
	public Vector3 InitialCameraPosition;

	static float X_POS_OFFSET = 3.42f;
	static float GAMEOVER_Y_POS = 1f;
    static float GAMEOVER_X_POS_OFFSET = 2f;

	static int INITIAL_FIELD_OF_VIEW = 57;
	static int GAMEOVER_FIELD_OF_VIEW = 17;
	static int FIELD_OF_VIEW_WHILE_FLYING = 83;
	
	const float ZOOM_RATE = 0.25f;
	const float PAN_RATE = 0.5f;
	const float MOVE_RATE = 0.125f;
	
	private FollowCam _followCam;
	private Camera _housingFollowCam;
	/// <summary>
	/// Working target position: z is kept from InitialCameraPosition, while Update rewrites x and
	/// y.
	/// </summary>
	private Vector3 _followCamPosition;
	private bool _offsetOnX;

	void Awake () {
		Instance = this;
	}
	
	// Use this for initialization
	void Start () {
		// Must be fetched before ResetCameraPosition, which writes through it.
		_housingFollowCam = this.GetComponent<Camera>();
		ResetCameraPosition();
		_followCamPosition = InitialCameraPosition;
		ChangeCamera(HousingManager.Instance.HousingMode);	
	}
	
	// Update is called once per frame
	void Update () {

		GameObject  Monkey = HousingManager.Instance.Monkey;



		if(ShouldCameraFollowMonkey ()) {
			_followCamPosition.y = Monkey.transform.position.y;
			// Widens the view by one degree per frame up to 83, so the speed of the change depends
			// on frame rate.
			if(_housingFollowCam.fieldOfView < FIELD_OF_VIEW_WHILE_FLYING) {
				_housingFollowCam.fieldOfView += 1;
			}
			
			// Keeps the camera 3.42 units along x from the monkey.
			_followCamPosition.x = Monkey.transform.position.x + X_POS_OFFSET;
			this.transform.position = _followCamPosition;
		}
		else
		{
			int fieldOfView = INITIAL_FIELD_OF_VIEW;

			_followCamPosition.y = InitialCameraPosition.y;
			_offsetOnX = true;
			// Narrows back by one degree per frame, and the position is written only while
			// narrowing, so once the view reaches 57 the camera stays wherever MoveCamera left it.
			if(_housingFollowCam.fieldOfView > fieldOfView) {
				_housingFollowCam.fieldOfView -= 1;
				this.transform.position = _followCamPosition;
			}
		}
	}
	
	public bool CastRay(Vector3 mousePos, out RaycastHit hitinfo)
	{
		bool hit=false;
		// Flips y because ScreenPointToRay expects a bottom-left origin; on a screen 600 high, a y
		// of 100 becomes 500.
		mousePos.y = Screen.height - mousePos.y;
		RaycastHit hitinfo0=new RaycastHit();
		hit=Physics.Raycast(_housingFollowCam.ScreenPointToRay(mousePos),out hitinfo0);
		if (hit)
		{
			Debug.Log ("HITINFO1 " + hitinfo0.transform.gameObject.name);
		}
		// hitinfo is assigned even on a miss, in which case it holds a default hit.
		hitinfo=hitinfo0;
		
		return hit;
	}
	
	// Changes where you're viewing from - 3rd person for play/normal FollowCam or 
	// from the HousingFollowCam
	public void ChangeCamera(HousingManager.HousingEditModes mode)
	{
		// Does nothing until the camera manager and its follow camera both exist.
		if ((GameFlow.CameraManager == null) || (GameFlow.CameraManager.GetFollowCam() == null)) return;
		if (HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Play)
		{
			_followCam = GameFlow.CameraManager.GetFollowCam();
			_followCam.gameObject.active = true;
			if (_housingFollowCam != null)
			{
				_housingFollowCam.gameObject.active = false;
			}
		}
		else if (HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Hybrid)
		{
			_followCam = GameFlow.CameraManager.GetFollowCam();
			HousingManager.Instance.FollowCam = _followCam.camera;
			_followCam.gameObject.active = true;
			_housingFollowCam.gameObject.active = false;
		}
		else if (HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Edit)
		{
			// Edit mode moves the player to the housing camera's x and activates this camera
			// without deactivating the follow camera.
			Vector3 moveMe=GameFlow.Player.transform.position;
			moveMe.x = _housingFollowCam.transform.position.x;
			GameFlow.Player.transform.position=moveMe;
			_housingFollowCam.gameObject.active = true;
			
		}
		else
		{
			// Reached for Mode_Camera and Mode_Object; _followCam is fetched here as well, since no
			// play or hybrid switch may have run before.
			_followCam = GameFlow.CameraManager.GetFollowCam();
			_followCam.gameObject.active = false;
			_housingFollowCam.gameObject.active = true;
		}
	}
	
	public void MoveCamera(Vector3 move)
	{
		Vector3 forward = _housingFollowCam.transform.forward;
		// Forward rotated 90 degrees about world up, with y dropped: forward (0,0,1) gives right
		// (1,0,0), and its length shrinks as the camera tilts up or down.
		Vector3 right = new Vector3(forward.z, 0, -forward.x);
		Vector3 up = new Vector3(0, 1, 0);
		// move.z goes along the camera's view, move.x sideways and move.y straight up, scaled by
		// 0.125 per call; callers invoke this every frame a key is held.
		Vector3 direction = forward*move.z+right*move.x+up*move.y;
		Vector3 pos = _housingFollowCam.transform.position;
		pos += direction*MOVE_RATE;
		_housingFollowCam.transform.position = pos;
	}
	
	public void PanCamera(Vector3 move)
	{
		Quaternion rot = _housingFollowCam.transform.localRotation;
		Vector3 euler = rot.eulerAngles;
		// Adds half a degree per unit to each Euler angle, so move.y turns the camera about y and
		// move.x tilts it about x.
		euler += move*PAN_RATE;
		rot.eulerAngles = euler;
		_housingFollowCam.transform.localRotation = rot;
	}
	
	public void ZoomCamera(Vector3 move)
	{
		float fov = _housingFollowCam.fieldOfView;
		// Only move.x is read, and each unit changes the field of view by 0.25 degrees.
		fov += move.x*ZOOM_RATE;
		_housingFollowCam.fieldOfView = fov;
	}
	
	public void ResetCameraPosition()
	{
		Debug.Log ("HOUSINGFOLLOWCAMSCRIPT " + InitialCameraPosition.x 
		    + " " + InitialCameraPosition.y
			+ " " + InitialCameraPosition.z);
		_housingFollowCam.fieldOfView = INITIAL_FIELD_OF_VIEW;
		_housingFollowCam.transform.position = InitialCameraPosition;
	}

	bool ShouldCameraFollowMonkey()
	{
		// following cam should focus on Monkey if play mode is on.
		if(HousingManager.Instance != null && HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Play)
		{
			return true;
		}

		if(HousingManager.Instance != null && HousingManager.Instance.SelectedItem == null &&  
		   HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Hybrid)
		{
			return true;
		}

		return false;
	}
}
