/*
 * While another collider stays inside this trigger, its rigidbody velocity is rescaled on every
 * physics step: x and y are multiplied by the serialized factors, y is then made non-negative and
 * z is zeroed. OnTriggerStay raises the boosting flag and plays the animations, OnTriggerExit
 * clears it, and FixedUpdate applies the scaling to the collider stored on entry. Entering also
 * runs the inherited interaction effects and reports a bounce.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Booster : HazardCollider
{
    private Collider _collider;
    private Collider _monkeyCollider;
    private bool _isBoosting;

    [SerializeField] private float _multiplierZeroToHundredOnX = 1.5f;
    [SerializeField] private float _multiplierZeroToHundredOnY = 1.5f;
    public string PlayOnTriggerStay = "Idle01";

    private void Start()
    {
        base.Start();

        _collider = GetComponent<Collider>();
        _collider.isTrigger = true;

        Mathf.Clamp(_multiplierZeroToHundredOnX, 0.01f, 100f);
        Mathf.Clamp(_multiplierZeroToHundredOnY, 0.01f, 100f);
    }

    public void OnTriggerEnter(Collider monkey)
    {
        // Only entry sets this reference, so FixedUpdate scales the collider that entered most
        // recently.
        _monkeyCollider = monkey;

        OnInteract(monkey);
        MonkeyBlastManager.Instance.ReportBounce();
    }

    private void OnTriggerStay(Collider monkey)
    {
        _isBoosting = true;

        if (ParentAnimationComponent != null)
        {
            ParentAnimationComponent.Play(PlayOnTriggerStay);
        }

        PlayMonkeyReactionAnimation();
    }

    private void OnTriggerExit(Collider monkey)
    {
        _isBoosting = false;
    }

    private void FixedUpdate()
    {
        if (_isBoosting)
        {
            var velocity = _monkeyCollider.rigidbody.velocity;
            velocity.x *= _multiplierZeroToHundredOnX;
            velocity.y *= _multiplierZeroToHundredOnY;
            // Example with both factors 1.5: velocity (4, -2, 1) becomes x 6, y -3 then 3, z 0, so
            // a falling object is sent upward.
            velocity.y = Mathf.Abs(velocity.y);
            velocity.z = 0;
            _monkeyCollider.rigidbody.velocity = velocity;
        }
    }
}
