using System;

/// <summary>
/// Crusher cycle: wait up, drop, wait down, rise. One cycle is mapped to a ratio from 0 to 1.
/// </summary>
public class Stomper_Movement : IMovement
{
    public ObserverList<Stomper_Movement> ChangedState;

    public enum StomperState
    {
        WaitUp = 0,         // wait at start point
        GoingDown,		        // move to end point
        WaitDown,			// wait at end point
        GoingUp,		    // move to start point
    }

    public Stomper_Movement()
    {
    }

    public Stomper_Movement(float downMoveTime, float waitTimeDown,
	    float upMoveTime, float waitTimeUp, float verticalDistance)
    {
        _downMoveTime = downMoveTime;
        _waitTimeDown = waitTimeDown;
        _upMoveTime = upMoveTime;
        _waitTimeUp = waitTimeUp;
	    _verticalDistance = verticalDistance;

        // Example: waitUp 1, down 0.5, waitDown 1 and up 1.5 give a duration of 4, with step
        // ratios 0.25, 0.375 and 0.625.
        _behaviorDuration = _waitTimeUp + _waitTimeDown + _downMoveTime + _upMoveTime;
        _firstStepRatio = _waitTimeUp / _behaviorDuration;
        _secondStepRatio = _firstStepRatio + _downMoveTime / _behaviorDuration;
        _thirdStepRatio = _secondStepRatio + _waitTimeDown / _behaviorDuration;

	    // A non-positive distance or move time leaves the crusher held at its up position.
	    _validParameters = verticalDistance > 0.0f && _upMoveTime > 0.0f && _downMoveTime > 0.0f;

	    ChangedState = new ObserverList<Stomper_Movement>(this);
    }

	/// <summary>
	/// property.
	/// </summary>
	public bool Activated { get { return _activated; } }

	/// <summary>
	/// property.
	/// </summary>
	public bool Initialized { get { return _initialized; } }

	/// <summary>
	/// property.
	/// </summary>
	public bool ValidParameters  { get { return _validParameters; } }

    public StomperState CurrentStep { get { return _currentStep; } }

    public vector3 StartPosition { get { return _upPosition; } }

	/// <summary>
	/// Initializes the movement.
	/// </summary>
	/// <param name="startPosition">Start position of the object to move.</param>
	/// <param name="activate">If set to <c>true</c> then the movement has been activated.</param>
	/// <param name="time">The time of the movement.</param>
	/// <param name="progressRatio">Some movement can't be activated at the object position. 
	/// In that case we need to keep the currently played time/ratio to play the movement (between 0.0 and 1.0).</param>
	/// <returns>The start position of the movement.</returns>
	public vector3 Init(vector3 startPosition, bool activate, float time, float progressRatio)
	{
        _initialized = true;
        // The given position is the bottom of the stroke, and the up position is verticalDistance
        // above it.
        _downPosition = startPosition;
        _upPosition = new vector3(_downPosition.x, _downPosition.y + _verticalDistance, _downPosition.z);
        UpdateState(progressRatio);
        vector3 outPos = new vector3(0.0f, 0.0f, 0.0f);
        GetPosition(out outPos, ref _upPosition, ref _downPosition, progressRatio);
        if (activate)
        {
            Activate(time, progressRatio);
        }

        return outPos;
    }

    public void Activate(float time)
    {
        Activate(time, 0.0f);
    }

	/// <summary>
	/// Activate the movement at the speficied time.
	/// </summary>
	/// <param name="time">Time used to activate the platform.</param>
	/// <param name="progressRatio">Ratio of the movement if it has already been activated before.</param>
	private void Activate(float time, float progressRatio)
	{
        if(_activated == false)
        {
            float prevRatio = -1.0f;
			if(progressRatio == 0.0f && _currentStep >= StomperState.WaitUp)
            {
                prevRatio = GetBehaviorRatio(time);
            }

            float ratioTime = progressRatio * _behaviorDuration;
            if(prevRatio > 0.0f)
            {
                ratioTime= prevRatio * _behaviorDuration;
            }
            _activated = true;
            // No start delay here: the cycle counts from the activation time minus any resumed
            // part.
            _behaviorStartTime = time - ratioTime;
        }
    }
	
	/// <summary>
	/// Deactivate the specified movement.
	/// </summary>
	/// <param name="time">Time used to deactivate.</param>
	public void Deactivate(float time)
	{
        // Deactivating keeps the timing, so a drop already in progress runs on until the rise
        // completes.
        _activated = false;
    }

	/// <summary>
	/// Gets the position based on time.
	/// </summary>
	/// <returns>The position based on time.</returns>
	/// <param name="time">Time used to calcul the position of the object.</param>
	public vector3 GetPositionBasedOnTime(float time)
	{
		vector3 outPos = new vector3(0.0f, 0.0f, 0.0f);

		if (_initialized)
		{
			if (!_validParameters)
			{
                outPos = _upPosition;
			}
			else
			{
				float ratio = GetBehaviorRatio(time);
				StomperState state = GetState(ratio);

                if (state == StomperState.WaitUp)
                {
                    outPos = _upPosition;
                }
                else if (state == StomperState.GoingDown)
				{
					float innerRatio = (ratio - _firstStepRatio) / (_secondStepRatio - _firstStepRatio);
					GetPosition(out outPos, ref _upPosition, ref _downPosition, innerRatio);
				}
				else if (state == StomperState.WaitDown)
				{
					outPos = _downPosition;
				}
				else
				{
					float innerRatio = (ratio - _thirdStepRatio) / (1.0f - _thirdStepRatio);
					GetPosition(out outPos, ref _downPosition, ref _upPosition, innerRatio);
				}
			}
		}
		return outPos;
	}

    private bool IsMoving(out float ratio, float time)
    {
        ratio = 0.0f;
	    if (_activated)
	    {
		    if (time < _behaviorStartTime)
		    {
			    ratio = ComputeRatio(_behaviorStartTime);
			    return false;
		    }
	    }
	    else
	    {
		    // While untriggered, it only keeps running until the cycle ends back at the
		    // up wait.
		    if (_currentStep == StomperState.WaitUp || ComputeRatio(time) <= _firstStepRatio)
		    {
			    return false; // the behavior is currently at the beginning or already reach the end point 
		    }
	    }
		
	    return true;
    }

	/// <summary>
	/// Gets the behavior ratio.
	/// </summary>
	/// <returns>The behavior ratio.</returns>
	/// <param name="clockTime">Time used to calculcate the behavior ratio (between 0.0 and 1.0).</param>
	public float GetBehaviorRatio(float clockTime)
	{
		float ratio = 0.0f;
		if (IsMoving(out ratio, clockTime))
		{
			ratio = ComputeRatio(clockTime);
		}
		return ratio;
	}

	// time paraeter should be a clock time (not a time)
	private float ComputeRatio(float clockTime)
    {
		float ratio = (clockTime - _behaviorStartTime) % _behaviorDuration;
		float progressRatio = ratio / _behaviorDuration;
		progressRatio = progressRatio > 1.0f ? 1.0f : progressRatio;
		progressRatio = progressRatio < 0.0f ? 0.0f : progressRatio;
		return progressRatio;
	}

	private void GetPosition(out vector3 outPos, ref vector3 fromPosition, ref vector3 toPosition, float innerRatio)
    {
		// smooth movement
		// linear interpolation between new and previous position 
		innerRatio = 0.5f * ((float)Math.Sin(innerRatio * Math.PI - 0.5 * Math.PI) + 1.0f);
		outPos = (1.0f - innerRatio) * fromPosition  +  innerRatio * toPosition;
    }

	private StomperState GetState(float ratio)
    {
		StomperState state;
        if (ratio <= _firstStepRatio)
        {
            state = StomperState.WaitUp;
        }
		else if(ratio < _secondStepRatio)
        {
            state = StomperState.GoingDown;
        }
		else if(ratio <= _thirdStepRatio)
        {
            state = StomperState.WaitDown;
        }
		else
        {
            state = StomperState.GoingUp;
        }

		return state;
    }

	public void UpdateState(float time)
    {
		if (_initialized)
		{
			float ratio = GetBehaviorRatio(time);
			StomperState step = GetState(ratio);

			if (_currentStep != step)
			{
				_currentStep = step;
				ChangedState.NotifyObservers();
			}
		}
    }

	/// <summary>
	/// Returns 1 while waiting up and 0 while dropping or waiting down. While rising it returns the
	/// height above the bottom, clamped to the range 0 to 1.
	/// </summary>
	public virtual float GetStompScaleRatio(float time)
	{
		float ratioScale = 0.0f;
		
		if(_currentStep == StomperState.WaitUp)
		{
			ratioScale = 1.0f;
		}
		else if(_currentStep == StomperState.GoingUp)
		{
			// Compute the probable Scale
			float ratio = GetBehaviorRatio(time);
			ratio = (ratio - _thirdStepRatio) / (1.0f - _thirdStepRatio);
			vector3 newPos;
			GetPosition(out newPos, ref _downPosition, ref _upPosition, ratio);
			// This is a world-unit height, so it only reaches 1 when the distance is at least one
			// unit.
			ratioScale = newPos.y - _downPosition.y; // should be a ratio 
			
			ratioScale = Math.Min(1.0f, ratioScale);
			ratioScale = Math.Max(0.0f, ratioScale);
		}
		return ratioScale;
	}

    #region attributes

    // private attributes

	// Those parameters are needed to init the movement
    private vector3 _downPosition;
    private float _downMoveTime;
    private float _waitTimeDown;
    private float _upMoveTime;
    private float _waitTimeUp;
    private float _verticalDistance;
    
	// Private dynamic variables 
	private vector3 _upPosition;
    private float _behaviorStartTime;
    private float _behaviorDuration;
    private float _firstStepRatio;
    private float _secondStepRatio;
    private float _thirdStepRatio;
	private bool _initialized;
	protected bool _validParameters;

	private bool _activated;
	
	private StomperState _currentStep;
    #endregion
}
