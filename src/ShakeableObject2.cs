/*
 * Shakes an IShakeableObject by random steps around its starting position for a set duration,
 * optionally looping. Start records the position and arms the shake only when the duration is
 * positive. Update applies at most one step per frame, each time the elapsed time passes the next
 * multiple of the frequency. Once the duration is over, Stop puts the object back at its start.
 */
using UnityEngine;

public class ShakeableObject2
{
    private bool _needToUpdate = false;
    private bool _loopInfinitely = false;
    private float _updatedTime = 0;
    private float _duration = 0;
    /// <summary>
    /// Seconds between steps; step n is due at n × frequency, so the first step comes on the first
    /// Update.
    /// </summary>
    private float _frequency = 0;
    private float _intensity = 0;
    private float _minimumIntensity = 0;
    private int _nbMovementApplied = 0;
    private Vector2 _startingPos;
    private IShakeableObject _objectToShake = null;

    public bool IsShaking { get { return _needToUpdate; } }

    public void Update(float deltaTime)
    {
        if (_needToUpdate)
        {
            _updatedTime = _updatedTime + deltaTime;

            if (ShouldShake())
            {
                if (_updatedTime >= _nbMovementApplied * _frequency)
                {
                    _nbMovementApplied++;

                    //Random movements
                    float moveX = _intensity * (Random.Range(_minimumIntensity, 1) * Mathf.Sign(Random.value - 0.5f));
                    float moveY = _intensity * (Random.Range(_minimumIntensity, 1) * Mathf.Sign(Random.value - 0.5f));

                    //Update position
                    Vector2 pos = _objectToShake.IGetPosition();
                    pos.x += moveX;
                    pos.y += moveY;

                    //Update target position (Don't shake more than intensity)
                    float targetX = Mathf.Clamp(pos.x, _startingPos.x - _intensity, _startingPos.x + _intensity);
                    float targetY = Mathf.Clamp(pos.y, _startingPos.y - _intensity, _startingPos.y + _intensity);

                    //Makes sure to come back to the target position
                    if (pos.x != targetX)
                        pos.x -= 2 * moveX;

                    if (pos.y != targetY)
                        pos.y -= 2 * moveY;

                    _objectToShake.ISetPosition(pos);
                }
            }
            else
            {
                Stop();

                // Stop has just restored the start position, so the loop restarts from it with the
                // same settings.
                if (_loopInfinitely) //Start over
                {
                    _nbMovementApplied = 0;
                    _updatedTime = 0;
                    _needToUpdate = true;
                }
            }
        }
    }

    public void Start(float duration, float intensity, float frequency, float minimumIntensity, bool loopInfinitely, IShakeableObject objectToShake)
    {
        if (!_needToUpdate)
        {
            _nbMovementApplied = 0;
            _updatedTime = 0;
            _duration = duration;
            _intensity = intensity;
            _frequency = frequency;
            _minimumIntensity = minimumIntensity;
            _startingPos = objectToShake.IGetPosition();
            _objectToShake = objectToShake;
            _loopInfinitely = loopInfinitely;
            // A duration of zero or less never starts.
            _needToUpdate = ShouldShake();
        }
    }

    private bool ShouldShake()
    {
        return (_updatedTime < _duration && _duration > 0);
    }

    /// <summary>
    /// Stop
    /// </summary>
    public void Stop()
    {
        if (_needToUpdate)
        {
            //Set original position
            _objectToShake.ISetPosition(_startingPos);
            _needToUpdate = false;
        }
    }
}
