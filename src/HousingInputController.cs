/*
 * Turns keyboard and mouse state into housing actions each frame. Update does nothing while a text
 * field has focus. Otherwise it routes input by HousingManager's mode: camera mode handles room
 * keys and camera motion, edit and hybrid modes handle room keys plus item and cursor control,
 * object mode handles item and cursor control, and play mode gets only the shared keys. The shared
 * keys are checked in every mode: the bracket and minus keys select room faces, and C, P and E
 * switch to camera, play or edit mode. All actions go through the HousingManager and
 * HousingFollowCam singletons.
 */
using UnityEngine;

public class HousingInputController : MonoBehaviour
{
	[SerializeField]
	float _properXVelocity = 1.3f;
	bool debounce;

	const float DEBOUNCE_TIME = 0.25f;
	float debounceTimer = DEBOUNCE_TIME;

	void Update ()
	{
		if(HousingManager.Instance != null && CanUseArrowKeys())
		{
			switch (HousingManager.Instance.HousingMode)
			{
			case HousingManager.HousingEditModes.Mode_Camera:
				HandleRoomSelection();
				HandleCameraModeInput();
				break;
			case HousingManager.HousingEditModes.Mode_Edit:
			case HousingManager.HousingEditModes.Mode_Hybrid:
				HandleRoomSelection();
				HandleEditModeInput();
				break;
			case HousingManager.HousingEditModes.Mode_Object:
				HandleEditModeInput();
				break;
			case HousingManager.HousingEditModes.Mode_Play:
				break;
			default:
				break;
			}
			
			if (Input.GetKeyDown (KeyCode.LeftBracket))
			{
				HousingManager.Instance.SelectRoomComponent(null, (int)HousingManager.CubeFaceDirection.Left);
				if (Input.GetKey(KeyCode.LeftShift))
					HousingManager.Instance.SelectRoomComponent(null, (int)HousingManager.CubeFaceDirection.Lower_Left);
				else // default
					HousingManager.Instance.SelectRoomComponent(null, (int)HousingManager.CubeFaceDirection.Left);
			}
			if (Input.GetKeyDown (KeyCode.RightBracket))
			{
				HousingManager.Instance.SelectRoomComponent(null, (int)HousingManager.CubeFaceDirection.Back);
				if (Input.GetKey(KeyCode.RightShift))
					HousingManager.Instance.SelectRoomComponent(null, (int)HousingManager.CubeFaceDirection.Rear_Lower_Right);
				else // default
					HousingManager.Instance.SelectRoomComponent(null, (int)HousingManager.CubeFaceDirection.Back);
			}
			// Control is checked after Shift, so holding both selects Bottom rather than
			// Lower_Right.
			if (Input.GetKeyDown (KeyCode.Minus))
			{
				int fd = (int)HousingManager.CubeFaceDirection.Front;
				if (Input.GetKey(KeyCode.RightShift)||Input.GetKey(KeyCode.LeftShift))
					fd = (int)HousingManager.CubeFaceDirection.Lower_Right;
				if (Input.GetKey(KeyCode.RightControl)||Input.GetKey(KeyCode.LeftControl))
					fd = (int)HousingManager.CubeFaceDirection.Bottom;
				HousingManager.Instance.SelectRoomComponent(null, fd);
			}
			if (Input.GetKeyDown(KeyCode.C))
			{
				HousingManager.Instance.SetHousingMode(HousingManager.HousingEditModes.Mode_Camera);
			}
			if (Input.GetKeyDown(KeyCode.P))
			{
				HousingManager.Instance.SetHousingMode(HousingManager.HousingEditModes.Mode_Play);
			}
			if (Input.GetKeyDown(KeyCode.E))
			{
				HousingManager.Instance.SetHousingMode(HousingManager.HousingEditModes.Mode_Edit);
			}
		}
	}

	/// <summary>
	/// Every key handled in Update is ignored while GameGlobals.FocusTextField is set, so typing
	/// into a field neither moves the cursor nor switches modes.
	/// </summary>
	bool CanUseArrowKeys()
	{
		return GameGlobals.FocusTextField == null;
	}

	void DebounceController()
	{
		float h = Input.GetAxis("Horizontal");
		float v = Input.GetAxis("Vertical");
		float d = Input.GetAxis("Depth");
		if (debounceTimer>0) debounceTimer-=Time.deltaTime;
		if (!debounce && debounceTimer<=0f)
		{
			debounce = true;
			debounceTimer = DEBOUNCE_TIME;
		}
		else
		{
			debounce = false;
		}
	}
	
	void HandleObjectModeInput()
	{
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			Vector3 move = new Vector3(1f,0f,0f);
			HousingManager.Instance.MoveCursor(move);
		}
		
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			Vector3 move = new Vector3(-1f,0f,0f);
			HousingManager.Instance.MoveCursor(move);
		}
		
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			Vector3 move = new Vector3(0f,0f,1f);
			HousingManager.Instance.MoveCursor(move);
		}
		
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			Vector3 move = new Vector3(0f,0f,-1f);
			HousingManager.Instance.MoveCursor(move);
		}
	}
	
	void HandleRoomSelection()
	{
		if (HousingManager.Instance.SelectedItem!=null) 
			return; // don't mess with the rooms if we have an item in hand

		// Keys 0 through 5 on the top row map to ChangeRoom(0) through ChangeRoom(5); this relies
		// on the Alpha key codes being consecutive.
		for (int i=0;i<6;i++)
		{
			if (Input.GetKeyDown((KeyCode) ((int) KeyCode.Alpha0+i)))
			{
				HousingManager.Instance.ChangeRoom(i);
			}
		}
	}

	public void OnLeftClickUp(bool clickInside)
	{
		Debug.Log("LEFTCLICKUP");
		// Only releases more than 100 pixels above the bottom edge place the item.
		if( Input.mousePosition.y > 100) //clicked somewhere out side inventory
		{
			HousingManager.Instance.PlaceItem();
		}	
	}

	void HandleItemSelection()
	{
		if(Input.GetMouseButtonUp(0))
		{
			// The held item is placed before the click position is checked, so a click in the
			// inventory strip both places and then selects.
			HousingManager.Instance.PlaceItem();
			Vector2 pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			// Calculate the ratio of our 800x600 UI to the actual screen width
			float invFactor = 800f/Screen.width;
			// if it's within the inventory area
			if (pos.y<75f)
			{
				float rPosX = invFactor*pos.x;
				
				// To get character width, take width of number (1024) and subtract two margins (40f)
				// then divide by number (11). For debugging purposes glyph width should be 64
				float iconSize = (Screen.width-64f)/11f;
				// On a 1600-wide screen invFactor is 0.5, so a click at x 400 maps to 200 UI units
				// and to slot (200 - 40) / 64 = 2.5, truncated to 2; clicks inside the 40-unit
				// margin also truncate to 0.
				int index = (int) ((rPosX-40f)/64f);
				HousingManager.Instance.SelectItemFromCustomInventory(null, index);
				return;
			}
		}

		// A right mouse press or the right arrow turns the item by 1, and the left arrow turns it
		// back by 1.
		if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.RightArrow))
		{
			HousingManager.Instance.RotateObject(1f);
		}
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			HousingManager.Instance.RotateObject(-1f);
		}
		if (Input.GetKeyDown(KeyCode.PageDown))
		{
			HousingManager.Instance.PlaceItem();
		}
		if (Input.GetKeyDown(KeyCode.PageUp))
		{
			HousingManager.Instance.PickupItem();
		}
		if (Input.GetKeyDown(KeyCode.Delete)||Input.GetKeyDown(KeyCode.Backspace))
		{
			HousingManager.Instance.RemoveSelectedItem();
		}
		
		// Keypad 0 to 7 select inventory slots 0 to 7, relying on consecutive key codes.
		for (int i=0;i<8;i++)
		{
			if (Input.GetKeyDown((KeyCode) ((int) KeyCode.Keypad0+i)))
			{
				HousingManager.Instance.SelectItemFromInventory(null, i);
			}
		}
		// The keypad plus and minus keys step to the next or the previous item.
		if (Input.GetKeyDown(KeyCode.KeypadPlus))
		{
			HousingManager.Instance.NextItem(1);
		}
		if (Input.GetKeyDown(KeyCode.KeypadMinus))
		{
			HousingManager.Instance.NextItem(-1);
		}
	}
	
	/// <summary>
	/// Item keys are handled first; in Mouse_Only selection mode the arrows do not also move the
	/// cursor.
	/// </summary>
	void HandleEditModeInput()
	{
		HandleItemSelection();
		if (HousingManager.Instance.CubeSelectionMode==HousingManager.CubeSelectionModes.Mouse_Only) return;
		
		Vector3 move = Vector3.zero;
		// With Shift held, the side arrows rotate by 45 degrees and return at once, which skips
		// cursor movement for that frame.
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			if (Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift))
			{
				HousingManager.Instance.RotateObject(45f);
				return;
			}
			move.x = 1f;
		}
		
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			if (Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift))
			{
				HousingManager.Instance.RotateObject(-45f);
				return;
			}
			move.x = -1f;
		}
		
		// Shift turns up and down into vertical cursor steps instead of depth steps.
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			if (Input.GetKey(KeyCode.RightShift)||Input.GetKey(KeyCode.LeftShift))
				move.y = 1f;
			else
				move.z = 1f;
		}
		
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			if (Input.GetKey(KeyCode.RightShift)||Input.GetKey(KeyCode.LeftShift))
				move.y = -1f;
			else
				move.z = -1f;
		}

		// Steps from all arrows are collected first, so MoveCursor is called at most once per
		// frame, and if Left and Right are both pressed, Left's -1 wins on x.
		if(move != Vector3.zero)
		{
			HousingManager.Instance.MoveCursor(move);
		}
	}
	
	/// <summary>
	/// Uses GetKey, so panning repeats every frame a key is held; the side arrows turn about y, and
	/// up and down tilt about x.
	/// </summary>
	void HandleCameraPan()
	{
		Vector3 move = Vector3.zero;
		if (Input.GetKey(KeyCode.RightArrow))
		{
			move.y = 1f;
		}
		
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			move.y = -1f;
		}
		
		if (Input.GetKey(KeyCode.UpArrow))
		{
			move.x = 1f;
		}
		
		if (Input.GetKey(KeyCode.DownArrow))
		{
			move.x = -1f;
		}
		HousingFollowCam.Instance.PanCamera(move);
	}
	
	/// <summary>
	/// The side arrows zoom, and up and down raise or lower the camera. move is shared, so holding
	/// Right with Up also passes x = 1 into MoveCamera and adds a sideways step.
	/// </summary>
	void HandleCameraZoom()
	{
		Vector3 move = Vector3.zero;
		if (Input.GetKey(KeyCode.RightArrow))
		{
			move.x = 1f;
			HousingFollowCam.Instance.ZoomCamera(move);
		}
		
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			move.x = -1f;
			HousingFollowCam.Instance.ZoomCamera(move);
		}
		
		if (Input.GetKey(KeyCode.UpArrow))
		{
			move.y = 1f;
			HousingFollowCam.Instance.MoveCamera(move);
		}
		
		if (Input.GetKey(KeyCode.DownArrow))
		{
			move.y = -1f;
			HousingFollowCam.Instance.MoveCamera(move);
		}

	}
	
	/// <summary>
	/// The side arrows strafe, and up and down move along the camera's view; MoveCamera is called
	/// every frame, even with a zero move.
	/// </summary>
	void HandleCameraMove()
	{
		Vector3 move = new Vector3(0f,0f,0f);
		if (Input.GetKey(KeyCode.RightArrow))
		{
			move.x = 1f;
		}
		
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			move.x = -1f;
		}
		
		if (Input.GetKey(KeyCode.UpArrow))
		{
			move.z = 1f;
		}
		
		if (Input.GetKey(KeyCode.DownArrow))
		{
			move.z = -1f;
		}
		
		HousingFollowCam.Instance.MoveCamera(move);
	}
	/// <summary>
	/// Control takes precedence over Shift; with neither held, the arrows move the camera.
	/// </summary>
	void HandleCameraModeInput()
	{
		if (Input.GetKey(KeyCode.LeftControl)||Input.GetKey(KeyCode.RightControl))
		{
			HandleCameraPan();
		}
		else if (Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift))
		{
			HandleCameraZoom();
		}
		else
		{
			HandleCameraMove();
		}
	}

	void PropelMonkeyForward()
	{   
		Vector3 velocityAdjust = HousingManager.Instance.Monkey.rigidbody.velocity;
		velocityAdjust.x+=_properXVelocity;
		HousingManager.Instance.Monkey.rigidbody.velocity = velocityAdjust;
	}

	void DampenMonkeyVelocity()
	{
		Vector3 velocityAdjust = HousingManager.Instance.Monkey.rigidbody.velocity;
		velocityAdjust.x-=_properXVelocity;
		HousingManager.Instance.Monkey.rigidbody.velocity = velocityAdjust;
	}
	
}
