/*
 * Runs underwater swimming. Execute first checks the exits (jump, fall, use, charge attack, idle),
 * then, only while an underwater layer is present, handles emotes. From the D-pad and jump button
 * it sets a target velocity and a step size for each axis. Swim then moves the current velocity
 * toward those targets by a fixed step each frame, snaps to a target once close enough, and clamps
 * to the layer's limits. Gravity is off while in the state and is restored in Out.
 */
using UnityEngine;

[RequireComponent(typeof (StateMachine))]
[AddComponentMenu("Characters/States/Core/Swim")]
    public class StateSwim : State
{
    public string AnimationStroke;
    public string AnimationFall;
    public string AnimationIdle;
    private AvatarController _avatarController;
    private InputController _inputController;
    private AnimationController _animationController;
    public float TimeBetweenBoost = 1f;
    private float _maxSwimHorizontalVelocity;
    private float _maxSwimVerticalVelocity;

    /// <summary>
    /// Per-axis step size and snap tolerance: 0.05 when drifting, 0.2 for a released axis while the
    /// other is held, 0.25 while the axis is pressed.
    /// </summary>
    private float _swimUpDownButtonTime = 0.2f;
    private float _swimLeftRightButtonTime = 0.2f;
    /// <summary>
    /// Target velocities Swim moves toward; their signs persist, so a released axis decays toward
    /// ±0.04 in the last direction.
    /// </summary>
    float _upDownInputGoalToReach;
    float _leftRightInputGoalToReach;

    private string _msgUseError = "V_USE_ERROR";

    public float MaxSwimHorizontalVelocity
    {
        get { return _maxSwimHorizontalVelocity; }
        set { _maxSwimHorizontalVelocity = value; }
    }

    public float MaxSwimVerticalVelocity
    {
        get { return _maxSwimVerticalVelocity; }
        set { _maxSwimVerticalVelocity = value; }
    }

    public void Start()
    {
        _avatarController = GetComponent<AvatarController>();
        _inputController = GetComponent<InputController>();
        _animationController = GetComponent<AnimationController>();
        AddAnims();

        GameGlobals.LocalizationHandler.GetUIText(_msgUseError, out _msgUseError);
    }

    public override void In()
    {
        _animationController.CrossFade("swim", 0.2f);
        _avatarController.AvatarPhys.IsGravityEnabled = false;
    }

    /// <summary>
    /// Approach rule per axis: if the gap to the target is larger than the step, move by the step
    /// minus 0.02, otherwise snap. With VelocityY 0, target 2 and step 0.25, one call gives 0.23;
    /// from 1.9 it snaps to 2.
    /// </summary>
    public void Swim()
    {
        float newVY= _avatarController.AvatarPhys.VelocityY;
        float newVX = _avatarController.AvatarPhys.VelocityX;
        
        if (Mathf.Pow(_avatarController.AvatarPhys.VelocityY - _upDownInputGoalToReach, 2) > _swimUpDownButtonTime * _swimUpDownButtonTime)
        {

            if (_avatarController.AvatarPhys.VelocityY - _upDownInputGoalToReach < 0)
                newVY = _avatarController.AvatarPhys.VelocityY + (_swimUpDownButtonTime-0.02f);
            else
                newVY = _avatarController.AvatarPhys.VelocityY - (_swimUpDownButtonTime-0.02f);
        }
        else
        {
            newVY = _upDownInputGoalToReach;
        }

        if (Mathf.Pow(_avatarController.AvatarPhys.VelocityX - _leftRightInputGoalToReach, 2) > _swimLeftRightButtonTime * _swimLeftRightButtonTime)
        {
            if (_avatarController.AvatarPhys.VelocityX - _leftRightInputGoalToReach < 0)
                newVX = _avatarController.AvatarPhys.VelocityX + (_swimLeftRightButtonTime-0.02f);
            else
                newVX = _avatarController.AvatarPhys.VelocityX - (_swimLeftRightButtonTime-0.02f);
        }
        else
        {
            newVX = _leftRightInputGoalToReach;
        }
        
        UnderwaterDetector underWaterlayer = _avatarController.GetUnderwaterLayer();

        // Velocities are written only inside a layer, after the jump state's aerial update, and
        // clamped to that layer's horizontal and vertical maxima.
        if(underWaterlayer!=null)
        {
            GameFlow.PlayerController.StateJump.UpdateAerialPhysic();
            _avatarController.AvatarPhys.VelocityX = Mathf.Clamp(newVX, -underWaterlayer.GetSwimMaximalHorizontalVelocity, underWaterlayer.GetSwimMaximalHorizontalVelocity);
            _avatarController.AvatarPhys.VelocityY = Mathf.Clamp(newVY, -underWaterlayer.GetSwimMaximalVerticalVelocity, underWaterlayer.GetSwimMaximalVerticalVelocity);
        }
    }

    private void UpdateEmote()
    {
        // A chosen emote is played once and the choice cleared. When the playing emote is
        // "StopEmote", or neither it nor its "Loop" variant is playing or queued, swimFall resumes
        // and the emote is cleared.
        if (!string.IsNullOrEmpty(GameFlow.PlayerController.StateActEmote.EmoteChosen))
        {
            GameFlow.PlayerController.StateActEmote.PlayEmote();
            GameFlow.PlayerController.StateActEmote.SetEmoteChosen(string.Empty, -1.0f);
        }
        else if (GameFlow.PlayerController.StateActEmote.EmotePlaying == "StopEmote" || (!string.IsNullOrEmpty(GameFlow.PlayerController.StateActEmote.EmotePlaying) && !_animationController.IsPlaying(GameFlow.PlayerController.StateActEmote.EmotePlaying) && !_animationController.IsPlaying(GameFlow.PlayerController.StateActEmote.EmotePlaying + "Loop") && !_animationController.IsQueued(GameFlow.PlayerController.StateActEmote.EmotePlaying + "Loop")))
        {
            _animationController.CrossFade("swimFall", 0.25f);
            GameFlow.PlayerController.StateActEmote.EmotePlaying = string.Empty;
        }
    }

    public override void Execute()
    {
        
        // Exits are checked before the layer test, so leaving the water is handled even when no
        // layer is set.
        SwimToJump_Trans();
        SwimToFall_Trans();
        SwimToAction_Trans();
        SwimToChargetAttack_Trans();
        SwimToIdle_Trans();

        if(_avatarController.GetUnderwaterLayer() == null)
            return;

        UpdateEmote();
        if (_inputController.GetDPad().x == 0 )
        {
            if (_inputController.GetDPad().y == 0 && !_inputController.IsPressed("Jump"))
            {
                
                // No input at all: the avatar sinks toward -0.5, and the small 0.05 step makes the
                // change gradual.
                _upDownInputGoalToReach = -0.5f;

                // Keeps the last direction: a target of -3 becomes -0.04, and 0 becomes 0.04
                // because Mathf.Sign(0) is 1.
                _leftRightInputGoalToReach = 0.04f*Mathf.Sign(_leftRightInputGoalToReach);

                if (!_animationController.IsPlaying("swimFall") && string.IsNullOrEmpty(GameFlow.PlayerController.StateActEmote.EmotePlaying))
                {
                    _animationController.CrossFade("swimFall", 0.3f);   
                }
                _swimUpDownButtonTime = 0.05f;
                _swimLeftRightButtonTime = 0.05f;
            }
            else
            {
                if (!_animationController.IsPlaying("swim"))
                { 
                    _animationController.CrossFade("swim", 0.3f);
                }
                // Up or jump gives priority to rising at the layer's vertical maximum; down sinks
                // at its negative.
                if (_inputController.GetDPad().y > 0 || _inputController.IsPressed("Jump"))
                {

                    _upDownInputGoalToReach = _avatarController.GetUnderwaterLayer().GetSwimMaximalVerticalVelocity;
                    _swimUpDownButtonTime = 0.25f;
                }
                else if (_inputController.GetDPad().y < 0)
                {

                    _upDownInputGoalToReach = -_avatarController.GetUnderwaterLayer().GetSwimMaximalVerticalVelocity;
                    _swimUpDownButtonTime = 0.25f;
                }
                else if (_inputController.GetDPad().y == 0)
                {
                    _upDownInputGoalToReach = 0.04f*Mathf.Sign(_upDownInputGoalToReach);
                    _swimUpDownButtonTime = 0.2f;
                }

                if (_inputController.GetDPad().x > 0)
                {

                    _leftRightInputGoalToReach = _avatarController.GetUnderwaterLayer().GetSwimMaximalHorizontalVelocity;
                    _swimLeftRightButtonTime = 0.25f;
                }
                else if (_inputController.GetDPad().x < 0)
                {

                    _leftRightInputGoalToReach = -_avatarController.GetUnderwaterLayer().GetSwimMaximalHorizontalVelocity;
                    _swimLeftRightButtonTime = 0.25f;
                }
                else if (_inputController.GetDPad().x == 0)
                {
                    _leftRightInputGoalToReach = 0.04f*Mathf.Sign(_leftRightInputGoalToReach);
                    _swimLeftRightButtonTime = 0.2f;
                }

            }
        }
        else
        {
            if (!_animationController.IsPlaying("swim"))
            { 
                _animationController.CrossFade("swim", 0.3f);
            }
            if (_inputController.GetDPad().y > 0 || _inputController.IsPressed("Jump"))
            {

                _upDownInputGoalToReach = _avatarController.GetUnderwaterLayer().GetSwimMaximalVerticalVelocity;
                _swimUpDownButtonTime = 0.25f;
            }
            else if (_inputController.GetDPad().y < 0)
            {

                _upDownInputGoalToReach = -_avatarController.GetUnderwaterLayer().GetSwimMaximalVerticalVelocity;
                _swimUpDownButtonTime = 0.25f;
            }
            else if (_inputController.GetDPad().y == 0)
            {
                _upDownInputGoalToReach = 0.04f*Mathf.Sign(_upDownInputGoalToReach);
                _swimUpDownButtonTime = 0.2f;
            }

            if (_inputController.GetDPad().x > 0)
            {

                _leftRightInputGoalToReach = _avatarController.GetUnderwaterLayer().GetSwimMaximalHorizontalVelocity;
                _swimLeftRightButtonTime = 0.25f;
            }
            else if (_inputController.GetDPad().x < 0)
            {

                _leftRightInputGoalToReach = -_avatarController.GetUnderwaterLayer().GetSwimMaximalHorizontalVelocity;
                _swimLeftRightButtonTime = 0.25f;
            }
            else if (_inputController.GetDPad().x == 0)
            {
                _leftRightInputGoalToReach = 0.04f*Mathf.Sign(_leftRightInputGoalToReach);
                _swimLeftRightButtonTime = 0.2f;
            }
        }
        Swim();
    }

    public override void Out()
    {
        _avatarController.AvatarPhys.IsGravityEnabled = true;
        _avatarController.ForceRotationSpeed = 0f;
    }

    private void SwimToJump_Trans()
    {
        // Out of the water, pressing up or jump, or still moving upward, turns into a jump.
        if (GameFlow.PlayerController.StateJump && !_avatarController.IsUnderwater())
        {
            if (_inputController.GetDPad().y > 0 || _inputController.IsPressed("Jump") || _avatarController.AvatarPhys.VelocityY > 0)
            {
                GetSM().ChangeState(typeof(StateJump));
            }

        }
    }

    private void SwimToIdle_Trans()
    {
        if (GameFlow.PlayerController.StateJump && GameFlow.PlayerController.StateIdle&& !_avatarController.IsUnderwater())
        {
            // Out of the water with no vertical input and zero vertical velocity returns to idle.
            if (_inputController.GetDPad().y == 0 && !_inputController.IsPressed("Jump") && _avatarController.AvatarPhys.VelocityY == 0)
            {
                GetSM().ChangeState(typeof(StateIdle));
            }

        }
    }

    private void SwimToFall_Trans()
    {
        // Reset each frame, even when the fall exit does not fire.
        GameFlow.PlayerController.StateFall.FromJump = false;
        if (GameFlow.PlayerController.StateFall && !_avatarController.IsUnderwater())
        {
            // Out of the water and moving down with neither up nor jump held turns into a fall.
            if (!(_inputController.GetDPad().y > 0) && !_inputController.IsPressed("Jump") && _avatarController.AvatarPhys.VelocityY < 0f)
            {
                GetSM().ChangeState(typeof(StateFall));
            }
        }
    }

    private void SwimToChargetAttack_Trans()
    {
        if (GameFlow.PlayerController.StateChargeAttack.ToChargeAttack_Trans(true))
            GetSM().ChangeState(typeof(StateChargeAttack));
    }

    private void SwimToAction_Trans()
    {
        if (GameFlow.PlayerStatus!=null)
        {
            // A hotkey press or an item used another way switches to the use state.
            if (GameFlow.PlayerStatus.IsHotkeyPressed(false) || GameFlow.PlayerStatus.IsItemUsedNotByHotkey())
            {
                GetSM().ChangeState(typeof(StateUse));
            }
        }
    }

    private void AddAnims()
    {
        // ClampForever holds each clip's last frame until Execute crossfades to another.
        _animationController.AddAnim(AnimationFall, "swimFall", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationStroke, "swim", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationIdle, "swimIdle", WrapMode.ClampForever);
    }
}
