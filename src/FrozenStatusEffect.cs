/*
 * Freezes the local player in place. StatusEffectIn saves the animation speed, gravity flag and
 * both velocity components, then blocks input, sets the playing animation's speed to 0, pauses the
 * state machine and stops physics. StatusEffectOut undoes each step and writes the saved values
 * back. Only the slave whose name matches the local player's character is affected, and Out relies
 * on In having filled the saved fields.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/StatusEffects/FrozenStatusEffect")]
public class FrozenStatusEffect : StatusEffectController 
{
	private float _interruptedSpeed;
	private bool _prevGravityStatus;
	private float _prevVelX;
	private float _prevVelY;

	protected override void StatusEffectIn()
	{
        if(_attachedTo != null)
		{
			SlaveController slave = _attachedTo.GetComponent<SlaveController>();
            if(slave && slave.CharacterName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
            {
				if(GameFlow.PlayerController != null)
                {
					InputController inputController = GameFlow.PlayerController.gameObject.GetComponent<InputController>();
					// The same instance is passed again when unblocking in StatusEffectOut.
					inputController.BlockInput(true, this);
					
					AnimationController animationController = GameFlow.PlayerController.gameObject.GetComponent<AnimationController>();
					_interruptedSpeed = animationController.GetSpeed(animationController.CurrentlyPlayingAnimationName);
					animationController.SetSpeed(animationController.CurrentlyPlayingAnimationName , 0);

					StateMachine stateMachine = GameFlow.PlayerController.gameObject.GetComponent<StateMachine>();
					stateMachine.PauseUpdate(true);
					
					// Velocity and gravity are read before StopVelocity and the gravity change, so
					// the saved values are the ones from before the freeze.
					_prevGravityStatus = GameFlow.PlayerController.AvatarPhys.IsGravityEnabled;
					_prevVelX = GameFlow.PlayerController.AvatarPhys.VelocityX;
					_prevVelY = GameFlow.PlayerController.AvatarPhys.VelocityY;
					GameFlow.PlayerController.AvatarPhys.StopVelocity();
					GameFlow.PlayerController.AvatarPhys.IsGravityEnabled = false;
                }
            }
        }
	}

    protected override void StatusEffectOut()
	{
		if(_attachedTo != null)
		{
			SlaveController slave = _attachedTo.GetComponent<SlaveController>();
            if(slave && slave.CharacterName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
            {
				if(GameFlow.PlayerController != null)
                {
					InputController inputController = GameFlow.PlayerController.gameObject.GetComponent<InputController>();
					inputController.BlockInput(false, this);
					
					AnimationController animationController = GameFlow.PlayerController.gameObject.GetComponent<AnimationController>();
					// Speed is restored on whichever animation is current when the effect ends,
					// using the speed saved from the one playing when it began.
					animationController.SetSpeed(animationController.CurrentlyPlayingAnimationName , _interruptedSpeed);

					StateMachine stateMachine = GameFlow.PlayerController.gameObject.GetComponent<StateMachine>();
					stateMachine.PauseUpdate(false);
					
					// The velocity saved at freeze time is written back rather than zero, so
					// motion resumes as it was.
					GameFlow.PlayerController.AvatarPhys.VelocityX = _prevVelX;
					GameFlow.PlayerController.AvatarPhys.VelocityY = _prevVelY;
					GameFlow.PlayerController.AvatarPhys.IsGravityEnabled = _prevGravityStatus;
                }
            }
        }
	}
}
