/*
 * Moves a point around an ellipse centered on the start position, with one full turn every
 * fullTurnTime. Init records the center and can activate the movement. Activate shifts the start
 * time so the current ratio equals the requested progress. GetPositionBasedOnTime turns the ratio
 * into x and y offsets, and z stays at the start value. Before Init, the position is (0,0,0).
 */
using System;

public class Platform_Circular_Movement : IMovement
{
  private float _radiusX;
  private float _radiusY;
  private bool _counterClockwise;

  private vector3 _startPosition;

  private float _behaviorStartTime;
  private float _behaviorDuration;
  private float _stoppedRatio;

  private bool _initialize;
  private bool _activated;

  public Platform_Circular_Movement( float radiusX, float radiusY, float fullTurnTime, bool counterClockwise )
  {
    _radiusX = radiusX;
    _radiusY = radiusY;
    _counterClockwise = counterClockwise;
    _behaviorDuration = fullTurnTime;
  }

  public bool Initialized 
  {
    get { return _initialize; }
  }

  public bool Activated
  {
    get { return _activated; }
  }

  public vector3 StartPosition
  {
    get{ return _startPosition; }
  }

  public vector3 Init( vector3 startPosition, bool activate, float time, float progressRatio )
  {
    _initialize = true;
    _startPosition = startPosition;

    if( activate )
    {      
      // When activated, the returned position reflects progressRatio at this time. Otherwise it
      // uses _stoppedRatio.
      Activate( time, progressRatio );
    }

    return GetPositionBasedOnTime( time );
  }
  
  public void Activate( float time )
  {
    Activate( time, 0f );
  }

  /// <summary>
  /// A progressRatio of 0 counts as "not given" and falls back to _stoppedRatio. Example: time 10,
  /// ratio 0.5 and duration 4 give a start time of 8, so GetBehaviorRatio(10) returns 0.5.
  /// </summary>
  private void Activate( float time, float progressRatio )
  {
    _activated = true;

    float ratio = 0f;

    if( progressRatio != 0f )
    {
      ratio = progressRatio;
    }
    else if( _stoppedRatio != 0f )
    {
      ratio = _stoppedRatio;
    }

    _behaviorStartTime = time - ratio * _behaviorDuration;
  }

  public void Deactivate( float time )
  {
    
  }

  public vector3 GetPositionBasedOnTime( float time )
  {
    vector3 newPosition = new vector3( 0f, 0f, 0f );

    if( _initialize )
    {
      // no z modification for now
      newPosition.z = _startPosition.z;

      float behaviorRatio;
      if( _activated )
      {
        behaviorRatio = GetBehaviorRatio( time );
      }
      else
      {
        behaviorRatio = _stoppedRatio;
      }

      // The sign flips only x. With +1 the path runs counterclockwise starting at center +
      // radiusX; with -1 it runs clockwise starting at center - radiusX.
      float counterClockwiseSign = _counterClockwise ? 1f : -1f;

      // At ratio 0.25 with radii 2 and 1, cos is 0 and sin is 1, so the point is center + (0,1).
      newPosition.x += _startPosition.x + counterClockwiseSign * _radiusX * (float)Math.Cos( 2f * Math.PI * behaviorRatio );
      newPosition.y += _startPosition.y + _radiusY * (float)Math.Sin( 2f * Math.PI * behaviorRatio );
    }

    return newPosition;
  }

  public float GetBehaviorRatio( float clockTime )
  {
    // C# % keeps the sign of the left side, so times before the start give a negative ratio, which
    // is then clamped to 0. Example: a start time of 8, time 11 and duration 4 give 3 % 4 = 3 and
    // a ratio of 0.75.
    float behaviorTime = ( clockTime - _behaviorStartTime ) % _behaviorDuration;
    float currentBehaviorRatio = behaviorTime / _behaviorDuration;
		// A fullTurnTime of 0 makes the modulo NaN, and NaN passes both clamps unchanged because
		// the comparisons are false.
		currentBehaviorRatio = currentBehaviorRatio > 1f ? 1f : currentBehaviorRatio;
		currentBehaviorRatio = currentBehaviorRatio < 0f ? 0f : currentBehaviorRatio;
    return currentBehaviorRatio;
  }
}
