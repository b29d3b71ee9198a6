/// <summary>
/// Moves an entity to a target during "AggroIn" and back during "AggroOut", interpolating linearly
/// with the base EventRatio. Init must run before activation: it copies the positions, sets both
/// event lengths to distance divided by the matching speed, and rebuilds trigger times. At each
/// event boundary OnEvent snaps the position to that leg's start and sets facing to +1 or -1 from
/// the leg's x direction, where zero x movement counts as -1.
/// </summary>
public class AI_State_Aggro : AI_State
{
	private float _aggroInSpeed;
	private float _aggroOutSpeed;

	private vector3 _initialPosition;
	private vector3 _targetPosition;
	private vector3 _currentPosition;
	private int _facingDirection;

	public AI_State_Aggro(AIDataEvent[] events, float aggroInSpeed, float aggroOutSpeed): base(events, false)
	{
		_aggroInSpeed=aggroInSpeed;
		_aggroOutSpeed=aggroOutSpeed;
	}

	public vector3 CurrentPosition
	{
		get {return _currentPosition;}
	}

	public int Direction
	{
		get {return _facingDirection;}
	}

	public void Init(vector3 initialPosition, vector3 targetPosition)
	{
		_initialPosition=new vector3(initialPosition);
		_targetPosition=new vector3(targetPosition);
		_currentPosition=new vector3(initialPosition);

		// Example: distance 6 with in speed 3 gives AggroIn 2 s; with out speed 2, AggroOut lasts
		// 3 s.
		float aggroInTime=(targetPosition-initialPosition).GetLength()/_aggroInSpeed;
		float aggroOutTime=(targetPosition-initialPosition).GetLength()/_aggroOutSpeed;

		SetTime("AggroIn", aggroInTime);
		SetTime("AggroOut", aggroOutTime);
		RecalculateTimes();
	}

	public override void OnEvent(string eventName)
	{
		//Default direction, aggro in path
		_facingDirection=(_targetPosition-_initialPosition).x>0?1:-1;
		switch (eventName)
		{
			case "AggroIn":
				_currentPosition=new vector3(_initialPosition);
				break;
			case "AggroWait":
				_currentPosition=new vector3(_targetPosition);
				break;
			case "AggroOut":
				_currentPosition=new vector3(_targetPosition);
				//Update direction, aggro out path
				_facingDirection=(_initialPosition-_targetPosition).x>0?1:-1;
				break;
			default:
				break;
		}
	}

	public override void Execute(float clockTime)
	{
		// Base runs first so that CurrentEventName and EventRatio refer to this tick before
		// interpolating.
		base.Execute(clockTime);
		if (Activated)
		{
			switch (CurrentEventName)
			{
				case "AggroIn":
				{
					vector3 aggroInDelta=_targetPosition-_initialPosition;
					_currentPosition=_initialPosition+aggroInDelta*EventRatio;
					break;
				}
				case "AggroOut":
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
