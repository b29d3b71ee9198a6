/*
 * Animates an IScaleableObject between its starting size and a scaled size while keeping a chosen
 * corner or the center in place. Start snapshots the object's size and position and arms the
 * animation. Update must then be called each frame with the elapsed time; it writes a new position
 * and size. Stop ends the animation and restores the snapshot unless the end scale is kept; Update
 * calls it once enough cycles have passed, or the caller can.
 */
using UnityEngine;

/// <summary>
/// Scale from one point to another
/// </summary>
public class ScaleableObject
{
    /// <summary>
    /// Which point of the object stays fixed while it is resized; TopLeftCorner needs no position
    /// change.
    /// </summary>
    public enum ScaleFromLocation
    {
        TopLeftCorner,
        TopRightCorner,
        BottomRightCorner,
        BottomLeftCorner,
        Center
    }

    private bool _needToUpdate = false;
    private bool _smoothFPSTransition = false;
    private bool _keepEndScale = false;
    private float _speed = 0;
    private float _scaleA = 0;
    private float _scaleB = 0;
    private float _updatedTime = 0;
    /// <summary>
    /// Number of speed-long half swings to run; -1 runs until Stop is called.
    /// </summary>
    private int _cycleNeeded = 0;
    private IScaleableObject _objectToScale = null;
    private ScaleFromLocation _scaleFromLocation;
    /// <summary>
    /// Snapshot taken by Start; every frame's size and position are computed from it.
    /// </summary>
    private Vector2 _initialSize;
    private Vector2 _initialPosition;

    public bool IsScaling { get { return _needToUpdate; } }

    public void Update(float deltaTime)
    {
        if (_needToUpdate)
        {
            // Measured before this frame's time is added. Example: speed 0.5 and cycleNeeded 2
            // stop once 1.0 s has passed, one grow-and-shrink round trip.
            int currentCycle = (int)(_updatedTime / _speed);

            // Reset to normal state if cycle passed
            if (_cycleNeeded != -1 && currentCycle >= _cycleNeeded)
            {
                Stop();
                return;
            }

            if (_smoothFPSTransition)
            {
                // Caps a slow frame at one 60 fps step, so the animation slows down instead of
                // jumping ahead.
                deltaTime = Mathf.Min(deltaTime, 0.016666668f); // Use max deltaTime if FPS to low
            }

            _updatedTime = _updatedTime + deltaTime;

            float time = Mathf.PingPong(_updatedTime, _speed) / _speed;

            Vector2 newPos = _initialPosition;
            Vector2 oldPos = _objectToScale.IGetPosition();
            Vector2 targetSize = _objectToScale.IGetScale();
            // Only the difference of the two scales matters, so at time 0 the size equals the
            // snapshot. Example: initial 100, scales 1 and 1.2, time 0.5 gives 110.
            Vector2 newSize = new Vector2((float)Mathf.RoundToInt(_initialSize.x + time * (_scaleB - _scaleA) * _initialSize.x),
                                          (float)Mathf.RoundToInt(_initialSize.y + time * (_scaleB - _scaleA) * _initialSize.y));
            switch (_scaleFromLocation)
            {
                case ScaleFromLocation.TopRightCorner:
                    newPos.x -= newSize.x - _initialSize.x;
                    break;
                case ScaleFromLocation.BottomRightCorner:
                    newPos.x -= newSize.x - _initialSize.x;
                    newPos.y -= newSize.y - _initialSize.y;
                    break;
                case ScaleFromLocation.BottomLeftCorner:
                    newPos.y -= newSize.y - _initialSize.y;
                    break;
                case ScaleFromLocation.Center:
                    // Multiple of 2
                    float offsetWithTargetX = targetSize.x - newSize.x; // Target - Scaled
                    float offsetWithTargetY = targetSize.y - newSize.y; // Target - Scaled

                    // A change under 2 units is skipped, keeping last frame's size and position.
                    if (Mathf.Abs(offsetWithTargetX) >= 2)
                    {
                        // An odd change is pushed one more unit the same way, so the half shift is
                        // whole. Example: last 110, computed 113, size 114, x moves back 7.
                        if (offsetWithTargetX % 2 != 0)
                        {
                            newSize.x -= Mathf.Sign(offsetWithTargetX);
                        }
                        newPos.x -= Mathf.Ceil((newSize.x - _initialSize.x) / 2);
                    }
                    else
                    {
                        // Extra security
                        newSize.x = targetSize.x;
                        newPos.x = oldPos.x;
                    }

                    if (Mathf.Abs(offsetWithTargetY) >= 2)
                    {
                        if (offsetWithTargetY % 2 != 0)
                        {
                            newSize.y -= Mathf.Sign(offsetWithTargetY);
                        }
                        newPos.y -= Mathf.Ceil((newSize.y - _initialSize.y) / 2);
                    }
                    else
                    {
                        // Extra security
                        newSize.y = targetSize.y;
                        newPos.y = oldPos.y;
                    }

                    break;
                case ScaleFromLocation.TopLeftCorner:
                default:
                    break;
            }

            _objectToScale.ISetPosition(newPos);
            _objectToScale.ISetScale(newSize);
        }
    }

    /// <summary>
    /// Start
    /// </summary>
    public void Start(int cycleNeeded, float scaleA, float scaleB, float speed, IScaleableObject objectToScale, ScaleFromLocation scaleFromLocation, bool keepEndScale, bool smoothFPSTransition)
    {
        // A call while running is ignored, so the running animation keeps its settings and
        // snapshot.
        if (!_needToUpdate)
        {
            _needToUpdate = true;
            _smoothFPSTransition = smoothFPSTransition;
            _updatedTime = 0;
            _cycleNeeded = cycleNeeded;
            _scaleA = scaleA;
            _scaleB = scaleB;
            _speed = speed;
            _objectToScale = objectToScale;
            _initialSize = objectToScale.IGetScale();
            _initialPosition = objectToScale.IGetPosition();
            _scaleFromLocation = scaleFromLocation;
            _keepEndScale = keepEndScale;
        }
    }

    /// <summary>
    /// Stop
    /// </summary>
    public void Stop()
    {
        if (_needToUpdate)
        {
            if (!_keepEndScale)
            {
                _objectToScale.ISetScale(_initialSize);
                _objectToScale.ISetPosition(_initialPosition);
            }
            _needToUpdate = false;
        }
    }
}
