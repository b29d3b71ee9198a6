/// <summary>
/// Moves an entity from its initial position to a placement point during the "Placement" event by
/// linear interpolation. Init sets that event's length to distance over speed and fixes facing by
/// the x sign. "AttackIn" snaps the position onto the placement point.
/// </summary>
public class AI_State_DrakePlacement : AI_State
{
	private float _movementSpeed;

	private vector3 _initialPosition;
	private vector3 _placementPosition;
	private vector3 _currentPosition;
	private int _facingDirection;

	public AI_State_DrakePlacement(AIDataEvent[] events, float movementSpeed): base(events, false)
	{
		_movementSpeed=movementSpeed;
	}

	public vector3 CurrentPosition
	{
		get {return _currentPosition;}
	}

	/// <summary>
	/// Setting this after Init keeps the Placement duration computed for the old point.
	/// </summary>
	public vector3 PlacementPosition
	{
		set {_placementPosition=value;}
	}

	public int Direction
	{
		get {return _facingDirection;}
	}

	public void Init(vector3 initialPosition, vector3 placementPosition)
	{
		_initialPosition=new vector3(initialPosition);
		_placementPosition=new vector3(placementPosition);
		_currentPosition=new vector3(_initialPosition);
		//Default direction, aggro in path
		_facingDirection=(_placementPosition.x-_initialPosition.x)>0?1:-1;

		// Example: 5 units at speed 2.5 gives a 2 s Placement.
		float placementTime=(_placementPosition-_initialPosition).GetLength()/_movementSpeed;

		SetTime("Placement", placementTime);
		RecalculateTimes();
	}

	public override void OnEvent(string eventName)
	{
		switch (eventName)
		{
			case "AttackIn":
				_currentPosition=new vector3(_placementPosition);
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
				case "Placement":
				{
					vector3 placementDelta=_placementPosition-_initialPosition;
					_currentPosition=_initialPosition+placementDelta*EventRatio;
					break;
				}
				default:
					break;
			}
		}
	}
}
