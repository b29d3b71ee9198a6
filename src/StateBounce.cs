/*
 * Turns contact with a bouncer, or a bounce off an enemy, into a jump. Collision and trigger
 * callbacks pass touched objects to ContactWithBouncer, which records an accepted
 * BouncerController and when it was seen. ToBounce_Trans reads those timestamps to decide whether
 * the state is entered. In derives the jump velocities, direction sign and animation name from the
 * bouncer into public fields, and Execute then switches to StateJump. An enemy bounce only stamps
 * a time in OnEnemyBounce; its velocities are filled in by SignalEnemyBounce once Execute finds no
 * bouncer animation.
 */
using A2mCore;
using UnityEngine;

[AddComponentMenu("Characters/States/Core/Bounce")]
[RequireComponent(typeof(StateMachine))]
public class StateBounce : State
{
    public string AnimationVerticalBounce;
    public string AnimationAngleBounce;
    public string AnimationStomptoBounce;
    public string AnimationStomptoBounceIn;

    /// <summary>
    /// Set by ContactWithBouncer and cleared by Out, so it lasts only from detection to the end of
    /// one bounce.
    /// </summary>
    [System.NonSerialized]
    public BouncerController CurrentBouncer;

    [System.NonSerialized]
    public float JumpVerticalVelocity;
    [System.NonSerialized]
    public float JumpHorizontalVelocity;
    [System.NonSerialized]
    public float JumpMaxHorizontalVelocity;
    [System.NonSerialized]
    public float JumpHorizontalInputVelocity;
    [System.NonSerialized]
    public float JumpAutoJumpSign;
    [System.NonSerialized]
    public string JumpBounceAnim;

    [System.NonSerialized]
    public bool Stomped;
 
    private float _bouncerDetectTime;
    /// <summary>
    /// Time of an enemy bounce; SignalEnemyBounce resets it to 0 after use so it is not honoured
    /// again.
    /// </summary>
    private float _enemyBouncerDetectTime;
    public float JumpOnEnemyHorizontalVelocity = 6.5f;
    public float JumpOnEnemyVerticalVelocity = 15.0f;
    
	private AnimationController _animationController;
	private AvatarSyncEventGenerator _avatarSyncEventGenerator;
    private AvatarController _avatarController;
	
    private BouncerController _lastBouncer;
    private float _lastBouncerTime;
	
	private float _bouncerStart;
    
    public void Start() 
    {
        _avatarController = GetComponent<AvatarController>();
        _animationController = GetComponent<AnimationController>();
        _avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();

        CurrentBouncer = null;
        AddAnims();
    }

    public override void In()
    {
        JumpBounceAnim = string.Empty;
        _bouncerStart = Time.time;

        if (CurrentBouncer)
        {
            CurrentBouncer.AvatarBounceCallback();
        }
        if (CurrentBouncer)
        {
            Vector3 bouncePos = transform.position;
            // Uses the same 0.9 upward offset that ContactWithBouncer passed to CanBounceOn, so
            // the velocity is computed from the point that was tested.
            bouncePos.y += 0.9f;
            Vector2 velocity = CurrentBouncer.GetBounceVelocity(bouncePos);
            JumpVerticalVelocity = velocity.y;
            JumpHorizontalVelocity = velocity.x;
            JumpMaxHorizontalVelocity = CurrentBouncer.BounceHorizontalVelocity;
            JumpHorizontalInputVelocity = CurrentBouncer.BounceHorizontalInputVelocity;

            JumpBounceAnim = "verticalBounce";
            // A 360 bouncer's velocity is split into a direction sign and a positive magnitude.
            // Otherwise the sign comes from the bouncer and the horizontal velocity stays as
            // returned.
            if (CurrentBouncer.Bounce360)
            {
                JumpBounceAnim = "angleBounce";
                JumpAutoJumpSign = Mathf.Sign(JumpHorizontalVelocity);
                JumpHorizontalVelocity = Mathf.Abs(JumpHorizontalVelocity);
            }
            else
            {
                JumpAutoJumpSign = CurrentBouncer.GetHorizontalSign();
            }
        }

        if (Stomped)
        {
            _animationController.CrossFade("stomptoBounceIn", 0.1f);
        }
    }
	
	// Wait for animation to be "joinable", go to jump.
	public override void Execute()
	{
        // With a bouncer, the jump starts on the first Execute. An enemy bounce leaves
        // JumpBounceAnim empty, so the state waits until 0.2 s after In.
        if (!string.IsNullOrEmpty(JumpBounceAnim) || Time.time - _bouncerStart > 0.2f)
        {
            if (string.IsNullOrEmpty(JumpBounceAnim)) // case of direct bounce on enemy
            {
                // The avatar's own position is passed, so the x difference is 0. Mathf.Sign(0) is
                // 1, which gives a +6.5 horizontal velocity and a sign of +1 with the default
                // values.
                SignalEnemyBounce(transform.position);
            }

			GetSM().ChangeState(typeof(StateJump));
        }
	}

    public override void Out()
    {
        // Remembered so that ToBounce_Trans and ContactWithBouncer hold off re-bouncing right
        // after the state is left.
        _lastBouncer = CurrentBouncer;
        _lastBouncerTime = Time.time;
        CurrentBouncer = null;

        Stomped = false;
    }

    public bool ToBounce_Trans()
    {
        // Example: at 60 frames per second, deltaTime is about 0.0167, so the contact must be
        // under about 0.033 s old. The same bouncer then needs 0.5 s since the last bounce ended.
        if (CurrentBouncer != null && Time.time - _bouncerDetectTime < Time.deltaTime * 2.0f) // multiple detection from charactercontroller counting as one
        {
            if (CurrentBouncer != _lastBouncer || Time.time - _lastBouncerTime >= 0.5f) // can't bounce from last bouncer until half a sec
            {
                return true;
            }
        }
        // An enemy bounce counts for 0.1 s after OnEnemyBounce, and only once 0.2 s have passed
        // since the last bounce ended.
        if (Time.time - _enemyBouncerDetectTime < 0.1f && Time.time - _lastBouncerTime > 0.2f)
        {
            return true;
        }
        return false;
    }

    // ---------------------------------
    // Enemy Bounce

    public void OnEnemyBounce(float enemyBouncerVelocityY)
    {
        // Repeated calls within 0.5 s keep the first timestamp, so they don't extend the 0.1 s
        // window.
        if (Time.time - _enemyBouncerDetectTime > 0.5f)
        {
            _enemyBouncerDetectTime = Time.time;
        }
    }

    public void SignalEnemyBounce(Vector3 enemyPosition)
    {
        JumpHorizontalVelocity = JumpOnEnemyHorizontalVelocity * Mathf.Sign(transform.position.x - enemyPosition.x);
        JumpAutoJumpSign = Mathf.Sign(JumpHorizontalVelocity);
        JumpHorizontalVelocity = Mathf.Abs(JumpHorizontalVelocity);
        JumpMaxHorizontalVelocity = JumpOnEnemyHorizontalVelocity;
        JumpVerticalVelocity = JumpOnEnemyVerticalVelocity;
        JumpHorizontalInputVelocity = JumpOnEnemyHorizontalVelocity;
        if (Stomped == false)
        {
            JumpBounceAnim = "angleBounce";
        }
        else
        {
            JumpBounceAnim = "stomptoBounce";
            _avatarSyncEventGenerator.GenerateFXEvent("FX_SuperStompAttack", transform.position.x, transform.position.y, true);
        }

        _enemyBouncerDetectTime = 0.0f;// do not trigger more than once
    }

    private void ContactWithBouncer(GameObject obj)
	{
        BouncerController curBouncer = obj.GetComponent<BouncerController>();
        if (curBouncer != null && obj != GameFlow.Slave)
        {
            if (Time.time - _lastBouncerTime <= 0.2f)
            {
                return;
            }
            SlaveController bounceBySlave = obj.GetComponent<SlaveController>();
            PetInformation bounceByPet = obj.GetComponent<PetInformation>();
            // Other slaves and pets can only be bounced on while this avatar is in StateFall, and
            // a pet only if it is this player's own pet.
            if (bounceBySlave != null || bounceByPet != null)
            {
                if (GetSM().GetCurrentState().GetType() != typeof(StateFall))
                {
                    return;
                }
            }
            if (bounceByPet != null && GameFlow.SlaveController.PetInformation != bounceByPet)
            {
                return;
            }

            Vector3 pos = transform.position;
            pos.y += 0.9f;

            if (curBouncer.CanBounceOn(pos, _avatarController.AvatarPhys.VelocityX, _avatarController.AvatarPhys.VelocityY))
            {
                _bouncerDetectTime = Time.time;
                CurrentBouncer = curBouncer;
            }

            return;

        }
	}

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        ContactWithBouncer(hit.collider.gameObject);
    }

    void OnTriggerEnter(Collider hit)
    {
        ContactWithBouncer(hit.gameObject);
    }
    
    void OnTriggerStay(Collider hit)
    {
        ContactWithBouncer(hit.gameObject);
    }

	void AddAnims()
	{
        _animationController.AddAnim(AnimationVerticalBounce, "verticalBounce", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationAngleBounce, "angleBounce", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationStomptoBounce, "stomptoBounce", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationStomptoBounceIn, "stomptoBounceIn", WrapMode.ClampForever);
	}
}
