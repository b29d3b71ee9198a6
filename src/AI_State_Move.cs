/// <summary>
/// A standalone state, not built on the event timeline, that moves in a straight line at constant
/// speed. Init fixes the duration as distance over speed, and Execute sets ratio to elapsed over
/// duration. Once ratio reaches 1, it snaps to the target and deactivates, which sends "StateOut".
/// SetStartTime only acts when crossing between zero and non-zero, so a new non-zero start while
/// active is ignored.
/// </summary>
public class AI_State_Move : IState
{
	private float _movementSpeed;

	private vector3 _initialPosition=new vector3(0f,0f,0f);
	private vector3 _targetPosition=new vector3(0f,0f,0f);
	private vector3 _currentPosition=new vector3(0f,0f,0f);
	private float _totalTime;

	private float _ratio;
	public ObjObserverList Observers=new ObjObserverList();

	private float _startTime;

	public AI_State_Move(float movementSpeed)
	{
		_movementSpeed=movementSpeed;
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

	public float Ratio
	{
		get	{return _ratio;}
	}

	public bool Activated
	{
		get
		{
			return !(_startTime==0f);
		}
	}

	public float StartTime
	{
		get 
		{
			return _startTime;
		}
		
		set 
		{
			SetStartTime(value);
		}
	}

	public void SetStartTime(float startTime)
	{
		if (_startTime!=0f && startTime==0f)
		{
			_startTime=startTime;
			Observers.NotifyObservers("StateOut");
		}
		else if (_startTime==0 && startTime!=0f)
		{
			_startTime=startTime;
			Observers.NotifyObservers("StateIn");
		}
	}

	public void In()
	{
	}

	public void Out()
	{
	}
	
	/// <summary>
	/// Affects only the next Init, since the duration is computed there.
	/// </summary>
	public void SetMovementSpeed(float speed)
	{
		_movementSpeed=speed;
	}
	
	public void Init(vector3 initialPosition, vector3 targetPosition)
	{
		_initialPosition=new vector3(initialPosition);
		_targetPosition=new vector3(targetPosition);
		_currentPosition=new vector3(initialPosition);
		// Example: distance 10 at speed 4 gives 2.5 s; after 1 s the ratio is 0.4.
		_totalTime=(_targetPosition-_initialPosition).GetLength()/_movementSpeed;
	}

	public void Execute(float clockTime)
	{
		if (Activated)
		{
			float passed=clockTime-_startTime;
			_ratio=passed/_totalTime;

			if (_ratio>=1)
			{
				_currentPosition=new vector3(_targetPosition);
				SetStartTime(0);
			}
			else
			{
				_currentPosition=new vector3(
						_initialPosition.x+(_targetPosition.x-_initialPosition.x)*_ratio,
						_initialPosition.y+(_targetPosition.y-_initialPosition.y)*_ratio,
						_initialPosition.z+(_targetPosition.z-_initialPosition.z)*_ratio
					);
			}
		}
	}
}
