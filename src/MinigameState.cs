/*
 * Base for states run by the MinigameStateMachine on the same object, which calls In, Execute or
 * LateExecute, and Out; IsActive checks whether this state is current.
 */
using UnityEngine;

[RequireComponent(typeof(MinigameStateMachine))]
public abstract class MinigameState : MonoBehaviour
{
	public virtual void In() {}
	public virtual void Execute() {}
	public virtual void LateExecute() {}
	public virtual void Out() {}
	
	public bool IsActive
	{
		get
		{
			return GetSM().GetCurrentState() == this;
		}
	}
	
	protected MinigameStateMachine GetSM()
	{
		return GetComponent<MinigameStateMachine>();
	}
}
