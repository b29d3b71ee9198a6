/*
 * Holds a character frozen in place. In stops movement, briefly suspends gravity, shows an
 * interaction prompt and sets a bluish colour through GameFlow.SlaveController. Execute counts
 * fresh jump presses as shakes and asks the character handler to remove the freezing effect on the
 * seventh. Out restores gravity and colour and starts flashing for the invincibility duration.
 */
using UnityEngine;

/// <summary>
/// State "Freeze"
/// </summary>
[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Freeze")]
public class StateFreeze : State
{
    public string AnimationFreeze;
    public string AnimationFreezeShake;

	public float NoGravityTime = 0.5f;

    InputController _inputController;
    AvatarController _avatarController;
    AnimationController _animationController;

    private int _outJumps = 0;
    private bool _hasShaked = false;
	/// <summary>
	/// True only during a frame in which Execute saw a fresh jump press, because Execute clears it
	/// at the start of every frame.
	/// </summary>
	public bool HasShaked
	{
		get { return _hasShaked; }
	}
	
	private float _startTime;
    public void Start()
    {
        _inputController = GetComponent<InputController>();
        _avatarController = GetComponent<AvatarController>();
        _animationController = GetComponent<AnimationController>();
        AddAnims();
    }

    public override void In()
    {
        _avatarController.AvatarPhys.VelocityX = 0;
        _avatarController.AvatarPhys.VelocityY = 0;
        _avatarController.AvatarPhys.IsGravityEnabled = false;
        _animationController.CrossFade("freeze", 0.1f);
        _outJumps = 0;

		_startTime = Clock.time;
		
		GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, KeyCode.SysReq, _avatarController.transform, new Vector2(0.0f, 0.0f));
		GameFlow.SlaveController.SetColor(new Color(0.5f, 0.5f, 1f));
	}

    public override void Execute()
    {
		// Once NoGravityTime has passed, 0.5 seconds by default, gravity returns and the frozen
		// character falls from rest.
		if (!_avatarController.AvatarPhys.IsGravityEnabled && (Clock.time - _startTime > NoGravityTime))
		{
        	_avatarController.AvatarPhys.IsGravityEnabled = true;
		}
		
        _hasShaked = false;
        if (_inputController.GetInputHardwareState("Jump") == InputControllerDefines.InputStatesEnum.JustBeenPressed)
        {
            _animationController.CrossFade("freezeshake", 0.1f);
            _hasShaked = true;

			_outJumps++;
            // Only the seventh press requests removal; later presses only play the shake.
            if (_outJumps == 7)
            {
                GameGlobals.CharacterHandler.RemoveFreezingEffect();
            }
        }

        if ((!_animationController.IsPlaying("freezeshake")) && (!_animationController.IsPlaying("freeze")))
        {
            _animationController.CrossFade("freeze", 0.1f);
        }
    }

    public override void Out()
    {
        _avatarController.AvatarPhys.IsGravityEnabled = true;
		
		GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
		GameFlow.SlaveController.SetColor(new Color(1, 1, 1));
			
		float flashDelay = 0.1f;
		// The flash count is the invincibility time divided by the delay, truncated: 1.25 seconds
		// gives 12 flashes 0.1 seconds apart.
		int nFlashes = (int) (GameFlow.SlaveController.GetInvincibilityDuration() / flashDelay);
		GameFlow.SlaveController.StartFlashing(nFlashes, Color.white, new Color(1f, 0.33f, 0.33f), flashDelay);
    }
	
	
    void AddAnims()
    {
        _animationController.AddAnim(AnimationFreeze, "freeze", WrapMode.Loop);
        _animationController.AddAnim(AnimationFreezeShake, "freezeshake", WrapMode.Once);
    }
}
