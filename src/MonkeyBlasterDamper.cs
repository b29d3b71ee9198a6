/*
 * Trigger volume that multiplies the velocity of whatever enters it by VelocityMultiplier; for
 * example, 0.5 halves it.
 */
using UnityEngine;

public class MonkeyBlasterDamper : MonoBehaviour
{
    public float VelocityMultiplier;

	private void OnTriggerEnter (Collider monkey)
    {
        Debug.Log ("Velocity before : " + monkey.rigidbody.velocity);
        monkey.rigidbody.velocity *= VelocityMultiplier;
        Debug.Log ("Velocity after : " + monkey.rigidbody.velocity);
    }
}
