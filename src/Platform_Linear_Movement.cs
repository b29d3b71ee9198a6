using System;


/// <summary>
/// Back-and-forth platform cycle: wait at start, go to end, wait at end, return. One cycle is
/// mapped to a ratio from 0 to 1.
/// </summary>
public class Platform_Linear_Movement : IMovement
{
    
    public ObserverList<Platform_Linear_Movement> ChangedState;

    public enum LinearPlatformState
    {
        WaitAtStartPoint = 1,	// wait at start point
        GoingToEndPoint,		// move to end point
        WaitAtEndPoint,			// wait at end point
        GoingToStartPoint,		// move to start point
    }

    public Platform_Linear_Movement(float waitTime, vector3 distance, float distanceTime, float delayBeforeStart,
        bool smoothMove, bool stayHalfwayWhileTriggered, bool stopIfNotTriggered)
    {
        _waitTime = waitTime;
        _distance = distance;
        _distanceTime = distanceTime;
        _delayBeforeStart = delayBeforeStart;
        _smoothMove = smoothMove;
        _stayHalfwayWhileTriggered = stayHalfwayWhileTriggered;
        _stopIfNotTriggered = stopIfNotTriggered;

		_delayBeforeStart = delayBeforeStart;

		// Example: waitTime 1 and distanceTime 2 give a duration of 6, with step ratios 1/6, 3/6
		// and 4/6.
		_behaviorDuration = 2.0f * _waitTime + 2.0f * _distanceTime;
        _firstStepRatio = _waitTime / _behaviorDuration;
        _secondStepRatio = _firstStepRatio + _distanceTime / _behaviorDuration;
        _thirdStepRatio = _secondStepRatio + _waitTime / _behaviorDuration;

		// A zero travel time or a zero distance leaves the platform parked at its start position.
		_validParameters = (_distanceTime > 0.0f && _distance.GetSquareLength() > 0.0f);

		ChangedState = new ObserverList<Platform_Linear_Movement>(this);
	}


	/// <summary>
	/// property.
	/// </summary>
	public bool Initialized { get { return _initialized; } }

	/// <summary>
	/// property.
	/// </summary>
	public bool Activated { get { return _activated; } }

    public LinearPlatformState CurrentStep { get { return _currentStep; } }

    public vector3 StartPosition { get { return _startPosition; } }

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
		_startPosition = startPosition;
		// The end position is fixed here, so a later change to _distance has no effect until Init
		// runs again.
		_endPosition = startPosition + _distance;

		UpdateState(progressRatio);
		vector3 outPos = new vector3(0.0f, 0.0f, 0.0f);
		// The position is taken from the given progress ratio, so a platform can be placed
		// part-way along its path.
		GetPosition(out outPos, ref startPosition, ref _endPosition, progressRatio);

		if (activate)
		{
			Activate(time, progressRatio);
		}
		else if (_stopIfNotTriggered)
		{
			// When stopping while not triggered, the given ratio is kept so the platform resumes
			// from it.
			_stoppedRatio = progressRatio;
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
        // A second Activate while already active is ignored and does not restart the cycle.
        if(_activated == false)
        {
			float delayBeforeMoving = 0.0f;
			float prevRatio = -1.0f;
			// The start delay only applies in stop mode or while still waiting at the start point.
			if(_stopIfNotTriggered == true || _currentStep == LinearPlatformState.WaitAtStartPoint)
			{
				delayBeforeMoving = _delayBeforeStart;
				// A zero stopped ratio is treated as "never stopped", so the cycle starts from
				// progressRatio.
				if(_stoppedRatio != 0.0f)
				{
					prevRatio = _stoppedRatio;
				}
			}
			else if(progressRatio == 0.0f && _currentStep >= LinearPlatformState.WaitAtEndPoint)
            {
                // Mirrors a ratio on the return half onto the outbound half at the same spot.
                // Example with ratios 1/6, 1/2 and 2/3: 0.75 maps to 0.4167, and both give inner
                // ratio 0.25 and 0.75 of the leg, which is the same point.
                prevRatio = 1.0f - GetBehaviorRatio(time) + _firstStepRatio;
            }

            float ratioTime = progressRatio * _behaviorDuration;
            if(prevRatio > 0.0f)
            {
                ratioTime= prevRatio * _behaviorDuration;
            }
            _activated = true;
            _startMovingTime = time + delayBeforeMoving;
            // The behaviour start is shifted back by the resumed amount, so ComputeRatio returns
            // that ratio at _startMovingTime.
            _behaviorStartTime = _startMovingTime - ratioTime;
        }
    }

	/// <summary>
	/// Deactivate the specified movement.
	/// </summary>
	/// <param name="time">Time used to deactivate.</param>
	public void Deactivate(float time)
	{
        if(_activated == true)
        {
			if(_stopIfNotTriggered == true)
			{
				// Stop mode freezes the ratio so the platform holds its place until it is
				// triggered again.
				_stoppedRatio = GetBehaviorRatio(time);
			}
			else if(_currentStep == LinearPlatformState.WaitAtEndPoint || _currentStep == LinearPlatformState.GoingToEndPoint)
			{
				// Mirrors the outbound position onto the return leg, so the platform turns back
				// from where it is.
				float prevRatio = 1.0f - GetBehaviorRatio(time) + _firstStepRatio;
				_behaviorStartTime = time - prevRatio * _behaviorDuration;
			}
			_activated = false;
		}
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
				outPos = _startPosition;
			}
			else
			{
				float ratio = GetBehaviorRatio(time);
				LinearPlatformState state = GetState(ratio);

				if (state == LinearPlatformState.WaitAtStartPoint)
				{
					outPos = _startPosition;
				}
				else if (state == LinearPlatformState.GoingToEndPoint)
				{
					// Rescales the outbound leg to 0..1 so the easing covers the whole leg.
					float innerRatio = (ratio - _firstStepRatio) / (_secondStepRatio - _firstStepRatio);
					GetPosition(out outPos, ref _startPosition, ref _endPosition, innerRatio);
				}
				else if (state == LinearPlatformState.WaitAtEndPoint)
				{
					outPos = _endPosition;
				}
				else
				{
					// The return leg spans from the third step ratio to 1.
					float innerRatio = (ratio - _thirdStepRatio) / (1.0f - _thirdStepRatio);
					GetPosition(out outPos, ref _endPosition, ref _startPosition, innerRatio);
				}
			}
		}
		return outPos;
	}

    /// <summary>
    /// Returns false when the ratio is frozen. In that case ratio holds the value to show, and it
    /// is 0 when no frozen value applies.
    /// </summary>
    private bool IsMoving(out float ratio, float time)
    {
		ratio = 0.0f;
		if(_distanceTime <= 0.0f || _delayBeforeStart < 0.0f)
        {
            return false;
        }

        if(_activated)
        {
            if(time < _startMovingTime)
            {
                // During the start delay the platform holds the ratio it will start from.
                ratio = ComputeRatio(_startMovingTime);
                return false;
            }

            // Halfway mode holds at the end point for as long as the platform stays triggered.
            if (_stayHalfwayWhileTriggered)
            {
                float secondStepTime = _behaviorStartTime + _secondStepRatio * _behaviorDuration;
                if (time >= secondStepTime)
                {
                    ratio = _secondStepRatio;
                    return false;
                }
            }
        }
        else
        {
            if(_stopIfNotTriggered)
            {
                ratio = _stoppedRatio;
                return false;
            }
            // Once untriggered, the platform only keeps running while in the second half, so it
            // finishes its return and then stays at the start.
            if(_currentStep == LinearPlatformState.WaitAtStartPoint || ComputeRatio(time) < _secondStepRatio)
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
		// C# % keeps the dividend's sign, so times before the behaviour start give a negative
		// value, which is clamped to 0 below.
		float ratio = (clockTime - _behaviorStartTime) % _behaviorDuration;
		float progressRatio = ratio / _behaviorDuration;
		progressRatio = progressRatio > 1.0f ? 1.0f : progressRatio;
		progressRatio = progressRatio < 0.0f ? 0.0f : progressRatio;
		return progressRatio;
	}

	private void GetPosition(out vector3 outPos, ref vector3 fromPosition, ref vector3 toPosition, float ratio)
    {
		if(_smoothMove)
        {
			// smooth movement
			// linear interpolation between new and previous position 
			ratio = 0.5f * ((float)Math.Sin(ratio * Math.PI - 0.5 * Math.PI) + 1.0f);
        }

		outPos = (1.0f - ratio) * fromPosition  +  ratio * toPosition;
    }

	private LinearPlatformState GetState(float ratio)
    {
		// Boundaries count as waits: a ratio equal to a step ratio is reported as the waiting
		// state.
		if(ratio <= _firstStepRatio)
        {
            return LinearPlatformState.WaitAtStartPoint;
        }
		else if(ratio < _secondStepRatio)
        {
            return LinearPlatformState.GoingToEndPoint;
        }
		else if(ratio <= _thirdStepRatio)
        {
            return LinearPlatformState.WaitAtEndPoint;
        }
		else
        {
            return LinearPlatformState.GoingToStartPoint;
        }
    }

	public void UpdateState(float time)
    {
		if (_initialized)
		{
			float ratio = GetBehaviorRatio(time);
			LinearPlatformState step = GetState(ratio);

			// Observers are notified only when the step actually changes, not on every update.
			if (_currentStep != step)
			{
				_currentStep = step;
				ChangedState.NotifyObservers();
			}
		}
    }

    private void ToString(float time, vector3 outPos, float progressRatio)
    {
        LogFacade.debug(_waitTime + " " + _distance + " " + _distanceTime + " " + _delayBeforeStart + " " + _smoothMove + " " + _stayHalfwayWhileTriggered + " " + _stopIfNotTriggered + " " + _delayBeforeStart + " " + _behaviorDuration + " " + _firstStepRatio + " " + _secondStepRatio + " " + _thirdStepRatio);
        LogFacade.debug(_startPosition + " " + _endPosition + " " + progressRatio + " " + time + " " + _activated + " " + _currentStep + " " + outPos + " " + _stoppedRatio);
    }

	#region attributes

	private vector3 _startPosition;
	private float _waitTime = 0.0f;
	private vector3 _distance;
	private float _distanceTime = 0.0f;
	private float _delayBeforeStart = 0.0f;
	private bool _smoothMove = false;
	private bool _stayHalfwayWhileTriggered = false;
	private bool _stopIfNotTriggered = false;
	// end of paramters of inspector

	// private attributes
	private vector3 _endPosition;
	private float _behaviorStartTime;
	private float _startMovingTime;
	private float _behaviorDuration;
	private float _firstStepRatio;
	private float _secondStepRatio;
	private float _thirdStepRatio;
	private bool _initialized;
	private bool _validParameters = false;

	private bool _activated;
	
	private float _stoppedRatio;

	private LinearPlatformState _currentStep = LinearPlatformState.WaitAtStartPoint;
    #endregion
}
