/*
 * Runs a stomper platform. Start builds a Stomper_Movement from the wait, move and distance fields
 * and registers this object as its observer, and FixedUpdate advances it with Clock.time. Each
 * state change arrives in NotifyObserver, which plays the phase's sound, spawns DownFX and shakes
 * the camera on landing, and stores the state for StomperCollider to read. Update keeps a child
 * shadow projector's reach matched to the height and ticks the plane-change visibility handler.
 */
using UnityEngine;

[AddComponentMenu ("GameObjects/Stompers/StomperController")]
public class StomperController : PlatformController, Observer<Stomper_Movement>
{
	[MQ]
	public float WaitTimeUp=2f;
	[MQ]
	public float WaitTimeDown=2f;
	[MQ]
	public float DownMoveTime=1f;
	[MQ]
	public float UpMoveTime=3f;
	[MQ]
	public float VerticalDistance=3f;
	[MQ]
	public bool Hazard = true;
	public string DownSoundName	       = string.Empty; 
	public string UpSoundName		   = string.Empty;
	public string GoingUpSoundName	   = string.Empty;
	public string GoingDownSoundName   = string.Empty;
	public string DownFX;
	private float ShakeDuration		   = 0.5f;
	private float ShakeMaxDistance     = 8f;
	private float ShakeMaxIntensity    = 1f;
	private float ShakeFrequency	   = 30f;
	Stomper_Movement.StomperState _state;
	
	SoundController      _soundController;
	ParticlesController  _particleController;

	private Projector _shadow;
	private Vector3 _shadowInitialPos = Vector3.zero;
	private PlaneChangeVisibilityHandler _planeChangeVisibilityHandler;

	public Stomper_Movement.StomperState State
	{
		get
		{
			return _state;
		}
	}

	public override void Awake()
	{
		base.Awake();

		_soundController = GetComponent<SoundController>( );
		_particleController = GetComponent<ParticlesController>( );
	}

	public override void Start()
	{
		base.Start ();
		
		GameFlow.Manager.ValidateKinematicRigidbody( gameObject );
		
		_movement = new Stomper_Movement(DownMoveTime,WaitTimeDown,UpMoveTime,WaitTimeUp,VerticalDistance);
		((Stomper_Movement)(_movement)).ChangedState += this;

		_shadow = gameObject.GetComponentInChildren<Projector>();
		if ( _shadow != null ) {
			// The stomper's own start position is the reference for the shadow's far clip plane in
			// Update.
			_shadowInitialPos = transform.position;
			GameFlow.RegisterProjector( gameObject );
		}

		_planeChangeVisibilityHandler = new PlaneChangeVisibilityHandler ( gameObject, GameFlow.GameQualitySettings.Low, GameFlow.GameQualitySettings.High, false );
		if ( _planeChangeVisibilityHandler != null ) {
			StartCoroutine( _planeChangeVisibilityHandler.PreparePlaneChangeHandler() );
		}
	}

	public void OnDisable()
	{
		if ( _planeChangeVisibilityHandler != null ) {
			_planeChangeVisibilityHandler.OnDisable();
		}
	}

	protected override void Update ()
	{
		base.Update();

		if ( _planeChangeVisibilityHandler != null ) {
			_planeChangeVisibilityHandler.Update();
		}

		if ( _shadow != null ) {
			// The reach is the height above the start plus one, so a stomper raised 3 units gives
			// a far clip plane of 4.
			_shadow.farClipPlane = transform.position.y - _shadowInitialPos.y + 1;
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		if (_movement!=null){
			((Stomper_Movement)(_movement)).UpdateState(Clock.time);
		}
		
	}
	
	public void NotifyObserver(Stomper_Movement stomperMovement)
	{
		// The cycle is GoingDown, WaitDown, GoingUp, WaitUp. If the previous state is not the step
		// that precedes the new one, that step's effects play first, so one skipped step is still
		// heard. For example, WaitDown arriving after WaitUp plays GoingDown and then WaitDown.
		switch( stomperMovement.CurrentStep )
		{
			case Stomper_Movement.StomperState.WaitUp:
				if (_state!= Stomper_Movement.StomperState.GoingUp){
					DoGoingUp();
				}
				DoWaitUp( );
				break;
			case Stomper_Movement.StomperState.GoingDown:
				if (_state!= Stomper_Movement.StomperState.WaitUp){
					DoWaitUp( );
				}
				DoGoingDown( );
				break;
			case Stomper_Movement.StomperState.WaitDown:
				if (_state!= Stomper_Movement.StomperState.GoingDown){
					DoGoingDown( );
				}
				DoWaitDown( );
				break;
			case Stomper_Movement.StomperState.GoingUp:
				if (_state!= Stomper_Movement.StomperState.WaitDown){
					DoWaitDown( );
				}
				DoGoingUp( );
				break;
		}


		// The state is stored after the effects, so the checks above compare against the previous
		// state.
		_state=stomperMovement.CurrentStep;
	}
	
	
	private void DoWaitUp( )
	{
		PlaySoundOnObject( UpSoundName );
	}
	private void DoGoingDown( )
	{
		
		PlaySoundOnObject( GoingDownSoundName );
	}
	private void DoWaitDown( )
	{
		PlaySoundOnObject( DownSoundName );
		
		if( !string.IsNullOrEmpty( DownFX ) )
		{
			_particleController.PlayParticles( DownFX, GameFlow.PoolManager.MainFXParent, -1, GameFlow.PoolManager.MainFXParent.position );
		}
		
		if ( GameFlow.CameraManager != null && GameFlow.FollowCamObject != null && GameFlow.Player != null )
		{
			float zDiff = transform.position.z - GameFlow.Player.transform.position.z;
			Vector3 distance = transform.position - GameFlow.Player.transform.position;
			// Shake needs the player within 1 unit in z and within 8 units overall. Intensity
			// falls with squared distance, so at 4 units it is 1 - 16/64 = 0.75.
			if ( Mathf.Abs(zDiff) < 1f && distance.sqrMagnitude <= ShakeMaxDistance*ShakeMaxDistance)
			{
				GameFlow.CameraManager.SetCamShake(ShakeDuration, (1-distance.sqrMagnitude/(ShakeMaxDistance*ShakeMaxDistance))*ShakeMaxIntensity, ShakeFrequency);
			}
		}
	}
	
	private void DoGoingUp( )
	{
		
		PlaySoundOnObject( GoingUpSoundName );
	}
	
	// called to play a sound on an object
	private void PlaySoundOnObject( string soundName )
	{
		if ( _soundController != null )
		{
			// An empty or null name stops every sound on the controller instead of playing one.
			if ( string.IsNullOrEmpty( soundName ) ) 
			{
				_soundController.StopAllSound();
			}
			else 
			{
				_soundController.PlaySound( soundName, transform, -1, true, 1f );
			}
		}
	}

}
