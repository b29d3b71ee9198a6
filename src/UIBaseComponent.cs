/*
 * Base behaviour for the GUI widgets. Each widget keeps a window rect, display and enable flags, a
 * tint color and the chain of UIContainer ancestors. Awake copies inspector values into runtime
 * state, and Start aligns the rect against the parent sizes. The first Update collects the
 * ancestors and rechecks display and UI enabling against them. After that, each displayed frame
 * advances the flash, scale and shake effects and any follow target. Hover detection maps the
 * mouse into the 800x600 space, offset by the summed ancestor positions, then sets the tooltip and
 * sends OnEnter or OnExit when the state changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIBaseComponent : UIBase, IFlashableObject, IScaleableObject, IShakeableObject
{
    public delegate void UIInteractionEventHandler(string InteractionType);
    
    // ---- Public Class ----
	public bool Display = true;
	public float InitialAlpha = 1.0f;
	public bool StartEnabledUI = true;
	public bool TriggerTooltipOnNotDisplay = false;
	public bool TriggerInspectorOnDisable = false;
    /// <summary>
    /// When set, Update re-sums the ancestor positions every frame, so the hit area moves along
    /// with parents that move. Otherwise the sum is taken only when the parent list is rebuilt.
    /// </summary>
    public bool AlwaysUpdateParentPos = false;
    /// <summary>
    /// UIBaseComponentSorter puts higher Depth first.
    /// </summary>
    public int Depth = 1;
    public bool TriggerTooltip = true;
    public UIBase.UIWindow RenderWindow;
    public bool CustomStyle = false;
    public GUIStyle Style = new GUIStyle();
    // Layout Properties
    public UIBase.LayoutOption LayoutOptions;
    /// <summary>
    /// SetLayoutOption fills the six slots in this order: min width, max width, min height, max
    /// height, expand width, expand height.
    /// </summary>
    public GUILayoutOption[] LayoutOptionSelection = new GUILayoutOption[6];

    [NonSerialized]
    public float OpenTimeStamp = 0.0f;
	
	public string MessageOnDragObject = string.Empty;
    public string MessageDataOnDragObject = string.Empty;
    public event UIInteractionEventHandler UIInteractionEvent;

	protected bool _display;
    /// <summary>
    /// UpdateUIParents fills this with every UIContainer ancestor, nearest first.
    /// </summary>
    protected List<UIBaseComponent> _uiParents = new List<UIBaseComponent>();
	protected float _scale;
	protected Color _color;
	protected Vector3 _scalingVector;
	protected bool _uiEnabled;
	/// <summary>
	/// This starts true, so until parents are checked only _uiEnabled decides whether the GUI is
	/// enabled.
	/// </summary>
	protected bool _uiParentEnabled = true;
	protected bool _mouseInsideUI;
	/// <summary>
	/// When true, hover uses a GUI-space hit test and also requires every parent to be hovered.
	/// UpdateUIParents sets it when an ancestor has a UIScrollViewContainer.
	/// </summary>
	protected bool _considerParentsOnMouseOver;
	protected Vector2 _parentedWindowPos = new Vector2();           // used when ToolTip is used, we need to show it relative to screen
	protected bool _triggerInspector;								// Automatically checked if this object will trigger the inspector
	
	private bool _init;
	/// <summary>
	/// Center, Right and Bottom alignment add this offset to a freshly computed position. Repeated
	/// ApplyWindowOptions calls therefore give the same result instead of adding up.
	/// </summary>
	private	Vector2	_initialPos;

	// The object to follow when it is moving and we need to update the widget
	private	GameObject _objectToFollow;
	private	Vector3	_objectToFollowWorldOffset = new Vector3();
	private	Vector2	_objectToFollowScreenOffset = new Vector2();
	/// <summary>
	/// float.MinValue in both axes means no lower clamp.
	/// </summary>
	private	Vector2	_objectToFollowMinimumPosition = new Vector2(float.MinValue, float.MinValue);
	
	// ---- Set / Get ----
    public List<UIBaseComponent> UIParents
    {
        get { return _uiParents; }
    }

    public bool MouseInsideUI
    {
        get { return _mouseInsideUI;}
    }

    public Vector2 ParentedWindowPos
    {
        get { return _parentedWindowPos;}
        set { _parentedWindowPos = value; }
    }

    public bool IsGUIEnabled() { return _uiEnabled && _uiParentEnabled; }
	/// <summary>
	/// The alpha is clamped, so 1.5 becomes 1 and -0.2 becomes 0.
	/// </summary>
	public virtual void SetAlpha(float alpha) { _color.a = Mathf.Clamp(alpha, 0.0f, 1.0f); }
	public float GetAlpha() { return _color.a; }
	public virtual void SetColor(Color color) { _color = color; }
	public Color GetColor() { return _color; }
	public virtual bool GetDisplay() { return _display; }

	public abstract void UpdateStyle(GUISkin skin);
	
	// Transition out to alpha 0, after a period of complete low visibility we turn off
	public void TransitionOutOver() { _display = false; }
	
	// Trigger inspector
	public bool IsTriggerInspector() { return _triggerInspector; }
	
    // ---- Basic Functions ----
    public void StopScaling()
	{
	    _scaleableObject.Stop();
    }
	public void SetConsiderParentsOnMouseOver(bool enable) { _considerParentsOnMouseOver = enable; }
	
	// Name of the current GUI visible ( Gameobject name )
	public void SetName(string newName) { name = newName; }
	
	public virtual void ChangeNormalBackground(Texture2D texture)
	{
		Style.normal.background = texture;
	}
	
	public virtual Texture2D GetNormalBackground()
	{
		return Style.normal.background;
	}

	public virtual void ChangeHoverBackground(Texture2D texture)
	{
		Style.hover.background = texture;
	}

	public virtual Texture2D GetHoverBackground()
	{
		return Style.hover.background;
	}

	/// <summary>
	/// This needs a UIInspectable, and the widget must be GUI-enabled or allow triggering while
	/// disabled. Every non-null parent must pass the same enabled test, and the first parent that
	/// fails ends the check.
	/// </summary>
	public bool IsTriggerInspectorAvailable()
	{
		bool triggerInspector = IsTriggerInspector() && (IsGUIEnabled() || TriggerInspectorOnDisable);
		
		if(triggerInspector)
		{
			foreach(UIBaseComponent parent in _uiParents)
			{
				if(parent != null && !parent.IsGUIEnabled() && !parent.TriggerInspectorOnDisable)
				{
					triggerInspector = false;
					break;
				}
			}
		}

		return triggerInspector;
	}
	
	// ---- Effects ----
    // ---- Flashable Object ----
    private FlashableObject _flashableObject = new FlashableObject();
    
    public void StopFlashing()
    {
        _flashableObject.Stop();
    }
    
    // ---- Scaleable Object ----
    private ScaleableObject _scaleableObject = new ScaleableObject();
    public void StartScaling(int cycleNeeded, float scaleA, float scaleB, float speed, ScaleableObject.ScaleFromLocation scaleFromLocation = ScaleableObject.ScaleFromLocation.Center, bool keepEndScale = false, bool smoothScaling = false)
    {
        // This widget is passed in as the object the effect acts on.
        _scaleableObject.Start(cycleNeeded, scaleA, scaleB, speed, this, scaleFromLocation, keepEndScale, smoothScaling);
    }

    // ---- Shakeable Object ----
    private ShakeableObject2 _shakeableObject = new ShakeableObject2();
    
    public void StopShaking()
    {
        _shakeableObject.Stop();
    }
	
	public bool IsScaling { get { return _scaleableObject.IsScaling;} }
    public bool IsFlashing { get { return _flashableObject.IsFlashing;} }
    public bool IsShaking { get { return _shakeableObject.IsShaking;} }
	
    public void StartFlashing(int cycleNeeded, Color colorA, Color colorB, float speed, bool keepEndColor = false, bool smoothFPSTransition = false, FlashableObject.OnFlashableDone onFlashableDone = null)
    {
        _flashableObject.Start(cycleNeeded, colorA, colorB, speed, this, keepEndColor, smoothFPSTransition, onFlashableDone);
    }
    
    public void StartShaking(float duration, float intensity, float frequency, float minimumIntensity, bool loopInfinitely)
    {
        _shakeableObject.Start(duration, intensity, frequency, minimumIntensity, loopInfinitely, this);
    }

    // ---- Awake/Start ----
    public virtual void Awake()
	{
		// The offsets are saved before Start calls ApplyWindowOptions, which may overwrite x and
		// y.
		_initialPos.x 	= this.RenderWindow.WindowParams.x;
		_initialPos.y 	= this.RenderWindow.WindowParams.y;
		
		// Only whether a UIInspectable is present matters.
		_triggerInspector = GetComponent<UIInspectable>() != null;
		
		_display 	= Display;
		_uiEnabled	= StartEnabledUI;
				
		// A white tint leaves colors unchanged, so only the alpha comes from InitialAlpha.
		_color = new Color(1.0f, 1.0f, 1.0f, InitialAlpha);
	}
	
	public virtual void Start()
	{
		// Setup scaling properties, so it will scale itself when drawn, note for the container the children uses the parent scale as scaling
		_scale = 1;

		// Check if the component UI needs to be opened according to all the parents
		CheckComponentUIEnabled();
		// Here the parent list is normally still empty, so these checks depend on the widget's own
		// flags only. init repeats them once the list is filled.
		CheckComponentEnabled();
		
		// The parents are resolved recursively first, so their sizes are final before they are
		// read.
		ApplyWindowOptions();
	}
	
	void init()
	{
		if(!_init)
		{
			// Setting the flag first makes the parent lookup run once, on the first Update,
			// instead of every frame.
			_init = true;

			// Add self to container if has one
			UpdateUIParents();

			// Recheck against the parents now that the list is filled
			CheckComponentUIEnabled();
			CheckComponentEnabled();
		}		
	}
	
	public virtual void CheckComponentEnabled()
	{
		foreach(UIBaseComponent parent in _uiParents)
		{
			if(parent != null && !parent.GetDisplay())
			{
				// Once disabled, the behaviour no longer receives Update, so effects and following
				// stop too.
				enabled = false;
				return;
			}
		}
		
		// With no parents or no hidden parent, the behaviour's enabled state follows the widget's
		// own display flag.
		enabled = _display;
	}
	
	public virtual void CheckComponentUIEnabled()
	{
		foreach(UIBaseComponent parent in _uiParents)
		{
			if(parent != null && !parent.IsGUIEnabled())
			{
				// One disabled ancestor is enough to grey out this widget, whatever its own
				// _uiEnabled says.
				_uiParentEnabled = false;
				return;
			}
		}
		
		_uiParentEnabled = true;
	}
	
	// ---- Draw ----
	public virtual bool Draw()
	{
		// A hidden widget leaves GUI.color and GUI.enabled as the previous widget set them.
		// Derived classes use the return value to skip drawing.
		if(_display)
		{
			// Set color
			GUI.color= _color;

			// This uses the same rule as IsGUIEnabled, so disabled controls are drawn greyed and
			// ignore input.
			GUI.enabled = (_uiEnabled && _uiParentEnabled);
		}
		
		// Return if the component is displayed
		return _display;
	}
	
	public void SetScale(Vector2 size)
	{
		SetScale(size.x, size.y);
	}
	
	public void SetScale(float width, float height)
	{
		RenderWindow.WindowParams.width = width;
		RenderWindow.WindowParams.height = height;
	}
	
	public Vector2 GetScale()
	{
		return new Vector2(RenderWindow.WindowParams.width, RenderWindow.WindowParams.height);
	}
	
	public void SetPosition(Vector2 pos)
	{
		SetPosition(pos.x, pos.y);
	}
	
	public void SetPosition(float posX, float posY)
	{
		RenderWindow.WindowParams.x = posX;	
		RenderWindow.WindowParams.y = posY;
	}
	
	public Vector2 GetPosition()
	{
		return new Vector2(RenderWindow.WindowParams.x, RenderWindow.WindowParams.y);		
	}
	
	public virtual void SetDisplay(bool display)
	{
		_display = display;
		CheckComponentEnabled();
	}
	
	public virtual void SetEnableUI(bool enableUI)
	{
		_uiEnabled = enableUI;
		CheckComponentUIEnabled();
	}
	
	/// <summary>
	/// The GUILayout options are rebuilt from LayoutOptions only when this runs, so call it again
	/// after changing those values.
	/// </summary>
	protected void SetLayoutOption()
	{
		// Set Options
		LayoutOptionSelection[0] 	= GUILayout.MinWidth(LayoutOptions.MinWidth);
		LayoutOptionSelection[1] 	= GUILayout.MaxWidth(LayoutOptions.MaxWidth);
		LayoutOptionSelection[2] 	= GUILayout.MinHeight(LayoutOptions.MinHeight);
		LayoutOptionSelection[3] 	= GUILayout.MaxHeight(LayoutOptions.MaxHeight);
		LayoutOptionSelection[4] 	= GUILayout.ExpandWidth(LayoutOptions.ExpandWidth);
		LayoutOptionSelection[5] 	= GUILayout.ExpandHeight(LayoutOptions.ExpandHeight);
	}
	
	public void ApplyWindowOptions()
	{
		// Without a UIBaseComponent parent the sizes fall back to the 800x600 reference space.
		float width = 800;
		float height = 600;
		
		Transform t = transform.parent;
	    if(t != null)
		{
            UIBaseComponent comp = t.GetComponent<UIBaseComponent>();
            if (comp != null)
            {
                // Call the same method for its parent
                comp.ApplyWindowOptions();
                width = comp.RenderWindow.WindowParams.width;
                height = comp.RenderWindow.WindowParams.height;
			}
		}
		
		if(RenderWindow.WindowOptions.ScreenWidth)
		{
			// ScreenWidth means filling the parent width, or 800 when there is no parent.
			RenderWindow.WindowParams.width = width;
		}
		
		if(RenderWindow.WindowOptions.ScreenHeight)
		{
			RenderWindow.WindowParams.height = height;
		}		
		
		switch(RenderWindow.WindowOptions.FixedXPosition)
		{
		case UIFixedXPosition.Center:
			// For example, with a parent width of 800, an own width of 200 and _initialPos.x of
			// 10, this gives round(300 + 10) = 310. Right alignment would give 800 - 200 + 10 =
			// 610.
			RenderWindow.WindowParams.x = (float) Mathf.RoundToInt(((width - RenderWindow.WindowParams.width) / 2.0f) + _initialPos.x);
			break;
		case UIFixedXPosition.Right:
			RenderWindow.WindowParams.x = (float) Mathf.RoundToInt(width - RenderWindow.WindowParams.width + _initialPos.x);
			break;
		case UIFixedXPosition.Left:
		// Left and None keep the current x unchanged.
		case UIFixedXPosition.None:
			break;
		}
		
		switch(RenderWindow.WindowOptions.FixedYPosition)
		{
		case UIFixedYPosition.Center:
			RenderWindow.WindowParams.y = (float) Mathf.RoundToInt(((height - RenderWindow.WindowParams.height) / 2.0f) + _initialPos.y);
			break;
		case UIFixedYPosition.Bottom:
			RenderWindow.WindowParams.y = (float) Mathf.RoundToInt(height - RenderWindow.WindowParams.height + _initialPos.y);
			break;
		case UIFixedYPosition.Top:
		case UIFixedYPosition.None:
			break;
		}
	}
	
	public void UpdateUIParents()
	{
		// Clear container
		_uiParents.Clear();

		// Look for UIContainers in all the parents		
		for(Transform t = transform.parent; t != null; t = t.parent)
		{
			// Add all found UIContainers to the _uiParents List
			UIContainer uiContainer = t.GetComponent<UIContainer>();
			
			if(uiContainer != null)
			{
				// The walk goes through every ancestor transform, not just the direct parent. This
				// method sets _considerParentsOnMouseOver but never clears it.
				_uiParents.Add(uiContainer);

				// Check if the parents contains a scrollview
				if(uiContainer.GetComponent<UIScrollViewContainer>() != null)
				{
					_considerParentsOnMouseOver = true;
				}
			}
		}
		
		// Add own window position
		UpdateParentPos();
	}
    
	// ---- Update ----
	public virtual void Update()
	{
		// This runs only on the first call.
		init();
		
		if(AlwaysUpdateParentPos)
		{
			UpdateParentPos();
		}
        
		// Hidden widgets keep their effects and follow position frozen.
		if (GetDisplay())
        {
            _flashableObject.Update(Time.deltaTime);
            _scaleableObject.Update(Time.deltaTime);
            _shakeableObject.Update(Time.deltaTime);
            UpdatePosition();
        }
	}
	
	private void UpdatePosition()
	{
		// Follow the object
		if(_objectToFollow != null && _objectToFollow.transform != null)
		{
			// The world offset's z is dropped before projection. For example, a projected point of
			// (100,50) with a screen offset of (-20,-80) and a minimum of (0,0) gives (80,-30),
			// which is then clamped to (80,0).
			Vector3 screenPosition = UIUtilities.CalculateScreenPosition(_objectToFollow.transform.position, new Vector3(_objectToFollowWorldOffset.x, _objectToFollowWorldOffset.y, 0));
			screenPosition.x += _objectToFollowScreenOffset.x;
			screenPosition.y += _objectToFollowScreenOffset.y;
			screenPosition.x = Mathf.Max(screenPosition.x, _objectToFollowMinimumPosition.x);
			screenPosition.y = Mathf.Max(screenPosition.y, _objectToFollowMinimumPosition.y);
			SetPosition(screenPosition.x, screenPosition.y);
		}
	}
	
	public void SetObjectToFollow(GameObject objectToFollow, Vector3 worldOffset, Vector2 screenOffset)
	{
		SetObjectToFollow(objectToFollow, worldOffset, screenOffset, new Vector2(float.MinValue, float.MinValue));
	}
	
	public void SetObjectToFollow(GameObject objectToFollow, Vector3 worldOffset, Vector2 screenOffset, Vector2 minimumScreenPosition)
	{
		// Calling this again with the same object does nothing, so new offsets for that object
		// take effect only after ResetObjectToFollow.
		if(_objectToFollow != objectToFollow)
		{
			_objectToFollow = objectToFollow;
			_objectToFollowWorldOffset = worldOffset;
			_objectToFollowScreenOffset = screenOffset;
			_objectToFollowMinimumPosition = minimumScreenPosition;
			UpdatePosition();
		}
	}
	
	public void ResetObjectToFollow()
	{
		// A null target stops following, and the rect stays where it was last placed.
		SetObjectToFollow(null, Vector3.zero, Vector2.zero, new Vector2(float.MinValue, float.MinValue));
	}
    
    protected void UpdateParentPos()
    {
        _parentedWindowPos.x = 0;
        _parentedWindowPos.y = 0;

		foreach(UIBaseComponent parent in _uiParents)
		{
			// For example, containers at (100,50) and (20,10) give an origin of (120,60) in the
			// 800x600 space.
			_parentedWindowPos.x += parent.RenderWindow.WindowParams.x;
			_parentedWindowPos.y += parent.RenderWindow.WindowParams.y;
		}
    }	

	// ---- Inner Methods ----
	// Must be called from inside the OnGUI at least once
	protected virtual void UpdateMouseOverState()
	{
		// Check for change state
		bool mouseOverUI = false;

		// Only bother if we need to see it
		if(!GameFlow.IsLoadingScreenEnable() || (GameFlow.WarningMsg && GameFlow.WarningMsg.IsWarningMsgOnScreen()))
		{
			// A hidden widget tests for hover only when TriggerTooltipOnNotDisplay is set.
			if(GetDisplay() || TriggerTooltipOnNotDisplay)
			{
				// Faster for quick changes
				if(!_considerParentsOnMouseOver)
				{
					// Using the original window params
					Vector2 v = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
					float cameraOffsetX = 0;
					float cameraOffsetY = 0;
					float widthRatio 	= 1;
					float heightRatio 	= 1;
					
					// In fullscreen with a follow camera, the hit rect is scaled by the camera
					// viewport. It is also shifted by the viewport origin in 800x600 units, so
					// rect.x 0.1 gives an offset of 80.
					if(Screen.fullScreen && GameFlow.CameraManager != null
						&& GameFlow.CameraManager.GetFollowCam() != null
						&& GameFlow.CameraManager.GetFollowCam().Camera != null)
					{
						widthRatio 		= GameFlow.CameraManager.GetFollowCam().Camera.rect.width;
						heightRatio 	= GameFlow.CameraManager.GetFollowCam().Camera.rect.height;						
						cameraOffsetX 	= GameFlow.CameraManager.GetFollowCam().Camera.rect.x * 800.0f;
						cameraOffsetY 	= GameFlow.CameraManager.GetFollowCam().Camera.rect.y * 600.0f;
					}					
					
					// Normalize v
					v.x = (v.x / Screen.width) * 800;
					v.y = (v.y / Screen.height) * 600;
					
					// On a 1600x1200 screen, a mouse at (800,600) from the top maps to (400,300).
					// With parents at (100,50), a rect at (200,100) and ratios of 1, that gives
					// (100,150), which is inside when the width is over 100 and the height is over
					// 150. Edges count as outside.
					v.x = (v.x - (_parentedWindowPos.x * widthRatio) - (RenderWindow.WindowParams.x * widthRatio)) - cameraOffsetX;
					v.y = (v.y - (_parentedWindowPos.y * heightRatio) - (RenderWindow.WindowParams.y * heightRatio)) - cameraOffsetY;
					
					Rect rTmp = RenderWindow.WindowParams;				
					rTmp.width *= widthRatio;
					rTmp.height *= heightRatio;
					
					if(v.x < rTmp.width && v.x > 0 && v.y < rTmp.height && v.y > 0)
					{
						mouseOverUI = true;
					}
				}
				else
				{
					// Get mouse position inside current GUI context
					Vector2 v = GUIUtility.ScreenToGUIPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
					// This is the path used under scroll views. The current GUI context already
					// includes the parent offsets, so _parentedWindowPos is not used here.
					mouseOverUI = RenderWindow.WindowParams.Contains(v);
				}
				
				// Check parents
				if(mouseOverUI && _considerParentsOnMouseOver)
				{
					foreach(UIBaseComponent parent in _uiParents)
					{
						// MouseInsideUI holds each parent's most recent hover result.
						if(!parent.MouseInsideUI)
						{
							mouseOverUI = false;
							break;
						}
					}
				}

				// Only mark entering / exiting during tutorial
				if(!TutorialData.IsTutorialInProgress() || TutorialData.TutorialFocus.Contains(gameObject))
				{
					// Toggle on/off tooltips, inspector, etc
					if(mouseOverUI && TriggerTooltip)
					{
						// While the mouse stays over the widget, the tooltip target is set again
						// on every call.
						GameGlobals.SetToolTip(gameObject);
					}
					
					// Only send message when changing states
					if(_mouseInsideUI != mouseOverUI)
					{
						// The message goes out only when the state flips, and DontRequireReceiver
						// avoids errors when nothing handles it.
						SendMessage(mouseOverUI ? "OnEnter" : "OnExit", null, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
		
		// This is stored even when the checks are skipped, so a loading screen or a hidden widget
		// resets it to false without sending OnExit.
		_mouseInsideUI = mouseOverUI;
	}
	
	// ---- Events ----
    public virtual void OnDropObject(string msg)
    {
		// An empty message name turns drop forwarding off. Without fixed data, the dropped message
		// itself is passed upwards.
		if(MessageOnDragObject != string.Empty)
		{
			string msgData = MessageDataOnDragObject;
			if(MessageDataOnDragObject == string.Empty)
			{
				msgData = msg;
			}

			SendMessageUpwards(MessageOnDragObject, msgData, SendMessageOptions.DontRequireReceiver);
		}
    }

    protected void Interact(string interactionType)
    {
        // The null check covers the case where nothing has subscribed.
        if(UIInteractionEvent != null)
            UIInteractionEvent(interactionType);
    }
    
    // ---- IScaleableObject Requirements ----
    public void ISetPosition(Vector2 position) { SetPosition(position); }
    /// <summary>
    /// These adapters let the effect objects move, resize and recolor the widget through the normal
    /// setters.
    /// </summary>
    public void ISetScale(Vector2 scale) { SetScale(scale); }
    public Vector2 IGetScale() { return GetScale(); }
    
    // ---- IShakeableObject Requirements ----
    public Vector2 IGetPosition() { return GetPosition(); }
    
    // ---- IFlashableObject Requirements ----
    public void ISetColor(Color color) { SetColor(color); }
}
