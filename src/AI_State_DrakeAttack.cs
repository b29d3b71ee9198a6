/// <summary>
/// Drives a ram attack in two legs: a charge from a placement point to the target during
/// "AttackLoop", then a return from the target to the initial position during "Flee". Init copies
/// all three points and sets each leg's event length from its own distance and speed. OnEvent snaps
/// to the right end of the leg at each boundary and sets facing from the x direction of the
/// initial-to-target path, reversed for Flee. Execute interpolates both legs with EventRatio after
/// the base has updated the event.
/// </summary>
public class AI_State_DrakeAttack : AI_State
{
	private float _fleeSpeed;
	private float _ramSpeed;

	private vector3 _initialPosition;
	private vector3 _placementPosition;
	private vector3 _targetPosition;
	private vector3 _currentPosition;
	private int _facingDirection;

	public AI_State_DrakeAttack(AIDataEvent[] events, float fleeSpeed, float ramSpeed): base(events, false)
	{
		_fleeSpeed=fleeSpeed;
		_ramSpeed=ramSpeed;
	}

	public vector3 CurrentPosition
	{
		get {return _currentPosition;}
	}

	/// <summary>
	/// Changing the target after Init does not recompute event lengths, so the legs keep their old
	/// durations over the new distance.
	/// </summary>
	public vector3 TargetPosition
	{
		set {_targetPosition=value;}
	}

	public int Direction
	{
		get {return _facingDirection;}
	}

	public void Init(vector3 initialPosition, vector3 placementPosition, vector3 targetPosition)
	{
		_initialPosition=new vector3(initialPosition);
		_placementPosition=new vector3(placementPosition);
		_targetPosition=new vector3(targetPosition);
		_currentPosition=new vector3(initialPosition);

		// The charge measures placement to target, and the flee measures initial to target.
		// Example: 6 units at ram speed 12 gives 0.5 s.
		float attackTime=(targetPosition-placementPosition).GetLength()/_ramSpeed;
		float fleeTime=(targetPosition-initialPosition).GetLength()/_fleeSpeed;

		SetTime("AttackLoop", attackTime);
		SetTime("Flee", fleeTime);
		RecalculateTimes();
	}

	public override void OnEvent(string eventName)
	{
		//Default direction, aggro in path
		_facingDirection=(_targetPosition-_initialPosition).x>0?1:-1;
		switch (eventName)
		{
			case "AttackLoop":
				// AttackLoop starts at the placement point, not the initial position.
				_currentPosition=new vector3(_placementPosition);
			break;
			case "AttackOut":
			case "Stun":
				_currentPosition=new vector3(_targetPosition);
				break;
			case "Flee":
				_currentPosition=new vector3(_targetPosition);
				//Update direction, aggro out path
				_facingDirection=(_initialPosition-_targetPosition).x>0?1:-1;
				break;
			case "Reload":
				_currentPosition=new vector3(_initialPosition);
				break;
			case "Taunt":
				_currentPosition=new vector3(_initialPosition);
				break;
			default:
				break;
		}
	}

	public override void Execute(float clockTime)
	{
		base.Execute(clockTime);
		if (Activated)
		{
			switch (CurrentEventName)
			{
				case "AttackLoop":
				{
					vector3 aggroInDelta=_targetPosition-_placementPosition;
					_currentPosition=_placementPosition+aggroInDelta*EventRatio;
					break;
				}
				case "Flee":
				{
					vector3 aggroOutDelta=(_initialPosition-_targetPosition);
					_currentPosition=_targetPosition+aggroOutDelta*EventRatio;
					break;
				}
				default:
					break;
			}
		}
	}
}
