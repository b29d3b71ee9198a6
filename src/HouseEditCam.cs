/*
 * Pans the camera by mouse drag with inertia and zooms it between three fixed z depths. OnGUI
 * starts a pan on a left-button press and records the mouse position. While the button is held,
 * Update moves the camera by the mouse delta each frame, and after release it keeps the camera
 * gliding at a decaying speed. Zoom picks the next mode and SetMode starts an eased move to that
 * mode's depth. Both are ignored while a pan or a zoom is under way, and Update handles a zoom
 * before any pan.
 */
using UnityEngine;

public class HouseEditCam : MonoBehaviour
{
    private struct HouseEditCamSettings
    {
        public float Distance;
        public float ZoomDuration;
    };

    private Vector3 _panPoint = new Vector3();
    private bool _isPanning = false;

    private bool _hasPanned = false;
    
    private Vector3 _cameraSpeed = new Vector3();
    public float DragSpeed = .01f;
    public float DragSpeedDecay = .9f;
    /// <summary>
    /// A released pan stops once its per-frame speed falls below this value.
    /// </summary>
    private float _cameraSpeedEpsilon = 0.002f;

    private Camera _camera;
    private Vector3 _from = new Vector3();
    private Vector3 _to = new Vector3();
    private float _currentTime = 0.0f;
    private float _zoomDuration = .5f;
    private HouseEditCamSettings[] _settings = new HouseEditCamSettings[(int)HouseEditCamDefines.HouseEditCamModes.Count];

    private HouseEditCamDefines.HouseEditCamModes _currentMode = HouseEditCamDefines.HouseEditCamModes.Zoom_Level01;

    private bool _isTransitioning = false;

    public bool HasPanned()
    {
        return _hasPanned;
    }

    public void Start()
    {
        _camera = GetComponent<Camera>();

        // Depths are absolute z positions, not offsets: a zoom keeps x and y and moves z to −10,
        // −20 or −30.
        _settings[(int)HouseEditCamDefines.HouseEditCamModes.Zoom_Level01].Distance = -10;
        _settings[(int)HouseEditCamDefines.HouseEditCamModes.Zoom_Level01].ZoomDuration = _zoomDuration;

        _settings[(int)HouseEditCamDefines.HouseEditCamModes.Zoom_Level02].Distance = -20;
        _settings[(int)HouseEditCamDefines.HouseEditCamModes.Zoom_Level02].ZoomDuration = _zoomDuration;

        _settings[(int)HouseEditCamDefines.HouseEditCamModes.Zoom_Level03].Distance = -30;
        _settings[(int)HouseEditCamDefines.HouseEditCamModes.Zoom_Level03].ZoomDuration = _zoomDuration;
    }

    public void OnGUI()
    {
        Event e = Event.current;
        if (e.isMouse)
        {
            HandleMouse(e);
        }
    }

    private void HandleMouse (Event e)
    {
        if ( e.button == 0 && e.type == EventType.MouseDown)
        {
            _isPanning = true;
            _hasPanned = false;
            _panPoint = Input.mousePosition;
        }
    }

    public void Update()
    {
        if (_isTransitioning)
        {
            // SmoothStep clamps s to [0, 1] and eases at both ends; with the 0.5 second duration,
            // 0.25 seconds in puts the camera halfway.
            float s = _currentTime / _settings[(int)_currentMode].ZoomDuration;

            _camera.transform.position = new Vector3(
                Mathf.SmoothStep(_from.x, _to.x, s),
                Mathf.SmoothStep(_from.y, _to.y, s),
                Mathf.SmoothStep(_from.z, _to.z, s));
            _currentTime = _currentTime + Time.deltaTime;

            if (_currentTime >= _settings[(int)_currentMode].ZoomDuration)
            {
                _isTransitioning = false;
            }
        }
        else if (_isPanning)
        {
            if (Input.GetMouseButton(0))
            {
                Vector3 currPanPoint = Input.mousePosition;
                Vector3 diff = currPanPoint - _panPoint;
                
                // We have panned beyond a point. Used in HouseObject.OnMouseUp
                if (diff != Vector3.zero)
                    _hasPanned = true;
                
                // The camera moves opposite to the mouse delta. The step is per frame, not scaled
                // by Time.deltaTime, and it is kept as the glide speed for when the button is
                // released.
                _cameraSpeed = -diff * DragSpeed;

                transform.position += _cameraSpeed;
                _panPoint = currPanPoint;
            }
            else
            {
                transform.position += _cameraSpeed;
                // With decay 0.9, a release speed of 0.05 per frame falls below 0.002 after 31
                // frames.
                _cameraSpeed *= DragSpeedDecay;
                
                if (_cameraSpeed.magnitude < _cameraSpeedEpsilon)
                {
                    _isPanning = false;
                }
            }
        }
    }

    private void SetMode(HouseEditCamDefines.HouseEditCamModes mode)
    {
        if (!_isTransitioning && !_isPanning)
        {
            _isTransitioning = true;
            _currentMode = mode;
            _currentTime = 0.0f;

            _from = transform.position;
            _to = new Vector3(_from.x, _from.y, _settings[(int)_currentMode].Distance);

            Debug.Log("HouseEditCam.SetMode(" + mode + ") from: " + _from + " to " + _to);
        }
    }

    public void Zoom(bool isIn)
    {
        if (!_isTransitioning && !_isPanning)
        {
            HouseEditCamDefines.HouseEditCamModes newMode = _currentMode;
            // Zooming in lowers the mode by one and zooming out raises it. The step wraps past
            // either end: beyond the last mode it goes to Zoom_Level01, and below Zoom_Level01 it
            // goes to Zoom_Level03.
            newMode += isIn ? -1 : +1;
            if (newMode >= HouseEditCamDefines.HouseEditCamModes.Count)
            {
                newMode = HouseEditCamDefines.HouseEditCamModes.Zoom_Level01;
            }
            else if (newMode < HouseEditCamDefines.HouseEditCamModes.Zoom_Level01)
            {
                newMode = HouseEditCamDefines.HouseEditCamModes.Zoom_Level03;
            }

            SetMode(newMode);
        }
    }
};
