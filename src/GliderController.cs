/*
 * Grows a glider gadget onto a snap-on transform when enabled and shrinks it away when disabled,
 * animating its Y and Z scale in LateUpdate. Enable(true) attaches the glider, starts its sounds
 * and sets the direction to grow. Enable(false) stops the sounds and sets the direction to shrink.
 * LateUpdate calls the base disable only once the scale has reached 0.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/MonkeyGadgets/Glider")]
public class GliderController : GadgetController
{
	public string			useSFX;
	public string			usingSFX;

	private int				_dir = 0;
	private float			_glideScale;

	private SoundController	_soundController;

	protected override void Awake()
	{
		base.Awake();

		_soundController = GetComponent<SoundController>();

		// Both names are lowercased once here, so the same lowercase strings are used to play the
		// sounds in Enable(true) and to stop them in Enable(false).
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

            _animationController.SetWrapMode("Use", WrapMode.Loop);
        }
	}

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (_dir != 0)
        {
            // At 5 units per second a full change from 0 to 1 takes 0.2 s; at 60 fps each step is
            // about 0.083, so it takes about 12 frames.
            _glideScale += 5 * _dir * Time.deltaTime;
            _glideScale = Mathf.Clamp(_glideScale, 0, 1);

            Vector3		scale = transform.localScale;
            scale.z = _glideScale;
            scale.y = _glideScale;
            transform.localScale = scale;

            // Clamp returns the exact bounds, so these equality checks reliably end the grow or
            // shrink.
            if (_glideScale == 0 || _glideScale == 1)
            {
                _dir = 0;

                if (_glideScale == 0)
                    base.Enable(false, null);
            }
        }
    }

	public override void Enable(bool enable, Transform snapOnTransform)
	{
        if (enable)
        {
			_dir = 1;

            Init();

            if (AnimationUse != null && _animationController != null)
                _animationController.CrossFade("Use");
    		_soundController.PlaySound(useSFX, snapOnTransform, -2, true, 1.0f);
            _soundController.PlaySound(usingSFX, snapOnTransform, -1, true, 1.0f);

        	_snapOn = snapOnTransform;
    		_renderer.enabled = enable;
        	_enabled = enable;

    		transform.position = _snapOn.position;
    		transform.rotation = _snapOn.rotation;
            transform.parent = _snapOn;

            // X stays at 1 while Y and Z start at 0 and are grown by LateUpdate.
            transform.localScale = new Vector3(1, 0, 0);
    	}
    	else
		{
			_dir = -1;
    		_soundController.StopSoundByName(useSFX);
    		_soundController.StopSoundByName(usingSFX);
		}
	}
}
