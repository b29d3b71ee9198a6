/*
 * The collider switches between a pass-through trigger and a solid surface, based on the vertical
 * velocity of the object that entered it. While that object rises it passes through from below.
 * Once it stops rising, the collider becomes solid and it lands on top. OnCollisionEnter then adds
 * BouncinessAdderOnX to x, scales the whole velocity, zeroes z, plays the animations and reports a
 * bounce. OnCollisionExit makes the collider a trigger again and forgets the object.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class BouncerOnTheTopController : HazardCollider
{
    private Collider _bouncerCollider;
    private GameObject _collidingGameObject;
    public string PlayOnBounce = "Hit01";

    public float BouncinessMultiplier = 1f;
    public float BouncinessAdderOnX = 1f;

    private void Start()
    {
        base.Start();

        _bouncerCollider = GetComponent<Collider>();
        _bouncerCollider.isTrigger = true;
    }

    private void Update()
    {
        if (_collidingGameObject != null)
        {
            // A y velocity of exactly zero also counts as falling, so an object resting at its
            // peak makes the surface solid.
            if (_collidingGameObject.rigidbody.velocity.y > 0)
            {
                _bouncerCollider.isTrigger = true;
            }
            else
            {
                _bouncerCollider.isTrigger = false;
            }
        }
    }

    void OnTriggerEnter(Collider monkey)
    {
        // The base handler runs the shared interaction sound and effects before the object is
        // tracked for the trigger/solid switch.
        base.OnTriggerEnter(monkey);
        _collidingGameObject = monkey.gameObject;
    }

    void OnCollisionEnter(Collision monkey)
    {
        var velocity = monkey.rigidbody.velocity;
        velocity.x += BouncinessAdderOnX;
        // Example with adder 1 and multiplier 2: (2, 4, 1) becomes (3, 4, 1), then (6, 8, 2), then
        // (6, 8, 0).
        velocity *= BouncinessMultiplier;
        velocity.z = 0;
        monkey.rigidbody.velocity = velocity;

        if (ParentAnimationComponent != null)
        {
            ParentAnimationComponent.Play(PlayOnBounce);
        }

        PlayMonkeyReactionAnimation();
        MonkeyBlastManager.Instance.ReportBounce();
    }

    void OnCollisionExit(Collision monkey)
    {
        _bouncerCollider.isTrigger = true;
        _collidingGameObject = null;
    }
}
