/*
 * Avatar state that fires the paper doll. On entry it turns the stored launch angle and speed into
 * an instant velocity change, rotates the body, swaps in a bouncy physics material and plays the
 * flight animation. Each collision plays the landing animation and resets the rotation, and
 * pressing A returns to StateStandIdle.
 */
using UnityEngine;

public class StateShootOutOfCannon : State
{
    public PhysicMaterial BouncyPhysicsMaterial;
    public string ShootOutOfCannonAnimationName = "LauncherLoop01";
    public string FirstBounceOnGroundAnimationName = "LauncherOUT01";

    private MonkeyBlasterManager _monkeyBlasterManager;
    private Animation _animation;

    public override void In()
    {
        _animation = GetComponent<Animation>();

        if (!_monkeyBlasterManager)
        {
            _monkeyBlasterManager = GameObject.Find("MonkeyBlasterManager").GetComponent<MonkeyBlasterManager>();
        }

        if (_monkeyBlasterManager != null)
        {
            // Converts the angle from degrees to radians. Angle 0 sends the doll straight up;
            // positive angles push it toward negative x. For example, at 30 degrees and speed 50,
            // x is −25 and y is about 43.3.
            float _angleInRadian = ((_monkeyBlasterManager.AngleOfLaunch/180) * Mathf.PI);
            float _xComponent = Mathf.Sin (_angleInRadian)*_monkeyBlasterManager.SpeedOfLaunch;
            float _yComponent = Mathf.Cos (_angleInRadian)*_monkeyBlasterManager.SpeedOfLaunch;
            // VelocityChange ignores mass, so the doll leaves at exactly this velocity added to
            // its current one.
            rigidbody.AddForce (-_xComponent, _yComponent, 0f, ForceMode.VelocityChange);

            float _initialRotation = 270f;
            transform.Rotate(_monkeyBlasterManager.AngleOfLaunch, _initialRotation, _monkeyBlasterManager.transform.rotation.z, Space.World);

            GetComponent<CapsuleCollider> ().material = BouncyPhysicsMaterial;
            _animation.Play(ShootOutOfCannonAnimationName);
        }
    }
    
    public override void Execute()
    {
        if (Input.GetKey(KeyCode.A))
        {
            Debug.Log("StateShootOutOfCannon Execute");
            GetSM().ChangeState(typeof(StateStandIdle));
        }
    }

    void OnCollisionEnter (Collision collision)
    { 
        // _animation is assigned only in In, so a collision before entry skips the animation but
        // still resets the rotation.
        if (_animation)
        {
            _animation.Play(FirstBounceOnGroundAnimationName);
        }

        transform.rotation = MonkeyBlasterManager.DEFAULT_MONKEY_ROTATION;    
    }
}
