/*
 * Deploys a snowboard gadget onto a snap-on transform, grows its Y and Z scale, and plays sounds
 * and dash particles; on disable it retracts the board in the same way. While the board is
 * enabled, LateUpdate watches the animation of the transform it is attached to. It retracts the
 * board as soon as that transform plays anything other than the walk and dash animations. The base
 * disable runs only after the shrink reaches 0.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/MonkeyGadgets/SnowBoard")]
public class SnowBoardController : GadgetController
{
	public string						useSFX;
	public string						usingSFX;
	public string						DashParticlesFX;

	private int							_dir = 0;
	private float						_boardScale;

	private SoundController				_soundController;
    private ParticlesController			_particlesController;
	private AnimationController			_slaveAnimationController;

	protected override void Awake()
	{
		base.Awake();

		_soundController = GetComponent<SoundController>();
		_particlesController = GetComponent<ParticlesController>();

		useSFX = useSFX.ToLower();
		usingSFX = usingSFX.ToLower();
	}

    public override void Start()
	{
		base.Start();
	}

    protected override void Init()
	{
        if (!_init)
        {
            base.Init();

            // Use : deploy the snowboard
            _animationController.SetWrapMode("Use", WrapMode.Loop);
        }
	}

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (_enabled)
        {
            // A null or empty name, for example when the snap-on transform has no
            // AnimationController, does not retract the board.
            string			animName	= _slaveAnimationController != null ? _slaveAnimationController.CurrentlyPlayingAnimationName : null;
            if (!string.IsNullOrEmpty(animName) && animName != "dash" && animName != "ALT_dash" && animName != "ALT_dashpush" && animName != "dashpush" && animName != "walk" && animName != "ALT_walk")
	        {
         		// Enable(false) clears _enabled, so this fires only once per deployment.
         		Enable(false, null);
	        }
        }

        if (_dir != 0)
        {
            // At 5 units per second, a full change from 0 to 1 takes 0.2 s.
            _boardScale += 5 * _dir * Time.deltaTime;
            _boardScale = Mathf.Clamp(_boardScale, 0, 1);

            Vector3		scale = transform.localScale;
            scale.z = _boardScale;
            scale.y = _boardScale;
            transform.localScale = scale;

            if (_boardScale == 0 || _boardScale == 1)
            {
                _dir = 0;

                if (_boardScale == 0)
                    base.Enable(false, null);
            }
        }
    }

	public override void Enable(bool enable, Transform snapOnTransform)
	{
        // This is set first in both branches, so LateUpdate stops checking the attached
        // transform's animation as soon as a retract starts.
        _enabled = enable;

        if (enable)
        {
			_dir = 1;

            Init();

            if (AnimationUse != null && _animationController != null)
                _animationController.CrossFade("Use");
    		_soundController.PlaySound(useSFX, snapOnTransform, -2, true, 1.0f);
            _soundController.PlaySound(usingSFX, snapOnTransform, -1, true, 1.0f);

            _particlesController.PlayParticles(DashParticlesFX, transform, -1, transform.position);

        	_snapOn = snapOnTransform;
    		_renderer.enabled = enable;

	        // Cached here for the animation check in LateUpdate.
	        _slaveAnimationController = _snapOn.GetComponent<AnimationController>();

    		transform.position = _snapOn.position;
    		transform.rotation = _snapOn.rotation;
            transform.parent = _snapOn;

            transform.localScale = new Vector3(1, 0, 0);
    	}
    	else
		{
			_dir = -1;
    		_soundController.StopSoundByName(useSFX);
    		_soundController.StopSoundByName(usingSFX);
            // The particles fade out rather than stop at once while the board shrinks.
            _particlesController.FadeAllParticles();
		}
	}
}
