/*
 * Cannon aiming state that only acts while the avatar's state machine is in StateJumpIntoCannon.
 * During that time, each Execute moves a launch speed one step up or down between its limits, and
 * held arrow keys turn the cannon joint within ±90 degrees. Space copies the angle and speed onto
 * the MonkeyBlasterManager and switches this state machine to CannonStateShoot. The manager is
 * found by scene name on the first Execute and then cached.
 */
using UnityEngine;

public class CannonStateIdle : State
{
    private float _rotationSpeed = 150f;
    private float _angleLimit = 90f;
    private float _speedUpperLimit = 100f;
    private float _smoothSlerp = 5f;
    private bool _hasReachedLowerSpeedLimit = true;

    public Transform CannonRotationJoint;

    private MonkeyBlasterManager _monkeyBlasterManager;
    private int _currentSpeed;
    private float _currentAngle;
    private float _speedLowerLimit;
    private bool _hasReachedUpperSpeedLimit;

    public override void Execute()
    {
        if (!_monkeyBlasterManager)
        {
            _monkeyBlasterManager = GameObject.Find("MonkeyBlasterManager").GetComponent<MonkeyBlasterManager>();
        }

        // The launch speed moves only while the avatar is in the jump-into-cannon state, so it
        // stays frozen at other times.
        if (_monkeyBlasterManager && _monkeyBlasterManager.AvatarStateMachine.GetCurrentState().GetType() == typeof(StateJumpIntoCannon))
        {
            FluctuateSpeed();
            if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.LeftArrow))
            {
                CalculateAngle();
                // The joint turns only while an arrow key is held. Slerp covers a fraction of the
                // gap each frame, so the joint can still lag behind _currentAngle when the key is
                // released.
                Quaternion _currentLauncherRotation = Quaternion.Euler(0f, 0f, _currentAngle);
                CannonRotationJoint.rotation = Quaternion.Slerp(CannonRotationJoint.rotation, _currentLauncherRotation, Time.deltaTime * _smoothSlerp);
            }

            if (Input.GetKey (KeyCode.Space))
            {
                _monkeyBlasterManager.AngleOfLaunch = _currentAngle;
                _monkeyBlasterManager.SpeedOfLaunch = _currentSpeed;
                GetSM().ChangeState(typeof(CannonStateShoot));
            }
        }
    }

    /// <summary>
    /// Speed moves by one per Execute call, so it depends on frame rate. From 0 it counts up to
    /// 100, then the flags flip and it counts back down to 0, where they flip again.
    /// </summary>
    private void FluctuateSpeed()
    {
        if (_currentSpeed >= _speedLowerLimit && _currentSpeed <= _speedUpperLimit && !_hasReachedUpperSpeedLimit)
        {
            _currentSpeed++;
            if (_currentSpeed == _speedUpperLimit)
            {
                _hasReachedUpperSpeedLimit = true;
                _hasReachedLowerSpeedLimit = false;

            }
        }
        else if (_currentSpeed <= _speedUpperLimit && !_hasReachedLowerSpeedLimit)
        {
            _currentSpeed--;
            if (_currentSpeed == _speedLowerLimit)
            {
                _hasReachedUpperSpeedLimit = false;
                _hasReachedLowerSpeedLimit = true;
            }
        }
    }

    private void CalculateAngle()
    {
        // Rotation runs at 150 degrees per second for each unit of the raw axis value.
        float _horizontalAxis = Input.GetAxisRaw("Horizontal");
        if (_horizontalAxis != 0.0f)
        {
            float _translation = _horizontalAxis * _rotationSpeed * Time.deltaTime;

            // Clamps the step so the angle lands exactly on the limit. For example, at 85 with a
            // step of 10, the sum 95 exceeds 90, so the step becomes 90 − 85 = 5 and the angle
            // ends at 90.
            if (Mathf.Abs(_translation + _currentAngle) > _angleLimit)
            {
                _translation = Mathf.Sign(_translation) * _angleLimit - _currentAngle;
            }

            _currentAngle += _translation;
        }
    }
}
