/// <summary>
/// Drops an entity under constant gravity from its initial height during the "Dropping" event, and
/// lands it on the floor height. On landing it shifts the start time so that the timeline resumes
/// at the next event, instead of waiting for the rest of Dropping's fixed length.
/// </summary>
public class AI_State_Drop : AI_State
{
	private float _gravity=15f;

	private vector3 _initialPosition;
	private vector3 _currentPosition;
	private float _floorY;

	private float _droppedTime;

	public AI_State_Drop(AIDataEvent[] events, float floorY): base(events, false)
	{
		_floorY=floorY;
        // The second event's length is read here, so events must hold at least two entries.
        _droppedTime = events[1].Length;
	}
		
	public vector3 CurrentPosition
	{
		get {return _currentPosition;}
	}

	public void Init(vector3 initialPosition)
	{
		_initialPosition=new vector3(initialPosition);
		_currentPosition=new vector3(_initialPosition);
	}

	public override void OnEvent(string eventName)
	{
		switch (eventName)
		{
			case "Dropped":
				_currentPosition=new vector3(_initialPosition.x, _floorY, _initialPosition.z);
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
				case "Dropping":
				{
					// Fall time is measured from the state's start; with gravity 15, one second
					// gives a drop of 7.5.
					float fallingTime=clockTime-StartTime;
					_currentPosition.y=_initialPosition.y-0.5f*_gravity*fallingTime*fallingTime;
					if (_currentPosition.y<_floorY)
					{
						_currentPosition.y=_floorY;
						// Elapsed becomes TotalTime minus _droppedTime. With events Dropping then
						// Dropped, that is exactly where Dropped begins, so the next Execute fires
						// it.
						SetStartTime(clockTime-TotalTime+_droppedTime);
					}
					break;
				}
				default:
					break;
			}
		}
	}
}
