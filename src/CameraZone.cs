/*
 * Describes one follow-camera setup: distance, offsets, angles, target and optional shake and
 * fades. StartCameraZone pushes it to the follow cam and StopCameraZone removes it. Entering or
 * leaving the trigger calls these directly unless IsScriptedCam is set; in that case CameraScript
 * drives them. With fades, the camera change is split across a FadeOver callback, so the switch
 * happens between fading in and fading out.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/CameraControl/CameraZone")]
public class CameraZone : DataComponentAccessor
{
    [MQ]
    public float Distance = 11.0f;
    [MQ]
    public float HeightOffset = 2.0f;
    [MQ]
    public float WidthOffset;
    [MQ]
    public float PitchAngle = 5.0f;
    [MQ]
    public float YawAngle;
    [MQ]
    public float MaxOffsetX = 1.5f;
    [MQ]
    public float MaxOffsetY = 3.5f;
    [MQ]
    public float InTransTime = 1.0f;
    [MQ]
    public float OutTransTime = 1.0f;
    [MQ]
    public bool CamZoneShake;
    [MQ]
    public float CamShakeIntensity = 5;
    [MQ]
    public float CamShakeFrequency = 20;
    [MQ]
    public float CamShakeDuration = 2.5f;
    [MQ]
    public string TargetObject = string.Empty;
    [MQ]
    public bool TargetThisTrigger;
    [MQ]
    public bool FadeOnStop = false;
    [MQ]
    public float FadeInTransTime = 0;
    [MQ]
    public float FadeOutTransTime = 0;
    [MQ]
    public bool IsScriptedCam = false;
    public Transform TargetTransform;
    /// <summary>
    /// Passed unchanged to the follow cam. CameraScript sets it to Highest before starting a
    /// scripted zone.
    /// </summary>
    public FollowCamDefines.FollowCamPriority CamPriority;
    private TriggerHandler _triggerHandler;

    //- ==============================================================================
    void OnTriggerEnter(Collider hit)
    {
        // Events pass to the TriggerHandler only while the component is enabled.
        if(enabled) _triggerHandler.OnTriggerEnter(hit);
    }

    //- ==============================================================================
    void OnTriggerStay(Collider hit)
    {
        if(enabled) _triggerHandler.OnTriggerStay(hit);
    }

    //- ==============================================================================
    void OnTriggerExit(Collider hit)
    {
        if(enabled) _triggerHandler.OnTriggerExit(hit);
    }

    //- ==============================================================================
    private void Start()
    {
        // No stay callback is given, so only enter and exit can start or stop the zone.
        _triggerHandler = new TriggerHandler(TriggerEnterCB, null, TriggerExitCB);
    }

    private void Update()
    {
        _triggerHandler.Update();
    }

    //- ==============================================================================
    private void TriggerEnterCB(Collider hit)
    {
        if(!IsScriptedCam)
        {
            StartCameraZone();
        }
    }

    //- ==============================================================================
    private void TriggerExitCB(Collider hit)
    {
        if(!IsScriptedCam)
        {
            StopCameraZone();
        }
    }
    // ==========================================================================
    public void StartCameraZone()
    {
        if(GameFlow.CameraManager)
        {
            if(CamZoneShake)
            {
                GameFlow.CameraManager.SetCamShake(CamShakeDuration, CamShakeIntensity, CamShakeFrequency);
            }

            if(FadeInTransTime > 0.0f)
            {
                // Registers the settings with a float.MaxValue transition first. FadeOver then
                // reapplies them with a zero transition once the fade-in finishes, and fades back
                // out over FadeOutTransTime.
                SetFollowCam(float.MaxValue);
                GameFlow.CameraManager.FadeOver += new CameraManager.FadeOverHandler(FadeOver);
                GameFlow.CameraManager.PlayCamFade(true, this, FadeInTransTime);
            }
            else
            {
                SetFollowCam(InTransTime);
            }
        }
    } 

    // ==========================================================================
    private void FadeOver(bool fadeIn)
    {
        // Removing a newly built delegate works because delegates compare equal by target and
        // method. This makes the handler a one-shot.
        GameFlow.CameraManager.FadeOver -= new CameraManager.FadeOverHandler(FadeOver);

        SetFollowCam(0.0f);
        GameFlow.CameraManager.PlayCamFade(false, this, FadeOutTransTime);
    }

    private void SetFollowCam(float transitionTime)
    {
        // Target priority: this trigger's transform, then the object named TargetObject (the
        // player if the name is not found), then TargetTransform, then the player.
        Transform target = GameFlow.Player.transform;

        if(TargetThisTrigger)
        {
            target = transform;
        }
        else if(TargetObject != string.Empty)
        {
            GameObject targetObj = GameObject.Find(TargetObject);

            if(targetObj != null)
            {
                target = targetObj.transform;
            }
        }
        else
        {
            if(TargetTransform != null)
            {
                target = TargetTransform;
            }
        }

        GameFlow.CameraManager.GetFollowCam().SetCustomZoneCamSettings(CamPriority, target, Distance, WidthOffset, HeightOffset, MaxOffsetX, MaxOffsetY, PitchAngle, YawAngle, transitionTime, this);
    }
    // ==========================================================================
    public void StopCameraZone()
    {
        if(GameFlow.CameraManager != null)
        {
            if(FadeOnStop)
            {
                GameFlow.CameraManager.FadeOver += new CameraManager.FadeOverHandler(FadeOnStopOver);
                // The fade on stop reuses FadeInTransTime. The settings are removed only in
                // FadeOnStopOver, after the fade completes.
                GameFlow.CameraManager.PlayCamFade(true, this, FadeInTransTime);
            }
            else
            {
                GameFlow.CameraManager.RemoveFollowCamInfo(this);
            }
        }
    } 

    // ==========================================================================
    private void FadeOnStopOver(bool fadeIn)
    {
        GameFlow.CameraManager.FadeOver -= new CameraManager.FadeOverHandler(FadeOnStopOver);
        GameFlow.CameraManager.RemoveFollowCamInfo(this);
        GameFlow.CameraManager.PlayCamFade(false, this, FadeOutTransTime);
    }
}
