/*
 * Tilts the cannon joint about its z axis from the horizontal input axis. The tilt is applied only
 * while the monkey's state machine is in the ready-for-launch state, and it is kept between 5 and
 * 85 degrees. When the MonkeyBlastTest global is positive, its test angle replaces the cannon
 * angle every frame, whatever the state.
 */
using UnityEngine;

public class CannonInputController : MonoBehaviour 
{
    public static Vector3 CANNON_MIN_ROTATION_ANGLE = new Vector3(0.0f, 180.0f, 5.0f);
    private static Vector3 CANNON_MAX_ROTATION_ANGLE = new Vector3(0.0f, 180.0f, 85.0f);
    private static float ROTATION_SPEED = 50.0f;
    private static float MAX_INTEGER_ANGLE = 359;
    public Transform CannonJointTransform;

    private float _cannonHingeJointAngle;

	// Use this for initialization
	void Start () 
    {
        _cannonHingeJointAngle = 2.0f;
	}
	
	// Update is called once per frame
    void Update()
    {
        if( CannonJointTransform != null)
        {
            RotateCannonOnHinge();
        }
	}

    private void RotateCannonOnHinge()
    {
        if ((MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState() != null) &&
           ((MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState()).GetType() == typeof(StateMonkeyReadyForLaunch)))
        {
            // The speed is in degrees per second scaled by frame time: a full input of 1.0 at 60
            // fps turns the joint 50/60 ≈ 0.83 degrees in one frame.
            _cannonHingeJointAngle = Input.GetAxis("Horizontal") * ROTATION_SPEED;
            _cannonHingeJointAngle *= Time.deltaTime;
            CannonJointTransform.Rotate(0, 0, _cannonHingeJointAngle);

            // Euler z is reported in [0, 360), so a step below zero reads back near 360; the 359
            // bound catches that wrap and snaps the joint to the minimum.
            if (CannonJointTransform.rotation.eulerAngles.z < CANNON_MIN_ROTATION_ANGLE.z ||
                CannonJointTransform.rotation.eulerAngles.z > MAX_INTEGER_ANGLE)
            {
                CannonJointTransform.eulerAngles = CANNON_MIN_ROTATION_ANGLE;
            }
            else if (CannonJointTransform.rotation.eulerAngles.z > CANNON_MAX_ROTATION_ANGLE.z)
            {
                CannonJointTransform.eulerAngles = CANNON_MAX_ROTATION_ANGLE;
            }
        }
        if (GameGlobals.MonkeyBlastTest > 0)
        {
            CannonJointTransform.eulerAngles = new Vector3(0.0f, 180.0f, GameGlobals.MonkeyBlastTest_CannonAngle);
        }
    }
}
