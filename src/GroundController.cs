/*
 * Handles the monkey hitting the ground in the launch minigame. In the launched state, each hit
 * turns the impact force into a new upward velocity, and either plays a bounce or, for a steep
 * low-speed hit, switches to a face-plant state. In the jetpack state, a hit with almost no speed
 * left halts the monkey.
 */
using UnityEngine;

public class GroundController : CollidableFxInteractionObject
{
    [SerializeField]
    private float _horizontalBoostVelocityMultiplier = 100.0f;
    [SerializeField]
    private float _verticalBoostVelocityMultiplier = 100.0f;

    private static float MIN_X_VELOCITY_BEFORE_END_GAME = 0.2f;
    private static float MIN_Y_VELOCITY_BEFORE_END_GAME = 0.2f;

    // Use this for initialization
    public void Start()
    {
        base.Start();
    }

    void OnCollisionEnter(Collision monkey)
    {
        // The base class interaction runs before any state check.
        OnInteract(monkey);

        MinigameState currentState = MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState();
        MinigameState nextState = MonkeyBlastManager.Instance.MonkeyStateMachine.GetNextState();

        if (currentState != null)
        {
            if ((currentState.GetType() == typeof(StateMonkeyLaunched)) ||
               (currentState.GetType() == typeof(StateMonkeyJetpackActivate)))
            {
                if (currentState.GetType() == typeof(StateMonkeyLaunched))
                {
                    StateMonkeyLaunched launchedState = (StateMonkeyLaunched)currentState;
                    // The collision's impact force, not the body's velocity, seeds the rebound.
                    Vector3 colVelocity = monkey.impactForceSum;
                    Vector3 zmonkeyLocFix = monkey.transform.position;
                    if (zmonkeyLocFix.y < 0)
                    {
                        Debug.Log("Monkey position at impact " + zmonkeyLocFix.x + " " + zmonkeyLocFix.y + " " + zmonkeyLocFix.z + " zvel " + colVelocity.z);
                        // A monkey found below ground is lifted back to y = 0.
                        zmonkeyLocFix.y = 0;
                        monkey.transform.position = zmonkeyLocFix;
                    }
                    // Computed from the unscaled x; for example x = 2 gives a bounce scale of 0.2
                    // + 0.5 = 0.7.
                    float yScale = 0.2f + colVelocity.x / 4.0f;

                    colVelocity.x *= _horizontalBoostVelocityMultiplier;
                    colVelocity.y *= _verticalBoostVelocityMultiplier;

                    // The vertical part is made positive, so the rebound always points up, and z
                    // is zeroed to keep the motion in the x-y plane.
                    colVelocity.y = Mathf.Abs(colVelocity.y);

                    colVelocity.z = 0.0f;
                    monkey.rigidbody.velocity = colVelocity;

                    // With the default multipliers of 100, this means a raw x below 0.02 and a raw
                    // |y| above 0.08; the face plant starts only if no state change is already
                    // pending.
                    if(colVelocity.x < 2.0f && colVelocity.y > 8.0f)
                    {
                        if(nextState == null)
                        {
                            monkey.gameObject.GetComponent<MinigameStateMachine>().ChangeState(typeof(StateMonkeyFacePlant));
                        }
                    }
                    else
                    {
                        launchedState.PlayBounceAnimation(yScale);
                    }
                }
                else if(Mathf.Abs(monkey.rigidbody.velocity.x) <= MIN_X_VELOCITY_BEFORE_END_GAME)
                {
                    // Reached only in the jetpack state; both speed components must be at most 0.2
                    // to halt.
                    if (Mathf.Abs(monkey.rigidbody.velocity.y) <= MIN_Y_VELOCITY_BEFORE_END_GAME)
                    {
                        monkey.gameObject.GetComponent<MinigameStateMachine>().ChangeState(typeof(StateMonkeyHalted));
                    }
                }
            }
        }
    }
}
