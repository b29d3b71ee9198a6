using UnityEngine;
using A2m.Server;

[AddComponentMenu("UI/Utilities/MouseEvents")]
public class UIMouseEventsHandler: UIBase
{
    public enum MouseButtons {
    Left, Right, Middle
    };

    public delegate void UIDragEventHandler(string DragEvent);

    public event UIDragEventHandler UIDragEvent;
    
    public bool Drag = false;
    public bool DragInSelectionGrid = false;
    public GameObject PrefabObjectDrag;
    public bool RefuseDrop = false;

    public bool RotatorX = false;
    public bool RotatorY = false;    
    
    public UIBaseComponent RelatedUI = null;
    public GameObject ObjectToInform = null;
    
    public bool RollOver = false;
    public GameObject ContainerToShow; // container that we want to show on a rollover event
    
    public bool SelectObject = false;
    public bool InspectorWindow = false;
    public LayerMask LayerMask;    
    
    public UIBaseComponent ObjUIComponent = null;

    
    /// <summary>
    /// Static so every handler starts with the same count; ResetSkipFrameCounter restores it after
    /// a scene click so the next selection waits again.
    /// </summary>
    private static int _nbDetectFramesToSkip = 10; // number of frames to skip at start so the button that shows the inspector is not triggered by the same mouseup event in the select or move state 
    
    
    // privates
    private bool _rotating = false;
    private Vector2 _dragOffset = Vector2.zero;
    private Vector2 _initialMousePosition = Vector2.zero;
    private Vector2 _rotationOffset = Vector2.zero;
    private Vector2 _oldRotationOffset = Vector2.zero;
    private Vector2 _deltaRotationOffset = Vector2.zero;
    private UIBaseComponent _associatedUIComponent = null;
    private A2m.Server.ItemDescription _itemDescriptionOfDraggedItem = null;
    private Vector2 _realToRelativeDelta = Vector2.zero;
    private bool _draggingSelectionGrid = false;
    private UISelectionGrid _selectionGrid = null;
    private bool _clickedOnce = false;
    private string _draggingPrefabName = null;
    private float _applyDragDropTime = 0.0f;
    private int _skipDetectFrames = _nbDetectFramesToSkip;
    private Texture2D _dragTexture = null;
    private string _dragPrefabName = null;
    /// <summary>
    /// Seconds the left button must be held before a press becomes a drag; a shorter press is
    /// treated as a plain click.
    /// </summary>
    private float _timeBeforeDrag = 0.3f;
    private float _clickedTime = -999;
    private bool _rollOverIn = false;
    private bool _lastRollOverState = false;
    
    private UIContainer _containerToShow = null;
    
    private GameObject droppedOnObject;
    
    // GUI Functions and Events
            public void Start()
            {
                // Cached once; swapping the UI component at runtime is not picked up.
                _associatedUIComponent =  gameObject.GetComponent<UIBaseComponent>();            
                if (ContainerToShow != null)
                {
                    _containerToShow = ContainerToShow.GetComponent<UIContainer>();
                }

                if (DragInSelectionGrid)
                {
                    // Null when the component is not a UISelectionGrid, in which case drags fall
                    // back to the data set by SetDragInfo.
                    _selectionGrid = _associatedUIComponent as UISelectionGrid;
		        }            
	        }
	
	        // Update is called once per frame
        public void Update()
        {
            UpdateGUI();
            // Only acts on a change of hover state, so SetDisplay is called once per enter or exit
            // rather than every frame. Requires ContainerToShow to be set whenever RollOver is on.
            if (RollOver && _rollOverIn != _lastRollOverState)
            {
                _containerToShow.SetDisplay(_rollOverIn);
                _lastRollOverState = _rollOverIn;
            }

        }

        void LateUpdate()
        {
            // apply hold letting frame update position for character/item
            if (_applyDragDropTime != 0.0f && Time.time > _applyDragDropTime)
            {
                // Cleared before any messaging so a receiver that triggers another release cannot
                // make the drop fire twice.
                _applyDragDropTime = 0.0f;
               
                SendMessageUpwards("OnDropObjectNotify", _draggingPrefabName, SendMessageOptions.DontRequireReceiver);

                // The topmost object under the cursor is taken as the drop target.
                droppedOnObject = GameGlobals.GetToolTip();

                //bug problem blocked when dragging on button... or two buttons hide eachother etc....
                bool drop = false;
                if(droppedOnObject != null)
                {
                    UIMouseEventsHandler uiME = droppedOnObject.GetComponent<UIMouseEventsHandler>();
                    if(uiME != null && uiME.RefuseDrop == true)
                    {
                        drop = true;
                    }
                    
                    // Receivers of OnDropObject get an empty string rather than null after a
                    // Reset.
                    if(_draggingPrefabName == null)
                        _draggingPrefabName = string.Empty;
                    
                    // Button children forward the drop to their parent, so the panel owning the
                    // button handles it.
                    if(droppedOnObject.name.Contains("Btn_"))
                    {
                        droppedOnObject.transform.parent.SendMessage("OnDropObject", _draggingPrefabName, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                         droppedOnObject.SendMessage("OnDropObject", _draggingPrefabName, SendMessageOptions.DontRequireReceiver);
                    }
                }
                
                // A target with RefuseDrop still gets OnDropObject, and this handler also reports
                // the drop as landing nowhere.
                if(droppedOnObject == null || drop == true)
                {
                    SendMessage("OnDroppedOnNoObject", _draggingPrefabName, SendMessageOptions.DontRequireReceiver);
                }
                
                // Raise drop event
                if (UIDragEvent != null)
                {
                    UIDragEvent("Drop");
                }
            }
        }
        
        // When changing inventory panel, important to clean all data about possible items being dragged
        public void Reset()
        {
            _applyDragDropTime = 0.0f;
            _draggingPrefabName = null;
            _clickedOnce = false;
        }
        
        /// <summary>
        /// Updates the GUI.
        /// </summary>
        /// <description>
        /// Only do the update if the object is visible and not blocked by an other object on top 
        /// </description>
        public virtual void UpdateGUI()
        {
            // Hidden components and blocked buttons ignore all input, including finishing a drag;
            // a drag in progress when this happens keeps its state until the next mouse-up seen
            // here.
            if (!_associatedUIComponent.GetDisplay() ||
                (_associatedUIComponent is UIButton && ((UIButton)_associatedUIComponent).InteractionBlocked == true)
                )
            {
                return;
            }

            if (_skipDetectFrames > 0)
            {
                _skipDetectFrames--;
            }
            
            
            // Input.mousePosition returns reverted Y results that what we need in GUIs, so the following lines invert back Y
            Vector2 mousePosition = Input.mousePosition; 
            // Example: on a 600 px tall screen a mouse y of 100 becomes GUI y 500.
            mousePosition.y = Screen.height - mousePosition.y;
            
            
            if (InspectorWindow == true && GameGlobals.GetToolTip() == gameObject)
            {
                HandleMouseOverObjectInfos(mousePosition);
            }
            // On Left mouse button down
            // --------------
            if (Input.GetMouseButtonDown(0))
            {
                SendMessage("OnLeftClickDown", _associatedUIComponent.MouseInsideUI, SendMessageOptions.DontRequireReceiver);
                
                // if mouse over this component and this component is gui enabled
                if (_associatedUIComponent.MouseInsideUI == true && _associatedUIComponent.IsGUIEnabled())
                {
                    // During a tutorial only components in the focus list accept clicks.
                    if (!TutorialData.IsTutorialInProgress() || TutorialData.TutorialFocus.Contains(_associatedUIComponent.gameObject))
                    {
                        // checks whether this is a item being dragged from a selection grid or a simple dragging object
                        if (DragInSelectionGrid == true || Drag == true)
                        {
                            // Records the press time only once, so holding the button keeps the
                            // original time for the drag threshold.
                            if (_clickedOnce == false)
                            {
                                _clickedTime = Time.time;
                                _clickedOnce = true;
                            }
                        }
                        
                        if (RotatorX == true || RotatorY == true)
                        {
                            // check if object is topmost object in the ToolTip
                            if (GameGlobals.GetToolTip() == _associatedUIComponent.gameObject)
                            {
                                // With RelatedUI set, rotation starts only when the cursor is also
                                // inside that component.
                                if (RelatedUI != null)
                                {
                                    if (RelatedUI.MouseInsideUI == true)
                                    {
                                        _initialMousePosition = mousePosition;
                                        _rotating = true;
                                    }
                                }
                                else
                                {
                                    _initialMousePosition = mousePosition;
                                    _rotating = true;
                                }
                            }
                        }
                    
                        // check if we need to check click in scene for selecting a slave
                        if (SelectObject == true && _skipDetectFrames <= 0 && GameFlow.SceneCamera != null && GameGlobals.GetToolTip() != null && GameGlobals.GetToolTip() == gameObject)
                        {
                            Transform selectedElt = CharacterSelection(mousePosition);
                            if (selectedElt != null)
                            {
                                SendMessageUpwards("OnObjectClick", selectedElt, SendMessageOptions.DontRequireReceiver);
                                ResetSkipFrameCounter();
                                // Returns early so a character click does not also start rotation
                                // handling or a drag this frame.
                                return;
                            }
                            else
                            {
                                // interrupt target tracking event at mouse down, instead of waiting for mouse up                     
                                if (GameFlow.HUDWindow.TargetTracking)
                                {
                                    GameFlow.HUDWindow.TargetTracking = false;
                                    if (GameFlow.HUDWindow.TargetAcquired)
                                    {
                                        GameFlow.Player.GetComponent<StateMachine>().ChangeState(typeof(StateUse));
                                    }
                                }
                            }
                        }
                    }
                }//end if mouse is inside ui component
            }//end if mouse down
            
            
            //if left mouse button processed to one of the clicked components
            if (Input.GetMouseButton(0) == true)
            {
                if (_rotating == true)
                {
                    // Total offset since the press; the delta below is what receivers get, so they
                    // apply rotation incrementally each frame.
                    _rotationOffset = _initialMousePosition - mousePosition;
                    
                    _deltaRotationOffset = _rotationOffset - _oldRotationOffset;
                    _oldRotationOffset = _rotationOffset;
                }
                
                // checks whether this is a on left click down then attempt to display the dragging preview
                if (_clickedOnce == true && Time.time > _clickedTime + _timeBeforeDrag && ObjUIComponent == null)
                {
                    Texture2D draggedItemTexture = null;
                    string itemDraggedName = string.Empty;
                    
                    // prepare data
                    if (_selectionGrid != null)
                    {
                        // Abort if no item is selected
                        if (_selectionGrid.Index == -1 || _selectionGrid.Content[_selectionGrid.Index].image == null)
                            return;
                        
                        draggedItemTexture = (Texture2D)_selectionGrid.Content[_selectionGrid.Index].image;
                        itemDraggedName = _selectionGrid.PrefabNames[_selectionGrid.Index];
                    }
                    else
                    {
                        draggedItemTexture = _dragTexture;
                        itemDraggedName = _dragPrefabName;
                    }
                    
                    // call ui object
                    if (draggedItemTexture !=null && !string.IsNullOrEmpty(itemDraggedName) && GameFlow.HUDWindow.HotKeysBlocked == false && GameFlow.HUDWindow.TargetTracking == false)
                    {
                        GameGlobals.ResetInspector();
                        GameGlobals.LockInspector(true);
                        
                        GameObject ObjDrag = Instantiate(PrefabObjectDrag) as GameObject;
                        ObjUIComponent = ObjDrag.GetComponent<UIBaseComponent>();
                        
                        // Restarting the timer keeps the threshold reference current while the
                        // drag is alive.
                        _clickedTime = Time.time;
                        
                        // setup texture we need to update
                        ObjUIComponent.Style.normal.background = draggedItemTexture;
                                                
                        // setup initial drag position
                        ObjUIComponent.RenderWindow.WindowParams.x = mousePosition.x;
                        ObjUIComponent.RenderWindow.WindowParams.y = mousePosition.y;
						
						double aspectratio = (double) GameGlobals.REQUESTED_SCREEN_WIDTH / (double) GameGlobals.REQUESTED_SCREEN_HEIGHT;

                        // store relative mouse position
                        _draggingPrefabName = itemDraggedName;
                        // Despite the name this flag is set for any drag, including ones using
                        // SetDragInfo data.
                        _draggingSelectionGrid = true;
                        _dragOffset.x = _associatedUIComponent.ParentedWindowPos.x - mousePosition.x;
                        _dragOffset.y = _associatedUIComponent.ParentedWindowPos.y - mousePosition.y;
                        // Offset between the preview's start position and the component's window
                        // position, reapplied every frame in the move step.
                        _realToRelativeDelta.x = ObjUIComponent.RenderWindow.WindowParams.x - _associatedUIComponent.ParentedWindowPos.x;
                        _realToRelativeDelta.y = ObjUIComponent.RenderWindow.WindowParams.y - _associatedUIComponent.ParentedWindowPos.y;
                        
                        
                        // Propagate event
                        SendMessageUpwards("OnDragObjectNotify", _draggingPrefabName, SendMessageOptions.DontRequireReceiver);

                        // Raise drag event
                        if (UIDragEvent != null)
                        {
                            UIDragEvent("Drag");
                        }
                        
                        // must check if this is a decor item to setup cache against performance hits
                        // we gotta remove the internal suffix we added, should be done earlier on but cannot touch the framework in a whole
                        string trimmedname = _draggingPrefabName.Remove(_draggingPrefabName.Length - 3, 3);
                        _itemDescriptionOfDraggedItem = GameGlobals.ItemHandler.GetItemFromPrefabName(trimmedname);
                        if (_itemDescriptionOfDraggedItem == null)
                        {
                            _itemDescriptionOfDraggedItem = GameGlobals.ItemHandler.GetItemFromPrefabName(_draggingPrefabName);
                        }
                    }
                }
            }// end button0 mouse grab
            
            // buttonup
            // --------
            if (Input.GetMouseButtonUp(0))
            {
                LeftClickUp();
            }
            
            // Move theobject
            // -------
            if (_draggingSelectionGrid == true && ObjUIComponent != null)
            {
                bool isAtTool = false;
                if (_itemDescriptionOfDraggedItem != null)
                {
                    isAtTool = _itemDescriptionOfDraggedItem.SubCategoryId == ItemSubCategory.AtTool;
                }

                int w,h;
                
                if (isAtTool)
                {
                    // AtTool items use a fixed 48x48 size instead of the texture size for
                    // centering.
                    w = h = 48;
                }
                else
                {
                    w = ((Texture) ObjUIComponent.Style.normal.background).width;
                    h = ((Texture) ObjUIComponent.Style.normal.background).height;
                }

                // Centers the preview on the cursor by subtracting half its width and height.
                ObjUIComponent.RenderWindow.WindowParams.x = (mousePosition.x  / 800)*800 + _dragOffset.x + _realToRelativeDelta.x - w*0.5f;
                ObjUIComponent.RenderWindow.WindowParams.y = (mousePosition.y / 600 ) * 600 + _dragOffset.y + _realToRelativeDelta.y - h * 0.5f;
                
                
                // Rescales from screen pixels to the 800x600 GUI space; on a 1600 px wide screen
                // invScaleW is 0.5, so x 1000 becomes 500.
                float invScaleW = 800.0f / Screen.width;
                float invScaleH = 600.0f / Screen.height;

                ObjUIComponent.RenderWindow.WindowParams.x = ObjUIComponent.RenderWindow.WindowParams.x * invScaleW;
                ObjUIComponent.RenderWindow.WindowParams.y = ObjUIComponent.RenderWindow.WindowParams.y * invScaleH;
            }
            
            // Rotation of object
            // -------
            if (_rotating == true)
            {
                if (RotatorX == true)
                {
                    // Rotation deltas go to ObjectToInform if set, otherwise up the hierarchy from
                    // the UI component.
                    if(ObjectToInform != null)
                    {
                        ObjectToInform.SendMessage("MouseRotationX", _deltaRotationOffset.x, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        _associatedUIComponent.SendMessageUpwards("MouseRotationX", _deltaRotationOffset.x, SendMessageOptions.DontRequireReceiver);
                    }
                }
                
                if (RotatorY == true)
                {
                    if(ObjectToInform != null)
                    {
                        ObjectToInform.SendMessage("MouseRotationY", _deltaRotationOffset.y, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        _associatedUIComponent.SendMessageUpwards("MouseRotationY", _deltaRotationOffset.y, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }//end UpdateGUI
        
        public void ResetSkipFrameCounter()
        {
            _skipDetectFrames = _nbDetectFramesToSkip;
        }
        
        private void LeftClickUp()
        {
            SendMessage("OnLeftClickUp", _associatedUIComponent.MouseInsideUI, SendMessageOptions.DontRequireReceiver);
            
            // Unlocked on every release, even when no drag happened.
            GameGlobals.LockInspector(false);
            // if a drag was running, process the dragging release for gameplay events
            if (_draggingSelectionGrid == true)
            {
                // reset inspector now to fix a bug where clicking on an object of the town could trigger it to show up again in the inspector emplacement
                GameGlobals.ResetInspector();
                // Schedules the drop 0.05 s later for LateUpdate to deliver.
                _applyDragDropTime = Time.time + 0.05f;
            }
            
            RemoveDraggingItemIfNeeded();

            _clickedOnce = false;

            // reset rotation state if needed
            if (RotatorX == true || RotatorY == true)
            {
                _rotating = false;
                _oldRotationOffset = Vector2.zero;
            }
        }

        private void RemoveDraggingItemIfNeeded()
        {
                if (DragInSelectionGrid == true || Drag == true)
                {
                    if (_draggingSelectionGrid == true)
                    {
                        // Assumes ObjUIComponent is set whenever the drag flag is; it is not
                        // cleared here, so a later press only creates a new preview once it
                        // becomes null after destruction.
                        Destroy(ObjUIComponent.gameObject);
                    }
                    _draggingSelectionGrid = false;
                }
        }
        
        // OnDisable Called when selected/deselected
        public void OnDisable()
        {
            // Disabling mid-drag destroys the preview so it is not left on screen.
            RemoveDraggingItemIfNeeded();
        }
        
        private void DoubleClick()
        {
            LeftClickUp();    
        }
       
        // Mouse over objects in the scene
        // not working possibly due to character stats being in the way, need to implement raycast selection also on init
        private void HandleMouseOverObjectInfos(Vector2 mousePosition)
        {
            if (GameFlow.HUDWindow != null && GameFlow.HUDWindow.IsMenuOpen() == false && _associatedUIComponent.MouseInsideUI == true)
            {
                Transform slaveToTarget = null;
                if (GameFlow.SceneCamera != null)
                {
                    // Casting the LayerMask yields its bitmask, so only objects on those layers
                    // are hit.
                    slaveToTarget = ObjectRaySelection(mousePosition, (int)LayerMask);
                    if (slaveToTarget != null && GameFlow.Player != null)
                    {
                        // Only objects within 10 units of the player in depth are sent to the
                        // inspector.
                        if (Mathf.Abs(slaveToTarget.transform.position.z - GameFlow.Player.transform.position.z) < 10)
                        {
                            GameGlobals.SetInspectedObjectFromRayCast(slaveToTarget.gameObject);
                        }
                    }
                }
            }
        }
        
        public void OnEnter()
        {   // Called by the base class and forwarded to the the blox. - postconditionof RollOver=true
            if (RollOver == true)
            {
                _rollOverIn = true;
            }    
        }

        public void OnExit()
        {   // Called by the base class and forwarded to the the blox. - postconditionof RollOver=true
            if (RollOver == true)
            {
                _rollOverIn = false;
            }
        }
        
        private Transform ObjectRaySelection(Vector2 mousePosition, int layerMask)
        {
            // Flips back from GUI to screen coordinates, which the camera expects.
            mousePosition.y = Screen.height - mousePosition.y;
            Vector3 Position1 = GameFlow.SceneCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, GameFlow.SceneCamera.nearClipPlane));
            // Fixed depth of 30 limits the ray length instead of using the far clip plane.
            Vector3 Position2 = GameFlow.SceneCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, 30)); // should be far clip plane, NConly to limit accurracy and not slow down
            
            RaycastHit hit;
            Ray ray = new Ray();
            ray.origin = Position1;
            Vector3 rayVector = Position2 - Position1;
            
            float worldDistance = rayVector.magnitude;
            ray.direction = rayVector;
            // Normalize on the property returns a copy and changes nothing; Ray already normalizes
            // direction when it is assigned.
            ray.direction.Normalize(); // fix for bug in that api
            
            Debug.DrawRay(Position1, rayVector, Color.red);

            Transform slaveTransform = null;
            if (Physics.Raycast(ray, out hit, worldDistance, layerMask))
            {
                slaveTransform = hit.transform;
            }                
            return slaveTransform;
        }
        
        public Transform CharacterSelection(Vector2 mousePosition)
        {
            Transform slaveTransform = null;
            mousePosition.y = Screen.height - mousePosition.y;
            
            // Tag search runs on each scene click; the first tagged object hit wins, in whatever
            // order FindGameObjectsWithTag returns them.
            GameObject[] slaves = GameObject.FindGameObjectsWithTag("Slave");
            
            foreach (GameObject slave in slaves)
            {
                Vector3 Position1 = GameFlow.SceneCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, GameFlow.SceneCamera.nearClipPlane));
                Vector3 dirvec = Position1 - GameFlow.SceneCamera.transform.position;
                dirvec.Normalize();
                
                // Extends the camera ray to the plane z equal to the character's z; dirvec.z of
                // zero would divide by zero.
                Vector3 planeIntersect = Position1 + (-Position1.z+slave.transform.position.z)/dirvec.z*dirvec;
                
                // Hit box is 1 unit each side in x and from 0.4 below to 1.5 above the character's
                // origin in y.
                if (Mathf.Abs(slave.transform.position.x - planeIntersect.x) < 1)
                {
                    if (planeIntersect.y > slave.transform.position.y -0.4f && planeIntersect.y < slave.transform.position.y + 1.5f)
                    {
                        slaveTransform = slave.transform;
                        break;
                    }
                }
            }
            return slaveTransform;
        }

        public void SetDragInfo(Texture2D texture, string prefabName)
        {
            _dragTexture = texture;
            _dragPrefabName = prefabName;
            Debug.Log("prefab name : "+prefabName);
            // Result is not used; the lookup has no effect here beyond any side effects of the
            // call.
            ItemDescription desc =  GameGlobals.ItemHandler.GetItemFromPrefabName(prefabName);
        }
}
