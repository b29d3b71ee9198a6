/*
 * Brings the pet back to the player, then hands over to PetStateIdle. In chooses the path from the
 * distance. If the pet is already closer than DistanceForTeleporting, it only waits for the
 * current clip to finish. Otherwise it plays Vanishes, moves the pet onto the player, plays Spawn
 * and then waits. OverridePositioning is set on entry so this sequence controls the pet's
 * placement.
 */
using UnityEngine;

public class PetStateReturnToOwner : PetState
{
    private enum states
    {
        InitialState,
        PlayingAnimIN,
        PlayingAnimOUT,
    }
    private states _currentState;

    public override void In()
    {
        base.In();
        _petInformation.OverridePositioning = true;
        // Starting in PlayingAnimOUT skips the teleport completely when the pet is near enough.
        _currentState = _petInformation.GetDistanceFromPlayer()<_petInformation.DistanceForTeleporting?states.PlayingAnimOUT:states.InitialState;
    }

    public override void LateExecute()
    {
        switch (_currentState)
        {
            case states.InitialState:                
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.Vanishes, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                _currentState = states.PlayingAnimIN;
                break;

            case states.PlayingAnimIN:                
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay))
                {
                    // The move happens only after the vanish clip ends, so the pet disappears
                    // before it jumps.
                    _petInformation.SetPetPosOnPlayer();
                    // The pet's components are told it is visible again. DontRequireReceiver means
                    // no error is raised if nothing handles it.
                    _petInformation.SendMessage("OnBecameVisible",SendMessageOptions.DontRequireReceiver);
                    PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.Spawn, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, false);
                    _currentState = states.PlayingAnimOUT;
                }
                break;

            case states.PlayingAnimOUT:
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay))
                {
                    // This waits for Spawn, or for whatever clip was running when a nearby return
                    // began.
                    GetSM().ChangeState(typeof (PetStateIdle));
                }
                break;
        }        
    }

}
