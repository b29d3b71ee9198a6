/*
 * Drives a timed air current that holds one force, blends to a second, holds that, then blends
 * back, optionally looping. A caller sets the public tuning fields and calls StartAirFlow. It then
 * calls Update with a clock time each frame and reads the force, acceleration and ratios through
 * the getters. Update finds the phase from the time since start plus a head start. It stops the
 * flow when a non-looping cycle ends or when a deferred stop meets the next phase change.
 */
using UnityEngine;

public class AirFlow
{
    public float Flow1ForceX;
    public float Flow1ForceY;
    public float Flow1Acceleration;
    public float Flow1Time;

    public float Flow2ForceX;
    public float Flow2ForceY;
    public float Flow2Acceleration;
    public float Flow2Time;

    public float Flow1To2Time;
    public float Flow2To1Time;

    public float InitialProgressRatio;

    public bool LoopAirFlow;
    public bool StopAfterNextFlow;

    private bool _activated;
    private bool _stopAfterNextFlowCompletion;
    private float _totalDuration;

    private float _behaviorStartTime;
    private float _progressRatioSeconds;
    private float _currentRatio;
    private float _currentDurationRatio;
    private float _currentFlowForceX;
    private float _currentFlowForceY;
    private float _currentFlowAcceleration;

    private float _flow1TotalTime;
    private float _flow1ToFlow2TotalTime;
    private float _flow2TotalTime;
    private float _flow2ToFlow1TotalTime;

    private enum AirFlowState
    {
        Stop = 0,
        Flow1 = 1, 
        Flow1ToFlow2 = 2,
        Flow2 = 3,
        Flow2ToFlow1 = 4
    }

    private AirFlowState _currentState;

    public AirFlow()
    {
    }

    public bool IsFlowActive()
    {
        return _activated;
    }

    public float GetCurrentFlowRatio()
    {
        return _currentRatio;
    }

    public float GetCurrentFlowForceX()
    {
        return _currentFlowForceX;
    }

    public float GetCurrentFlowForceY()
    {
        return _currentFlowForceY;
    }

    public float GetCurrentFlowAcceleration()
    {
        return _currentFlowAcceleration;
    }

    public float GetCurrentDurationRatio()
    {
        return _currentDurationRatio;
    }

    public void Initialize()
    {
        _activated = false;
        ResetParameters();
    }

    public void ResetParameters()
    {
        _stopAfterNextFlowCompletion = false;
        _currentRatio = 1f;
        _currentFlowForceX = 0f;
        _currentFlowForceY = 0f;
        _currentFlowAcceleration = 0f;
        _behaviorStartTime = 0f;
        _currentState = AirFlowState.Stop;

        // Phase boundaries are cumulative. With flow times 2 and 3 and blend times 1 and 1, flow 1
        // ends at 2, the 1-to-2 blend at 3, flow 2 at 6, and the 2-to-1 blend at 7, the total.
        _totalDuration = Flow1Time + Flow2Time + Flow1To2Time + Flow2To1Time;
        // The initial ratio becomes a head start in seconds: 0.5 of a 7-second cycle starts the
        // flow at 3.5 seconds, inside flow 2.
        _progressRatioSeconds = InitialProgressRatio * _totalDuration;
        _currentDurationRatio = _progressRatioSeconds / _totalDuration;

        _flow1TotalTime = Flow1Time;
        _flow1ToFlow2TotalTime = _flow1TotalTime + Flow1To2Time;
        _flow2TotalTime = _flow1ToFlow2TotalTime + Flow2Time;
        _flow2ToFlow1TotalTime = _flow2TotalTime + Flow2To1Time;
    }

    public void StartAirFlow(float time)
    {
        // Only a stopped flow restarts from the beginning. On a running flow this just cancels a
        // pending deferred stop and keeps the current timing.
        if (_currentState == AirFlowState.Stop)
        {
            ResetParameters();
            _activated = true;
            _behaviorStartTime = time;
        }
        else
        {
            _stopAfterNextFlowCompletion = false;
        }        
    }

    public void StopAirFlow()
    {
        DoStopFlow(StopAfterNextFlow);
    }

    private void DoStopFlow(bool stopAfterNextFlow)
    {
        // A deferred stop keeps the flow active with its timing intact, so Update can end it at
        // the next phase change. An immediate stop resets and deactivates at once.
        if (!stopAfterNextFlow)
        {
            ResetParameters();
        }
        _stopAfterNextFlowCompletion = stopAfterNextFlow;
        _activated = (_activated && stopAfterNextFlow);
    }

    private AirFlowState CalculateCurrentState(float time)
    {
        // A zero-length cycle is treated as permanently in flow 1.
        if (time < _flow1TotalTime || _totalDuration == 0f)
        {
            return AirFlowState.Flow1;
        }

        if (time < _flow1ToFlow2TotalTime)
        {
            return AirFlowState.Flow1ToFlow2;
        }

        if (time < _flow2TotalTime)
        {
            return AirFlowState.Flow2;
        }

        if (time < _flow2ToFlow1TotalTime)
        {
            return AirFlowState.Flow2ToFlow1;
        }

        // Times past the cycle end land here; with looping, the modulo keeps time below the total.
        return AirFlowState.Stop;
    }

    public void Update(float clockTime)
    {       
        if (_activated)
        {
            float time = clockTime - _behaviorStartTime + _progressRatioSeconds;
        
            if (LoopAirFlow)
            {
                time = time % _totalDuration;
            }

            _currentDurationRatio = time / _totalDuration;
            
            AirFlowState oldState = _currentState;
            _currentState = CalculateCurrentState(time);

            // While a deferred stop is pending, any phase change stops the flow instead of
            // entering the new phase.
            if (oldState != _currentState && _stopAfterNextFlowCompletion)
            {
                _currentState = AirFlowState.Stop;
            }

            switch(_currentState)
            {
                case AirFlowState.Flow1:
                    // _currentRatio measures how far the force has moved toward flow 2: 0 in flow
                    // 1, 1 in flow 2, and linear in between.
                    _currentRatio = 0f;
                    _currentFlowForceX = Flow1ForceX;
                    _currentFlowForceY = Flow1ForceY;
                    _currentFlowAcceleration = Flow1Acceleration;
                    break;
                case AirFlowState.Flow1ToFlow2:
                    {
                        // Linear blend over the transition. With flow 1 ending at 2 and a 1-second
                        // blend, time 2.5 gives ratio 0.5 and forces halfway between the two
                        // flows.
                        float ratio = (time - _flow1TotalTime) / Flow1To2Time;
                        _currentRatio = ratio;
                        _currentFlowForceX = (Flow1ForceX * (1f - ratio)) + (Flow2ForceX * ratio);
                        _currentFlowForceY = (Flow1ForceY * (1f - ratio)) + (Flow2ForceY * ratio);
                        _currentFlowAcceleration = (Flow1Acceleration * (1f - ratio)) + (Flow2Acceleration * ratio);
                    }
                    break;
                case AirFlowState.Flow2:
                    _currentRatio = 1f;
                    _currentFlowForceX = Flow2ForceX;
                    _currentFlowForceY = Flow2ForceY;
                    _currentFlowAcceleration = Flow2Acceleration;
                    break;
                case AirFlowState.Flow2ToFlow1:
                    {
                        float ratio = (time - _flow2TotalTime) / Flow2To1Time;
                        // The ratio runs back down from 1 to 0 as the blend moves from flow 2
                        // toward flow 1.
                        _currentRatio = 1f - ratio;
                        _currentFlowForceX = (Flow2ForceX * (1f - ratio)) + (Flow1ForceX * ratio);
                        _currentFlowForceY = (Flow2ForceY * (1f - ratio)) + (Flow1ForceY * ratio);
                        _currentFlowAcceleration = (Flow2Acceleration * (1f - ratio)) + (Flow1Acceleration * ratio);
                    }
                    break;
                case AirFlowState.Stop:
                default:
                    // Reaching the stop state resets all outputs and deactivates the flow, so the
                    // next StartAirFlow begins a fresh cycle.
                    DoStopFlow(false);
                    break;
            }
        }
    }
}
