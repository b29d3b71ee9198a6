/*
 * Moves and turns the camera each LateUpdate to follow a target transform, keeping each axis
 * inside a band around the target that the active FollowCamSettings define. Start builds one
 * settings entry per mode, and callers wrap a mode's settings, a priority, a target and a blend
 * time in a FollowCamInfo that they register with CameraManager. InitializeCamInterpolation makes
 * an info the destination and records the current pose; the camera then eases its position and
 * angles towards that info's settings and adopts it as current when the blend ends. The first such
 * call snaps instead of easing, and _camOffset is added only after clamping and blending.
 */
using UnityEngine;
using System;

public class FollowCam : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// Half-width of the z band: the camera may stray up to 0.25 either side of target.z minus
    /// Distance before it is pulled back.
    /// </summary>
    private const float MAX_OFFSET_Z = 0.25f;
    #endregion

    #region Inspector

    public float DefaultDistance = 11.5f;

    public float DefaultHeightOffset = 4f;

    public float DefaultWidthtOffset;

    public float DefaultPitchAngle = 7f;

    public float DefaultYawAngle;

    /// <summary>
    /// Half-width of the x band the camera may drift within before it is dragged along; left at 0,
    /// x is locked to the target plus the width offset.
    /// </summary>
    public float DefaultMaxOffsetX;

    /// <summary>
    /// Depth of the y band below its top at HeightOffset; see ComputeYPosition.
    /// </summary>
    public float DefaultMaxOffsetY = 3.5f;

    public UIContainer VideoScreen;

    #endregion Inspector

    private Transform _target;

    /// <summary>
    /// Camera position without _camOffset. It is kept between frames and only clamped when it
    /// leaves a band, which is what makes the camera lag inside the bands.
    /// </summary>
    private Vector3 _camPosition = new Vector3(0, 0, 0);

    private float _camPitchAngle;
    private float _camYawAngle;
    
    private PlaneController _planeController;
    
    #region Interpolation

    /// <summary>
    /// Pose captured when a blend starts, with _camOffset removed so it blends in the same space as
    /// _camPosition.
    /// </summary>
    private Vector3 _fromCamPos;
    private float _fromCamPitchAngle;
    private float _fromCamYawAngle;
    /// <summary>
    /// Is 0 at the start of a blend and 1 when no blend is running; InterpolateCameraSettings does
    /// nothing while it is exactly 1.
    /// </summary>
    private float _interpolationFactor = 0.0f;
    /// <summary>
    /// Factor gained per second, the inverse of the blend time (see InitializeCamInterpolation).
    /// </summary>
    private float _interpolationSpeed;
    private FollowCamInfo _interpolateToCamInfo;

    #endregion Interpolation
    /// <summary>
    /// While true, the next InitializeCamInterpolation snaps straight to the target instead of
    /// easing, then clears this flag.
    /// </summary>
    private bool _initializeCamera = true;

    private Vector3 _camOffset = new Vector3(0, 0, 0);
    private FollowCamInfo _currentCamInfo;
    /// <summary>
    /// One entry per mode, indexed by the mode's integer value; Start fills every slot.
    /// </summary>
    private FollowCamSettings[] _followCamSettings = new FollowCamSettings[(int)FollowCamDefines.FollowCamModes.Count];
    private Camera _camera;

    #region Accessors

    public Camera Camera
    {
        get { return _camera; }
    }

    public Transform Target
    {
        get { return _target; }
    }

    #region Old Mode Accessors

    public PlaneController PlaneController
    {
        get { return _planeController; }
        set { _planeController = value; }
    }
    #endregion Old Mode Accessors

    #endregion Accessors

    #region Mutators

    public Vector3 GetCamOffset()
    {
        return _camOffset;
    }

    public float GetHeightOffset()
    {
        // Compares the camera's Y against the target's Y, and returns 0 when there is no target.
        return _target ? transform.position.y - _target.position.y : 0f;
    }
    public void SetCamOffset(Vector3 v)
    {
        _camOffset = v;
    }

    public void SetInitializeCamera(bool init)
    {
        _initializeCamera = init;
    }

    #endregion Mutators

    #region Monobehaviour Methods

    /// <summary>
    /// Publishes this object as GameFlow.FollowCamObject while enabled; OnDisable sets it back to
    /// null.
    /// </summary>
    private void Awake()
    {
        GameFlow.FollowCamObject = gameObject;
    }

    private void OnEnable()
    {
        GameFlow.FollowCamObject = gameObject;
    }

    private void OnDisable()
    {
        GameFlow.FollowCamObject = null;
    }

    private void Start()
    {
        _planeController = GetComponent<PlaneController>();

        _camera = GetComponent<Camera>();

        // The modes without settings of their own below (idle, death, NPC...) frame the avatar as
        // the default does; CustomZone is filled again by SetCustomZoneCamSettings.
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.Default] = 
            new FollowCamSettings(DefaultDistance, DefaultHeightOffset, DefaultWidthtOffset, DefaultPitchAngle, DefaultYawAngle, DefaultMaxOffsetX, DefaultMaxOffsetY);

        _followCamSettings[(int)FollowCamDefines.FollowCamModes.JumpUp] = 
            new FollowCamSettings(DefaultDistance, 1f, DefaultWidthtOffset, DefaultPitchAngle, DefaultYawAngle, DefaultMaxOffsetX, 1f);
        
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.JumpDown] = 
            new FollowCamSettings(DefaultDistance, 2f, DefaultWidthtOffset, 4f, DefaultYawAngle, DefaultMaxOffsetX, .5f);
        
        // A close view with no pitch, and with MaxOffsetY 0 the height is locked to 1 above the
        // target.
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.BalanceBalk] =
            new FollowCamSettings(5f, 1f, DefaultWidthtOffset, 0f, DefaultYawAngle, DefaultMaxOffsetX, 0f);
        
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.Sloping] = 
            new FollowCamSettings(DefaultDistance, .5f, DefaultWidthtOffset, DefaultPitchAngle, DefaultYawAngle, DefaultMaxOffsetX, DefaultMaxOffsetY);

        // for Metamorphosis
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.Metamorphosis] = 
            new FollowCamSettings(DefaultDistance, DefaultHeightOffset, DefaultWidthtOffset, 12f, DefaultYawAngle, 0.75f, 0.75f);
        
        // Cloud
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.Flying] = 
            new FollowCamSettings(6.3f, 2.50f, -2f, 5f, DefaultYawAngle, DefaultMaxOffsetX, 0.0f);
      
        // Flying
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.Flying2] = 
            new FollowCamSettings(10.5f, 2.50f, -4f, 5f, DefaultYawAngle, DefaultMaxOffsetX, 0.0f);
        
        //ElasticPlatform
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.Flying3] = 
            new FollowCamSettings(6.3f, 2.50f, DefaultWidthtOffset, 5f, DefaultYawAngle, DefaultMaxOffsetX, 0.0f);
        
        // Key
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.Key] = 
            new FollowCamSettings(DefaultDistance, DefaultHeightOffset, DefaultWidthtOffset, 0f, DefaultYawAngle, DefaultMaxOffsetX, 0.00f);

        // - X for cannon ball keep up the camera.
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.CannonBall] = 
            new FollowCamSettings( 7f, DefaultHeightOffset, DefaultWidthtOffset, 10f, DefaultYawAngle, DefaultMaxOffsetX, DefaultMaxOffsetY);
 
        // EndCutSceneCam
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.CutSceneCam] = 
            new FollowCamSettings( 15f, 8f, DefaultWidthtOffset, 10f, DefaultYawAngle, DefaultMaxOffsetX, DefaultMaxOffsetY);
        // Each empty slot gets its own copy of Default, so later edits to one mode's entry leave
        // the others unchanged.
        for (int mode = 0; mode < _followCamSettings.Length; mode++)
            if (_followCamSettings[mode] == null)
                _followCamSettings[mode] = new FollowCamSettings(_followCamSettings[(int)FollowCamDefines.FollowCamModes.Default]);

        // toggle full screen effects
        bool effects = (GameFlow.CurrentGameQualitySettings > GameFlow.GameQualitySettings.Low);

        // turn off gaussian blur if settings are low
        GlowEffect glowEffect = GetComponent<GlowEffect>();
        // Effects stay on only when quality is above Low; the glow component is not touched on the
        // OS X web player.
        if (glowEffect != null && Application.platform != RuntimePlatform.OSXWebPlayer)
        {
            glowEffect.enabled = effects;
        }

        // turn off shockwave effect if settings are low
        ShockwaveFX shockwaveFx = GetComponent<ShockwaveFX>();
        if (shockwaveFx != null)
        {
            shockwaveFx.enabled = effects;
        }
    }

    /// <summary>
    /// Clamps x into [target.x + WidthOffset − MaxOffsetX, target.x + WidthOffset + MaxOffsetX].
    /// Example: target.x 10, WidthOffset −2 and MaxOffsetX 1 give [7, 9], so a camera at 12 moves
    /// to 9 and one at 8 stays put.
    /// </summary>
    private void ComputeXPosition()
    {
        if (_camPosition.x > _target.position.x + _currentCamInfo.Settings.WidthOffset + _currentCamInfo.Settings.MaxOffsetX)
        {
            _camPosition.x = _target.position.x + _currentCamInfo.Settings.WidthOffset + _currentCamInfo.Settings.MaxOffsetX;
        }

        else if (_camPosition.x < _target.position.x + _currentCamInfo.Settings.WidthOffset - _currentCamInfo.Settings.MaxOffsetX)
        {
            _camPosition.x = _target.position.x + _currentCamInfo.Settings.WidthOffset - _currentCamInfo.Settings.MaxOffsetX;
        }
    }

    /// <summary>
    /// The y band hangs MaxOffsetY deep below its top at target.y + HeightOffset. With the defaults
    /// 4 and 3.5 and target.y 0 it is [0.5, 4]: a camera at 5 drops to 4 and one at 0 rises to 0.5.
    /// </summary>
    private void ComputeYPosition()
    {
        if (_camPosition.y > _target.position.y + _currentCamInfo.Settings.HeightOffset)
        {
            _camPosition.y = _target.position.y + _currentCamInfo.Settings.HeightOffset;
        }

        else if (_camPosition.y < _target.position.y + _currentCamInfo.Settings.HeightOffset - _currentCamInfo.Settings.MaxOffsetY)
        {
            _camPosition.y = _target.position.y + _currentCamInfo.Settings.HeightOffset - _currentCamInfo.Settings.MaxOffsetY;
        }
    }

    /// <summary>
    /// With Distance 11.5 and target.z 0 the allowed z range is [−11.75, −11.25].
    /// </summary>
    private void ComputeZPosition()
    {
        if (_camPosition.z > _target.position.z - _currentCamInfo.Settings.Distance + MAX_OFFSET_Z)
        {
            _camPosition.z = _target.position.z - _currentCamInfo.Settings.Distance + MAX_OFFSET_Z; 
        }

        else if (_camPosition.z < _target.position.z - _currentCamInfo.Settings.Distance - MAX_OFFSET_Z)
        {
            _camPosition.z = _target.position.z - _currentCamInfo.Settings.Distance - MAX_OFFSET_Z; 
        }
    }

    /// <summary>
    /// Angles come straight from the settings with no lag; a running blend overwrites them later in
    /// the same frame.
    /// </summary>
    private void ComputeCameraOrientation()
    {
        _camPitchAngle = _currentCamInfo.Settings.PitchAngle;
        _camYawAngle = _currentCamInfo.Settings.YawAngle;
    }

    /// <summary>
    /// Without a target, _camPosition is left as it was.
    /// </summary>
    private void ComputeCameraPosition()
    {
        if (_target != null)
        {
            ComputeXPosition();
            ComputeYPosition();
            ComputeZPosition();
        }
    }

    /// <summary>
    /// Advances the blend and eases it with s = (sin(fπ − π/2) + 1) / 2, which moves slowly at both
    /// ends: f 0.25 gives about 0.15 and f 0.5 gives 0.5.
    /// </summary>
    private void InterpolateCameraSettings()
    {
        if (_interpolationFactor != 1.0f)
        {
            _interpolationFactor = _interpolationFactor +_interpolationSpeed*Time.deltaTime;
            _interpolationFactor = Mathf.Clamp(_interpolationFactor, 0.0f, 1.0f);

            float s = Mathf.Sin( _interpolationFactor * Mathf.PI -Mathf.PI*.5f) + 1;
            s = 0.5f * s;

            // The destination info is made current only for these clamps, so _camPosition is
            // fitted into its bands, and then the old info is restored.
            FollowCamInfo fromCam = _currentCamInfo;

            _currentCamInfo = _interpolateToCamInfo;
            ComputeCameraPosition();

            _currentCamInfo = fromCam;

            // A blend into default mode aims at the top of the y band rather than anywhere inside
            // it.
            if (_interpolateToCamInfo.Mode == FollowCamDefines.FollowCamModes.Default)
            {
                _camPosition.y = _target.position.y + _interpolateToCamInfo.Settings.HeightOffset;
            }

            // Blends from the pose captured at the start towards this frame's clamped destination;
            // since _camPosition is kept, the next frame starts from this blended point.
            _camPosition = (1-s) * _fromCamPos + s * _camPosition;
            _camPitchAngle = (1-s) * _fromCamPitchAngle + s * _interpolateToCamInfo.Settings.PitchAngle;
            _camYawAngle = (1-s) * _fromCamYawAngle + s * _interpolateToCamInfo.Settings.YawAngle;

            // The destination becomes current only when the blend ends, so until then
            // ComputeCameraPosition still clamps against the old info's bands.
            if (_interpolationFactor >= 1f)
            {
                _currentCamInfo = _interpolateToCamInfo;
            }
        }
    }
   
    /// <summary>
    /// Runs after every Update in the frame, so the target's movement is already applied. With no
    /// current info, nothing moves here and CameraManager is asked to update once spawning is done.
    /// </summary>
    public void LateUpdate()
    {
        // No camera info or target, have the camera manager process
        if (_currentCamInfo == null && GameFlow.SpawnDone)
        {
            GameFlow.CameraManager.UpdateCamInterpolation();
        }
        else if (_currentCamInfo != null)
        {
            // While the debug camera is on, this component leaves the transform alone.
            if (GameFlow.DebugToolsManager == null || !GameFlow.DebugToolsManager.DebugCam)
            {
                // The order matters: clamps and angles from the current settings come first, and
                // the blend then overwrites them, so a running blend decides the final pose.
                ComputeCameraPosition();
                ComputeCameraOrientation();
                InterpolateCameraSettings();

                transform.position = _camPosition + _camOffset;

                // Rotation is left unchanged when localRotation.y is NaN.
                if (!float.IsNaN(transform.localRotation.y))
                {
                    // The y term is always zero, so the rotation is reset to identity, then yaw is
                    // applied and pitch is applied about the already turned local x axis.
                    transform.localRotation = Quaternion.Euler(new Vector3(0f,
                                                                           Mathf.Sign(transform.localRotation.y) * 0f,
                                                                           0f));
                    transform.Rotate(new Vector3(0f, _camYawAngle, 0f));
                    transform.Rotate(new Vector3(_camPitchAngle, 0f, 0f));
                }

                if (GameFlow.CameraManager != null)
                {
                    GameFlow.CameraManager.UpdateCameraShake(gameObject.transform);
                    GameFlow.CameraManager.UpdateFade();
                }
            }
        }
    }
    #endregion Monobehaviour Methods
    
    #region Public Methods

    /// <summary>
    /// Takes width before height, unlike the settings constructor; the call below puts each in its
    /// place.
    /// </summary>
    public void SetCustomZoneCamSettings(
        FollowCamDefines.FollowCamPriority priority, Transform target, 
        float distance, float widthOffset, float heightOffset, float maxOffsetX, float maxOffsetY, 
        float pitchAngle, float yawAngle, float interpTime, object owner)
    {
        FollowCamSettings settings = 
            new FollowCamSettings(distance, heightOffset, widthOffset, pitchAngle, yawAngle, maxOffsetX, maxOffsetY);
        SetCustomZoneCamSettings(priority,target,settings,interpTime,owner);
    }

    /// <summary>
    /// Overwrites the shared CustomZone slot and then registers an info that holds a copy of it, so
    /// custom-zone infos registered earlier keep their own values.
    /// </summary>
    public void SetCustomZoneCamSettings(
        FollowCamDefines.FollowCamPriority priority, Transform target, FollowCamSettings camSettings, float interpTime, object owner)
    {
        _followCamSettings[(int)FollowCamDefines.FollowCamModes.CustomZone] = camSettings;
        GameFlow.CameraManager.AddFollowCamInfo(new FollowCamInfo(
            _followCamSettings[(int)FollowCamDefines.FollowCamModes.CustomZone], FollowCamDefines.FollowCamModes.CustomZone, priority, target, interpTime, owner));
    }

    public void SetCamSetting( FollowCamDefines.FollowCamModes mode, FollowCamDefines.FollowCamPriority priority, 
        Transform target, float time, object owner)
    {   
        GameFlow.CameraManager.AddFollowCamInfo(
            new FollowCamInfo(_followCamSettings[(int)mode], mode, priority, target, time, owner));
    }

    /// <summary>
    /// Registers the info and starts its blend at once rather than waiting for CameraManager;
    /// InterpolationTime is replaced with 1, so the blend takes one second.
    /// </summary>
    public void SetCamSettingWithInterpolation(FollowCamDefines.FollowCamModes mode, 
        FollowCamDefines.FollowCamPriority priority, Transform target, float time, object owner)
    {
        FollowCamInfo followCamInfo =
        new FollowCamInfo(_followCamSettings[(int)mode], mode, priority, target,  time, owner);

        followCamInfo.InterpolationTime = 1.0f;

        GameFlow.CameraManager.AddFollowCamInfo(followCamInfo);
        
        InitializeCamInterpolation(followCamInfo);
    }

    /// <summary>
    /// Makes followCamInfo the blend destination and records the pose to blend from.
    /// </summary>
    public void InitializeCamInterpolation(FollowCamInfo followCamInfo)
    {
        _target = followCamInfo.Target;
        _interpolationFactor = 0.0f;
        
        if (_initializeCamera)
        {
            // First use: the camera is placed at once at the width, height and distance offsets
            // from the target, the info becomes current, and the factor is set to 1 so no easing
            // follows.
            _currentCamInfo = followCamInfo;

            _camPosition.x = _target.position.x + _currentCamInfo.Settings.WidthOffset;
            _camPosition.y = _target.position.y + _currentCamInfo.Settings.HeightOffset;
            _camPosition.z = _target.position.z + _currentCamInfo.Settings.Distance;
            transform.position = _camPosition;

            _initializeCamera = false;
            _interpolationFactor = 1.0f;
        }

        _interpolateToCamInfo = followCamInfo;

        // Zero or negative time gives a speed that pushes the factor to 1 on the next frame, where
        // the clamp caps it. Single.MaxValue gives speed 0, which holds the camera at the starting
        // pose and never completes the blend. Otherwise, for example, 0.5 seconds gives 2 per
        // second.
        if (followCamInfo.InterpolationTime <= 0f)
        {
            _interpolationSpeed = Single.MaxValue;
        }
        else if (followCamInfo.InterpolationTime == Single.MaxValue)
        {
            _interpolationSpeed = 0f;
        }
        else
        {
            _interpolationSpeed = 1.0f / followCamInfo.InterpolationTime;
        }
        
        // The offset is removed so that the blend does not add it a second time.
        _fromCamPos = transform.position - _camOffset;
        _fromCamPitchAngle = _camPitchAngle;
        _fromCamYawAngle = _camYawAngle;
    }

    public bool InCamFOV(Vector3 objectPosition)
    {
        // Returns false with no target; otherwise the answer comes from comparing the object's
        // distance to the target with a radius that grows with the camera's z distance from the
        // target.
        if (_target != null)
        {
            bool ret = false;

            float angle = _camera.fieldOfView / 2;
            float zdiff = Mathf.Abs(objectPosition.z - _target.transform.position.z);
            float sqrDistance = (objectPosition - _target.transform.position).sqrMagnitude;
            float oppositeSide = Mathf.Tan(angle * Mathf.Deg2Rad) * zdiff;
            
            if (sqrDistance < oppositeSide * oppositeSide)
                ret = true;
            
            float angle2 = _camera.fieldOfView/2;
            float zdiff2 = Mathf.Abs(transform.position.z - _target.transform.position.z);
            float sqrDistance2 = (objectPosition - _target.transform.position).sqrMagnitude;
            // Example: fieldOfView 60 gives 30 degrees, 0.5236 radians, arctangent about 0.482.
            // With the camera 11.5 from the target in z the radius is about 11.09, and the 1.5
            // factor on its square accepts objects within about 13.6 units of the target.
            float oppositeSide2 = Mathf.Atan(angle2*Mathf.Deg2Rad) * zdiff2 * 2;
            
            if (sqrDistance2 < oppositeSide2 * oppositeSide2 * 1.5f)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Default-mode info that follows the player with Lowest priority and a half-second blend; it
    /// is null until GameFlow.Player exists.
    /// </summary>
    public FollowCamInfo GetDefaultCamSetting()
    {
        if (GameFlow.Player != null)
        {
            return new FollowCamInfo(_followCamSettings[(int)FollowCamDefines.FollowCamModes.Default], FollowCamDefines.FollowCamModes.Default, FollowCamDefines.FollowCamPriority.Lowest, GameFlow.Player.transform, 0.5f, this);
        }
        return null;
    }

    /// <summary>
    /// Plays the first VideoController found on this object or its children; without one it only
    /// logs.
    /// </summary>
    public void PlayVideo()
    {
        VideoController videoController = GetComponentInChildren<VideoController>();
        if(videoController == null)
        {
            Debug.Log("LDI:FollowCam.PlayVideo ");
            return;
        }
        videoController.Play();
    }

    /// <summary>
    /// Turns off the emitter of each ParticleScript on this object and its children;
    /// ResumeParticles turns them back on.
    /// </summary>
    public void SuspendParticles()
    {
        ParticleScript[] particleScripts = GetComponentsInChildren<ParticleScript>();

        Debug.Log("LDI:FollowCam.SuspendParticles " + particleScripts.Length);
        foreach(ParticleScript ps in particleScripts)
        {
            ps.EnableEmitter(false);
        }
    }
    public void ResumeParticles()
    {
        ParticleScript[] particleScripts = GetComponentsInChildren<ParticleScript>();

        Debug.Log("LDI:FollowCam.ResumeParticles " + particleScripts.Length);
        foreach(ParticleScript ps in particleScripts)
        {
            ps.EnableEmitter(true);
        }
    }
    #endregion Public Methods

    #region Nested Class FollowCamInfo

    /// <summary>
    /// A camera request: its own copy of the settings, mode, priority, target, blend time and the
    /// requesting Owner; this constructor does not set TimeAdded.
    /// </summary>
    public class FollowCamInfo
    {
        public FollowCamSettings Settings;
        public FollowCamDefines.FollowCamModes Mode;
        public FollowCamDefines.FollowCamPriority Priority;
        public Transform Target;
        public float InterpolationTime;
        public float TimeAdded;
        public object Owner;

        public FollowCamInfo(FollowCamSettings settings, FollowCamDefines.FollowCamModes mode, FollowCamDefines.FollowCamPriority priority, Transform target, float interpolationTime, object owner)
        {
            // Copied so that later changes to a mode's shared entry do not alter requests already
            // made.
            Settings = new FollowCamSettings(settings);
            Mode = mode;
            Priority = priority;
            Target = target;
            InterpolationTime = interpolationTime;
            Owner = owner;
        }

        public override string ToString()
        {
            return string.Format(
                "Distance: {0}, HeightOffset: {1}, WidthOffset: {2}, PitchAngle: {3}, YawAngle: {4}, MaxOffsetX: {5}, MaxOffsetY: {6}, Mode: {7}, Priority: {8}, Target: {9}, InterpolationTime: {10}, Owner: {11}",
                Settings.Distance, Settings.HeightOffset, Settings.WidthOffset, Settings.PitchAngle, Settings.YawAngle, Settings.MaxOffsetX, Settings.MaxOffsetY, Mode, Priority, Target, InterpolationTime, Owner
                                 );
        }
    }
    #endregion Nested Class FollowCamInfo

    #region Nested Class FollowCamSettings

    /// <summary>
    /// Framing for one mode: ComputeZPosition keeps the camera near target.z minus Distance, the
    /// height and width offsets place the band centres, the angles are in degrees, and MaxOffsetX
    /// and MaxOffsetY size the x and y bands.
    /// </summary>
    [Serializable]
    public class FollowCamSettings
    {
        public float Distance;
        public float HeightOffset;
        public float WidthOffset;
        public float PitchAngle;
        public float YawAngle;
        public float MaxOffsetX;
        public float MaxOffsetY;
        
        public FollowCamSettings(float distance, float heightOffset, float widthOffset, 
            float pitchAngle, float yawAngle, float maxOffsetX, float maxOffsetY)
        {
            Distance      = distance;
            HeightOffset  = heightOffset;
            WidthOffset   = widthOffset;
            PitchAngle    = pitchAngle;
            YawAngle      = yawAngle;
            MaxOffsetX    = maxOffsetX;
            MaxOffsetY    = maxOffsetY;
        }

        /// <summary>
        /// Field-by-field copy, used wherever a mode's entry must not be shared.
        /// </summary>
        public FollowCamSettings(FollowCamSettings fcs)
        {
            Distance      = fcs.Distance;
            HeightOffset  = fcs.HeightOffset;
            WidthOffset   = fcs.WidthOffset;
            PitchAngle    = fcs.PitchAngle;
            YawAngle      = fcs.YawAngle;
            MaxOffsetX    = fcs.MaxOffsetX;
            MaxOffsetY    = fcs.MaxOffsetY;
        }
    }
    #endregion Nested Class FollowCamSettings
}
