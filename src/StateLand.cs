/*
 * Plays the brief landing step and tests transitions to idle, walk, jump, bounce and knock-back on
 * every update, in that order. ForceJump lets other code request a jump without input, and Out
 * clears it so it lasts for one landing only.
 */
using UnityEngine;

[AddComponentMenu("Characters/States/Core/Land")]
[RequireComponent(typeof(StateMachine))]
public class StateLand : State
{
    public string AnimationLand = null;
    public string AnimationStompLand = null;

    private string _landAnimation = "land";

    private AnimationController     _animationController;
    private InputController         _inputController;

    /// <summary>
    /// Not serialized, so it is never saved from the inspector; its value is set at run time.
    /// </summary>
    [System.NonSerialized]
    public bool ForceJump = false;

    public string LandAnimation
    {
        get { return _landAnimation; }
        set { _landAnimation = value; }
    }

    // Class methods
    public void Start( )
    {
        _inputController = GetComponent<InputController>();
        _animationController = GetComponent<AnimationController>();

        AddAnims();
    }

    public override void In()
    {
    }

    public override void Execute()
    {
        LandToIdle_Trans();
        LandToWalk_Trans();
        LandToJump_Trans();
        LandToBounce_Trans();
        LandToKnockBack_Trans();
    }

    private void LandToIdle_Trans()
    {
        GetSM().ChangeState(typeof(StateIdle));
    }

    private void LandToJump_Trans()
    {
        // A jump follows either a fresh Jump press or a ForceJump request.
        if (_inputController.HasBeenPressed("Jump") || ForceJump)
        {
            GetSM().ChangeState(typeof(StateJump));
        }
    }

    private void LandToBounce_Trans()
    {
        if (GameFlow.PlayerController.StateBounce && GameFlow.PlayerController.StateBounce.ToBounce_Trans())
            GetSM().ChangeState(typeof(StateBounce));
    }

    private void LandToKnockBack_Trans()
    {
        if (GameFlow.PlayerController.StateKnockBack && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans())
            GetSM().ChangeState(typeof(StateKnockBack));
    }

    private void LandToWalk_Trans()
    {
        if (_inputController.GetDPad().x != 0)
        {
            GetSM().ChangeState(typeof(StateWalk));
        }
    }

    public override void Out()
    {
        ForceJump = false;
    }

    private void AddAnims()
    {
        _animationController.AddAnim (AnimationLand,     "land",       WrapMode.ClampForever);
        _animationController.AddAnim (AnimationStompLand,"stompLand",  WrapMode.Once);
    }
}
