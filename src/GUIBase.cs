/*
 * Base MonoBehaviour for rectangular GUI widgets. On each OnGUI pass it tests the mouse against
 * Rectangle and turns changes in hover and left-button state into OnEnter, OnExit, OnMouseDown and
 * OnMouseUp messages sent to its own GameObject. It then sets GUI.depth and calls the overridable
 * Draw. Rectangle anchors either at the top-left or mirrored from the bottom-right screen corner,
 * and mouse positions are mapped into a GUI space whose y is flipped around 600. Other objects are
 * notified through the MessageTarget list.
 */
using UnityEngine;

public class GUIBase : MonoBehaviour, IRectangular
{

	public enum RelativePosition
	{
		TopLeft,
		BottomRight
	};

	
	public        GUIStyle		_style;
	public 		  bool  		_useDefaultStyle=true;
	private       bool          clicked;
	private       bool          focus;	
	public        bool 			visible = true;
	public        Vector2       position = new Vector2(0, 0);
	public        Vector2       size = new Vector2(32,32);
	public		  int           depth;
	public        RelativePosition relativePosition;
	public		  int 			layoutOrder;
	public		  GameObject[] 	MessageTarget ;
	
	//screenSpaceRectangle with y coord taken from top instead of bottom
	public virtual Rect Rectangle
	{
		get 
		{
			if(relativePosition == RelativePosition.BottomRight)
			{
				
				// BottomRight measures from the opposite screen corner. On an 800x600 screen,
				// position (10,20) with size (32,32) gives x = 800-42 = 758 and y = 600-52 = 548.
				return new Rect(Screen.width - (position.x + size.x), Screen.height - (position.y + size.y), size.x, size.y);
			}
			else
			{
				return new Rect(position.x, position.y, size.x, size.y);
			}
			
		}
		// The setter copies x, y, width and height straight into position and size, without the
		// BottomRight mirroring that the getter applies.
		set
		{
			position.x = value.x;
			position.y = value.y;
			size.x 	   = value.width;
			size.y	   = value.height;
		}
	}
	
	
	public virtual Vector2 Position 
	{
		get {return new Vector2(position.x, position.y);}
		set {position.x = value.x;position.y = value.y;}
	}
	
	
	public Vector3 ScalingVector
	{
		// Uniform scale relative to a 600-pixel-tall reference: a 900-pixel-tall screen gives 1.5
		// on x and y, and z stays 1.
		get { return new Vector3(Screen.height/600.0f, Screen.height/600.0f, 1); }	
	}

	public virtual void SetDepth(int idepth)
	{
		depth = idepth;
	}

	public virtual int GetDepth()
	{
		return depth;
	}
	
	public virtual void SetVisible(bool vis)
	{
		visible = vis;
	}


	public virtual bool  IsVisible()
	{
		return visible;
	}


	public virtual void Draw()
	{
		GUI.Button(Rectangle,  "GUIBase");			
	}
	
	public void SendMessageToSelf(string msg)
	{
		gameObject.SendMessage(msg, gameObject, SendMessageOptions.DontRequireReceiver);
	}

	
	public void SendMessageToAllTargets(string msghandlername)
	{
		foreach (GameObject go in MessageTarget) {
			if(go != null)
			{
				go.SendMessage(msghandlername,gameObject,SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	public void SendMessageToAllTargets(string msghandlername, string msg)
	{

		foreach (GameObject go in MessageTarget) {
			if(go != null)
			{
				// The sender and msg travel together as one object[] argument, because SendMessage
				// passes a single parameter; the handler has to unpack the array.
				object []arguments = new object[]{gameObject,msg};
				go.SendMessage(msghandlername,arguments,SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	private void Start()
	{
		clicked = false;
		focus = false;
	}

	//Convert a point from screenSpace to guiSpace
	public Vector2 ScreenToGUI(Vector2 ScreenPoint)
	{
		Vector2 GUIPoint = GUIUtility.ScreenToGUIPoint(ScreenPoint);
		// y is reflected around 600, the same reference height that ScalingVector uses.
		GUIPoint.y = 600 - GUIPoint.y;
		
		return GUIPoint;
		
	}
	
	//Returns the mouse position in screenSpace Rectangle
	public Vector2 MousePos
	{
		get { return ScreenToGUI(Input.mousePosition); }
	}
	
	public Vector2 NormalizedMousePos
	{
		get { return GUIToNormalized(MousePos);}
	}	
	
	public Vector2 GUIToNormalized(Vector2 GUIPoint)
	{
		Rect my = Rectangle;
		// Maps a GUI point to 0..1 across this rectangle, with y inverted. For Rect
		// (100,200,50,40) and point (125,210): x = 25/50 = 0.5 and y = 1 - 10/40 = 0.75.
		return new Vector2((GUIPoint.x - my.x)/my.width, 1 - (GUIPoint.y - my.y)/my.height);	
	}

	public virtual void OnGUI()
	{
		if(IsVisible() == false)
		{
			return;
		}
		
		if(Rectangle.Contains(MousePos))
		{
			// focus and clicked keep the previous pass's state, so each message fires once per
			// change rather than on every pass. Holding the button inside sends OnMouseDown once,
			// and releasing inside sends OnMouseUp once.
			if(focus ==  false)
			{
				SendMessageToSelf("OnEnter") ;	
			}
			
			focus = true;
			
			if(Input.GetMouseButton(0))
			{
				if(clicked == false)
				{
					SendMessageToSelf("OnMouseDown");
				}
				clicked = true;
			}
			else
			{
				if(clicked)
				{
					SendMessageToSelf("OnMouseUp");
				}
				clicked = false;
			}
		}
		else
		{
			if(focus)
			{
				SendMessageToSelf("OnExit");
			}
			focus = false;
		}
		
		
		// Depth is set before Draw so that it applies to this widget's drawing.
		GUI.depth = depth;
		
		
		if(IsVisible())
		{
			Draw();
		}
		
		
	}
}
