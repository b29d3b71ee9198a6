/*
 * Puts a unit into a named acting state chosen by args[0], mostly by setting the animation name
 * and speed. For Stunned and Death, when the constructor flag allows it, the unit also slides down
 * to its spawn Y over half a second. The behavior keeps running until Stop is called, and Stop
 * undoes the Frozen pause.
 */
using UnityEngine;
using System.Collections.Generic;

public class AI_Behavior_Acting : AI_Behavior
{
	private bool lookAround_SnapOnGround = false;
	private bool _snapOnGround = false;
	private AI_Action_GoTo _goTo;
	private bool _stopped = false;
	/// <summary>
	/// GetInitArgs returns this name so the same acting state can be started again.
	/// </summary>
	public string _actingAction;
	
	static Dictionary<string, int> lx = null;
	static Dictionary<string, int> ly = null;
	
	public AI_Behavior_Acting(bool lookAround_SnapOnGround)
	{
		this.lookAround_SnapOnGround = lookAround_SnapOnGround;
	}
	
	public override string[] GetInitArgs() {
		return new string[] {_actingAction};
	}
	
	public override void Start(AIProcessData aiData, float startTime, string[] args)
	{
		// With no argument the action becomes empty and the method returns before the flags below
		// are reset.
		if (args == null || args.Length < 1)
		{
			LogFacade.debug("AI_Behavior_Acting: Not enough arguments (0 or null)");
			_actingAction = string.Empty;
			return;
		}
		
		_actingAction = args[0];
		
		_snapOnGround = false;
		_stopped = false;
		
		switch (_actingAction)
		{
			// Frozen only sets the speed to 0, so whatever animation is playing is paused in
			// place. Stop restores a speed of 1.
			case "Frozen":
				aiData.Intern_AnimSpeed = 0;
				break;
			// Stunned changes the animation but keeps the current speed.
			case "Stunned":
				aiData.Intern_AnimName = "Stunned";
				if (lookAround_SnapOnGround)
					_snapOnGround = true;
				break;
			case "Death":
				aiData.Intern_AnimName = "Death";
				aiData.Intern_AnimSpeed = 1;
				if (lookAround_SnapOnGround)
					_snapOnGround = true;
				break;
			case "Idle":
				aiData.Intern_AnimName = "Idle";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "IdleAlert":
				aiData.Intern_AnimName = "IdleAlert";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "Outro":
				aiData.Intern_AnimName = "Outro";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "Hurt1":
				aiData.Intern_AnimName = "Hurt1";
				aiData.Intern_AnimSpeed = 1;
				break;
			// Hurt2 reuses the Hurt1 animation.
			case "Hurt2":
				aiData.Intern_AnimName = "Hurt1";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStart1":
				aiData.Intern_AnimName = "AttackStart1";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackLoop1":
				aiData.Intern_AnimName = "AttackLoop1";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStop1":
				aiData.Intern_AnimName = "AttackStop1";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStart2":
				aiData.Intern_AnimName = "AttackStart2";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackLoop2":
				aiData.Intern_AnimName = "AttackLoop2";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStop2":
				aiData.Intern_AnimName = "AttackStop2";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStart3":
				aiData.Intern_AnimName = "AttackStart3";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackLoop3":
				aiData.Intern_AnimName = "AttackLoop3";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStop3":
				aiData.Intern_AnimName = "AttackStop3";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStart4":
				aiData.Intern_AnimName = "AttackStart4";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackLoop4":
				aiData.Intern_AnimName = "AttackLoop4";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStop4":
				aiData.Intern_AnimName = "AttackStop4";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStart5":
				aiData.Intern_AnimName = "AttackStart5";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackLoop5":
				aiData.Intern_AnimName = "AttackLoop5";
				aiData.Intern_AnimSpeed = 1;
				break;
			case "AttackStop5":
				aiData.Intern_AnimName = "AttackStop5";
				aiData.Intern_AnimSpeed = 1;
				break;
			// Unrecognised names leave the animation fields as they were.
			default:
				break;
		}
		
		
		
		//snap on ground - move squad to bottom
		if (_snapOnGround){
			// The unit moves from its current position to the same X at its spawn Y, over
			// startTime to startTime+0.5.
			_goTo = new AI_Action_GoTo(ref aiData, aiData.Sync_PosX, aiData.Sync_PosY, aiData.Sync_PosX, aiData.Intern_SpawnPosY, startTime, startTime+0.5f, false);
		}
	}
	
	public override bool Update(AIProcessData aiData, float clockTime)
	{
		// _goTo is created only when _snapOnGround is set in Start, so it is used only under the
		// same flag.
		if (_snapOnGround)
			_goTo.Update(ref aiData,clockTime);
		
		// The behavior keeps reporting that it is running until Stop sets _stopped.
		return !_stopped;
	}
	
	public override void Stop(AIProcessData aiData)
	{
		_stopped = true;
		
		switch (_actingAction)
		{
			case "Frozen":
				aiData.Intern_AnimSpeed = 1;
				break;
			default:
				break;
		}
	}
}
