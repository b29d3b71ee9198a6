/*
 * While another collider stays inside this trigger, its x and y velocity is scaled down on each
 * physics step by the serialized factors. OnTriggerStay stores the collider, raises the damping
 * flag and plays the animations; OnTriggerExit clears the flag. When both factors are zero the
 * collider is made solid instead. Objects then hit it, and OnCollisionEnter plays the animations
 * and reports a collision.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Damper : HazardCollider
{
    private Collider _collider;
    private Collider _monkeyCollider;
    private bool _isDamping;

    [SerializeField] private float _damperMultiplierZeroToOneOnX = 0.5f;
    [SerializeField] private float _damperMultiplierZeroToOneOnY = 0.5f;
    public string PlayOnTriggerStay = "Idle01";
    
    private void Start()
    {
        base.Start();

        _collider = GetComponent<Collider>();
        // Both factors zero would stop an object dead, so the collider becomes a solid obstacle
        // instead of a trigger.
        if (_damperMultiplierZeroToOneOnX == 0 && _damperMultiplierZeroToOneOnY == 0)
        {
            _collider.isTrigger = false;
        }
        else
        {
            _collider.isTrigger = true;
        }

        Mathf.Clamp(_damperMultiplierZeroToOneOnX, 0f, 1f);
        Mathf.Clamp(_damperMultiplierZeroToOneOnY, 0f, 1f);
    }

    private void OnTriggerStay(Collider monkey)
    {
        _monkeyCollider = monkey;
        _isDamping = true;

        if (ParentAnimationComponent != null)
        {
            ParentAnimationComponent.Play(PlayOnTriggerStay);
        }

        PlayMonkeyReactionAnimation();
    }

    private void OnTriggerExit(Collider monkey)
    {
        _isDamping = false;
    }

    private void OnCollisionEnter(Collision monkey)
    {
        if (ParentAnimationComponent != null)
        {
            ParentAnimationComponent.Play(PlayOnTriggerStay);
        }

        PlayMonkeyReactionAnimation();
        MonkeyBlastManager.Instance.ReportCollision();
    }

    private void FixedUpdate()
    {
        if (_isDamping)
        {
            var velocity = _monkeyCollider.rigidbody.velocity;
            // Example with both factors 0.5: velocity (10, 4) becomes (5, 2) after one step and
            // (1.25, 0.5) after three, so lingering objects slow quickly.
            velocity.x *= _damperMultiplierZeroToOneOnX;
            velocity.y *= _damperMultiplierZeroToOneOnY;
            _monkeyCollider.rigidbody.velocity = velocity;
        }
    }
}
