/*
 * Holds the avatar in a standing bouncer pose and reports it to the sync system. In and Out each
 * queue a Bouncer_SyncEvent carrying the slave's name, the clock time, and true on entry or false
 * on exit. While the state is active, Execute checks every frame for leaving to idle, hurt or
 * swim.
 */
using UnityEngine;

[AddComponentMenu("Characters/States/Core/Bouncer")]
[RequireComponent(typeof(StateMachine))]
public class StateBouncer : State 
{
    public string AnimationBouncerIn;
    public string AnimationBouncer;
    public string AnimationActiveBouncer;

	private InputController _inputController;
	private AnimationController _animationController;
	private AvatarController _avatarController;
    private AvatarSyncEventGenerator _avatarSyncEventGenerator;
    
    private StateCrossBridge _stateCrossBridge;

	public string bounceSoundFX = string.Empty;
	public float BounceVelocity = 20f;
	
	public void Start() 
    {
        _inputController = GetComponent<InputController>();
        _avatarController = GetComponent<AvatarController>();
        _animationController = GetComponent<AnimationController>();
        _avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();

        _stateCrossBridge = GetComponent<StateCrossBridge>();

		AddAnims();	
	}

	public override void In()
	{
		// Both animation names must be non-null, but only the looping "StandStateBouncer" clip is
		// played.
		if( AnimationBouncerIn != null && AnimationBouncer != null )
		{
            _animationController.CrossFade("StandStateBouncer", 0.2f);
		}

        Bouncer_SyncEvent syncEvent = new Bouncer_SyncEvent(GameFlow.Slave.name, Clock.time, true);
        _avatarSyncEventGenerator.AddSyncEvent(syncEvent);
	}

    public override void Execute()
    {
        // All three checks run each frame in this order, and more than one can call ChangeState in
        // the same frame.
        BouncerToIdle_Trans();
        BouncerToHurt_Trans();
        BouncerToSwim_Trans();
    }
	
	public override  void Out()
	{
        Bouncer_SyncEvent syncEvent = new Bouncer_SyncEvent(GameFlow.Slave.name, Clock.time, false);
        _avatarSyncEventGenerator.AddSyncEvent(syncEvent);
	}
	
	private void BouncerToIdle_Trans()
	{
        // Leaving is triggered by releasing the Vertical input, not by pressing it.
        if (_inputController && _inputController.HasBeenReleased("Vertical"))
		{
			GetSM().ChangeState(typeof(StateIdle));
		}
	}
	
    private void BouncerToHurt_Trans()
    {
        if (GameFlow.PlayerController.StateHurt && GameFlow.PlayerController.StateHurt.ToHurt_Trans())
        {
            GetSM().ChangeState(typeof(StateHurt));
        }
    }

    private void BouncerToSwim_Trans()
    {
        if (_avatarController.IsUnderwater())
        {
            GetSM().ChangeState(typeof(StateSwim));
        }
    }
    public bool ToBouncer_Trans()
	{	
        // Entry is refused while the avatar is inside a bridge detector.
        return !_stateCrossBridge.InBridgeDetector;
	}
	
	void AddAnims()
	{
        _animationController.AddAnim(AnimationBouncerIn, "StandBouncerTransition", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationBouncer, "StandStateBouncer", WrapMode.Loop);
        _animationController.AddAnim(AnimationActiveBouncer, "ActivateBouncing", WrapMode.ClampForever);
	}
}
