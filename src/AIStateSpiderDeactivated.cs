/*
 * Keeps the spider hidden while deactivated: Start builds a one-event AI_State observed by this
 * component and disables the skinned mesh renderer found in the children, and Out turns that
 * renderer back on, so the mesh reappears only when the state is left.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIStateSpiderDeactivated : AIState
{
    private SkinnedMeshRenderer _renderer;
    private BoxCollider _collider;    
    
    public override void Start()
    {
        base.Start();
        
        AIDataEvent[] events = new AIDataEvent[1];
        events[0] = new AIDataEvent(1.0f, "Deactivated");

        _state = new AI_State(events, true);
        ((AI_State)_state).Observers += this;
        
        _collider = this.GetComponent<BoxCollider>();
        _renderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();        
        
        // do not touch Collider - players shouldn't be able to exit the arena
        
        _renderer.enabled = false;
    }
    
    /// <summary>
    /// In adds nothing to the base; visibility changes only in Start and Out.
    /// </summary>
    public override void In(float startTime, List<string> args)
    {
        base.In(startTime, args);
       
    }

    public override void Out(float startTime, List<string> args)
    {
        base.Out(startTime, args);
        
         _renderer.enabled = true;
    }
}
