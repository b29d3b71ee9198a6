/*
 * Moves the avatar vertically between its position and a ledge or hook collider over the length of
 * the "climb" clip. SetDestination has to run before the state is entered: it records the
 * direction, the collider and the start and end points. CanClimbDown calls it for a downward climb
 * onto a hook found by GetBottomClimbCollider. In plays the clip forward when climbing up and
 * backward from its end when climbing down. LateExecute interpolates position by elapsed time over
 * clip length and, at the end, moves to StateIdle (up) or StateGrapplingHook (down); Out then
 * attaches to a platform only after an upward climb.
 */
using UnityEngine;


using A2m.Server;

[AddComponentMenu("Characters/States/Core/ClimbUp")]
[RequireComponent(typeof(StateMachine))]
public class StateClimbUp : State
{
    public AnimationClip AnimationClimbUp;

    AnimationController _animationController;
    AvatarController _avatarController;
    InputController _inputController;

    Vector3 _fromPosition;
    Vector3 _toPosition;
    Collider _collider;
    /// <summary>
    /// 1 means up and -1 means down; set by SetDestination.
    /// </summary>
    int _direction;
    float _ratio;
    /// <summary>
    /// Length of the "climb" clip, read in AddAnims. It serves both as the move duration and as the
    /// start time when the clip plays in reverse.
    /// </summary>
    float _totalMoveTime;
    float _currentTime;

    public Collider GetClimbOnCollider()
    {
        return _collider;
    }

    public Vector3 GetToColliderOffset()
    {
        // Returns the absolute target position computed by SetDestination, not an offset.
        return _toPosition;
    }

    public void Start()
    {
        _animationController = GetComponent<AnimationController>();
        _avatarController    = GetComponent<AvatarController>();
        _inputController     = GetComponent<InputController>();
        AddAnims();
    }

    public override void In()
    {
        _ratio = 0.0f;
        _currentTime = 0.0f;

        MovingPlatformClient platformController = GetComponent<MovingPlatformClient>();
        // Detaches from any moving platform so that the scripted move alone positions the avatar.
        platformController.ResetOnPlatform();

        _avatarController.AvatarPhys.StopVelocity();
        _avatarController.AvatarPhys.IsGravityEnabled = false;
        _avatarController.AvatarPhys.IsAirFlowEnabled = false;

        _animationController.CrossFade("climb", 0.1f);
        _animationController.SetSpeed("climb", 1.0f);
        // The "ALT_climb" key gets the same speed and time as "climb", although this class
        // registers only "climb".
        _animationController.SetSpeed("ALT_climb", 1.0f);
        _animationController.SetTime("climb", 0.0f);
        _animationController.SetTime("ALT_climb", 0.0f);

        if (_direction == -1)
        {
            // Climbing down plays the same clip from its end at speed -1, so the reversed
            // animation lasts exactly as long as the move.
            _animationController.SetTime("climb", _totalMoveTime);
            _animationController.SetTime("ALT_climb", _totalMoveTime);
            _animationController.SetSpeed("climb", -1.0f);
            _animationController.SetSpeed("ALT_climb", -1.0f);
        }
    }

    public override void LateExecute()
    {
        // player movement
        Vector3 fromPos = _fromPosition;
        Vector3 toPos = _toPosition;

        _currentTime += Time.deltaTime;

        // Example: with a 1.2 s clip, 0.6 s in gives a ratio of 0.5, which is halfway. The clamp
        // holds the ratio at exactly 1.0 once time runs past the end, which ClimbUpToIdle_Trans
        // depends on.
        _ratio = _currentTime / _totalMoveTime;
        _ratio = Mathf.Clamp(_ratio, 0.0f, 1.0f);

        // The position is written directly rather than through velocity; gravity and air flow were
        // switched off in In.
        transform.position = _ratio * toPos + (1.0f - _ratio) * fromPos;

        // transitions
        ClimbUpToIdle_Trans();
        ClimbUpToHurt_Trans();
        ClimbUpToKnockBack_Trans();
    }

    public override void Out()
    {
        // set platform controller

        MovingPlatformClient platformController = GetComponent<MovingPlatformClient>();
        // Only an upward climb onto a PlatformController attaches as a Basic platform; every other
        // case detaches. _collider must have been set by SetDestination.
        PlatformController platform = _collider.GetComponent<PlatformController>();
        if (platform && _direction == 1)
            platformController.SetPlatform(platform, MovingPlatformDefines.PlatformTypes.Basic, Vector3.zero);
        else
            platformController.ResetOnPlatform();

        _avatarController.AvatarPhys.IsGravityEnabled = true;
        _avatarController.AvatarPhys.IsAirFlowEnabled = true;

        _collider = null;
    }

    #region Transitions

    void ClimbUpToIdle_Trans()
    {
        // The exact comparison holds because LateExecute clamps the ratio to 1.0.
        if (_ratio == 1.0f)
        {
            if (_direction == -1)
            {
                // down direction
                GetSM().ChangeState(typeof(StateGrapplingHook));
            }
            else
            {
                // up direction
                GetSM().ChangeState(typeof(StateIdle));
            }
        }
    }

    void ClimbUpToHurt_Trans()
    {
        if (GameFlow.PlayerController.StateHurt && GameFlow.PlayerController.StateHurt.ToHurt_Trans())
            GetSM().ChangeState(typeof(StateHurt));
    }

    void ClimbUpToKnockBack_Trans()
    {
        if (GameFlow.PlayerController.StateKnockBack && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans())
            GetSM().ChangeState(typeof(StateKnockBack));
    }

    #endregion

    public void SetDestination(Collider collider, int dir, float offset)
    {
        _direction = dir;
        _collider = collider;

        Vector3 toPosition = transform.position;
        // Only y changes: target y = collider y + 1.9 × dir − offset. Up with offset 0 and
        // collider y 5 gives 6.9; down with an offset of 2 gives 5 − 1.9 − 2 = 1.1.
        toPosition.y = collider.transform.position.y + 1.9f * dir- offset;

        _fromPosition = transform.position;
        _toPosition = toPosition;
    }

    /// <summary>
    ///  Returns the climbable collider right below the avatar,
    ///  provided it is no more than one unit high.
    /// </summary>
    public Collider GetBottomClimbCollider()
    {
        RaycastHit hit;
        Ray ray = new Ray();

        // The mask selects layer 11 only. The ray starts 0.25 above the avatar's origin and is 0.5
        // long, so it finds colliders up to 0.25 below the feet.
        int layer = 1 << 11;
        ray.direction = new Vector3(0, -1, 0);
        Vector3 tmp = transform.position;
        tmp.y += 0.25f;
        ray.origin = tmp;

        if (Physics.Raycast(ray, out hit, 0.5f, layer))
        {
            // check if it is the a valid hook
            BoxCollider boxCollider = hit.collider.GetComponent<BoxCollider>();
            // World height is box size.y times local scale y, and only colliders 1 unit high or
            // less are accepted.
            if (boxCollider.size.y * boxCollider.transform.localScale.y <= 1.0f)
            {
                return hit.collider;
            }
        }

        return null;
    }

    public bool CanClimbDown()
    {
        bool val = false;
        // Nothing is checked unless the interaction input was pressed this frame.
        if (_inputController.HasBeenPressed(GameGlobals.InteractionInput))
        {
            Collider hook = GetBottomClimbCollider();
            if (hook == null)
                return false;

            // The Hook component is read from the collider's parent, and the grappling-hook state
            // has to approve it before any destination is set.
            Hook hookComponet = hook.transform.parent.GetComponent<Hook>();
            if (!GameFlow.PlayerController.StateGrapplingHook.CanClimbDown(hookComponet))
                return false;

            if (hook != null)
            {
                int curLayer = hook.gameObject.layer;
                // The layer is switched to 8 only while SetDestination runs and is restored to its
                // original value before returning.
                hook.gameObject.layer = 8;

                // The hook's DownMove becomes the extra downward offset; without a Hook component,
                // 2.0 is used.
                if (hookComponet != null)
                    SetDestination(hook, -1, hookComponet.DownMove);
                else
                    SetDestination(hook, -1, 2.0f);

                val = true;
                hook.gameObject.layer = curLayer;
            }
        }
        return val;
    }

    void AddAnims()
    {
        // The clip length is read only when AddAnim reports success.
        if (_animationController.AddAnim(AnimationClimbUp, "climb", WrapMode.ClampForever))
        {
            _totalMoveTime = _animationController.GetLength("climb");
        }
    }
}
