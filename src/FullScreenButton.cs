/*
 * Switches the game between windowed and full-screen mode and keeps the button's textures in step
 * with the real screen state. Start applies the configured mode through SetFullScreen. Update
 * redraws the icon when the mode was changed some other way, reports resolution changes and runs
 * down the cooldown that SetFullScreen starts. FullScreen, the method named by MessageOnClick,
 * toggles the mode only once that cooldown has run out.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/Buttons/Others/EmoteButton")]
public class FullScreenButton : UIButton
{
    /// <summary>
    /// Seconds after a mode change during which FullScreen ignores further toggles.
    /// </summary>
    private const float COOLDOWN_PERIOD = 1.0f;

    ///The sprite textures
    //0-1 is UnityEngine.Screen.fullScreen is false,true
    public Texture2D[] NormalTexture;
    public Texture2D[] OnClickTexture;
    public Texture2D[] OnHoverTexture;
    public Texture2D[] InspectTexture;

    /// <summary>
    /// Remaining cooldown in seconds; SetFullScreen sets it and each Update lowers it by the frame
    /// time.
    /// </summary>
    float _coolDownTime;
    private UIInspector _UIInspector;
    /// <summary>
    /// Width divided by height of Screen.currentResolution, taken once in Awake; AdjustGameScreen
    /// compares it with a 4:3 target.
    /// </summary>
    float windowNativeAspect = 1.0f;
    Resolution _currentResolution = new Resolution();

    public override void Awake()
    {
        base.Awake();
        windowNativeAspect = Screen.currentResolution.width / (float)Screen.currentResolution.height;
    }

    public override void Start()
    {
        base.Start();

        MessageOnClick = "FullScreen";
        _UIInspector = gameObject.GetComponent<UIInspector>();
        
        //track resolution
        _currentResolution.width = 0;
        _currentResolution.height = 0;
        
        bool fullscreen = false;
        // Outside standalone builds the game always starts windowed.
        if(Configuration.IsStandalone)
            fullscreen = Configuration.IsFullScreen;

        SetFullScreen(fullscreen);
    }

    public override void Update()
    {
        //check our custom fullscreen state against Unity's, in case the player used a native method to change state
        if (NormalTexture[Screen.fullScreen ? 1 : 0] != Style.normal.background)
            RedrawFullScreenIcon(Screen.fullScreen);


        if (_currentResolution.width != Screen.currentResolution.width || _currentResolution.height != Screen.currentResolution.height) {
            _currentResolution = Screen.currentResolution;
            // Reports the new mode as fullscreen or normal. When windowed, it also calls the
            // page's returnFromFullscreen function through Application.ExternalCall.
            Omniture.LogOmniture("mq.user.setClientDisplayMode", new object[] { Screen.fullScreen ? "fullscreen" : "normal" });
            
            if(!Screen.fullScreen)
                Application.ExternalCall("mq.client.returnFromFullscreen");
        }
        base.Update();

        if (_coolDownTime > 0)
            _coolDownTime -= Time.deltaTime;
    }

    private void AdjustGameScreen() {
        if(GameFlow.CameraManager != null && GameFlow.CameraManager.GetFollowCam() != null && GameFlow.CameraManager.GetFollowCam().Camera != null) {
            Rect _viewPortRect = new Rect (0.0f, 0.0f, 1.0f, 1.0f);
            if(Screen.fullScreen) {
                /*
                 * Determine if our window is:
                 *   - Taller than it should be 
                 *   - Wider than it should be 
                 *   - Perfect as is 
                 * 
                 * To do this we first determine our target Viewport Aspect Ratio
                 * Please remember we are comparing a ratio.
                 * */
                float viewPortAspect =  1.3333334f;
                // Example: a 1920x1080 display gives 1.7778 / 1.3333 = 1.3333, which takes the
                // else branch.
                float renderingAspect = windowNativeAspect / viewPortAspect;
                
                // Below 1 the display is narrower than 4:3, so the viewport keeps full width and
                // is letterboxed with equal bars at top and bottom.
                if (renderingAspect < 1.0f ) {
                    _viewPortRect.width = 1.0f;
                    _viewPortRect.height = renderingAspect; 
                    _viewPortRect.x = 0.0f; 
                    _viewPortRect.y = ( 1.0f - renderingAspect ) / 2.0f ; 
                } else {
                    // Pillarbox case: for the 1.3333 example, width becomes 0.75 and x becomes
                    // 0.125, which centres the 4:3 image.
                    float present = 1.0f / renderingAspect; 
                    _viewPortRect.width = present;
                    _viewPortRect.height = 1.0f; 
                    _viewPortRect.x = ( 1.0f - present ) / 2.0f ; 
                    _viewPortRect.y = 0.0f; 
                }
            }
            if (Debug.isDebugBuild)
                Debug.Log(string.Format("FullScreenButton.cs: AdjustGameScreen(): Setting a camera rect of (x: {0}, y: {1}, width: {2}, height: {3})", _viewPortRect.x, _viewPortRect.y, _viewPortRect.width, _viewPortRect.height));
            // In windowed mode the rect stays at the full 0..1 size set above.
            GameFlow.CameraManager.GetFollowCam().Camera.rect = _viewPortRect;
        }            
    }

    private void EnableUI(bool enable) {
        if(enable)
            RedrawFullScreenIcon(Screen.fullScreen);
    }


    private void RedrawFullScreenIcon(bool isFullScreen)
    {
        // Each of the four texture arrays must hold at least two entries, or these lookups throw.
        int iIsFullScreen = isFullScreen ? 1 : 0;
        ChangeNormalBackground(NormalTexture[iIsFullScreen]);
        FlashOnClick = OnClickTexture[iIsFullScreen];
        HoverFX = OnHoverTexture[iIsFullScreen];

        if (_UIInspector != null)
            _UIInspector.InspectIcon = InspectTexture[iIsFullScreen];
    }

    private void FullScreen()
    {
        if (_coolDownTime <= 0)
            SetFullScreen(!Screen.fullScreen);
    }

    public void SetFullScreen(bool enable)
    {
        // The icon shows the requested state at once, even when no change is needed or before
        // Unity has applied the switch.
        RedrawFullScreenIcon(enable);

        // Only a real change resets the resolution and starts the cooldown, so asking for the
        // current mode changes nothing else.
        if (enable != Screen.fullScreen)
        {
            int requestedWidth = Mathf.FloorToInt(GameGlobals.REQUESTED_SCREEN_WIDTH);
            int requestedHeight = Mathf.FloorToInt(GameGlobals.REQUESTED_SCREEN_HEIGHT);
            Screen.SetResolution(requestedWidth, requestedHeight, enable);
            
            if (Debug.isDebugBuild)
                Debug.Log(string.Format("FullScreenButton.cs: SetFullScreen(): Setting the resolution of the game to a width of: {0}, a height of: {1} and a full screen value of: {2}", requestedWidth, requestedHeight, enable));

            _coolDownTime = COOLDOWN_PERIOD;
        }
    }
}
