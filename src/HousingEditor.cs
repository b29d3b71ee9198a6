/*
 * Runs the in-house editing mode. Awake registers the editor with GameFlow and creates a
 * HousingIndex; StartEditMode builds the item buttons and subscribes to the housing handler's init
 * event, whose handler fills the index, seeds the room nodes, saves, publishes and then
 * unsubscribes. Each frame Update follows the editor mode: item placement moves the dragged object
 * and keeps it on the best anchor on screen, painting tracks the paintable under the cursor. OnGUI
 * passes mouse events on, and a release picks up, drops, rotates or paints. The dragged object,
 * its hover anchor and the hovered paintable are shared between the per-frame and mouse paths.
 */
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;
using AssetBundlesManager;

public class HousingEditor : MonoBehaviour
{
    /// <summary>
    /// Signature of the event raised before the housing level data is applied to the index.
    /// </summary>
    public delegate void OnPreInitHousingLevelDelegate();

    /// <summary>
    /// World distance beyond the camera's near clip plane at which a free dragged object is held
    /// under the mouse.
    /// </summary>
    public float DraggedObjectOffsetFromCamera = 10f;
    /// <summary>
    /// Maximum length of every raycast the editor makes.
    /// </summary>
    public float RayCastLength = 100f;

    public bool IsActive = false;
    public GameObject DefaultThemePack = null;
    public Material InvisibleItemMaterial = null;

    public bool DisplayAnchorPointsBoxes = false;
    public bool DisplayAnchorPointsSpheres = false;

    public event OnPreInitHousingLevelDelegate OnPreInitHousingLevel;

    public HousingIndex HousingIndex;

    // Dragged offset object
    private GameObject _draggedObject = null;
    private UIButton _itemButton = null;
    private GameObject _currentItem = null;
    private UIButton _paintButton = null;
    private GameObject _currentWallpaper = null;

    private List<GameObject> _itemList = new List<GameObject>();
    private List<GameObject> _paintablesList = new List<GameObject>();

    private UIContainer _selectionUIBackground = null;
    private HouseEditCam _houseCamera = null;
    private Camera _houseCameraComponent = null;
    /// <summary>
    /// Anchor the dragged object is currently hovering; null when none is chosen.
    /// </summary>
    private AnchorPoint _draggedObjectAnchor = null;
    /// <summary>
    /// Paintable under the cursor in painting mode, kept so leave and enter are each raised once
    /// per change.
    /// </summary>
    private PaintableObject _paintableMouseOver = null;
    
    /// <summary>
    /// Selects which mouse and per-frame handlers run; with None neither does anything.
    /// </summary>
    private HousingEditorMode _currentEditorMode = HousingEditorMode.None;

    private UIContainer _myItems = null;
    private UILabel[] _itemSelectionmyItem = null;
    private UIButton[] _itemSelectionmyItemButton = null;
    private UIMouseEventsHandler[] _itemSelectionMyItemMouseHandler = null;
    
    public void Awake() 
    {
        Debug.Log ("HousingEditor.Awake ");
        // Other code reaches the editor through GameFlow.HousingEditor, which is set here.
        GameFlow.HousingEditor = this;

        HousingIndex = new HousingIndex();
    }
    
    public void Start()
    {
        IsActive = false;
        
        // Find HouseEditCam camera
        _houseCamera = GameFlow.CameraManager.GetHouseEditorCam();
        if (_houseCamera)
        {
            // The edit camera starts inactive; its Camera component is kept for the raycasts and
            // screen projections.
            _houseCamera.gameObject.active = false;
            _houseCameraComponent = (Camera) _houseCamera.GetComponent("Camera");
        }
    }
    
    /// <summary>
    /// Requires StartEditMode to have filled the button array; every slot's icon is re-read so
    /// emptied slots get their new background.
    /// </summary>
    void UpdateIcons()
    {
        // update icons, that might be removed enymore
        for(int i = 0; i < HousingEditorDefines.HOUSING_MAXITEMS; ++i)
        {
            Texture2D item2Load = HousingManager.Instance.GetItemIcon(i);
            _itemSelectionmyItemButton[i].ChangeNormalBackground(item2Load);
        }
    }

    void OnInitHousingLevel(List<KeyValuePair<string, HousingItem>> bindings)
    {
        // Subscribers run before the index is filled from the bindings.
        if (OnPreInitHousingLevel != null)
        {
            OnPreInitHousingLevel();
        }
        
        HousingIndex.OnInitHousingLevel(bindings);
        
        InitializeRooms();
        
        // Unsubscribing here makes the handler run once per subscription made in StartEditMode.
        GameGlobals.HousingHandler.OnInitHousingLevel -= OnInitHousingLevel;
    }
    
    void InitializeRooms()
    {
        LogFacade.debug(LogFacade.Context.HousingEditor, "InitializeRooms()");

        // Fixed room binding paths that must exist as nodes.
        string[] roomBindings = new string[]
            {
                "/51",
                "/64314",
                "/39955",
                "/1388",
                "/50709",
            };

        for (int i = 0; i < roomBindings.Length; ++i)
        {
            // Only missing bindings get SetNode with 0 and an empty string, so existing room data
            // is not overwritten.
            if (!HousingIndex.HasNodeFromServerBindings(roomBindings[i]))
            {
                LogFacade.debug(LogFacade.Context.HousingEditor, "InitializeRooms: SetNode(" + roomBindings[i] + ",0,\"\")");
                GameGlobals.HousingHandler.SetNode(roomBindings[i], 0, string.Empty);
            }
            else
            {
                LogFacade.debug(LogFacade.Context.HousingEditor, "InitializeRooms: Index already has node " +  roomBindings[i] + ".");
            }
        }

        // Save and Publish run once after the loop, even when no node was added.
        GameGlobals.HousingHandler.Save();
        GameGlobals.HousingHandler.Publish();
    }
    
    public void StartEditMode()
    {
        // IsActive flips on each call, so enableEditor calls this only while the editor is
        // inactive.
        IsActive = !IsActive;
        _selectionUIBackground = (UIContainer)transform.FindChild("InventoryUIBackground").GetComponent<UIContainer>();
        _selectionUIBackground.SetDisplay(true);
        
        _myItems = (UIContainer) _selectionUIBackground.transform.FindChild("MyItems").GetComponent<UIContainer>();

        _itemSelectionmyItemButton = new UIButton[HousingEditorDefines.HOUSING_MAXITEMS+1];
        _itemSelectionmyItem  = new UILabel[HousingEditorDefines.HOUSING_MAXITEMS+1];
        _itemSelectionMyItemMouseHandler = new UIMouseEventsHandler[HousingEditorDefines.HOUSING_MAXITEMS+1];
        
        // Initialize editor buttons
        for(int i = 0; i < HousingEditorDefines.HOUSING_MAXITEMS; ++i)
        {
            // Buttons are found by name, MyItem1Button for slot 0 and so on.
            _itemSelectionmyItemButton[i] =  (UIButton)_myItems.transform.FindChild("MyItem" + (i+1) + "Button").GetComponent<UIButton>();
            if(_itemSelectionmyItemButton[i]!=null)
            {
                Texture2D item2Load = HousingManager.Instance.GetItemIcon(i);
                if(item2Load == null)
                    continue;
                
                _itemSelectionmyItemButton[i].ChangeNormalBackground(item2Load);
                Vector2 pos = _itemSelectionmyItemButton[i].GetPosition();
                // Slots sit 68 pixels apart from x = 28, so slot 2 lands at x = 164, y = 12; the
                // window params get the same values.
                pos.x = 28 + i * 68;
                pos.y = 12;
                _itemSelectionmyItemButton[i].SetPosition(pos);
                _itemSelectionmyItemButton[i].RenderWindow.WindowParams.x = pos.x;
                _itemSelectionmyItemButton[i].RenderWindow.WindowParams.y = pos.y;
                
                // Disable dragging of inventory icons (until we can support this feature reliably)
                _itemSelectionMyItemMouseHandler[i] = _itemSelectionmyItemButton[i].GetComponent<UIMouseEventsHandler>();     
                _itemSelectionMyItemMouseHandler[i].enabled = true;
                _itemSelectionMyItemMouseHandler[i].Drag = false;

            }
            _itemSelectionmyItem[i] = (UILabel)_myItems.transform.FindChild("MyItem" + (i+1)).GetComponent<UILabel>();
        }
        
        GameGlobals.HousingHandler.OnInitHousingLevel += OnInitHousingLevel;
        HousingManager.Instance.SetupHousingHud();
    }

    public void OnDrawGizmos()
    {
        if (DisplayAnchorPointsBoxes || DisplayAnchorPointsSpheres)
        {
            // Every object tagged Anchor is expected to carry an AnchorPoint.
            GameObject[] anchors = GameObject.FindGameObjectsWithTag("Anchor");
            foreach (GameObject anchorObj in anchors)
            {
                AnchorPoint anchorPoint = anchorObj.GetComponent<AnchorPoint>();
                
                if (DisplayAnchorPointsBoxes)
                {
                    // Boxes show occupancy: green for free, red for occupied.
                    Color color = anchorPoint.IsFree() ? Color.green : Color.red;
                    anchorPoint.DrawBox(color);
                }
                
                if (DisplayAnchorPointsSpheres)
                {
                    // Spheres mark the anchor the drag is hovering in yellow and all others in
                    // blue.
                    Color color = anchorPoint == _draggedObjectAnchor ? Color.yellow : Color.blue;
                    anchorPoint.DrawSphere(color);
                }
            }
        }
    }
    
    // Handle the mouse
    public void OnGUI() 
    {        
       
        Event e = Event.current;
        if(e.isMouse)
        {
            HandleMouse(e);
        }
        
        // The container is looked up by type name on every GUI call and drawn only in edit or
        // hybrid housing mode, otherwise hidden.
        UIContainer background = (UIContainer) GetComponent("UIContainer");
        if(HousingManager.Instance != null 
            && (HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Edit 
                || HousingManager.Instance.HousingMode == HousingManager.HousingEditModes.Mode_Hybrid ) )
        {
            background.DrawContainer();
        }else{
            background.SetDisplay(false);
        }
    }
    
    public void enableEditor(bool enable)
    {
        UIContainer background = (UIContainer) GetComponent("UIContainer");
        background.SetDisplay(enable);
        
        // The first enable while inactive builds the edit UI, and StartEditMode's toggle turns
        // IsActive on.
        if(enable && !IsActive )
        {
            StartEditMode();
        }
    }

    private void HandleMouse(Event e) 
    {
        // Logs the cursor position on left button release, whatever the mode.
        if(Input.GetMouseButtonUp(0))
        {
            Vector2 mousePos = new Vector2(Input.mousePosition.x,Input.mousePosition.y);
            Debug.Log("HANDLE MOUSE " + mousePos.x + " " + mousePos.y);
        }
        
        if(_currentEditorMode == HousingEditorMode.ItemPlacement) 
        {
            HandleMouseItemPlacement(e);
        }
        else if(_currentEditorMode == HousingEditorMode.Painting) 
        {
            HandleMousePainting(e);
        }
    }
    
    private void HandleMouseItemPlacement(Event e) 
    {
        // All placement actions happen on button release, not press.
        if (e.type == EventType.MouseUp) 
        {
            if (!_draggedObject) 
            {
                if (e.button == 0)
                {
                    // Left release with nothing held: a raycast on layer 20 picks the object to
                    // lift; hits on anchors are ignored.
                    Transform meshTransform = RayCast(20);
                    if (meshTransform)
                    {
                        GameObject mesh = meshTransform.gameObject;
                        LogFacade.debug(LogFacade.Context.HousingEditor, mesh.name);
                        
                        if (!mesh.GetComponent<AnchorPoint>())
                        {
                            HousingObject housingObject = mesh.GetComponent<HousingObject>();
                            _draggedObject = mesh;
                            _draggedObjectAnchor = housingObject.GetAnchor();
                            // The anchor is told the object was taken before the object starts
                            // following the mouse.
                            _draggedObjectAnchor.OnTakeObject(housingObject);
                            
                            // Anchors whose boxes overlap the object's anchor lose one reference
                            // each; the drop path adds it back with IncRef.
                            List<AnchorPoint> intersectingAnchors = GetIntersectingAnchors(housingObject);
                            foreach (AnchorPoint anchorPoint in intersectingAnchors)
                            {
                                anchorPoint.DecRef();
                            }
                            
                            HighlightObjects();
                            
                            LogFacade.debug(LogFacade.Context.HousingEditor, "Dragging: " + _draggedObject.name);
                        }
                    }
                }
                else if(e.button == 1)
                {
                    // Right release with nothing held rotates whatever is attached to the anchor
                    // hit on layer 21.
                    Transform anchorTransform = RayCast(21);
                    AnchorPoint anchorPoint = null;
                    if (anchorTransform)
                    {
                        anchorPoint = anchorTransform.GetComponent<AnchorPoint>();
                    }
                    if (anchorPoint)
                    {
                        anchorPoint.RotateAttachedItem(true);
                    }
                }
            }
            else if (e.button == 0 && !_houseCamera.HasPanned())
            {
                // A left release drops only when the camera has not panned, so a panning drag does
                // not end the placement.
                HousingObject housingObject = _draggedObject.GetComponent<HousingObject>();
                
                Transform anchorTransform = RayCast(21);
                AnchorPoint anchorPoint = null;
                if (anchorTransform)
                {
                    anchorPoint = anchorTransform.GetComponent<AnchorPoint>();
                }
                
                // Dropping away from any anchor, or while hover chose none, notifies the current
                // anchor and then destroys the object.
                if (!anchorPoint || !_draggedObjectAnchor)
                {
                    _draggedObjectAnchor = housingObject.GetAnchor();
                    if (_draggedObjectAnchor)
                    {
                        // OnLeave
                        _draggedObjectAnchor.OnObjectLeave(housingObject);
                    }
                    
                    // Destroy
                    GameObject.DestroyObject(_draggedObject);
                }
                else
                {
                    // Placing adds a reference to each overlapping anchor, mirroring the DecRef
                    // done at pickup.
                    List<AnchorPoint> intersectingAnchors = GetIntersectingAnchors(housingObject);
                    foreach (AnchorPoint intersectingAnchor in intersectingAnchors)
                    {
                        intersectingAnchor.IncRef();
                    }
                    
                    // The object goes to the anchor chosen by UpdateItemPlacement, which can
                    // differ from the anchor under the ray; the ray only has to hit some anchor.
                    _draggedObjectAnchor.OnPlaceObject(housingObject);
                }
                
                // Clearing the drag state ends placement; the next left release starts a new
                // pickup.
                _draggedObject = null;
                _draggedObjectAnchor = null;
                
                HighlightObjects();
            }
        }
    }
    
    private void HandleMousePainting(Event e) 
    {
        // Painting acts on a left release while a paint item is held.
        if (e.button == 0 && _draggedObject && e.type == EventType.MouseUp) 
        {
            Transform meshTransform = RayCast(22);
            if (meshTransform) 
            {
                GameObject mesh = meshTransform.gameObject;
                
                PaintableObject paintableObj = mesh.GetComponent<PaintableObject>();
                if(paintableObj) 
                {
                    paintableObj.OnPlaceObject( _draggedObject.GetComponent<HousingPaint>());
                }
            }
                
            // The held paint is let go whether or not a paintable was hit.
            _draggedObject = null;
        }
    }
     
    private void HighlightObjects() 
    {
        if (_draggedObject) 
        {
            HousingObject housingObject = _draggedObject.GetComponent<HousingObject>();
            // A dragged object without an anchor is shown transparent.
            housingObject.SetTransparent(housingObject.GetAnchor() == null);
        }
    }
    
    private void UpdateItemPlacement() 
    {
        if (_draggedObject) 
        {
            HousingObject draggedObject = _draggedObject.GetComponent<HousingObject>();
            Vector2 mousePosition = Input.mousePosition;
            // Depth is the near clip plane plus the offset; with a near plane of 0.3 and the
            // default offset 10, the point lies 10.3 units along the view.
            Vector3 newPos = _houseCameraComponent.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, _houseCameraComponent.nearClipPlane + DraggedObjectOffsetFromCamera));
            
            // Only a free object follows the mouse, turned to yaw 180; an attached one stays at
            // its anchor.
            if (!draggedObject.GetAnchor()) 
            {
                _draggedObject.transform.position = newPos;
                _draggedObject.transform.eulerAngles = new Vector3(0, 180.0f, 0);
            }
            
            Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(_houseCameraComponent);
            GameObject[] anchors = GameObject.FindGameObjectsWithTag("Anchor");
            
            int numberOfAnchorsOnScreenThatWillAcceptDraggedObject = 0;
            AnchorPoint chosenAnchorpoint = null;
            
            List<AnchorPoint> availableAnchorPoints = new List<AnchorPoint>();
            foreach (GameObject anchorObj in anchors) 
            {
                AnchorPoint anchorPoint = anchorObj.GetComponent<AnchorPoint>();
                bool childOfDraggedObject = anchorPoint.transform.IsChildOf(draggedObject.transform);
                // Candidates accept the object, are free and are not part of the object itself; an
                // anchor whose AttachedObject is the dragged object also counts, even when not
                // free.
                if ((anchorPoint.AcceptsObject(draggedObject) && anchorPoint.IsFree() && !childOfDraggedObject) ||
                     anchorPoint.AttachedObject == draggedObject)
                {
                    availableAnchorPoints.Add(anchorPoint);
                }
            }

            List<AnchorPoint> visibleAnchorPoints = new List<AnchorPoint>();
            foreach (AnchorPoint anchorPoint in availableAnchorPoints) 
            {
                // First test: the anchor's box must lie at least partly inside the camera frustum.
                if (GeometryUtility.TestPlanesAABB(cameraPlanes, anchorPoint.GetBox().bounds))
                {
                    numberOfAnchorsOnScreenThatWillAcceptDraggedObject++;
                    
                    Vector3 wayToGo = anchorPoint.transform.position - _houseCameraComponent.transform.position;
                    float distanceBetween = wayToGo.magnitude;
                    wayToGo.Normalize();
                    RaycastHit hit;
                    // Second test: a ray on layer 23 toward the anchor; a hit nearer than the
                    // anchor counts as blocking it. With no hit, hit.transform is null and the
                    // anchor is kept.
                    Physics.Raycast(new Ray(_houseCameraComponent.transform.position, wayToGo), out hit, RayCastLength, 1 << 23);
                    if (hit.transform && hit.distance < distanceBetween) 
                    {
                        continue;
                    }
                    
                    visibleAnchorPoints.Add(anchorPoint);
                }
            }
            
            Dictionary<AnchorPoint, Vector2> dictAnchor2D = new Dictionary<AnchorPoint, Vector2>();
            foreach (AnchorPoint anchorPoint in visibleAnchorPoints) 
            {
                Vector3 pos = _houseCameraComponent.WorldToScreenPoint(anchorPoint.transform.position);
                dictAnchor2D.Add(anchorPoint, new Vector2(pos.x, pos.y));
            }
            
            float best2Distance = float.MaxValue;
            foreach(KeyValuePair<AnchorPoint, Vector2> entry in dictAnchor2D)
            {
                // Squared screen distance keeps the ordering without a square root; an anchor at
                // (100, 100) with the mouse at (103, 104) scores 25, and the smallest score wins.
                float dist = (mousePosition - entry.Value).SqrMagnitude();
                if(dist < best2Distance)
                {
                    best2Distance = dist;
                    chosenAnchorpoint = (AnchorPoint)entry.Key;
                }
            }
            
            if (chosenAnchorpoint) 
            {
                // Switching anchors first leaves the old one, which clears _draggedObjectAnchor so
                // the enter below runs in the same frame; choosing the same anchor again triggers
                // neither.
                if (_draggedObjectAnchor && _draggedObjectAnchor != chosenAnchorpoint)
                {
                    OnAnchorLeave(_draggedObject, _draggedObjectAnchor);
                }
                
                if (!_draggedObjectAnchor)
                {
                    OnAnchorEnter(_draggedObject, chosenAnchorpoint);
                }
            } 
            else 
            {
                // With no anchor chosen the object is released from its hover anchor and becomes
                // free again.
                if (_draggedObjectAnchor) 
                {
                    OnAnchorLeave(_draggedObject, _draggedObjectAnchor);
                }
            }
        }
    }
    
    private void UpdatePainting() 
    {
        // Hover tracking for painting uses layer 22; a hit without a PaintableObject leaves the
        // hover state unchanged.
        Transform meshTransform = RayCast(22);
        if (meshTransform) 
        {
            GameObject mesh = meshTransform.gameObject;
            
            PaintableObject paintableObject = mesh.gameObject.GetComponent<PaintableObject>();
            if (paintableObject != null) 
            {
                // Same switch pattern as anchors: leave the old paintable, then enter the new one.
                if (_paintableMouseOver && paintableObject != _paintableMouseOver)
                {
                    OnPaintableLeave(_paintableMouseOver);
                }
                
                if (!_paintableMouseOver)
                {
                    OnPaintableEnter(paintableObject);
                }
            }
        } 
        else 
        {
            if (_paintableMouseOver) 
            {
                OnPaintableLeave(_paintableMouseOver);
            }
        }
    }
    
    public void Update() 
    {
        if (_currentEditorMode == HousingEditorMode.ItemPlacement)
        {
            UpdateItemPlacement();
        }
        else if (_currentEditorMode == HousingEditorMode.Painting)
        {
            UpdatePainting();
        }
    }
    
    private Transform RayCast(int layer) 
    {
        // The ray goes from the edit camera through the mouse position.
        Ray ray = _houseCameraComponent.ScreenPointToRay(Input.mousePosition);
        Debug.DrawRay(ray.GetPoint(RayCastLength), ray.direction, Color.red);
        int layerMask = 1 << layer;
        RaycastHit hit;
        // The hit is read even when the cast misses; its transform is then null, which callers
        // test.
        Physics.Raycast(ray, out hit, RayCastLength, layerMask);
        
        return hit.transform;
    }
    
    private void OnPaintableEnter(PaintableObject paintableObj) 
    {
        LogFacade.debug(LogFacade.Context.HousingEditor, string.Format("OnPaintableEnter({0})", paintableObj.name));
        // Paintables are notified only while paint is held, but the hover is recorded either way.
        if (_draggedObject)
        {
            paintableObj.OnObjectEnter(_draggedObject.GetComponent<HousingPaint>());
        }
        _paintableMouseOver = paintableObj;
    }
    
    private void OnPaintableLeave(PaintableObject paintableObj) 
    {
        LogFacade.debug(LogFacade.Context.HousingEditor, string.Format("OnPaintableLeave({0})", paintableObj.name));
        if (_draggedObject)
        {
            paintableObj.OnObjectLeave(_draggedObject.GetComponent<HousingPaint>());
        }
        _paintableMouseOver = null;
    }
    
    private List<AnchorPoint> GetIntersectingAnchors(HousingObject housingObject)
    {
        List<AnchorPoint> intersectingAnchors = new List<AnchorPoint>();
        // An object without an anchor overlaps nothing and gets an empty list.
        AnchorPoint anchorPoint = housingObject.GetAnchor();
        if (!anchorPoint)
        {
            return intersectingAnchors;
        }
        
        GameObject[] anchorObjects = GameObject.FindGameObjectsWithTag("Anchor");
        foreach (GameObject anchorObject in anchorObjects)
        {
            AnchorPoint otherPoint = anchorObject.GetComponent<AnchorPoint>();
            if (otherPoint == anchorPoint) continue;
            
            Vector3 pointA = anchorPoint.GetCenter();
            Vector3 pointB = otherPoint.GetCenter();
            
            // Cheap sphere test first: anchors whose centers are farther apart than the sum of
            // radii are skipped; radii 1.5 and 1.0 with centers 3 apart fail it.
            float dist = Vector3.Magnitude(pointB - pointA);
            if (dist > otherPoint.GetRadius() + anchorPoint.GetRadius()) 
            {
                continue;
            }

            // Anchors that belong to the object itself are not counted.
            bool childOfDraggedObject = otherPoint.transform.IsChildOf(housingObject.transform);
            if (childOfDraggedObject) 
            {
                continue;
            }
            
            // Survivors must also have overlapping axis-aligned collider bounds; the object's own
            // anchor is never in the list.
            if (anchorPoint.GetBox().bounds.Intersects(otherPoint.GetBox().bounds)) 
            {
                intersectingAnchors.Add(otherPoint);
            }
        }

        return intersectingAnchors;
    }
    
    private void OnAnchorEnter(GameObject obj, AnchorPoint anchorPoint) 
    {
        HousingObject housingObject = obj.GetComponent<HousingObject>();
        
        anchorPoint.OnObjectEnter(housingObject);
        
        HighlightObjects();
        
        // The hover anchor is stored after the anchor is notified and highlighting runs.
        _draggedObjectAnchor = anchorPoint;
    }
    
    private void OnAnchorLeave(GameObject obj, AnchorPoint anchorPoint) 
    {
        HousingObject housingObject = obj.GetComponent<HousingObject>();
        
        anchorPoint.OnObjectLeave(housingObject);
        
        HighlightObjects();
        
        // Clearing the hover lets UpdateItemPlacement enter a different anchor, and makes a drop
        // destroy the object if none is chosen by then.
        _draggedObjectAnchor = null;
    }
    
    public void OnEnter()
    {
        // Logs only while an object is dragged.
        if (_draggedObject)
        {
            LogFacade.debug(LogFacade.Context.HousingEditor, "OnEnter()");
        }
    }

    public void OnExit()
    {
        if (_draggedObject)
        {
            LogFacade.debug(LogFacade.Context.HousingEditor, "OnExit()");
        }
    }

    public void ZoomIn()
    {
        // The zoom direction passes straight to the edit camera.
        _houseCamera.Zoom(true);
    }

    public void ZoomOut()
    {
        _houseCamera.Zoom(false);
    }
    
    private enum HousingEditorMode 
    {
        None,
        Painting,
        ItemPlacement
    }
    
    #region FlashDelegate Functions

    /// <summary>
    /// These Flash delegate callbacks only log their arguments.
    /// </summary>
    public void OnDragObjectNotify(string prefabName)
    {
        LogFacade.debug(LogFacade.Context.HousingEditor, string.Format("HouseEditor.OnDragObject({0})", prefabName));
    }

    public void OnDropObjectNotify(string prefabName)
    {
        LogFacade.debug(LogFacade.Context.HousingEditor, string.Format("HouseEditor.OnDropObject({0})", prefabName));
    }

    public void OnObjectClick(Transform objectClicked)
    {
        LogFacade.debug(LogFacade.Context.HousingEditor, string.Format("HouseEditor.OnObjectClick({0})", objectClicked.name));
    }

    public void OnLeftClickUp(bool clickInside)
    {
          Debug.Log ("OnLeftClickUp");
        LogFacade.debug(LogFacade.Context.HousingEditor, string.Format("HouseEditor.OnLeftClickUp({0})", clickInside));
    }

    public void OnLeftClickDown(bool clickInside)
    {
        LogFacade.debug(LogFacade.Context.HousingEditor, string.Format("HouseEditor.OnLeftClickDown({0})", clickInside));
    }
    
    #endregion
}
