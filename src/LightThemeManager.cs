/*
 * Blends three child lights (up, main, back) over time between the values they had when first
 * captured and the targets in a light-change record. ActivateNewLightTransition and
 * ActivateOriginalLightTransition start a ramp. Update then turns the elapsed time into a 0..1
 * factor each frame, rising on entry and falling on exit, stores it in the inherited factor field
 * and passes it to InterpolateLight. SetDarkLight applies a ratio to the lights directly, so
 * SetTransitionData has to be called before it. While enabled, the component registers itself as
 * GameFlow.LightManager.
 */
using UnityEngine;

public class LightThemeManager : UnderwaterLightSwitcher
{
    private float _timeStarted;
    // ------------------------------------------------------------
    // Transition durations
    public float TimeLerpEntry = 2.0f;
    /// <summary>
    /// Update divides the elapsed time by one of these two durations, so both must be positive.
    /// </summary>
    public float TimeLerpExit = 0.3f;
    // ------------------------------------------------------------
    private bool _stopping = true;
    private bool _lerpFinished = true;
    // ------------------------------------------------------------
    private struct ThemeLight
    {
        /// <summary>
        /// The color and intensity stored here are the ratio-0 end of every lerp in SetDarkLight.
        /// </summary>
        public Light Light;
        public Color InitialColor;
        public float InitialIntensity;
    }
    // ------------------------------------------------------------
    // ------------------------------------------------------------
    private bool _initializedParameters = false;
    // Initial Values (lights) on Initialize are stored here
    private ThemeLight _upLight;
    private ThemeLight _mainLight;
    private ThemeLight _backLight;
    // ------------------------------------------------------------

    private LightModifierDefines.LightChangeData _lightChangeData;

    public override void Start()
    {
        base.Start();
        // Runs after base.Start, moving the manager under the current level's folder.
        transform.parent = RoomManager.GetLevelFolder().transform;
    }

    private void Awake()
    {
        GameFlow.LightManager = this;
    }

    private void OnEnable()
    {
        // Re-registering on enable undoes the null set in OnDisable.
        GameFlow.LightManager = this;
    }

    private void OnDisable()
    {
        GameFlow.LightManager = null;
    }

    private void OnApplicationQuit()
    {
        GameFlow.LightManager = null;
    }
    
    private void Update()
    {
        // Without a scene camera the ramp pauses, but _timeStarted is not reset. When the camera
        // returns, the factor jumps to match the full elapsed time.
        if (!_lerpFinished && GameFlow.SceneCamera != null)
        {
            currentHeight = GameFlow.SceneCamera.transform.position.y;

            float time = (_stopping) ? TimeLerpExit : TimeLerpEntry;

            // Explanation: The time can only go from 0 to 1 so when we are going to the water it can't interpolate correcty
            if (_stopping)
            {
                /* We are supposed to exit the water. When a new area is initializing we have to SABOTAGE the light parameters,
                 * putting the time(factor) as 1 so the lights would be set to the new parameters */
                factor = 1 - (Time.time - _timeStarted) / time;
            }
            else
            {
                // Entry counts up. With TimeLerpEntry 2, 1 s after the start the factor is 0.5.
                factor = (Time.time - _timeStarted) / time;
            }

            // Ends transition
            if (factor > 1 || factor < 0)
            {
                // The ramp ends once the factor leaves 0..1. The clamped end value is still
                // applied in this same frame, so the lights land exactly on the end state.
                _lerpFinished = true;
            }
            factor = Mathf.Clamp01(factor);
            InterpolateLight(factor);
        }
    }

    // -------------------------------------------------
    // Set of methods that adapt the base names to the new 
    // LightThemeManager names
    // -------------------------------------------------
    
    public void ActivateNewLightTransition()
    {
        // Entry starts only from an idle, exited state. Calls during an exit ramp or after entry
        // are ignored.
        if (_lerpFinished && _stopping)
        {
            _stopping = false;
            _timeStarted = Time.time;
            _lerpFinished = false;
        }
    }

    public void ActivateOriginalLightTransition()
    {
        // Exit can interrupt an entry ramp. Its factor restarts at 1, so a half-finished entry
        // snaps to full before ramping down.
        if (!_stopping)
        {
            _stopping = true;
            _timeStarted = Time.time;
            _lerpFinished = false;
        }
    }

    // -------------------------------------------------


    public void SetDarkLight(float ratio)
    {
        // The starting point is captured only once, from whatever values the lights have at this
        // first call. Later calls reuse it.
        if (!_initializedParameters)
        {
            _initializedParameters = true;
            GetInitialParamaters();   
        }

        // Intensities and colors each have their own flag. Ratio 0 gives the captured values and
        // ratio 1 gives the targets.
        if (_lightChangeData.AffectLightIntensities)
        {
            _upLight.Light.intensity = Mathf.Lerp(_upLight.InitialIntensity, _lightChangeData.UpLightIntensityTartget, ratio);
            _mainLight.Light.intensity = Mathf.Lerp(_mainLight.InitialIntensity, _lightChangeData.MainLightIntensityTartget, ratio);
            _backLight.Light.intensity = Mathf.Lerp(_backLight.InitialIntensity, _lightChangeData.BackLightIntensityTartget, ratio);
        }

        if (_lightChangeData.AffectLightColors)
        {
            _upLight.Light.color = Color.Lerp(_upLight.InitialColor, _lightChangeData.UpLightColorTartget, ratio);
            _mainLight.Light.color = Color.Lerp(_mainLight.InitialColor, _lightChangeData.MainLightColorTartget, ratio);
            _backLight.Light.color = Color.Lerp(_backLight.InitialColor, _lightChangeData.BackLightColorTartget, ratio);
        }
    }

    public void SetTransitionData(LightModifierDefines.LightChangeData lightChangeData)
    {
        _lightChangeData = lightChangeData;
    }

    private void GetInitialParamaters()
    {
        // The children named "up", "main" and "back" must each exist and carry a Light.
        _upLight.Light = transform.FindChild("up").GetComponent<Light>();
        _upLight.InitialIntensity = _upLight.Light.intensity;
        _upLight.InitialColor = _upLight.Light.color;

        _mainLight.Light = transform.FindChild("main").GetComponent<Light>();
        _mainLight.InitialIntensity = _mainLight.Light.intensity;
        _mainLight.InitialColor = _mainLight.Light.color;

        _backLight.Light = transform.FindChild("back").GetComponent<Light>();
        _backLight.InitialIntensity = _backLight.Light.intensity;
        _backLight.InitialColor = _backLight.Light.color;
    }
}
