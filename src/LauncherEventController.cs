/*
 * Syncs a launcher between clients and turns received state into motion. Update eases the
 * LauncherRotator's z rotation toward the last received angle with a spring step, playing the
 * aiming sound while it turns. The Generate methods compare the LauncherController's current
 * animation and angle with the last sent values and queue events only on change. ProcessSyncEvent
 * dispatches incoming trigger, animation and rotation events to the matching ProcessEvent
 * overload.
 */
using UnityEngine;
using System;


[AddComponentMenu("GameObjects/Launchers/LauncherEventController")]
public class LauncherEventController : EventController
{

    private LauncherController _launcherController;
    private AnimationController _animationController;
    private string _oldAnimName = string.Empty;
    private float _oldAnimSpeed = 1.0f;
    private float _oldAngle;
    private float _aimedAngle;
    private InteractionKeyTrigger _interactionKeyTrigger;

    public override void Start()
    {
        base.Start();

        if (GetComponentInChildren<InteractionKeyTrigger>() != null)
        {
            _interactionKeyTrigger = GetComponentInChildren<InteractionKeyTrigger>();
        }

        _launcherController = GetComponent<LauncherController>();
        // This can still be null if LauncherController.Start has not run yet; ProcessEvent for
        // animations fetches it again.
        _animationController = _launcherController.AnimationController;
    }

    public void Update()
    {
        Vector3 euler = _launcherController.LauncherRotator.rotation.eulerAngles;

        // eulerAngles.z is in 0..360 while the aimed angle may be negative, so the difference is
        // wrapped to the shortest turn before testing for arrival.
        float diffAngle = Mathf.Abs(Mathf.DeltaAngle(euler.z, _aimedAngle));
        if (diffAngle >= 360.0f)
            diffAngle -= 360.0f;

        // Within 0.05 degrees the rotator counts as arrived, and the aiming sound is stopped
        // instead.
        if (diffAngle > 0.05f)
        {
            // The aiming sound starts only while someone is seated, and is not restarted if it is
            // already playing.
            if (_launcherController.IsPlayerInLauncher)
            {
                if (_launcherController.AimingSound != string.Empty)
                {
                    if (!_launcherController.SoundController.IsSoundPlaying(_launcherController.AimingSound))
                    {
                        _launcherController.SoundController.PlaySound(_launcherController.AimingSound, this.transform, -1, true, 1.0f);
                    }
                }
            }

            // Both angles are shifted by 180 so they share one 0..360 range: euler.z 350 becomes
            // 170, and an aimed -10 also becomes 170.
            float from = (euler.z + 180.0f) % 360.0f;
            float to = _aimedAngle + 180.0f;

            // Springing from this shifted value and subtracting 180 below gives a signed angle
            // again.
            float z = CriticallyDampedSpring1D(100.0f, from, to);

            z -= 180.0f;

            Quaternion qrot = _launcherController.LauncherRotator.rotation;
            euler.z = z;
            qrot = Quaternion.Euler(euler);
            _launcherController.LauncherRotator.rotation = qrot;

            if (_launcherController.UILauncher != null)
            {
                _launcherController.UILauncher.CurrentAngle = -z;
            }
        }
        else
        {
            if (_launcherController.AimingSound != string.Empty)
            {
                if (_launcherController.SoundController.IsSoundPlaying(_launcherController.AimingSound))
                {
                    _launcherController.SoundController.StopSoundByName(_launcherController.AimingSound);
                }
            }
        }

        // Without a room manager, events are generated directly here every frame.
        if (_roomManager == null)
        {
            GenerateAnimationEvent();
            GenerateRotationEvent();
        }
    }

    protected override void GenerateSyncEvent()
    {
        GenerateAnimationEvent();
        GenerateRotationEvent();
    }

    protected void GenerateAnimationEvent()
    {
        // Comparing with the last sent name and speed means an event goes out only on change, so a
        // steady charge sends nothing.
        if (_launcherController.CurrentAnimName != _oldAnimName
            || _launcherController.CurrentAnimSpeed != _oldAnimSpeed)
        {

            _oldAnimName = _launcherController.CurrentAnimName;
            _oldAnimSpeed = _launcherController.CurrentAnimSpeed;
            // Names containing slave, such as chargingslave, go to the server only, with slave
            // removed. Others then play charging, while this client does not replay it.
            if(_launcherController.CurrentAnimName.Contains("slave"))
            {
                Animation_SyncEvent animationEvent = new Animation_SyncEvent(_objectID, Clock.time, false, _launcherController.CurrentAnimName.Replace("slave", string.Empty), _launcherController.CurrentAnimSpeed, 0, 0);
                AddSyncEventInServerQueue(animationEvent);
            }
            else if(_launcherController.CurrentAnimName.Contains("charging"))
            {
                Animation_SyncEvent animationEvent = new Animation_SyncEvent(_objectID, Clock.time, false, _launcherController.CurrentAnimName, _launcherController.CurrentAnimSpeed, 0, 0);
                AddSyncEventInLocalQueue(animationEvent);
            }
            else
            {
                // Other clips, such as getin and launching, are applied locally and also sent to
                // the server.
                Animation_SyncEvent animationEvent = new Animation_SyncEvent(_objectID, Clock.time, false, _launcherController.CurrentAnimName, _launcherController.CurrentAnimSpeed, 0, 0);
                AddSyncEventInLocalQueue(animationEvent);
                AddSyncEventInServerQueue(animationEvent);
            }
        }
    }

    protected void GenerateRotationEvent()
    {
        if (_launcherController.CurrentAngle != _oldAngle)
        {
            _oldAngle = _launcherController.CurrentAngle;
            Rotation_SyncEvent rotationEvent = new Rotation_SyncEvent(_objectID, Clock.time, _launcherController.CurrentAngle);
            AddSyncEvent(rotationEvent);
        }
    }

    protected override void ProcessSyncEvent(SyncEvent syncEvent)
    {
        switch(syncEvent.Type)
        {
            case SyncEvent.EventType.Trigger:
                {
                    // A trigger also notifies the interaction key trigger, when one exists among
                    // the children, before the answer is delivered.
                    if (_interactionKeyTrigger != null)
                    {                        
                        _interactionKeyTrigger.ReceivedInteract();
                    }
                    ProcessEvent(new Trigger_SyncEvent(syncEvent));
                    break;
                }
            case SyncEvent.EventType.Animation:
                {
                    ProcessEvent(new Animation_SyncEvent(syncEvent));
                    break;
                }
            case SyncEvent.EventType.Rotation:
                {
                    ProcessEvent(new Rotation_SyncEvent(syncEvent));
                    break;
                }
            default:
                {
					GameFlow.LogError("Unknown SyncEvent type " + syncEvent.Type);
                    break;
                }
        }
    }

    protected void ProcessEvent(Trigger_SyncEvent triggerEvent)
    {
        // Without a local player, the trigger answer is not delivered at all.
        if (GameFlow.Player != null)
        {
            // SendMessage reaches InteractionAnswer on the player and on every component of this
            // GameObject, which includes the LauncherController.
            GameFlow.Player.SendMessage("InteractionAnswer", triggerEvent, SendMessageOptions.DontRequireReceiver);
            SendMessage("InteractionAnswer", triggerEvent, SendMessageOptions.DontRequireReceiver);
        }
    }

    protected void ProcessEvent(Animation_SyncEvent animationEvent)
    {
        if (_animationController == null)
        {
            _animationController = _launcherController.AnimationController;
        }

        _animationController.Play(animationEvent.AnimName);
        _animationController.SetSpeed(animationEvent.AnimName, animationEvent.AnimSpeed);
    }

    protected void ProcessEvent(Rotation_SyncEvent rotationEvent)
    {
        // The rotator turns opposite to the launcher's angle, so the aimed z is the negated angle;
        // Update then eases toward it.
        _aimedAngle = rotationEvent.Angle * -1.0f;

        if (_launcherController.UILauncher != null)
        {
            _launcherController.UILauncher.CurrentAngle = rotationEvent.Angle;
        }

        Vector3 euler = _launcherController.LauncherRotator.rotation.eulerAngles;
        euler.z = _aimedAngle;
    }

    /// <summary>
    /// One spring step from inPos toward toPos. Because accel starts at zero on each call, the
    /// damping term adds nothing, and the step reduces to inPos + springK·(toPos − inPos)·dt².
    /// </summary>
    public float CriticallyDampedSpring1D(float springK, float inPos, float toPos)
    {
        float forceTempHolder;
        float dampingRatio;
        float velo;
        float restPos;

        float dt = Time.deltaTime;
        float accel = 0.0f;
        float newPos = 0.0f;

        // dt is held at no less than 0.0166. Example with springK 100: 100·0.0166² ≈ 0.0276, so
        // each call covers about 2.8% of the gap, and a 90-degree gap moves about 2.5.
        if (dt < 0.0166f)
        {
            dt = 0.0166f;
        }

        if (springK == 0.0f)
        {
            return toPos;
        }
        else
        {
            restPos = inPos;
            forceTempHolder = inPos - toPos;
            dampingRatio = 2.0f * Mathf.Sqrt(springK);
            forceTempHolder *= -springK; //apply given spring constant (in my case I liked to call it Acceleration) 
            velo = forceTempHolder + (accel * -dampingRatio); //apply the snap back force (Hooke's Law) to the previous accelleration and the dampaning
            accel += velo * dt;
            newPos = inPos + (accel * dt);

            float oldDist = restPos - toPos;
            float newDist = newPos - toPos;
            // If the step crosses the target, the sign of the distance flips and the result snaps
            // to toPos.
            if (Mathf.Sign(oldDist) != Mathf.Sign(newDist))
            {
                accel = 0.0f;
                newPos = toPos;
            }

            return newPos; // return the new position
        }
    }
}
