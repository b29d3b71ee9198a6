/*
 * Removes the pet: it forces the Vanishes clip and then waits for that clip's length. When the
 * wait is over, it destroys the pet's whole GameObject at once with DestroyImmediate, which also
 * removes this state component.
 */
using UnityEngine;

public class PetStateVanish : PetState
{
    private enum states
    {
        InitialState,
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
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.Vanishes,ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                _currentState = states.PlayingAnimIN;
                break;

            case states.PlayingAnimIN:                                
                if(PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay))
                {
                    // No further state change is needed, because the state machine is destroyed
                    // along with the object.
                    DestroyImmediate(_petInformation.gameObject);
                }
                break;
        }        
    }    
}
