/*
 * Plays the pet's arrival. On its first frame the pet is placed on the player and the Spawn clip
 * is forced to start. Once that clip's length has passed, control moves to PetStateIdle.
 */
using UnityEngine;

public class PetStateSpawn : PetState
{
    private enum states
    {
        InitialState,
        WaitingFewFrames,
        PlayingAnimIN,
    }
    private states _currentState;

    public override void In()
    {
        base.In();
        _currentState = states.InitialState;
    }
       
    public override void LateExecute()
    {
        switch (_currentState)
        {
            case states.InitialState:
                // Placing the pet before the clip starts means the spawn plays at the player's
                // position.
                _petInformation.SetPetPosOnPlayer();
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.Spawn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                _currentState = states.PlayingAnimIN;
                break;

            case states.PlayingAnimIN:
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay))
                {
                    GetSM().ChangeState(typeof(PetStateIdle));
                }
                break;
        }
    }    
}
