/*
 * Pushes the avatar back after a hit, then lets it fall or swim once the push settles. The
 * OnKnockBack overloads chain from an animation name or hit object down to a side and two speeds,
 * storing the impulse and a timestamp. Another state's ToKnockBack_Trans sees that timestamp
 * within 100 ms and enters this state, whose In applies the stored impulse.
 */
using UnityEngine;

[RequireComponent( typeof( StateMachine ) )]
[AddComponentMenu("Characters/States/Core/KnockBack")]
public class StateKnockBack : State
{
    private AnimationController     _animationController;
    private InterObjStatus _avatarStatus;
    private AvatarController       _avatarController;
    private string _knockBackAnimName = string.Empty;

    public AnimationClip AnimationKnockBack = null;

    private float _startTime = 0.0f;
    private int _knockBackSide;
    private Vector2 _knockBackImpulse = Vector2.zero;

    /// <summary>
    /// Time of the last OnKnockBack, or -1 when none is pending; Out resets it so an old hit cannot
    /// trigger the state again.
    /// </summary>
    private float _lastKnockBack = -1.0f;
    private float KNOCKBACK_VELOCITY_Y = 15.0f;

    public void Start()
    {
        _avatarStatus = GetComponent<InterObjStatus>();
        _avatarController = GetComponent<AvatarController>();
        _animationController = GetComponent<AnimationController>();

        AddAnims();
    }

    public override void In()
    {
        _startTime = Time.time;

        if (AnimationKnockBack != null)
            _animationController.CrossFade(_knockBackAnimName, 0.1f);

        _avatarController.AvatarPhys.ApplyGroundFriction = false;
        _avatarController.ForceDirectionX = _knockBackSide;
        _avatarController.AvatarPhys.VelocityX = _knockBackImpulse.x * _knockBackSide;
        _avatarController.AvatarPhys.VelocityY = _knockBackImpulse.y;
    }

    public override void Execute()
    {
        KnockBackToFall_Trans();
    }

    public override void Out()
    {
        _lastKnockBack = -1.0f;
        _knockBackAnimName = string.Empty;
        _avatarController.AvatarPhys.ApplyAirFriction = true;
        _avatarController.AvatarPhys.ApplyGroundFriction = true;
    }

    private void KnockBackToFall_Trans()
    {
        if (!_avatarController.IsUnderwater())
        {
            // Waits 0.2 s so the upward impulse can act before a fall is chosen; underwater, the
            // state switches to swimming after 0.5 s.
            if (_avatarController.AvatarPhys.VelocityY <= 0.0f && Time.time > (_startTime + 0.2f))
            {
                GameFlow.PlayerController.StateFall.FromJump = false;
                GetSM().ChangeState(typeof(StateFall));
            }
        }
        else
        {
            if (Time.time > (_startTime + 0.5f))
            {
                GetSM().ChangeState(typeof(StateSwim));
            }
        }
    }

    public bool ToKnockBack_Trans( )
    {
        // True for 100 ms after OnKnockBack, and only while the avatar is alive.
        return ((Time.time - _lastKnockBack) < 0.100f) && (_lastKnockBack > 0.0f) && !_avatarStatus.Dead();
    }

    public void OnKnockBack(string knockAnim, float intensity)
    {
        _knockBackAnimName = knockAnim;
        OnKnockBack((GameObject)null, true, intensity);
    }

    public void OnKnockBack( GameObject hitObject, bool knock, float intensity )
    {
        int knockBackSide = 1;
        if (hitObject != null)
        {
            // Pushes away from the hit object: the side is -1 when the object lies to the right.
            if (hitObject.transform.position.x > this.transform.position.x)
                knockBackSide = -1;
        }
        else
        {
            // With no source object the side is random; a 0 from Random.Range counts as +1 because
            // Mathf.Sign(0) returns 1.
            knockBackSide = (int)Mathf.Sign(Random.Range(-1.0f, 1.0f));
        }

        OnKnockBack(knockBackSide, knock, intensity);
    }

    public void OnKnockBack(int knockBackSide, bool knock, float intensity)
    {
        // Intensity scales both axes; 0.5 with a default horizontal jump speed of 5.26 gives 2.63
        // across and 7.5 up.
        OnKnockBack(knockBackSide, knock, GameFlow.PlayerController.StateJump.GetDefaultHorizontalJumpVelocity() * intensity, KNOCKBACK_VELOCITY_Y * intensity);
    }

    public void OnKnockBack(int knockBackSide, bool knock, float speedX, float speedY)
    {
        _knockBackSide = knockBackSide;
        _lastKnockBack = Time.time;
        GetComponent<MovingPlatformClient>().ResetOnPlatform();

        // A name set by the string overload is kept. Otherwise a knock picks the knock-back
        // animation, and a non-knock hit picks the bounce one with a camera shake above water and
        // a shockwave.
        if (string.IsNullOrEmpty(_knockBackAnimName))
        {
            if (knock)
            {
                _knockBackAnimName = "knockBack";
            }
            else
            {
                _knockBackAnimName = "angleBounce";
	            if (!_avatarController.IsUnderwater()) 
				{
                	GameFlow.CameraManager.SetCamShake(0.75f, 3.0f, 25.0f);
				}

                ShockwaveFX shockwaveFX = GameFlow.FollowCamObject.GetComponent<ShockwaveFX>();
                if (shockwaveFX)
                    shockwaveFX.LaunchFX();
            }
        }

        _knockBackImpulse = new Vector2(speedX, speedY);
        // Underwater, both axes of the impulse are halved.
        if (_avatarController.IsUnderwater())
            _knockBackImpulse = _knockBackImpulse * 0.5f;
    }

    private void AddAnims()
    {
        _animationController.AddAnim (AnimationKnockBack,  "knockBack",      WrapMode.ClampForever);
    }
}
