/// <summary>
/// Moves an entity along a straight line to a target during "Aggro" and back during "Flee", holding
/// at one end for the other named events. Init sets both move events to the same duration, distance
/// over speed, and rebuilds trigger times; it must precede activation. OnEvent fixes facing from
/// the x sign of the leg and snaps the position to the proper end, while Execute interpolates
/// during the two move events using EventRatio.
/// </summary>
public class AI_State_DraiconAttack : AI_State
{
	private float _movementSpeed;

	private float _moveDuration;

	private vector3 _initialPosition;
	private vector3 _targetPosition;
	private vector3 _currentPosition;
	private int _facingDirection;

	public AI_State_DraiconAttack(AIDataEvent[] events, float movementSpeed): base(events, false)
	{
		_movementSpeed=movementSpeed;
	}

	public vector3 GetCurrentPosition()
	{
		return _currentPosition;
	}

	public int GetDirection()
	{
		return _facingDirection;
	}

	public void Init(vector3 initialPosition, vector3 targetPosition)
	{
		_initialPosition=new vector3(initialPosition);
		_targetPosition=new vector3(targetPosition);

		// Example: distance 8 and speed 4 make both Aggro and Flee last 2 s.
		_moveDuration=(_targetPosition-_initialPosition).GetLength()/_movementSpeed;
		SetTime("Aggro", _moveDuration);
		SetTime("Flee", _moveDuration);
		RecalculateTimes();
	}
	/// <summary>
	/// _currentPosition is only set by OnEvent or here, so it is unset until the first event fires.
	/// </summary>
	public override void Execute(float clockTime)
	{
		base.Execute(clockTime);
		if (Activated)
		{
			switch (CurrentEventName)
			{
				case "Aggro":
				{
					vector3 aggroInDelta=_targetPosition-_initialPosition;
					_currentPosition=_initialPosition+aggroInDelta*EventRatio;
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

	/// <summary>
	/// Attack, Fire and Resolution hold at the target, Reload and Taunt at the start point; facing
	/// points away from the start only during Flee.
	/// </summary>
	public override void OnEvent (string eventName)
	{
		switch (eventName)
		{
			case "Aggro":
				_facingDirection=(_targetPosition-_initialPosition).x>0?1:-1;
				_currentPosition=new vector3(_initialPosition);
				break;
			case "Attack":
			case "Fire":
			case "Resolution":
				_facingDirection=(_targetPosition-_initialPosition).x>0?1:-1;
				_currentPosition=new vector3(_targetPosition);
				break;
			case "Flee":
				_facingDirection=(_initialPosition-_targetPosition).x>0?1:-1;
				_currentPosition=new vector3(_targetPosition);
				break;
			case "Reload":
			case "Taunt":
				_facingDirection=(_targetPosition-_initialPosition).x>0?1:-1;
				_currentPosition=new vector3(_initialPosition);
				break;
			default:
				break;
		}
	}
}
