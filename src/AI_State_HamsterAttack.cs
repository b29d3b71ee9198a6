/*
 * Moves an entity in a single arc jump from its initial to its target x over the whole timeline.
 * Ratio drives both linear horizontal travel and a sine height offset; z stays fixed. Init must
 * precede activation to set the end points.
 */
using System;
using UnityEngine;

public class AI_State_HamsterAttack : AI_State
{
	private float _currentRotation;

	private float _jumpHeight=2;

	private vector3 _initialPosition=new vector3(0f,0f,0f);
	private vector3 _targetPosition=new vector3(0f,0f,0f);
	private vector3 _currentPosition=new vector3(0f,0f,0f);

	public AI_State_HamsterAttack(AIDataEvent[] events,float jumpHeight): base(events, false)
	{
		_jumpHeight=jumpHeight;
	}

	public vector3 InitialPosition
	{
		get {return _initialPosition;}		
	}

	public vector3 TargetPosition
	{
		get {return _targetPosition;}		
	}

	public vector3 CurrentPosition
	{
		get {return _currentPosition;}		
	}

	public float CurrentRotation
	{
		get {return _currentRotation;}		
	}

	public void Init(vector3 initialPosition, vector3 targetPosition)
	{
		_initialPosition=new vector3(initialPosition);
		_targetPosition=new vector3(targetPosition);
		_currentPosition=new vector3(initialPosition);
	}

	public override void Execute(float clockTime)
	{
		base.Execute(clockTime);
		if (Activated)
		{
			// Rotation runs from 0 to π across the timeline, so the height offset is 0 at both
			// ends and peaks at Ratio 0.5. Example: with jumpHeight 2, the entity is 2 above its
			// start at the midpoint.
			_currentRotation=Mathf.PI*Ratio;
			_currentPosition=new vector3(
					_initialPosition.x+(_targetPosition.x-_initialPosition.x)*Ratio,
					_initialPosition.y+(float)Math.Sin(_currentRotation)*_jumpHeight,
					_initialPosition.z
				);
		}
	}
}
