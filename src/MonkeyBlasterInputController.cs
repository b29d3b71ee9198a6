/*
 * While the avatar is in StateShootOutOfCannon, Left Arrow slows the paper doll's horizontal
 * velocity and Right Arrow speeds it up, leaving y and z untouched.
 */
using UnityEngine;

public class MonkeyBlasterInputController : MonoBehaviour
{  
    private MonkeyBlasterManager _monkeyBlasterManager;

	void Update () 
    {
        if (!_monkeyBlasterManager)
        {
            _monkeyBlasterManager = GameObject.Find("MonkeyBlasterManager").GetComponent<MonkeyBlasterManager>();
        }

        // The null check is needed because the manager creates its state machines only after
        // finding the doll and the cannon.
        if (_monkeyBlasterManager != null && _monkeyBlasterManager.AvatarStateMachine != null && _monkeyBlasterManager.AvatarStateMachine.GetCurrentState().GetType() == typeof(StateShootOutOfCannon))
        {
            // GetKeyDown fires once per press, so each press applies one scaling. For example, x =
            // 10 becomes 7.5 after Left, then 8.25 after a following Right.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Debug.Log("Velocity before : " + _monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity);
                Vector3 velocity = _monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity;
                float x = velocity.x*0.75f;
                _monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity = new Vector3(x, velocity.y, velocity.z);
                Debug.Log("Velocity after : " + _monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity);
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                Debug.Log("Velocity before : " + _monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity);
                Vector3 velocity = _monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity;
                float x = velocity.x*1.1f;
                _monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity = new Vector3(x, velocity.y, velocity.z);
                Debug.Log("Velocity after : " + _monkeyBlasterManager.PaperDollMonkey.rigidbody.velocity);
            }
        }
	}
}
