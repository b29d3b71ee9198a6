using UnityEngine;

//Ce script s'attache aux objects contenant les fonctions d'Execution des states, il doit toujours être attaché a un Gameobject avec un StateMachine
[RequireComponent(typeof(StateMachine))]
public abstract class State : MonoBehaviour
{ 
    //called when entering a new state
    public virtual void In()
    {
    }

    //called every frame by the state machine
    public virtual void Execute()
    {
    }
    
    //called every frame by the state machine, but at the end of every Execute() call
    public virtual void LateExecute()
    {
    }
    
    //called when leaving a state to go to a new one
    public virtual void Out()
    {
    }

    public bool IsActive
    {
        get
        {
            // Uses the StateMachine on the same GameObject, which RequireComponent ensures.
            // GetComponent runs on every read.
            return GetSM().GetCurrentState() == this;
        }
    }


    // Get the State Machine associated with this state
    protected StateMachine GetSM()
    {
        return GetComponent<StateMachine>();
    }
}
